/*
 * Configuration values plus a list of slides and directory names. Three string properties hold
 * base64 text, and each has a JsonIgnore companion that decodes it as UTF-8 on every read, so only
 * the encoded form takes part in JSON serialization. Decoding is not cached, and a null or
 * malformed base64 value makes the getter throw ArgumentNullException or FormatException.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace DraleRen.Models.Settings
{
    public class Settings
    {
        public string ProductName { get; set; }
        public string DealerID { get; set; }
        public string LicenseAgreementPath { get; set; }
        public string Version { get; set; }
        public string CompanyName { get; set; }
        public string Slogan { get; set; }
        public int HttpTimeout { get; set; }
        public string LinkGeneratorKey { get; set; }
        public string ApiPublicUrl { get; set; }
        public string IsInsideOfficeUrl { get; set; }

        /// <summary>
        /// Excluded from JSON, so serializing writes only the encoded value and deserializing never
        /// tries to set this get-only property.
        /// </summary>
        [JsonIgnore]
        public string IsInsideOfficeUrlDecoded
        {
            get
            {
                var base64EncodedBytes = Convert.FromBase64String(IsInsideOfficeUrl);
                return Encoding.UTF8.GetString(base64EncodedBytes);
            }
        }

        public string IsInsideOfficeControlValue { get; set; }
        public string UpdateUrl { get; set; }
        public string ServerContainer { get; set; }
        public string MainInstallFileLocation { get; set; }
        [JsonIgnore]
        public string MainInstallFileLocationDecoded
        {
            get
            {
                byte[] base64EncodedBytes = Convert.FromBase64String(MainInstallFileLocation);
                return Encoding.UTF8.GetString(base64EncodedBytes);
            }
        }
        public string Build { get; set; }
        public string ModulesFolderLocation { get; set; }

        [JsonIgnore]
        public string ModulesFolderLocationDecoded
        {
            get
            {
                byte[] base64EncodedBytes = Convert.FromBase64String(ModulesFolderLocation);
                return Encoding.UTF8.GetString(base64EncodedBytes);
            }
        }
        public string ExeName { get; set; }
        public string MainManifestName { get; set; }
        public string AddEventApiKey { get; set; }
        public bool IsDarkTheme { get; set; }

        /// <summary>
        /// Each slide carries a name, a title and text. The list stays null unless the source
        /// supplies it.
        /// </summary>
        public List<Slide> Slides { get; set; }

        public string[] OpenAccessForDirectories { get; set; }

    }

    public class Slide
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
    }
}
