namespace MelviRix.LibMailSender
{
    /// <summary>
    /// SMTP server of the mail alerts.
    /// </summary>
    public class EmailServer
    {
    }

    /// <summary>
    /// Result of sending a mail.
    /// </summary>
    public enum EmailCode
    {
        None = 0,
    }

    /// <summary>
    /// Which alarms send a mail, and when.
    /// </summary>
    public class MailAlertSetting
    {
    }
}
