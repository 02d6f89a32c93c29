namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The members of MailRepository that its callers use through this interface.
    /// </summary>
    public interface IMailRepository
    {
        string SendMail(string mailReceip, string mailSubject, string msgBody);
    }
}
