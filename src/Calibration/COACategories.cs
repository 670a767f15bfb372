/*
 * Reads group definitions from a spreadsheet embedded in the assembly and turns them into a map
 * from category to group record. Each row of a named range gives a group number, a category and a
 * comma-separated list of account numbers. Each account number is looked up in the input data's
 * allocation table, and all of its allocated values are merged into one set for that row's group.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Calibration
{
    class COACategories
    {
        public string Account { get; set; }
        public string Category { get; set; }
        public HashSet<int> GroupCOAs { get; set; }
        public COACategories(string acc, string cat, HashSet<int> coas)
        {
            Account = acc;
            Category = cat;
            GroupCOAs = coas;
        }

        internal static Dictionary<string, COACategories> ReadCOACategories(COAData inputCOAData)
        {
            int? lineItem = null;

            FlexCel.XlsAdapter.XlsFile xls = new FlexCel.XlsAdapter.XlsFile(false);
            Dictionary<string, COACategories> coaGroupsMapping = new Dictionary<string, COACategories>();

            //Get the COA groups excel file
            System.IO.Stream s = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Calibration.Icarus_COA_Groups.xlsx");
            xls.Open(s);
            //Read the COA groups data
            if (xls != null)
            {
                int nSheet = xls.GetSheetIndex("Groups_to_ICACOA");

                xls.ActiveSheet = nSheet;
                // The named range is looked up on the chosen sheet only; if it is absent, the
                // method returns an empty dictionary.
                FlexCel.Core.TXlsNamedRange rng = xls.GetNamedRange("__COAGroups__", nSheet);
                if (rng != null)
                {
                    int nRow;
                    int nTop = rng.Top;
                    int nLeft = rng.Left;
                    // The loop has no row limit: its only exit is a first-column cell that reads
                    // exactly "LAST ROW".
                    for (nRow = nTop; ; nRow += 1)
                    {
                        // A new set is made for each row, so groups never share a set instance.
                        HashSet <int> allLineItems = new HashSet<int>();

                        string grp_no = GetCellValueAsString(nRow, nLeft, xls);
                        if (grp_no == "LAST ROW") break;
                        string grp_Cat = GetCellValueAsString(nRow, nLeft + 1, xls);
                        string coas = GetCellValueAsString(nRow, nLeft + 2, xls);
                        // Example: "101, 205" splits into "101" and " 205"; Convert.ToInt32
                        // accepts the surrounding spaces, but an empty cell gives [""], which
                        // throws FormatException.
                        string[] allCOAs = coas.Split(new[] { ',' });
                        foreach (var acoa in allCOAs)
                        {
                            lineItem = Convert.ToInt32(acoa);
                            // Accounts missing from m_Allocations add nothing, and values repeated
                            // across accounts collapse in the set.
                            if (inputCOAData.m_Allocations.ContainsKey(lineItem.Value))
                            {
                                foreach (int value in inputCOAData.m_Allocations[lineItem.Value])
                                {
                                    allLineItems.Add(value);
                                }
                            }
                        }

                        // Keyed by category, so a repeated category makes Add throw. Example: with
                        // allocations 101→{1,2} and 205→{2,3}, the row ("G1","Labor","101,205")
                        // maps Labor to {1,2,3}.
                        coaGroupsMapping.Add(grp_Cat, new COACategories(grp_no, grp_Cat, allLineItems));
                    }
                }
            }
            return coaGroupsMapping;
        }

        /// <summary>
        /// A null cell becomes "", so the sentinel check and Split never see null.
        /// </summary>
        private static string GetCellValueAsString(int row, int col, FlexCel.XlsAdapter.XlsFile inputExcel)
        {
            object objValue = inputExcel.GetCellValue(row, col);
            string output = "";
            if (objValue != null)
            {
                output = objValue.ToString();
            }
            return output;
        }
    }
}
