namespace MelviRix.LibMailSender
{
    /// <summary>
    /// SMTP server of the mail alerts: where the mails go out and from which address. With no
    /// UserName the server is used without logging in.
    /// </summary>
    public class EmailServer
    {
        public string Host { get; set; }
        public int Port { get; set; } = 25;
        public bool EnableSsl { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string MailFrom { get; set; }
    }

    /// <summary>
    /// Result of sending a mail.
    /// </summary>
    public enum EmailCode
    {
        None = 0,

        /// <summary>
        /// A sender or recipient address that is no mail address.
        /// </summary>
        AddressInvalid,

        /// <summary>
        /// The server could not be reached or refused the mail.
        /// </summary>
        SendFailed,
    }

    /// <summary>
    /// Which alarms send a mail, and when.
    /// </summary>
    public class MailAlertSetting
    {
    }
}
