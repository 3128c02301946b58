/*
 * Requests bar data from the quote API for a chart control, and handles the view, hover and number
 * formatting that follow. TC_GetKData either stores its arguments and starts m_timerChangeSymbol
 * while m_bQuoteAPIRecovering is set, or queues OrderData and OrderData2 on the UI dispatcher.
 * ExtendRecoverData queues SubQuote jobs for an older range on m_qQuoteAPIJob and runs them at
 * once only if m_nRecoveringHashCode is free or already this control's. Hover indices pass from
 * TC_ShowInfo through mouseMoveCollection to the getTechInfo loop. TC_GetSymbolInfo loads tick and
 * session data, then TC_setDecimalCnt pushes the decimal count to the price charts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Cache;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using I4Framework;
using static I4Framework.Define;
using TechLine.Components;
using TechLine.Components.Base;
using TCoreAPI;
using TCQuoteWrapperAPILib;

namespace TechLine.Controller
{
	public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
	{
		/// <summary>
		/// Win32 import that moves the mouse pointer to absolute screen coordinates and returns
		/// false if the call fails.
		/// </summary>
		[DllImport("user32.dll")]
		internal static extern bool SetCursorPos(int x, int y);

		/// <summary>
		/// Asks for datelen more days of history ending at dtFirst, for m_symbol and for m_symbol2
		/// when it is set. The work runs on the UI dispatcher, and Wait blocks the caller until
		/// that delegate has finished.
		/// </summary>
		public void ExtendRecoverData(DateTime dtFirst, int datelen)
		{
			// The log line is written before the empty-symbol check, so every call is logged,
			// including calls that do nothing.
			SystemLogger(LogStatus.Fail, this, new string[]
			{
				"ExtendRecoverData " + (this.m_symbol) + " lastdate:" + (dtFirst.ToString()) + " datelen:" + (datelen.ToString())
			});
			if (string.IsNullOrEmpty((this.m_symbol)))
			{
				return;
			}
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
			{
				try
				{
					// The format is two-digit year, month, day and hour, so both bounds are eight
					// digits. They parse into an int below 99123124, which fits.
					this.m_endTimeExt = string.Format("{0:yyMMddHH}", dtFirst);
					// The start keeps the hour of dtFirst and moves back whole days. It is also
					// stored in m_dtLastFirst as the new earliest requested time.
					DateTime dtTmp = dtFirst.AddDays(-datelen);
					this.m_startTimeExt = string.Format("{0:yyMMddHH}", dtTmp);
					this.m_dtLastFirst = dtTmp;
					// Each job gets its own COM DataParameters object, created from its class id,
					// because the queued job holds a reference to it.
					DataParameters parameters1 = (DataParameters)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("DD6AF848-6BA8-4F05-8570-059A3FDC962A")));
					// Symbols with the "TC.O." prefix always get SecurityType 3 and the greeks
					// type. Every other symbol gets 9, and gets the greeks type only when
					// QuoteAPI.isUnderlying returns 1.
					if ((this.m_symbol).StartsWith("TC.O."))
					{
						parameters1.SecurityType = 3;
						parameters1.GreeksType = this.TC_GreeksType;
					}
					else
					{
						parameters1.SecurityType = 9;
						if (QuoteAPI.isUnderlying(this.m_symbol) == 1)
						{
							parameters1.GreeksType = this.TC_GreeksType;
						}
					}
					// The second parameter object is always created and given times, but it is
					// queued only when m_symbol2 is non-empty.
					DataParameters parameters2 = (DataParameters)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("DD6AF848-6BA8-4F05-8570-059A3FDC962A")));
					if (!string.IsNullOrEmpty((this.m_symbol2)))
					{
						if ((this.m_symbol2).StartsWith("TC.O."))
						{
							parameters2.SecurityType = 3;
							parameters2.GreeksType = this.TC_GreeksType;
						}
						else
						{
							parameters2.SecurityType = 9;
							if (QuoteAPI.isUnderlying(this.m_symbol2) == 1)
							{
								parameters2.GreeksType = this.TC_GreeksType;
							}
						}
					}
					parameters1.StartTime = int.Parse((this.m_startTimeExt));
					parameters1.EndTime = int.Parse((this.m_endTimeExt));
					parameters2.StartTime = int.Parse((this.m_startTimeExt));
					parameters2.EndTime = int.Parse((this.m_endTimeExt));
					this.IsExtendDataRecovering = true;
					// When the control is closing, no job is queued.
					if (this.isCloseing)
					{
						return;
					}
					// m_type 4 requests DataType 4, which the log text labels 1MK. Any other type
					// requests DataType 5, labelled 1DK.
					if (this.m_type == 4)
					{
						parameters1.Symbol = this.m_symbol;
						QuoteAPIJob spk_job = default(QuoteAPIJob);
						spk_job.JobType = QuoteAPIJobType.SubQuote;
						spk_job.DataType = 4;
						spk_job.DataParameters = parameters1;
						this.m_qQuoteAPIJob.Enqueue(spk_job);
						this.SystemLogger(LogStatus.Fail, this, new string[]
						{
							"ExtendRecoverData MinK Enqueue1 " + (this.m_symbol) + " :DATA_TYPE_1MK:" + (parameters1.StartTime.ToString()) + "~" + (parameters1.EndTime.ToString()) + " m_qQuoteAPIJob.Count=" + (this.m_qQuoteAPIJob.Count.ToString())
						});
						if (!string.IsNullOrEmpty((this.m_symbol2)))
						{
							parameters2.Symbol = this.m_symbol2;
							QuoteAPIJob spk_job2 = default(QuoteAPIJob);
							spk_job2.JobType = QuoteAPIJobType.SubQuote;
							spk_job2.DataType = 4;
							spk_job2.DataParameters = parameters2;
							this.SystemLogger(LogStatus.Fail, this, new string[]
							{
								"ExtendRecoverData MinK Enqueue2 " + (this.m_symbol2) + " :DATA_TYPE_1MK:" + (parameters2.StartTime.ToString()) + "~" + (parameters2.EndTime.ToString())
							});
							this.m_qQuoteAPIJob.Enqueue(spk_job2);
						}
						// The lock makes the ownership check and the change to
						// m_nRecoveringHashCode one step. A value of 0 means no control owns
						// recovery, so this control takes it, stops its retry timer and runs its
						// queue now. Otherwise it adds its hash once to m_listRecoveringHashCode
						// (Contains stops duplicates) and starts m_timerRecoverData. Its jobs stay
						// in m_qQuoteAPIJob while it waits.
						lock (m_listRecoveringHashCode)
						{
							if (m_nRecoveringHashCode == 0 || m_nRecoveringHashCode == this.GetHashCode())
							{
								this.SystemLogger(LogStatus.Fail, this, new string[]
								{
									"ExtendRecoverData MinK Start " + (this.m_symbol) + " " + (this.m_symbol2) + " :DATA_TYPE_1MK:" + (parameters2.StartTime.ToString()) + "~" + (parameters2.EndTime.ToString())
								});
								m_nRecoveringHashCode = this.GetHashCode();
								if (this.m_timerRecoverData.IsEnabled)
								{
									this.m_timerRecoverData.Stop();
								}
								this.DoQuoteAPIJob(false);
							}
							else if (!m_listRecoveringHashCode.Contains(this.GetHashCode()))
							{
								this.SystemLogger(LogStatus.Fail, this, new string[]
								{
									"ExtendRecoverData MinK Wait " + (this.m_symbol) + " " + (this.m_symbol2) + " :DATA_TYPE_1MK:" + (parameters2.StartTime.ToString()) + "~" + (parameters2.EndTime.ToString())
								});
								m_listRecoveringHashCode.Add(this.GetHashCode());
								if (!this.m_timerRecoverData.IsEnabled)
								{
									this.m_timerRecoverData.Start();
								}
							}
						}
					}
					else
					{
						parameters1.Symbol = this.m_symbol;
						QuoteAPIJob spk_job3 = default(QuoteAPIJob);
						spk_job3.JobType = QuoteAPIJobType.SubQuote;
						spk_job3.DataType = 5;
						spk_job3.DataParameters = parameters1;
						this.SystemLogger(LogStatus.Fail, this, new string[]
						{
							"ExtendRecoverData DayK Enqueue1 " + (this.m_symbol) + " :DATA_TYPE_1DK:" + (this.m_startTimeExt) + "~" + (this.m_endTimeExt)
						});
						this.m_qQuoteAPIJob.Enqueue(spk_job3);
						if (!string.IsNullOrEmpty((this.m_symbol2)))
						{
							parameters2.Symbol = this.m_symbol2;
							QuoteAPIJob spk_job4 = default(QuoteAPIJob);
							spk_job4.JobType = QuoteAPIJobType.SubQuote;
							spk_job4.DataType = 5;
							spk_job4.DataParameters = parameters2;
							this.SystemLogger(LogStatus.Fail, this, new string[]
							{
								"ExtendRecoverData DayK Enqueue2 " + (this.m_symbol2) + " :DATA_TYPE_1DK:" + (this.m_startTimeExt) + "~" + (this.m_endTimeExt)
							});
							this.m_qQuoteAPIJob.Enqueue(spk_job4);
						}
						// Same ownership steps as the minute branch, applied to the day-bar jobs.
						lock (m_listRecoveringHashCode)
						{
							if (m_nRecoveringHashCode == 0 || m_nRecoveringHashCode == this.GetHashCode())
							{
								this.SystemLogger(LogStatus.Fail, this, new string[]
								{
									"ExtendRecoverData DayK Start " + (this.m_symbol) + " " + (this.m_symbol2) + " :DATA_TYPE_1DK:" + (this.m_startTimeExt) + "~" + (this.m_endTimeExt)
								});
								m_nRecoveringHashCode = this.GetHashCode();
								if (this.m_timerRecoverData.IsEnabled)
								{
									this.m_timerRecoverData.Stop();
								}
								this.DoQuoteAPIJob(false);
							}
							else if (!m_listRecoveringHashCode.Contains(this.GetHashCode()))
							{
								this.SystemLogger(LogStatus.Fail, this, new string[]
								{
									"ExtendRecoverData DayK Wait " + (this.m_symbol) + " " + (this.m_symbol2) + " :DATA_TYPE_1DK:" + (this.m_startTimeExt) + "~" + (this.m_endTimeExt)
								});
								m_listRecoveringHashCode.Add(this.GetHashCode());
								if (!this.m_timerRecoverData.IsEnabled)
								{
									this.m_timerRecoverData.Start();
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					// Any failure, such as a bad time string or a COM error, is only logged, so
					// the request ends with nothing run past that point.
					this.SystemLogger(LogStatus.Error, this, new string[]
					{
						ex.StackTrace
					});
				}
			})).Wait();
		}

		/// <summary>
		/// While m_bQuoteAPIRecovering is set, the request is not sent. Its arguments overwrite the
		/// pending m_* fields, so only the latest call survives, and m_timerChangeSymbol is started
		/// only once thanks to m_bTimerChangeSymbol. Otherwise OrderData is queued on the
		/// dispatcher without waiting.
		/// </summary>
		public void TC_GetKData(string symbol, string start_date_k, int views, int type, int shift, int minute_interval, int day_count_minK)
		{
			this.SystemLogger(LogStatus.Fail, this, new string[]
			{
				"TC_GetKData A:" + (this.m_Name) + ":" + symbol
			});
			if (string.IsNullOrEmpty(symbol))
			{
				return;
			}
			if (m_bQuoteAPIRecovering)
			{
				this.m_symbol_temp = symbol;
				this.m_start_date_k = start_date_k;
				this.m_viewDays = views;
				this.m_type = type;
				this.m_shift = shift;
				this.m_minute_interval = minute_interval;
				this.m_day_count_minK = day_count_minK;
				if (!this.m_bTimerChangeSymbol)
				{
					this.m_bTimerChangeSymbol = true;
					this.m_timerChangeSymbol.Start();
				}
				return;
			}
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
			{
				try
				{
					this.OrderData(symbol, start_date_k, views, type, shift, minute_interval, day_count_minK, true);
				}
				catch (Exception ex)
				{
					this.SystemLogger(LogStatus.Error, this, new string[]
					{
						ex.StackTrace
					});
				}
			}));
		}

		/// <summary>
		/// Two-symbol form of TC_GetKData. It returns only when both symbols are empty, so an empty
		/// main symbol with a set symbol2 still reaches OrderData. The deferred path also records
		/// symbol2 in m_symbol2_temp, which the single-symbol form leaves unchanged.
		/// </summary>
		public void TC_GetKData(string symbol, string start_date_k, int views, int type, int shift, int minute_interval, int day_count_minK, string symbol2)
		{
			this.SystemLogger(LogStatus.Fail, this, new string[]
			{
				"TC_GetKData B:" + (this.m_Name) + ":" + symbol
			});
			if (string.IsNullOrEmpty(symbol) && string.IsNullOrEmpty(symbol2))
			{
				return;
			}
			if (m_bQuoteAPIRecovering)
			{
				this.m_symbol_temp = symbol;
				this.m_start_date_k = start_date_k;
				this.m_viewDays = views;
				this.m_type = type;
				this.m_shift = shift;
				this.m_minute_interval = minute_interval;
				this.m_day_count_minK = day_count_minK;
				this.m_symbol2_temp = symbol2;
				if (!this.m_bTimerChangeSymbol)
				{
					this.m_bTimerChangeSymbol = true;
					this.m_timerChangeSymbol.Start();
				}
				return;
			}
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
			{
				try
				{
					this.OrderData(symbol, start_date_k, views, type, shift, minute_interval, day_count_minK, true);
					// OrderData2 runs inside the same dispatcher call, after OrderData, so the
					// second symbol is always ordered after the main one.
					if (!string.IsNullOrEmpty(symbol2))
					{
						this.OrderData2(symbol2);
					}
				}
				catch (Exception ex)
				{
					this.SystemLogger(LogStatus.Error, this, new string[]
					{
						ex.StackTrace
					});
				}
			}));
		}

		/// <summary>
		/// Orders only the second symbol. It checks only for an empty string, not null, and it is
		/// never deferred by m_bQuoteAPIRecovering.
		/// </summary>
		public void TC_GetKData2(string symbol2, string symbolName2)
		{
			this.SystemLogger(LogStatus.Fail, this, new string[]
			{
				"TC_GetKData2:" + (this.m_Name) + ":" + symbol2
			});
			if (symbol2 == "")
			{
				return;
			}
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
			{
				try
				{
					this.OrderData2(symbol2);
				}
				catch (Exception ex)
				{
					this.SystemLogger(LogStatus.Error, this, new string[]
					{
						ex.StackTrace
					});
				}
			}));
		}

		/// <summary>
		/// When neither value changed, nothing is recomputed. A new views value resets the bar
		/// width. Either change updates the view index and the max/min. SendListCount runs only
		/// when shift is unchanged, so only a change in views is reported. drawRealTime is true
		/// only when shift is 0.
		/// </summary>
		private void setSlider(int shift, int views)
		{
			bool bSendSlider = true;
			if (this.m_shift != shift)
			{
				bSendSlider = false;
			}
			if (this.m_shift == shift && this.m_viewDays == views)
			{
				return;
			}
			this.m_shift = shift;
			if (this.m_viewDays != views)
			{
				this.m_viewDays = views;
				this.SetBarWidth();
			}
			this.SetViewIndex();
			this.GetViewMaxMin();
			if (bSendSlider)
			{
				this.SendListCount();
			}
			if (this.m_shift == 0)
			{
				this.drawRealTime = true;
			}
			else
			{
				this.drawRealTime = false;
			}
		}

		public void TC_SetSlider(int shift, int views)
		{
			this.setSlider(shift, views);
			// Drawing is skipped only when the data is not ready and KDataList is also empty. It
			// is also skipped for a docked control that is hidden.
			if (!this.IsKDataReady && this.KDataList.Count <= 0)
			{
				return;
			}
			bool bDraw = true;
			if (this.m_bDockMode && !this.m_bDockModeVisible)
			{
				bDraw = false;
			}
			if (bDraw)
			{
				this.SetTechData(false);
				this.DrawTechs(false, false);
			}
		}

		public void TC_ShowTimeInfo(int idx)
		{
			if (this.timeLine != null)
			{
				this.timeLine.TC_ShowInfo(idx);
			}
		}

		/// <summary>
		/// An index outside 0..TC_TotalBarCount-1 is replaced by the last visible bar, capped at
		/// the last bar. For example, 100 bars with ViewBarIndex 80 and ViewBarCount 30 give 109,
		/// which is capped to 99. The index is then queued for getTechInfo.
		/// </summary>
		public void TC_ShowInfo(int idx)
		{
			if (this.TC_TotalBarCount < 1)
			{
				return;
			}
			if (idx < 0 || idx >= this.TC_TotalBarCount)
			{
				idx = this.TC_ViewBarIndex + this.TC_ViewBarCount - 1;
				if (idx >= this.TC_TotalBarCount)
				{
					idx = this.TC_TotalBarCount - 1;
				}
			}
			this.mouseMoveCollection.Add(idx);
		}

		/// <summary>
		/// Never returns, because Take blocks until an index arrives, so it must run on its own
		/// thread. The inner loop drains the collection down to the newest index, so rapid mouse
		/// moves collapse into one update. Sleep(20) limits updates to about fifty a second.
		/// </summary>
		private void getTechInfo()
		{
			while (true)
			{
				int mouseShift = 0;
				do
				{
					mouseShift = this.mouseMoveCollection.Take();
				}
				while (this.mouseMoveCollection.Count > 0);
				// One-based position within the visible range: index 85 with ViewBarIndex 80 gives
				// 6.
				this.m_mouseShift = mouseShift - this.TC_ViewBarIndex + 1;
				// If a newer index arrived while draining, this pass skips the fan-out and leaves
				// it to the next loop.
				if (this.mouseMoveCollection.Count < 1)
				{
					int idx = mouseShift;
					// Each child chart is updated on its own dispatcher, and the index is clamped
					// again against that chart's own bar counts.
					Parallel.ForEach<BaseControl>(this.techList, delegate(BaseControl tech)
					{
						tech.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
						{
							try
							{
								if (idx < 0 || idx >= tech.TotalBarCount)
								{
									idx = tech.ViewBarIndex + tech.ViewBarCount - 1;
									if (idx >= tech.TotalBarCount)
									{
										idx = tech.TotalBarCount - 1;
									}
								}
								tech.TC_ShowInfo(idx);
							}
							catch (Exception ex)
							{
								this.SystemLogger(LogStatus.Error, this, new string[]
								{
									ex.StackTrace
								});
							}
						}));
					});
				}
				Thread.Sleep(20);
			}
		}

		/// <summary>
		/// Returns the smaller of m_count and the size of TC_DataList_All.
		/// </summary>
		public int TC_GetViewCount()
		{
			if (this.m_count >= this.TC_DataList_All.Count)
			{
				return this.TC_DataList_All.Count;
			}
			return this.m_count;
		}

		/// <summary>
		/// Accepts only an eight-character yyyyMMdd string. Type 0 gives "yy/M/d", type 1 gives
		/// "yyyy/M/d", and any other type returns "". The "/" in the format is replaced by the
		/// current culture's date separator. A parse failure is logged and returns "".
		/// </summary>
		public static string TC_GetTimeFormat(string yyyyMMdd, int type = 0)
		{
			if (yyyyMMdd.Length != 8)
			{
				return "";
			}
			string sval = "";
			try
			{
				DateTime dt = DateTime.ParseExact(yyyyMMdd, "yyyyMMdd", null);
				if (type == 0)
				{
					sval = string.Format("{0:yy/M/d}", dt);
				}
				else if (type == 1)
				{
					sval = string.Format("{0:yyyy/M/d}", dt);
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.Error, "MainCtrl", new string[]
				{
					ex.StackTrace
				});
			}
			return sval;
		}

		/// <summary>
		/// Type 0 marks a raw value. For one symbol it goes through Util.ConvertToDisplay and is
		/// parsed back; a failed parse gives 0. For a pair it is divided by 1e10, so 12345000000000
		/// becomes 1234.5. Other types use dval as given.
		/// </summary>
		public string TC_ValueFormat(double dval, int type = 2, int decimalCnt = 4)
		{
			string sval = "";
			double dtmp = dval;
			if (type == 0)
			{
				if (this.m_symbol2 == "")
				{
					sval = Util.ConvertToDisplay(this.m_symbol, (long)dval);
					double.TryParse(sval, out dtmp);
				}
				else
				{
					dtmp = dval / 10000000000.0;
				}
			}
			// Zero prints as "0" when the display text was "-" or empty. A zero that came with
			// other display text keeps that text.
			if (dtmp == 0.0 && (sval == "-" || sval == ""))
			{
				sval = "0";
			}
			else if (dtmp != 0.0)
			{
				if (type == 0 && this.m_DecimalCnt == decimalCnt)
				{
					// A new NumberFormatInfo is culture-neutral, so this path always uses "." with
					// exactly decimalCnt digits. The other paths follow the current culture.
					NumberFormatInfo nfi = new NumberFormatInfo();
					nfi.NumberDecimalDigits = decimalCnt;
					sval = dtmp.ToString("F", nfi);
				}
				else if (dtmp > 1.0 || dtmp < -1.0)
				{
					if (decimalCnt > 10)
					{
						// Keeps about six significant digits. 1234.5 has a four-digit integer
						// part, so it is rounded to 2 places. A value of 1000000 or more is
						// reduced mod 1000000 first, so any integer part that leaves six digits
						// after this gets 0 places.
						int iprecision = (int)Math.Abs(dtmp) % 1000000;
						iprecision = 6 - iprecision.ToString().Length;
						if (iprecision < 0)
						{
							iprecision = 0;
						}
						sval = Math.Round(dtmp, iprecision).ToString();
					}
					else
					{
						sval = Math.Round(dtmp, decimalCnt).ToString();
					}
				}
				else if ((dtmp < 0.0001 && dtmp > 0.0) || (dtmp > -0.0001 && dtmp < 0.0))
				{
					// Values this small would print in exponent form such as "5E-05", so six fixed
					// decimals are forced.
					sval = Math.Round(dtmp, 6).ToString("F6");
				}
				else
				{
					sval = Math.Round(dtmp, 6).ToString();
				}
			}
			return sval;
		}

		public string TC_ValueFormat(long lval)
		{
			return Util.ConvertToDisplay(this.m_symbol, lval);
		}

		/// <summary>
		/// An empty symbol falls back to the control's own m_symbol.
		/// </summary>
		public long TC_TradeFormat(string sprice, string symbol = "")
		{
			if (string.IsNullOrEmpty(symbol))
			{
				return Util.ConvertToTrade(this.m_symbol, sprice);
			}
			return Util.ConvertToTrade(symbol, sprice);
		}

		/// <summary>
		/// Snaps a price string down to a whole number of ticks. Empty text and "-" give "0", and a
		/// zero m_tick returns the text unchanged. A non-positive price is snapped only for a pair.
		/// m_tick is overwritten with the size for this price times Numerator. With a tick of 0.25,
		/// "10.6" gives 42.4 ticks, truncated to 42, giving 10.5. Rounding to six places first
		/// turns 41.9999999 into 42 before the int cast.
		/// </summary>
		public string TC_TickValue(string sprice)
		{
			if (sprice.Length == 0)
			{
				return "0";
			}
			if (this.m_tick == 0.0)
			{
				return sprice;
			}
			if (sprice == "-")
			{
				return "0";
			}
			decimal val = 0m;
			decimal.TryParse(sprice, out val);
			if (val > 0m || this.m_symbol2 != "")
			{
				this.m_tick = (double)Util.GetPriceTickSize(this.m_symbol, val) * this.Numerator;
				return ((int)Math.Round(double.Parse(sprice) / this.m_tick, 6) * this.m_tick).ToString();
			}
			return "0";
		}

		/// <summary>
		/// Reads the first line of AppSetting.ini that starts with QuoteMultiplier and strips the
		/// key, then spaces, then '='. For example, "QuoteMultiplier=X" gives "X". A missing file
		/// or read error is logged and the default name is kept.
		/// </summary>
		private string GetSystemName()
		{
			string iniFile = Prop.AppManagerPath + "AppSetting.ini";
			string sName = "ShowMulti.GQ2";
			try
			{
				using (StreamReader reader = new StreamReader(iniFile))
				{
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						if (line.StartsWith("QuoteMultiplier"))
						{
							sName = line.Replace("QuoteMultiplier", "");
							sName = sName.Trim(new char[]
							{
								' '
							}).Trim(new char[]
							{
								'='
							});
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				this.SystemLogger(LogStatus.Error, this, new string[]
				{
					ex.StackTrace
				});
			}
			return sName;
		}

		/// <summary>
		/// Loads tick, point value and session strings for symbol; the tick is scaled by Numerator.
		/// SpecificOCT holds '|'-separated "key:times" entries, and the times split on '-' or ','
		/// into open/close pairs of HHMM text. Each pair is stored in mapSpecificOCT under its key,
		/// and entries with the same key are joined.
		/// </summary>
		public void TC_GetSymbolInfo(string symbol)
		{
			Util.InstrumentInfo instInfo = Util.GetInstrumentInfo(symbol);
			this.Numerator = Convert.ToInt32(instInfo.Numerator);
			double.TryParse(instInfo.PointValue, out this.m_contract);
			double.TryParse(instInfo.TickSize, out this.m_tick);
			this.m_tick *= this.Numerator;
			this.m_openclose = instInfo.TradableTime;
			this.m_NewFormatOCT = instInfo.NewFormatOCT;
			this.m_SpecificOCT = instInfo.SpecificOCT;
			this.mapSpecificOCT.Clear();
			this.SystemLogger(LogStatus.Fail, this, new string[]
			{
				symbol + "-SpecificOCT:" + this.m_SpecificOCT
			});
			if (!string.IsNullOrWhiteSpace(this.m_SpecificOCT))
			{
				char[] splitchar = new char[]
				{
					'-',
					','
				};
				string[] stmp = this.m_SpecificOCT.Split(new char[]
				{
					'|'
				});
				for (int j = 0; j < stmp.Length; j++)
				{
					if (!string.IsNullOrWhiteSpace(stmp[j]))
					{
						string[] stmp2 = stmp[j].Split(new char[]
						{
							':'
						});
						if (stmp2.Length > 1 && !string.IsNullOrWhiteSpace(stmp2[0]) && !string.IsNullOrWhiteSpace(stmp2[1]))
						{
							string[] stmp3 = stmp2[1].Split(splitchar);
							if (stmp3.Length > 1 && !string.IsNullOrWhiteSpace(stmp3[0]) && !string.IsNullOrWhiteSpace(stmp3[1]))
							{
								string spre = stmp2[0];
								bool bExistK = false;
								// HHMM text becomes HHMMSS as an int, so "2130" becomes 213000.
								// Only lists with an even count are checked for a pair whose open
								// is after its close and whose close is past 160000.
								for (int i = 0; i < stmp3.Length && stmp3.Length % 2 == 0; i += 2)
								{
									if (!string.IsNullOrWhiteSpace(stmp3[i]) && !string.IsNullOrWhiteSpace(stmp3[i + 1]))
									{
										int itime1 = int.Parse(stmp3[i].Substring(0, 2)) * 10000 + int.Parse(stmp3[i].Substring(2)) * 100;
										int itime2 = int.Parse(stmp3[i + 1].Substring(0, 2)) * 10000 + int.Parse(stmp3[i + 1].Substring(2)) * 100;
										if (itime1 > itime2 && itime2 > 160000)
										{
											bExistK = true;
										}
									}
								}
								if (bExistK)
								{
									List<string> lpre = new List<string>();
									List<string> lpost = new List<string>();
									string spost = "";
									// The first such pair is split at midnight: open..2400 goes
									// under the key, and 0000..close goes under the date of
									// UtcToLocal(key, close), with one day added when the close is
									// 2400 or later. The loop stops there, so any pairs after it
									// are not stored.
									for (int i = 0; i < stmp3.Length; i += 2)
									{
										if (!string.IsNullOrWhiteSpace(stmp3[i]) && !string.IsNullOrWhiteSpace(stmp3[i + 1]))
										{
											int itime1 = int.Parse(stmp3[i].Substring(0, 2)) * 10000 + int.Parse(stmp3[i].Substring(2)) * 100;
											int itime2 = int.Parse(stmp3[i + 1].Substring(0, 2)) * 10000 + int.Parse(stmp3[i + 1].Substring(2)) * 100;
											if (itime1 > itime2 && itime2 > 160000)
											{
												lpre.Add(stmp3[i]);
												lpre.Add("2400");
												lpost.Add("0000");
												lpost.Add(stmp3[i + 1]);
												int itimeNext = itime2;
												if (itimeNext >= 240000)
												{
													itimeNext -= 240000;
												}
												DateTime dtn = UtcToLocal(int.Parse(spre), itimeNext);
												if (itime2 >= 240000)
												{
													dtn = dtn.AddDays(1.0);
												}
												spost = string.Format("{0:yyyyMMdd}", dtn);
												break;
											}
											lpre.Add(stmp3[i]);
											lpre.Add(stmp3[i + 1]);
										}
									}
									try
									{
										if (!string.IsNullOrWhiteSpace(spre) && lpre.Count > 0)
										{
											string[] aslpre = (string[])lpre.ToArray().Clone();
											if (this.mapSpecificOCT.ContainsKey(spre))
											{
												this.mapSpecificOCT[spre] = this.mapSpecificOCT[spre].Concat(aslpre).ToArray<string>();
											}
											else
											{
												this.mapSpecificOCT[spre] = aslpre;
											}
										}
										if (!string.IsNullOrWhiteSpace(spost) && lpost.Count > 0)
										{
											string[] aslpost = (string[])lpost.ToArray().Clone();
											// Unlike the key's entry, the entry for the next date
											// replaces any existing value instead of being joined
											// to it.
											this.mapSpecificOCT[spost] = aslpost;
										}
										// Skips the plain append below, because this entry has
										// already been stored in its split form.
										continue;
									}
									catch (Exception ex)
									{
										this.SystemLogger(LogStatus.Error, this, new string[]
										{
											ex.StackTrace
										});
										continue;
									}
								}
								if (this.mapSpecificOCT.ContainsKey(spre))
								{
									this.mapSpecificOCT[spre] = this.mapSpecificOCT[spre].Concat(stmp3).ToArray<string>();
								}
								else
								{
									this.mapSpecificOCT.Add(spre, stmp3);
								}
							}
						}
					}
				}
			}
			this.SystemLogger(LogStatus.Fail, this, new string[]
			{
				symbol + "-OpenCloseTime:" + this.m_openclose
			});
			// All session lists and today's data are cleared and refilled while the lock on
			// m_iOpenTime is held.
			lock (this.m_iOpenTime)
			{
				this.m_sGmtDate = "";
				this.m_iOpenTime.Clear();
				this.m_iCloseTime.Clear();
				this.m_bNewFormatOCT = false;
				this.m_iNewFormatOCT = 0;
				this.m_iOpenTimeSpe.Clear();
				this.m_iCloseTimeSpe.Clear();
				this.todayDataList.Clear();
				this.todayDataList2.Clear();
				if (string.IsNullOrWhiteSpace(this.m_NewFormatOCT))
				{
					// The old format is "HH?MM~HH?MM" sessions separated by ';'. Characters 0-1
					// are the hour and the text from index 3 is the minute, so "08:45~13:45" adds
					// 84500 and 134500. Sessions that do not have exactly one '~' are skipped.
					string[] sessions = this.m_openclose.Split(new char[]
					{
						';'
					});
					for (int i = 0; i < sessions.Length; i++)
					{
						string session = sessions[i];
						string[] openClose = session.Split(new char[]
						{
							'~'
						});
						if (openClose.Length == 2)
						{
							int otime = int.Parse(openClose[0].Substring(0, 2)) * 10000 + int.Parse(openClose[0].Substring(3)) * 100;
							this.m_iOpenTime.Add(otime);
							int ctime = int.Parse(openClose[1].Substring(0, 2)) * 10000 + int.Parse(openClose[1].Substring(3)) * 100;
							this.m_iCloseTime.Add(ctime);
						}
					}
				}
				else
				{
					// The new format needs exactly two '|' parts: the regular sessions, then
					// special sessions and a number joined by ':'. The special part is used only
					// if the text after ':' is non-blank.
					string[] oct_listpre = this.m_NewFormatOCT.Split(new char[]
					{
						'|'
					});
					if (oct_listpre.Length == 2)
					{
						string[] sessions = oct_listpre[0].Split(new char[]
						{
							';'
						});
						for (int i = 0; i < sessions.Length; i++)
						{
							string session = sessions[i];
							string[] ss = session.Split(new char[]
							{
								'~'
							});
							if (ss.Length == 2)
							{
								int otime = int.Parse(ss[0].Substring(0, 2)) * 10000 + int.Parse(ss[0].Substring(3)) * 100;
								this.m_iOpenTime.Add(otime);
								int ctime = int.Parse(ss[1].Substring(0, 2)) * 10000 + int.Parse(ss[1].Substring(3)) * 100;
								this.m_iCloseTime.Add(ctime);
							}
						}
						string[] oct_listpost = oct_listpre[1].Split(new char[]
						{
							':'
						});
						if (oct_listpost.Length == 2 && !string.IsNullOrWhiteSpace(oct_listpost[1]))
						{
							this.m_bNewFormatOCT = true;
							this.m_iNewFormatOCT = int.Parse(oct_listpost[1]);
							string[] specialSessions = oct_listpost[0].Split(new char[]
							{
								';'
							});
							for (int i = 0; i < specialSessions.Length; i++)
							{
								string specialSession = specialSessions[i];
								string[] ss = specialSession.Split(new char[]
								{
									'~'
								});
								if (ss.Length == 2)
								{
									int otime = int.Parse(ss[0].Substring(0, 2)) * 10000 + int.Parse(ss[0].Substring(3)) * 100;
									this.m_iOpenTimeSpe.Add(otime);
									int ctime = int.Parse(ss[1].Substring(0, 2)) * 10000 + int.Parse(ss[1].Substring(3)) * 100;
									this.m_iCloseTimeSpe.Add(ctime);
								}
							}
							// The number is kept in 0..6. If the first special session opens at
							// 160000 or later, it moves up one: 6 becomes 0.
							if (this.m_iOpenTimeSpe.Count > 0 && this.m_iOpenTimeSpe.First<int>() >= 160000)
							{
								this.m_iNewFormatOCT = (this.m_iNewFormatOCT + 1) % 7;
							}
							else
							{
								this.m_iNewFormatOCT = this.m_iNewFormatOCT % 7;
							}
						}
					}
				}
			}
			string stick;
			// A tick below 0.0001 would print in exponent form, so it is forced to six fixed
			// decimals before the digits are counted.
			if (this.m_tick < 0.0001)
			{
				stick = Math.Round(this.m_tick, 6).ToString("F6");
			}
			else
			{
				stick = Math.Round(this.m_tick, 6).ToString();
			}
			this.TC_setDecimalCnt(stick);
		}

		/// <summary>
		/// Counts the digits after the first '.', so "0.25" gives 2 and "1" gives 0. Only ChartType
		/// 0 Background or KBar charts on row 0 get the new count and a redrawn scale. The mutex is
		/// taken and released inside the same dispatcher delegate, as a Mutex needs, and it is
		/// released even when the body throws.
		/// </summary>
		public void TC_setDecimalCnt(string stick)
		{
			this.s_decimal = stick;
			this.m_DecimalCnt = 0;
			if (stick.IndexOf(".") != -1)
			{
				this.m_DecimalCnt = stick.Length - stick.IndexOf(".") - 1;
			}
			Parallel.ForEach<BaseControl>(this.techList, delegate(BaseControl tech)
			{
				tech.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
				{
					if (tech.ChartType == 0 && (tech is Components.Base.Background || tech is KBar))
					{
						tech.m_quoteData.WaitOne();
						try
						{
							int row = tech.TC_row;
							if (row == 0)
							{
								tech.DecimalCnt = this.m_DecimalCnt;
								tech.TC_ScaleInterface.TC_Decimal = this.m_DecimalCnt;
								double MaxVal = this.TC_GetScaleMax(row);
								double dmin = this.TC_GetScaleMin(row);
								tech.TC_ScaleInterface.TC_DrawScale(MaxVal, dmin, tech.TC_ScaleInterface.TC_ScaleCount);
							}
						}
						catch (Exception ex)
						{
							this.SystemLogger(LogStatus.Error, this, new string[]
							{
								ex.StackTrace
							});
						}
						tech.m_quoteData.ReleaseMutex();
					}
				}));
			});
		}

		/// <summary>
		/// Returns one shared property object per key within the m_GlogbalBindingName group, and
		/// creates the group on first use. An existing key returns its stored object, and type and
		/// value are ignored. A new key is parsed from value according to type; a bad value throws,
		/// and an unhandled type returns null without storing anything.
		/// </summary>
		public object TC_getGlobalBinding(GlobalSettingType type, string skey, string value)
		{
			Dictionary<string, object> dict = null;
			if (!mapGlobalBinding.ContainsKey(this.m_GlogbalBindingName))
			{
				dict = new Dictionary<string, object>();
				mapGlobalBinding.Add(this.m_GlogbalBindingName, dict);
			}
			else
			{
				dict = mapGlobalBinding[this.m_GlogbalBindingName];
			}
			if (!dict.ContainsKey(skey))
			{
				if (type == GlobalSettingType.BrushProperty)
				{
					BaseProperty<Brush> bbrush = new BaseProperty<Brush>(new BrushConverter().ConvertFromString(value) as Brush);
					dict.Add(skey, bbrush);
					return bbrush;
				}
				if (type == GlobalSettingType.IntegerProperty)
				{
					BaseProperty<int> bint = new BaseProperty<int>(int.Parse(value));
					dict.Add(skey, bint);
					return bint;
				}
				if (type == GlobalSettingType.BooleanProperty)
				{
					BaseProperty<bool> bbool = new BaseProperty<bool>(Convert.ToBoolean(value));
					dict.Add(skey, bbool);
					return bbool;
				}
			}
			else
			{
				return dict[skey];
			}
			return null;
		}
	}
}
