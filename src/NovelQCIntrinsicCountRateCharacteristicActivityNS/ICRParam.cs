/*
 * Defines one detector's count-rate inspection inputs (ICRParam) and results (ICRResultsParam),
 * and writes an algorithm parameter file from a template. SaveICR_InputFile copies the template
 * line by line. Each line containing a known key prefix is rewritten as that prefix plus the
 * matching ICRParam value and ";\n", and every other line is copied unchanged. The match index is
 * cast straight to ICR_Setting, so the string array and the enum must stay in the same order.
 * Errors are shown in a MessageBox and reported by returning false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;


namespace NovelQCIntrinsicCountRateCharacteristicActivityNS
{
    /// <summary>
    /// 对一个探测器响应特性检查的参数
    /// </summary>
    public class ICRParam
    {
        // 数据路径
        public string strDataPath = "";
        // 巡检的点数
        public int nNumberOfPoints = 0;
        // 探测器响应特性检查应巡检的数据的半衰期(以秒为单位)
        public float fHalfLifePeriod = 0;
        // 数据采集模式 1为从0.5(50%)开始采集 2为从0.25(25%)开始采集
        public int nCollectionMethod = 1;
    }

    /// <summary>
    /// 对一个探测器响应特性检查结果
    /// </summary>
    public class ICRResultsParam
    {
        // QC检查的日期
        public DateTime dtQC;
        // 采样的日期
        public DateTime dtAcq;
        // 核素名称
        public string strIsotope = "";
        // 探测器SN
        public int nDetectorSn = 1;
        // 采集类型
        public string strCollType = "LEGP"; // 硬编码设定用于外部接口
        // 统计全能窗或20%能窗
        public string strEnergyRange = "全能窗";
        // M: 最大计数率
        public float fC_Max = 0;
        // M: 最大计数率的真实计数率
        public float fR_Max = 0;
        // M: 损失20%的计数率
        public float fC_Lose20 = 0;
        // M: 损失20%的计数率的真实计数率
        public float fR_Lose20 = 0;

        //共计数为N个点
        public float fPtNum = 0;
        
        // 各个观测点的计数率
        public List<float> listObsvCountRate = new List<float>();
        // 各个真实计数率
        public List<float> listRealCountRate = new List<float>();
        // 损失20%计数率
        public List<float> listObsvCountRate_Lose20 = new List<float>();
        // 各个不损失计数的计数率
        public List<float> listObsvCountRate_WithoutLose = new List<float>();
    }

    public class ICRParam_InputFile
    {
        // 固有计数率检查参数，用于生成检查参数文件
        private enum ICR_Setting
        {
            /// <summary>
            /// Each value is an index into ICR_Setting_String. ICR_Total_Number equals the number
            /// of keys (4) and has no case in the switch.
            /// </summary>
            ICR_DataPath = 0,
            ICR_NumberOfPoints,
            ICR_HalfLifePeriod,
            ICR_CollectionMethod,
            ICR_Total_Number,
        }

        #region 参数文件代码
        /// <summary>
        /// The prefixes include ":= " and a trailing space, and matching uses substring Contains. A
        /// template line such as "DataPath:=x" without the space is therefore copied unchanged
        /// instead of replaced.
        /// </summary>
        public static readonly string[] ICR_Setting_String = 
        {"DataPath:= ",
		"NumberOfPoints:= ",
         "HalfLifePeriod:= ",
		 "CollectionMethod:= "};
        #endregion


        /// <summary>
        /// 保存为参数文件
        /// </summary>
        /// <param name="strFilePath">存储的目标路径</param>
        /// <param name="param">参数</param>
        /// <returns></returns>
        public static bool SaveICR_InputFile(string strFilePath, ICRParam param)
        {
            //读入模板文件
            string strTemplateFileName = NovelPathHelper.AlgorithmHelper.AlgorithmNEMA_TemplatesPath + "\\IntrinsicCountRateCharacteristic_Template.par";
            // A missing template returns false before the destination file is opened, so no output
            // is created.
            if (!File.Exists(strTemplateFileName))
            {
                MessageBox.Show("固有计数率特性模板参数文件不存在");
                return false;
            }
            //打开原文件，写入目标文件
            try
            {
                // The template is read in the system default ANSI encoding, while the StreamWriter
                // below writes UTF-8.
                using (StreamReader reader = new StreamReader(strTemplateFileName, System.Text.Encoding.Default))
                {
                    // An existing file at strFilePath is overwritten.
                    using (StreamWriter sw = new StreamWriter(strFilePath))
                    {
                        string strLine = "";
                        Boolean bLine;
                        while (!reader.EndOfStream)
                        {
                            bLine = false;
                            strLine = reader.ReadLine();
                            // Trim(' ') strips spaces only; tabs stay in line but do not block
                            // Contains from matching.
                            string line = strLine.Trim(' ');

                            // The first prefix found in the line wins. For example, "
                            // HalfLifePeriod:= 0.0;" gives index 2, and the whole line,
                            // indentation and old value included, is replaced.
                            int index = Array.FindIndex(ICR_Setting_String, 0,
                                (str) => { return line.Contains(str); });

                            if (index != -1)
                            {
                                bLine = true;
                                sw.Write(ICR_Setting_String[index]);
                                switch ((ICR_Setting)index)
                                {
                                    case ICR_Setting.ICR_DataPath:
                                        sw.Write(param.strDataPath);
                                        break;
                                    case ICR_Setting.ICR_NumberOfPoints:
                                        sw.Write(param.nNumberOfPoints);
                                        break;
                                    case ICR_Setting.ICR_HalfLifePeriod:
                                        // Nine decimals in the current culture, so 6586 is written
                                        // as "6586.000000000", and a culture with a comma
                                        // separator writes a comma.
                                        sw.Write(string.Format("{0:F9}", param.fHalfLifePeriod));
                                        break;
                                    case ICR_Setting.ICR_CollectionMethod:
                                        sw.Write(param.nCollectionMethod);
                                        break;
                                }
                                // Replaced lines end with a bare "\n", while copied lines end with
                                // WriteLine's Environment.NewLine.
                                sw.Write(";\n");
                            }
                            if (bLine == false)
                            {
                                sw.WriteLine(strLine);
                            }
                        }
                        sw.Flush();
                        sw.Close();
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the destination file may already exist, partly written.
                MessageBox.Show(string.Format("固有计数率特性参数文件读写异常，{0:S}", ex.Message));
                return false;
            }
            return true;
        }
    }
}
