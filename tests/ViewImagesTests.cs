using System.Collections;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// An Image whose Source names no resource draws nothing and takes no click.
    /// </summary>
    public class ViewImagesTests
    {
        [Fact]
        public void EveryImageOfTheViewsNamesAResourceOfTheBuild()
        {
            var assembly = typeof(BundleGUI.Models.MainModel).Assembly;
            string[] resources;
            // The build stores XAML-referenced resources in this stream with lowercase keys, so
            // the sources are lowercased to match.
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream("BundleGUI.g.resources")))
            {
                resources = reader.Cast<DictionaryEntry>().Select(e => (string)e.Key).ToArray();
            }

            string views = Path.Combine(ToolRun.FindUp("001_BundleGUI"), "src", "Views");
            var images = Directory.GetFiles(views, "*.xaml")
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"<Image x:Name=""(\w+)""( Source=""pack://application:,,,/BundleGUI;component/([^""]+)"")?").Cast<Match>())
                .ToDictionary(m => m.Groups[1].Value, m => m.Groups[3].Value.ToLowerInvariant());

            // Adding or removing a named Image changes this list.
            Assert.Equal(new[] { "collapseCmps", "collapseCmps2", "expandCmps", "expandCmps2" }, images.Keys.OrderBy(k => k));
            Assert.All(images.Values, source => Assert.Contains(source, resources));
        }
    }
}
