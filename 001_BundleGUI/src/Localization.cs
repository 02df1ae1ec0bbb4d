/*
 * Chooses the UI language from the current culture and falls back to en_US when the culture is not
 * one of the nine listed locales. The matching XAML resource dictionary is loaded from the
 * assembly once and cached. That cached dictionary is merged into windows and read for dialog
 * strings. The first load also stores the chosen language on MainBA.Model, so that model must
 * exist before any method here touches the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Globalization;

namespace BundleGUI
{
    public class Localization
    {

        static string DefaultLanguage = "en_US";
        static List<string> LOCALS = new List<string>() {
            "en_US", "zh_CN", "zh_HK", "zh_TW", "ja_JP",
            "fr_FR", "de_DE", "it_IT", "ko_KR"
        };

        static ResourceDictionary resourceDict = null;

        public static string GetOSLanguage()
        {
            // Culture names use '-' while LOCALS and the resource file names use '_'. For example,
            // "zh-CN" becomes "zh_CN", which matches, while "en-GB" becomes "en_GB", which does
            // not, so en_US is used.
            return CultureInfo.CurrentCulture.Name.Replace('-', '_');
        }

        public static ResourceDictionary GetResourceDict()
        {
            // The first call fixes the language for the rest of the process, and later culture
            // changes are ignored.
            if (null == resourceDict)
            {
                String os_language = GetDefaultLanguage();
                MainBA.Model.OSLanguage = os_language;
                String uri = String.Format("pack://application:,,,/BundleGUI;component/Resources/languages/{0}.xaml", os_language);
                resourceDict = new ResourceDictionary
                {
                    Source = new Uri(uri, UriKind.Absolute)
                };
            }

            return resourceDict;
        }

        public static String GetDefaultLanguage()
        {
            String osLanguage = Localization.GetOSLanguage();
            if (!LOCALS.Contains(osLanguage))
                return Localization.DefaultLanguage;
            else
                return osLanguage;
        }

        public static void InitAppLanguage(Window window)
        {
            var rd = GetResourceDict();
            // Clearing first means repeated calls leave exactly one language dictionary merged,
            // not several stacked ones.
            window.Resources.MergedDictionaries.Clear();
            window.Resources.MergedDictionaries.Add(rd);
        }

        public static void LoadCustomActionDialogLocaleString()
        {
            ResourceDictionary rd = GetResourceDict();
            // Joins the message and the two button labels with '|' into one string. An indexer
            // lookup of a missing key returns null, and ToString on it then throws.
            String trackingARMRebootStr = rd["TrackingARMRebootMsg"].ToString()
                + "|"
                + rd["TrackingARMRebootOK"].ToString()
                + "|"
                + rd["TrackingARMRebootLater"].ToString();
            MainBA.Model.TrackingARMRebootStr = trackingARMRebootStr;
        }
    }
}
