using System;
using System.Linq;
using System.Windows;

namespace FenraTro
{
    public static class Languages
    {
        public static void ApplyLanguage(string name)
        {
            var file = name == "vi-VN" ? "vi-VN" : "en-US";
            var dictionaries = Application.Current.Resources.MergedDictionaries;
            var current = dictionaries.FirstOrDefault(d => d.Source != null && d.Source.OriginalString.StartsWith("Languages/"));
            if (current != null)
                dictionaries.Remove(current);
            dictionaries.Add(new ResourceDictionary { Source = new Uri("Languages/" + file + ".xaml", UriKind.Relative) });
        }
    }
}
