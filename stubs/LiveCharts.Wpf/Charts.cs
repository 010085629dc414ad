// Stand-in for LiveCharts.Wpf (namespace LiveCharts.Wpf), written from 002_EvreVik's chart windows and their
// XAML. A stand-in: a chart is a plain control that holds the series, axes and settings it is given and draws
// nothing; it never raises DataClick.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using LiveCharts.Definitions.Series;

namespace LiveCharts.Wpf.Charts.Base
{
    public abstract class Chart : Control, IChartView
    {
        private SeriesCollection series = new SeriesCollection();

        public SeriesCollection Series
        {
            get { return series; }
            set { series = value; }
        }

        public LegendLocation LegendLocation { get; set; }

        public bool Hoverable { get; set; } = true;

        public UserControl DataTooltip { get; set; }

        public event DataClickHandler DataClick;
    }
}

namespace LiveCharts.Wpf
{
    public class CartesianChart : Charts.Base.Chart
    {
        public AxesCollection AxisX { get; set; } = new AxesCollection();
        public AxesCollection AxisY { get; set; } = new AxesCollection();
    }

    public class PieChart : Charts.Base.Chart
    {
    }

    public class AxesCollection : ObservableCollection<Axis>
    {
    }

    /// <summary>Tooltip of a chart, set in XAML as the chart's DataTooltip.</summary>
    public class DefaultTooltip : UserControl
    {
        public double BulletSize { get; set; }
        public TooltipSelectionMode SelectionMode { get; set; }
    }
}
