/*
 * Activity that drives two ICRProcessUnit instances, one per detector, through two processing
 * steps. Step 0 snapshots the inputers, picks a background and measurement instances for each
 * detector, and hands them to the units. Inputs come either from 14 or 28 per-series inputers or
 * from background-plus-study pairs. Step 1 calculates for each detector the ICRPanel has selected
 * and tells the panel to show the results. Panel commands are forwarded to the panel, except
 * recalculation, which restarts step 1. Uninit releases both units' algorithm handles and then
 * unloads the wrapper library.
 */
using System.Collections.Generic;
using NovelGeneralActivity;
using NovelImageObjectNS;
using NovelProtocolInterface;



namespace NovelQCIntrinsicCountRateCharacteristicActivityNS
{
    public class NovelQCIntrinsicCountRateCharacteristicActivity : NovelGeneralActivity.NovelGeneralActivity
    {
        /// <summary>
        /// Snapshot of base.Inputers. It is rebuilt only when the count differs, so a same-sized
        /// but changed inputer set keeps the old snapshot.
        /// </summary>
        List<INovelActivityDataInputer> m_listOriInputer = new List<INovelActivityDataInputer>();
        public List<INovelActivityDataInputer> ListOriImageInst { get => m_listOriInputer; }

        /// <summary>
        /// Each unit loads its own native algorithm handle when the activity is constructed.
        /// </summary>
        ICRProcessUnit m_firstDetProcessUnit = new ICRProcessUnit();
        ICRProcessUnit m_secondDetProcessUnit = new ICRProcessUnit();
        public ICRProcessUnit Det1ProcessUnit { get => m_firstDetProcessUnit; }
        public ICRProcessUnit Det2ProcessUnit { get => m_secondDetProcessUnit; }

        public override string ActivityName
        {
            get
            {
                return "NovelQCIntrinsicCountRateCharacteristicActivity";
            }
        }
        /// <summary>
        /// The order of these steps is the order of the indices handled in DataProcessingStep: 0
        /// loads images, 1 calculates.
        /// </summary>
        public NovelQCIntrinsicCountRateCharacteristicActivity()
        {
            _activityProcessingStep.Add(new ActivityProcessingStep("LoadImage"));
            _activityProcessingStep.Add(new ActivityProcessingStep("Calc"));
        }

        /// <summary>
        /// The panel is created and the units get their back-reference only when base
        /// initialisation returns 0.
        /// </summary>
        public override int Init()
        {
            int nResult = base.Init();
            if (nResult == 0)
            {
                _ActivityDisplayWidget = new ICRPanel();
                _ActivityDisplayWidget.Activity = this;
                m_firstDetProcessUnit.Activity = this;
                m_secondDetProcessUnit.Activity = this;
            }
            return nResult;
        }

        /// <summary>
        /// Both handles came from AlgorithWrapper.InitAlgorith, so they are freed before the
        /// wrapper library is unloaded.
        /// </summary>
        public override void Uninit()
        {
            if (this.m_firstDetProcessUnit != null)
            {
                m_firstDetProcessUnit.Release();
            }

            if (this.m_secondDetProcessUnit != null)
            {
                m_secondDetProcessUnit.Release();
            }
            AlgorithCSWrapper.AlgorithWrapper.UnloadDll();
        }

