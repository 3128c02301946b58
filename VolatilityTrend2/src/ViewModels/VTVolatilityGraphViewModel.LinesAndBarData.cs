/*
 * Partial view-model code that adds, removes and orders one line per display month on every chart
 * view model, restores saved widget settings, and turns 1-second and minute history callbacks into
 * chart points. Line creation and deletion read the same symbol maps and m_objInfoBak.MonthList,
 * so FIVChart's key is built the same way in both. Each history callback picks the chart that
 * accepts the batch, fills a LineData list from m_objQuoteService, and hands it to that chart. It
 * then calls UpdateLoadingBar, which parks the chart mode while any chart in _chartList is loading
 * and restores it once none is.
 */
using Newtonsoft.Json.Linq;
using NPOI.SS.Formula;
using Prism.Commands;
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using VolatilityTrend2.Charts;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Models;
using VolatilityTrend2.Utilities;
namespace VolatilityTrend2.ViewModels
{
	/// <summary>
	///     波動趨勢圖2
	/// </summary>
	public partial class VTVolatilityGraphViewModel : BindableBase, IDisposable, Interfaces.IMainViewModelProperty
	{
		/// <summary>
		/// Runs all chart updates inside Dispatcher.Invoke, which blocks the caller until the UI
		/// thread has processed every month. Each month is looked up by indexer in the four symbol
		/// maps, so it is expected to be a key in all of them.
		/// </summary>
		private void CreateLineByMonthList(List<string> arrMonth)
		{
			if (arrMonth == null || arrMonth.Count == 0)
			{
				return;
			}

			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				foreach (string strMonth in arrMonth)
				{
					string strSymbolG = m_mapUnderlyingG[strMonth];
					string strSymbol = m_mapUnderlying[strMonth];//期貨連結
					string strSymbolF_Mix = m_mapUnderlyingF_Mix[strMonth];//期貨
					string strSymbolF = m_mapUnderlyingF[strMonth];//現貨

					//目標資產
					CalculateUnderlyingChart.CreateLine(strSymbolG, strMonth, true, "");

					//標的線
					UnderlyingChart.CreateLine(strSymbol, strMonth, true, "");

					//其他曲線
					ATMSTDChart.CreateLine(strSymbolF_Mix, strMonth, true, "");
					ATMSTDTVChart.CreateLine(strSymbolF_Mix, strMonth, true, "");
					IVChart.CreateLine(strSymbolF_Mix, strMonth, true, "");
					CPSkewChart.CreateLine(strSymbolF_Mix, strMonth, true, "");
					CPIV25Chart.CreateLine(strSymbolF_Mix, strMonth, true, "");
					TailChart.CreateLine(strSymbolF_Mix, strMonth, true, "");
					D25STDChart.CreateLine(strSymbolF_Mix, strMonth, true, "");
					D25STDTVChart.CreateLine(strSymbolF_Mix, strMonth, true, "");
					// SpreadChart pairs the spot symbol with the futures-link symbol rather than
					// using the mixed futures symbol the neighbouring charts use.
					SpreadChart.CreateLine(m_mapUnderlyingF[strMonth], strSymbol, strMonth);
					CPSkewDifferenceChart.CreateLine(strSymbolF_Mix, strMonth, true, "");
					CPSkewDifferenceChart2.CreateLine(strSymbolF_Mix, strMonth, true, "");
					// CC_Chart also receives the current IntervalType and Interval, so its line is
					// built at the resolution selected when the month is added.
					CC_Chart.CreateLine(strSymbolG, strSymbolF, strMonth, IntervalType, Interval);

					//百分位數
					string strAlias;
					// When the month has no alias, strAlias stays null and the percentile charts
					// receive null.
					_aliasByMonth.TryGetValue(strMonth, out strAlias);
					CPSkewPercentileChart.CreateLine(strSymbolF, strSymbol, strSymbolF_Mix, strMonth, strAlias, IntervalType);
					IVPercentileChart.CreateLine(strSymbolF, strSymbol, strSymbolF_Mix, strMonth, strAlias, IntervalType);
					SpreadPercentileChart.CreateLine(strSymbolF, strSymbol, strSymbolF_Mix, strMonth, strAlias, IntervalType);

					// Finds the first MonthList entry whose display form equals strMonth, then
					// steps back one to get the previous month. If MonthList is [A, B, C] and
					// strMonth is the display form of B, IndexOf gives 1 and iIndex is 0. First()
					// throws InvalidOperationException when no entry matches, and the outer call
					// does not catch it.
					int iIndex = m_objInfoBak.MonthList.IndexOf(m_objInfoBak.MonthList.Where(i => GlobalFunction.ConvertMonthToDisplay(i) == strMonth).Select(i => i).First()) - 1;
					// The earliest month has no previous month (index 0 - 1 = -1), so its FIV line
					// is keyed by the month alone.
					if (iIndex == -1)
					{
						FIVChart.CreateLine(strSymbolF_Mix, strMonth, true, "");
					}
					else if (iIndex >= 0)
					{
						// The FIV line is labelled "previous/current", for example "A/B" using
						// display forms, which becomes its key for DeleteLineByMonthList.
						string strCompareMonth = GlobalFunction.ConvertMonthToDisplay(m_objInfoBak.MonthList[iIndex]) + "/" + strMonth;
						FIVChart.CreateLine(strSymbolF_Mix, strCompareMonth, true, "");
					}
				}
			});

