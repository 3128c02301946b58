/*
 * Keeps the position grid, its group header rows, the subtitle summaries and the month greek
 * summaries in step with incoming position data. DoFilterAccount turns the selected account filter
 * into account IDs, fills month greek totals for the selected section and wakes the month-greek,
 * risk and subtotal work. DoUpdateContractSummary drains DataUpdateQueue, snapshots
 * _mapPositionData under its lock, updates known rows and inserts new positions and their group
 * headers into PositionLists through the UI dispatcher. DoExpand shows or hides a group's children
 * when its header is toggled, and SaveRTMonitor stores monitor settings in UserSetting.ini.
 * Background workers follow one pattern: enqueue a request, then start the worker on first use or
 * resume it afterwards.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PositionTracker.DataModels;
using PositionTracker.Views;
using Prism.Mvvm;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Xml.Serialization;
using TCoreAPI;
using System.Windows.Forms;
using I4Framework;

namespace PositionTracker.ViewModels
{
	public partial class PositionTrackerViewModel : BindableBase
	{
		/// <summary>
		/// Rebuilds FilterAccount from the view's account list, then refreshes the month greek rows
		/// for the currently selected subtitle section and queues month greek, risk and subtotal
		/// recalculation. Any exception is logged and the remaining steps are skipped.
		/// </summary>
		public void DoFilterAccount()
		{
			try
			{
				List<string> filterAccounts = new List<string>();
				foreach (var account in view.list_filter_account)
				{
					if (account.IsNullOrEmpty())
					{
						PositionTrackerModule.WriteLog("[DoFilterAccount] :" + account, (int)Define.LogStatus.Error);
						continue;
					}

					// Keeps the text after the first hyphen, so "A-12345" gives "12345"; with no
					// hyphen IndexOf returns -1, the start index becomes 0 and the whole string is
					// kept.
					string convertedAccount = account.Substring(account.IndexOf("-") + 1);
					if (!convertedAccount.IsNullOrEmpty())
					{
						filterAccounts.Add(convertedAccount);
					}
					PositionTrackerModule.WriteLog("[DoFilterAccount] :" + account + ", "+ convertedAccount);
				}
				// The list is replaced as a whole; DoUpdateContractSummary checks for an empty
				// list before recomputing group header visibility.
				FilterAccount = filterAccounts;
				// A missing selection means "ALL"; a group summary contributes its Section, while
				// a non-group summary contributes its GroupName instead.
				string sec = "";
				if (SubTitleSelectedSummary == null) sec = "ALL";
				else
				{
					sec = SubTitleSelectedSummary.Section;
					if (!SubTitleSelectedSummary.IsGroup)
					{
						sec = SubTitleSelectedSummary.GroupName;
					}
				}
				// Maps each month listed for the section back to that section. A month must appear
				// once in the list, because Add throws on a duplicate key and the catch below
				// would then skip the rest of the method.
				Dictionary<string, string> dicMonGreek = new Dictionary<string, string>();
				if (sec != null && _mapMonList.ContainsKey(sec))
				{
					foreach (var mon in _mapMonList[sec])
					{
						dicMonGreek.Add(mon, sec);
					}
				}

				// One accumulator is shared by every setMonthData call below, so the per-month
				// rows and the "Total" rows all feed from and into the same object.
				SumPosGreeks retPstGk = new SumPosGreeks();
				string strUnderLying = null;

				foreach (var mG in dicMonGreek)
				{
					// The underlying is looked up once, from the first month; every entry carries
					// the same section, so later months would give the same value.
					if (strUnderLying.IsNullOrEmpty())
					{
						strUnderLying = PositionTrackerModule._mapUnderlying[mG.Value];
					}
					if (retPstGk != null)
					{
						// Each month has Day, Position and Total rows; FirstOrDefault yields null
						// when a row is absent and that null is passed on to setMonthData.
						var pSummary = MonthGreekSummaries.FirstOrDefault(p => (p.Security == mG.Key && p.Section == "Day"));
						setMonthData(pSummary, retPstGk, 2);

						var cpSummary = MonthGreekSummaries.FirstOrDefault(p => (p.Security == mG.Key && p.Section == "Position"));
						setMonthData(cpSummary, retPstGk, 3);

						var tSummary = MonthGreekSummaries.FirstOrDefault(p => (p.Security == mG.Key && p.Section == "Total"));
						setMonthData(tSummary, retPstGk, 1);
					}
				}

				// The "Total" rows are filled only when the section has at least one month and a
				// non-empty underlying mapping.
				if (!strUnderLying.IsNullOrEmpty())
				{
					var tSummary = MonthGreekSummaries.FirstOrDefault(p => (p.Security == "Total" && p.Section == "Sum"));
					setMonthData(tSummary, retPstGk, 1);

					var pSummary = MonthGreekSummaries.FirstOrDefault(p => (p.Security == "Total" && p.Section == "Day"));
					setMonthData(pSummary, retPstGk, 2);

					var cpSummary = MonthGreekSummaries.FirstOrDefault(p => (p.Security == "Total" && p.Section == "Position"));
					setMonthData(cpSummary, retPstGk, 3);
				}

				// The month dictionary is handed to the month greek worker; an empty dictionary is
				// enqueued when the section has no month list.
				UpdateMonthGreeksQueue.Enqueue(dicMonGreek);
				if (monthGreeks_Update == null)
				{
					monthGreeks_Update = new MonthGreeks_Update(this);
					monthGreeks_Update.Start();
				}
				else
				{
					monthGreeks_Update.Resume();
				}
				AddUpdateRiskRiskQueue();
				AddCalcSubTotalQueue(2);
			}
			catch (Exception ex)
			{ 
				PositionTrackerModule.WriteLog("[PositionTracker][DoFilterAccount][ERROR] :" + ex, (int)Define.LogStatus.Error);
				Logger.Exception(this, ex);
			}
		}

		/// <summary>
		/// Runs one refresh pass; DataUpdateQueue entries only signal that data changed, and their
		/// contents are thrown away. The fixed pause comes before the queue check on every call.
		/// </summary>
		private void DoUpdateContractSummary()
		{
			Thread.Sleep(500);

			try
			{
				if (DataUpdateQueue.Count > 0)
				{
					try
					{
						// In the All view every tracked row's visibility is recomputed, except
						// rows whose group header is collapsed, which keep their current state.
						// Group headers are recomputed only while no account filter is set.
						if (view.m_PositionType == PositionTrackerView.PositionType.All)
						{
							foreach (PositionData pData in _positionList)
							{
								bool bProc = true;
								PositionData déplié = PositionLists.FirstOrDefault(p => p.GroupName == pData.GroupName && p.IsGroup);
								if (déplié != null)
								{
									if (!déplié.IsExpanded)
										bProc = false;
								}
								if (bProc)
								{
									if (pData.IsGroup)
									{
										if (FilterAccount.Count == 0)
											pData.IsVisibility = FilterPositionBySubTotal(pData, "");
									}
									else
										pData.IsVisibility = DataFilter(pData) && FilterPositionBySubTotal(pData, "");
								}
							}
						}
					}
					catch { }

					string result;
					// Draining the queue collapses any number of pending signals into this single
					// pass.
					while (DataUpdateQueue.TryDequeue(out result)) { }

					List<PositionData> posData = null;
					// The copy is taken under the lock so the loop below works on a snapshot while
					// other threads keep writing the map.
					lock (_mapPositionData)
					{
						if (_mapPositionData.Count > 0)
							posData = _mapPositionData.Values.ToList();
					}

					if (posData != null)
					{
						// waitInsert collects the new positions per GroupName; waitInsertPD holds
						// only the group headers created during this pass.
						Dictionary<string, List<PositionData>> waitInsert = new Dictionary<string, List<PositionData>>();
						 Dictionary<string, PositionData> waitInsertPD = new Dictionary<string, PositionData>();
						foreach (PositionData pos in posData)
						{
							try
							{
								string key = pos.PositionKey;
								lock (_mapPositionKey)
								{
									{
										bool isShow = false;
										if (DataFilter(pos))
										{
											// With no selection or "ALL" every filtered row shows.
											// In single mode Month and Product must match;
											// otherwise a group selection matches GroupName, and a
											// non-group selection must match Month, Product and
											// SymbolType. A collapsed group header then hides the
											// row regardless.
											if ((SubTitleSelectedSummary != null) && (SubTitleSelectedSummary.Section != "ALL"))
											{
												if (_isSingle)
												{
													if (SubTitleSelectedSummary.Section == pos.Month && SubTitleSelectedSummary.Security == pos.Product)
													{
														isShow = true;
													}
												}
												else
												{
													if (SubTitleSelectedSummary.Section == pos.GroupName && SubTitleSelectedSummary.IsGroup)
													{
														isShow = true;
													}
													else if (!SubTitleSelectedSummary.IsGroup && SubTitleSelectedSummary.Section == pos.Month
															 && SubTitleSelectedSummary.Security == pos.Product && SubTitleSelectedSummary.SymbolType == pos.SymbolType)
													{
														isShow = true;
													}
												}
											}
											else
											{
												isShow = true;
											}

											var contractDéplié = PositionLists.FirstOrDefault(p => p.GroupName == pos.GroupName && p.IsGroup);
											if (contractDéplié != null)
											{
												if (!contractDéplié.IsExpanded)
													isShow = false;
											}
										}
										pos.IsVisibility = isShow;

										// A known key updates the row already displayed, or the
										// tracked copy when it is not in PositionLists; the
										// incoming object itself is not stored.
										if (_mapPositionKey.ContainsKey(key))
										{
											var pInList = PositionLists.FirstOrDefault(p => p.PositionKey == key);
											if (pInList != null)
											{
												// Logs only when the long or short quantity changed,
												// so price-only updates stay out of the log.
												if (pInList.SumLongQty != pos.SumLongQty || pInList.SumShortQty != pos.SumShortQty)
												{
													PositionTrackerModule.WriteLog("[DoUpdateContractSummary] update Position... Symbol=" + pos.Symbol + " AccountID=" + pos.AccountID +  " GroupName=" + pos.GroupName + " SumLongQty=" + pos.SumLongQty + " SumShortQty=" + pos.SumShortQty, (int)Define.LogStatus.Info);
												}

												pInList.Update(pos, m_dicAccountMarketPremium);
											}
											else
											{
												pInList = _postrackList.FirstOrDefault(p => p.PositionKey == key);
												if (pInList != null)
													pInList.Update(pos, m_dicAccountMarketPremium);
											}

											pInList.IsVisibility = pos.IsVisibility;
										}
										else
										{
											Logger.Debug(this, "[DoUpdateContractSummary] new Position... Symbol=" + pos.Symbol + " AccountID=" + pos.AccountID +  " GroupName=" + pos.GroupName + " SumLongQty=" + pos.SumLongQty + " SumShortQty=" + pos.SumShortQty);

											// An unseen key is registered and this incoming object
											// becomes the tracked instance for it.
											_mapPositionKey[key] = key;

											pos.ViewModel = this;
											_postrackList.Add(pos);

											// 加入未顯示的群組
											List<PositionData> list = null;
											if (waitInsert.ContainsKey(pos.GroupName))
												list = waitInsert[pos.GroupName];
											else
											{
												list = new List<PositionData>();
												waitInsert.Add(pos.GroupName, list);
											}
											if (list != null)
											{
												list.Add(pos);
												Logger.Debug(this, "[DoUpdateContractSummary] new Position... add to mapWaitAddList Symbol=" + pos.Symbol + " AccountID=" + pos.AccountID +  " GroupName=" + pos.GroupName + " SumLongQty=" + pos.SumLongQty + " SumShortQty=" + pos.SumShortQty);
											}

											// A header is created once per GroupName; it starts
											// expanded so the insertion loop below places its
											// children.
											PositionData pGroup = _groupList.FirstOrDefault(p => p.GroupName == pos.GroupName);
											if (pGroup == null)
											{
												pGroup = new PositionData();
												pGroup.GroupName = pos.GroupName;
												pGroup.SortString = pos.GroupName;
												pGroup.IsGroup = true;
												pGroup.ChidlRows = 0;
												pGroup.IsExpanded = true;
												pGroup.ViewModel = this;
												_groupList.Add(pGroup);
												waitInsertPD.Add(pos.GroupName, pGroup);
											}
										}
									}
								}
							}
							catch (Exception ex)
							{
								PositionTrackerModule.WriteLog(ex.Message + Environment.NewLine + ex.StackTrace, (int)Define.LogStatus.Error);
							}
						}

						// Insert New Group to Display List
						bool needRefrashUI = false;
						bool addNewData = false;
						// Only expanded groups receive new rows. A group created in this pass gets
						// its children appended and its header inserted near them; an existing
						// group gets its children inserted right after its header.
						foreach (var pData in _groupList)
						{
							if (pData.IsExpanded)
							{
								PositionData last = null;
								List<PositionData> NewLists = null;
								if (waitInsert.ContainsKey(pData.GroupName))
								{
									NewLists = waitInsert[pData.GroupName];
									if (waitInsertPD.ContainsKey(pData.GroupName))
									{
										int nSel = this.PositionLists.Count;
										bool NewAdd = false;
										foreach (var pData2 in NewLists)
										{
											// Invoke runs the add on the UI thread and waits for
											// it, so PositionLists is changed on that thread and
											// the next step sees the row in place.
											System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
											{
												PositionLists.Add(pData2);
												addNewData = true;
											}), null);
											// Only filtered rows take part in banding: IsBlock
											// flips when the month changes, so months m1, m1, m2
											// give false, false, true.
											if (DataFilter(pData2))
											{
												if (last == null)
												{
													pData2.IsBlock = false;
												}
												else
												{
													if (last.Month == pData2.Month)
														pData2.IsBlock = last.IsBlock;
													else
														pData2.IsBlock = !last.IsBlock;
												}
												last = pData2;
												NewAdd = true;
											}
										}
										if (NewAdd)
										{
											needRefrashUI = true;
										}
										System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
										{
											// nSel is the list count captured before the
											// children were added, so nSel + 1 places the header
											// after the first new child rather than at the end.
											// With no child passing the filter the header still
											// goes in, hidden, so a later pass can show it.
											waitInsertPD[pData.GroupName].IsVisibility = NewAdd;
											PositionLists.Insert(nSel + 1, waitInsertPD[pData.GroupName]);
										}), null);

										// New children went to the end of the list, so a sort is
										// scheduled to move them into order.
										StartSortGrid(3000);
										System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
										{
											view.ResetSortHeaderStyle();
										}), null);
									}
									else
									{
										// Finds the existing header so the new children can be
										// placed directly beneath it.
										int nIdx = -1;
										string Debuggg = "";
										for (int i = 0; i < this.PositionLists.Count; i++)
										{
											PositionData p = this.PositionLists[i];
											if (p.GroupName == pData.GroupName && p.IsGroup)
											{
												Debuggg = p.GroupName;
												nIdx = i;
												break;
											}
										}
										Logger.Debug(this, "nIdx=" + nIdx + " GroupName=" + Debuggg);
										// When the header is missing, every row is logged to show
										// what the list held at that moment.
										if (nIdx == -1)
										{
											for (int i = 0; i < this.PositionLists.Count; i++)
											{
												PositionData p = this.PositionLists[i];
												Logger.Debug(this, "pGroup.GroupName=" + p.GroupName + " pGroup.IsGroup=" + p.IsGroup);
											}
										}
										if (nIdx != -1)
										{
											System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
											{
												pData.IsVisibility = true;
											}), null);

											NewLists = waitInsert[pData.GroupName];
											// Each child is inserted at nIdx + 1, so they end up
											// under the header in reverse order: children X then Y
											// give header, Y, X.
											foreach (var pData2 in NewLists)
											{
												if (pData2.GroupName == pData.GroupName)
												{
													System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
													{
														PositionLists.Insert(nIdx + 1, pData2);
													}), null);
												}
											}
										}
									}
									// ChidlRows counts every new child, filtered or not.
									pData.ChidlRows += NewLists.Count;
								}
							}
						}
						// A further sort is requested only when a new child in a new group passed
						// the filter.
						if (needRefrashUI)
						{
							StartSortGrid(3000);
						}

						if (PositionLists != null && _isLoaded)
						{
							// While a ranking list exists, each filtered position's key is marked
							// in _mapCalRank so the ranking worker recalculates it.
							foreach (var item in posData)
							{
								if (DataFilter(item))
								{
									if (DetailRankingList.Count > 0)
									{
										lock (_mapCalRank)
										{
											if (!_mapCalRank.ContainsKey(item.PositionKey))
											{
												_mapCalRank[item.PositionKey] = item.PositionKey;
											}
										}
									}
								}
							}
							// A second grouping summary request is queued here only when new rows
							// were added; a further one is queued unconditionally further down.
							if (addNewData)
							{
								UpdateGroupingSummaryQueue.Enqueue("update");
								if (groupingSummary_Update == null)
								{
									groupingSummary_Update = new GroupingSummary_Update(this);
									groupingSummary_Update.Start();
								}
								else
								{
									groupingSummary_Update.Resume();
								}
							}
							if (DetailRankingList.Count > 0)
							{
								_RankUpdate.Resume();
							}
						}
					}

					if (_isLoaded)
					{
						string strTmp = String.Format("[PositionTrack] [{0}] DoUpdate:{1}, {2}", this.GetHashCode(), PositionLists.Count, _postrackList.Count);

						// Only summaries flagged as changed are notified, and the flag is cleared
						// so the next pass skips them until they change again.
						foreach (PositionSummary p in SubTitleSummary)
						{
							if (p.isNeedUpdate)
							{
								p.NotifyUpdate(this);
								p.isNeedUpdate = false;
							}
						}
					}

					// While the month panel is visible and _isMonthGreeks is false, an empty
					// dictionary is queued to refresh the month greek rows.
					if (MonthVisibility == Visibility.Visible)
					{
						if (!_isMonthGreeks)
						{
							UpdateMonthGreeksQueue.Enqueue(new Dictionary<string, string>());
							if (monthGreeks_Update == null)
							{
								monthGreeks_Update = new MonthGreeks_Update(this);
								monthGreeks_Update.Start();
							}
							else
							{
								monthGreeks_Update.Resume();
							}
						}
					}

					UpdateGroupingSummaryQueue.Enqueue("update");
					if (groupingSummary_Update == null)
					{
						groupingSummary_Update = new GroupingSummary_Update(this);
						groupingSummary_Update.Start();
					}
					else
					{
						groupingSummary_Update.Resume();
					}

					AddCalcSubTotalQueue(1);
				}

			}
			catch (Exception ex)
			{ 
				PositionTrackerModule.logManager.Error(this, ex);
			}
		}
		/// <summary>
		/// Recomputes every subtitle summary while holding the lock on SubTitleSummary; iterating a
		/// ToList copy keeps the loop independent of changes to the collection itself.
		/// </summary>
		public void DoContractGroupingSummary2(bool bUpdate = false)
		{
			try
			{
				lock (SubTitleSummary)
				{
					foreach (PositionSummary p in SubTitleSummary.ToList())
					{
						p.SumPositions(this);
					}
				}
			}
			catch (Exception ex)
			{
				PositionTrackerModule.logManager.Error(this, ex);
			}
		}

		/// <summary>
		/// 安排點選群組時，
		/// 重新排序商品
		/// </summary>
		public void DoExpand(PositionData pos)
		{
			try
			{
				// The whole toggle runs under the lock on PositionLists, so the child lookup,
				// banding and insertion form one step for other code locking the same list.
				lock (PositionLists)
				{
					// Collects the group's children that pass DataFilter and the current
					// selection; unlike the refresh pass, SymbolType and _isSingle are not checked
					// here.
					List<PositionData> posDataList = new List<PositionData>();
					foreach (PositionData pData in _postrackList)
					{
						if (pData.GroupName == pos.GroupName && !pData.IsGroup)
						{
							if (DataFilter(pData))
							{
								if ((SubTitleSelectedSummary == null) || (SubTitleSelectedSummary.Section == "ALL") || (SubTitleSelectedSummary.IsGroup))
								{
									posDataList.Add(pData);
								}
								else if (!SubTitleSelectedSummary.IsGroup && SubTitleSelectedSummary.Section == pData.Month
											&& SubTitleSelectedSummary.Security == pData.Product)
								{
									posDataList.Add(pData);
								}
							}
						}
					}
					if (pos.IsExpanded)
					{
						int nSel = -1;
						for (int i = 0; i < this.PositionLists.Count; i++)
						{
							PositionData p = this.PositionLists[i];
							if (p.GroupName == pos.GroupName && p.IsGroup)
							{
								nSel = i;
								break;
							}
						}

						if (nSel != -1)
						{
							PositionData last = null;
							// Walks the children backwards and inserts each at nSel + 1, so they
							// end up in list order under the header. For A(m1), B(m1), C(m2): C
							// gets false, B true, A true, and the grid reads header, A, B, C. Rows
							// already present are only re-banded and made visible.
							for (int i = posDataList.Count - 1; i >= 0; i--)
							{
								PositionData pData = posDataList[i];
								if (last == null)
								{
									pData.IsBlock = false;
								}
								else
								{
									if (last.Month == pData.Month)
										pData.IsBlock = last.IsBlock;
									else
										pData.IsBlock = !last.IsBlock;
								}
								last = pData;
								pData.IsVisibility = true;
								PositionData tPos = this.PositionLists.FirstOrDefault(p => p.PositionKey == pData.PositionKey);
								if (tPos == null)
								{
									Logger.Debug(this, "4............. Insert " + pData.Symbol);
									this.PositionLists.Insert(nSel + 1, pData);
								}
							}
						}
					}
					else
					{
						// Collapsing only hides the children; they stay in PositionLists so
						// expanding again finds them and does not insert them twice.
						foreach (PositionData pData in posDataList)
						{
							pData.IsVisibility = false;
						}
					}
				}
			}
			catch (Exception ex)
			{ 
				PositionTrackerModule.logManager.Error(this, ex);
			}
		}
		#region Monitor
		/// <summary>
		/// Writes the monitor's checkbox states and colors to UserSetting.ini when isNeedSave is
		/// set, under keys scoped to view.Session.
		/// </summary>
		private void SaveRTMonitor()
		{
			if (TMonitor == null) return;
			try
			{
				List<int> Checklist = new List<int>();
				List<string> Colorlist = new List<string>();
				if (TMonitor.isNeedSave)
				{
					// The monitor is read and the file written on the UI thread; the flag is
					// cleared first, so later changes set it again for the next save.
					System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
					{
						TMonitor.isNeedSave = false;
						// The nine flags and nine colors line up by position, so flag i and color
						// i belong to the same measure; both are stored comma-joined, for example
						// "1,0,1,1,0,1,0,0,1".
						Checklist.Add(TMonitor.CDDelta == true ? 1 : 0);
						Checklist.Add(TMonitor.CDGamma == true ? 1 : 0);
						Checklist.Add(TMonitor.CDTheta == true ? 1 : 0);
						Checklist.Add(TMonitor.CDVega == true ? 1 : 0);
						Checklist.Add(TMonitor.CDRho == true ? 1 : 0);
						Checklist.Add(TMonitor.COpenPL == true ? 1 : 0);
						Checklist.Add(TMonitor.CTimeValue == true ? 1 : 0);
						Checklist.Add(TMonitor.CLongTimeValue == true ? 1 : 0);
						Checklist.Add(TMonitor.CShortTimeValue == true ? 1 : 0);

						Colorlist.Add(TMonitor.DDeltaC.Color.ToString());
						Colorlist.Add(TMonitor.DGammaC.Color.ToString());
						Colorlist.Add(TMonitor.DThetaC.Color.ToString());
						Colorlist.Add(TMonitor.DVegaC.Color.ToString());
						Colorlist.Add(TMonitor.DRhoC.Color.ToString());
						Colorlist.Add(TMonitor.OpenPLC.Color.ToString());
						Colorlist.Add(TMonitor.TimeValueC.Color.ToString());
						Colorlist.Add(TMonitor.LongTimeValueC.Color.ToString());
						Colorlist.Add(TMonitor.ShortTimeValueC.Color.ToString());

						string path = I4Framework.Prop.AppRootPath + "UserSetting.ini";
						TCoreAPI.Util.WriteString(view.Session, "PositionTracker_RTModifyCheck" , string.Join(",", Checklist.ToArray()), path, "utf-8");
						TCoreAPI.Util.WriteString(view.Session, "PositionTracker_RTModifyColor", string.Join(",", Colorlist.ToArray()), path, "utf-8");
					}), null);
				}
			}
			catch (Exception ex)
			{
				I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new String[] { ex.Message + Environment.NewLine + ex.StackTrace });
			}
		}
		#endregion
	}
}
