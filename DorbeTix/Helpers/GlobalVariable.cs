using DorbeTix.Model;

namespace DorbeTix.Helpers
{
    /// <summary>
    /// Language state shared by the whole app (DI singleton): the languages language.xml lists, the one
    /// in use and its texts, which StringEx.GetLanguage reads.
    /// </summary>
    public class GlobalVariable
    {
        public List<LanguageType> LanguageTypePropertys { get; set; } = new List<LanguageType>();

        public LanguageType? LanguageTypeDefault { get; set; }

        public string CurrentLanguage { get; set; }

        public List<Language> LanguagePropertys { get; set; } = new List<Language>();
    }
}
