// Stand-in for the LiveCharts core library (namespace LiveCharts), written from 002_EvreVik's chart windows
// (Graficos/*.xaml.cs). A stand-in: it holds the series and values it is given; nothing is plotted.
using System;
using System.Collections.ObjectModel;
using LiveCharts.Definitions.Series;

namespace LiveCharts
{
    /// <summary>The values of one series, as a series' Values takes them.</summary>
    public interface IChartValues : System.Collections.IList
    {
    }

    /// <summary>A series' values (the code fills ChartValues&lt;decimal&gt; with Add or a collection initializer).</summary>
    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
    }

    /// <summary>The series of a chart; the code adds, clears and enumerates them.</summary>
    public class SeriesCollection : ObservableCollection<ISeriesView>
    {
    }

    /// <summary>The chart a point belongs to (the code casts it to the WPF chart).</summary>
    public interface IChartView
    {
    }

    /// <summary>One point of a series, as handed to LabelPoint functions and DataClick handlers.</summary>
    public class ChartPoint
    {
        public double Y { get; set; }
        public int Key { get; set; }
        /// <summary>The point's share of its chart's total (0..1), used by pie labels.</summary>
        public double Participation { get; set; }
        public ISeriesView SeriesView { get; set; }
        public IChartView ChartView { get; set; }
    }

    /// <summary>Handler of a chart's DataClick event, as the code-behind handlers take it.</summary>
    public delegate void DataClickHandler(object sender, ChartPoint chartPoint);

    public enum LegendLocation
    {
        None,
        Top,
        Bottom,
        Right
    }

    public enum AxisPosition
    {
        LeftBottom
    }

    public enum StackMode
    {
        Values
    }

    public enum TooltipSelectionMode
    {
        OnlySender
    }
}

namespace LiveCharts.Definitions.Series
{
    /// <summary>A series as its points see it; the code reads ToolTip and casts it to the WPF series.</summary>
    public interface ISeriesView
    {
        object ToolTip { get; set; }
    }
}
