using System.IO;
using DraleRen.Helpers;
using Xunit;

namespace DraleRen.Tests
{
    public class HelpersTests
    {
        [Fact]
        public void Md5CheckerGivesLowercaseHexOfFile()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "abc");

            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MD5Checker.GetHash(file));
        }
    }
}
