/*
 * Holds one mail account as MailProvider.Email reads it. FromName becomes the sender address,
 * while SMTPHost, Port (587 when null or not positive), TLS, UserName and Password configure the
 * SMTP client. UseInstalledMailClient skips that setup.
 */
namespace BusinessBaseCore.Models
{
    public class MailSettings
    {
        public string? AccountName { get; set; }

        public bool AsHTML { get; set; }

        public string? FromName { get; set; }

        public string? FromDisplayName { get; set; }

        public string? SMTPHost { get; set; }

        public int? EncodeType { get; set; }

        public bool TLS { get; set; }

        public string? UserName { get; set; }

        public string? Password { get; set; }

        public bool UseAuthentication { get; set; }

        public bool UsePopAuthentication { get; set; }

        public string? POP3Host { get; set; }

        public bool DefaultAccount { get; set; }

        public int? Port { get; set; }

        public bool UseInstalledMailClient { get; set; }

    }
}
