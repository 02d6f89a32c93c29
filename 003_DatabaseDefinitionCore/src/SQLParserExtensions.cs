namespace DatabaseDefinitionCore
{
    /// <summary>
    /// SQLParser's string helpers in the extension form the callers use ("text".ReplaceEx(...)).
    /// </summary>
    public static class SQLParserExtensions
    {
        public static string ReplaceEx(this string original, string pattern, string replacement)
        {
            return SQLParser.ReplaceEx(original, pattern, replacement);
        }
    }
}
