/*
 * Gives each test a fresh copy of the sample data and a way to run a call that shows modal forms.
 * A WinForms timer ticks inside the modal loop, hands the level dialog to the test's handler, and
 * closes every other visible form with a chosen result after recording its title and string
 * fields. Export puts these together to run COAIndexingExcelWriter and read back the rows it
 * wrote.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ClosedXML.Excel;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Calibration.Tests
{
    //Answers in-process the forms that a call shows modally, as a user would, and keeps the text of each message box.
    static class Ui
    {
        /// <summary>
        /// Tests set HtmlHelpExtractor and SystemCacheDir under this key and delete the
        /// Software\BelneLia tree afterwards.
        /// </summary>
        internal const string InstallDirKey = @"Software\BelneLia\Aspen Icarus Products\40.0\Kbase 40.0\InstallDir";

        internal static List<string> Answer(Action call, Action<CalibrationLevelSelection> level, DialogResult message = DialogResult.OK)
        {
            var messages = new List<string>();
            // A Windows Forms timer ticks on the UI thread whenever messages are pumped, which a
            // modal ShowDialog does, so the handler runs inside the dialog's own loop.
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // Takes a snapshot, so the loop does not run over the live OpenForms
                    // collection while forms are being closed.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (!form.Visible)
                            continue;
                        if (form is CalibrationLevelSelection)
                            level((CalibrationLevelSelection)form);
                        else
                        {
                            // The recorded text is the form's title, a colon, then its private
                            // string fields joined with spaces. Tests match substrings of it.
                            messages.Add(form.Text + ": " + string.Join(" ", form.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                                .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(form))));
                            // Setting DialogResult on a modal form ends its ShowDialog with that
                            // result.
                            form.DialogResult = message;
                        }
                    }
                };
                timer.Start();
                // The call runs synchronously here, and the timer is disposed as soon as it
                // returns.
                call();
            }
            return messages;
        }

        internal static Action<CalibrationLevelSelection> Choose(int level)
        {
            return dialog =>
            {
                // Finds rbL1, rbL2 or rbL3 by name, checks it, then clicks OK.
                dialog.Controls.Find("rbL" + level, true).OfType<RadioButton>().Single().Checked = true;
                dialog.AcceptButton.PerformClick();
            };
        }

        //A copy of the example host's sample: COA.DAT, INDEXING.DAT and report/ with the calibration reports.
        internal static string Sample()
        {
            // Each call gets its own random temp folder, so a test may edit or delete files
            // without affecting others.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample");
            foreach (string file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                // Keeps each file's path below the sample folder, so subfolders such as report/
                // are recreated.
                string target = dir + file.Substring(sample.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return dir;
        }

        internal static List<string> Export(string dir, int level, out List<string> rows)
        {
            string output = Path.Combine(dir, "out.xlsx");
            int chosen = 0;
            List<string> messages = Answer(() =>
            {
                var writer = new COAIndexingExcelWriter(Path.Combine(dir, "COA.DAT"), Path.Combine(dir, "INDEXING.DAT"), dir, output, ref chosen);
                Xunit.Assert.True(writer.bResult && writer.Write());
            }, Choose(level));
            // The writer reports the chosen level through its ref argument, and it must match the
            // button clicked.
            Xunit.Assert.Equal(level, chosen);
            using (var wb = new XLWorkbook(output))
            {
                // Data rows start at row 5. Each row becomes its cells from column 1 to its last
                // used one, joined by '|', with numbers in invariant form so 1.05 never appears as
                // 1,05.
                rows = wb.Worksheet(1).RowsUsed().Where(r => r.RowNumber() >= 5).Select(r => string.Join("|", r.Cells(1, r.LastCellUsed().Address.ColumnNumber)
                    .Select(c => c.Value.IsNumber ? c.Value.GetNumber().ToString(CultureInfo.InvariantCulture) : c.Value.ToString()))).ToList();
                Xunit.Assert.Equal("Copyright (c) 2020", wb.Worksheet(1).Cell(2, 1).GetString());
            }
            return messages;
        }
    }
}
