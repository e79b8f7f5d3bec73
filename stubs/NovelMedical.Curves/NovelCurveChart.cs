// Stand-in for the maker's curve chart (WPF control, not to be had): a title, each curve as a line
// through its points in its colour, and the curve names beside it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using NovelMedical.Curves.Common;
using NovelMedical.Curves.Plotter.Base;

namespace NovelMedical.Curves.Controls
{
    public class NovelCurveChart : UserControl
    {
        private readonly TextBlock m_title = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(4) };
        private readonly StackPanel m_legend = new StackPanel { Margin = new Thickness(4) };
        private readonly Canvas m_canvas = new Canvas { ClipToBounds = true };
        private List<NovelCurveStruct.NovelCurveInfo> m_listCurves = new List<NovelCurveStruct.NovelCurveInfo>();
        private NovelCurveStruct.NovelCurveChartInfo m_chartInfo;

        public NovelCurveChart()
        {
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(m_title, Dock.Top);
            DockPanel.SetDock(m_legend, Dock.Right);
            panel.Children.Add(m_title);
            panel.Children.Add(m_legend);
            panel.Children.Add(m_canvas);
            Content = panel;
            m_canvas.SizeChanged += (sender, e) => DrawCurves();
        }

        /// <summary>
        /// Replaces what the chart shows with these curves.
        /// </summary>
        public void AddCurves(List<NovelCurveStruct.NovelCurveInfo> listCurves, NovelCurveStruct.NovelCurveChartInfo chartInfo)
        {
            m_listCurves = listCurves;
            m_chartInfo = chartInfo;
            m_title.Text = chartInfo.CurveTitle;
            m_legend.Children.Clear();
            foreach (NovelCurveStruct.NovelCurveInfo curve in listCurves)
            {
                m_legend.Children.Add(new TextBlock { Text = curve.Name, Foreground = curve.CurveColor });
            }
            DrawCurves();
        }

        /// <summary>
        /// (XMinValue, YMinValue) up to the largest X and Y of all points fill the canvas.
        /// </summary>
        private void DrawCurves()
        {
            m_canvas.Children.Clear();
            List<PointC> listAll = m_listCurves.Where(c => c.CurvePointCollection != null).SelectMany(c => c.CurvePointCollection).ToList();
            if (listAll.Count == 0)
            {
                return;
            }
            double dSpanX = Math.Max(listAll.Max(p => p.X) - m_chartInfo.XMinValue, 1e-9);
            double dSpanY = Math.Max(listAll.Max(p => p.Y) - m_chartInfo.YMinValue, 1e-9);
            foreach (NovelCurveStruct.NovelCurveInfo curve in m_listCurves.Where(c => c.CurvePointCollection != null))
            {
                Polyline line = new Polyline { Stroke = curve.CurveColor, StrokeThickness = 1.5 };
                foreach (PointC point in curve.CurvePointCollection)
                {
                    line.Points.Add(new Point((point.X - m_chartInfo.XMinValue) / dSpanX * m_canvas.ActualWidth,
                        (1 - (point.Y - m_chartInfo.YMinValue) / dSpanY) * m_canvas.ActualHeight));
                }
                m_canvas.Children.Add(line);
            }
        }
    }
}
