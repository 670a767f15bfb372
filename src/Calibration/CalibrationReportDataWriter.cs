/*
 * Reads calibration index values from a report workbook and rewrites an indexing file as material
 * (X2) and manhour (X3) index cards. Initialize is the entry point. It derives the COA and
 * indexing file paths from the workbook's location, picks a calibration level from a label, loads
 * COA definitions through COAData and runs the writer for that level. Level 1 turns account rows
 * straight into cards. Levels 2 and 3 first fill per-COA sorted lists, which WriteCardsToFile
 * compresses into range cards before overwriting the file. The thread culture is en-US meanwhile,
 * so culture-sensitive parsing and formatting follow en-US rules.
 */
using FlexCel.XlsAdapter;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Calibration
{
    /// <summary>
    /// Exposed to COM under a fixed GUID and ProgId with no class interface, so COM clients reach
    /// it through ICalibrationReportDataWriter.
    /// </summary>
    [ComVisibleAttribute(true)]
    [Guid("1722FAE5-A69F-4A3D-AA79-1705FE116123")]
    [ProgId("Calibration.CalibrationReportDataWriter")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CalibrationReportDataWriter : ICalibrationReportDataWriter
    {
        /// <summary>
        /// Paths set by Initialize; _coafilename may be replaced by a cache-directory fallback.
        /// </summary>
        private string _coafilename = null;
        private string _indexingfile = null;
        private string _excelfile = null;
        private COAData _coadata = null;

        /// <summary>
        /// One entry per COA from COAData, handed to IndexingDataCreator to build the per-level
        /// data.
        /// </summary>
        private System.Collections.Generic.SortedList<int, IndexingData> _lstIndexingData = new System.Collections.Generic.SortedList<int, IndexingData>();
        /// <summary>
        /// Material index per COA number (manhour in the next list), filled by SetL2Card or
        /// SetL3Card; sorted keys let OptimizeList merge neighbouring COAs with equal values.
        /// </summary>
        private System.Collections.Generic.SortedList<int, double?> _lstMaterial = new System.Collections.Generic.SortedList<int, double?>();
        private System.Collections.Generic.SortedList<int, double?> _lstManhour = new System.Collections.Generic.SortedList<int, double?>();
        /// <summary>
        /// 1, 2 or 3 after Initialize; written into the file as "CALIBRATION LEVEL:L" plus this
        /// number.
        /// </summary>
        private int _calibrationlevel = 0;
        private XlsFile xlFile = null;

        /// <summary>
        /// Per-level data, built on first use and kept for later calls on the same instance.
        /// </summary>
        private List<COAGroups> _l1data = null;
        private List<L2Calibration> _l2data = null;
        private Dictionary<string, COACategories> _l2Categories = null;
        private List<IndexingData> _l3data = null;

        private CultureInfo m_OldCultureInfo = null;
        private CultureInfo m_CurCulture = null;

        /// <summary>
        /// Card text by type: X2 material, X3 manhour. WriteCardsToFile writes them in X2, X3, X4
        /// order, and Initialize does not clear them.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> _cards = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>() 
                    { {"X2", new System.Collections.Generic.List<string>()}, 
                      {"X3", new System.Collections.Generic.List<string>()}, 
                      {"X4", new System.Collections.Generic.List<string>()} 
                    };


        /// <summary>
        /// Returns false for an unrecognised level label, a missing indexing file, a cancelled
        /// overwrite prompt or a missing cache-directory COA file. Otherwise it returns true after
        /// the level's writer runs, even if that writer showed an error message.
        /// </summary>
        public bool Initialize(string excelfile, string calibrationLevel)
        {
            // Only these three lists are reset; _cards and the cached level data keep what earlier
            // calls put there.
            _lstIndexingData.Clear();
            _lstMaterial.Clear();
            _lstManhour.Clear();

            // Both files sit in the parent of the workbook's folder: a workbook in X\Reports gives
            // X\Reports\..\INDEXING.DAT.
            _coafilename = System.IO.Path.GetDirectoryName(excelfile) + @"\..\COA.DAT";
            _indexingfile = System.IO.Path.GetDirectoryName(excelfile) + @"\..\INDEXING.DAT";
            _excelfile = excelfile;

            // Matched by substring, so any label containing one of these phrases is accepted; the
            // L1 test runs first.
            if (calibrationLevel.Contains("L1 - Account Basis"))
                _calibrationlevel = 1;
            else if (calibrationLevel.Contains("L2 - COA Group Basis"))
                _calibrationlevel = 2;
            else if (calibrationLevel.Contains("L3 - COA Basis"))
                _calibrationlevel = 3;
            else
                return false;


            // The indexing file must already exist because WriteCardsToFile keeps its "COA FILE:"
            // line; the user confirms the overwrite first.
            if (System.IO.File.Exists(_indexingfile))
            {
                if (System.Windows.Forms.MessageBox.Show("Indexing file will be overwritten.\n\nSelect OK to continue.", "Aspen Icarus Reporter", System.Windows.Forms.MessageBoxButtons.OKCancel)
                       == DialogResult.Cancel)
                    return false;
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Indexing file not found.\n\nPlease select Indexing file in the project before using this feature.", "Aspen Icarus Reporter", System.Windows.Forms.MessageBoxButtons.OK);
                return false;
            }


            // Without COA.DAT beside the project, the COA file in the cache directory named in the
            // registry is used. When that directory does not exist, the path is left unchanged.
            if (!System.IO.File.Exists(_coafilename))
            {
                //read from system cache dir
                string systemcachedir = ReadRegistryInfo("SystemCacheDir");
                if (System.IO.Directory.Exists(systemcachedir))
                {
                    _coafilename = systemcachedir + "\\ICARUS.COA";

                    if (!System.IO.File.Exists(_coafilename))
                    {
                        System.Windows.Forms.MessageBox.Show("Input COA.DAT file is not found.", "Aspen Icarus Reporter", System.Windows.Forms.MessageBoxButtons.OK);
                        return false;
                    }
                }
            }

            // The culture is switched before the workbook is opened and values are parsed, and set
            // back after the level's writer returns.
            m_OldCultureInfo = Thread.CurrentThread.CurrentCulture;
            m_CurCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = m_CurCulture;


            xlFile = new XlsFile(_excelfile, false);
            _coadata = new COAData(_coafilename);

            // Seeds one IndexingData per COA definition with group, number and name; the index
            // fields start null or empty.
            foreach (var item in _coadata.m_Definitions)
            {
                _lstIndexingData.Add(item.Key, new IndexingData(item.Value.Group, item.Key, item.Value.Name, null, null, string.Empty, null, null, null)); 
            }

            if (_calibrationlevel == 1)
            {
                WriteL1IndexingFile();
            }
            else if (_calibrationlevel == 2)
            {
                WriteL2IndexingFile();
            }
            else if (_calibrationlevel == 3)
                WriteL3IndexingFile();

            Thread.CurrentThread.CurrentCulture = m_OldCultureInfo;

            return true;
        }

        /// <summary>
        /// Level 3 has one workbook row per COA. Rows start below the header of the named range, or
        /// at its top when only the table-style name exists, and run until column 1 reads
        /// "Totals:". Column 2 holds the COA, 12 the manhour index and 13 the material index.
        /// </summary>
        private void WriteL3IndexingFile()
        {
            if (_l3data == null)
            {
                IndexingDataCreator icc = new IndexingDataCreator();
                _l3data = icc.GetL3Data(_lstIndexingData);
            }

            try
            {

                // The active sheet is searched for the plain range name first and the table-style
                // name second.
                FlexCel.Core.TXlsNamedRange namedrange = xlFile.GetNamedRange("_0_TAQ_TDC_COABasis", xlFile.ActiveSheet);
                bool usedTableName = false;

                if (namedrange == null)
                {
                    namedrange = xlFile.GetNamedRange("__TBL_0_TAQ_TDC_COABasis__X", xlFile.ActiveSheet);
                    usedTableName = true;
                }

                if (namedrange != null)
                {
                    int r = namedrange.Top + 1;
                    if (usedTableName)
                        r = namedrange.Top;

                    while (this.GetCellValueAsString(r, 1) != "Totals:")
                    {

                        double? matindex = Helper.ParseDoubleFromString(this.GetCellValueAsString(r, 13));
                        double? mhindex = Helper.ParseDoubleFromString(this.GetCellValueAsString(r, 12));
                        int? coa = Helper.ParseInt32FromString(this.GetCellValueAsString(r, 2));
                        this.SetL3Card(coa, matindex, mhindex);
                        r++;
                    }

                    this.WriteCardsToFile();
                }

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Exception", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }

        }

        /// <summary>
        /// Stores both indexes only for a COA found in _l3data; a null or unknown COA is ignored,
        /// and a repeated COA overwrites earlier values.
        /// </summary>
        private void SetL3Card(int? coa, double? matindex, double? mhindex)
        {
            if (_l3data == null)
                return;
            IndexingData card = _l3data.Find(x => x.COA == coa);
            if (card != null)
            {
                _lstMaterial[card.COA] = matindex;
                _lstManhour[card.COA] = mhindex;
            }
        }

        /// <summary>
        /// Level 1 has one row per account, from the first data row to the row before the "_TDC"
        /// named range. Column 2 holds the account label, 14 the manhour index and 15 the material
        /// index. Cards are built per account by SetL1Card, not through the sorted lists.
        /// </summary>
        private void WriteL1IndexingFile()
        {

            if (_l1data == null)
            {
                IndexingDataCreator icc = new IndexingDataCreator();
                _l1data = icc.GetL1Data(_lstIndexingData, "L" + _calibrationlevel);
            }

            try
            {
                FlexCel.Core.TXlsNamedRange namedrange = xlFile.GetNamedRange("_00_TAQ_TDC_AcctSumry_Cal", xlFile.ActiveSheet);
                bool usedTableName = false;
                if (namedrange == null)
                {
                    namedrange = xlFile.GetNamedRange("__TBL_00_TAQ_TDC_AcctSumry_Cal__X", xlFile.ActiveSheet);
                    usedTableName = true;
                }

                if (namedrange != null)
                {
                    int r = -1;

                    int sr = namedrange.Top + 1;
                    // The top row of the "_TDC" range bounds the loop below, so that name must
                    // exist on the active sheet.
                    int tr = xlFile.GetNamedRange("_TDC", xlFile.ActiveSheet).Top;

                    if (usedTableName)
                        sr = namedrange.Top;
                    r = sr;
                    for (r = sr; r < tr; r++)
                    {

                        double? matindex = Helper.ParseDoubleFromString(this.GetCellValueAsString(r, 15));
                        double? mhindex = Helper.ParseDoubleFromString(this.GetCellValueAsString(r, 14));
                        this.SetL1Card(this.GetCellValueAsString(r, 2), matindex, mhindex);

                    }

                    this.WriteCardsToFile();

                }

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Exception", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }

        }

        /// <summary>
        /// Spreads a category's indexes to every COA in that category. The first value set for a
        /// COA is stored as it is, even null; a later category overwrites it only with a present
        /// value other than 100. For example, COA 310 gets 95, then a later row with 100 leaves 95,
        /// while 110 replaces it.
        /// </summary>
        private void SetL2Card(string category, double? matindex, double? mhindex)
        {
            if (_l2data == null || _l2Categories == null)
                return;

            L2Calibration l2 = _l2data.Find(x => x.Category == category);
            if (l2 != null && _l2Categories.ContainsKey(category))
            {
                foreach (int coa in _l2Categories[category].GroupCOAs)
                {
                    if (!_lstMaterial.ContainsKey(coa))
                        _lstMaterial[coa] = matindex;
                    else
                    {
                        if (matindex.HasValue && matindex.Value != 100)
                        {
                            _lstMaterial[coa] = matindex;
                        }

                    }
                    if (!_lstManhour.ContainsKey(coa))
                        _lstManhour[coa] = mhindex;
                    else
                    {
                        if (mhindex.HasValue && mhindex.Value != 100)
                        {
                            _lstManhour[coa] = mhindex;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Level 2 rows are read like level 3, but column 2 holds a category name that SetL2Card
        /// expands through _l2Categories.
        /// </summary>
        private void WriteL2IndexingFile()
        {
            if (_l2data == null)
            {
                IndexingDataCreator icc = new IndexingDataCreator();
                _l2data = icc.GetL2Data(_lstIndexingData, "L" + _calibrationlevel, _coadata);
            }
            if (_l2Categories == null)
                _l2Categories = COACategories.ReadCOACategories(_coadata);

            try
            {

                FlexCel.Core.TXlsNamedRange namedrange = xlFile.GetNamedRange("_0_TAQ_TDC_COAGroupBasis", xlFile.ActiveSheet);
                bool usedTableName = false;
                if (namedrange == null)
                {
                    namedrange = xlFile.GetNamedRange("__TBL_0_TAQ_TDC_COAGroupBasis__X", xlFile.ActiveSheet);
                    usedTableName = true;
                }

                if (namedrange != null)
                {
                    int r = namedrange.Top + 1;
                    if (usedTableName)
                        r = namedrange.Top;

                    while (this.GetCellValueAsString(r, 1) != "Totals:")
                    {


                        double? matindex = Helper.ParseDoubleFromString(this.GetCellValueAsString(r, 13));
                        double? mhindex = Helper.ParseDoubleFromString(this.GetCellValueAsString(r, 12));
                        this.SetL2Card(this.GetCellValueAsString(r, 2), matindex, mhindex);
                        r++;
                    }

                    this.WriteCardsToFile();
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Exception", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Finds the account in _l1data, mapping the sheet label "(6) Instruments" to "(6)
        /// Instrumentation". The span comes from the first and third space-separated tokens of
        /// GroupAccNo, so "100 - 299" gives 100 to 299. One material and one manhour card cover the
        /// whole span, and empty card text is dropped.
        /// </summary>
        private void SetL1Card(string account, double? matindex, double? mhindex)
        {
            if (_l1data == null)
                return;


            string strFind = account;
            if (account == "(6) Instruments")
                strFind = "(6) Instrumentation";

            COAGroups card = _l1data.Find(x => x.Account == strFind);
            if (card != null)
            {
                string[] coa = card.GroupAccNo.Split(' ');
                int? fromcoa = Helper.ParseInt32FromString(coa[0]);
                int? tocoa = Helper.ParseInt32FromString(coa[2]);

                string textL2 = IndexingData.CreateMaterialIndexCard(matindex, fromcoa, tocoa);
                if (textL2 != string.Empty)

                    this._cards["X2"].Add(textL2);

                textL2 = IndexingData.CreateManhourIndexCard(mhindex, fromcoa, tocoa);
                if (textL2 != string.Empty)
                    this._cards["X3"].Add(textL2);
            }

        }

        /// <summary>
        /// Empty cells come back as an empty string, so the "Totals:" checks and number parsing
        /// never see null.
        /// </summary>
        private string GetCellValueAsString(int row, int col)
        {
            if (xlFile.GetCellValue(row, col) == null)
                return string.Empty;
            return xlFile.GetCellValue(row, col).ToString();
        }




        /// <summary>
        /// Turns the level 2/3 lists into range cards, then keeps only the first "COA FILE:" line
        /// of the existing file and overwrites everything else. Without such a line, an empty first
        /// line is written. Then come the level line and the X2, X3 and X4 cards, with blank cards
        /// skipped.
        /// </summary>
        private void WriteCardsToFile()
        {
            OptimizeList(this._lstMaterial, "X2");
            OptimizeList(this._lstManhour, "X3");

            string coacard = string.Empty;
            using (StreamReader sr = new StreamReader(this._indexingfile))
            {
                string lineText;
                while ((lineText = sr.ReadLine()) != null)
                {
                    if (lineText.StartsWith("COA FILE:"))
                    {
                        coacard = lineText;
                        break;
                    }
                }
            }
            using (StreamWriter sw = new StreamWriter(this._indexingfile, false))
            {
                sw.WriteLine(coacard);
                sw.WriteLine("CALIBRATION LEVEL:" + "L" + this._calibrationlevel);
                foreach (string text in _cards["X2"])
                {
                    if (!string.IsNullOrWhiteSpace(text))
                        sw.WriteLine(text);
                }
                foreach (string text in _cards["X3"])
                {
                    if (!string.IsNullOrWhiteSpace(text))
                        sw.WriteLine(text);
                }
                foreach (string text in _cards["X4"])
                {
                    if (!string.IsNullOrWhiteSpace(text))
                        sw.WriteLine(text);
                }

            }

            System.Windows.Forms.MessageBox.Show("Indexing file is updated successfully.", "Aspen Icarus Reporter", System.Windows.Forms.MessageBoxButtons.OK);
        }

        /// <summary>
        /// Merges runs of consecutive keys that share an index into one card spanning the run's
        /// first to last key, covering numbers between them that are not in the list. For example,
        /// {300: 95, 310: 95, 400: 110} gives a 95 card for 300–310 and, after the loop, a 110 card
        /// for 400–400. Null equals null here, so runs of nulls merge too.
        /// </summary>
        private void OptimizeList(System.Collections.Generic.SortedList<int, double?> lst, string cardtype)
        {
            int? coa;
            int? fromcoa = null;
            int? tocoa = null;
            double? matprevIndex = null;
            double? currentIndex = null;
            bool first = true;
            string indexcard = string.Empty;

            foreach (int key in lst.Keys)
            {
                coa = key;
                currentIndex = lst[key];
                if (first)
                {
                    matprevIndex = currentIndex;
                    fromcoa = coa;
                    first = false;
                }

                // A change of value closes the previous run using tocoa, which still holds the
                // prior key.
                if (currentIndex != matprevIndex)
                {
                    indexcard = this.CreateIndexCard(matprevIndex, fromcoa, tocoa, cardtype);
                    if (indexcard != string.Empty)
                        this._cards[cardtype].Add(indexcard);
                    fromcoa = coa;
                }

                tocoa = coa;
                matprevIndex = currentIndex;
            }
            // The last run has no later change to close it, so it is written here; for an empty
            // list this call gets three nulls.
            indexcard = this.CreateIndexCard(matprevIndex, fromcoa, tocoa, cardtype);
            if (indexcard != string.Empty)
                this._cards[cardtype].Add(indexcard);
        }

        /// <summary>
        /// X2 builds a material card and X3 a manhour card; any other type gives an empty string,
        /// which callers drop.
        /// </summary>
        private string CreateIndexCard(double? index, int? fromcoa, int? tocoa, string cardtype)
        {
            string text = string.Empty;

            if (cardtype == "X2")
                text = IndexingData.CreateMaterialIndexCard(index, fromcoa, tocoa);
            else if (cardtype == "X3")
                text = IndexingData.CreateManhourIndexCard(index, fromcoa, tocoa);

            return text;
        }

        /// <summary>
        /// Reads the named value under the per-user install key built from the application's
        /// version constant. It returns an empty string when the key is missing or reading fails,
        /// and null when the key exists without that value.
        /// </summary>
        private string ReadRegistryInfo(string subkey)
        {
            string retvalue = string.Empty;
            string regsubkeypath = string.Format("Software\\BelneLia\\Aspen Icarus Products\\{0}\\Kbase {0}\\InstallDir", EEHTMLHelp.HelpVersioning.EE_APP_INTERNAL_VERSION);
            RegistryKey regSubKey = Registry.CurrentUser.OpenSubKey(regsubkeypath, true);
            if (regSubKey != null)
            {
                try
                {
                    retvalue = (string)regSubKey.GetValue(subkey);
                    regSubKey = null;
                }
                catch (Exception)
                {

                }
            }
            return retvalue;
        }
    }
}
