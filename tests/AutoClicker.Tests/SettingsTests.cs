using System.IO;
using AutoClicker.Properties;
using Xunit;

namespace AutoClicker.Tests
{
    public class SettingsTests
    {
        static string[] ConfigFiles
        {
            get { return Directory.GetFiles(TempDataHome.Folder, "ac.config", SearchOption.AllDirectories); }
        }

        [Fact]
        public void SavedLanguageIsReadBackAndResetGivesTheDefault()
        {
            TempDataHome.Use();
            ACSettingsProvider.Default?.Reset();
            var settings = new Settings();

            Assert.Equal("en", settings.Language);
            Assert.DoesNotContain("<setting", File.ReadAllText(Assert.Single(ConfigFiles)));

            settings.Language = "de";
            settings.Save();
            var reread = new Settings();
            Assert.Equal("de", reread.Language);

            ACSettingsProvider.Default.Reset();
            Assert.Empty(ConfigFiles);
            reread.Reload();
            Assert.Equal("en", reread.Language);

            reread.Language = "fr";
            ACSettingsProvider.Default.Reset();
            reread.Save();
            Assert.Equal("fr", new Settings().Language);
            reread.Reload();
            Assert.Equal("fr", reread.Language);
        }
    }
}
