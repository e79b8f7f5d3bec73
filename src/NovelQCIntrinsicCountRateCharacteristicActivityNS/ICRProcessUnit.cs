/*
 * Runs a count-rate quality-control calculation for one detector through a native algorithm
 * library. SetInputData stores a background instance, the measurement instances (optionally sorted
 * by acquisition time) and the detector number, and Calculate must come after it. Calculate writes
 * a parameter file and a comma-separated data file that share a timestamp stem, hands the
 * parameter file path to the native algorithm, and unpacks its float output into ICRResults. Each
 * data row holds begin and end seconds, a summed pixel count and a copper factor read from an INI
 * file. Time pairs come from acquisition-time gaps when there are several instances, or from the
 * phase sequence of a single dynamic instance. The constructor creates the algorithm handle, and
 * Release frees it.
 */
using AlgorithCSWrapper;
using NovelProtocolInterface;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace NovelQCIntrinsicCountRateCharacteristicActivityNS
{
    public class ICRProcessUnit
    {
        /// <summary>
        /// Detector number set by SetInputData. It picks which detector's frames are read when an
        /// instance has more than one detector, and it is copied into the results.
        /// </summary>
        private int m_nDetNum = 1;
        INovelActivity m_Activity;
        /// <summary>
        /// Background acquisition. Its frame counts become the first rows of the data file, and its
        /// time pair is the first pair.
        /// </summary>
        NovelImageObjectNS.NovelInstance m_backgroundInputInst = null;
        /// <summary>
        /// Measurement instances. Calculate refuses to run when this is null or empty.
        /// </summary>
        List<NovelImageObjectNS.NovelInstance> m_listInputInst = null;

        public INovelActivity Activity { get => m_Activity; set => m_Activity = value; }
        public List<NovelImageObjectNS.NovelInstance> ListInstance { get { return m_listInputInst; } }
        public int DetNum { get => m_nDetNum; }

        /// <summary>
        /// Parameters written to the .par file. UpdateCollectionMethod sets nCollectionMethod;
        /// PrepareParam sets the data path, half-life and point count.
        /// </summary>
        ICRParam m_icrParam = new ICRParam();
        /// <summary>
        /// Native algorithm handle from InitAlgorith, reset to IntPtr.Zero by Release.
        /// </summary>
        IntPtr m_Algorithm = IntPtr.Zero;
        /// <summary>
        /// Results filled by Calculate. SetInputData also sets the isotope and QC date here, and
        /// each successful native run clears and refills the four lists.
        /// </summary>
        ICRResultsParam m_icrResultsParam = new ICRResultsParam();
        public ICRResultsParam ICRResults { get => m_icrResultsParam; }

        /// <summary>
        /// Loads the named algorithm through the wrapper, so each unit holds its own native handle
        /// from construction onward.
        /// </summary>
        public ICRProcessUnit()
        {
            Debug.WriteLine("ICRProcessUnit Begin");
            var strAlgorithmName = "IntrinsicCountRateCharacteristic";
            m_Algorithm = AlgorithWrapper.InitAlgorith(strAlgorithmName, "", "QualityControlIndex");
            Debug.WriteLine("ICRProcessUnit end");
        }

        /// <summary>
        /// Frees the native handle. After this the unit has no algorithm left to call.
        /// </summary>
        public void Release()
        {
            AlgorithWrapper.UnloadAlgorith(m_Algorithm);
            m_Algorithm = IntPtr.Zero;
        }

        /// <summary>
        /// Needs a background and at least one measurement from SetInputData. The order matters:
        /// PrepareParam fixes the data path and point count, SaveInputDataFile uses both, and only
        /// then does the native run read the parameter file. Any false step stops the chain and
        /// leaves the previous result lists untouched.
        /// </summary>
        public bool Calculate()
        {
            if (m_backgroundInputInst == null || m_listInputInst == null || m_listInputInst.Count == 0)
            {
                return false;
            }

            string strParFilePath = "";
            if (!PrepareParam(ref m_icrParam, ref strParFilePath))
            {
                return false;
            }

            if (!SaveInputDataFile(m_icrParam.strDataPath))
            {
                return false;
            }


            return Calculate(strParFilePath);
        }

        /// <summary>
        /// Runs the native algorithm on the parameter file. A nonzero return shows an error message
        /// box and fails.
        /// </summary>
        bool Calculate(String strParFilePath)
        {
            var nResult = AlgorithWrapper.Calculate(m_Algorithm, strParFilePath, "", 0);
            if (nResult != 0)
            {
                MessageBox.Show("计算出错， 请查找问题");
                return false;
            }

            IntPtr iOutputImg = IntPtr.Zero;
            int iOutImgLength = 0;
            // GetOutput yields a pointer and a length in bytes; dividing by 4 gives the number of
            // 32-bit floats.
            AlgorithWrapper.GetOutput(m_Algorithm, ref iOutputImg, ref iOutImgLength);

            int nDataLength = iOutImgLength / 4;

            // The expected layout is four scalars followed by four lists of nNumberOfPoints each.
            // With 13 points that is 13*4+4 = 56 floats, or 224 bytes. Any other size fails before
            // anything is copied.
            int nDataLenExpected = m_icrParam.nNumberOfPoints * 4 + 4;
            if (!(nDataLength == nDataLenExpected))
            {
                return false;
            }
            float[] arrayData = new float[nDataLength];

            int nCurrentIndex = 0;
            Marshal.Copy(iOutputImg, arrayData, 0, nDataLength);

            // 最大观测计数率
            m_icrResultsParam.fC_Max = float.Parse(arrayData[nCurrentIndex++].ToString("#0.0000"));
            // 最大计数率
            m_icrResultsParam.fR_Max = float.Parse(arrayData[nCurrentIndex++].ToString("#0.0000"));
            // 20%计数丢失时的观测率
            m_icrResultsParam.fC_Lose20 = float.Parse(arrayData[nCurrentIndex++].ToString("#0.0000"));
            // 20%。。。 时的计数率
            m_icrResultsParam.fR_Lose20 = float.Parse(arrayData[nCurrentIndex++].ToString("#0.0000"));
            // 观测计数率 
            m_icrResultsParam.listObsvCountRate.Clear();
            // nCurrentIndex continues from 4, so with N points the lists sit at 4..N+3, N+4..2N+3,
            // 2N+4..3N+3 and 3N+4..4N+3.
            for (int i = 0; i < m_icrParam.nNumberOfPoints; i++)
            {
                m_icrResultsParam.listObsvCountRate.Add(arrayData[nCurrentIndex++]);
            }
            // 计数率
            m_icrResultsParam.listRealCountRate.Clear();
            for (int i = 0; i < m_icrParam.nNumberOfPoints; i++)
            {
                m_icrResultsParam.listRealCountRate.Add(arrayData[nCurrentIndex++]);
            }
            // 20%计数丢失时的观测计数率
            m_icrResultsParam.listObsvCountRate_Lose20.Clear();
            for (int i = 0; i < m_icrParam.nNumberOfPoints; i++)
            {
                m_icrResultsParam.listObsvCountRate_Lose20.Add(arrayData[nCurrentIndex++]);
            }
            // 未丢失计数时的观测计数率
            m_icrResultsParam.listObsvCountRate_WithoutLose.Clear();
            for (int i = 0; i < m_icrParam.nNumberOfPoints; i++)
            {
                m_icrResultsParam.listObsvCountRate_WithoutLose.Add(arrayData[nCurrentIndex++]);
            }

            m_icrResultsParam.nDetectorSn = m_nDetNum;
            return true;
        }

        /// <summary>
        /// Called with ref m_icrParam, so param and the field are the same storage. A millisecond
        /// timestamp gives the .par file and the Data.dat file a common stem for each call under
        /// the parameter root.
        /// </summary>
        bool PrepareParam(ref ICRParam param, ref string strParFilePath)
        {
            string strDataRoot = St_AlgorithType.GetParamPath();
            String strName = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            m_icrParam.strDataPath = strDataRoot + strName + "Data.dat";
            NovelImageObjectNS.NovelInstance firstInstance = m_listInputInst[0];

            if (firstInstance == null)
                return false;
            string strIso = "";
            // Half-life and isotope come from the first measurement instance only.
            param.fHalfLifePeriod = ShareLibraryWPF.DcmFun.GetIsotopHalfLifeToS(firstInstance, ref strIso);
            m_icrResultsParam.strIsotope = strIso;

            // 计算点数
            m_icrParam.nNumberOfPoints = 0;
            foreach (NovelImageObjectNS.NovelInstance inst in m_listInputInst)
            {
                List<DicomFileAPI.NMDetectorItem> listDets = inst.nMDetectorModule.listDetectorInfoSQ;
                // Points are frames per detector, summed over instances. For example, 13 instances
                // of 2 frames on 2 detectors give 13 points; integer division drops any remainder.
                int nFrameCountInSide = Convert.ToInt32(inst.GetFrameCount() / listDets.Count);
                m_icrParam.nNumberOfPoints += nFrameCountInSide;
            }
            strParFilePath = strDataRoot + strName + ".par";
            // 存储算法参数文件
            ICRParam_InputFile.SaveICR_InputFile(strParFilePath, m_icrParam);
            return true;
        }

        /// <summary>
        /// Builds one CSV row per count: begin seconds, end seconds, summed count and copper
        /// factor. Counts are collected background first, then each instance in list order, which
        /// is the same order as the time pairs.
        /// </summary>
        bool SaveInputDataFile(String strFilePath)
        {
            if (strFilePath.Length == 0)
            {
                return false;
            }

            // 获取 DICOM时间信息
            List<String> listTimeInfo = new List<string>();
            if (!GetInputDataTimeInfo(ref listTimeInfo))
            {
                return false;
            }
            // 获取计数值信息
            List<float> listCnt = new List<float>();
            if (!GetImgDataCnt(ref listCnt, m_backgroundInputInst))
            {
                return false;
            }
            foreach (NovelImageObjectNS.NovelInstance inst in m_listInputInst)
            {
                if (!GetImgDataCnt(ref listCnt, inst))
                {
                    return false;
                }
            }

            // Each count needs one begin/end pair. For example, 1 background frame plus 13
            // single-frame instances give 14 counts and need 28 time strings.
            if (listTimeInfo.Count / 2 != listCnt.Count)
            {
                return false;
            }

            // The factor list starts with 0 for row 0, followed by one factor per point.
            List<float> listCopperFactor = new List<float>();
            if (!GetCopperFactor(ref listCopperFactor))
            {
                return false;
            }

            // 先判断文件是否存在
            if (!File.Exists(strFilePath))
            {
                // An existing file is left as it is and the method still returns true.
                using (StreamWriter writer = new StreamWriter(strFilePath))
                {
                    for (int i = 0; i < listCnt.Count; i++)
                    {
                        // Rows index listCopperFactor by the same i, so there must be at least as
                        // many factors as counts, or the indexer throws
                        // ArgumentOutOfRangeException.
                        string[] array = { string.Format("{0:F0}", listTimeInfo[i * 2]),
                        string.Format("{0:F0}", listTimeInfo[i * 2 + 1]),
                        string.Format("{0:F0}", listCnt[i]),
                        string.Format("{0:F9}", listCopperFactor[i]) };

                        var res = string.Join(",", array);
                        writer.Write(res); writer.Write("\n");
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Clears the list and adds the background pair, which is 0 and the background frame
        /// duration converted from milliseconds to seconds. It then appends the measurement pairs:
        /// several instances use acquisition-time gaps, and a single instance is read as a dynamic
        /// phase sequence.
        /// </summary>
        bool GetInputDataTimeInfo(ref List<String> listTimeInfo)
        {
            listTimeInfo.Clear();

            //先添加背底的时间   这个时间是不准确的  需要依靠背底的信号拐点来求
            string strBeginTime = "0";
            string strEndTime = (Utils2020.utils.getActualFrameDuration(m_backgroundInputInst) / 1000).ToString();

            listTimeInfo.Add(strBeginTime);
            listTimeInfo.Add(strEndTime);

            bool bTagRet = false;
            if (m_listInputInst.Count > 1)
                bTagRet = GetStaticInputDataTimeInfo(m_listInputInst, ref listTimeInfo);
            else
                bTagRet = GetDynamicInputDataTimeInfo(m_listInputInst, ref listTimeInfo);
            return bTagRet;
        }

        /// <summary>
        /// 需要注意的是 与始一个时刻应该是0  a扫描开始的时间
        /// </summary>
        /// <param name="listTimeInfo"></param>
        bool GetStaticInputDataTimeInfo(List<NovelImageObjectNS.NovelInstance> listInst, ref List<String> listTimeInfo)
        {
            if (listInst == null || listInst.Count < 2)
            {
                return false;
            }

            string strBeginTime = "0";
            // The first pair uses integer division; later pairs keep fractional seconds as floats.
            string strEndTime = (int.Parse(listInst[0].nMImageModule.ActualFrameDuration) / 1000).ToString();

            listTimeInfo.Add(strBeginTime);
            listTimeInfo.Add(strEndTime);

            float startTime = 0;
            float endTime = 0;
            for (int i = 1; i < listInst.Count; i++)
            {
                DateTime beginInfo = Utils2020.utils.getAcquisitionDateTime(listInst[i - 1]);
                DateTime endInfo = Utils2020.utils.getAcquisitionDateTime(listInst[i]);
                TimeSpan timeSpan = endInfo - beginInfo;
                float fTimeS = (float)timeSpan.TotalSeconds;

                startTime += fTimeS;
                endTime = startTime + Convert.ToSingle(listInst[i].nMImageModule.ActualFrameDuration) / 1000;

                listTimeInfo.Add(startTime.ToString());
                listTimeInfo.Add(endTime.ToString());
            }
            return true;
        }

        /// <summary>
        /// 动态序列的时间需要根据Phase求
        /// </summary>
        bool GetDynamicInputDataTimeInfo(List<NovelImageObjectNS.NovelInstance> listInst, ref List<String> listTimeInfo)
        {
            if (listInst == null || listInst.Count >= 2)
            {
                return false;
            }

            DicomFileAPI.NM.IDicomFileNMDynamic pNMDynamFileInterface = listInst[0].DcmFileObj as DicomFileAPI.NM.IDicomFileNMDynamic;
            if (pNMDynamFileInterface == null)
                return false;

            var phaseInfoList = pNMDynamFileInterface.fodicomNMPhaseModule.GetPhaseInfoSQ();
            int nBeginTimeS = 0;
            for (int i = 0; i < phaseInfoList.Count; i++)
            {
                var item = phaseInfoList[i];
                int nIteration = item.NumberOfFramesInPhase;
                int nPulseTime = int.Parse(item.PauseBetweenFrames);
                int nActualTime = int.Parse(item.ActualFrameDuration);

                // The running clock gains the phase delay before each phase's frames. For example,
                // a delay of 0, 3 frames, 10000 ms duration and 2000 ms pause give (0,10), (12,22)
                // and (24,34) seconds, and the next phase starts from 36000 ms plus its own delay.
                // Integer division truncates to whole seconds.
                nBeginTimeS += int.Parse(item.PhaseDelay);
                for (int m = 0; m < nIteration; m++)
                {
                    int nBeginTimeSCurr = nBeginTimeS + (nPulseTime + nActualTime) * m;
                    int nEndTimeSCurr = nBeginTimeSCurr + nActualTime;
                    listTimeInfo.Add((nBeginTimeSCurr / 1000).ToString());
                    listTimeInfo.Add((nEndTimeSCurr / 1000).ToString());
                }
                nBeginTimeS += (nPulseTime + nActualTime) * nIteration;
            }

            return true;
        }

        /// <summary>
        /// Stores the inputs for a later Calculate and sets the QC date and isotope from the first
        /// measurement, or from the background when the list is empty. listInst must not be null.
        /// </summary>
        public void SetInputData(NovelImageObjectNS.NovelInstance backgroundInst, List<NovelImageObjectNS.NovelInstance> listInst, int nDetNum, bool bTime)
        {
            m_backgroundInputInst = backgroundInst;
            m_listInputInst = listInst;
            m_nDetNum = nDetNum;

            // Optional bubble sort by acquisition time. It reorders the caller's list in place,
            // which m_listInputInst also holds.
            if (bTime && listInst.Count >= 2)
            {
                //按时间排序 动态序列和静态序列

                for (int i = 0; i < listInst.Count - 1; i++)
                {
                    for (int j = 0; j < listInst.Count - 1 - i; j++)
                    {
                        DateTime beginInfo = Utils2020.utils.getAcquisitionDateTime(listInst[j]);
                        DateTime endInfo = Utils2020.utils.getAcquisitionDateTime(listInst[j + 1]);

                        if (DateTime.Compare(beginInfo, endInfo) > 0)
                        {
                            var temp = listInst[j];
                            listInst[j] = listInst[j + 1];
                            listInst[j + 1] = temp;

                        }
                    }
                }
            }

            NovelImageObjectNS.NovelInstance inst = backgroundInst;
            if (listInst.Count >= 1)
                inst = m_listInputInst[0];

            if (inst != null)
            {
                m_icrResultsParam.dtQC = Utils2020.utils.getAcquisitionDateTime(inst);
                string strIsotope = "";
                ShareLibraryWPF.DcmFun.GetIsotopHalfLifeToS(inst, ref strIsotope);
                m_icrResultsParam.strIsotope = strIsotope;
            }
        }

        /// <summary>
        /// Appends, without clearing, one total per frame of the chosen detector, equal to the sum
        /// of all width*height pixel values. Single-detector instances always use detector 1. The
        /// frame list must hold exactly GetFrameCount divided by the detector count, or the call
        /// fails.
        /// </summary>
        bool GetImgDataCnt(ref List<float> listCnt, NovelImageObjectNS.NovelInstance inst)
        {
            if (inst == null)
            {
                return false;
            }
            List<DicomFileAPI.NMDetectorItem> listDets = inst.nMDetectorModule.listDetectorInfoSQ;
            int nDetIndex = m_nDetNum;
            if (1 == listDets.Count)
            {
                nDetIndex = 1;
            }
            ushort uWidth = inst.Width;
            ushort uHeight = inst.Height;
            long nCount = inst.GetFrameCount() / listDets.Count;

            List<NovelImageObjectNS.NovelFrame> listFrames = inst.GetFrame_NM(-1, nDetIndex, -1, -1, -1, -1, -1, -1, -1);
            if (listFrames == null || nCount != listFrames.Count)
            {
                return false;
            }
            for (int i = 0; i < nCount; i++)
            {
                float fCount = 0;
                ushort[] dataUs = listFrames[i].GetPixelData<ushort>();
                if (dataUs == null)
                {
                    return false;
                }
                for (int j = 0; j < uWidth * uHeight; j++)
                {
                    fCount += dataUs[j];
                }
                listCnt.Add(fCount);
            }
            return true;
        }

        /// <summary>
        /// Stored in the parameters and only takes effect when the next Calculate writes the .par
        /// file: 1 for copper, 0 otherwise.
        /// </summary>
        public void UpdateCollectionMethod(bool bCopperMethod)
        {
            int nCopper = bCopperMethod ? 1 : 0;
            m_icrParam.nCollectionMethod = nCopper;
        }

        /// <summary>
        /// Concatenates the chosen detector's frames as floats, frame after frame, and returns
        /// their raw bytes at 4 per pixel. It follows the same detector and frame-count rules as
        /// GetImgDataCnt.
        /// </summary>
        bool GetImgData(ref byte[] byteImgData, NovelImageObjectNS.NovelInstance inst)
        {
            if (inst == null)
            {
                return false;
            }
            List<DicomFileAPI.NMDetectorItem> listDets = inst.nMDetectorModule.listDetectorInfoSQ;
            int nDetIndex = m_nDetNum;
            if (1 == listDets.Count)
            {
                nDetIndex = 1;
            }
            ushort uWidth = inst.Width;
            ushort uHeight = inst.Height;
            long nCount = inst.GetFrameCount() / listDets.Count;

            List<NovelImageObjectNS.NovelFrame> listFrames = inst.GetFrame_NM(-1, nDetIndex, -1, -1, -1, -1, -1, -1, -1);
            if (listFrames == null || nCount != listFrames.Count)
            {
                return false;
            }

            int nImgLen = Convert.ToInt32(uWidth * uHeight * nCount);
            float[] fImgData = new float[nImgLen];

            for (int i = 0; i < nCount; i++)
            {
                ushort[] dataUs = listFrames[i].GetPixelData<ushort>();
                if (dataUs == null)
                {
                    return false;
                }
                for (int j = 0; j < uWidth * uHeight; j++)
                {
                    fImgData[i * uWidth * uHeight + j] = dataUs[j];
                }
            }

            byteImgData = new byte[nImgLen * 4];
            Buffer.BlockCopy(fImgData, 0, byteImgData, 0, byteImgData.Length);
            return true;
        }


        /// <summary>
        /// Reads per-point factors from CopperFactor.ini. Factor_Size gives how many f_i keys to
        /// read, with 15 used when it is absent. A size below the point count fails, and a larger
        /// size is cut down to the point count.
        /// </summary>
        bool GetCopperFactor(ref List<float> listFactors)
        {
            if (listFactors == null)
            {
                listFactors = new List<float>();
            }
            listFactors.Clear();
            string strFileName = "..\\Config\\QCConfig\\IntrinsicCountRateCharacteristic\\CopperFactor.ini";

            NovelSettings_ININS.NovelSettings_INI ini = new NovelSettings_ININS.NovelSettings_INI();
            if (!ini.Load(strFileName, true, null))
            {
                return false;
            }


            var strSectionName = "CopperFactor";
            var strKeyName = "Factor_Size";
            string[] strArr = ini.GetProfileString(strSectionName, strKeyName, "15");
            int nLen = m_icrParam.nNumberOfPoints;
            if (strArr.Length != 0)
                nLen = Convert.ToInt32(strArr[0]);

            if (nLen < m_icrParam.nNumberOfPoints)
            {
                return false;
            }
            if (nLen > m_icrParam.nNumberOfPoints)
            {
                nLen = m_icrParam.nNumberOfPoints;
            }


            // The leading 0 pairs with row 0, the background's first count. For example, 13 points
            // and Factor_Size 15 give [0, f_0 .. f_12], which is 14 entries; a missing f_i key
            // reads as 1.0.
            listFactors.Add(0);
            for (int i = 0; i < nLen; i++)
            {
                var strKeyIndex = "f_" + i.ToString();
                string[] strArrIndex = ini.GetProfileString(strSectionName, strKeyIndex, "1.0");
                float fValue = 1f;
                if (strArrIndex.Length != 0)
                    fValue = Convert.ToSingle(strArrIndex[0]);

                listFactors.Add(fValue);
            }

            return true;
        }
    }
}
