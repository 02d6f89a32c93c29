/*
 * Sends mail in two ways. The first Email builds a mailto: link and hands it to the operating
 * system shell, so the default mail program opens a draft. The second builds a MailMessage from a
 * MailSettings account and sends it through SmtpClient. Both return an empty string on success; on
 * failure they log the exception through GlobalLog and return its message. The SMTP path runs
 * ValidateEmailAddress on the recipient before doing anything else.
 */
using CommonUtilsCore;
using System.Collections;
using System.Net;
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace BusinessBaseCore.Models
{
    public class MailProvider
    {
        /// <summary>
        /// Returns an empty string once the shell has started, which does not mean a message was
        /// sent. Subject and body are inserted as given, without URL encoding.
        /// </summary>
        public string Email(string toMail, string subject = "", string message = "")
        {
            try
            {
                System.Diagnostics.Process defaultEmailProcess = new System.Diagnostics.Process();

                string MailToString = String.Format("mailto:{0}", toMail);

                if (subject != "")
                {
                    MailToString += String.Format("?subject={0}", subject);
                }
                if (message != "")
                {
                    MailToString += String.Format("&body={0}", message);
                }
                // Turns the first separator into "?" when there is no subject, so the body still
                // starts the query.
                if (!MailToString.Contains("?subject="))
                {
                    MailToString = MailToString.Replace("&", "?");
                }

                defaultEmailProcess.StartInfo.FileName = MailToString;
                // UseShellExecute must be true so the mailto: string is opened by its registered
                // handler rather than run as a program file.
                defaultEmailProcess.StartInfo.UseShellExecute = true;
                defaultEmailProcess.Start();

                return "";

            }
            catch (Exception ex)
            {
                GlobalLog.StaticLog.Log(ex, ex.Message, Logger.LogLevel.Error, "MailProvider.Email");
                return ex.Message;
            }
        }

        /// <summary>
        /// Stops early with a readable message when the recipient is malformed, or when no SMTP
        /// host is set and the installed client is not in use. Every other failure, such as a bad
        /// sender, a missing attachment file or an SMTP error, is caught and its message returned.
        /// </summary>
        public string Email(MailSettings mailSettings, string toMail, string subject, string htmlString, ArrayList attachments)
        {
            try
            {
                if (!ValidateEmailAddress(toMail))
                {
                    return "Invalid recipient email address: " + toMail;
                }

                if ((mailSettings.SMTPHost ?? "") == "" && !mailSettings.UseInstalledMailClient)
                {
                    return "SMTPHost on the mail account " + mailSettings.AccountName + " can't be empty! Correct the Mail Account in Mail Settings.";
                }

                using MailMessage message = new MailMessage();
                using SmtpClient smtpClient = new SmtpClient();

                // FromName is used as the sender address, so it must be a full address; a null or
                // malformed value makes MailAddress throw, and control goes to the catch.
                message.From = new MailAddress(mailSettings.FromName);
                message.To.Add(new MailAddress(toMail));
                message.Subject = subject;
                message.IsBodyHtml = mailSettings.AsHTML;
                message.Body = htmlString;

                if (attachments != null)
                {
                    // Each element is cast to string as a file path; a non-string element or a
                    // missing file throws and ends in the catch.
                    foreach (string file in attachments)
                    {
                        Attachment data = new Attachment(file, System.Net.Mime.MediaTypeNames.Application.Octet);
                        message.Attachments.Add(data);
                    }
                }

                // When the installed client is chosen, none of these settings are applied and Send
                // uses the client's defaults.
                if (!mailSettings.UseInstalledMailClient)
                {
                    // Port falls back to 587 when it is null or not positive: 25 stays 25, while 0
                    // or null becomes 587.
                    if ((mailSettings.Port != null) && (mailSettings.Port > 0))
                    {
                        smtpClient.Port = mailSettings.Port ?? 587;
                    }
                    else
                    {
                        smtpClient.Port = 587;
                    }

                    smtpClient.Host = mailSettings.SMTPHost ?? "";
                    smtpClient.EnableSsl = mailSettings.TLS;
                    smtpClient.UseDefaultCredentials = false;
                    smtpClient.Credentials = new NetworkCredential(mailSettings.UserName, mailSettings.Password);
                    smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                }
                // The using declarations dispose the message, which releases its attachment files,
                // and the client when the try block ends.
                smtpClient.Send(message);
                return "";

            }
            catch (Exception ex)
            {
                GlobalLog.StaticLog.Log(ex, ex.Message, Logger.LogLevel.Error, "MailProvider.Email");
                return ex.Message;
            }

        }

        public static bool ValidateEmailAddress(string emailAddress)
        {
            try
            {
                var strRegex = emailAddress;

                Regex re = new Regex(@"^[\w.+-]+@[a-zA-Z0-9-]+(\.[a-zA-Z0-9-]+)*\.[a-zA-Z]{2,}$");

                if (re.IsMatch(strRegex))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }



    }
}
