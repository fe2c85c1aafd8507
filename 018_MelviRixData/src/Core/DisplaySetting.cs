namespace MelviRix.Data.Core
{
    /// <summary>
    /// Display layout of a test's data (groups, waves, marks); kept in the test's .pts file.
    /// </summary>
    public class DisplaySetting
    {
    }
}
