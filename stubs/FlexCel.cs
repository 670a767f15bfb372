// Stand-in for TMS FlexCel (commercial, not served by any registry here): only the members that
// Calibration calls, doing the work through ClosedXML. Sheets, rows and columns are 1-based.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ClosedXML.Excel;

namespace FlexCel.Core
{
    public class TXlsNamedRange
    {
        public int Top { get; set; }
        public int Left { get; set; }
    }
}

namespace FlexCel.XlsAdapter
{
    public class XlsFile
    {
        private XLWorkbook workbook;

        public XlsFile(bool createNewIfNeeded)
        {
        }

        public XlsFile(string fileName, bool createNewIfNeeded)
        {
            Load(new XLWorkbook(fileName));
        }

        public void Open(Stream stream)
        {
            Load(new XLWorkbook(stream));
        }

        private void Load(XLWorkbook wb)
        {
            workbook = wb;
            IXLWorksheet active = wb.Worksheets.FirstOrDefault(ws => ws.TabActive);
            ActiveSheet = active == null ? 1 : active.Position;
        }

        public int ActiveSheet { get; set; }

        public int GetSheetIndex(string sheetName)
        {
            return workbook.Worksheet(sheetName).Position;
        }

        //A name of the sheet, or a workbook's name that refers to it; null when there is none.
        public FlexCel.Core.TXlsNamedRange GetNamedRange(string name, int sheet)
        {
            IXLWorksheet ws = workbook.Worksheet(sheet);
            IXLDefinedName found = ws.DefinedNames.FirstOrDefault(n => n.Name == name)
                ?? workbook.DefinedNames.FirstOrDefault(n => n.Name == name && n.Ranges.Any(r => r.Worksheet == ws));
            if (found == null)
                return null;
            IXLRange range = found.Ranges.First();
            return new FlexCel.Core.TXlsNamedRange { Top = range.RangeAddress.FirstAddress.RowNumber, Left = range.RangeAddress.FirstAddress.ColumnNumber };
        }

        //null for an empty cell, a double for a number, a string for anything else.
        public object GetCellValue(int row, int col)
        {
            XLCellValue value = workbook.Worksheet(ActiveSheet).Cell(row, col).Value;
            if (value.IsBlank)
                return null;
            if (value.IsNumber)
                return value.GetNumber();
            // Boolean and date cells come back here as text in this stub, whereas FlexCel returns
            // a bool for a boolean cell and a double serial number for a date.
            return value.ToString();
        }
    }
}

namespace FlexCel.Report
{
    //Fills a template: a cell "<#name>" takes a value given to SetValue; for each table, the row of the
    //defined name "__table__" is repeated once per item and "<#table.Property>" takes the item's property.
    public class FlexCelReport
    {
        private static readonly Regex Tag = new Regex("<#([^>]+)>");
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly Dictionary<string, IEnumerable> tables = new Dictionary<string, IEnumerable>();

        public FlexCelReport(bool allowOverwritingFiles)
        {
        }

        public void SetValue(string name, object value)
        {
            values[name] = value;
        }

        public void AddTable<T>(string tableName, IEnumerable<T> table)
        {
            tables[tableName] = table;
        }

        public void Run(Stream templateStream, Stream outStream)
        {
            using (XLWorkbook wb = new XLWorkbook(templateStream))
            {
                foreach (KeyValuePair<string, IEnumerable> table in tables)
                {
                    IXLDefinedName name = wb.DefinedName("__" + table.Key + "__");
                    if (name != null)
                        FillTable(name.Ranges.First().FirstRow().WorksheetRow(), table.Key, table.Value.Cast<object>().ToList());
                }
                foreach (IXLCell cell in wb.Worksheets.SelectMany(ws => ws.CellsUsed()).ToList())
                    Fill(cell, cell.GetString(), null, null);
                wb.SaveAs(outStream);
            }
        }

        private void FillTable(IXLRow row, string tableName, List<object> items)
        {
            List<IXLCell> template = row.CellsUsed().ToList();
            if (items.Count == 0)
            {
                row.Delete();
                return;
            }
            if (items.Count > 1)
                row.InsertRowsBelow(items.Count - 1);
            for (int i = items.Count - 1; i >= 0; i--)
            {
                foreach (IXLCell source in template)
                {
                    IXLCell target = row.Worksheet.Cell(row.RowNumber() + i, source.Address.ColumnNumber);
                    target.Style = source.Style;
                    Fill(target, source.GetString(), tableName, items[i]);
                }
            }
        }

        private void Fill(IXLCell cell, string text, string tableName, object item)
        {
            Match whole = Tag.Match(text);
            if (!whole.Success)
                return;
            if (whole.Length == text.Length)
                cell.Value = XLCellValue.FromObject(Lookup(whole.Groups[1].Value, tableName, item));
            else
                cell.Value = Tag.Replace(text, m => Convert.ToString(Lookup(m.Groups[1].Value, tableName, item)));
        }

        private object Lookup(string tag, string tableName, object item)
        {
            if (item != null && tag.StartsWith(tableName + "."))
                return item.GetType().GetProperty(tag.Substring(tableName.Length + 1)).GetValue(item, null);
            object value;
            values.TryGetValue(tag, out value);
            return value;
        }
    }
}
