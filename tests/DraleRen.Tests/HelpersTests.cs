using System;
using System.IO;
using System.Linq;
using DraleRen.Helpers;
using Xunit;

namespace DraleRen.Tests
{
    public class HelpersTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public HelpersTests()
        {
            Program.Settings = SettingsTests.Read();
            Directory.CreateDirectory(_folder);
        }

        public void Dispose() => Directory.Delete(_folder, true);

        private string Write(string relativePath, string text)
        {
            var path = Path.Combine(_folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void CopyFilesMirrorsTreeAndOverwrites()
        {
            Write("source/a/one.txt", "new");
            Write("source/b/c/two.txt", "two");
            Directory.CreateDirectory(Path.Combine(_folder, "source", "empty"));
            Write("target/a/one.txt", "old");

            DirectoryHelper.CopyFiles(Path.Combine(_folder, "source"), Path.Combine(_folder, "target"));

            Assert.Equal("new", File.ReadAllText(Path.Combine(_folder, "target", "a", "one.txt")));
            Assert.Equal("two", File.ReadAllText(Path.Combine(_folder, "target", "b", "c", "two.txt")));
            Assert.True(Directory.Exists(Path.Combine(_folder, "target", "empty")));
        }

        [Fact]
        public void CleanFoldersRemovesOnlyEmptyFolders()
        {
            var install = Path.Combine(_folder, "install");
            Directory.CreateDirectory(Path.Combine(install, "Bin64", "empty"));
            Write("install/Projects/kept.txt", "kept");

            DirectoryHelper.CleanFolders(install);

            Assert.False(Directory.Exists(Path.Combine(install, "Bin64")));
            Assert.True(File.Exists(Path.Combine(install, "Projects", "kept.txt")));

            File.Delete(Path.Combine(install, "Projects", "kept.txt"));
            DirectoryHelper.CleanFolders(install);
            Assert.False(Directory.Exists(install));
        }

        [Fact]
        public void Md5CheckerGivesLowercaseHexOfFile()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MD5Checker.GetHash(Write("abc.txt", "abc")));
        }

        [Fact]
        public void IncludedLogIsTrimmedUnlessExtended()
        {
            var msiLog = Write("msi_log.txt", new string('x', 150000));

            Logger.IncludeLogFile(msiLog, false);
            Logger.IncludeLogFile(msiLog, true);

            var includes = File.ReadAllText(Logger.LogFn).Split(new[] { "Start including " + msiLog }, StringSplitOptions.None).Reverse().Take(2).ToArray();
            Assert.Contains(new string('x', 100000) + Environment.NewLine + "log file is too long, trimmed", includes[1]);
            Assert.DoesNotContain(new string('x', 100001), includes[1]);
            Assert.Contains(new string('x', 150000), includes[0]);
        }

        [Fact]
        public void RegistryOpenKeyErrorIsFoundOnlyInAReadableLog()
        {
            var withError = Write("error.txt", "MSI (s) (A0:B4) [12:00:00:000]: Product: kernel -- Error 1402. Could not open key: UNKNOWN\\Components\\ABC.  System error 5.");
            var withoutError = Write("ok.txt", "MSI (s) (A0:B4) [12:00:00:000]: Product: kernel -- Installation completed successfully.");

            Assert.True(MsiRepairHelper.IsRegistryOpenKeyError(withError));
            Assert.False(MsiRepairHelper.IsRegistryOpenKeyError(withoutError));
            Assert.False(MsiRepairHelper.IsRegistryOpenKeyError(Path.Combine(_folder, "missing.txt")));
        }
    }
}
