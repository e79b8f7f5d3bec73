// Stand-in for the host framework's plug-in interfaces and activity base (the maker's, not to be had).
// It lets the plug-in run: a host fills Inputers and starts the steps with RestartStep(0).
using System.Collections.Generic;

namespace NovelGeneralCreatorNS
{
    /// <summary>
    /// Creator that a plug-in hands to the host: the classes it offers and how to make them.
    /// </summary>
    public interface INovelGeneralCreator
    {
        string[] GFClassList { get; set; }
        object CreateObject(string strClassName);
    }
}

namespace NovelProtocolInterface
{
    public enum eDataSourceType
    {
        Series,
        Instance,
        Study,
    }

    /// <summary>
    /// What the host calls on an activity.
    /// </summary>
    public interface INovelActivity
    {
        string ActivityName { get; }
        List<INovelActivityDataInputer> Inputers { get; }
        INovelActivityDisplayWidget ActivityDisplayWidget { get; }
        int Init();
        void Uninit();
        void RestartStep(int nStep);
    }

    public interface INovelActivityDisplayWidget
    {
        INovelActivity Activity { get; set; }
        string Title { get; set; }
        void Show(bool bShow);
        void UpdatePanel(string updateContent = "");
    }

    public interface INovelActivityDataInputer
    {
        NovelActivityDataType DataType { get; }
        NovelActivityDataSource DataSource { get; }
    }

    public class NovelActivityDataType
    {
        public eDataSourceType DataSourceType { get; set; }
    }

    public class NovelActivityDataSource
    {
        // A NovelSeries, NovelInstance or NovelStudy, as DataSourceType says.
        public object DataBody { get; set; }
    }

    /// <summary>
    /// One input of an activity, as the host fills it; DataSource stays null until data is handed in.
    /// </summary>
    public class NovelActivityDataInputer : INovelActivityDataInputer
    {
        public NovelActivityDataType DataType { get; set; } = new NovelActivityDataType();
        public NovelActivityDataSource DataSource { get; set; }
    }
}

namespace NovelGeneralActivity
{
    using NovelProtocolInterface;

    public class ActivityProcessingStep
    {
        public ActivityProcessingStep(string strName)
        {
            Name = strName;
        }

        public string Name { get; }
    }

    /// <summary>
    /// Activity base with its step engine: RestartStep(n) runs DataProcessingStep for step n and
    /// each one after it, on the caller's thread, until the last step is done or a step returns
    /// without calling the base.
    /// </summary>
    public class NovelGeneralActivity : INovelActivity
    {
        protected List<ActivityProcessingStep> _activityProcessingStep = new List<ActivityProcessingStep>();
        protected int _currentProcessingStepIndex = 0;
        protected INovelActivityDisplayWidget _ActivityDisplayWidget = null;

        public virtual string ActivityName { get { return GetType().Name; } }
        public List<INovelActivityDataInputer> Inputers { get; } = new List<INovelActivityDataInputer>();
        public INovelActivityDisplayWidget ActivityDisplayWidget { get { return _ActivityDisplayWidget; } }

        public virtual int Init()
        {
            return 0;
        }

        public virtual void Uninit()
        {
        }

        public void RestartStep(int nStep)
        {
            _currentProcessingStepIndex = nStep;
            while (_currentProcessingStepIndex < _activityProcessingStep.Count)
            {
                int nStepBefore = _currentProcessingStepIndex;
                DataProcessingStep();
                if (_currentProcessingStepIndex == nStepBefore)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// The current step is done: moves to the next.
        /// </summary>
        protected virtual int DataProcessingStep()
        {
            _currentProcessingStepIndex++;
            return 0;
        }

        public virtual int OnCustomPanelCommand(string strCommandID, object value)
        {
            return 0;
        }
    }
}
