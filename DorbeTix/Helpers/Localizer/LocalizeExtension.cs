/*
 * Turns a XAML key into a one-way binding on the shared Localizer's string indexer, so the bound
 * text updates whenever Localizer raises its indexer change notifications.
 */
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using System;

namespace DorbeTix.Helpers.Localizer
{
    public class LocalizeExtension : MarkupExtension
    {
        public LocalizeExtension(string key)
        {
            this.Key = key;
        }

        public string Key
        {
            get; set;
        }

        public string Context
        {
            get; set;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            string key = this.Key;
            // With Context "Menu" and Key "Open" the binding path is [Menu/Open]; a blank Context
            // gives just [Open].
            if (!string.IsNullOrWhiteSpace(this.Context))
                key = this.Context + "/" + this.Key;
            return new ReflectionBindingExtension("[" + key + "]")
            {
                Mode = BindingMode.OneWay,
                Source = Localizer.Instance
            }.ProvideValue(serviceProvider);
        }
    }
}
