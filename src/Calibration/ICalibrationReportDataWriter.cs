/*
 * Declares a COM-visible dual interface whose single method sets up a writer from a spreadsheet
 * path and a calibration level.
 */
using System;
using System.Runtime.InteropServices;

namespace Calibration
{
    [ComVisible(true), Guid("20A00C4D-ECA7-4B87-9E5D-E8B0C97AD9BE")] 
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICalibrationReportDataWriter
    {
        bool Initialize(string excelfile, string calibrationLevel);
    }
}
