/*
 * XAML markup extensions that return the string Catalog.GetString gives for Key, looked up once
 * when the markup is loaded. GetPluralString makes the same single-key lookup as GetString, and no
 * count is involved.
 */
using Avalonia.Markup.Xaml;
using Obrinex.Unix;
using System;

namespace Obrinex.ApoIdent.MarkupExtensions
{
    public class GetPluralStringExtension : MarkupExtension
    {
        public GetPluralStringExtension(string key)
        {
            Key = key;
        }

        public string Key { get; set; }

        private static string GetPluralString(string key)
        {
            return Catalog.GetString(key);
        }

        /// <summary>
        /// The result is a fixed string, not a binding, so it does not change after loading.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return GetPluralString(Key);
        }
    }

    public class GetStringExtension : MarkupExtension
    {
        public GetStringExtension(string key)
        {
            Key = key;
        }

        public string Key { get; set; }

        private static string GetString(string key)
        {
            return Catalog.GetString(key);
        }
        
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return GetString(Key);
        }
    }
}
