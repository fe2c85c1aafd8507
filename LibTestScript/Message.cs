/*
 * Holds a mutable message record with a severity, display options and button or close flags;
 * ITestScript.Execute receives it by reference.
 */
namespace MelviRix.Test.Script
{
    public enum MessageType
    {
        Information,
        Warning,
        Error
    }

    public class Message
    {
        public string content;

        public bool showMessage;

        public MessageType messageType;

        public bool showOkCancelButton;

        public bool showCloseButton;
        //显示时间
        public int showTime;

        /// <summary>
        /// The click and close flags are plain public fields, and nothing in this class sets or
        /// clears them after construction.
        /// </summary>
        public bool okButtonClicked;

        public bool cancelButtonClicked;

        public bool closeButtonClicked;

        public bool dialogClosed;


        /// <summary>
        /// Every argument is optional, so new Message() gives empty content, Information type, no
        /// buttons, showTime 0 and all flags false.
        /// </summary>
        public Message(string content = "", bool showMessage = false, MessageType messageType = MessageType.Information,
                bool showOkCancelButton = false, bool showCloseButton = false,
                int showTime = 0, bool okButtonClicked = false, bool cancelButtonClicked = false,
                bool closeButtonClicked = false, bool dialogClosed = false)
        {
            this.content = content;
            this.showMessage = showMessage;
            this.messageType = messageType;
            this.showOkCancelButton = showOkCancelButton;
            this.showCloseButton = showCloseButton;
            this.showTime = showTime;
            this.okButtonClicked = okButtonClicked;
            this.cancelButtonClicked = cancelButtonClicked;
            this.closeButtonClicked = closeButtonClicked;
            this.dialogClosed = dialogClosed;
        }
    }
}
