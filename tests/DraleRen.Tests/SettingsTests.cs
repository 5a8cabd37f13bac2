using System;
using System.IO;
using DraleRen.Models.Settings;
using Newtonsoft.Json;
using Xunit;

namespace DraleRen.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// The settings that Program reads from its WPF resource, read here from the same file.
        /// </summary>
        public static Settings Read() =>
            JsonConvert.DeserializeObject<Settings>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.json")));

        [Fact]
        public void SettingsJsonHoldsWhatTheStartNeeds()
        {
            var settings = Read();

            Assert.True(Uri.TryCreate(settings.IsInsideOfficeUrlDecoded, UriKind.Absolute, out var officeUrl));
            Assert.Equal(Uri.UriSchemeHttp, officeUrl.Scheme);
            Assert.False(string.IsNullOrEmpty(settings.MainInstallFileLocationDecoded));
            Assert.False(string.IsNullOrEmpty(settings.ModulesFolderLocationDecoded));
            Assert.True(settings.HttpTimeout > 0);
            Assert.EndsWith(".install", settings.MainManifestName);
        }
    }
}
