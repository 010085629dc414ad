// Stand-in for LiveCharts.Wpf (namespace LiveCharts.Wpf): series, axis and separator, written from
// 002_EvreVik's chart windows. A stand-in: each holds what it is set to; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using LiveCharts.Definitions.Series;

namespace LiveCharts.Wpf
{
    public abstract class Series : FrameworkElement, ISeriesView
    {
        public string Title { get; set; }
        public IChartValues Values { get; set; }
        public bool DataLabels { get; set; }
        public Func<ChartPoint, string> LabelPoint { get; set; }
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
    }

    public class LineSeries : Series
    {
    }

    public class ColumnSeries : Series
    {
        public double MaxColumnWidth { get; set; }
    }

    public class StackedColumnSeries : Series
    {
        public StackMode StackMode { get; set; }
    }

    public class PieSeries : Series
    {
        public double PushOut { get; set; }
    }

    public class Axis : FrameworkElement
    {
        public string Title { get; set; }
        public IList<string> Labels { get; set; }
        public Func<double, string> LabelFormatter { get; set; }
        public double LabelsRotation { get; set; }
        public AxisPosition Position { get; set; }
        public bool ShowLabels { get; set; } = true;
        public Brush Foreground { get; set; }
        public Separator Separator { get; set; }
    }

    public class Separator : FrameworkElement
    {
        public double Step { get; set; }
    }
}
