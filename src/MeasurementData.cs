using System.Collections.Generic;

namespace CorrelationData
{
    /// <summary>
    /// One loaded Statistical Analysis Result file: its header values and one MeasurementItem per
    /// DUT named in the "# DUT:" header.
    /// </summary>
    public class MeasurementData
    {
        public string FileRevision;
        public string Dutinfo;
        public string TestPlanName;
        public MeasurementItem[] MeasData;
    }

    public class MeasurementItem
    {
        public string DutNo;
        public TestItem[] TestInfo;
    }

    public class TestItem
    {
        public string TestID;
        public string TestName;
        public string PinName;
        public string TestInstance;
        public string Unit;
        public string UpperJudgeLimit;
        public string LowerJudgeLimit;
        public List<DataItem> Data = new List<DataItem>();

        /// <summary>
        /// Grows Data to n entries, keeping the entries it has and creating each new one.
        /// </summary>
        public void DataResize(int n)
        {
            while (Data.Count < n) Data.Add(new DataItem());
        }
    }

    public class DataItem
    {
        public bool Enabled;
        public double MeasValue;
    }
}
