/*
 * Result codes for a data file conversion; zero means no error.
 */
namespace DataFileUtility
{
    public enum ConvertErrorCode
    {
        None = 0,
        OpenFileFailed = 1,
        SaveFileFailed = 2,
        ConvertPartialChannel = 3
    }
}
