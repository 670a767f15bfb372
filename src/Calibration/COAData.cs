/*
 * Loads chart-of-accounts definitions and allocation mappings from fixed-width card lines. It
 * reads an embedded resource first and then, when a path is given, an external file. A1 lines
 * become COADefinition entries keyed by number. A2 lines map a built-in COA number, or every
 * built-in number in a from–to span, to a set of user COA numbers. The built-in cards must be read
 * first because range expansion of every A2 line, external ones included, looks up
 * m_IcDefinitions. An external A1 line with a name but no group switches to augment mode, which
 * points the public lists at the built-in ones and merges the external file into them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Calibration
{
    public class COAData
    {
        //COA number, Definition.
        public SortedList<int, COADefinition> m_Definitions;

        //The allocation COA numbers. Format is <icarus COA, Set<User COAs>>.
        public SortedList<int, HashSet<int>>
            m_Allocations;

        /// <summary>
        /// Definitions from the embedded resource; A2 ranges are always expanded against this list,
        /// whichever file the A2 line comes from.
        /// </summary>
        SortedList<int, COADefinition> m_IcDefinitions;

        /// <summary>
        /// The eight accepted group codes. Their order matters: ReadAugCOAFile picks a code by the
        /// index of the number band it matches, so index 2 ("C") pairs with 400–499.
        /// </summary>
        private List<string> _groups = new List<string>() { "EQ", "P", "C", "ST", "I", "E", "IN", "PT" };

        SortedList<int, HashSet<int>> m_IcAllocations;


        /// <summary>
        /// Path of the external file, kept so ReadAugCOAFile can reopen it and read it again from
        /// its first line.
        /// </summary>
        string m_ExtCOAFile = null;
        /// <summary>
        /// Set once an A1 line with a name but no group triggers augment mode; nothing clears it,
        /// and ReadExtCOAFile stops reading as soon as it sees it set.
        /// </summary>
        bool augCOA = false;



        /// <summary>
        /// A null, empty or blank path skips the external file, so m_Definitions and m_Allocations
        /// stay empty.
        /// </summary>
        public COAData(string coafile)
        {
            m_IcDefinitions = new SortedList<int, COADefinition>();
            m_Definitions = new SortedList<int, COADefinition>();
            m_Allocations = new SortedList<int, HashSet<int>>();
            m_IcAllocations = new SortedList<int, HashSet<int>>();

            // Built-in cards are loaded before the external file because external A2 ranges are
            // resolved against m_IcDefinitions.
            this.ReadIcCOAFile();
            m_ExtCOAFile = null;
            if (!string.IsNullOrWhiteSpace(coafile))
            {
                m_ExtCOAFile = coafile;
                ReadExtCOAFile();

            }
        }



        /// <summary>
        /// Adds one definition only when all of these hold: the number is 1 to 99,999,999, the
        /// group is one of _groups, the name is at most 24 characters and the number is not yet in
        /// Defs. For a repeated number the first card wins, and later ones return false. A present
        /// name with an empty group starts augment mode instead and returns false.
        /// </summary>
        private bool AddDefinition(ref SortedList<int, COADefinition> Defs, int COANumber, string COAGroup, string COAName, string CurrUnit)
        {
            bool retVal = false;
            if (COANumber > 0 && COANumber < 100000000)
            {
                if (!string.IsNullOrEmpty(COAGroup) && !string.IsNullOrEmpty(COAName))
                {
                    if (_groups.Contains(COAGroup) && COAName.Length <= 24 && !Defs.ContainsKey(COANumber))
                    {
                        Defs.Add(COANumber, new COADefinition(COANumber, COAGroup, COAName, CurrUnit));
                        retVal = true;
                    }
                }
                else if (string.IsNullOrEmpty(COAGroup) && !string.IsNullOrEmpty(COAName))
                {
                    // When reached from ReadExtCOAFile, the whole external file is merged by
                    // ReadAugCOAFile, and ReadExtCOAFile then returns after this line because
                    // augCOA is set.
                    augCOA = true;
                    ReadAugCOAFile();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Parses an A1 card. The number comes from the 8-wide field at 70, or from the 4-wide
        /// field at 9 when the wide one is blank. Group, name and currency unit come from fixed
        /// fields. A number that fails to parse adds nothing and returns false.
        /// </summary>
        private bool AddDefinition(ref SortedList<int, COADefinition> Defs, string A1Card)
        {
            bool retVal = false;
            string strCOA = Helper.ParseSubstringFromLine(A1Card, 70, 8);
            if (string.IsNullOrWhiteSpace(strCOA))
                strCOA = Helper.ParseSubstringFromLine(A1Card, 9, 4);
            int? COANumber = Helper.ParseInt32FromString(strCOA);
            string COAGroup = Helper.ParseSubstringFromLine(A1Card, 14, 2);
            string COAName = Helper.ParseSubstringFromLine(A1Card, 17, 24);
            string CurrUnit = Helper.ParseSubstringFromLine(A1Card, 78, 3);
           
            if (COANumber.HasValue)
            {
                retVal = AddDefinition(ref Defs, COANumber.Value, COAGroup, COAName, CurrUnit);
            }

            return retVal;
        }


        /// <summary>
        /// Returns the keys of Defs within fromCOA..toCOA inclusive, in ascending order. An end
        /// missing from Defs moves inward: the start to the first key above fromCOA, the end to the
        /// last key below toCOA. With keys {100, 200, 300}, 150..250 gives [200], while 210..290
        /// gives an empty list because the start index (300) passes the end index (200). Null comes
        /// back only when fromCOA equals toCOA and that key is absent.
        /// </summary>
        public List<int> GetAllCOANumInRange(ref SortedList<int, COADefinition> Defs, int fromCOA, int toCOA)
        {

            List<int> IcCOANums = null;

            if (fromCOA == toCOA)
            {
                if (Defs.ContainsKey(fromCOA))
                {
                    IcCOANums = new List<int>() { fromCOA };
                }
            }
            else if (Defs.ContainsKey(fromCOA) && Defs.ContainsKey(toCOA))
            {
                int fromIndex = Defs.IndexOfKey(fromCOA);
                int toIndex = Defs.IndexOfKey(toCOA);
                IcCOANums = new List<int>();
                for (int I = fromIndex; I <= toIndex; I++)
                {
                    IcCOANums.Add(Defs.Keys[I]);
                }

            }

            else if (!Defs.ContainsKey(fromCOA) && Defs.ContainsKey(toCOA))
            {
                int fromIndex = -1;
                int toIndex = Defs.IndexOfKey(toCOA);
                IcCOANums = new List<int>();

                foreach (var k in Defs.Keys)
                {
                    if (k > fromCOA)
                    {
                        fromIndex = Defs.IndexOfKey(k);
                        break;
                    }

                }

                if (fromIndex >= 0 && toIndex >= 0)
                {
                    for (int I = fromIndex; I <= toIndex; I++)
                    {
                        IcCOANums.Add(Defs.Keys[I]);
                    }
                }


            }
            else if (Defs.ContainsKey(fromCOA) && !Defs.ContainsKey(toCOA))
            {
                int fromIndex = Defs.IndexOfKey(fromCOA);
                int toIndex = -1;
                IcCOANums = new List<int>();

                // No break here: keys ascend, so the last key below toCOA is the one kept.
                foreach (var k in Defs.Keys)
                {
                    if (k < toCOA)
                    {
                        toIndex = Defs.IndexOfKey(k);

                    }

                }

                if (fromIndex >= 0 && toIndex >= 0)
                {
                    for (int I = fromIndex; I <= toIndex; I++)
                    {
                        IcCOANums.Add(Defs.Keys[I]);
                    }
                }
            }
            else if (!Defs.ContainsKey(fromCOA) && !Defs.ContainsKey(toCOA))
            {
                int fromIndex = -1;
                int toIndex = -1;
                IcCOANums = new List<int>();

                foreach (var k in Defs.Keys)
                {
                    if (k > fromCOA)
                    {
                        fromIndex = Defs.IndexOfKey(k);
                        break;
                    }

                }

                foreach (var k in Defs.Keys)
                {
                    if (k < toCOA)
                    {
                        toIndex = Defs.IndexOfKey(k);

                    }

                }

                if (fromIndex >= 0 && toIndex >= 0)
                {
                    for (int I = fromIndex; I <= toIndex; I++)
                    {
                        IcCOANums.Add(Defs.Keys[I]);
                    }
                }
            }
            return IcCOANums;
        }
        /// <summary>
        /// Parses an A2 card: built-in from and to COAs from two 4-wide fields, and up to two user
        /// COAs. Each user COA comes from a wide field (70 or 81), or from a 4-wide fallback (19 or
        /// 24) when the wide field is blank. Both ends present expand through GetAllCOANumInRange;
        /// a lone end must itself be a built-in number. The result reflects only the last built-in
        /// number handled.
        /// </summary>
        private bool AddAllocation(ref SortedList<int, HashSet<int>> Allocs, string A2Card)
        {
            bool retVal = false;
            int? fromCOA = Helper.ParseInt32FromString(Helper.ParseSubstringFromLine(A2Card, 9, 4));
            int? toCOA = Helper.ParseInt32FromString(Helper.ParseSubstringFromLine(A2Card, 14, 4));

            string strCOA = Helper.ParseSubstringFromLine(A2Card, 70, 8);
            if (string.IsNullOrWhiteSpace(strCOA))
                strCOA = Helper.ParseSubstringFromLine(A2Card, 19, 4);

            int? UserCOA1 = Helper.ParseInt32FromString(strCOA);


            string strCOA2 = Helper.ParseSubstringFromLine(A2Card, 81, 8);
            if (string.IsNullOrWhiteSpace(strCOA2))
                strCOA2 = Helper.ParseSubstringFromLine(A2Card, 24, 4);
            int? UserCOA2 = Helper.ParseInt32FromString(strCOA2);
            List<int> UserCOAs = new List<int>();
            if (UserCOA1.HasValue)
                UserCOAs.Add((int)UserCOA1);
            if (UserCOA2.HasValue)
                UserCOAs.Add((int)UserCOA2);

            if (fromCOA.HasValue || toCOA.HasValue)
            {
                if (fromCOA.HasValue && toCOA.HasValue)
                {
                    List<int> IcCOANums = this.GetAllCOANumInRange(ref m_IcDefinitions, (int)fromCOA, (int)toCOA);
                    if (IcCOANums != null)
                    {
                        foreach (var I in IcCOANums)
                            retVal = AddAllocation(ref Allocs, I, UserCOAs);

                    }
                }
                else if (fromCOA.HasValue)
                {
                    if (this.m_IcDefinitions.ContainsKey((int)fromCOA))
                    {
                        retVal = AddAllocation(ref Allocs, (int)fromCOA, UserCOAs);
                    }
                }
                else if (toCOA.HasValue)
                {
                    if (this.m_IcDefinitions.ContainsKey((int)toCOA))
                    {
                        retVal = AddAllocation(ref Allocs, (int)toCOA, UserCOAs);
                    }
                }

            }
            return retVal;
        }

        /// <summary>
        /// Merges user COAs into the set for one built-in number in 1–999. An existing set is
        /// reused, so several A2 cards for one number accumulate, but the built-in number itself is
        /// removed before the new COAs are added. For example, set {101} for 101 plus users [5001]
        /// becomes {5001}. An empty UserCOAs changes nothing and returns false.
        /// </summary>
        private bool AddAllocation(ref SortedList<int, HashSet<int>> Allocs, int IcarusCOA, List<int> UserCOAs)
        {
            bool retVal = false;

            if (IcarusCOA > 0 && IcarusCOA < 1000)
            {
                if (UserCOAs.Count > 0)
                {
                    HashSet<int> coas;
                    if (Allocs.ContainsKey(IcarusCOA))
                    {
                        coas = Allocs[IcarusCOA];
                        coas.Remove(IcarusCOA);
                    }
                    else
                        coas = new HashSet<int>();

                    foreach (int coa in UserCOAs)
                        coas.Add(coa);
                    Allocs[IcarusCOA] = coas;
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Reads the embedded resource line by line: A1 lines add definitions, A2 lines add
        /// allocations and other lines are skipped. An A2 range sees only A1 definitions read
        /// before it.
        /// </summary>
        private void ReadIcCOAFile()
        {
            using (StreamReader sr = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("Calibration.ICARUS.COA")))
            {
                string lineText;
                while ((lineText = sr.ReadLine()) != null)
                {
                    if (lineText.StartsWith("A1"))
                    {
                        AddDefinition(ref m_IcDefinitions, lineText);

                    }
                    else if (lineText.StartsWith("A2"))
                    {
                        AddAllocation(ref m_IcAllocations, lineText);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the public lists with the same card rules, but returns at the first A1 line that
        /// sets augCOA, because ReadAugCOAFile has by then merged the whole file.
        /// </summary>
        private void ReadExtCOAFile()
        {
            using (StreamReader sr = new StreamReader(this.m_ExtCOAFile))
            {
                string lineText;
                while ((lineText = sr.ReadLine()) != null)
                {
                    if (lineText.StartsWith("A1"))
                    {
                        AddDefinition(ref m_Definitions, lineText);

                        if (this.augCOA)
                            return;
                    }
                    else if (lineText.StartsWith("A2"))
                    {
                        AddAllocation(ref m_Allocations, lineText);
                    }

                }
            }
        }
        //100-299   EQ
        //300-399   P
        //400-499   C
        //500-599   ST
        //600-699   I
        //700-799   E
        //800-899   IN    
        //900-999   PT
        void ReadAugCOAFile()
        {
            // Re-reads the external file from its start. A1 lines with a number 1–999 and a name
            // either rename an existing definition or add one whose group comes from the number
            // band, ignoring the card's group field. A2 lines go through AddAllocation as usual.
            using (StreamReader sr = new StreamReader(this.m_ExtCOAFile))
            {
                string lineText;

                // 0 1 2 3 4 5 6 7
                int[,] ranges = new int[,] { { 100, 299 }, { 300, 399 }, { 400, 499 }, { 500, 599 }, { 600, 699 }, { 700, 799 }, { 800, 899 }, { 900, 999 } };

                // From here the public fields refer to the same list objects as the built-in ones,
                // so every change below also changes m_IcDefinitions and m_IcAllocations. Whatever
                // the external pass added before is no longer reachable through the public fields.
                m_Definitions = m_IcDefinitions;
                m_Allocations = m_IcAllocations;

                while ((lineText = sr.ReadLine()) != null)
                {
                    if (lineText.StartsWith("A1"))
                    {

                        string strCOA = Helper.ParseSubstringFromLine(lineText, 70, 8);
                        if (string.IsNullOrWhiteSpace(strCOA))
                            strCOA = Helper.ParseSubstringFromLine(lineText, 9, 4);
                        int? COANumber = Helper.ParseInt32FromString(strCOA);
                        string COAGroup = Helper.ParseSubstringFromLine(lineText, 14, 2);
                        string COAName = Helper.ParseSubstringFromLine(lineText, 17, 24);
                        string CurrUnit = Helper.ParseSubstringFromLine(lineText, 78, 3);
                        if (COANumber.HasValue && COANumber.Value > 0 && COANumber.Value < 1000 && !string.IsNullOrEmpty(COAName))
                        {
                            // An existing number keeps its group and currency unit; only its name
                            // is replaced.
                            if (m_Definitions.ContainsKey(COANumber.Value))
                            {
                                m_Definitions[COANumber.Value].Name = COAName;
                            }
                            else
                            {
                                // Maps the number to a group by band: 450 falls in row 2 (400–499)
                                // and gets _groups[2], "C". Numbers 1–99 match no row and keep the
                                // group text parsed from the card.
                                for (int i = 0; i < ranges.GetLength(0); i++)
                                {
                                    if ((int)COANumber >= ranges[i, 0] && (int)COANumber <= ranges[i, 1])
                                    {
                                        COAGroup = this._groups[i];
                                        break;
                                    }
                                }
                                COADefinition def = new COADefinition((int)COANumber, COAGroup, COAName, CurrUnit);
                                m_Definitions.Add(COANumber.Value, def);

                            }

                        }

                    }
                    else if (lineText.StartsWith("A2"))
                    {
                        AddAllocation(ref m_Allocations, lineText);
                    }
                }

            }

        }
    }

    /// <summary>
    /// Holder for one definition; Name is settable so augment mode can rename an entry in place.
    /// </summary>
    public class COADefinition
    {
        public int Number { get; set; }
        public string Group { get; set; }
        public string Name { get; set; }
        public string CurrencyUnit { get; set; }

        public COADefinition(int num, string group, string descr, string curr)
        {
            this.Number = num;
            this.Group = group;
            this.Name = descr;
            this.CurrencyUnit = curr;
        }
    }
}
