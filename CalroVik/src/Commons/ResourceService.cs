/*
 * Holds the program's one localized Resources object and switches its culture, then raises
 * PropertyChanged for Resources so that anything bound through Current reads its strings again.
 * The fixed list of supported languages pairs a display name with the culture id that the string
 * overload of ChangeCulture accepts.
 */
using CalroVik.Properties;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace CalroVik.Commons
{
    public class SupportLanguage
    {
        public string Name { set; get; }
        public string Id { set; get; }
    }

    public class ResourceService : BindableBase
    {
        private static ResourceService current;
        /// <summary>
        /// Creates the instance on first read and keeps it afterwards.
        /// </summary>
        public static ResourceService Current
        {
            get
            {
                var service = current ?? new ResourceService();
                current = service;
                return service;
            }
        }

        public Resources Resources { get { return resources; } }

        private readonly Resources resources = new Resources();

        private static readonly List<SupportLanguage> supportLanguages = new List<SupportLanguage>()
        {
            new SupportLanguage(){ Name = "English", Id = "en" },
            new SupportLanguage(){ Name = "日本語", Id = "ja" },
            new SupportLanguage(){ Name = "ドイツ語", Id = "de" },
            new SupportLanguage(){ Name = "フランス語", Id = "fr" },
            new SupportLanguage(){ Name = "スペイン語", Id = "es" },
            new SupportLanguage(){ Name = "イタリア語", Id = "it" },
            new SupportLanguage(){ Name = "ポルトガル語", Id = "pt" },
            new SupportLanguage(){ Name = "オランダ語", Id = "nl" },
            new SupportLanguage(){ Name = "ロシア語", Id = "ru" },
            new SupportLanguage(){ Name = "韓国語", Id = "ko" },
            new SupportLanguage(){ Name = "中国語(簡体)", Id = "zh-Hans" },
            new SupportLanguage(){ Name = "中国語(繁体)", Id = "zh-Hant" },
        };

        public void ChangeCulture(string id)
        {
            try
            {
                // The id must match a listed Id exactly. "ja" passes, while "ja-JP", "JA" or null
                // throws here, is logged and falls back to English.
                if (!supportLanguages.Exists(x => x.Id.Equals(id)))
                {
                    throw new Exception(String.Format("Not supported language [{0}]", id));
                }
                Resources.Culture = CultureInfo.GetCultureInfo(id);
            }
            catch(Exception ex)
            {
                Log.Current.Error(ex.ToString());
                Resources.Culture = CultureInfo.GetCultureInfo("en");
            }
            Log.Current.Info("ChangeCulture (" + Resources.Culture.Name + ")");
            RaisePropertyChanged(nameof(Resources));
        }

        /// <summary>
        /// Applies any culture without checking the supported list.
        /// </summary>
        public void ChangeCulture(CultureInfo culture)
        {
            Resources.Culture = culture;
            Log.Current.Info("SetCurrentCalture (" + Resources.Culture.Name + ")");
            RaisePropertyChanged(nameof(Resources));
        }

        public string GetCultureId()
        {
            return Resources.Culture.Name;
        }

        /// <summary>
        /// Reduces the current culture to a language id. For en-US it returns "en"; a Chinese
        /// culture whose English name contains "traditional" gives "zh-Hant", and any other Chinese
        /// culture gives "zh-Hans".
        /// </summary>
        public string GetInternalLanguageId()
        {
            string languageId = null;
            if(Resources.Culture.TwoLetterISOLanguageName.Equals("zh"))
            {
                if(Resources.Culture.EnglishName.ToLower().Contains("traditional"))
                    languageId = "zh-Hant";
                else
                    languageId = "zh-Hans";
            }
            else
                languageId = Resources.Culture.TwoLetterISOLanguageName;

            return languageId;
        }

        /// <summary>
        /// Returns the shared list itself, so a caller that changes it also changes what
        /// ChangeCulture accepts.
        /// </summary>
        public static List<SupportLanguage> GetSupportLanguages()
        {
            return supportLanguages;
        }
    }
}
