/*
 * Reads one Statistical Analysis Result file through DataFileIO and prints its header values, then
 * each DUT's test columns with their measured values. A form is created and shown first, passed as
 * owner to the load, and closed once the load returns. The result code is printed before the data,
 * so a failed or cancelled read still prints whatever the MeasurementData holds.
 */
using System;
using System.Windows.Forms;

using CorrelationData;
using SATDataCollectionMgr;
using SATDataFileIO;

namespace Example
{
    /// <summary>
    /// Loads the result file named on the command line and prints what was read.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Form owner = new Form();
            owner.Show();

            MeasurementData data = new MeasurementData();
            FILEIO_VAL ret;
            using (DataFileIO io = new DataFileIO())
            {
                // args[0] must be present; started with no argument, this line throws before any
                // file is read.
                ret = io.LoadStatisticalAnalysisDataFile(args[0], ref data, owner);
            }
            owner.Close();

            Console.WriteLine(ret);
            Console.WriteLine("File Revision: " + data.FileRevision);
            Console.WriteLine("DUT: " + data.Dutinfo);
            Console.WriteLine("PlanFile: " + data.TestPlanName);
            // MeasData and TestInfo can stay null when a read stops early, so each level is
            // checked before it is looped over.
            if (data.MeasData == null) return;
            foreach (MeasurementItem dut in data.MeasData)
            {
                Console.WriteLine("DUT " + dut.DutNo);
                if (dut.TestInfo == null) continue;
                foreach (TestItem test in dut.TestInfo)
                {
                    Console.Write("  " + string.Join(" | ", test.TestID, test.TestName, test.PinName, test.TestInstance,
                                                     test.Unit, test.LowerJudgeLimit, test.UpperJudgeLimit) + ":");
                    // A disabled value is still printed, with a marker after it; a FAIL cell, for
                    // example, reads as a disabled NaN.
                    foreach (DataItem d in test.Data) Console.Write(" " + d.MeasValue + (d.Enabled ? "" : "(disabled)"));
                    Console.WriteLine();
                }
            }
        }
    }
}
