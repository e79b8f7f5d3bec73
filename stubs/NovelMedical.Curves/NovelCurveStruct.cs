// Stand-in for the maker's curve data types (not to be had): what a chart is given to draw.
using System.Collections.Generic;
using System.Windows.Media;
using NovelMedical.Curves.Plotter.Base;

namespace NovelMedical.Curves.Common
{
    public class NovelCurveStruct
    {
        public struct NovelCurveChartInfo
        {
            public string CurveTitle;
            public double XMinValue;
            public double YMinValue;
        }

        public struct NovelCurveInfo
        {
            public Brush CurveColor;
            public string Name;
            public List<PointC> CurvePointCollection;
        }
    }
}

namespace NovelMedical.Curves.Plotter.Base
{
    public class PointC
    {
        public double X;
        public double Y;
    }
}
