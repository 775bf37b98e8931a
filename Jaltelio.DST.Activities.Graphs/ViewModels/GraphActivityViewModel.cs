/*
 * Plots device element values on a live line chart for the graph activity. Setup pairs each
 * element that can be found with an axis, a LiveCharts line series and a point buffer. It then
 * schedules a refresh that reads those elements and appends one point per element, stamped with
 * the current UTC time. X is measured in hours since DateTime.MinValue so the shared formatter can
 * turn it back into a clock time, and each buffer keeps only the last MaxValueInterval. Connecting
 * or closing a session empties the buffers, and opening a recorded session plots each element
 * once, at the session's end time.
 */
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Jaltelio.DST.Framework;
using Jaltelio.DST.Framework.Activities;
using Jaltelio.DST.Framework.Activities.ViewModels;
using Jaltelio.DST.Ioc;
using Jaltelio.DST.Scheduling;

namespace Jaltelio.DST.Activities.Graphs.ViewModels
{
    [Export]
    public class GraphActivityViewModel : ActivityViewModel<GraphActivityViewModel.Parameters>
    {

        #region Private Fields
        
        private readonly AxesCollection _axes = new AxesCollection();

        /// <summary>
        /// Ticks per hour, so dividing a DateTime's ticks by this gives X in hours; 10:30 on any
        /// day gives an X whose fractional part is 0.5.
        /// </summary>
        private static readonly double _xValueDivisor = TimeSpan.FromHours(1).Ticks;

        [Import(true)]
        private readonly ISchedulingServices _schedulingServices;

        /// <summary>
        /// Keyed by element, so a second graph entry for the same element is dropped; SetupGraph
        /// replaces the dictionary and the other methods only walk it.
        /// </summary>
        private Dictionary<IDeviceElement, PointCollection> _pointCollectionsByElement = new Dictionary<IDeviceElement, PointCollection>();

        /// <summary>
        /// Names of the graphed elements, read on every refresh; filled only after SetupGraph has
        /// built the dictionary.
        /// </summary>
        private string[] _allElementNames;

        /// <summary>
        /// Width of the time window kept on the chart.
        /// </summary>
        private TimeSpan _maxValueInterval;
        #endregion
        #region Public Properties

        public SeriesCollection SeriesCollection { get; } = new SeriesCollection();
        public AxesCollection Axes => _axes;

        /// <summary>
        /// Multiplies back to ticks and keeps only the time of day, so X = 24n + 10.5 is labelled
        /// 10:30:00; negative values get an empty label.
        /// </summary>
        public Func<double, string> XFormatter { get => value => !(value < 0) ? new DateTime((long)(value * _xValueDivisor)).ToString("HH:mm:ss") : ""; }

        #endregion

        #region Protected Methods

        protected override async Task OnSetupAsync(Parameters parameters)
        {
            await base.OnSetupAsync(parameters);

            _maxValueInterval = parameters.MaxValueInterval;

            // Without a Graphs array nothing is built or scheduled, and the chart stays empty.
            if (parameters.Graphs is null) { return; }

            SetupGraph(parameters);

            _allElementNames = _pointCollectionsByElement.Select(p => p.Key.Name).ToArray();

            // A null UpdateInterval falls back to one second, and the refresh is registered along
            // with a check on IsDisposed.
            _schedulingServices.Schedule(parameters.UpdateInterval ?? TimeSpan.FromSeconds(1), SchedulationMode.Manual, async () => await UpdateGraph(), () => IsDisposed);
        }

        protected override void OnConnected()
        {
            base.OnConnected();

            // A new connection starts from empty buffers, so points from before it are not kept.
            ClearGraph();
        }

        protected override async void OnSessionOpened()
        {
            base.OnSessionOpened();

            // Live sessions are fed by the scheduled refresh; a recorded one gets one point per
            // element at its end time, so EndTime must hold a value here.
            if (Device.Session.IsLive) { return; }

            await UpdatePointCollections(Device.Session.EndTime!.Value);
        }

