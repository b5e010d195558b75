/*
 * Checks IniFile on temporary files. Section and key lookup must ignore case and surrounding
 * spaces, and a missing key, section or file must give the default. Writes must add a key inside
 * its section, replace a matching line and append a missing section, leaving all other lines as
 * they were.
 */
using System;
using System.IO;
using Xunit;

namespace HydraCompanySetting.Tests
{
    public class IniFileTests
    {
        [Fact]
        public void KeepsProfileFileRules()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "; comment\n[Config]\n SiteId =  7 \n\n[other]\nkey=old\n");
                IniFile iniFile = new IniFile(path);
                Assert.Equal("7", iniFile.GetString("config", "siteid", ""));
                Assert.Equal("none", iniFile.GetString("config", "companyid", "none"));
                Assert.Equal("none", iniFile.GetString("missing", "siteid", "none"));

                iniFile.WriteValue("CONFIG", "companyid", "9");
                iniFile.WriteValue("other", "KEY", "new");
                iniFile.WriteValue("pcinfo", "macaddr", "AA");
                // companyid lands before the blank line that ends [Config], and the replaced line
                // carries the key as it was written, "KEY".
                Assert.Equal(new[] { "; comment", "[Config]", " SiteId =  7 ", "companyid=9", "", "[other]", "KEY=new", "[pcinfo]", "macaddr=AA" }, File.ReadAllLines(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void MissingFileGivesDefaultAndIsCreatedOnWrite()
        {
            // Unlike GetTempFileName, a random name creates no file, so reading a missing file and
            // creating it on write are both tested.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            IniFile iniFile = new IniFile(path);
            Assert.Equal("none", iniFile.GetString("config", "siteid", "none"));
            iniFile.WriteValue("config", "siteid", "1");
            Assert.Equal(new[] { "[config]", "siteid=1" }, File.ReadAllLines(path));
            File.Delete(path);
        }
    }
}