			// The log is written only after the dispatcher call has returned, so it records months
			// that were actually processed.
			this.WriteLog(string.Join(",", arrMonth), false, "CreateLineByMonthList");
		}

		/// <summary>
		/// Undoes CreateLineByMonthList on the UI thread. Every chart removes its line by display
		/// month except FIVChart, whose key is rebuilt below.
		/// </summary>
		private void DeleteLineByMonthList(List<string> arrMonth)
		{
			if (arrMonth == null || arrMonth.Count == 0)
			{
				return;
			}

			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				foreach (string strMonth in arrMonth)
				{
					CalculateUnderlyingChart.DeleteLine(strMonth);
					ATMSTDChart.DeleteLine(strMonth);
					ATMSTDTVChart.DeleteLine(strMonth);
					IVChart.DeleteLine(strMonth);
					CPSkewChart.DeleteLine(strMonth);
					CPIV25Chart.DeleteLine(strMonth);
					TailChart.DeleteLine(strMonth);
					D25STDChart.DeleteLine(strMonth);
					D25STDTVChart.DeleteLine(strMonth);
					SpreadChart.DeleteLine(strMonth);
					CPSkewDifferenceChart.DeleteLine(strMonth);
					CPSkewDifferenceChart2.DeleteLine(strMonth);

					CC_Chart.DeleteLine(strMonth);
					CPSkewPercentileChart.DeleteLine(strMonth);
					IVPercentileChart.DeleteLine(strMonth);
					SpreadPercentileChart.DeleteLine(strMonth);
					UnderlyingChart.DeleteLine(strMonth);

					// Rebuilds the FIV key with the same lookup as creation, so it matches the
					// creation label only while MonthList keeps the same order. The same First()
					// exception applies when the month is absent.
					int iIndex = m_objInfoBak.MonthList.IndexOf(m_objInfoBak.MonthList.Where(i => GlobalFunction.ConvertMonthToDisplay(i) == strMonth).Select(i => i).First()) - 1;
					if (iIndex >= 0)
					{
						string strCompareMonth = GlobalFunction.ConvertMonthToDisplay(m_objInfoBak.MonthList[iIndex]) + "/" + strMonth;
						FIVChart.DeleteLine(strCompareMonth);
					}
					else
					{
						FIVChart.DeleteLine(strMonth);
					}
				}
			});
			this.WriteLog(string.Join(",", arrMonth), false, "DeleteLineByMonthList");
		}

		/// <summary>
		/// Asks every chart in _chartList to reorder its own lines, on the UI thread, after months
		/// are added or removed.
		/// </summary>
		private void SortLine()
		{
			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				// 對訂閱月份進行排序
				foreach (var chart in _chartList)
				{
					chart.SortLine();
				}
			});
		}

		/// <summary>
		/// Applies m_objWidgetSetting while holding m_objWidgetSettingLock, so the setting object
		/// cannot be swapped mid-restore. A null setting leaves everything unchanged.
		/// </summary>
		private void RestoreSetting()
		{
			try
			{
				lock (m_objWidgetSettingLock)
				{
					if (m_objWidgetSetting != null)
					{
						foreach (var chart in _chartList)
						{
							var chartType = chart.GetType().Name;
							// Each chart's settings live under "<chart type name>Setting". A value
							// that is not a JArray reaches SetSetting as null because of the as
							// cast.
							chart.SetSetting(m_objWidgetSetting[chartType + "Setting"] as JArray);

							bool isVisble;
							// Charts absent from _chartDefaultVisible default to hidden (false)
							// when the saved JSON has no "<type>Visible" entry.
							_chartDefaultVisible.TryGetValue(chartType, out isVisble);
							chart.Visible = JsonHelper.GetSafeJsonBooleanData(m_objWidgetSetting, chartType + "Visible", isVisble);
						}

						// The three guide-line flags default to shown when their keys are missing.
						ChartVerticalLineVisible = JsonHelper.GetSafeJsonBooleanData(m_objWidgetSetting, "ChartVerticalLineVisible", true);
						ChartHorizontalLineVisible = JsonHelper.GetSafeJsonBooleanData(m_objWidgetSetting, "ChartHorizontalLineVisible", true);
						ChartCrossLineVisible = JsonHelper.GetSafeJsonBooleanData(m_objWidgetSetting, "ChartCrossLineVisible", true);

						// If the stored text does not parse, mode keeps the enum's default value,
						// and that value is still applied.
						Enum.TryParse(JsonHelper.GetSafeJsonStringData(m_objWidgetSetting, "ChartMode", ""), out ChartMode mode);
						m_objModel.Mode = mode;
						// The mode is written straight to the model, so OnModeChanged and the
						// "Mode" notification are raised by hand to update dependent state and
						// bindings.
						this.OnModeChanged();
						this.RaisePropertyChanged("Mode");

						Enum.TryParse(JsonHelper.GetSafeJsonStringData(m_objWidgetSetting, "TimeAmount", ""), out TimeAmount timeAmount);
						this.TimeAmount = timeAmount;

						// Interval falls back to 1 and FixedDays to 0. The restored FixedDays is
						// then pushed through OnFixedDaysClick as if the user had clicked it.
						this.Interval = JsonHelper.GetSafeJsonIntegerData(m_objWidgetSetting, "Interval", 1);

						this.FixedDays = JsonHelper.GetSafeJsonIntegerData(m_objWidgetSetting, "FixedDays", 0);
						this.OnFixedDaysClick(this.FixedDays);
					}
				}
			}
			catch (Exception e)
			{
				// Any failure is logged as an error. Settings applied before the exception stay in
				// effect.
				this.WriteLog($"{e}", true, "RestoreSetting");
			}
		}

		// 檢查所有Chart是否都已在Loading, 如果已經Loading完，則設定Loading為False
		private void UpdateLoadingBar()
		{
			// Any single chart still loading keeps the whole view in loading state.
			bool bLoading = false;
			foreach (var chart in _chartList)
			{
				if (chart.IsLoading)
				{
					bLoading = true;
					break;
				}
			}

			if (!bLoading)
			{
				// All charts have finished, so the time axis is fitted once over the complete
				// data.
				FitChartTime();

				// Restores the mode parked while loading. For example, a non-None mode saved in
				// m_chartModeBak is put back and the backup is reset to None, so the restore
				// happens only once.
				if (m_chartModeBak != Enums.ChartMode.None)
				{
					m_objModel.Mode = m_chartModeBak;
					this.OnModeChanged();
					this.RaisePropertyChanged("Mode");

					m_chartModeBak = Enums.ChartMode.None;
				}

				// Clears both the loading flag and the screen lock in one assignment.
				m_bIsLoading = IsLockScreen = false;
			}
			else if (Mode != Enums.ChartMode.None)
			{
				// While loading, a non-None mode is saved and switched to None. If Mode is already
				// None, an earlier backup is left untouched.
				m_chartModeBak = Mode;
				m_objModel.Mode = Enums.ChartMode.None;
				this.OnModeChanged();
				this.RaisePropertyChanged("Mode");
			}
		}

		/// <summary>
		/// Handles a 1-second history callback. Every candidate chart is asked whether it accepts
		/// the batch; later checks overwrite earlier ones, so if several accept, the last in the
		/// order (SpreadPercentileChart) wins.
		/// </summary>
		private void On1SecData(string strSymbol, Int32 iStartTime, Int32 iEndTime, int iItemCount, string strTCorePiecewiseKey)
		{
			try
			{
				double dLastValue = double.NaN;
				List<LineData> listLineData = new List<LineData>();

				TechnicalChartViewModel objVm = null;
				if (CalculateUnderlyingChart.CheckAcceptHistory(strSymbol, iEndTime, strTCorePiecewiseKey, IntervalType.Second))
				{
					objVm = CalculateUnderlyingChart;
				}

				if (SpreadChart.CheckAcceptHistory(strSymbol, iEndTime, strTCorePiecewiseKey, IntervalType.Second))
				{
					objVm = SpreadChart;
				}

				if (UnderlyingChart.CheckAcceptHistory(strSymbol, iEndTime, strTCorePiecewiseKey, IntervalType.Second))
				{
					objVm = UnderlyingChart;
				}

				if (CC_Chart.CheckAcceptHistory(strSymbol, iEndTime, strTCorePiecewiseKey, IntervalType.Second))
				{
					objVm = CC_Chart;
				}

				if (CPSkewPercentileChart.CheckAcceptHistory(strSymbol, iEndTime, strTCorePiecewiseKey, IntervalType.Second))
				{
					objVm = CPSkewPercentileChart;
				}

				if (IVPercentileChart.CheckAcceptHistory(strSymbol, iEndTime, strTCorePiecewiseKey, IntervalType.Second))
				{
					objVm = IVPercentileChart;
				}

				if (SpreadPercentileChart.CheckAcceptHistory(strSymbol, iEndTime, strTCorePiecewiseKey, IntervalType.Second))
				{
					objVm = SpreadPercentileChart;
				}

				// Batches that no chart accepts are ignored without logging.
				if (objVm == null)
				{
					return;
				}

				this.WriteLog($"Symbol:{strSymbol}, StartTime:{iStartTime}, EndTime:{iEndTime}, ItemCount:{iItemCount}, PiecewiseKey:{strTCorePiecewiseKey}", false, "On1SecData");

				// A count of -1 ends processing after the log. No data is handed to any chart, and
				// the loading bar is not updated.
				if (iItemCount == -1)
				{
					return;
				}

				DateTime dtFirstTime = new DateTime();
				DateTime localDateWithTimeZone;
				DateTime dtLastTime = new DateTime();

				for (int i = 0; i < iItemCount; i++)
				{
					// Items are fetched one by one by index from the quote service, for the same
					// symbol, time range and piecewise key as the callback.
					SecData objSecData = m_objQuoteService.Get1SecData(strSymbol, iStartTime, iEndTime, i, strTCorePiecewiseKey);
					if (objSecData != null)
					{
						// When the time cannot be converted, the first and last times are still
						// recorded for the summary log, but no point is added.
						if (!GlobalFunction.GetLocalTime(objSecData.Date, objSecData.FilledTime, out localDateWithTimeZone))
						{
							if (i == 0)
							{
								dtFirstTime = localDateWithTimeZone;
							}

							if (i == iItemCount - 1)
							{
								dtLastTime = localDateWithTimeZone;
							}

							this.WriteLog($"time error!! Symbol:{strSymbol}, TradingDay:{objSecData.Date}, FilledTime:{objSecData.FilledTime}", false, "On1SecData");
						}
						else
						{
							if (i == 0)
							{
								dtFirstTime = localDateWithTimeZone;
							}

							if (i == iItemCount - 1)
							{
								dtLastTime = localDateWithTimeZone;
							}

							if (VolatilityTrend2Module.m_bIsDebugMode)
							{
								this.WriteLog($"Symbol:{strSymbol}, Date:{objSecData.Date}, Time:{objSecData.FilledTime}, TradingPrice:{objSecData.TradingPrice}", false, "On1SecData");
							}

							// Only points inside the trading sessions in m_arrTradingTimeInfo are
							// drawn.
							if (GlobalFunction.CanDraw(m_arrTradingTimeInfo, localDateWithTimeZone, false))
							{
								// long.MinValue marks a missing price, and the previous price is
								// carried forward. With raw prices [p, MinValue, q], the values
								// are p/T, p/T, q/T, where T is TCORE_PRICE. A missing first price
								// gives NaN.
								if (objSecData.TradingPrice != long.MinValue)
								{
									// Divides as decimal before converting to double, so the
									// scaled price is computed exactly before the final rounding
									// to double.
									dLastValue = (double)((decimal)objSecData.TradingPrice / GlobalDefine.TCORE_PRICE);
								}

								listLineData.Add(new LineData() { TradeingTime = localDateWithTimeZone, Value = dLastValue });
							}
						}
					}
					else
					{
						this.WriteLog($"is null. symbol:{strSymbol}, {i}", false, "On1SecData");
					}
				}

				bool isAdd = false;
				this.WriteLog($"First:{dtFirstTime}, Last:{dtLastTime}", false, "On1SecData");

				switch (objVm)
				{
					case SpreadChart svm:
						// The last argument tells the chart the callback carried zero items, so it
						// receives an empty list flagged as such.
						svm.AddHistoryData(strSymbol, IntervalType.Second, listLineData, iItemCount == 0);
						break;
					case UnderlyingChart uvm:
						// Evaluated before AddHistoryData, so it reflects whether this symbol had
						// received data before this batch. Only a non-empty first batch for the
						// underlying chart triggers ShowLastPoint.
						isAdd = listLineData.Count != 0 && !uvm.IsReceiveFirstData(strSymbol);
						uvm.AddHistoryData(strSymbol, IntervalType.Second, listLineData, iItemCount == 0);
						break;
					case CalculateUnderlyingChart cuvm:
						cuvm.AddHistoryData(strSymbol, IntervalType.Second, listLineData, iItemCount == 0);
						break;
					case CC_Chart ccvm:
						ccvm.AddHistoryData(strSymbol, IntervalType.Second, listLineData, iItemCount == 0);
						break;
					case CPSkewPercentileChart cpvm:
						cpvm.AddHistoryData(strSymbol, IntervalType.Second, listLineData, iItemCount == 0);
						break;
					case IVPercentileChart ipvm:
						ipvm.AddHistoryData(strSymbol, IntervalType.Second, listLineData, iItemCount == 0);
						break;
					case SpreadPercentileChart spvm:
						spvm.AddHistoryData(strSymbol, IntervalType.Second, listLineData, iItemCount == 0);
						break;
				}
				if (isAdd)
				{
					ShowLastPoint();
				}
				// Runs after every accepted batch, including an empty one, so the
				// insufficient-data check and loading state are re-evaluated each time.
				this.ProcessInsufficientData(false);
				this.UpdateLoadingBar();
			}
			catch (Exception e)
			{
				this.WriteLog($"{e}", true, "On1SecData");
			}

		}

		/// <summary>
		/// Same flow as On1SecData for minute bars: the chart check uses IntervalType.Minute, each
		/// bar's Close is the price, and data is added with IntervalType.Minute.
		/// </summary>
		private void OnMinKData(string strSymbol, Int32 iStartTime, Int32 iEndTime, int iItemCount, string strTCorePiecewiseKey)
		{
			try
			{
				double dLastValue = double.NaN;
				List<LineData> listLineData = new List<LineData>();

				TechnicalChartViewModel objVm = null;
				if (CalculateUnderlyingChart.CheckAcceptHistory(strSymbol, iEndTime, strTCorePiecewiseKey, IntervalType.Minute))
				{
					objVm = CalculateUnderlyingChart;
				}

				if (SpreadChart.CheckAcceptHistory(strSymbol, iEndTime, strTCorePiecewiseKey, IntervalType.Minute))
				{
					objVm = SpreadChart;
				}

				if (UnderlyingChart.CheckAcceptHistory(strSymbol, iEndTime, strTCorePiecewiseKey, IntervalType.Minute))
				{
					objVm = UnderlyingChart;
				}

				if (CC_Chart.CheckAcceptHistory(strSymbol, iEndTime, strTCorePiecewiseKey, IntervalType.Minute))
				{
					objVm = CC_Chart;
				}

				if (CPSkewPercentileChart.CheckAcceptHistory(strSymbol, iEndTime, strTCorePiecewiseKey, IntervalType.Minute))
				{
					objVm = CPSkewPercentileChart;
				}

				if (IVPercentileChart.CheckAcceptHistory(strSymbol, iEndTime, strTCorePiecewiseKey, IntervalType.Minute))
				{
					objVm = IVPercentileChart;
				}

				if (SpreadPercentileChart.CheckAcceptHistory(strSymbol, iEndTime, strTCorePiecewiseKey, IntervalType.Minute))
				{
					objVm = SpreadPercentileChart;
				}

				if (objVm == null)
				{
					return;
				}

				this.WriteLog($"Symbol:{strSymbol}, StartTime:{iStartTime}, EndTime:{iEndTime}, ItemCount:{iItemCount}, PiecewiseKey:{strTCorePiecewiseKey}", false, "OnMinKData");

				if (iItemCount == -1)
				{
					return;
				}

				DateTime dtFirstTime = new DateTime();
				DateTime localDateWithTimeZone;
				DateTime dtLastTime = new DateTime();

				for (int i = 0; i < iItemCount; i++)
				{
					MinKData objMinKData = m_objQuoteService.GetMinKData(strSymbol, iStartTime, iEndTime, i, strTCorePiecewiseKey);
					if (objMinKData != null)
					{
						// A failed time conversion only feeds the first/last log and the error
						// line. The bar itself is dropped.
						if (!GlobalFunction.GetLocalTime(objMinKData.Date, objMinKData.Time, out localDateWithTimeZone))
						{
							if (i == 0)
							{
								dtFirstTime = localDateWithTimeZone;
							}

							if (i == iItemCount - 1)
							{
								dtLastTime = localDateWithTimeZone;
							}

							this.WriteLog($"time error!! Symbol:{strSymbol}, TradingDay:{objMinKData.Date}, Time:{objMinKData.Time}", false, "OnMinKData");
						}
						else
						{
							if (i == 0)
							{
								dtFirstTime = localDateWithTimeZone;
							}

							if (i == iItemCount - 1)
							{
								dtLastTime = localDateWithTimeZone;
							}

							if (VolatilityTrend2Module.m_bIsDebugMode)
							{
								this.WriteLog($"Symbol:{strSymbol}, Date:{objMinKData.Date}, Time:{objMinKData.Time}, Close:{objMinKData.Close}", false, "OnMinKData");
							}

							if (GlobalFunction.CanDraw(m_arrTradingTimeInfo, localDateWithTimeZone, false))
							{
								// A Close of long.MinValue carries the previous close forward, or
								// NaN before any valid close, exactly as with 1-second prices.
								if (objMinKData.Close != long.MinValue)
								{
									dLastValue = (double)((decimal)objMinKData.Close / GlobalDefine.TCORE_PRICE);
								}

								listLineData.Add(new LineData() { TradeingTime = localDateWithTimeZone, Value = dLastValue });
							}
						}
					}
					else
					{
						this.WriteLog($"is null. symbol:{strSymbol}, {i}", false, "OnMinKData");
					}
				}

				bool isAdd = false;
				this.WriteLog($"First:{dtFirstTime}, Last:{dtLastTime}", false, "OnMinKData");

				switch (objVm)
				{
					case SpreadChart svm:
						svm.AddHistoryData(strSymbol, IntervalType.Minute, listLineData, iItemCount == 0);
						break;
					case UnderlyingChart uvm:
						// As in the 1-second path, only the first non-empty batch for an
						// underlying symbol sets isAdd.
						isAdd = listLineData.Count != 0 && !uvm.IsReceiveFirstData(strSymbol);
						uvm.AddHistoryData(strSymbol, IntervalType.Minute, listLineData, iItemCount == 0);
						break;
					case CalculateUnderlyingChart cuvm:
						cuvm.AddHistoryData(strSymbol, IntervalType.Minute, listLineData, iItemCount == 0);
						break;
					case CC_Chart ccvm:
						ccvm.AddHistoryData(strSymbol, IntervalType.Minute, listLineData, iItemCount == 0);
						break;
					case CPSkewPercentileChart cpvm:
						cpvm.AddHistoryData(strSymbol, IntervalType.Minute, listLineData, iItemCount == 0);
						break;
					case IVPercentileChart ipvm:
						ipvm.AddHistoryData(strSymbol, IntervalType.Minute, listLineData, iItemCount == 0);
						break;
					case SpreadPercentileChart spvm:
						spvm.AddHistoryData(strSymbol, IntervalType.Minute, listLineData, iItemCount == 0);
						break;
				}

				if (isAdd)
				{
					ShowLastPoint();
				}

				// Re-checks insufficient data and then loading state after every accepted minute
				// batch.
				this.ProcessInsufficientData(false);
				this.UpdateLoadingBar();
			}
			catch (Exception e)
			{
				this.WriteLog($"{e}", true, "OnMinKData");
			}
		}

	}
}