        protected override void OnSessionClosed()
        {
            base.OnSessionClosed();

            ClearGraph();
        }
        #endregion

        #region Private Methods

        private void SetupGraph(Parameters parameters)
        {
            // One mapper, shared by every series, that plots Point.X against Point.Y.
            var cartesianMapper = Mappers.Xy<Point>().X(p => p.X).Y(p => p.Y);

            _pointCollectionsByElement = new Dictionary<IDeviceElement, PointCollection>();

            foreach (var graph in parameters.Graphs!)
            {
                var element = Device.GetElement(graph.ElementName);

                if (element is null)
                {
                    this.LogWarning($"Unable to find element named: \"{graph.ElementName}\", no graph will be available for this element.");
                    continue;
                }

                // A repeated entry for an element that is already graphed is skipped, so the first
                // entry's colour and side are kept.
                if (_pointCollectionsByElement.ContainsKey(element)) { continue; }

                object stroke = null, fill = null;
                try
                {
                    (stroke, fill) = CreateBrushes(graph.Color);
                }
                catch (FileNotFoundException)
                {
                    // No WPF here (PresentationCore does not load, e.g. under Mono): the graph is kept without its colours.
                }
                catch (FormatException)
                {
                    // An unparsable colour: the graph is kept without its colours.
                }

                // The axis takes the line's colour; Left places it at the left/bottom position and
                // Right at the right/top one.
                var axis = new Axis()
                {
                    Title = element.Title,
                    Foreground = stroke,
                    Position = graph.Side == ScaleSide.Left ? AxisPosition.LeftBottom : AxisPosition.RightTop,

                    LabelFormatter = value => value.ToString(2)
                };

                _axes.Add(axis);

                var pointCollection = new PointCollection();
                _pointCollectionsByElement.Add(element, pointCollection);

                // ScalesYAt reads the series count before this Add, which equals the index of the
                // axis just added because each pass adds one axis and one series; LineSmoothness 0
                // draws straight segments and a null PointGeometry draws no point markers.
                var lineSeries = new LineSeries(cartesianMapper)
                {
                    Values = pointCollection.Points,
                    ScalesYAt = SeriesCollection.Count, // assign axis index
                    Foreground = stroke,
                    Fill = fill,
                    Stroke = stroke,
                    LineSmoothness = 0,
                    PointGeometry = null
                };

                SeriesCollection.Add(lineSeries);
            }
        }

        // The only WPF of the set-up, in its own method so that SetupGraph runs without WPF loaded.
        private static (object Stroke, object Fill) CreateBrushes(string graphColor)
        {
            // A string that converts to something other than a Color yields no brushes at all.
            if (!(ColorConverter.ConvertFromString(graphColor) is Color color)) { return (null, null); }
            // The fill uses the same colour at alpha 17 out of 255, giving a faint shade under the
            // line.
            return (new SolidColorBrush(color), new SolidColorBrush(Color.FromArgb(17, color.R, color.G, color.B)));
        }

        private void ClearGraph()
        {
            foreach (var record in _pointCollectionsByElement)
            {
                record.Value.Points.Clear();
                // Resetting LastTimestamp lets the next update append a point whatever its time.
                record.Value.LastTimestamp = null;
            }
        }

        private async Task UpdateGraph()
        {
            // Recorded sessions are skipped; with a live session, or none at all, the refresh goes
            // ahead.
            if (Device.Session?.IsLive == false) { return; }

            // Taken before the read, so each point is stamped with the time the refresh began.
            var now = DateTime.UtcNow;
            await Device.UpdateElementsAsync(_allElementNames, TimeSpan.Zero, overrideExclusiveMode: false);

            await UpdatePointCollections(now);
        }

