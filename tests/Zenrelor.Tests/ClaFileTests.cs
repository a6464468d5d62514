/*
 * Tests ClaFile on a random .ini path in the temp folder, new for each test because xUnit builds a
 * fresh instance per test, and Dispose deletes it afterwards. The tests cover keys scoped to their
 * section, defaults for a missing file, section or key, and rewriting one key in place.
 */
using System;
using System.IO;
using Xunit;

namespace Zenrelor.Tests
{
    public class ClaFileTests : IDisposable
    {
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ini");

        public void Dispose()
        {
            File.Delete(path);
        }

        [Fact]
        public void ValueWrittenIsReadBackFromItsSection()
        {
            ClaFile.WriteIni("TimeServer", "Port", "123", path);
            ClaFile.WriteIni("FrmData", "Port", "4001", path);
            Assert.Equal("123", ClaFile.ReadIni("TimeServer", "Port", "", path));
            Assert.Equal("4001", ClaFile.ReadIni("FrmData", "Port", "", path));
        }

        [Fact]
        public void MissingFileSectionOrKeyGivesDefault()
        {
            Assert.Equal("0", ClaFile.ReadIni("Para", "AutoStart", "0", path));
            ClaFile.WriteIni("FrmData", "Code1", "1", path);
            Assert.Equal("0", ClaFile.ReadIni("Para", "Code1", "0", path));
            Assert.Equal("", ClaFile.ReadIni("FrmData", "Code2", "", path));
        }

        [Fact]
        public void WritingAgainReplacesValueAndKeepsOtherLines()
        {
            ClaFile.WriteIni("FrmData", "Code1", "1", path);
            ClaFile.WriteIni("FrmData", "Code2", "9", path);
            ClaFile.WriteIni("TimeServer", "IP", "127.0.0.1", path);
            ClaFile.WriteIni("FrmData", "Code1", "5", path);
            Assert.Equal("5", ClaFile.ReadIni("FrmData", "Code1", "", path));
            Assert.Equal("9", ClaFile.ReadIni("FrmData", "Code2", "", path));
            Assert.Equal("127.0.0.1", ClaFile.ReadIni("TimeServer", "IP", "", path));
            // The exact lines show the layout WriteIni builds: a new section goes at the end, a
            // new key goes right after its section's last entry, and a replaced key keeps its
            // position.
            Assert.Equal(new[] { "[FrmData]", "Code1=5", "Code2=9", "[TimeServer]", "IP=127.0.0.1" }, File.ReadAllLines(path));
        }
    }
}
