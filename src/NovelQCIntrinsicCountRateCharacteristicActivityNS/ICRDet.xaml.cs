/*
 * Shows one detector's intrinsic count-rate QC result as a value table, a two-curve chart and an
 * image. It also holds that detector's calculation options, bound through its own DataContext.
 * Check-box handlers do one of two things. Some only switch which table rows are visible (full
 * energy or 20% window). Others push the collection-method option into CurrentProcessUnit and send
 * a ReCalc command through Activity. UpdateResultsWidget reads ICRResults from CurrentProcessUnit
 * and fills the table and chart, and LoadImage shows the unit's first image instance. Activity and
 * CurrentProcessUnit are assigned from outside, and while they are null the dependent actions do
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using NovelMedical.Curves.Common;
using System.Windows.Media;

using NovelProtocolInterface;
using NovelGeneralActivity;
using NovelMedical.Curves.Plotter.Base;
using System.Diagnostics;
using NovelImageObjectNS;

namespace NovelQCIntrinsicCountRateCharacteristicActivityNS
{
    /// <summary>
    /// ICRDet.xaml 的交互逻辑
    /// </summary>
    public partial class ICRDet : UserControl
    {
        /// <summary>
        /// Receives the recalculation command, but only when it is a NovelGeneralActivity; any
        /// other type makes the click handlers skip the command.
        /// </summary>
        public INovelActivity Activity { get; set; }
        /// <summary>
        /// Source of both the results and the images; while it is null, UpdateResultsWidget and
        /// LoadImage return without touching the view.
        /// </summary>
        public ICRProcessUnit CurrentProcessUnit { get; set; }

        #region 计算选项

        /// <summary>
        /// Plain backing fields: the setters raise no change notification, so changes made from
        /// code are not pushed to bound controls by this class.
        /// </summary>
        private bool _bCalcDetector = true;
        public bool CalcDetector
        {
            get { return _bCalcDetector; }
            set { _bCalcDetector = value; }
        }

        private string _strDetectorName = "";
        public string DetectorName
        {
            get { return _strDetectorName; }
            set { _strDetectorName = value; }
        }

        /// <summary>
        /// The defaults (full energy on, 20% window off) match the ShowOrHideFull(true) call in the
        /// constructor.
        /// </summary>
        private bool _bCalcFullEnergy = true;
        public bool CalcFullEnergy
        {
            get { return _bCalcFullEnergy; }
            set { _bCalcFullEnergy = value; }
        }

        private bool _bCalcEnergyOf20 = false;
        public bool CalcEnergyOf20
        {
            get { return _bCalcEnergyOf20; }
            set { _bCalcEnergyOf20 = value; }
        }

        /// <summary>
        /// Passed as-is to ICRProcessUnit.UpdateCollectionMethod when its check box is clicked.
        /// </summary>
        private bool _bCalcCollectionMethod = true;
        public bool CalcCollectionMethod
        {
            get { return _bCalcCollectionMethod; }
            set { _bCalcCollectionMethod = value; }
        }

        #endregion 计算选项

        public ICRDet()
        {
            InitializeComponent();
            // Set Paramaters DataBind
            this.DataContext = this;

            // Loads the table layout from a relative config path before any rows are hidden or
            // filled.
            QCValueTable.QCValueTableDisplayName = "QC结果";
            QCValueTable.LoadTableDataTemplateFile(@"..\Config\QCConfig\IntrinsicCountRateCharacteristic\ICRValue.xml");
            ShowOrHideFull(true); // 在登陆界面显示正确的能峰强度数据
        }

        /// <summary>
        /// 选中探测器，重新计算
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CalcDetCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The bound CalcDetector value has already changed by the time this runs; ICRPanel
            // reads it through IsFirstDetSelected/IsSecondDetSelected.
            var activity = Activity as NovelGeneralActivity.NovelGeneralActivity;
            if (activity != null)
            {
                activity.OnCustomPanelCommand(NovelQCIntrinsicCountRateCharacteristicActivity.ActivityCommandDefine.ReCalc_Command, null);
            }
        }

        /// <summary>
        /// 显示/隐藏 全峰还是20%能窗
        /// </summary>
        private void ShowOrHideFull(bool bFull)
        {
            // The second argument is the hide flag, so passing true hides the 20% rows.
            // The full and 20% pairs always take opposite flags, which means only one pair is ever
            // visible.
            QCValueTable.HideValueData("C_Max_Full", !bFull);
            QCValueTable.HideValueData("C_Lose20_Full", !bFull);
            QCValueTable.HideValueData("C_Max_20", bFull);
            QCValueTable.HideValueData("C_Lose20_20", bFull);
        }

        /// <summary>
        /// 全峰采集，切换显示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CalcFullEnergy_Click(object sender, RoutedEventArgs e)
        {
            // Only switches visible rows and the range label; no recalculation is requested,
            // because both row pairs already hold the same values.
            ShowOrHideFull(true);
            QCValueTable.SetValueData("EnergyRange", "全能窗");
        }

        /// <summary>
        /// 20%能窗采集，切换显示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CalcEnergyOf20_Click(object sender, RoutedEventArgs e)
        {
            // The "EnergyRange" text set here is replaced by results.strEnergyRange the next time
            // UpdateResultGrid runs.
            ShowOrHideFull(false);
            QCValueTable.SetValueData("EnergyRange", "20能窗");
        }

        /// <summary>
        /// 数据采集模式 1为从0.5(50%)开始采集 2为从0.25(25%)开始采集
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CalcCollectionMethod_Click(object sender, RoutedEventArgs e)
        {
            // The option must reach the process unit before ReCalc is sent, otherwise the
            // recalculation would use the previous collection method.
            if (CurrentProcessUnit != null)
            {
                CurrentProcessUnit.UpdateCollectionMethod(CalcCollectionMethod);
            }
            var activity = Activity as NovelGeneralActivity.NovelGeneralActivity;
            if (activity != null)
            {
                activity.OnCustomPanelCommand(NovelQCIntrinsicCountRateCharacteristicActivity.ActivityCommandDefine.ReCalc_Command, null);
            }
        }

        /// <summary>
        /// 更新数值数据、曲线图
        /// </summary>
        public void UpdateResultsWidget()
        {
            if (CurrentProcessUnit != null)
            {
                // The results object is passed to both the grid update and the curve update, so
                // the table and the chart come from the same result set.
                ICRResultsParam results = CurrentProcessUnit.ICRResults;
                UpdateResultGrid(results);
                UpdateCurves(results);
            }
        }

        /// <summary>
        /// 更新固有计数率特性曲线
        /// </summary>
        /// <param name="results"></param>
        private void UpdateCurves(ICRResultsParam results)
        {
            // 固有计数特性曲线：观测计数率曲线与损失20%的计数率曲线
            NovelCurveStruct.NovelCurveChartInfo curveChartInfo;
            // Both curves share the x-axis of real count rates; only their y lists differ.
            curveChartInfo = new NovelCurveStruct.NovelCurveChartInfo();
            curveChartInfo.CurveTitle = "计数率特性曲线";
            curveChartInfo.XMinValue = 0;
            curveChartInfo.YMinValue = -50;
            List<NovelCurveStruct.NovelCurveInfo> listAllCurveInfo = new List<NovelCurveStruct.NovelCurveInfo>();

            NovelCurveStruct.NovelCurveInfo curveInfo;
            curveInfo = new NovelCurveStruct.NovelCurveInfo();
            curveInfo.CurveColor = Brushes.Cyan;
            curveInfo.Name = "各点观测计数率";
            // First curve: the observed count rate at each point plotted against the real count
            // rate.
            UpdateDetCurves(ref curveInfo, results.listRealCountRate, results.listObsvCountRate);

            listAllCurveInfo.Add(curveInfo);

            NovelCurveStruct.NovelCurveInfo curveInfo2;
            curveInfo2 = new NovelCurveStruct.NovelCurveInfo();
            curveInfo2.CurveColor = Brushes.Blue;
            curveInfo2.Name = "损失20%的计数率";
            // Second curve: same x values, with the 20%-loss count rate as y.
            UpdateDetCurves(ref curveInfo2, results.listRealCountRate, results.listObsvCountRate_Lose20);
            listAllCurveInfo.Add(curveInfo2);
            // Both curves are always added, even one whose point list UpdateDetCurves left unset.
            ICRCurve.AddCurves(listAllCurveInfo, curveChartInfo);
        }


        /// <summary>
        /// 一条曲线上的所有点
        /// </summary>
        /// <param name="curveInfo"></param>
        /// <param name="list_CurvesX"></param>
        /// <param name="list_CurvesY"></param>
        private void UpdateDetCurves(ref NovelCurveStruct.NovelCurveInfo curveInfo, List<float> list_CurvesX, List<float> list_CurvesY)
        {
            // On a null list or a length mismatch the curve keeps whatever point collection it was
            // built with. With 10 x values and 9 y values, for example, no points are assigned at
            // all rather than truncating to 9.
            if (list_CurvesX == null || list_CurvesY == null)
            {
                return;
            }
            if (list_CurvesX.Count != list_CurvesY.Count)
            {
                return;
            }
            List<PointC> CurvePointCollection = new List<PointC>();
            for (int i = 0; i < list_CurvesX.Count; i++)
            {
                PointC NewPoint = new PointC();
                // X坐标应当是真实计数率，Y坐标为为观测计数率
                NewPoint.X = list_CurvesX[i];
                NewPoint.Y = list_CurvesY[i];

                // 添加到点的集合中
                CurvePointCollection.Add(NewPoint);
            }

            // curveInfo is passed by ref so this assignment reaches the caller's variable even if
            // NovelCurveInfo is a value type.
            curveInfo.CurvePointCollection = CurvePointCollection;
        }

        /// <summary>
        /// 更新数值数据
        /// </summary>
        /// <param name="results"></param>
        private void UpdateResultGrid(ICRResultsParam results)
        {
            // Null results or a missing process unit leave the table exactly as it was.
            if (results == null)
            {
                return;
            }
            // 探测器数据
            if (CurrentProcessUnit == null)
            {
                return;
            }
            // For example, nDetectorSn 2 gives "探测器2".
            string strDetName = "探测器" + results.nDetectorSn;

            QCValueTable.SetValueData("DetectorName", strDetName);

            // 核素类型
            QCValueTable.SetValueData("IsotopeName", results.strIsotope);

            // 计算时间QC完成时间
            QCValueTable.SetValueData("QCTime", results.dtQC.ToString());

            // Overwrites any label set earlier by the energy-window click handlers.
            QCValueTable.SetValueData("EnergyRange", results.strEnergyRange);

            // 显示约束值
            QCValueTable.SetValueData("C_Max_Full", results.fC_Max.ToString("f0"));
            QCValueTable.SetValueData("C_Max_20", results.fC_Max.ToString("f0"));
            QCValueTable.SetValueData("R_Max", results.fR_Max.ToString("f0"));
            QCValueTable.SetValueData("C_Lose20_Full", results.fC_Lose20.ToString("f0"));
            QCValueTable.SetValueData("C_Lose20_20", results.fC_Lose20.ToString("f0"));
            QCValueTable.SetValueData("R_Lose20", results.fR_Lose20.ToString("f0"));
        }

        public void LoadImage()
        {
            // A null ListInstance makes the ?. expression null, and null > 0 is false, so null and
            // empty lists both return here.
            if (CurrentProcessUnit == null || !(CurrentProcessUnit.ListInstance?.Count() > 0))
            {
                return;
            }
            // Clearing first means the view shows only the first instance, never images left over
            // from an earlier load.
            QCImagePanel.ImageViewController.ClearImageContainers();
            QCImagePanel.ImageViewController.AddImageContainer(CurrentProcessUnit.ListInstance[0]);
        }
    }
}
