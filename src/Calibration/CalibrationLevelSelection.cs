/*
 * Shows a dialog for picking calibration level 1, 2 or 3 with radio buttons and opens
 * Calibration.chm from the given help directory. The help file is set up in the constructor, shown
 * by the help button and closed when the form closes. Level 1 is preselected, and indexing data
 * can preset level 2 or 3.
 */
using System;
using System.IO;
using System.Windows.Forms;
using EEHTMLHelp;

namespace Calibration
{
    public partial class CalibrationLevelSelection : Form
    {
        private EEHelp help = new EEHelp();

        public int levelSelected
        {
            // Checks L3 before L2 and falls back to 1 when neither is checked.
            get { return rbL3.Checked ? 3 : rbL2.Checked ? 2 : 1; }
        }

        public CalibrationLevelSelection(string helpDir, string calibrationLevelSpec, bool indexingData)
        {
            InitializeComponent();
            help.InitHTMLHelp(Path.Combine(helpDir, "Calibration.chm"));

            rbL1.Checked = true;
            if (indexingData)
            {
                // Matching is exact and case-sensitive: "L3" makes levelSelected return 3, while
                // "l3" or "L4" leaves it at 1.
                rbL2.Checked = calibrationLevelSpec == "L2";
                rbL3.Checked = calibrationLevelSpec == "L3";
            }
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            help.DisplayHTMLHelp("CalibrationLevelSelection.htm");
        }

        private void CalibrationLevelSelection_FormClosed(object sender, FormClosedEventArgs e)
        {
            help.CloseHTMLHelp();
        }
    }
}
