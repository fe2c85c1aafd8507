/*
 * Button identifiers for a message box and a bool-returning click handler.
 */
namespace DataFileUtility
{
    public enum MessageBtns
    {
        None,
        Button01,
        Button02,
        Button03
    }

    public delegate bool BtnClickedHandler(object sender);
}