        private async Task UpdatePointCollections(DateTime maxTime)
        {
            // Elements are updated one after another, in the dictionary's order.
            foreach (var record in _pointCollectionsByElement)
            {
                await UpdatePointCollection(record.Value, record.Key, maxTime);
            }
        }

        private Task UpdatePointCollection(PointCollection pointCollection, IDeviceElement element, DateTime maxTime)
        {
            // Determine the minimal time range to update
            var minTime = maxTime - _maxValueInterval;
            // Once a point exists, minTime is one tick after the last appended time, so the append
            // below only happens when maxTime has moved forward.
            if (pointCollection.LastTimestamp.HasValue)
            {
                minTime = pointCollection.LastTimestamp.Value;

                // Move thre range forward by one tick to avoid overlap
                minTime = minTime.AddTicks(1);
            }

            // Left edge of the window; maxTime 12:00:10 with a 10 s interval gives 12:00:00.
            var valueMinTime = maxTime - _maxValueInterval;
            var valueMinX = valueMinTime.Ticks / _xValueDivisor;

            // Remove outdated items
            while (pointCollection.Points.Count > 0)
            {
                // Points are appended in time order, so trimming stops at the first point inside
                // the window.
                if (pointCollection.Points[0].X >= valueMinX) { break; }

                pointCollection.Points.RemoveAt(0);
            }

            // Prepend a NaN value to create a break in the graph
            pointCollection.Points.Insert(0, new Point
            {
                X = valueMinX,
                Y = double.NaN
            });

            // Append the value read for the element within the range
            if (maxTime >= minTime)
            {
                pointCollection.Points.Add(new Point
                {
                    X = maxTime.Ticks / _xValueDivisor,
                    Y = element.CurrentValue is null ? double.NaN : Convert.ToDouble(element.CurrentValue)
                });

                // Set only when a point is added, so a second call with the same maxTime adds
                // nothing.
                pointCollection.LastTimestamp = maxTime;
            }

            // All the work is synchronous; returning a Task only lets the callers await it.
            return Task.CompletedTask;
        }
        #endregion

        #region Public Types

        /// <summary>
        /// Settings passed to OnSetupAsync; by default the chart refreshes every second and keeps
        /// ten seconds of values.
        /// </summary>
        public class Parameters
        {
            public Graph[]? Graphs { get; set; }
            public TimeSpan? UpdateInterval { get; set; } = TimeSpan.FromMilliseconds(1000);
            public TimeSpan MaxValueInterval { get; set; } = TimeSpan.FromSeconds(10);
            public class Graph
            {
                /// <summary>
                /// Resolved through Device.GetElement; a name that matches no element is logged and
                /// skipped.
                /// </summary>
                public string? ElementName { get; set; }
                /// <summary>
                /// Any string that ColorConverter accepts; an unparsable one leaves the graph
                /// without colours.
                /// </summary>
                public string? Color { get; set; }
                public ScaleSide Side { get; set; }
            }
        }
        #endregion

        #region Others

        private class Point
        {
            public double X, Y;
        }

        private class PointCollection
        {
            public ChartValues<Point> Points { get; } = new ChartValues<Point>();
            /// <summary>
            /// Time of the last appended point; null before the first append and after a clear.
            /// </summary>
            public DateTime? LastTimestamp;
        }

        /// <summary>
        /// Registers the activity as a singleton under the id graph, with its help content at
        /// Activities/graph.hlp.
        /// </summary>
        [Export(typeof(IActivityDefinition), ComponentLifeStyle.Singleton)]
        private class Definition : ActivityDefinitionBase<GraphActivityViewModel, Parameters>
        {
            public override string Id => "graph";
            public override string TitleStringId => "Graph";
            public override string HelpContext => Id;
            public override string HelpContent => $"Activities/{Id}.hlp";
        }

        /// <summary>
        /// Serialised in JSON by name rather than by number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum ScaleSide
        {
            Left,
            Right
        }
        #endregion
    }
}
