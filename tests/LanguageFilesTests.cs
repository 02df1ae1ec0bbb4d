using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The window reads its texts by key from the dictionary of the system's language and throws
    /// on a key the dictionary lacks.
    /// </summary>
    public class LanguageFilesTests
    {
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

        private static string[] Keys(string file)
        {
            // The keys are sorted so that comparing two files ignores element order.
            return XElement.Load(file).Elements().Select(e => (string)e.Attribute(Xaml + "Key")).OrderBy(k => k).ToArray();
        }

        [Fact]
        public void EveryLanguageHoldsEveryKeyTheCodeReads()
        {
            string bundle = ToolRun.FindUp("001_BundleGUI");
            string languages = Path.Combine(bundle, "Resources", "languages");
            string[] english = Keys(Path.Combine(languages, "en_US.xaml"));

            var read = Directory.GetFiles(Path.Combine(bundle, "src"), "*.*", SearchOption.AllDirectories)
                .Where(f => f.EndsWith(".cs") || f.EndsWith(".xaml"))
                .Where(f => !f.EndsWith("InstallDockerImageTask.cs"))
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"GetLocalizationValue\(""(\w+)""|(?:rd|resourceDict|localization)\[""(\w+)""\]|DynamicResource (\w+)").Cast<Match>())
                .Select(m => m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value)
                .Concat(new[] { "InstallCompleted", "InstallFailed", "InstallCancelled", "UninstallCompleted", "UninstallFailed", "UninstallCancelled" });
            // Every key the code reads must be in en_US.
            Assert.Empty(read.Except(english));

            foreach (string language in new[] { "en_US", "zh_CN", "zh_HK", "zh_TW", "ja_JP", "fr_FR", "de_DE", "it_IT", "ko_KR" })
            {
                string file = Path.Combine(languages, language + ".xaml");
                // Each language must hold exactly the English keys, with none missing or extra.
                Assert.Equal(english, Keys(file));
                var texts = XElement.Load(file).Elements().ToDictionary(e => (string)e.Attribute(Xaml + "Key"), e => e.Value);
                // No TrackingARMReboot text may contain '|'.
                Assert.DoesNotContain(texts.Where(t => t.Key.StartsWith("TrackingARMReboot")), t => t.Value.Contains("|"));
                // These two texts must keep their {0} placeholder in every language.
                Assert.Contains("{0}", texts["SetupRequiredText"]);
                Assert.Contains("{0}", texts["NotEnoughSpace"]);
            }
        }
    }
}
