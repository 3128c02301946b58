/*
 * Builds the chart widget's view model on FakeService proxies for its quote, trading-session and
 * symbol-info services. It then drives the model through the interval box, saved layouts and the
 * drawing-tool property, and checks the state that follows. NewChart answers symbol lookups for
 * "TXF1" alone, and that is what separates an accepted layout from a refused one. The undo test
 * works apart from the chart: it drives a bare DoUndoManager with Step items that log every call,
 * so the order of calls can be compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using TechnologyChart.DataStruct;
using TechnologyChart.Interface;
using TechnologyChart.Model;
using TechnologyChart.ViewModels;
using FrontEnd.Tests.TimeAndSales;
using Xunit;

namespace FrontEnd.Tests.TechnologyChart
{
    /// <summary>
    /// The chart widget's view model as its XAML creates it (with the platform's services): the
    /// interval box, the saved layout, the drawing-tool choice and undo/redo. The panes' series
    /// view models hold WPF colours and don't load under Mono, so no symbol is drawn here.
    /// </summary>
    [Collection("TechnologyChart")]
    public class ChartTests
    {
        private readonly FakeService<ISymbolInfoService> symbols = new FakeService<ISymbolInfoService>();

        public ChartTests()
        {
            // The logger is static on the module and so is shared by every test; this fake records
            // calls and returns defaults.
            global::TechnologyChart.TechnologyChartModule.Logger = new FakeService<Puzzle.Interfaces.Infrastructure.ICommonLogs>().Service;
        }

        private TechnologyChartViewModel NewChart()
        {
            // The answer gets the call's arguments, and the first is the symbol asked for: every
            // symbol other than "TXF1" comes back null.
            symbols.Answers["GetSymbolInfo"] = a => (string)a[0] == "TXF1" ? new SymbolInfoBase { Symbol = "TXF1" } : null;
            // The quote and session fakes have no answers set, so each of their calls returns null
            // or the return type's default.
            return new TechnologyChartViewModel(new FakeService<IQuoteService>().Service, new FakeService<ITradingSessionService>().Service, symbols.Service);
        }

        [Fact]
        public void ChoosingAnIntervalAppliesItsBarKindToTheChart()
        {
            var chart = NewChart();
            var days = chart.IntervalComboBoxViewModel.ItemsSource.Single(i => i.KType == KTypeEnum.Days);
            chart.IntervalComboBoxViewModel.SelectedItem = days;

            Assert.Equal(KTypeEnum.Days, chart.ChartViewModel.KType);
            Assert.Equal(1, chart.ChartViewModel.Interval);
            Assert.Equal(KTypeEnum.Days, chart.ChartViewModel.XAxisLabelProvider.KType);
            // A daily chart's axis labels keep only the date: 13:45 on 5 March 2024 shows as
            // 2024/03/05.
            Assert.Equal("2024/03/05", chart.ChartViewModel.XAxisLabelProvider.FormatLabel(new DateTime(2024, 3, 5, 13, 45, 0)));

            // A saved layout selects its own interval in the box.
            chart.SetLayoutSave(new LayoutSave { KType = KTypeEnum.Minutes, Interval = 15 });
            Assert.Equal(15, chart.IntervalComboBoxViewModel.SelectedItem.Interval);
            Assert.Equal(KTypeEnum.Minutes, chart.ChartViewModel.KType);
            Assert.Equal(15, chart.ChartViewModel.Interval);
        }

        [Fact]
        public void ALayoutIsTakenOnlyForAKnownSymbolAndReadsBackFromItsText()
        {
            var chart = NewChart().ChartViewModel;
            Assert.Null(chart.GetLayoutSave());
            // "NONE" gets null from the symbol fake, so the layout is refused.
            Assert.False(chart.SetLayoutSave(new LayoutSave { Symbol = "NONE" }));

            var save = new LayoutSave { Symbol = "TXF1", KType = KTypeEnum.Days, Interval = 1, RenderableSeriesType = RenderableSeriesTypeEnum.Line, Tag = "t", SyncSymbol = "1" };
            save.IndicatorCollection.Add(new IndicatorSave { IndicatorType = IndicatorTypeEnum.Bollinger, ParametersData = "p", ColorsData = "c", CanDelete = false });
            // The layout goes through its text form and back, so the checks below cover
            // Serializable and Deserializable as well as the chart.
            var read = new LayoutSave().Deserializable<LayoutSave>(save.Serializable());
            Assert.True(chart.SetLayoutSave(read));
            Assert.Equal(IndicatorTypeEnum.Bollinger, read.IndicatorCollection.Single().IndicatorType);
            Assert.False(read.IndicatorCollection[0].CanDelete);
            Assert.Equal(new object[] { "TXF1", KTypeEnum.Days, RenderableSeriesTypeEnum.Line, "t", "1" }, new object[] { read.Symbol, read.KType, read.RenderableSeriesType, read.Tag, read.SyncSymbol });
        }

        [Fact]
        public void ADrawingToolIsArmedInEveryPaneUntilADrawingIsMade()
        {
            var chart = NewChart().ChartViewModel;
            var pane = new SciChartSurfaceViewModel(chart, chart, chart.DoUndoManager, true);
            chart.SciChartSurfaceViewModelItemsSource.Add(pane);

            chart.AnnotationType = AnnotationTypeEnum.MeasureXy;
            // Setting the chart's tool changes the annotation type of each pane already in its
            // collection.
            Assert.Equal(typeof(global::TechnologyChart.Annotations.MeasureXyAnnotationViewModel), pane.AnnotationViewModelType);

            // A pane added while a tool is armed gets it too.
            var second = new SciChartSurfaceViewModel(chart, chart, chart.DoUndoManager, false);
            chart.SciChartSurfaceViewModelItemsSource.Add(second);
            Assert.Equal(pane.AnnotationViewModelType, second.AnnotationViewModelType);

            chart.AnnotationType = AnnotationTypeEnum.NoAnnotation;
            Assert.Null(pane.AnnotationViewModelType);
        }

        [Fact]
        public void UndoAndRedoStepThroughWhatWasDone()
        {
            var manager = new DoUndoManager();
            var log = new List<string>();
            // With false the step runs at once and is logged; with true it is only recorded, as
            // the log below shows.
            manager.Do(new Step("a", log), false);
            manager.Do(new Step("b", log), true);
            Assert.Equal(new[] { "do a" }, log);
            Assert.True(manager.CanUndo);
            Assert.False(manager.CanRedo);

            // Three undos on two steps: b is undone, then a, and the third finds nothing and logs
            // nothing.
            manager.Undo();
            manager.Undo();
            manager.Undo();
            Assert.Equal(new[] { "do a", "undo b", "undo a" }, log);
            Assert.False(manager.CanUndo);

            // Redo replays a. Step b is still waiting, so both undo and redo stay possible.
            manager.Redo();
            Assert.Equal("do a", log.Last());
            Assert.True(manager.CanUndo);
            Assert.True(manager.CanRedo);

            // A new action drops what was undone: Redo then has nothing to replay.
            manager.Do(new Step("c", log), false);
            Assert.False(manager.CanRedo);
            // Redo with nothing to replay logs nothing, so the last entry is still the one from c.
            manager.Redo();
            Assert.Equal("do c", log.Last());
        }

        /// <summary>
        /// Writes each Do and Undo as text into a list the test shares, so the manager's call order
        /// can be checked.
        /// </summary>
        private class Step : IDoUndoItem
        {
            private readonly string name;
            private readonly List<string> log;

            public Step(string name, List<string> log)
            {
                this.name = name;
                this.log = log;
            }

            public void Do() => log.Add("do " + name);

            public void Undo() => log.Add("undo " + name);
        }
    }
}
