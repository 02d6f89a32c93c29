/*
 * Looks up a mail account in the ServiceBase MailSettings table and sends a message through
 * MailProvider with it. SendMail gets the account named by the general setup through
 * GetMailSettings, decides whether the body looks like HTML, and picks one of two
 * MailProvider.Email overloads. It returns the text that Email gives back, or a setup hint when no
 * account row is found.
 */
using DatabaseDefinitionCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BusinessBaseCore.Models;

namespace BusinessBaseCore.Models
{
    public class MailRepository : IMailRepository
    {
        public MailRepository()
        {
        }

        public MailSettings GetMailSettings(string accountName)
        {
            IEnumerable<MailSettings> mailSettingsList = new List<MailSettings>();
            MailSettings mailSettings = new MailSettings();

            string criteria = "";
            // A null or empty name uses a fallback criteria instead of a name match. Ordering by
            // Abs(DefaultAccount) descending puts rows with a non-zero DefaultAccount first, so
            // FirstOrDefault prefers the default account.
            if ((accountName ?? "") !="")
                criteria = "AccountName ='" + accountName.Replace("'", "''") + "'";
            else
                criteria = "DefaultAccount<>0 AND NOT DefaultAccount IS NULL OR AccountName<>''"; 

            mailSettingsList = DatabaseHandler.Databases.ServiceBase.CreateListFromDatabaseTable<MailSettings>("MailSettings", "*", criteria, "", " Abs(DefaultAccount) DESC", "MailSettings");
            if (mailSettingsList == null)
                return null;

            // Returns null when the query yields no rows.
            return mailSettingsList.FirstOrDefault();
        }

        public string SendMail(string mailReceip, string mailSubject, string msgBody)
        {
            string errorString = "";
            MailSettings mailSettings = GetMailSettings(SettingsRepository.GeneralSetup.ClientMailAccount);
            if (mailSettings != null)
            {
                MailProvider mail = new MailProvider();
                bool isHTML = false;
                if (msgBody != null && msgBody != "")
                {
                    // Any body holding both characters counts as HTML, so plain text such as "a <
                    // b > c" is sent as HTML too.
                    if (msgBody.Contains("<") && msgBody.Contains(">"))
                        isHTML = true;
                }
                // The installed client is used only for plain-text bodies on accounts that ask for
                // it. HTML bodies always go through the account's own settings.
                if (mailSettings.UseInstalledMailClient && !isHTML)
                    errorString = mail.Email(mailReceip, mailSubject, msgBody);
                else
                    errorString = mail.Email(mailSettings, mailReceip, mailSubject, msgBody, null);
            }
            else
            {
                errorString = "No mail settings found! Setup mail is found under CRM and Static Data, Mail Accounts.";
            }

            return errorString;
        }
    }
}
