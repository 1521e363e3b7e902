/*
 * Serves the current language's text entries to XAML bindings through a string indexer backed by a
 * static collection. LoadLanguage deserializes the language XML asset through XmlDataService,
 * replaces the collection's contents, copies the entries into GlobalVariable, then calls
 * Invalidate so bound values re-read. The constructor sets the static Instance, which
 * LocalizeExtension uses as its binding source, so it must run first.
 */
using Avalonia.Platform;
using DynamicData;
using DorbeTix.Model;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace DorbeTix.Helpers.Localizer
{
    public class Localizer : INotifyPropertyChanged
    {
        public static ObservableCollection<Language> Languages = new ObservableCollection<Language>();
        /// <summary>
        /// Change notifications under these names tell bindings that indexer values changed;
        /// Invalidate raises both.
        /// </summary>
        private const string IndexerName = "Item";
        private const string IndexerArrayName = "Item[]";

        private GlobalVariable GlobalVariable;
        private XmlDataService XmlDataService;

        public Localizer()
        {
            this.GlobalVariable = App.Host.Services.GetRequiredService<GlobalVariable>();
            this.XmlDataService = App.Host.Services.GetRequiredService<XmlDataService>();
            Localizer.Instance = this;
        }

        public bool LoadLanguage(string language)
        {
            this.Language = language;
            // Null when that list is null or no entry in it has this name.
            GlobalVariable.LanguageTypeDefault = GlobalVariable.LanguageTypePropertys?.FirstOrDefault(w => w.Name == language);
            this.GlobalVariable.CurrentLanguage = language;
            var lang = this.XmlDataService.Deserialize<LanguageRoot>(new Uri("avares://DorbeTix/Assets/Languages/" + language + ".xml"));
            // Language and the GlobalVariable fields are already switched, so a null result keeps
            // the old entries under the new language name.
            if (lang != null)
            {
                Languages?.Clear();
                Languages?.AddRange(lang.Propertys);
                this.GlobalVariable.LanguagePropertys = lang?.Propertys;
                Invalidate();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the current language.
        /// </summary>
        public string Language
        {
            get; private set;
        }

        /// <summary>
        /// Gets localized string using given key.
        /// </summary>
        public string this[string key]
        {
            get
            {
                if (Languages != null)
                {
                    // Keys match entry Name exactly; a missing key or blank text gives "", and a
                    // literal backslash-n in the text becomes a line break.
                    var text = Languages?.FirstOrDefault(w => w.Name == key);
                    if (text != null && !string.IsNullOrWhiteSpace(text.Text))
                    {
                        return text.Text.Replace("\\n", "\n");
                    }
                    return "";
                }
                return $"{Language}:{key}";
            }
        }
        public static Localizer Instance
        {
            get; set;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void Invalidate()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(IndexerName));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(IndexerArrayName));
        }
    }
}
