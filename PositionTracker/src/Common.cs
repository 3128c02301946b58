/*
 * Keeps static state for the position views that the whole process shares: position collections,
 * group and symbol maps, fraction digit counts, current and previous multipliers for Delta, Gamma,
 * Theta, Vega and Rho, filters and init flags. Two exporters write a DataGrid to a CSV file chosen
 * through a save dialog. One reads bound properties in on-screen column order; the other reads
 * rendered cell text. A prefix filter narrows position lists by the shared symbols list in
 * parallel. One shared MediaPlayer plays or stops an alert sound keyed by a string, and a monitor
 * helper picks a readable text colour and may trigger that sound.
 */
using I4Framework;
using static I4Framework.Define;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;

namespace PositionTracker
{
	public class Common
	{
		public static ObservableCollection<PositionData> positionDataList = new ObservableCollection<PositionData>();

		public static ObservableCollection<PositionData> mutilpositionDataList = new ObservableCollection<PositionData>();

		public static ObservableCollection<PositionData> DetailDataList = null;

		public static ConcurrentDictionary<string, List<string>> accountGroupDetail = new ConcurrentDictionary<string, List<string>>();

		public static ObservableCollection<CalMember> CalList = new ObservableCollection<CalMember>();

		public static Dictionary<string, string> BrokerGroup = new Dictionary<string, string>();

		public static Dictionary<string, List<string>> accountGroupDetails = new Dictionary<string, List<string>>();

		public static Dictionary<string, List<string>> InvestGroupSymbols = new Dictionary<string, List<string>>();

		public static Dictionary<string, decimal> PointValues = new Dictionary<string, decimal>();

		public static List<string> AllGSymbol = new List<string>();

		public static int frac_Delta = 4;

		public static int frac_Gamma = 4;

		public static int frac_Theta = 4;

		public static int frac_Vega = 4;

		public static int frac_Rho = 4;

		public static int frac_IV = 2;

		public static string strSelectedAccount;

		/// <summary>
		/// Read once, during static initialization, from the framework's common properties.
		/// </summary>
		public static string AppExtendedResources = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();

		public static decimal Multi_Delta = 1m;

		public static decimal Multi_Gamma = 1m;

		public static decimal Multi_Theta = 1m;

		public static decimal Multi_Vega = 1m;

		public static decimal Multi_Rho = 1m;

		public static decimal OldMulti_Delta = 1m;

		public static decimal OldMulti_Gamma = 1m;

		public static decimal OldMulti_Theta = 1m;

		public static decimal OldMulti_Vega = 1m;

		public static decimal OldMulti_Rho = 1m;

		public static string alltitle;

		public static string nontitle;

		public static List<string> AccFilterList = new List<string>();

		public static CombinClassification ClassFilter = CombinClassification.Non;

		public static string Condition = "";

		public static object detaillockobj = new object();

		private static List<PositionData> subpositiondList = new List<PositionData>();

		private static CombinClassification condi = CombinClassification.Non;

		private static List<string> changenamelist = new List<string>();

		private static List<PositionData> tempallposition = new List<PositionData>();

		private static Thread Calparathread = null;

		public static List<PositionData> ZeroPosition = new List<PositionData>();

		public static Dictionary<string, List<string>> UnderlyingMap = new Dictionary<string, List<string>>();

		public static List<string> Acclist;

		public static List<string> symbols;

		public static bool IsNoAdd = true;

		public static string ACC = "";

		public static bool RTIsinit = true;

		public static bool CTIsinit = true;

		public static bool Detail_int = true;

		public static bool Total_int = true;

		public static bool RTotal_int = true;

		/// <summary>
		/// Fixed at static initialization; PlaySound opens this file the first time it plays.
		/// </summary>
		public static string wavepath = Prop.AppDictionariesAPath + "Images\\2737.wav";

		public static int ShowDigitLength = 0;

