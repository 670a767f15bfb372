/*
 * Builds a calibration Excel workbook from two fixed-column text files: a COA definition file and
 * an indexing file. The constructor switches the thread culture to en-US and checks that both
 * files exist. It then loads the COA definitions through COAData and gives each definition an
 * empty IndexingData entry. Next it overlays values parsed from X2, X3 and X4 lines of the
 * indexing file, and shows a dialog that picks the calibration level. Write then fills the
 * embedded template for that level with FlexCel and puts the thread's earlier culture back.
 */
using System;
using System.IO;
using System.Windows.Forms;

using FlexCel.Report;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using System.Globalization;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace Calibration
{
    public class COAIndexingExcelWriter
    {
        /// <summary>
        /// Set to true once any X2, X3 or X4 line is read. It is passed by value to the level
        /// dialog, so it must be final before GetCalibrationLevel runs, which is why the read comes
        /// first in the constructor.
        /// </summary>
        bool bData = false;
        /// <summary>
        /// True when the level dialog closed with OK, false otherwise. Write does not check it;
        /// after a cancel, iSelection keeps its default 0.
        /// </summary>
        public bool bResult
        {
            get;
            set;
        }

        /// <summary>
        /// Level chosen in the dialog; 1, 2 and 3 select the L1, L2 and L3 templates, and any other
        /// value writes nothing.
        /// </summary>
        int iSelection
        {
            get;
            set;
        }

        private COAData ReadCOAData
        {
            get;
            set;
        }

        string inputCOA = "";
        string inputIndexing = "";
        string outputExcel = "";

        string strCopyrightYear = "";

        /// <summary>
        /// One entry per COA number taken from the definitions, kept in ascending key order. Index
        /// values from the indexing file are written into these entries in place.
        /// </summary>
        SortedList<int, IndexingData> m_IndexingData= new SortedList<int, IndexingData>();
        
        /// <summary>
        /// Two-character value taken from the last CALIBRATION line read, or empty if there is
        /// none. It is passed to the dialog and to the L1 and L2 data builders.
        /// </summary>
        string indexingCalibrationLevel = "";

        private CultureInfo m_OldCultureInfo;
        private CultureInfo m_CurCultureInfo;

        /// <summary>
        /// The culture is switched before anything is read, so all later work on this thread runs
        /// under en-US until Write restores it. The argument checks throw after that switch, so a
        /// missing file leaves the thread on en-US. CalibrationLevel receives the dialog choice, or
        /// 0 if the dialog was cancelled.
        /// </summary>
        public COAIndexingExcelWriter(string InputCOAFile, string InputIndexingFile, string HelpDir, string OutputExcelFile, ref int CalibrationLevel)
        {
            inputCOA = InputCOAFile;
            inputIndexing = InputIndexingFile;
            outputExcel = OutputExcelFile;
            m_OldCultureInfo = Thread.CurrentThread.CurrentCulture;
            m_CurCultureInfo = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = m_CurCultureInfo;

            if (!File.Exists(inputCOA))
                throw new ArgumentException("Input COA file does not exist", "InputCOAFile");

            if (!File.Exists(inputIndexing))
                throw new ArgumentException("Input Indexing file does not exist", "InputIndexingFile");

            //Read COA Text file and store its information in ReadCOAData object.
            ReadCOAData = new COAData(inputCOA);

            //Examine Indexing Text File
            ReadIndexingTextFile();

            //Display Calibration Level
            GetCalibrationLevel(HelpDir, indexingCalibrationLevel, bData);

            CalibrationLevel = iSelection;
        }

        /// <summary>
        /// Returns false when the workbook write reported failure, and true otherwise, including
        /// when no level was chosen.
        /// </summary>
        public bool Write()
        {
            bool bWriteSucceeded = false;
            try
            {
                bWriteSucceeded = WriteCalibrationExcelFiles();

                // WriteCalibrationExcelFiles catches its own exceptions, so this restore runs
                // after both a good and a failed write. The culture is restored only if Write is
                // called at all.
                Thread.CurrentThread.CurrentCulture = m_OldCultureInfo;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            return bWriteSucceeded;
        }

        /// <summary>
        /// Any exception, such as a duplicate key on Add or an unreadable file, ends the whole read
        /// at that point. It is shown in a message box rather than thrown, entries filled so far
        /// are kept, and the constructor still goes on to the dialog.
        /// </summary>
        private void ReadIndexingTextFile()
        {
            try
            {
                //Initialize variables
                double? dMaterialIndex = null;
                double? dManHourIndex = null;

                string sLocationDescription = "";
                double? dBaseLocation = null;
                double? dConstructionLocation = null;
                double? dMatlEscalation = null;

                foreach(KeyValuePair<int, COADefinition> indices in ReadCOAData.m_Definitions)
                {
                    // Each COA starts with null indices and an empty description, so a COA that no
                    // indexing line covers still reaches the output with blank values.
                    m_IndexingData.Add(indices.Key, new IndexingData(indices.Value.Group, indices.Key, indices.Value.Name, null, null, "", null, null, null));
                }

                using (var sr = new StreamReader(inputIndexing))
                {
                    string line = "";
                    int runningLines = 0;

                    int runningLoc = 0;
                    // Caps how many X4 location lines are applied. Further lines are still
                    // counted, so the warning after the loop can fire.
                    int MAX_LOCATIONS = 40;

                    while ((line = sr.ReadLine()) != null)
                    {
                        //Increment Line Counter
                        runningLines += 1;

                        //X2
                        if (line.StartsWith("X2"))
                        {
                            bData = true;
                            List<int> AllCOAs = new List<int>();

                            // The begin COA comes from the 8-character field at 80, or from the
                            // 4-character field at 9 when the wide field is blank. The end COA
                            // uses 89 and 14 the same way, so both wide and narrow layouts are
                            // accepted.
                            string sBeginCOA = Helper.ParseSubstringFromLine(line, 80, 8);
                            if (string.IsNullOrWhiteSpace(sBeginCOA))
                            {
                                sBeginCOA = Helper.ParseSubstringFromLine(line, 9, 4);
                            }
                            int? dBeginCOANum = Helper.ParseInt32FromString(sBeginCOA);

                            string sEndCOA = Helper.ParseSubstringFromLine(line, 89, 8);
                            if (string.IsNullOrWhiteSpace(sEndCOA))
                            {
                                sEndCOA = Helper.ParseSubstringFromLine(line, 14, 4);
                            }
                            int? dEndCOANum = Helper.ParseInt32FromString(sEndCOA);

                            dMaterialIndex = Helper.ParseDoubleFromString(Helper.ParseSubstringFromLine(line, 19, 6));

                            // Both range ends must parse, be non-zero and stay below 100,000,000,
                            // the largest value that fits eight digits. For example, begin 1000
                            // and end 1999 pass, and every defined COA number returned for that
                            // range is updated.
                            if (dBeginCOANum.HasValue && dEndCOANum.HasValue && dBeginCOANum.Value != 0 && dBeginCOANum.Value < 100000000 && dEndCOANum.Value != 0 && dEndCOANum.Value < 100000000)
                            {
                                AllCOAs = ReadCOAData.GetAllCOANumInRange(ref ReadCOAData.m_Definitions, dBeginCOANum.Value, dEndCOANum.Value);
                                if (AllCOAs != null)
                                {
                                    foreach (int EachNum in AllCOAs)
                                    {
                                        // Only a material index from 0 to 1000, other than exactly
                                        // 100, is stored. For example, 105.5 is stored, while 100
                                        // or 1200 leaves the entry as it was. When ranges overlap,
                                        // a later X2 line overwrites an earlier one.
                                        if (m_IndexingData.ContainsKey(EachNum) && dMaterialIndex != null && dMaterialIndex!=100 && dMaterialIndex >= 0 && dMaterialIndex <= 1000)
                                        {
                                            m_IndexingData[EachNum].MaterialIndex = dMaterialIndex;
                                        }
                                    }
                                }
                            }
                        }
                        else if (line.StartsWith("X3"))
                        {
                            bData = true;
                            List<int> AllCOAs = new List<int>();

                            string sBeginCOA = Helper.ParseSubstringFromLine(line, 80, 8);
                            if (string.IsNullOrWhiteSpace(sBeginCOA))
                            {
                                sBeginCOA = Helper.ParseSubstringFromLine(line, 9, 4);
                            }
                            int? dBeginCOANum = Helper.ParseInt32FromString(sBeginCOA);

                            string sEndCOA = Helper.ParseSubstringFromLine(line, 89, 8);
                            if (string.IsNullOrWhiteSpace(sEndCOA))
                            {
                                sEndCOA = Helper.ParseSubstringFromLine(line, 14, 4);
                            }
                            int? dEndCOANum = Helper.ParseInt32FromString(sEndCOA);

                            // Same column layout as X2, but the value in the 6-character field at
                            // 19 is the man-hour index.
                            dManHourIndex = Helper.ParseDoubleFromString(Helper.ParseSubstringFromLine(line, 19, 6));

                            if (dBeginCOANum.HasValue && dEndCOANum.HasValue && dBeginCOANum.Value != 0 && dBeginCOANum.Value < 100000000 && dEndCOANum.Value != 0 && dEndCOANum.Value < 100000000)
                            {
                                AllCOAs = ReadCOAData.GetAllCOANumInRange(ref ReadCOAData.m_Definitions, dBeginCOANum.Value, dEndCOANum.Value);
                                if (AllCOAs != null)
                                {
                                    foreach (int EachNum in AllCOAs)
                                    {
                                        // Same rule as the material index: 0 to 1000, with exactly
                                        // 100 skipped.
                                        if (m_IndexingData.ContainsKey(EachNum) && dManHourIndex != null && dManHourIndex != 100 && dManHourIndex >= 0 && dManHourIndex <= 1000)
                                        {
                                            m_IndexingData[EachNum].ManhourIndex = dManHourIndex;
                                        }
                                    }
                                }
                            }
                        }
                        else if (line.StartsWith("X4"))
                        {
                            bData = true;
                            List<int> AllCOAs = new List<int>();

                            // The location description is the 24-character field at 56. Base
                            // location, construction location and material escalation come from
                            // the 6-character fields at 26, 33 and 19.
                            sLocationDescription = Helper.ParseSubstringFromLine(line, 56, 24);

                            string sBeginCOA = Helper.ParseSubstringFromLine(line, 80, 8);
                            if (string.IsNullOrWhiteSpace(sBeginCOA))
                            {
                                sBeginCOA = Helper.ParseSubstringFromLine(line, 9, 4);
                            }
                            int? dBeginCOANum = Helper.ParseInt32FromString(sBeginCOA);

                            string sEndCOA = Helper.ParseSubstringFromLine(line, 89, 8);
                            if (string.IsNullOrWhiteSpace(sEndCOA))
                            {
                                sEndCOA = Helper.ParseSubstringFromLine(line, 14, 4);
                            }
                            int? dEndCOANum = Helper.ParseInt32FromString(sEndCOA);

                            dBaseLocation = Helper.ParseDoubleFromString(Helper.ParseSubstringFromLine(line, 26, 6));
                            dConstructionLocation = Helper.ParseDoubleFromString(Helper.ParseSubstringFromLine(line, 33, 6));
                            dMatlEscalation = Helper.ParseDoubleFromString(Helper.ParseSubstringFromLine(line, 19, 6));

                            if (dBeginCOANum.HasValue && dEndCOANum.HasValue && dBeginCOANum.Value != 0 && dBeginCOANum.Value < 100000000 && dEndCOANum.Value != 0 && dEndCOANum.Value < 100000000)
                            {

                                AllCOAs = ReadCOAData.GetAllCOANumInRange(ref ReadCOAData.m_Definitions, dBeginCOANum.Value, dEndCOANum.Value);
                                if (AllCOAs != null)
                                {
                                    // Counted once per X4 line whose range is valid and returns a
                                    // list, even when none of its COAs is in m_IndexingData. The
                                    // 41st such line and later ones change nothing.
                                    runningLoc += 1;

                                    if (runningLoc <= MAX_LOCATIONS)
                                    {
                                        foreach (int EachNum in AllCOAs)
                                        {
                                            if (m_IndexingData.ContainsKey(EachNum))
                                            {
                                                // An empty description leaves the previous one in
                                                // place, so an X4 line can set numeric factors
                                                // without clearing a name.
                                                if (sLocationDescription != "" && sLocationDescription.Length <= 24)
                                                {
                                                    m_IndexingData[EachNum].LocationDescription = sLocationDescription;
                                                }
                                                // Each location factor is stored only if it is from
                                                // 0 to 100 and not exactly 1. For example, 1.15 is
                                                // stored, while 1 or 150 is skipped.
                                                if (dBaseLocation != null && dBaseLocation != 1 && dBaseLocation >= 0 && dBaseLocation <= 100)
                                                {
                                                    m_IndexingData[EachNum].BaseLocationIndex = dBaseLocation;
                                                }
                                                if (dConstructionLocation != null && dConstructionLocation != 1 && dConstructionLocation >= 0 && dConstructionLocation <= 100)
                                                {
                                                    m_IndexingData[EachNum].ConstructionLocationIndex = dConstructionLocation;
                                                }
                                                if (dMatlEscalation != null && dMatlEscalation != 1 && dMatlEscalation >= 0 && dMatlEscalation <= 100)
                                                {
                                                    m_IndexingData[EachNum].MaterialEscalation = dMatlEscalation;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        //Examine CALIBRATION Line to see if existing in text file.
                        if(line.StartsWith("CALIBRATION"))
                        {
                            string sCalibrationLevel = Helper.ParseSubstringFromLine(line, 18, 2);
                            if (sCalibrationLevel != null)
                            {
                                indexingCalibrationLevel = sCalibrationLevel;
                            }
                        }
                    }

                    // Shown once after the loop, however many location lines went over the limit.
                    if (runningLoc > MAX_LOCATIONS)
                    {
                        MessageBox.Show("Maximum of 40 Location Indices exceed. Entries above 40 will be ignored.", "Location Indexing Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Blocks until the dialog closes. iSelection changes only on OK, so after a cancel it
        /// keeps its earlier value, which is 0 when called from the constructor.
        /// </summary>
        private void GetCalibrationLevel(string HelpDir, string CalibrationLevelSpec, bool bIndexingData)
        {
            using (CalibrationLevelSelection DialogLevel = new CalibrationLevelSelection(HelpDir, CalibrationLevelSpec, bIndexingData))
            {
                if (DialogLevel.ShowDialog() == DialogResult.OK)
                {
                    iSelection = DialogLevel.levelSelected;
                    bResult = true;
                }
                else
                {
                    bResult = false;
                }
            }
        }

        /// <summary>
        /// Returns false only when an exception was caught, which also shows a message. A selection
        /// outside 1 to 3 returns true without writing a file.
        /// </summary>
        private bool WriteCalibrationExcelFiles()
        {
            bool applicationSuccess = true;
            
            try
            {
                strCopyrightYear = "2020";

                IndexingDataCreator creator = new IndexingDataCreator();

                if (iSelection == 1)//L1
                {
                    FlexCelReport fr = new FlexCelReport(true);
                    fr.SetValue("Copyright Year", strCopyrightYear);
                    // The table name given here must match the name the template uses for its data
                    // range, or the rows have nowhere to go.
                    fr.AddTable<COAGroups>("L1AccountBasis", creator.GetL1Data(m_IndexingData, indexingCalibrationLevel));
                    // The resource name is the namespace plus the template file name.
                    // GetManifestResourceStream returns null when no resource matches, and the
                    // later Run failure is caught below.
                    Stream xlsFile = Assembly.GetExecutingAssembly().GetManifestResourceStream("Calibration.L1CalibrationTemplate.xlsx");
                    // FileMode.Create replaces any existing file at the output path.
                    FileStream result = new FileStream(outputExcel, FileMode.Create, FileAccess.ReadWrite);
                    fr.Run(xlsFile, result);
                    result.Close();
                    xlsFile.Close();
                }
                else if (iSelection == 2)//L2
                {
                    FlexCelReport fr = new FlexCelReport(true);
                    fr.SetValue("Copyright Year", strCopyrightYear);
                    // The L2 builder also receives the COA definitions, not just the per-COA index
                    // entries.
                    fr.AddTable<L2Calibration>("L2COAGroupBasis", creator.GetL2Data(m_IndexingData, indexingCalibrationLevel, ReadCOAData));
                    Stream xlsFile = Assembly.GetExecutingAssembly().GetManifestResourceStream("Calibration.L2CalibrationTemplate.xlsx");
                    FileStream result = new FileStream(outputExcel, FileMode.Create, FileAccess.ReadWrite);
                    fr.Run(xlsFile, result);
                    result.Close();
                    xlsFile.Close();
                }
                else if (iSelection == 3)//L3
                {
                    FlexCelReport fr = new FlexCelReport(true);
                    fr.SetValue("Copyright Year", strCopyrightYear);
                    // L3 takes the per-COA entries directly, with no calibration-level value.
                    fr.AddTable<IndexingData>("L3COABasis", creator.GetL3Data(m_IndexingData));
                    Stream xlsFile = Assembly.GetExecutingAssembly().GetManifestResourceStream("Calibration.L3CalibrationTemplate.xlsx");
                    FileStream result = new FileStream(outputExcel, FileMode.Create, FileAccess.ReadWrite);
                    fr.Run(xlsFile, result);
                    result.Close();
                    xlsFile.Close();
                }
                else
                {
                    // Reached for 0 after a cancelled dialog, and for any other value outside 1 to
                    // 3.
                    Console.WriteLine("Incorrect Calibration File Selection");
                }
            }
            catch (Exception ex)
            {
                // The failure is reported here, so Write's own catch is not reached for report
                // errors.
                MessageBox.Show(ex.Message, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                applicationSuccess = false;
            }

            return applicationSuccess;
        }
    }
}
