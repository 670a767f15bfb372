/*
 * Checks COAData against the sample COA.DAT and against a small augmented file the test writes
 * itself. It covers which COA numbers get definitions, the group and name each one carries, and
 * how allocations map a number to a list. It also checks what GetAllCOANumInRange returns when one
 * end of the range is not a defined COA.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Calibration.Tests
{
    public class COADataTests
    {
        [Fact]
        public void UserFile_ReadsCardsOfBothWidths()
        {
            var data = new COAData(Path.Combine(Ui.Sample(), "COA.DAT"));

            // Keys come back in ascending order, from three-digit numbers up to the eight-digit
            // 90000001, so cards of both widths must be read.
            Assert.Equal(new[] { 101, 102, 131, 301, 302, 401, 501, 601, 602, 701, 801, 901, 90000001 }, data.m_Definitions.Keys);
            Assert.Equal("PT Touch-up paint", data.m_Definitions[90000001].Group + " " + data.m_Definitions[90000001].Name);
            Assert.Equal("I Control valves", data.m_Definitions[602].Group + " " + data.m_Definitions[602].Name);
            // Allocation 140 maps to the single COA 131, while 100 has no allocation entry at all.
            Assert.Equal(new[] { 131 }, data.m_Allocations[140]);
            Assert.Equal(new[] { 90000001 }, data.m_Allocations[920]);
            Assert.False(data.m_Allocations.ContainsKey(100));
        }

        [Fact]
        public void AugmentedFile_BuildsOnIcarusCOAs()
        {
            string file = Path.Combine(Ui.Sample(), "AUG.DAT");
            File.WriteAllLines(file, new[] { "A1       110     Feed pumps", "A1       150     Agitators", "A1       350     Tracing", "A2       120  120  150" });
            var data = new COAData(file);

            Assert.Equal("EQ Feed pumps", data.m_Definitions[110].Group + " " + data.m_Definitions[110].Name);
            Assert.Equal("EQ Agitators", data.m_Definitions[150].Group + " " + data.m_Definitions[150].Name);
            Assert.Equal("P", data.m_Definitions[350].Group);
            // 920 is not written to this file, so its name can only come from the Icarus COA set
            // that the augmented file builds on.
            Assert.Equal("Steel painting", data.m_Definitions[920].Name);
            // The A2 card on 120 sends it to 150, while 130, which has no card, maps to itself.
            Assert.Equal(new[] { 150 }, data.m_Allocations[120]);
            Assert.Equal(new[] { 130 }, data.m_Allocations[130]);
        }

        /// <summary>
        /// Against the sample keys 101, 102, 131, 301, 302 and so on: an undefined single number
        /// gives null, and a span with no defined COA gives an empty list. An undefined end keeps
        /// the defined numbers inside the bounds, e.g. 103 to 400 gives 131, 301, 302.
        /// </summary>
        [Theory]
        [InlineData(102, 102, "102")]
        [InlineData(103, 103, null)]
        [InlineData(101, 301, "101,102,131,301")]
        [InlineData(100, 131, "101,102,131")]
        [InlineData(102, 300, "102,131")]
        [InlineData(103, 400, "131,301,302")]
        [InlineData(132, 300, "")]
        public void GetAllCOANumInRange_EitherEndUndefined(int from, int to, string expected)
        {
            var data = new COAData(Path.Combine(Ui.Sample(), "COA.DAT"));
            List<int> coas = data.GetAllCOANumInRange(ref data.m_Definitions, from, to);
            Assert.Equal(expected, coas == null ? null : string.Join(",", coas));
        }
    }
}
