/*
 * Hosts two detector views, one for each detector, and implements the activity display-widget
 * contract. Setting Activity forwards it to both views. When the activity is a
 * NovelQCIntrinsicCountRateCharacteristicActivity, each view also receives its own detector's
 * process unit. UpdatePanel routes command strings either to image loading or to one detector's
 * result refresh. Show moves visibility changes onto the UI thread, and the activity can ask which
 * detectors are ticked.
 */
using System;
using System.Windows.Controls;
using System.Threading;
using NovelQCIntrinsicCountRateCharacteristicActivityNS;

using NovelProtocolInterface;
namespace NovelQCIntrinsicCountRateCharacteristicActivityNS
{
    /// <summary>
    /// 固有计数率特性的显示面板，
    /// a、更新数值Widget的数据；
    /// b、判定探测器是否选定；
    /// c、更新ImageControl图像；
    /// </summary>
    public partial class ICRPanel : UserControl, INovelActivityDisplayWidget
    {
        /// <summary>
        /// 当前的activity
        /// 用于判定用户勾选
        /// </summary>
        private INovelActivity _activity = null;

        public ICRPanel()
        {
            InitializeComponent();
            // Detector names are set after InitializeComponent, because the child panels exist
            // only from then on.
            QCDet1Panel.DetectorName = "探测器1";
            QCDet2Panel.DetectorName = "探测器2";
        }

        #region INovelActivityDisplayWidget Members

        public INovelActivity Activity
        {
            get { return _activity; }
            set
            {
                // Stored before UpdateProcessUnit runs, since that method reads it back through
                // the Activity getter.
                _activity = value;
                //依据相应的界面显示内容
                QCDet1Panel.Activity = _activity;
                QCDet2Panel.Activity = _activity;
                UpdateProcessUnit();
            }
        }

        public string Title { get; set; }

        public void Show(bool bShow)
        {
            // On the UI thread the visibility is set immediately. From other threads BeginInvoke
            // only queues the change, so Show returns before the panel's visibility has actually
            // changed.
            if (Thread.CurrentThread == Dispatcher.Thread)
            {
                if (bShow)
                {
                    Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    // Hidden keeps the panel's layout space, unlike Collapsed.
                    Visibility = System.Windows.Visibility.Hidden;
                }
            }
            else
            {
                if (bShow)
                {
                    Dispatcher.BeginInvoke(new Action(() => { Visibility = System.Windows.Visibility.Visible; }));
                }
                else
                {
                    Dispatcher.BeginInvoke(new Action(() => { Visibility = System.Windows.Visibility.Hidden; }));
                }
            }
        }

        public void UpdatePanel(string updateContent = "")
        {
            // The default empty string and any unknown command match no case, so the call does
            // nothing.
            switch (updateContent)
            {
                case NovelQCIntrinsicCountRateCharacteristicActivity.ActivityCommandDefine.UpdateImage:
                    LoadImage();
                    break;
                case NovelQCIntrinsicCountRateCharacteristicActivity.ActivityCommandDefine.UpdateDet1QCResult:
                    UpdateDet1QCResults();
                    break;
                case NovelQCIntrinsicCountRateCharacteristicActivity.ActivityCommandDefine.UpdateDet2QCResult:
                    UpdateDet2QCResults();
                    break;
            }
        }

        /// <summary>
        /// 加载图像
        /// </summary>
        private void LoadImage()
        {
            // This is only a type gate; each detector view still checks its own process unit and
            // image list.
            var activity = Activity as NovelQCIntrinsicCountRateCharacteristicActivity;
            if (activity == null)
            {
                return;
            }
            QCDet1Panel.LoadImage();
            QCDet2Panel.LoadImage();
        }

        #endregion

        /// <summary>
        /// 是否选定了第一个探测器
        /// </summary>
        /// <returns></returns>
        public bool IsFirstDetSelected()
        {
            // Reads the bound check-box state of detector 1's view.
            return QCDet1Panel.CalcDetector;
        }

        /// <summary>
        /// 是否选定了第二个探测器
        /// </summary>
        /// <returns></returns>
        public bool IsSecondDetSelected()
        {
            return QCDet2Panel.CalcDetector;
        }

        private void UpdateDet1QCResults()
        {
            QCDet1Panel.UpdateResultsWidget();
        }

        private void UpdateDet2QCResults()
        {
            QCDet2Panel.UpdateResultsWidget();
        }

        private void UpdateProcessUnit()
        {
            var activity = Activity as NovelQCIntrinsicCountRateCharacteristicActivity;
            if (activity == null)
            {
                return;
            }
            // The process units are handed over only when Activity is assigned, so the views keep
            // these references until Activity is set again.
            QCDet1Panel.CurrentProcessUnit = activity.Det1ProcessUnit;
            QCDet2Panel.CurrentProcessUnit = activity.Det2ProcessUnit;
        }
    }
}
