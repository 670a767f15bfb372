/*
 * Turns per-COA indexing inputs, keyed and sorted by COA number, into calibration rows at three
 * levels and into fixed-column text cards. IndexingDataCreator works from that same sorted list in
 * each case. GetL1Data folds it into one COAGroups row per account code, GetL2Data folds it into
 * one L2Calibration row per category read through COACategories, and GetL3Data passes each row
 * through with its code swapped for a label. At L1 and L2 a value is kept only when every COA in
 * the group agrees on it; a disagreeing value is blanked, and the affected groups are named in a
 * single message box. The static card builders format one index or location entry for a COA range,
 * returning null when nothing valid is left to write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Calibration
{
    /// <summary>
    /// One indexing input row for a single COA; the three card builders are static and take their
    /// values as arguments rather than reading these properties.
    /// </summary>
    class IndexingData
    {
        /// <summary>
        /// Account code such as EQ or PT; GetL3Data overwrites it in place with the label from
        /// Accounts.
        /// </summary>
        public string Account { get; set; }
        public int COA { get; set; }
        public String Description { get; set; }
        /// <summary>
        /// Null means no value, and the grouping methods compare nullables directly, so a null next
        /// to a number counts as a difference.
        /// </summary>
        public double? MaterialIndex { get; set; }
        public double? ManhourIndex { get; set; }
        public String LocationDescription { get; set; }
        public double? BaseLocationIndex { get; set; }
        public double? ConstructionLocationIndex { get; set; }
        public double? MaterialEscalation { get; set; }
        public IndexingData(String acc, int coa, string desc, double? matl, double? mnhr, string Ldesc, double? blocn, double? clocn, double? mEsc)
        {
            Account = acc;
            COA = coa;
            Description = desc;
            MaterialIndex = matl;
            ManhourIndex = mnhr;
            LocationDescription = Ldesc;
            BaseLocationIndex = blocn;
            ConstructionLocationIndex = clocn;
            MaterialEscalation = mEsc;
        }

        /// <summary>
        /// Builds the X2 material card for a COA range, or returns null when the index is missing,
        /// exactly 100, or outside 0 to 1000, or when either COA is zero or not below 100000000.
        /// The index goes in a six-wide left-aligned field and each COA in an eight-wide field, so
        /// the limit of 99999999 keeps a COA inside its column.
        /// </summary>
        public static String CreateMaterialIndexCard(double? materialIndex, int? fromCOA, int? toCOA)
        {
            String strMaterialIndex = null;
            // The COA values are read only after the index checks pass, so both COA arguments must
            // have values whenever a valid index is passed.
            if (materialIndex.HasValue && materialIndex.Value != 100 && materialIndex.Value >= 0 && materialIndex.Value <= 1000 &&
                                    fromCOA.Value != 0 && fromCOA.Value < 100000000 && toCOA.Value != 0 && toCOA.Value < 100000000)
            {
                string strFormat1 = "X2 MATL            ";
                string strFormat2 = "                                                       {1,-8} {2,-8}";
                string strFormat3 = "{0,-6:F2}";
                // F2 would print 1000 as 1000.00, seven characters, overflowing the six-wide
                // field; F1 gives 1000.0, which fits. An index of 95.5 keeps F2 and prints as
                // 95.50 padded to six.
                if (materialIndex.Value == 1000)
                {
                    strFormat3 = "{0,-6:F1}";
                }
                strMaterialIndex = String.Format(strFormat1 + strFormat3 + strFormat2, materialIndex.Value, fromCOA.Value, toCOA.Value);
                // The card starts with its tag, so Trim only removes the padding after the last
                // COA; the earlier fields stay in fixed columns.
                strMaterialIndex = strMaterialIndex.Trim();
            }
            return strMaterialIndex;
        }

        /// <summary>
        /// Same layout and rules as the material card, tagged X3, for the manhour index.
        /// </summary>
        public static String CreateManhourIndexCard(double? manhourIndex, int? fromCOA, int? toCOA)
        {
            String strManhourIndex = null;
            if (manhourIndex.HasValue && manhourIndex.Value != 100 && manhourIndex.Value >= 0 && manhourIndex.Value <= 1000 &&
                                fromCOA.Value != 0 && fromCOA.Value < 100000000 && toCOA.Value != 0 && toCOA.Value < 100000000)
            {
                string strFormat1 = "X3 MHRS            ";
                string strFormat2 = "                                                       {1,-8} {2,-8}";
                string strFormat3 = "{0,-6:F2}";
                // As for the material card, 1000 drops to one decimal to stay within six
                // characters.
                if (manhourIndex.Value == 1000)
                {
                    strFormat3 = "{0,-6:F1}";
                }
                strManhourIndex = String.Format(strFormat1 + strFormat3 + strFormat2, manhourIndex.Value, fromCOA.Value, toCOA.Value);
                strManhourIndex = strManhourIndex.Trim();
            }
            return strManhourIndex;
        }

        /// <summary>
        /// Builds the X4 location card from up to four optional fields: material escalation, base
        /// and construction location indexes, and description. Each field either fills its column
        /// or is replaced by blanks of the same width, so later fields and the COA pair at the end
        /// always land in the same columns. Null is returned when a COA fails its check or no field
        /// is valid.
        /// </summary>
        public static String CreateLocationIndexCard(double? BLocationIndex, double? CLocationIndex, double? materialEscalation, 
                                    string locationDescription, int? fromCOA, int? toCOA)
        {
            String strLocationIndex = null;
            string strFormat = null;
            bool bValidData = false;
            // Unlike the index cards, the COAs are checked first and unconditionally, so both
            // arguments must have values on every call.
            if (fromCOA.Value != 0 && fromCOA.Value < 100000000 && toCOA.Value != 0 && toCOA.Value < 100000000)
            {
                strFormat = "X4 LOCN            ";

                // A factor is written unless missing, exactly 1, or outside 0 to 100; the upper
                // bound prints as 100.00, exactly six characters, so no narrower format is needed
                // here.
                if (materialEscalation.HasValue && materialEscalation.Value != 1 && materialEscalation.Value >= 0 && materialEscalation.Value <= 100)
                {
                    // The trailing space separates this field from the next; the blank branch is
                    // seven spaces to match field plus separator.
                    strFormat = strFormat + "{0,-6:F2} ";
                    bValidData = true;
                }
                else
                {
                    strFormat = strFormat + "       ";
                }

                if (BLocationIndex.HasValue && BLocationIndex.Value != 1 && BLocationIndex.Value >= 0 && BLocationIndex.Value <= 100)
                {
                    strFormat = strFormat + "{1,-6:F2} ";
                    bValidData = true;
                }
                else
                {
                    strFormat = strFormat + "       ";
                }

                if (CLocationIndex.HasValue && CLocationIndex.Value != 1 && CLocationIndex.Value >= 0 && CLocationIndex.Value <= 100)
                {
                    // The construction field carries extra padding before the description column;
                    // the blank branch must keep the same total width or the description and COAs
                    // would shift.
                    strFormat = strFormat + "{2,-6:F2}                 ";
                    bValidData = true;
                }
                else
                {
                    strFormat = strFormat + "                       ";
                }

                // A description is written only when non-empty and at most 24 characters, the
                // width of its left-aligned column; a longer one is dropped, not cut.
                if (locationDescription != "" && locationDescription.Length <= 24)
                {
                    strFormat = strFormat + "{3,-24}";
                    bValidData = true;
                }
                else
                {
                    strFormat = strFormat + "                        ";
                }

                // The COA pair is always appended, but it alone does not make the card valid.
                strFormat = strFormat + "{4,-8} {5,-8}";

                // Without any valid field the card would hold only the tag and COAs, so null is
                // returned instead. With escalation 1.05 and everything else blank or default, the
                // card carries 1.05 in the first field and the COA pair at the end.
                if (bValidData)
                {
                    // Arguments are passed for every placeholder that might be present;
                    // String.Format ignores arguments with no placeholder, so blanked fields never
                    // format a null.
                    strLocationIndex = String.Format(strFormat, materialEscalation, BLocationIndex, CLocationIndex, 
                                                            locationDescription, fromCOA, toCOA);
                    strLocationIndex = strLocationIndex.Trim();
                }
            }
            return strLocationIndex;
        }
    }

    /// <summary>
    /// Per-account summary row for L1: one COA's values standing for the whole account, plus
    /// GroupAccNo holding the account's COA range as text.
    /// </summary>
    class COAGroups
    {
        /// <summary>
        /// Left null by the constructor; GetL1Data fills it with the lowest and highest COA, such
        /// as 210 - 250.
        /// </summary>
        public string GroupAccNo { get; set; }
        public string Account { get; set; }
        public double? MaterialIndex { get; set; }
        public double? ManhourIndex { get; set; }
        public String LocationDescription { get; set; }
        public double? BaseLocationIndex { get; set; }
        public double? ConstructionLocationIndex { get; set; }
        public double? MaterialEscalation { get; set; }
        public COAGroups(string acc, double? matl, double? mnhr, string Ldesc, double? blocn, double? clocn, double? mEsc)
        {
            Account = acc;
            MaterialIndex = matl;
            ManhourIndex = mnhr;
            LocationDescription = Ldesc;
            BaseLocationIndex = blocn;
            ConstructionLocationIndex = clocn;
            MaterialEscalation = mEsc;
        }

        /// <summary>
        /// True when all six indexing values match; Account and GroupAccNo are not compared. Two
        /// nulls count as equal, null against a number as unequal, and strings compare by value.
        /// </summary>
        public bool IsEqual(COAGroups other)
        {
            if (MaterialIndex == other.MaterialIndex && ManhourIndex == other.ManhourIndex && LocationDescription == other.LocationDescription && 
                BaseLocationIndex == other.BaseLocationIndex && ConstructionLocationIndex == other.ConstructionLocationIndex  && MaterialEscalation == other.MaterialEscalation)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// One L2 row per category: the account and category from the category file with the values its
    /// COAs agree on.
    /// </summary>
    class L2Calibration
    {
        public string Account { get; set; }
        public string Category { get; set; }
        public double? MaterialIndex { get; set; }
        public double? ManhourIndex { get; set; }
        public String LocationDescription { get; set; }
        public double? BaseLocationIndex { get; set; }
        public double? ConstructionLocationIndex { get; set; }
        public double? MaterialEscalation { get; set; }
    }

    /// <summary>
    /// Per-account flags raised in GetL1Data when any COA in the account differs from the account's
    /// first COA in that value; each raised flag blanks the matching output field.
    /// </summary>
    class L1GroupConflict
    {
        public bool bMatlIndex { get; set; }
        public bool bMnhrIndex { get; set; }
        public bool bLocnDesc { get; set; }
        public bool bLocnBase { get; set; }
        public bool bLocnConstr { get; set; }
        public bool bMatlEsc { get; set; }
    }

    class IndexingDataCreator
    {
        /// <summary>
        /// Maps account codes to the labels written to output; GetL1Data and GetL3Data replace
        /// codes with these labels.
        /// </summary>
        readonly Dictionary<string, string> Accounts = new Dictionary<string, string>() {
                                    {"EQ", "(2) Equipment"}, {"P", "(3) Piping"}, {"C", "(4) Civil"},
                                    { "ST", "(5) Steel"}, {"I", "(6) Instrumentation"} , {"E", "(7) Electrical"},
                                    { "IN", "(8) Insulation"}, {"PT", "(9) Paint"} };

        /// <summary>
        /// Folds the COA rows into one row per account code that has at least one COA. Each account
        /// takes its values from its first COA, and any later COA that disagrees marks that field
        /// as conflicting. At level "" or L1 conflicting fields are blanked and the accounts
        /// reported; at any other level all values are blanked, leaving only labels and COA ranges.
        /// </summary>
        public List<COAGroups> GetL1Data(SortedList<int, IndexingData> lstIndexingData, string indexingCalibrationLevel)
        {
            List<COAGroups> lstL1Data = new List<COAGroups>();

            string[] AccountCodes = new string[] { "EQ", "P", "C", "ST", "I", "E", "IN", "PT" };

            Dictionary<string, COAGroups> dictIndexingL1 = new Dictionary<string, COAGroups>();
            // Placeholders with a null Account; a code that never receives a COA keeps its
            // placeholder, which the output loop skips.
            dictIndexingL1.Add("EQ", new COAGroups(null, null, null, null, null, null,null));
            dictIndexingL1.Add("P", new COAGroups(null, null, null, null, null, null, null));
            dictIndexingL1.Add("C", new COAGroups(null, null, null, null, null, null, null));
            dictIndexingL1.Add("ST", new COAGroups(null, null, null, null, null, null, null));
            dictIndexingL1.Add("I", new COAGroups(null, null, null, null, null, null, null));
            dictIndexingL1.Add("E", new COAGroups(null, null, null, null, null, null, null));
            dictIndexingL1.Add("IN", new COAGroups(null, null, null, null, null, null, null));
            dictIndexingL1.Add("PT", new COAGroups(null, null, null, null, null, null, null));

            // Refers to the same dictionary, not a copy, so writes through either name are seen by
            // both.
            Dictionary<string, COAGroups> dictIndexingL1Copy = dictIndexingL1;
            Dictionary<string, List<int>> indexingCOAs2Level = new Dictionary<string, List<int>>() {
                    {"EQ", new List<int>() }, {"P", new List<int>() }, {"C", new List<int>() }, {"ST", new List<int>() }, {"I", new List<int>() }, 
                    {"E", new List<int>() }, {"IN", new List<int>() }, {"PT", new List<int>() } };


            //Determine any conflict exists within the group of COAs
            Dictionary<string, L1GroupConflict> L1GroupConflicts = new Dictionary<string, L1GroupConflict>();
            L1GroupConflicts.Add("EQ", new L1GroupConflict());
            L1GroupConflicts.Add("P", new L1GroupConflict());
            L1GroupConflicts.Add("C", new L1GroupConflict());
            L1GroupConflicts.Add("ST", new L1GroupConflict());
            L1GroupConflicts.Add("I", new L1GroupConflict());
            L1GroupConflicts.Add("E", new L1GroupConflict());
            L1GroupConflicts.Add("IN", new L1GroupConflict());
            L1GroupConflicts.Add("PT", new L1GroupConflict());

            // One flag per account, true until that account's first COA has been stored as its
            // representative.
            bool bEQ, bP, bC, bST, bI, bE, bIN, bPT;
            bEQ = true;
            bP = true;
            bC = true;
            bST = true;
            bI = true;
            bE = true;
            bIN = true;
            bPT = true;

            // Comma-separated labels of the accounts with a conflict, shown once after the loop.
            string conflictException = "";
            int exceptionCount = 1;

            // SortedList enumerates in ascending key order, so the first COA seen for an account
            // is its lowest.
            foreach (var data in lstIndexingData)
            {
                string strAccount = data.Value.Account;
                double? dMatlIndex = data.Value.MaterialIndex;
                double? dManhrIndex = data.Value.ManhourIndex;
                string strLocationDesc = data.Value.LocationDescription;
                double? dBLocationIndex = data.Value.BaseLocationIndex;
                double? dCLocationIndex = data.Value.ConstructionLocationIndex;
                double? dMaterialEscalation = data.Value.MaterialEscalation;
                // A new object per COA, so blanking fields later changes only the output rows and
                // never the input list.
                COAGroups data_group = new COAGroups(strAccount, dMatlIndex, dManhrIndex, strLocationDesc, dBLocationIndex, dCLocationIndex,dMaterialEscalation);

                if (strAccount == AccountCodes[0]) //EQ
                {
                    // Only the first COA of an account is stored; later COAs of the same account
                    // are only compared against it.
                    if (bEQ)
                    {
                        dictIndexingL1Copy[strAccount] = data_group;
                        bEQ = false;
                    }
                }
                else if (strAccount == AccountCodes[1]) //P
                {
                    if (bP)
                    {
                        dictIndexingL1Copy[strAccount] = data_group;
                        bP = false;
                    }
                }
                else if (strAccount == AccountCodes[2]) //C
                {
                    if (bC)
                    {
                        dictIndexingL1Copy[strAccount] = data_group;
                        bC = false;
                    }
                }
                else if (strAccount == AccountCodes[3]) //ST
                {
                    if (bST)
                    {
                        dictIndexingL1Copy[strAccount] = data_group;
                        bST = false;
                    }
                }
                else if (strAccount == AccountCodes[4]) //I
                {
                    if (bI)
                    {
                        dictIndexingL1Copy[strAccount] = data_group;
                        bI = false;
                    }
                }
                else if (strAccount == AccountCodes[5]) //E
                {
                    if (bE)
                    {
                        dictIndexingL1Copy[strAccount] = data_group;
                        bE = false;
                    }
                }
                else if (strAccount == AccountCodes[6]) //IN
                {
                    if (bIN)
                    {
                        dictIndexingL1Copy[strAccount] = data_group;
                        bIN = false;
                    }
                }
                else if (strAccount == AccountCodes[7]) //PT
                {
                    if (bPT)
                    {
                        dictIndexingL1Copy[strAccount] = data_group;
                        bPT = false;
                    }
                }

                //Determine any conflict exists within the group of COAs
                if (L1GroupConflicts.ContainsKey(strAccount))
                {
                    // For the first COA this compares the row with itself, so no flag is set; a
                    // later COA with material index 105 against a stored 100 sets bMatlIndex, as
                    // does a null against a number.
                    if (data_group.MaterialIndex != dictIndexingL1Copy[strAccount].MaterialIndex)
                    {
                        L1GroupConflicts[strAccount].bMatlIndex = true;
                    }
                    if (data_group.ManhourIndex != dictIndexingL1Copy[strAccount].ManhourIndex)
                    {
                        L1GroupConflicts[strAccount].bMnhrIndex = true;
                    }
                    if (data_group.LocationDescription != dictIndexingL1Copy[strAccount].LocationDescription)
                    {
                        L1GroupConflicts[strAccount].bLocnDesc = true;
                    }
                    if (data_group.BaseLocationIndex != dictIndexingL1Copy[strAccount].BaseLocationIndex)
                    {
                        L1GroupConflicts[strAccount].bLocnBase = true;
                    }
                    if (data_group.ConstructionLocationIndex != dictIndexingL1Copy[strAccount].ConstructionLocationIndex)
                    {
                        L1GroupConflicts[strAccount].bLocnConstr = true;
                    }
                    if (data_group.MaterialEscalation != dictIndexingL1Copy[strAccount].MaterialEscalation)
                    {
                        L1GroupConflicts[strAccount].bMatlEsc = true;
                    }
                }
                // The key is the COA number. An account outside the eight codes has no list here
                // and the indexer would throw, so every row must carry one of the eight codes.
                indexingCOAs2Level[strAccount].Add(data.Key);
            }

            foreach (var row in dictIndexingL1Copy.Values)
            {
                //An account with no COA keeps its placeholder, which has no account: leave it out
                if (row.Account == null)
                    continue;
                String L1Group = "";
                String strAccount = "";
                bool bConflict = false;
                if (indexingCOAs2Level.ContainsKey(row.Account))
                {
                    // After sorting, First is the lowest and Last the highest COA; with COAs 210,
                    // 220 and 250 the range reads 210 - 250.
                    indexingCOAs2Level[row.Account].Sort();
                    L1Group = "" + indexingCOAs2Level[row.Account].First() + " - " + indexingCOAs2Level[row.Account].Last();
                    row.GroupAccNo = L1Group;
                }

                if (Accounts.ContainsKey(row.Account))
                {
                    strAccount = Accounts[row.Account];
                }

                // An empty level is handled like L1.
                if (indexingCalibrationLevel == "" || indexingCalibrationLevel == "L1")
                {
                    if (L1GroupConflicts.ContainsKey(row.Account))
                    {
                        if (L1GroupConflicts[row.Account].bMatlIndex == true)
                        {
                            row.MaterialIndex = null;
                            bConflict = true;
                        }
                        if (L1GroupConflicts[row.Account].bMnhrIndex == true)
                        {
                            row.ManhourIndex = null;
                            bConflict = true;
                        }
                        if (L1GroupConflicts[row.Account].bLocnDesc == true)
                        {
                            row.LocationDescription = "";
                            bConflict = true;
                        }
                        if (L1GroupConflicts[row.Account].bLocnBase == true)
                        {
                            row.BaseLocationIndex = null;
                            bConflict = true;
                        }
                        if (L1GroupConflicts[row.Account].bLocnConstr == true)
                        {
                            row.ConstructionLocationIndex = null;
                            bConflict = true;
                        }
                        if (L1GroupConflicts[row.Account].bMatlEsc == true)
                        {
                            row.MaterialEscalation = null;
                            bConflict = true;
                        }
                        // Each account is listed once however many of its fields conflict; the
                        // separator goes before every entry after the first.
                        if (bConflict)
                        {
                            if (exceptionCount > 1)
                            {
                                conflictException += ", ";
                            }
                            conflictException += strAccount;
                            exceptionCount++;
                        }
                    }                   
                }
                else
                {
                    // Outside L1 every value is cleared, but the rows still give each account's
                    // label and COA range.
                    row.MaterialIndex = null;
                    row.ManhourIndex = null;
                    row.LocationDescription = "";
                    row.BaseLocationIndex = null;
                    row.ConstructionLocationIndex = null;
                    row.MaterialEscalation = null;
                }
                // The code is replaced by its label only here, after every lookup by code above is
                // done.
                row.Account = strAccount;
                lstL1Data.Add(row);
            }

            // One message box for all conflicting accounts; the rows are still returned with those
            // fields blanked.
            if (conflictException != "")
            {
                conflictException = conflictException.TrimEnd(new char[] { ',' });
                MessageBox.Show(String.Format("The COAs in account(s) '{0}' have conflicting indexing value(s). " +
                    "These value(s) will therefore not be written to the Excel file.", conflictException), "Error in L1 Calibration File", MessageBoxButtons.OK);
            }
            return lstL1Data;
        }

        /// <summary>
        /// Builds one L2Calibration row per category read by COACategories.ReadCOACategories.
        /// Unless the level is L3, each category's values come from the first of its COAs present
        /// in the indexing list, and any field on which a later present COA differs is blanked.
        /// COAs absent from the list are ignored; a category with none of its COAs present, or any
        /// category at L3, gets null values and an empty description.
        /// </summary>
        public List<L2Calibration> GetL2Data(SortedList<int, IndexingData> lstIndexingData, string indexingCalibrationLevel, COAData ReadCOAData)
        {
            List<L2Calibration> L2InputData = new List<L2Calibration>();

            //Read the COACategories (COA Groups) excel file. The Data stored in a dictionary format.
            Dictionary<string, COACategories> dictCOACategories = COACategories.ReadCOACategories(ReadCOAData);

            // Comma-separated names of the categories with a reported conflict.
            string strException = "";
            int iCat = 1;

            foreach (var row in dictCOACategories)
            {
                // Reset per category so values never carry over from the previous group.
                double? materialIndex = null;
                double? manhrIndex = null;
                string locationDesc = "";
                double? baseLocationIndex = null;
                double? constrLocationIndex = null;
                double? matlEsc = null;

                string strAccount = row.Value.Account;
                string calibrationCategory = row.Value.Category;

                // At L3 the loop is skipped and only account and category are kept.
                if (indexingCalibrationLevel != "L3")
                {
                    //These Boolean being used to note the first loop so as to assign the input values.
                    bool bMatlIndex = true;
                    bool bMnhrIndex = true;
                    bool bbLocnDesc = true;

                    //These Boolean being used to note the conflict in the values
                    bool bValidMatlIndex = true;
                    bool bValidMnhrIndex = true;
                    bool bValidLocnDesc = true;
                    bool bValidLocnBase = true;
                    bool bValidLocnConstr = true;
                    bool bValidMatlEsc = true;

                    //Check if the COA (LineItem or stats COA) is in the indexed list else exclude from the calibration input
                    foreach (var coa in row.Value.GroupCOAs)
                    {
                        if (lstIndexingData.ContainsKey(coa))
                        {
                            double? ctrMaterialIndex = lstIndexingData[coa].MaterialIndex;
                            if (bMatlIndex) 
                            { 
                                materialIndex = ctrMaterialIndex;
                                bMatlIndex = false; 
                            }
                            // Compared right after seeding, so the first present COA always
                            // matches itself.
                            if (materialIndex != ctrMaterialIndex) 
                            { 
                                bValidMatlIndex = false; 
                            }

                            double? ctrManhrIndex = lstIndexingData[coa].ManhourIndex;
                            if (bMnhrIndex) 
                            { 
                                manhrIndex = ctrManhrIndex;
                                bMnhrIndex = false; 
                            }
                            if (manhrIndex != ctrManhrIndex) 
                            { 
                                bValidMnhrIndex = false; 
                            }

                            string strLocation = lstIndexingData[coa].LocationDescription;
                            double? dLocationBase = lstIndexingData[coa].BaseLocationIndex;
                            double? dLocationConstr = lstIndexingData[coa].ConstructionLocationIndex;
                            double? dLocationEsc = lstIndexingData[coa].MaterialEscalation;
                            // The description and the three location factors are seeded together
                            // from the same first COA, but each is checked for conflicts on its
                            // own.
                            if (bbLocnDesc) 
                            { 
                                locationDesc = strLocation;
                                baseLocationIndex = dLocationBase;
                                constrLocationIndex = dLocationConstr;
                                matlEsc = dLocationEsc;
                                bbLocnDesc = false; 
                            }
                            if (locationDesc != strLocation) 
                            { 
                                bValidLocnDesc = false; 
                            }
                            if (baseLocationIndex != dLocationBase) 
                            { 
                                bValidLocnBase = false; 
                            }
                            if (constrLocationIndex != dLocationConstr) 
                            { 
                                bValidLocnConstr = false; 
                            }
                            if (matlEsc != dLocationEsc) 
                            { 
                                bValidMatlEsc = false; 
                            }
                        }
                    }

                    // && binds tighter than ||, so each line pairs a conflict with a non-blank
                    // first value. A category is named only when a conflicting field had a value
                    // in its first COA: if the first COA has no material index and a later one has
                    // 105, the field is still blanked below but the category is not named.
                    if (!bValidMatlIndex && materialIndex != null 
                        || !bValidMnhrIndex && manhrIndex != null 
                        || !bValidLocnDesc && locationDesc != "" 
                        || !bValidLocnBase && baseLocationIndex != null 
                        || !bValidLocnConstr && constrLocationIndex != null 
                        || !bValidMatlEsc && matlEsc != null)
                    {
                        if (iCat > 1)
                        {
                            strException += ", ";
                        }
                        strException += calibrationCategory;
                        iCat++;
                    }
                    strException = strException.TrimEnd(new char[] { ',' });

                    // Blanking happens whether or not the category was named, so output never
                    // carries a value that some present COA disagrees with.
                    if (!bValidMatlIndex)
                    {
                        materialIndex = null;
                    }
                    if (!bValidMnhrIndex)
                    {
                        manhrIndex = null;
                    }
                    if (!bValidLocnDesc)
                    {
                        locationDesc = "";
                    }
                    if (!bValidLocnBase)
                    {
                        baseLocationIndex = null;
                    }
                    if (!bValidLocnConstr)
                    {
                        constrLocationIndex = null;
                    }
                    if (!bValidMatlEsc)
                    {
                        matlEsc = null;
                    }                    
                }
                // Account is taken as read from the category file, not mapped through Accounts.
                L2InputData.Add(new L2Calibration
                {
                    Account = strAccount,
                    Category = calibrationCategory,
                    MaterialIndex = materialIndex,
                    ManhourIndex = manhrIndex,
                    LocationDescription = locationDesc,
                    BaseLocationIndex = baseLocationIndex,
                    ConstructionLocationIndex = constrLocationIndex,
                    MaterialEscalation = matlEsc
                });
            }

            // As in L1, one message box lists every named category.
            if (strException != "")
            {
                MessageBox.Show(String.Format("The COAs in group(s) '{0}' have conflicting indexing value(s). " +
                    "These value(s) will therefore not be written to the Excel file.", strException), "Error in L2 Calibration File", MessageBoxButtons.OK);
            }
            return L2InputData;
        }
        
        /// <summary>
        /// Returns every COA row in ascending COA order with its account code swapped for its
        /// label. The rows are changed in place, so the caller's list also holds labels afterwards;
        /// GetL1Data keys on codes, so on the same list it must run before this method, not after.
        /// </summary>
        public List<IndexingData> GetL3Data(SortedList<int, IndexingData> lstIndexingData)
        {
            List<IndexingData> lstL3Data = new List<IndexingData>();
            foreach (var input in lstIndexingData.Values)
            {
                if (Accounts.ContainsKey(input.Account))
                {
                    // A code missing from Accounts is left as it is, so a row already converted
                    // stays unchanged on a second call.
                    input.Account = Accounts[input.Account];
                }
                lstL3Data.Add(input);
            }

            return lstL3Data;
        }
    }
}
