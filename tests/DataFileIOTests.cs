/*
 * Exercises DataFileIO.LoadStatisticalAnalysisDataFile on small CSV files, and SplitCSVLine
 * directly. Each test writes its text with Write, usually starting from Header, then loads it
 * through Load. The timer in Load stands in for a user: it closes message boxes, records their
 * titles in boxes, and lets a test read or cancel the progress dialog. The constructor creates the
 * temporary directory and shows the owner form. Dispose disposes the form and deletes the
 * directory with every file in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

using CorrelationData;
using SATDataCollectionMgr;

// Windows Forms wants one thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SATDataFileIO.Tests
{
    public class DataFileIOTests : IDisposable
    {
        /// <summary>
        /// xUnit creates one instance per test, so each test gets its own random directory under
        /// the temp path.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Shown in the constructor and passed to every load; the progress tests look for
        /// FormWaitDialog among its OwnedForms.
        /// </summary>
        private readonly Form owner = new Form();
        /// <summary>
        /// Titles of the windows the Load timer closed, in the order it closed them.
        /// </summary>
        private readonly List<string> boxes = new List<string>();

        public DataFileIOTests()
        {
            Directory.CreateDirectory(dir);
            owner.Show();
        }

        public void Dispose()
        {
            owner.Dispose();
            Directory.Delete(dir, true);
        }

        private string Write(string text)
        {
            // A random name keeps files within one test apart; the .csv extension is added to that
            // name.
            string path = Path.Combine(dir, Path.GetRandomFileName() + ".csv");
            File.WriteAllText(path, text);
            return path;
        }

        // Loads path while a 10 ms timer closes any other window, such as the error box, recording
        // its title, and then calls onTick, as a user acting on the open windows would.
        private FILEIO_VAL Load(string path, out MeasurementData data, Action onTick = null)
        {
            data = new MeasurementData();
            using (Timer timer = new Timer { Interval = 10 })
            {
                timer.Tick += (s, e) =>
                {
                    // ToList copies the matches first, because Close removes each form from
                    // Application.OpenForms while that collection would still be enumerated. The
                    // owner and the progress dialog are left open for onTick to handle.
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != owner && !(f is FormWaitDialog)).ToList())
                    {
                        boxes.Add(f.Text);
                        f.Close();
                    }
                    if (onTick != null) onTick();
                };
                timer.Start();
                // A Windows Forms timer ticks only while messages are pumped on this thread, so
                // the closing and onTick run inside whatever message loop the load enters.
                return new DataFileIO().LoadStatisticalAnalysisDataFile(path, ref data, owner);
            }
        }

        /// <summary>
        /// Builds the header lines that come before "# Data", with revision and duts put in
        /// verbatim; duts "1,2" yields DUTs "1" and "2".
        /// </summary>
        private static string Header(string revision, string duts)
        {
            return "# Statistical Analysis Result\n# File Revision: " + revision + "\n# DUT: " + duts +
                   "\n# PlanFile: plan.tpl\n# Data\n";
        }

        /// <summary>
        /// Puts all seven text fields in one string for a single comparison; string.Join writes a
        /// null field, such as a missing PinName, as empty.
        /// </summary>
        private static string Fields(TestItem t)
        {
            return string.Join("|", t.TestID, t.TestName, t.PinName, t.TestInstance, t.Unit, t.UpperJudgeLimit, t.LowerJudgeLimit);
        }

        [Fact]
        public void LoadReadsHeadersDutsTestsAndNumberedRows()
        {
            // Row 1 gives T1 1.25 and T2 FAIL; the Avg row is skipped; row 2 gives Infinity and 3.
            // The Summary row 3 and the row after "# End" must not be read.
            string path = Write(Header("2.00", "1,2") +
                "DUT 1,Data\nTestID,T1,T2\nTestName,N1,N2\nPin,P1,P2\nInstance,I1,I2\nUnit,V,A\nUpper,1.5,2.5\nLower,0.5,0.25\n" +
                "1,1.25,FAIL\nAvg,9,9\n2,Infinity,3\n" +
                "DUT 1,Summary\n3,99,99\n" +
                "DUT 2,Data\n\nTestID,U1\nTestName,M1\nPin,Q1\nInstance,J1\nUnit,s\nUpper,4\nLower,2\n1,3\n# End\n5,9\n");

            MeasurementData data;
            Assert.Equal(FILEIO_VAL.FILEIO_READ_SUCCESS, Load(path, out data));
            Assert.Equal("2.00", data.FileRevision);
            Assert.Equal("1,2", data.Dutinfo);
            Assert.Equal("plan.tpl", data.TestPlanName);
            Assert.Equal(new[] { "1", "2" }, data.MeasData.Select(d => d.DutNo));

            TestItem[] t = data.MeasData[0].TestInfo;
            Assert.Equal(new[] { "T1|N1|P1|I1|V|1.5|0.5", "T2|N2|P2|I2|A|2.5|0.25" }, t.Select(Fields));
            // "Avg" is no measurement number and the Summary section is not data.
            Assert.Equal(new[] { 1.25, double.PositiveInfinity }, t[0].Data.Select(d => d.MeasValue));
            Assert.True(t[0].Data[0].Enabled);
            // FAIL becomes a disabled NaN instead of failing the whole read.
            Assert.False(t[1].Data[0].Enabled);
            Assert.True(double.IsNaN(t[1].Data[0].MeasValue));
            Assert.Equal(3.0, t[1].Data[1].MeasValue);

            // The blank row does not shift the rows, and "# End" stops the read.
            TestItem u = data.MeasData[1].TestInfo.Single();
            Assert.Equal("U1|M1|Q1|J1|s|4|2", Fields(u));
            Assert.Equal(new[] { 3.0 }, u.Data.Select(d => d.MeasValue));
        }

        [Fact]
        public void Revision100HasNoPinRow()
        {
            // A revision 1.00 file has no Pin row, so the row after TestName must be read as
            // Instance and PinName left null.
            string path = Write(Header("1.00", "1") +
                "DUT 1,Data\nTestID,T1\nTestName,N1\nInstance,I1\nUnit,V\nUpper,2\nLower,1\n1,1.5\n# End\n");

            MeasurementData data;
            Assert.Equal(FILEIO_VAL.FILEIO_READ_SUCCESS, Load(path, out data));
            TestItem t = data.MeasData[0].TestInfo.Single();
            Assert.Equal("T1|N1||I1|V|2|1", Fields(t));
            Assert.Null(t.PinName);
            Assert.Equal(1.5, t.Data.Single().MeasValue);
        }

        /// <summary>
        /// Writes two test columns and data rows numbered 1 to rows. At 35000 rows of roughly 30
        /// bytes each, the file passes one megabyte, which the next test asserts.
        /// </summary>
        private string WriteLargeFile(int rows)
        {
            StringBuilder sb = new StringBuilder(Header("2.00", "1"));
            sb.Append("DUT 1,Data\nTestID,T1,T2\nTestName,N1,N2\nPin,P1,P2\nInstance,I1,I2\nUnit,V,V\nUpper,1,1\nLower,0,0\n");
            for (int i = 1; i <= rows; i++) sb.Append(i).Append(",0.123456789,0.987654321\n");
            sb.Append("# End\n");
            return Write(sb.ToString());
        }

        [Fact]
        public void LargeFileShowsOwnedProgressDialogAndReadsAllRows()
        {
            string path = WriteLargeFile(35000);
            Assert.True(new FileInfo(path).Length > 1000000);

            List<int> percents = new List<int>();
            MeasurementData data;
            FILEIO_VAL ret = Load(path, out data, () =>
            {
                // Samples each visible dialog on every tick, keeping the bar value only when the
                // label shows that same number followed by a percent sign.
                foreach (FormWaitDialog dialog in owner.OwnedForms.OfType<FormWaitDialog>().Where(f => f.Visible))
                {
                    int value = ((ProgressBar)dialog.Controls["progBarMeter"]).Value;
                    if (dialog.Controls["labelProgress"].Text == value + "%") percents.Add(value);
                }
            });

            Assert.Equal(FILEIO_VAL.FILEIO_READ_SUCCESS, ret);
            Assert.Equal(35000, data.MeasData[0].TestInfo[1].Data.Count);
            Assert.Equal(0.987654321, data.MeasData[0].TestInfo[1].Data[34999].MeasValue);
            // At least one sample must fall strictly between 0 and 100, with the bar and the label
            // agreeing.
            Assert.Contains(percents, p => p > 0 && p < 100);
            // The dialog must be gone from OwnedForms once the load returns.
            Assert.Empty(owner.OwnedForms);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CancelOrCloseBoxStopsLargeRead(bool clickCancel)
        {
            string path = WriteLargeFile(35000);

            MeasurementData data;
            FILEIO_VAL ret = Load(path, out data, () =>
            {
                // On every tick, either clicks Cancel or closes the dialog directly; either action
                // must end the read with FILEIO_READ_CANCEL.
                foreach (FormWaitDialog dialog in owner.OwnedForms.OfType<FormWaitDialog>())
                    if (clickCancel) ((Button)dialog.Controls["btnCancel"]).PerformClick();
                    else dialog.Close();
            });

            Assert.Equal(FILEIO_VAL.FILEIO_READ_CANCEL, ret);
            // The read may stop before TestInfo exists or partway through the rows, but must not
            // finish all 35000.
            Assert.True(data.MeasData[0].TestInfo == null || data.MeasData[0].TestInfo[0].Data.Count < 35000);
            Assert.Empty(owner.OwnedForms);
        }

        [Fact]
        public void EmptyFileAndBrokenDutLineFail()
        {
            MeasurementData data;
            // An empty file fails quietly, with no message box.
            Assert.Equal(FILEIO_VAL.FILEIO_READ_FAIL, Load(Write(""), out data));
            Assert.Empty(boxes);

            // A "DUT1" line without a comma fails with one message box, whose title is checked.
            string path = Write(Header("2.00", "1") + "DUT1\nTestID,T1\n");
            Assert.Equal(FILEIO_VAL.FILEIO_READ_FAIL, Load(path, out data));
            Assert.Equal(new[] { "Data FileIO DynamicLinkLibrary" }, boxes);
        }

        [Fact]
        public void SplitCSVLineRespectsQuotes()
        {
            DataFileIO io = new DataFileIO();
            string[] cell = null;
            bool bContinuous = false;

            // With 44, a comma, as separator: spaces around an unquoted cell are trimmed, quotes
            // keep a comma inside a cell, a doubled quote becomes one, and backslash-n becomes a
            // newline.
            Assert.Equal(4, io.SplitCSVLine(" a ,\"b,c\",\"d\"\"e\",x\\ny", ref cell, 44, ref bContinuous));
            Assert.Equal(new[] { "a", "b,c", "d\"e", "x\ny" }, cell);
            Assert.False(bContinuous);

            // A trailing separator adds a final empty cell, giving three cells.
            Assert.Equal(3, io.SplitCSVLine("a,b,", ref cell, 44, ref bContinuous));
            Assert.Equal(new[] { "a", "b", "" }, cell);

            // An empty line gives zero cells and an empty, non-null array.
            Assert.Equal(0, io.SplitCSVLine("", ref cell, 44, ref bContinuous));
            Assert.Empty(cell);

        }
    }
}
