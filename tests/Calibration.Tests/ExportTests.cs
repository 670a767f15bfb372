/*
 * Drives COAIndexingExcelWriter end to end on fresh copies of the sample, answering its level
 * dialog and message boxes through Ui. It compares the rows written at L1, L2 and L3 with expected
 * text joined by '|'. It also covers the dialog's preselection, Cancel and Help,
 * IndexingDataCreator dropping values read at another level, a workbook that can't be saved, and
 * missing input files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Calibration.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// The location name followed by its three factors, as they appear at the end of every
        /// exported row that has a location.
        /// </summary>
        const string Location = "Gulf Coast|1.1|1.2|1.05";

        [Fact]
        public void L1_OneRowPerAccount_ConflictingValuesLeftOutAndNamed()
        {
            List<string> rows;
            List<string> messages = Ui.Export(Ui.Sample(), 1, out rows);

            // Equipment and Instrumentation disagree across their COAs, so both are named in one
            // message. Only the conflicting value is blanked, which is why Equipment still shows
            // 105 in its other index column.
            Assert.Contains(messages, m => m.Contains("account(s) '(2) Equipment, (6) Instrumentation' have conflicting"));
            // Each row spans the account's lowest to highest COA number, as in '(9) Paint|901 -
            // 90000001'.
            Assert.Equal(new[] { "(2) Equipment|101 - 131||105|" + Location, "(3) Piping|301 - 302|95||" + Location, "(4) Civil|401 - 401|||" + Location,
                "(5) Steel|501 - 501|||" + Location, "(6) Instrumentation|601 - 602|||" + Location, "(7) Electrical|701 - 701|||" + Location,
                "(8) Insulation|801 - 801|||" + Location, "(9) Paint|901 - 90000001|120||" + Location }, rows);
        }

        [Fact]
        public void L1_AccountWithNoCOA_LeftOut()
        {
            string dir = Ui.Sample();
            string coa = Path.Combine(dir, "COA.DAT");
            // Dropping every COA.DAT line that contains 401 leaves Civil with no COA, so its row
            // is left out and seven rows remain.
            File.WriteAllLines(coa, File.ReadAllLines(coa).Where(line => !line.Contains("401")));
            List<string> rows;
            Ui.Export(dir, 1, out rows);

            Assert.Equal(7, rows.Count);
            Assert.DoesNotContain(rows, row => row.StartsWith("(4) Civil"));
        }

        [Fact]
        public void L2_OneRowPerCategory_ThroughAllocations()
        {
            List<string> rows;
            List<string> messages = Ui.Export(Ui.Sample(), 2, out rows);

            //Insulation and paint disagree too, but its first COA has no index: cleared, not named.
            Assert.Contains(messages, m => m.Contains("group(s) 'Instrumentation' have conflicting"));
            // At L2, rows carry a category number and name instead of an account. Rotating
            // equipment gets 110 through the allocations, while Static equipment has only 105.
            Assert.Equal(new[] { "1|Rotating equipment|110|105|" + Location, "2|Static equipment||105|" + Location, "3|Piping|95||" + Location,
                "4|Civil|||" + Location, "5|Steel|||" + Location, "6|Instrumentation|||" + Location, "7|Electrical|||" + Location,
                "8|Insulation and paint|||" + Location }, rows);
        }

        [Fact]
        public void L3_OneRowPerCOA_OfBothWidths_CardWithNoRangeSkipped()
        {
            string dir = Ui.Sample();
            string indexing = Path.Combine(dir, "INDEXING.DAT");
            // Inserts an X2 MATL card that has no COA range right after the level line. The export
            // must skip it without a message, hence the empty message list.
            File.WriteAllText(indexing, File.ReadAllText(indexing).Replace("CALIBRATION LEVEL:L1", "CALIBRATION LEVEL:L1\nX2 MATL            110.00"));
            List<string> rows;
            List<string> messages = Ui.Export(dir, 3, out rows);

            Assert.Empty(messages);
            // Thirteen rows, one for each COA in the sample COA.DAT, so index 7 is COA 601 and
            // index 12 is 90000001.
            Assert.Equal(13, rows.Count);
            Assert.Equal("(2) Equipment|101|Pumps|110|105|" + Location, rows[0]);
            Assert.Equal("(6) Instrumentation|601|Instruments||130|" + Location, rows[7]);
            Assert.Equal("(9) Paint|90000001|Touch-up paint|120||" + Location, rows[12]);
        }

        [Fact]
        public void L3_LocationCardsPast40_IgnoredWithWarning()
        {
            string dir = Ui.Sample();
            // Builds forty-one X4 LOCN cards, each padded to column 80 and followed by a from/to
            // range. The first forty name Gulf Coast for COA 101; the forty-first names Far East
            // for COA 102.
            File.WriteAllLines(Path.Combine(dir, "INDEXING.DAT"), Enumerable.Range(0, 41).Select(i =>
                ("X4 LOCN            1.05   1.10   1.20                   " + (i < 40 ? "Gulf Coast" : "Far East")).PadRight(80) + (i < 40 ? "101      101" : "102      102")));
            List<string> rows;
            List<string> messages = Ui.Export(dir, 3, out rows);

            Assert.Contains(messages, m => m.Contains("Maximum of 40 Location Indices exceed"));
            // Only the first forty cards are kept, so 102 ends at its name with no index or
            // location cells.
            Assert.Equal("(2) Equipment|101|Pumps|||" + Location, rows[0]);
            Assert.Equal("(2) Equipment|102|Compressors", rows[1]);
        }

        /// <summary>
        /// A file holding only a level line and no cards leaves L1 preselected. In the addCards
        /// case, the sample's other lines are kept and the level line is replaced.
        /// </summary>
        [Theory]
        [InlineData("CALIBRATION LEVEL:L3", true, 3)]
        [InlineData("CALIBRATION LEVEL:L2\nX2 MATL  101  102  110.00", false, 2)]
        [InlineData("CALIBRATION LEVEL:L3", false, 1)]
        public void Dialog_PreselectsIndexingLevel_CancelWritesNothing_HelpShowsTopic(string indexing, bool addCards, int preselected)
        {
            string dir = Ui.Sample();
            string file = Path.Combine(dir, "INDEXING.DAT");
            File.WriteAllText(file, addCards ? File.ReadAllText(file).Replace("CALIBRATION LEVEL:L1", indexing) : indexing);
            // With HtmlHelpExtractor registered, Help shows Calibration.chm from the data folder.
            // Without it, the help stub prints an empty file name.
            if (addCards)
                Registry.CurrentUser.CreateSubKey(Ui.InstallDirKey).SetValue("HtmlHelpExtractor", "extractor");
            // Captures standard output, where the help stub writes the file and topic it was asked
            // to show.
            TextWriter console = Console.Out;
            var help = new StringWriter();
            Console.SetOut(help);
            int level = -1, shown = 0;
            COAIndexingExcelWriter writer = null;
            try
            {
                // The handler records the preselected level, clicks Help, then Cancel.
                Ui.Answer(() => writer = new COAIndexingExcelWriter(Path.Combine(dir, "COA.DAT"), file, dir, Path.Combine(dir, "out.xlsx"), ref level), dialog =>
                {
                    shown = dialog.levelSelected;
                    dialog.Controls.Find("btnHelp", true).OfType<Button>().Single().PerformClick();
                    dialog.CancelButton.PerformClick();
                });
            }
            finally
            {
                Console.SetOut(console);
                // Removes the whole vendor key, so later tests start without the values registered
                // here.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\BelneLia", false);
            }

            Assert.Equal(preselected, shown);
            // After Cancel, bResult is false and the ref level is 0, even though it went in as -1.
            Assert.False(writer.bResult);
            Assert.Equal(0, level);
            Assert.Contains("topic 'CalibrationLevelSelection.htm'", help.ToString());
            Assert.Contains(addCards ? Path.Combine(dir, "Calibration.chm") : "file ''", help.ToString());
        }

        [Fact]
        public void ValuesLeftOut_WhenIndexingFileIsAtAnotherLevel()
        {
            // One record for COA 101 with L1 values, plus seven empty ones keyed 301 to 307, one
            // for each other account code.
            var data = new SortedList<int, IndexingData> { { 101, new IndexingData("EQ", 101, "Pumps", 110, 105, "Gulf Coast", 1.1, 1.2, 1.05) } };
            foreach (string account in new[] { "P", "C", "ST", "I", "E", "IN", "PT" })
                data.Add(data.Count + 300, new IndexingData(account, data.Count + 300, account, null, null, "", null, null, null));
            var creator = new IndexingDataCreator();
            var coaData = new COAData(Path.Combine(Ui.Sample(), "COA.DAT"));

            // Values survive only when the level argument matches the data's level: L1 for
            // GetL1Data, L2 for GetL2Data; any other level gives null.
            Assert.Equal(110, creator.GetL1Data(data, "L1")[0].MaterialIndex);
            Assert.Null(creator.GetL1Data(data, "L2")[0].MaterialIndex);
            Assert.Equal(110, creator.GetL2Data(data, "L2", coaData)[0].MaterialIndex);
            Assert.Null(creator.GetL2Data(data, "L3", coaData)[0].MaterialIndex);
        }

        [Fact]
        public void Write_ReturnsFalse_WhenWorkbookCannotBeWritten()
        {
            string dir = Ui.Sample();
            int level = 0;
            bool written = true;
            // The 'missing' folder doesn't exist, so saving fails. Write returns false and shows a
            // box whose text starts with 'Exception: '.
            List<string> messages = Ui.Answer(() => written = new COAIndexingExcelWriter(Path.Combine(dir, "COA.DAT"), Path.Combine(dir, "INDEXING.DAT"), dir,
                Path.Combine(dir, "missing", "out.xlsx"), ref level).Write(), Ui.Choose(3));

            Assert.False(written);
            Assert.Contains(messages, m => m.StartsWith("Exception: "));
        }

        [Theory]
        [InlineData("missing.DAT", "INDEXING.DAT", "InputCOAFile")]
        [InlineData("COA.DAT", "missing.DAT", "InputIndexingFile")]
        public void MissingInputFile_Throws(string coa, string indexing, string parameter)
        {
            string dir = Ui.Sample();
            int level = 0;
            // The ArgumentException's ParamName names whichever input file is missing.
            var error = Assert.Throws<ArgumentException>(() => new COAIndexingExcelWriter(Path.Combine(dir, coa), Path.Combine(dir, indexing), dir, Path.Combine(dir, "out.xlsx"), ref level));
            Assert.Equal(parameter, error.ParamName);
        }
    }
}
