// Stand-in for I2 Localization (I2.Loc.LocalizationManager): term lookup and language switching over the
// language data in Resources/I2Languages.csv, {[NAME]} parameters from the params managers.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public const string LanguageDataResource = "I2Languages";

        public delegate void OnLocalizeCallback();
        public static event OnLocalizeCallback OnLocalizeEvent;

        public static List<LanguageSource> Sources = new List<LanguageSource>();
        public static List<ILocalizationParamsManager> ParamManagers = new List<ILocalizationParamsManager>();

        // Enabled Localize components, kept by Localize.OnEnable/OnDisable.
        internal static List<Localize> s_Localizers = new List<Localize>();

        static string mCurrentLanguage;
        static string mCurrentLanguageCode;
        static bool mChangeCultureInfo;
        static HashSet<string> s_WarnedMissingTerms = new HashSet<string>();

        public static string CurrentLanguage
        {
            get { InitializeIfNeeded(); return mCurrentLanguage; }
            set
            {
                InitializeIfNeeded();
                LanguageData lang = FindLanguage(value, true);
                if (lang == null) { Debug.LogWarning("I2 Localization: language '" + value + "' is not in the language data"); return; }
                SetLanguageAndCode(lang);
            }
        }

        public static string CurrentLanguageCode
        {
            get { InitializeIfNeeded(); return mCurrentLanguageCode; }
            set
            {
                InitializeIfNeeded();
                string name = GetLanguageFromCode(value, true);
                if (string.IsNullOrEmpty(name)) { Debug.LogWarning("I2 Localization: language code '" + value + "' is not in the language data"); return; }
                SetLanguageAndCode(FindLanguage(name, false));
            }
        }

        public static bool IsRight2Left
        {
            get
            {
                string code = CurrentLanguageCode ?? "";
                string baseCode = code.Split('-')[0].ToLowerInvariant();
                return baseCode == "ar" || baseCode == "he" || baseCode == "fa" || baseCode == "ur";
            }
        }

        public static void UpdateSources()
        {
            Sources.Clear();
            // Here the language data is read as a CSV text asset, whereas I2 loads its global
            // LanguageSource asset from Resources under this name.
            TextAsset data = Resources.Load<TextAsset>(LanguageDataResource);
            if (data == null)
            {
                Debug.LogWarning("I2 Localization: no language data found (Resources/" + LanguageDataResource + ")");
                return;
            }
            Sources.Add(LanguageSource.FromCsv(data.text));
        }

        static void InitializeIfNeeded()
        {
            if (Sources.Count == 0) UpdateSources();
            // The stub starts on the first language in the data, whereas I2 picks the language
            // saved from an earlier run or the device's system language.
            if (string.IsNullOrEmpty(mCurrentLanguage))
            {
                foreach (LanguageSource source in Sources)
                {
                    if (source.mLanguages.Count > 0)
                    {
                        mCurrentLanguage = source.mLanguages[0].Name;
                        mCurrentLanguageCode = source.mLanguages[0].Code;
                        break;
                    }
                }
            }
        }

        static LanguageData FindLanguage(string name, bool allowDiscardRegion)
        {
            if (string.IsNullOrEmpty(name)) return null;
            foreach (LanguageSource source in Sources)
                foreach (LanguageData lang in source.mLanguages)
                    if (lang.Name == name) return lang;
            if (allowDiscardRegion)
            {
                string baseName = StripRegion(name);
                foreach (LanguageSource source in Sources)
                    foreach (LanguageData lang in source.mLanguages)
                        if (StripRegion(lang.Name) == baseName) return lang;
            }
            return null;
        }

        // "English (Canada)" -> "English"
        static string StripRegion(string name)
        {
            int i = name.IndexOf('(');
            return (i > 0 ? name.Substring(0, i) : name).Trim();
        }

        static void SetLanguageAndCode(LanguageData lang)
        {
            if (lang.Name == mCurrentLanguage && lang.Code == mCurrentLanguageCode) return;
            mCurrentLanguage = lang.Name;
            mCurrentLanguageCode = lang.Code;
            Debug.Log("I2 Localization: language set to " + mCurrentLanguage + " (" + mCurrentLanguageCode + ")");
            ApplyCultureInfo();
            LocalizeAll(true);
        }

        public static void EnableChangingCultureInfo(bool bEnable)
        {
            mChangeCultureInfo = bEnable;
            if (bEnable) ApplyCultureInfo();
        }

        static void ApplyCultureInfo()
        {
            if (!mChangeCultureInfo || string.IsNullOrEmpty(mCurrentLanguageCode)) return;
            try { CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo(mCurrentLanguageCode); }
            catch (CultureNotFoundException) { }
        }

        /// <summary>
        /// SkipDisabled is ignored here and in GetAllLanguages, since this stub has no way to
        /// disable a language.
        /// </summary>
        public static bool HasLanguage(string Language, bool AllowDiscardRegion = true, bool Initialize = true, bool SkipDisabled = true)
        {
            if (Initialize) InitializeIfNeeded();
            return FindLanguage(Language, AllowDiscardRegion) != null;
        }

        public static string GetLanguageFromCode(string Code, bool exactMatch)
        {
            InitializeIfNeeded();
            // Here exactMatch is ignored and a code must match whole, ignoring case, whereas I2
            // with exactMatch false also accepts a code that differs only in region.
            if (string.IsNullOrEmpty(Code)) return "";
            foreach (LanguageSource source in Sources)
                foreach (LanguageData lang in source.mLanguages)
                    if (string.Equals(lang.Code, Code, System.StringComparison.OrdinalIgnoreCase)) return lang.Name;
            return "";
        }

        public static List<string> GetAllLanguages(bool SkipDisabled = true)
        {
            InitializeIfNeeded();
            List<string> names = new List<string>();
            foreach (LanguageSource source in Sources)
                foreach (LanguageData lang in source.mLanguages)
                    if (!names.Contains(lang.Name)) names.Add(lang.Name);
            return names;
        }

        /// <summary>Translation in the current language; a missing term gives back the term itself (never null).</summary>
        public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true)
        {
            // The right-to-left arguments are ignored, so right-to-left text is never reshaped
            // here as I2 does when FixForRTL is set.
            InitializeIfNeeded();
            if (string.IsNullOrEmpty(Term)) return "";
            foreach (LanguageSource source in Sources)
            {
                string translation;
                if (source.TryGetTranslation(Term, source.GetLanguageIndex(mCurrentLanguage), out translation))
                    return translation;
            }
            if (s_WarnedMissingTerms.Add(Term))
                Debug.LogWarning("I2 Localization: missing term '" + Term + "'");
            return Term;
        }

        /// <summary>Replaces each {[NAME]} with the value from root's params managers, then the global ones.</summary>
        public static void ApplyLocalizationParams(ref string translation, GameObject root)
        {
            if (string.IsNullOrEmpty(translation)) return;
            List<ILocalizationParamsManager> local = new List<ILocalizationParamsManager>();
            if (root != null)
                foreach (Component c in root.GetComponents<Component>())
                {
                    ILocalizationParamsManager pm = c as ILocalizationParamsManager;
                    if (pm != null) local.Add(pm);
                }
            int start = 0;
            while (true)
            {
                int open = translation.IndexOf("{[", start, System.StringComparison.Ordinal);
                if (open < 0) break;
                int close = translation.IndexOf("]}", open + 2, System.StringComparison.Ordinal);
                if (close < 0) break;
                string name = translation.Substring(open + 2, close - open - 2);
                string value = GetParamValue(name, local);
                if (value == null) { start = close + 2; continue; }
                translation = translation.Substring(0, open) + value + translation.Substring(close + 2);
                start = open + value.Length;
            }
        }

        static string GetParamValue(string name, List<ILocalizationParamsManager> local)
        {
            foreach (ILocalizationParamsManager pm in local)
            {
                string v = pm.GetParameterValue(name);
                if (v != null) return v;
            }
            foreach (ILocalizationParamsManager pm in ParamManagers)
            {
                string v = pm.GetParameterValue(name);
                if (v != null) return v;
            }
            return null;
        }

        public static void LocalizeAll(bool Force = false)
        {
            foreach (Localize loc in s_Localizers.ToArray())
                if (loc != null) loc.OnLocalize(Force);
            if (OnLocalizeEvent != null) OnLocalizeEvent();
        }

        /// <summary>Test hook: forget the loaded data, chosen language, params managers and localizers.</summary>
        public static void ResetForTests()
        {
            Sources.Clear(); ParamManagers.Clear(); s_Localizers.Clear(); s_WarnedMissingTerms.Clear();
            mCurrentLanguage = null; mCurrentLanguageCode = null; mChangeCultureInfo = false; OnLocalizeEvent = null;
        }
    }
}
