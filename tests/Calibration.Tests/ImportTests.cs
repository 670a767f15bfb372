/*
 * Runs CalibrationReportDataWriter.Initialize on the sample's L1, L2 and L3 report workbooks and
 * checks, line by line, the INDEXING.DAT it rewrites. It also covers reading the Icarus COAs from
 * the system cache folder when COA.DAT is gone. Finally, it covers the cases where Initialize
 * refuses and leaves the file as it was.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Calibration.Tests
{
    public class ImportTests
    {
        /// <summary>
        /// Lays out a card as the writer should: kind and value padded to 80 columns, the from COA
        /// padded to 9, then the to COA. For example, Card("X2 MATL", "112.00", 101, 131) ends in
        /// '101      131'.
        /// </summary>
        static string Card(string kind, string value, int from, int to)
        {
            return (kind + "            " + value).PadRight(80) + from.ToString().PadRight(9) + to;
        }

        /// <summary>
        /// The expected cards for each report: L1 covers whole accounts such as 101 to 131, while
        /// L2 and L3 give narrower COA ranges.
        /// </summary>
        public static IEnumerable<object[]> Levels()
        {
            yield return new object[] { "L1Report.xlsx", "L1 - Account Basis", new[] { Card("X2 MATL", "112.00", 101, 131), Card("X2 MATL", "90.00", 301, 302),
                Card("X3 MHRS", "105.00", 101, 131), Card("X3 MHRS", "120.00", 601, 602) } };
            yield return new object[] { "L2Report.xlsx", "L2 - COA Group Basis", new[] { Card("X2 MATL", "110.00", 101, 102), Card("X2 MATL", "95.00", 301, 302),
                Card("X2 MATL", "120.00", 801, 90000001), Card("X3 MHRS", "105.00", 101, 131), Card("X3 MHRS", "130.00", 601, 602) } };
            yield return new object[] { "L3Report.xlsx", "L3 - COA Basis", new[] { Card("X2 MATL", "110.00", 101, 102), Card("X2 MATL", "95.00", 301, 302),
                Card("X2 MATL", "120.00", 901, 90000001), Card("X3 MHRS", "105.00", 101, 131), Card("X3 MHRS", "130.00", 601, 602) } };
        }

        [Theory]
        [MemberData(nameof(Levels))]
        public void Report_RewritesIndexingFile(string report, string level, string[] cards)
        {
            string dir = Ui.Sample();
            bool result = false;
            List<string> messages = Ui.Answer(() => result = new CalibrationReportDataWriter().Initialize(Path.Combine(dir, "report", report), level), null);

            Assert.True(result);
            Assert.Contains(messages, m => m.Contains("Indexing file will be overwritten"));
            Assert.Contains(messages, m => m.Contains("Indexing file is updated successfully."));
            // The file must be exactly the COA FILE line, then the first two characters of the
            // level name, then the cards in this order.
            Assert.Equal(new[] { "COA FILE:COA.DAT", "CALIBRATION LEVEL:" + level.Substring(0, 2) }.Concat(cards), File.ReadAllLines(Path.Combine(dir, "INDEXING.DAT")));
        }

        [Fact]
        public void NoCOAFile_ReadsIcarusCOAFromSystemCacheDir()
        {
            string dir = Ui.Sample();
            // With COA.DAT deleted, the embedded ICARUS.COA resource is copied into a cache
            // folder, and that folder is registered as SystemCacheDir.
            File.Delete(Path.Combine(dir, "COA.DAT"));
            string cache = Directory.CreateDirectory(Path.Combine(dir, "cache")).FullName;
            using (Stream coa = typeof(COAData).Assembly.GetManifestResourceStream("Calibration.ICARUS.COA"), copy = File.Create(Path.Combine(cache, "ICARUS.COA")))
                coa.CopyTo(copy);
            Registry.CurrentUser.CreateSubKey(Ui.InstallDirKey).SetValue("SystemCacheDir", cache);
            try
            {
                Ui.Answer(() => Assert.True(new CalibrationReportDataWriter().Initialize(Path.Combine(dir, "report", "L1Report.xlsx"), "L1 - Account Basis")), null);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\BelneLia", false);
            }
            // The L1 equipment card now spans the Icarus numbers 110 to 140 instead of the
            // sample's 101 to 131.
            Assert.Contains(Card("X2 MATL", "112.00", 110, 140), File.ReadAllLines(Path.Combine(dir, "INDEXING.DAT")));
        }

        /// <summary>
        /// A missing indexing file gives one message, and the unknown level 'L4 - Plant Basis'
        /// fails with no message. Answering Cancel to the overwrite prompt fails after that one
        /// prompt.
        /// </summary>
        [Theory]
        [InlineData("INDEXING.DAT", "L3 - COA Basis", DialogResult.OK, "Indexing file not found")]
        [InlineData(null, "L4 - Plant Basis", DialogResult.OK, null)]
        [InlineData(null, "L3 - COA Basis", DialogResult.Cancel, "Indexing file will be overwritten")]
        public void Refused_LeavesIndexingFile(string deleted, string level, DialogResult answer, string message)
        {
            string dir = Ui.Sample();
            if (deleted != null)
                File.Delete(Path.Combine(dir, deleted));
            string before = deleted == null ? File.ReadAllText(Path.Combine(dir, "INDEXING.DAT")) : null;
            bool result = true;
            // The answer is applied to every message box, so Cancel refuses the overwrite.
            List<string> messages = Ui.Answer(() => result = new CalibrationReportDataWriter().Initialize(Path.Combine(dir, "report", "L3Report.xlsx"), level), null, answer);

            Assert.False(result);
            Assert.Equal(message == null ? 0 : 1, messages.Count);
            Assert.True(message == null || messages[0].Contains(message));
            if (before != null)
                Assert.Equal(before, File.ReadAllText(Path.Combine(dir, "INDEXING.DAT")));
        }
    }
}
