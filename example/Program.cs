// Example host: creates the plug-in as its host does, hands it two detectors' acquisitions, shows its
// panel and starts its steps. Runs where WPF runs (Windows).
using System;
using System.Linq;
using System.Windows;
using NovelGeneralCreatorNS;
using NovelGeneralFactoryNS;
using NovelImageObjectNS;
using NovelProtocolInterface;

namespace ExampleHost
{
    static class Program
    {
        const int FrameDurationMs = 10000;
        const double HalfLifeS = 21600;  // Tc-99m

        [STAThread]
        static void Main()
        {
            INovelGeneralCreator creator = new DllMain().CreateGFCreator();
            INovelActivity activity = (INovelActivity)creator.CreateObject(creator.GFClassList[0]);
            if (activity.Init() != 0)
            {
                return;
            }

            // Per detector: a background series, then 13 source series one half-life apart.
            for (int nDet = 1; nDet <= 2; nDet++)
            {
                activity.Inputers.Add(SeriesInputer(Acquisition(-3600, 100)));
                for (int i = 0; i < 13; i++)
                {
                    // A paralysable detector sees R·e^(−Rτ) of the true rate R, plus 100 cps of
                    // background: counts rise, peak and fall as the source activity grows.
                    double dTrueRate = 12.8e6 / Math.Pow(2, i);
                    activity.Inputers.Add(SeriesInputer(Acquisition(i * HalfLifeS, 100 + dTrueRate * Math.Exp(-dTrueRate * nDet * 4e-6))));
                }
            }

            Window window = new Window { Title = activity.ActivityName, Content = activity.ActivityDisplayWidget, Width = 1200, Height = 800 };
            window.ContentRendered += (sender, e) => activity.RestartStep(0);
            window.Closed += (sender, e) => activity.Uninit();
            new Application().Run(window);
        }

        static INovelActivityDataInputer SeriesInputer(NovelInstance inst)
        {
            NovelSeries series = new NovelSeries();
            series.Instances.Add(inst);
            NovelActivityDataInputer inputer = new NovelActivityDataInputer { DataSource = new NovelActivityDataSource { DataBody = series } };
            inputer.DataType.DataSourceType = eDataSourceType.Series;
            return inputer;
        }

        /// <summary>
        /// One single-detector static frame of 16 × 16 pixels, acquired dTimeS after the first source.
        /// </summary>
        static NovelInstance Acquisition(double dTimeS, double dRateCps)
        {
            DateTime dtAcq = new DateTime(2026, 12, 1, 8, 0, 0).AddSeconds(dTimeS);
            NovelInstance inst = new NovelInstance
            {
                SOPInstanceUID = Guid.NewGuid().ToString(),
                Width = 16,
                Height = 16,
                AcquisitionDate = dtAcq.ToString("yyyyMMdd"),
                AcquisitionTime = dtAcq.ToString("HHmmss"),
                RadionuclideName = "Tc-99m",
                RadionuclideHalfLife = HalfLifeS.ToString(),
            };
            inst.nMImageModule.ActualFrameDuration = FrameDurationMs.ToString();
            inst.nMDetectorModule.listDetectorInfoSQ.Add(new DicomFileAPI.NMDetectorItem());

            long nCounts = (long)(dRateCps * FrameDurationMs / 1000);
            int nPixels = inst.Width * inst.Height;
            ushort[] pixels = Enumerable.Range(0, nPixels).Select(j => (ushort)(nCounts / nPixels + (j < nCounts % nPixels ? 1 : 0))).ToArray();
            // Energy window 1, detector 1: a file with one detector is read as detector 1.
            inst.Frames.Add(new NovelFrame(pixels, 1, 1));
            return inst;
        }
    }
}
