// Example host: does the part of the estimator (export) and of the reporting tool (import through COM).
using System;
using Calibration;

namespace CalibrationHost
{
    static class Program
    {
        /// <summary>
        /// Marks the main thread as a single-threaded COM apartment, which the import path needs
        /// for its COM-exposed writer.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // Each mode needs an exact argument count; any other count or mode word prints the
            // usage text and exits with 1.
            if (args.Length == 5 && args[0] == "export")
            {
                // Level starts at 0 and is passed by reference so the constructor can hand back
                // the chosen calibration level.
                int level = 0;
                COAIndexingExcelWriter writer = new COAIndexingExcelWriter(args[1], args[2], args[3], args[4], ref level);
                Console.WriteLine("Level chosen: {0}", level);
                // Because && short-circuits, Write runs only when the constructor set bResult, so
                // a failed setup prints False without writing a file.
                Console.WriteLine("Written: {0}", writer.bResult && writer.Write());
                return 0;
            }
            if (args.Length == 3 && args[0] == "import")
            {
                ICalibrationReportDataWriter writer = new CalibrationReportDataWriter();
                Console.WriteLine("Initialize returned: {0}", writer.Initialize(args[1], args[2]));
                return 0;
            }
            Console.WriteLine("Usage: CalibrationHost export <COA file> <indexing file> <help dir> <output.xlsx>");
            Console.WriteLine("       CalibrationHost import <report.xlsx> \"<level text>\"");
            return 1;
        }
    }
}