		/// <summary>
		/// Key of the sound now playing, or "Non" when idle; a stop request only acts when it
		/// carries this same key.
		/// </summary>
		public static string wavestring = "Non";

		/// <summary>
		/// One player for all calls; it also serves as the lock object around sound state.
		/// </summary>
		private static MediaPlayer mediaPlayer = new MediaPlayer();

		/// <summary>
		/// True from the start of a play until it ends or is stopped; while true, a new play
		/// request does not restart the sound.
		/// </summary>
		private static bool isopen = false;

		/// <summary>
		/// Rows are built in parallel with the grid items; rows[k] holds the CSV line for
		/// dataGrid.Items[k], and rows left empty are never written.
		/// </summary>
		public static void ExportCsv(DataGrid dataGrid, string name)
		{
			try
			{
				// Built column by column in the same order as the row text, so header and fields
				// line up.
				string headerLine = "";
				List<string> rows = new List<string>();
				// One empty slot per grid item, so rows[k] can be appended to as each column is
				// processed.
				for (int i = 0; i < dataGrid.Items.Count; i++)
				{
					string emptyRow = "";
					rows.Add(emptyRow);
				}
				Func.SystemLogger(LogStatus.Warn, null, "ExportCsv:" + name);
				bool anyColumnWritten = false;
				// The outer loop walks display positions and the inner loop looks for the column
				// shown at position j, so the CSV follows on-screen order rather than declaration
				// order.
				for (int j = 0; j < dataGrid.Columns.Count; j++)
				{
					foreach (object column in dataGrid.Columns)
					{
						if (column is DataGridTextColumn dataGridTextColumn)
						{
							if (dataGridTextColumn.Visibility != Visibility.Visible || dataGridTextColumn.DisplayIndex != j)
							{
								continue;
							}
							if (dataGridTextColumn.Header == null)
							{
								Func.SystemLogger(LogStatus.Warn, null, $"Header null:{j}");
								// Keeps scanning other columns for this display position instead
								// of breaking.
								continue;
							}
							else
							{
								// A text column with an empty header adds nothing, not even a
								// separator.
								if (string.IsNullOrEmpty(dataGridTextColumn.Header.ToString()))
								{
									continue;
								}
								for (int k = 0; k < dataGrid.Items.Count; k++)
								{
									PositionData positionData = dataGrid.Items[k] as PositionData;
									if (positionData == null)
									{
										Func.SystemLogger(LogStatus.Warn, null, $"data null:{k}");
									}
									else
									{
										// Hidden items never receive text, so their rows stay
										// empty and are skipped when writing.
										if (!positionData.IsVisibility)
										{
											continue;
										}
										string value = rows[k];
										// Group rows get their name in the first written column
										// and only a separator for each later one. With three
										// written columns a group row reads "Name,,".
										if (positionData.IsGroup)
										{
											if (anyColumnWritten)
											{
												value += ",";
											}
											else
											{
												value = positionData.GroupName;
											}
											rows[k] = value;
											continue;
										}
										// A separator precedes every field except those in the
										// first written column.
										if (anyColumnWritten)
										{
											value += ",";
										}
										if (dataGridTextColumn.Binding is Binding binding && binding.Path != null && positionData != null)
										{
											string propertyName = binding.Path.Path;
                                            object cellValue = positionData.GetType().GetProperty(propertyName).GetValue(positionData, null);
											if (cellValue != null)
											{
												// Commas are stripped so the value stays one CSV
												// field, e.g. 1,234.5 becomes 1234.5.
												value += cellValue.ToString().Replace(",", "");
											}
											else
											{
												value = value ?? "";
											}
										}
										else if (dataGridTextColumn.Binding is MultiBinding multiBinding)
										{
											// For a multi-binding only the first inner binding
											// supplies the value.
											Binding firstBinding = multiBinding.Bindings[0] as Binding;
											if (firstBinding != null && firstBinding.Path != null && positionData != null)
											{
												string propertyName = firstBinding.Path.Path;
                                                object cellValue = positionData.GetType().GetProperty(propertyName).GetValue(positionData, null);
												if (cellValue != null)
												{
													value += cellValue.ToString().Replace(",", "");
												}
												else
												{
													value = value ?? "";
												}
											}
										}
										else
										{
											// Other binding kinds leave the field empty; only the
											// separator was added.
											value = value ?? "";
										}
										rows[k] = value;
									}
								}
								// The flag flips only after every row has been filled for this
								// column, so the first column's fields have no leading comma.
								if (anyColumnWritten)
								{
									headerLine += ",";
								}
								else
								{
									anyColumnWritten = true;
								}
								headerLine += dataGridTextColumn.Header?.ToString();
							}
							// Reached only for a column with a non-empty header; the null and
							// empty header cases continue to later columns at the same position.
							break;
						}
						// Template columns add their header, which may be empty, and an empty
						// field to each visible row, group rows included.
						if (column is DataGridTemplateColumn dataGridTemplateColumn && dataGridTemplateColumn.Visibility == Visibility.Visible && dataGridTemplateColumn.DisplayIndex == j)
						{
							if (anyColumnWritten)
							{
								headerLine += ",";
							}
							headerLine += dataGridTemplateColumn.Header?.ToString();
							for (int l = 0; l < dataGrid.Items.Count; l++)
							{
								if (!(dataGrid.Items[l] is PositionData pd) || !pd.IsVisibility)
								{
									continue;
								}
								string row = rows[l];
								if (anyColumnWritten)
								{
									row += ",";
								}
								rows[l] = row;
							}
							anyColumnWritten = true;
							break;
						}
					}
				}
				SaveFileDialog saveFileDialog = new SaveFileDialog();
				saveFileDialog.Filter = "CSV File|*.csv";
				saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				saveFileDialog.Title = Func.GetResource("TradeReport.k62", "Export CSV").ToString();
				saveFileDialog.FileName = name + ".csv";
				// Cancelling the dialog ends the export without writing anything.
				if (saveFileDialog.ShowDialog() != true)
				{
					return;
				}
				string fileName = "";
				if (saveFileDialog.FileName != "")
				{
					fileName = saveFileDialog.FileName;
				}
				else
				{
					return;
				}
				try
				{
					// FileMode.Create replaces an existing file; the header line is written even
					// when no row follows.
					StreamWriter streamWriter = new StreamWriter(new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite), System.Text.Encoding.UTF8);
					streamWriter.WriteLine(headerLine);
					for (int m = 0; m < rows.Count; m++)
					{
						// Rows left empty come from items that are not PositionData or are not
						// visible.
						if (!string.IsNullOrEmpty(rows[m]))
						{
							streamWriter.WriteLine(rows[m]);
						}
					}
					streamWriter.Close();
				}
				catch (Exception ex)
				{
					// Write errors are shown to the user; errors earlier in the export are only
					// logged by the outer catch.
					MessageBox.Show(ex.Message);
				}
			}
			catch (Exception ex)
			{
				PositionTrackerModule.WriteLog("[PositionTracker][ExportCsv][ERROR] :" + ex?.ToString(), (int)NLoggerLevel.Error);
				Func.SystemLogger(LogStatus.Exception, null, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		public static void ExportCsvSummary(DataGrid dataGrid, string name)
		{
			try
			{
				// The header takes visible columns from index 1 onward, joined by ", ", so every
				// field after the first starts with a space.
				System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
				foreach (DataGridColumn column in dataGrid.Columns)
				{
					if (column.Visibility == Visibility.Visible && dataGrid.Columns.IndexOf(column) > 0)
					{
						if (stringBuilder.Length == 0)
						{
							stringBuilder.Append(column.Header);
						}
						else
						{
							stringBuilder.Append(string.Format(", {0}", column.Header));
						}
					}
				}
				stringBuilder.Append(Environment.NewLine);
				// Every item is cast to PositionSummary; an item of another type throws, the outer
				// catch logs it, and no file is written.
				foreach (PositionTracker.DataModels.PositionSummary item in dataGrid.Items)
				{
					// Row cells come from columns 1 onward; column 0 is never read for data,
					// and its header is left out as well.
					bool first = true;
					for (int i = 0; i < dataGrid.Columns.Count - 1; i++)
					{
						int columnIndex = i + 1;
						if (dataGrid.Columns[columnIndex].Visibility != Visibility.Visible)
						{
							continue;
						}
						// GetCellContent can return null for a row whose container has not been
						// generated; scrolling the cell into view and asking again creates it.
						TextBlock textBlock = dataGrid.Columns[columnIndex].GetCellContent(item) as TextBlock;
						if (textBlock == null)
						{
							dataGrid.ScrollIntoView(item, dataGrid.Columns[columnIndex]);
							textBlock = (dataGrid.Columns[columnIndex].GetCellContent(item) as TextBlock);
						}
						string cellText = "";
						if (textBlock != null)
						{
							cellText = textBlock.Text;
							if (cellText.IndexOf(',') >= 0)
							{
								cellText = textBlock.Text.Replace(",", "");
							}
						}
						else if (dataGrid.Columns[columnIndex] is DataGridTextColumn dataGridTextColumn && dataGridTextColumn.Binding is Binding binding && binding.Path != null)
						{
							string propertyName = binding.Path.Path;
                            object value = item.GetType().GetProperty(propertyName).GetValue(item, null);
							if (value != null)
							{
								cellText = value.ToString().Replace(",", "");
							}
						}
						if (first)
						{
							stringBuilder.Append(cellText);
							first = false;
						}
						else
						{
							stringBuilder.Append($", {cellText}");
						}
					}
					stringBuilder.Append(Environment.NewLine);
				}
				SaveFileDialog saveFileDialog = new SaveFileDialog
				{
					Filter = "CSV File|*.csv",
					InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
					Title = Func.GetResource("TradeReport.k62", "Export CSV").ToString(),
					FileName = name + ".csv"
				};
				// Writes only when the dialog is confirmed with a file name; WriteAllText replaces
				// any existing file.
				if (saveFileDialog.ShowDialog() == true && saveFileDialog.FileName != "")
				{
					File.WriteAllText(saveFileDialog.FileName, stringBuilder.ToString(), System.Text.Encoding.UTF8);
				}
			}
			catch (Exception ex)
			{
				PositionTrackerModule.WriteLog("[PositionTracker][ExportCsv][ERROR] :" + ex?.ToString(), (int)NLoggerLevel.Error);
				Func.SystemLogger(LogStatus.Exception, null, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Scales para by oqty/qty, e.g. para 10, oqty 3, qty 6 gives 10*3/6 = 5. A qty of 0
		/// returns 0 instead of dividing.
		/// </summary>
		private static decimal getytpositionpara(decimal para, int qty, int oqty)
		{
			try
			{
				if (qty != 0)
				{
					// Multiplies before dividing, in decimal; an overflow is caught and para is
					// returned unchanged.
					return para * oqty / qty;
				}
				return decimal.Zero;
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.Exception, null, ex.Message + Environment.NewLine + ex.StackTrace);
				return para;
			}
		}

		/// <summary>
		/// Appends the positions whose Symbol starts with a prefix from symbols to result. A null
		/// symbols list passes every position through, and an empty one matches none.
		/// </summary>
		private static void Getsymbols(List<PositionData> list, List<PositionData> result)
		{
			List<string> prefixes = symbols;
			if (prefixes == null)
			{
				result.AddRange(list);
				return;
			}
			bool isall = false;
			// With "ALL", prefixes come from AllGSymbol, and symbols starting with TC.O. or TC.F.
			// also match. That check runs inside the prefix loop, so it only applies when
			// AllGSymbol has at least one entry.
			if (symbols.Contains("ALL"))
			{
				prefixes = AllGSymbol;
				isall = true;
			}
			// The positions are tested in parallel, so result order does not follow input order.
			list.AsParallel().ForAll(delegate (PositionData pd)
			{
				bool matched = false;
				foreach (string prefix in prefixes)
				{
					if (isall)
					{
						if (pd.Symbol.StartsWith("TC.O.") || pd.Symbol.StartsWith("TC.F."))
						{
							matched = true;
							break;
						}
						if (pd.Symbol.StartsWith(prefix))
						{
							matched = true;
							break;
						}
					}
					else if (pd.Symbol.StartsWith(prefix))
					{
						matched = true;
						break;
					}
				}
				// Serializes adds to the shared result list.
				lock (result)
				{
					if (matched)
					{
						result.Add(pd);
					}
				}
			});
		}

		/// <summary>
		/// Resets state to idle when playback finishes and unsubscribes itself, so it does not fire
		/// again for the next play until re-added.
		/// </summary>
		private static void Media_Ended(object sender, EventArgs e)
		{
			lock (mediaPlayer)
			{
				mediaPlayer.Stop();
				isopen = false;
				wavestring = "Non";
				mediaPlayer.MediaEnded -= Media_Ended;
			}
		}

		public static void PlaySound(string soundstring, bool isplay = true)
		{
			// A stop request for a key other than the one playing returns at once.
			if (!isplay && wavestring != soundstring)
			{
				return;
			}
			lock (mediaPlayer)
			{
				// The lock covers only queuing. The work runs later on the UI dispatcher at
				// background priority, where isopen and wavestring are checked again.
				Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)delegate
				{
					try
					{
						if (isplay)
						{
							// HasAudio true means the file is already open. It replays only if
							// nothing is playing, so a request made while sounding is ignored and
							// its key is not recorded.
							if (mediaPlayer.HasAudio)
							{
								if (!isopen)
								{
									isopen = true;
									mediaPlayer.Play();
									mediaPlayer.MediaEnded += Media_Ended;
									wavestring = soundstring;
								}
							}
							else
							{
								// First play: opens the file at wavepath and starts it under the
								// requested key.
								isopen = true;
								mediaPlayer.Open(new Uri(wavepath));
								mediaPlayer.Play();
								mediaPlayer.MediaEnded += Media_Ended;
								wavestring = soundstring;
							}
						}
						else if (wavestring == soundstring)
						{
							// Stops only if the requested key is still the current one when the
							// dispatcher runs this.
							mediaPlayer.Stop();
							isopen = false;
							wavestring = "Non";
						}
					}
					catch (Exception ex)
					{
						Func.SystemLogger(LogStatus.Exception, null, "PlaySound " + ex.Message + Environment.NewLine + ex.StackTrace);
					}
				});
			}
		}

        /// <summary>
        /// When colour monitoring is on, it uses monitorcolor as the background and picks black or
        /// white text by brightness, 0.299 R + 0.587 G + 0.114 B. Yellow (255,255,0) gives 225.9,
        /// which is at least 192, so black; pure red gives 76.2, so white.
        /// </summary>
        private static void monitortotal(string monitorstring, ref SolidColorBrush Foreground, ref System.Windows.Media.SolidColorBrush Background, System.Windows.Media.SolidColorBrush monitorcolor, bool isplaymusic, bool iscolormonitor)
        {
            if (iscolormonitor)
            {
                Background = monitorcolor;
                if (((double)Background.Color.R) * 0.299 + ((double)Background.Color.G) * 0.587 + ((double)Background.Color.B) * 0.114 >= 192.0)
                {
                    Foreground = new SolidColorBrush
                    {
                        Color = System.Windows.Media.Colors.Black
                    };
                }
                else
                {
                    Foreground = new SolidColorBrush
                    {
                        Color = System.Windows.Media.Colors.White
                    };
                }
            }
            if (isplaymusic)
            {
                // Plays under monitorstring as the key, so a later stop request with the same
                // string ends it.
                PlaySound(monitorstring);
            }
        }
    }
}
