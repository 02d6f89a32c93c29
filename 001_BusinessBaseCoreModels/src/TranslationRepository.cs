using DatabaseDefinitionCore;

namespace BusinessBaseCore.Models
{
    public static class TranslationRepository
    {
        /// <summary>
        /// The text in the installation's language (GeneralSetup.BaseLanguage) from the Translation
        /// table; the text itself when it has no translation.
        /// </summary>
        public static string Translate(string text)
        {
            string criteria = "Text='" + (text ?? "").Replace("'", "''") + "' AND Language='" + (SettingsRepository.GeneralSetup.BaseLanguage ?? "").Replace("'", "''") + "'";
            string translated = DatabaseHandler.Databases.ServiceBase.GetFieldValue("Translation", "TranslatedText", criteria, "", "", "");
            return string.IsNullOrEmpty(translated) ? text : translated;
        }
    }
}
