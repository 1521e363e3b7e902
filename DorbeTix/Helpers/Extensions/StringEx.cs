namespace DorbeTix.Helpers.Extensions
{
    public static class StringEx
    {
        /// <summary>
        /// The text of key in the loaded language, as the Localizer indexer gives it: "" for a missing
        /// key, a literal \n becomes a line break.
        /// </summary>
        public static string GetLanguage(this string key, GlobalVariable globalVariable)
        {
            var text = globalVariable.LanguagePropertys?.FirstOrDefault(w => w.Name == key);
            return string.IsNullOrWhiteSpace(text?.Text) ? "" : text.Text.Replace("\\n", "\n");
        }
    }
}
