/*
 * Reads a statistical analysis result text file into a MeasurementData object, and shows a
 * cancellable FormWaitDialog progress dialog for files over 1,000,000 bytes.
 * LoadStatisticalAnalysisDataFile first scans the header lines up to the "# Data" marker for the
 * revision, DUT list and plan file. It then asks SettingTestInfoLineNo which row of a DUT section
 * holds which test attribute. Each comma-containing row of a "DUT n,Data" section is split by
 * SplitCSVLine, which passes every field through NormalizeCSVFieldText to strip quoting, and the
 * row's position in the section decides whether it fills test info or measurement values. Any
 * exception is shown in a message box and reported as FILEIO_READ_FAIL.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Windows.Forms;

using CorrelationData;
using SATDataCollectionMgr;

namespace SATDataFileIO
{
    #region internal class
    /// <summary>
    /// Row positions, counted from 1 within a DUT data section, of each per-test header row;
    /// SettingTestInfoLineNo fills them from the file revision, and 0 marks a row the layout lacks
    /// because the row counter never takes that value.
    /// </summary>
    internal class TestLineNo
    {
        public int LineNoTestID;
        public int LineNoTestName;
        public int LineNoPinName;
        public int LineNoTestInstance;
        public int LineNoUnit;
        public int LineNoUpperJudgeLimit;
        public int LineNoLowerJudgeLimit;
    }
    #endregion
    public class DataFileIO : IDisposable
    {
        public DataFileIO()
        {
        }

        public void Dispose()
        {
            Dispose(true); GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Nothing to release: the class has no fields, and each load disposes its own reader and
        /// dialog in its finally block.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        #region Member public
        /// <summary>
        /// Returns FILEIO_READ_SUCCESS, FILEIO_READ_CANCEL when the dialog's Cancel was pressed, or
        /// FILEIO_READ_FAIL for an empty file or any exception. InLotData receives the header
        /// strings and one MeasurementItem per entry of the comma-separated DUT list. pOwner owns
        /// the progress dialog, so it must be non-null whenever one is shown.
        /// </summary>
        public FILEIO_VAL LoadStatisticalAnalysisDataFile(string path, ref MeasurementData InLotData, Form pOwner)
        {
            bool bException = false;
            int ColonPos = 0;
            FormWaitDialog pPwDialog = null;
            string[] cell = null;
            long file_size = 0L;
            long file_readed_size = 0L;
            long file_readed_size_prev = 0L;
            long update_size = 1000000L;
            int j = 0;
            int k = 0;
            TestLineNo LineNo;

            StreamReader cin = null;

            try
            {
                file_size = 0;
                file_readed_size = 0;
                file_readed_size_prev = 0;
                update_size = 0;
                FileInfo pFI = new FileInfo(path);
                file_size = pFI.Length;

                // check for zero file
                if (file_size == 0) return FILEIO_VAL.FILEIO_READ_FAIL;

                // update_size also switches progress reporting on: it stays 0 for files up to
                // 1,000,000 bytes, and otherwise is a tenth of the size, e.g. 5,000,000 bytes
                // gives 500,000, so the bar moves about every 10%.
                if (file_size > 1000000) update_size = file_size / 10;
                if(update_size > 0)
                {
                    pPwDialog = new FormWaitDialog();

                    pPwDialog.TitleMsg = "Read File... [" + pFI.Name + "]";
                    pPwDialog.ProgressMax = 100;
                    pPwDialog.ProgressMin = 0;
                    pPwDialog.ProgressStep = 1;
                    pPwDialog.ProgressValue = 0;
                    pPwDialog.ProgressMsg = "0%";
                    pPwDialog.ProgressValue = 0;

                    // Shown modelessly, so the loops below must pump messages with
                    // Application.DoEvents for the dialog to repaint and for its Cancel button to
                    // register.
                    pPwDialog.Show(pOwner);

                    // Event handling
                    Application.DoEvents();
                }
                else
                {
                    // Small files get only a wait cursor and cannot be cancelled.
                    Cursor.Current = Cursors.WaitCursor;
                }
                using (StreamReader sr = new StreamReader(path, Encoding.Default))
                {
                    cin = sr;

                    int percent;
                    
                    int nLevel = 0;
                    string strLine = null;
                    bool bAllocTestInfo = false;
                    bool bContinuous;

                    //　ファイル種情報読込　
                    while ((strLine = cin.ReadLine()) != null)
                    {
                        Debug.Print(strLine);
                        Debug.Print(strLine.Length.ToString());
                        // Bytes read are estimated as characters plus two for a CR/LF line ending;
                        // header lines count toward the same total used for the percentage.
                        if (update_size > 0) file_readed_size = strLine.Length + file_readed_size + 2;

                        // Each tag's value is the trimmed text after the first colon, which is the
                        // tag's own, so later colons stay in the value, e.g. "# PlanFile: C:\plan"
                        // gives "C:\plan". A line containing "# Data" ends the header scan.
                        if (strLine.IndexOf("# Statistical Analysis Result") >= 0)
                        {}
                        else if (strLine.IndexOf("# File Revision:") >= 0)
                        {
                            ColonPos = strLine.IndexOf(":");
                            if (ColonPos >= 0) InLotData.FileRevision = strLine.Substring(ColonPos + 1).Trim();
                        }
                        else if (strLine.IndexOf("# DUT:") >= 0)
                        {
                            ColonPos = strLine.IndexOf(":");
                            if (ColonPos >= 0) InLotData.Dutinfo = strLine.Substring(ColonPos + 1).Trim();
                        }
                        else if (strLine.IndexOf("# PlanFile:") >= 0)
                        {
                            ColonPos = strLine.IndexOf(":");
                            if (ColonPos >= 0) InLotData.TestPlanName = strLine.Substring(ColonPos + 1).Trim();

                        }
                        else if (strLine.IndexOf("# Data") >= 0)
                        {
                            break;
                        }
                    }
                    
                    //FileRevisionを取得してTestLineNoを設定する
                    LineNo = new TestLineNo();
                    // FileRevision and Dutinfo must have been set by the header; if either is
                    // missing, the dereference throws and the load ends as FILEIO_READ_FAIL.
                    SettingTestInfoLineNo(InLotData.FileRevision, ref LineNo);

                    char[] cSep1 = { ',' };
                    // One MeasurementItem per comma-separated DUT entry, e.g. "1,2,3" gives three;
                    // Data sections fill them in the order they appear, whatever number each
                    // section header carries.
                    string[] DutInfo = InLotData.Dutinfo.Split(cSep1);
                    InLotData.MeasData = new MeasurementItem[DutInfo.Length];
                    for (j = 0; j < InLotData.MeasData.Length; j++)
                        InLotData.MeasData[j] = new MeasurementItem();

                    string[] cField = null;

                    char[] ch1 = { ' ' };
                    char[] ch2 = { ',' };

                    //　測定データ読込　
                    nLevel = 1;
                    // DutNo indexes MeasData and is advanced by each Data section header, so more
                    // Data sections than DUT entries throw and fail the load; section gates which
                    // rows are parsed, and rows before any DUT header are ignored.
                    int DutNo = -1;
                    string section = null;
                    while ((strLine = cin.ReadLine()) != null)
                    {
                        //プログレスバー処理
                        if (update_size > 0)
                        {
                            Application.DoEvents();

                            //--- キャンセルチェック
                            if (pPwDialog.IsAborting == true)
                            {
                                // Returning inside the using block still runs the finally block,
                                // which tears down the dialog.
                                return FILEIO_VAL.FILEIO_READ_CANCEL;
                            }

                            file_readed_size = strLine.Length + file_readed_size + 2;

                            if (file_readed_size - file_readed_size_prev > update_size)
                            {
                                file_readed_size_prev = file_readed_size;
                                // E.g. 2,500,000 estimated bytes of a 5,000,000-byte file gives
                                // 50; since the count is an estimate, ProgressValue ignores any
                                // result above 100.
                                percent = (int)((file_readed_size * 100) / file_size);
                                pPwDialog.ProgressMsg = percent.ToString() + "%";

                                //進捗度（％）表示
                                pPwDialog.ProgressValue = percent;
                                Application.DoEvents();
                            }
                        }

                        // A header such as "DUT 3,Data" splits on the space to "3,Data" and then
                        // on the comma into DUT number "3" and section "Data". A Data section
                        // restarts the row counter nLevel at 1 and the measurement index j at 0,
                        // and arms TestInfo allocation. Any other section name stops row parsing
                        // until the next Data section.
                        if (strLine.StartsWith("DUT") == true)
                        {
                            cField = strLine.Split(ch1);
                            cField = cField[1].Split(ch2);
                            section = cField[1];

                            if(section == "Data")
                            {
                                DutNo++;
                                InLotData.MeasData[DutNo].DutNo = cField[0].Trim();
                                bAllocTestInfo = true;
                                j = 0;
                                nLevel = 1;
                            }
                        }
                        else
                        {
                            // Only comma-containing rows inside a Data section are counted, so
                            // blank or comment lines do not shift row positions. A non-header line
                            // containing "# End" stops reading.
                            if(section == "Data" && strLine.IndexOf(",") >= 0)
                            {
                                // bContinuous is cleared first because SplitCSVLine carries the
                                // in-quotes state through it by reference. cell[0] is the row
                                // label, and k counts the fields after it, including an empty one
                                // from a trailing comma.
                                bContinuous = false;
                                SplitCSVLine(strLine, ref cell, 44, ref bContinuous);
                                k = cell.Length - 1;

                                // The TestID row fixes this DUT's test count at k; every later row
                                // reads cell[m + 1] for each test, so a shorter row throws and
                                // fails the load.
                                if(nLevel == LineNo.LineNoTestID)
                                {
                                    if (bAllocTestInfo == true)
                                    {
                                        InLotData.MeasData[DutNo].TestInfo = new TestItem[k];
                                        for (int m = 0; m < InLotData.MeasData[DutNo].TestInfo.Length; m++)
                                        {
                                            InLotData.MeasData[DutNo].TestInfo[m] = new TestItem();
                                            InLotData.MeasData[DutNo].TestInfo[m].TestID = cell[m + 1];
                                        }
                                    }
                                    bAllocTestInfo = false;
                                }
                                else if (nLevel == LineNo.LineNoTestName)
                                {
                                    for (int m = 0; m < InLotData.MeasData[DutNo].TestInfo.Length; m++)
                                    {
                                        InLotData.MeasData[DutNo].TestInfo[m].TestName = cell[m + 1];
                                    }
                                }
                                else if(nLevel == LineNo.LineNoPinName)
                                {
                                    // For revision 1.00 LineNoPinName is 0, which nLevel never
                                    // equals, so PinName stays unset and the later rows sit one
                                    // position earlier.
                                    for (int m = 0; m < InLotData.MeasData[DutNo].TestInfo.Length; m++)
                                    {
                                        InLotData.MeasData[DutNo].TestInfo[m].PinName = cell[m + 1];
                                    }
                                }
                                else if(nLevel == LineNo.LineNoTestInstance)
                                {
                                    for (int m = 0; m < InLotData.MeasData[DutNo].TestInfo.Length; m++)
                                    {
                                        InLotData.MeasData[DutNo].TestInfo[m].TestInstance = cell[m + 1];
                                    }
                                }
                                else if (nLevel == LineNo.LineNoUnit)
                                {
                                    for (int m = 0; m < InLotData.MeasData[DutNo].TestInfo.Length; m++)
                                    {
                                        InLotData.MeasData[DutNo].TestInfo[m].Unit = cell[m + 1];
                                    }
                                }
                                else if (nLevel == LineNo.LineNoUpperJudgeLimit)
                                {
                                    for (int m = 0; m < InLotData.MeasData[DutNo].TestInfo.Length; m++)
                                    {
                                        InLotData.MeasData[DutNo].TestInfo[m].UpperJudgeLimit = cell[m + 1];
                                    }
                                }
                                else if (nLevel == LineNo.LineNoLowerJudgeLimit)
                                {
                                    for (int m = 0; m < InLotData.MeasData[DutNo].TestInfo.Length; m++)
                                    {
                                        InLotData.MeasData[DutNo].TestInfo[m].LowerJudgeLimit = cell[m + 1];
                                    }
                                }
                                else if (nLevel >= LineNo.LineNoLowerJudgeLimit + 1)
                                {
                                    // Rows after the lower-limit row hold measurements; a row
                                    // whose first cell is not an integer is skipped but still
                                    // advances nLevel.
                                    int measno = 0;
                                    if (int.TryParse(cell[0], out measno))
                                    {
                                        for (int m = 0; m < InLotData.MeasData[DutNo].TestInfo.Length; m++)
                                        {
                                            // Each test's data grows by one per measurement row so
                                            // that Data[j] exists. A value that does not parse as
                                            // a double is stored disabled, with MeasValue taken
                                            // from GetRealValueFromString.
                                            InLotData.MeasData[DutNo].TestInfo[m].DataResize(j + 1);
                                            double dVal;
                                            bool bRet = double.TryParse(cell[m + 1], out dVal);
                                            if (bRet == true)
                                            {
                                                InLotData.MeasData[DutNo].TestInfo[m].Data[j].Enabled = true;
                                                InLotData.MeasData[DutNo].TestInfo[m].Data[j].MeasValue = dVal;
                                            }
                                            else
                                            {
                                                InLotData.MeasData[DutNo].TestInfo[m].Data[j].Enabled = false;
                                                InLotData.MeasData[DutNo].TestInfo[m].Data[j].MeasValue = GetRealValueFromString(cell[m + 1].Trim());
                                            }
                                        }
                                        j++;
                                    }
                                }

                                // Advanced after the branch is chosen, so the first row after the
                                // section header is position 1.
                                nLevel++;
                            }

                            //--- 測定データ読込終了
                            if (strLine.IndexOf("# End") >= 0) break;
                        }
                    }
                }
                return FILEIO_VAL.FILEIO_READ_SUCCESS;
            }
            catch (Exception ex)
            {
                // Header fields missing, malformed rows and I/O errors all end here, shown to the
                // user and reported as FILEIO_READ_FAIL; bException keeps the finally block from
                // showing 100%.
                errorMsgBox(ex);
                bException = true;
                return FILEIO_VAL.FILEIO_READ_FAIL;
            }
            finally
            {
                // The bar is set to 100% on success and on cancel, and the dialog is then closed,
                // detached from pOwner and disposed; cin is the reader from the using block.
                if (pPwDialog != null)
                {
                    if (bException == false)
                    {
                        pPwDialog.ProgressMsg = "100%";
                        pPwDialog.ProgressValue = 100;
                        Application.DoEvents();
                    }

                    pPwDialog.Close();
                    pOwner.RemoveOwnedForm(pPwDialog);
                    pPwDialog.Dispose();
                }
                if (cin != null) cin.Dispose();
            }
        }
        #endregion

        #region member private
        /// <summary>
        /// Shows the exception message in a modal error box; the caller returns FILEIO_READ_FAIL
        /// afterwards.
        /// </summary>
        private static void errorMsgBox(Exception ex)
        {
            MessageBox.Show(ex.Message, "Data FileIO DynamicLinkLibrary", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        //実測値を文字列から取得する
        private double GetRealValueFromString(string str)
        {
            // Only the exact, case-sensitive strings "Infinity" and "-Infinity" map to infinities;
            // anything else, empty text included, gives NaN. The caller trims before calling.
            double dRet = double.NaN;
            if (str == "Infinity")
                dRet = double.PositiveInfinity;
            else if (str == "-Infinity")
                dRet = double.NegativeInfinity;

            return(dRet);
        }

        //ファイルのリビジョンによって各テスト情報の行番号を決定する
        private void SettingTestInfoLineNo(string FileRevision, ref TestLineNo LineNo)
        {
            // Any revision text containing "1.00" selects the layout without a pin-name row:
            // TestID 1, TestName 2, TestInstance 3, Unit 4, upper limit 5, lower limit 6,
            // measurements from 7. Every other revision, including an empty one, uses rows 1 to 7
            // with PinName at 3, and measurements start at 8.
            if (FileRevision.IndexOf("1.00") >= 0)
            {
                LineNo.LineNoTestID = 1;
                LineNo.LineNoTestName = 2;
                LineNo.LineNoPinName = 0;
                LineNo.LineNoTestInstance = 3;
                LineNo.LineNoUnit = 4;
                LineNo.LineNoUpperJudgeLimit = 5;
                LineNo.LineNoLowerJudgeLimit = 6;
            }
            else
            {
                LineNo.LineNoTestID = 1;
                LineNo.LineNoTestName = 2;
                LineNo.LineNoPinName = 3;
                LineNo.LineNoTestInstance = 4;
                LineNo.LineNoUnit = 5;
                LineNo.LineNoUpperJudgeLimit = 6;
                LineNo.LineNoLowerJudgeLimit = 7;
            }

        }

        //character splitter is included in string of the field.
        //and NON-PRINT CODE also.
        //

        #region CSV

        public int SplitCSVLine(string pString, ref string[] rFieldArray, byte charSplitter, ref bool bContinuous)
        {
            // Splits pString at charSplitter, which is compared with each char's code (44 is a
            // comma), except inside double quotes. Returns the field count, equal to
            // rFieldArray.Length, and each field is trimmed and unquoted. Example: a,"b,c",d gives
            // a, b,c and d. A trailing separator adds a final empty field, and an empty string
            // gives no fields.
            int p, i, nCount, nLength;
            char[] chPtr = pString.ToCharArray();
            rFieldArray = new string[0];
            string sField;
            List<string> fieldList = new List<string>(0);

            nCount = 0;
            p = 0;
            nLength = chPtr.Length;
            if (0 < nLength)
            {
                do
                {
                    // find next charSplitter
                    i = p;
                    // When the previous field ended at a separator in the last position, p equals
                    // the length here and the final field is empty.
                    if (p < nLength)
                    {
                        do
                        {
                            // When Module1._ismbblead reports nonzero, this char and the next are
                            // passed over without being checked as separator or quote.
                            if (Module1._ismbblead(chPtr[i]) != 0)
                            {
                                i++;
                            }
                            else if (!bContinuous)
                            {
                                if (chPtr[i] == charSplitter)
                                {
                                    break;
                                }
                                // A quote outside quotes opens a quoted run, and inside one the
                                // next quote closes it, so separators within quotes stay in the
                                // field and doubled quotes close and reopen the run.
                                if (chPtr[i] == '"')
                                {
                                    bContinuous = true;
                                }
                            }
                            else
                            {
                                bContinuous = chPtr[i] != '"' ? bContinuous : false;
                            }
                            i++;
                        } while (i < chPtr.Length);
                    }

                    // At a separator i points at it; at the line end i equals the length, so the
                    // substring takes the rest of the line, and p = i + 1 steps past the
                    // separator.
                    sField = pString.Substring(p, i - p);
                    p = i + 1;
                    sField = sField.Trim();
                    NormalizeCSVFieldText(ref sField);
                    fieldList.Add(sField);
                    nCount++;
                    nLength = chPtr.Length;
                } while (i < nLength);
            }

            // create array
            Array.Resize(ref rFieldArray, fieldList.Count);
            fieldList.CopyTo(rFieldArray);
            return nCount;
        }
        private void NormalizeCSVFieldText(ref string sFieldText)
        {
            // Drops quote characters, but a quote directly after a dropped one is kept, so doubled
            // quotes collapse to one: "a""b" becomes a"b, "b,c" becomes b,c, and text without
            // quotes stays whole. A backslash followed by n then becomes a newline.
            string sAns;
            int pos, pos2;                    // saving target string pos
            string sSrc = sFieldText;
            sAns = "";
            int nLength = sSrc.Length;
            pos2 = 0;

            bool bL = true;
            pos = sSrc.IndexOf('"', 0);
            if (pos != -1)
            {
                do
                {
                    if (pos == pos2)
                    {
                        // if string is '"'
                        //
                        if (bL == false)
                        {
                            sAns += sSrc.Substring(pos, 1);
                            bL = true;
                        }
                        else
                        {
                            bL = false;
                        }
                    }
                    else
                    {
                        bL = false;
                        sAns += sSrc.Substring(pos2, pos - pos2);
                    }
                    pos2 = pos + 1;
                    pos = sSrc.IndexOf('"', pos2);
                } while (pos != -1);
                
            }

            // Appends the text after the last quote, or the whole string when there was none.
            sAns += sSrc.Substring(pos2, nLength - pos2);
            
            if (sAns.IndexOf("\\n") != -1) sAns = sAns.Replace("\\n", "\n");

            sFieldText = sAns;
        }
        #endregion

        #endregion

    }
}