        /// <summary>
        /// Handles the current step, then defers to the base. An early return of 0 skips
        /// base.DataProcessingStep.
        /// </summary>
        protected override int DataProcessingStep()
        {
            switch (_currentProcessingStepIndex)
            {
                case 0:
                    {
                        if (m_listOriInputer.Count != base.Inputers.Count)
                        {
                            m_listOriInputer.Clear();
                            for (int i = 0; i < base.Inputers.Count; i++)
                            {
                                m_listOriInputer.Add(base.Inputers[i]);
                            }
                        }


                        NovelInstance firstBkgInst = null;
                        NovelInstance secondBkgInst = null;

                        List<NovelInstance> listFirstDetInput = new List<NovelInstance>();
                        List<NovelInstance> listSecondInput = new List<NovelInstance>();
                        // 两系列 28个数据
                        if (m_listOriInputer.Count >= 14)  // DDlist
                        {
                            // Inputer 0 must be a series whose first instance is the background. A
                            // missing source or empty series returns 0. A non-series inputer
                            // leaves the background null, and Calculate later fails on it.
                            if (m_listOriInputer[0].DataType.DataSourceType == eDataSourceType.Series)
                            {
                                if (m_listOriInputer[0].DataSource == null)
                                    return 0;
                                NovelSeries series = m_listOriInputer[0].DataSource.DataBody as NovelSeries;
                                if (series != null && series.GetInstanceCount() >= 1 && series.GetInstanceAt(0) != null)
                                {
                                    firstBkgInst = series.GetInstanceAt(0);
                                }
                                else
                                    return 0;
                            }

                            // Inputers 1 to 13 each contribute the first instance of their series.
                            // Non-series or empty ones are skipped, so the list can hold fewer
                            // than 13.
                            for (int i = 1; i < 14; i++)
                            {
                                if (m_listOriInputer[i].DataType.DataSourceType == eDataSourceType.Series)
                                {
                                    if (m_listOriInputer[i].DataSource == null)
                                        return 0;
                                    NovelSeries series = m_listOriInputer[i].DataSource.DataBody as NovelSeries;
                                    if (series != null && series.GetInstanceCount() >= 1 && series.GetInstanceAt(0) != null)
                                    {
                                        NovelInstance inst = series.GetInstanceAt(0);
                                        listFirstDetInput.Add(inst);
                                    }
                                }
                            }
                            // Passing false keeps the inputer order, so time gaps are taken in
                            // that order rather than by acquisition time.
                            m_firstDetProcessUnit.SetInputData(firstBkgInst, listFirstDetInput, 1, false);
                            if (m_listOriInputer.Count >= 28)
                            {

                                // The second detector uses the same pattern at offset 14: inputer
                                // 14 is the background and 15 to 27 are the measurements.
                                int nFirstCount = 14;
                                if (m_listOriInputer[nFirstCount + 0].DataType.DataSourceType == eDataSourceType.Series)
                                {
                                    if (m_listOriInputer[nFirstCount + 0].DataSource == null)
                                        return 0;
                                    NovelSeries series = m_listOriInputer[nFirstCount + 0].DataSource.DataBody as NovelSeries;
                                    if (series != null && series.GetInstanceCount() >= 1 && series.GetInstanceAt(0) != null)
                                    {
                                        secondBkgInst = series.GetInstanceAt(0);
                                    }
                                    else
                                        return 0;
                                }

                                for (int i = 1 + nFirstCount; i < 14 + nFirstCount; i++)
                                {
                                    if (m_listOriInputer[i].DataType.DataSourceType == eDataSourceType.Series)
                                    {
                                        if (m_listOriInputer[i].DataSource == null)
                                            return 0;
                                        NovelSeries series = m_listOriInputer[i].DataSource.DataBody as NovelSeries;
                                        if (series != null && series.GetInstanceCount() >= 1 && series.GetInstanceAt(0) != null)
                                        {
                                            NovelInstance inst = series.GetInstanceAt(0);
                                            listSecondInput.Add(inst);
                                        }
                                    }
                                }

                                m_secondDetProcessUnit.SetInputData(secondBkgInst, listSecondInput, 2, false);
                            }
                        }
                        else
                        {

                            // Background-plus-study layout: inputer 0 is the background, either a
                            // series's first instance or an instance directly. Inputer 1 is a
                            // study whose series' first instances are the measurements.
                            if (m_listOriInputer.Count >= 2)
                            {
                                bool bFirstInstFlag = false;
                                if (m_listOriInputer[0].DataType.DataSourceType == eDataSourceType.Series)
                                {
                                    if (m_listOriInputer[0].DataSource == null)
                                        return 0;
                                    NovelSeries series = m_listOriInputer[0].DataSource.DataBody as NovelSeries;
                                    if (series != null && series.GetInstanceCount() >= 1 && series.GetInstanceAt(0) != null)
                                    {
                                        firstBkgInst = series.GetInstanceAt(0);
                                        bFirstInstFlag = true;
                                    }
                                }
                                else if (m_listOriInputer[0].DataType.DataSourceType == eDataSourceType.Instance)
                                {
                                    if (m_listOriInputer[0].DataSource == null)
                                        return 0;
                                    firstBkgInst = m_listOriInputer[0].DataSource.DataBody as NovelInstance;
                                    bFirstInstFlag = true;
                                }

                                if (m_listOriInputer[1].DataType.DataSourceType == eDataSourceType.Study)
                                {
                                    if (m_listOriInputer[1].DataSource == null)
                                        return 0;
                                    NovelStudy study = m_listOriInputer[1].DataSource.DataBody as NovelStudy;
                                    if (study == null)
                                        return 0;

                                    long lnSeriesCount = study.GetSeriesCount();

                                    for (int i = 0; i < lnSeriesCount; i++)
                                    {

                                        NovelSeries series = study.GetSeriesAt(i);
                                        if (series == null || series.GetInstanceCount() <= 0 || series.GetInstanceAt(0) == null)
                                            continue;

                                        NovelInstance inst = series.GetInstanceAt(0);
                                        // The first series whose first instance has the
                                        // background's SOPInstanceUID is skipped once. The flag
                                        // then clears, so any later match is kept as a
                                        // measurement.
                                        if (bFirstInstFlag)
                                        {
                                            if (firstBkgInst.SOPInstanceUID == inst.SOPInstanceUID)
                                            {
                                                bFirstInstFlag = false;
                                                continue;
                                            }
                                        }
                                        listFirstDetInput.Add(inst);
                                    }
                                }
                                // Passing true sorts the measurements by acquisition time before
                                // the time pairs are built.
                                m_firstDetProcessUnit.SetInputData(firstBkgInst, listFirstDetInput, 1, true);
                            }



                            // Inputers 2 and 3 repeat the same background-and-study pattern for
                            // detector 2.
                            if (m_listOriInputer.Count >= 4)     // DDlist  SDlist
                            {
                                bool bSecondInstFlag = false;
                                if (m_listOriInputer[2].DataType.DataSourceType == eDataSourceType.Series)
                                {
                                    if (m_listOriInputer[2].DataSource == null)
                                        return 0;
                                    NovelSeries series = m_listOriInputer[2].DataSource.DataBody as NovelSeries;
                                    if (series != null && series.GetInstanceCount() >= 1 && series.GetInstanceAt(0) != null)
                                    {
                                        secondBkgInst = series.GetInstanceAt(0);
                                        bSecondInstFlag = true;
                                    }
                                }
                                else if (m_listOriInputer[2].DataType.DataSourceType == eDataSourceType.Instance)
                                {

                                    if (m_listOriInputer[2].DataSource == null)
                                        return 0;
                                    secondBkgInst = m_listOriInputer[2].DataSource.DataBody as NovelInstance;
                                    bSecondInstFlag = true;
                                }

                                if (m_listOriInputer[3].DataType.DataSourceType == eDataSourceType.Study)
                                {
                                    if (m_listOriInputer[3].DataSource == null)
                                        return 0;
                                    NovelStudy study = m_listOriInputer[3].DataSource.DataBody as NovelStudy;
                                    long lnSeriesCount = study.GetSeriesCount();
                                    for (int i = 0; i < lnSeriesCount; i++)
                                    {

                                        NovelSeries series = study.GetSeriesAt(i);
                                        if (series == null || series.GetInstanceCount() <= 0 || series.GetInstanceAt(0) == null)
                                            continue;

                                        NovelInstance inst = series.GetInstanceAt(0);
                                        if (bSecondInstFlag)
                                        {
                                            if (secondBkgInst.SOPInstanceUID == inst.SOPInstanceUID)
                                            {
                                                bSecondInstFlag = false;
                                                continue;
                                            }
                                        }
                                        listSecondInput.Add(inst);
                                    }
                                }

                                m_secondDetProcessUnit.SetInputData(secondBkgInst, listSecondInput, 2, true);
                            }
                        }

                        // Goes through OnCustomPanelCommand, which passes UpdateImage to the
                        // panel's UpdatePanel and then to the base.
                        OnCustomPanelCommand(ActivityCommandDefine.UpdateImage, null);
                    }
                    break;
                case 1:
                    {
                        // Without an ICRPanel, nothing is calculated and control falls through to
                        // the base step.
                        ICRPanel pDetectorPanel = ActivityDisplayWidget as ICRPanel;
                        if (pDetectorPanel == null)
                        {
                            break;
                        }
                        // Each selected detector is computed on its own. A failure on detector 1
                        // returns 0 before detector 2 runs.
                        if (pDetectorPanel.IsFirstDetSelected())
                        {
                            if (!m_firstDetProcessUnit.Calculate()) return 0;
                            OnCustomPanelCommand(ActivityCommandDefine.UpdateDet1QCResult, null);
                        }

                        if (pDetectorPanel.IsSecondDetSelected())
                        {
                            if (!m_secondDetProcessUnit.Calculate()) return 0;
                            OnCustomPanelCommand(ActivityCommandDefine.UpdateDet2QCResult, null);
                        }
                    }
                    break;
            }

            return base.DataProcessingStep();
        }

        /// <summary>
        /// ReCalc restarts step 1 and is not sent to the panel. Every other ID goes to UpdatePanel.
        /// All IDs reach the base handler.
        /// </summary>
        public override int OnCustomPanelCommand(string strCommandID, object value)
        {
            if (strCommandID == ActivityCommandDefine.ReCalc_Command)
            {
                RestartStep(1);
            }
            if (strCommandID != ActivityCommandDefine.ReCalc_Command)
            {
                ActivityDisplayWidget.UpdatePanel(strCommandID);
            }

            return base.OnCustomPanelCommand(strCommandID, value);
        }

        /// <summary>
        /// String command IDs passed between this activity and its panel's UpdatePanel.
        /// </summary>
        internal class ActivityCommandDefine
        {
            public const string UpdateImage = "Update_Image";
            public const string UpdateDet1QCResult = "Update_Det1QCResult";
            public const string UpdateDet2QCResult = "Update_Det2QCResult";
            public const string ReCalc_Command = "ReCalc";
        }
    }
}
