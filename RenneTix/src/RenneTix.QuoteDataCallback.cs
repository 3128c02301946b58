/*
 * Receives quote callbacks from the quote API and routes each one by its numeric dataType. Most
 * branches cast the payload to a COM result object and cache it in a per-type dictionary, under a
 * key built from symbol, start and end time (or a piecewise key in place of start time). They then
 * feed a small count/range descriptor, keyed by symbol, into _quoteHistoryWorkSet. The Snapshot
 * branch instead parses a JSON string, fills nested date/product dictionaries of symbols, months,
 * underlyings, hot months and per-symbol quotes and greeks, and then feeds _quoteWorkSet. Every
 * failure inside the method is caught and logged, never rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using TCQuoteWrapperAPILib;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Domains.Services.Quote;
using Prism.Events;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CommonServiceLocator;
using I4Framework;
using System.Xml.XPath;
using System.Windows.Threading;
using System.Windows;
using Puzzle.Predefine.Utilities;
using Puzzle.Predefine.Services;
using System.Net.Sockets;

namespace RenneTix
{
	public partial class RenneTix : ISymbolInfoService, IQuoteService
	{
		/// <summary>
		/// Callback entry point: dataType picks the branch, and quoteData is cast to the COM type
		/// that branch expects. Unknown dataType values fall through every branch and do nothing.
		/// </summary>
		protected void QuoteAPI_OnQuoteData(int symbolType, int dataType, object quoteData)
		{
			// Any exception lands in the catch at the end: a failed cast, int.Parse on bad text, a
			// missing JSON member or an index past the end of a split. It is logged and swallowed,
			// so the caller never sees it. Dictionary writes made before the throw are kept.
			try
			{
				#region Smile
				// Smile data is handled only while OnSmileData has a subscriber; with none, the
				// payload is dropped and nothing is cached or fed.
				if (dataType == 1000)
				{
					if (OnSmileData != null)
					{
						GeneralData obj = (GeneralData)quoteData;
						var symbol = obj.GetStringData("Symbol");
						var startTime = obj.GetValueData("StartTime");
						var endTime = obj.GetValueData("EndTime");
						// The header values describe the request range and how many string items
						// follow; Count drives the loop below.
						var count = (int)obj.GetValueData("Count");

						// The lock on the dictionary instance covers the list rebuild and the
						// feed. Other code reading dict_smile must take the same lock to avoid
						// seeing a half-filled list.
						lock (dict_smile)
						{
							SmileDataCount reqData = new SmileDataCount();
							reqData.Symbol = symbol;
							reqData.Count = count;
							reqData.StartTime = startTime;
							reqData.EndTime = endTime;

							// Cache key is symbol, start and end joined by commas; for example
							// symbol S, start 1, end 5 gives "S,1,5".
							var combineKey = $"{symbol},{startTime},{endTime}";

							if (!dict_smile.ContainsKey(combineKey))
							{
								dict_smile[combineKey] = new List<string>();
							}

							// Clearing makes a repeated response for the same key replace the
							// earlier items rather than append to them; the list instance itself
							// is kept.
							dict_smile[combineKey].Clear();

							for (int i = 0; i < count; i++)
							{
								// Each item is read as one whole string (column -1) and stored
								// unparsed.
								string info = obj.GetItemString(i, -1);
								dict_smile[combineKey].Add(info);
							}

							// With no work set the data stays cached but no one is notified, so
							// the warning is the only trace.
							if (_quoteHistoryWorkSet == null)
							{
								_logManager.Warn($"[{_shortID}] RenneTix QuoteAPI_OnQuoteData[{symbol}] fail, _quoteHistoryWorkSet is null");
							}
							else
							{
								// The context is keyed by symbol only; the range and count in
								// Value are what distinguish one request from another for the same
								// symbol.
								SmileWorkSetDataContext context = new SmileWorkSetDataContext();
								context.Key = reqData.Symbol;
								context.Value = reqData;
								_quoteHistoryWorkSet.Feed(context);
							}
						}
					}
				}


				#endregion

				#region DaySmile
				else if (dataType == 1100)
				{
					// Same flow as the Smile branch, but it uses dict_daySmile and
					// DaySmileWorkSetDataContext and is gated on OnDaySmileData.
					if (OnDaySmileData != null)
					{
						GeneralData obj = (GeneralData)quoteData;
						var symbol = obj.GetStringData("Symbol");
						var startTime = obj.GetValueData("StartTime");
						var endTime = obj.GetValueData("EndTime");
						var count = (int)obj.GetValueData("Count");

						lock (dict_daySmile)
						{
							DaySmileDataCount reqData = new DaySmileDataCount();
							reqData.Symbol = symbol;
							reqData.Count = count;
							reqData.StartTime = startTime;
							reqData.EndTime = endTime;

							// Same "symbol,start,end" key format as the Smile cache, in a separate
							// dictionary.
							var combineKey = $"{symbol},{startTime},{endTime}";

							if (!dict_daySmile.ContainsKey(combineKey))
							{
								dict_daySmile[combineKey] = new List<string>();
							}

							// Reset before refill, so a repeated response replaces the earlier
							// items.
							dict_daySmile[combineKey].Clear();

							for (int i = 0; i < count; i++)
							{
								string info = obj.GetItemString(i, -1);
								dict_daySmile[combineKey].Add(info);
							}

							if (_quoteHistoryWorkSet == null)
							{
								_logManager.Warn($"[{_shortID}] RenneTix QuoteAPI_OnQuoteData[{symbol}] fail, _quoteHistoryWorkSet is null");
							}
							else
							{
								DaySmileWorkSetDataContext context = new DaySmileWorkSetDataContext();
								context.Key = reqData.Symbol;
								context.Value = reqData;
								_quoteHistoryWorkSet.Feed(context);
							}
						}
					}
				}
				#endregion

				#region Snapshot
				else if (dataType == 900)
				{
					// The snapshot arrives as one JSON string in the first item, column 0; this
					// branch has no subscriber check before parsing.
					GeneralData obj = (GeneralData)quoteData;
					string dataJson = obj.GetItemString(0, 0);

					// Two payload shapes are accepted: a JSON object with Date and Symbol, or a
					// JSON array whose first element carries the full snapshot.
					object jsonData = JsonConvert.DeserializeObject(dataJson);
					if (jsonData != null && jsonData is JObject)
					{
						// main
						JObject jsonDataObj = jsonData as JObject;

						var date = "";
						if (jsonDataObj["Date"] != null)
						{
							date = jsonDataObj["Date"].ToString();
						}
						// Only the first 8 characters of the date are kept; a 12-character value
						// is cut to its first 8, and shorter values stay as they are.
						if (date.Length > 8)
						{
							date = date.Substring(0, 8);
						}

						var symbol = "";
						if (jsonDataObj["Symbol"] != null)
						{
							symbol = jsonDataObj["Symbol"].ToString();
						}
						var product = "";
						// The product is the third and fourth dot-separated parts; a symbol
						// A.B.C.D.E gives "C.D". Fewer than four parts leaves the product empty,
						// and nothing is fed.
						var productArr = symbol.Split('.');
						if (productArr.Length > 3)
						{
							product = productArr[2] + "." + productArr[3];
						}

						if (
							!string.IsNullOrEmpty(date)
							&& !string.IsNullOrEmpty(product)
							&& OnSnapshotSymbolList != null
							)
						{
							// The object shape only requests a symbol-list notification; it fills
							// none of the snapshot dictionaries.
							var context = new SnapshotSymbolListWorkSetDataContext() { Key = "Option", Value = Tuple.Create(product, date) };
							_quoteWorkSet.Feed(context);
						}
					}
					else if (jsonData != null)
					{
						JArray jsonDataArr = jsonData as JArray;

						if (jsonDataArr != null)
						{
							// Only element 0 is read; any further array elements are ignored.
							JObject jsonDataObj = jsonDataArr[0] as JObject;

							var date = "";
							if (jsonDataObj["date"] != null)
							{
								date = jsonDataObj["date"].ToString();
							}
							if (date.Length > 8)
							{
								date = date.Substring(0, 8);
							}
							// Without a date there is no first-level key for the dictionaries, so
							// the whole payload is skipped.
							if (string.IsNullOrEmpty(date))
							{
								return;
							}

							var product = "";
							if (jsonDataObj["symbolList"] != null)
							{
								JArray symbolListArr = jsonDataObj["symbolList"] as JArray;
								if (symbolListArr != null)
								{
									// Only entries starting with "TC.O" are used. Each must have
									// at least five dot parts, since parts 2 and 3 form the
									// product and part 4 the month; a shorter entry throws and
									// ends the callback.
									foreach (var arrItem in symbolListArr)
									{
										string itemValue = arrItem.ToString();
										if (!itemValue.StartsWith("TC.O"))
										{
											continue;
										}
										var itemValueArr = itemValue.Split('.');
										// product is overwritten for each matching entry, so after
										// the loop it holds the last matching entry's product;
										// every later step uses that one product.
										product = itemValueArr[2] + "." + itemValueArr[3];

										if (!snap_dict_date_product_symbol_list.ContainsKey(date))
										{
											snap_dict_date_product_symbol_list[date] = new Dictionary<string, List<string>>();
										}
										if (!snap_dict_date_product_symbol_list[date].ContainsKey(product))
										{
											snap_dict_date_product_symbol_list[date][product] = new List<string>();
										}
										// The Contains checks keep each symbol and month list free
										// of duplicates across repeated snapshots for the same
										// date and product.
										if (!snap_dict_date_product_symbol_list[date][product].Contains(itemValue))
										{
											snap_dict_date_product_symbol_list[date][product].Add(itemValue);
										}

										var month = itemValueArr[4];
										if (!snap_dict_date_product_month_list.ContainsKey(date))
										{
											snap_dict_date_product_month_list[date] = new Dictionary<string, List<string>>();
										}
										if (!snap_dict_date_product_month_list[date].ContainsKey(product))
										{
											snap_dict_date_product_month_list[date][product] = new List<string>();
										}
										if (!snap_dict_date_product_month_list[date][product].Contains(month))
										{
											snap_dict_date_product_month_list[date][product].Add(month);
										}
									}

									// Sorting runs once after the loop and covers only the lists
									// of the final product value.
									if (
										snap_dict_date_product_month_list.ContainsKey(date)
										&& snap_dict_date_product_month_list[date].ContainsKey(product)
										)
									{
										snap_dict_date_product_month_list[date][product].Sort();
									}
									if (
										snap_dict_date_product_symbol_list.ContainsKey(date)
										&& snap_dict_date_product_symbol_list[date].ContainsKey(product)
										)
									{
										snap_dict_date_product_symbol_list[date][product].Sort();
									}
								}
							}
							else
							{
								return;
							}

							// No "TC.O" entry means no product, so nothing further is stored or
							// fed.
							if (string.IsNullOrEmpty(product))
							{
								return;
							}

							var underlyingKeyValue = string.Empty;
							if (jsonDataObj["underlying"] != null)
							{
								JObject underlying = jsonDataObj["underlying"] as JObject;
								// Each property name is a symbol whose fifth dot part is taken as
								// the month. The property's value is stored per month, and a later
								// name with the same month overwrites an earlier one.
								List<string> pnameArr = underlying.Properties().Select(p => p.Name).ToList();
								if (pnameArr.Count > 0)
								{
									foreach (var pname in pnameArr)
									{
										string underlyingValue = underlying[pname].ToString();
										var month = pname.Split('.')[4];

										if (!snap_dict_date_product_underlying.ContainsKey(date))
										{
											snap_dict_date_product_underlying[date] = new Dictionary<string, Dictionary<string, string>>();
										}
										if (!snap_dict_date_product_underlying[date].ContainsKey(product))
										{
											snap_dict_date_product_underlying[date][product] = new Dictionary<string, string>();
										}
										snap_dict_date_product_underlying[date][product][month] = underlyingValue;
									}
								}
							}
							else
							{
								// A payload without "underlying" stops here, before the hot and
								// data sections and before any notification.
								return;
							}
							// Same per-month mapping as above, but for the "underlying.f" object,
							// kept in its own dictionary; a missing section also ends processing.
							if (jsonDataObj["underlying.f"] != null)
							{
								JObject underlyingf = jsonDataObj["underlying.f"] as JObject;
								List<string> pnameArr = underlyingf.Properties().Select(p => p.Name).ToList();
								if (pnameArr.Count > 0)
								{
									foreach (var pname in pnameArr)
									{
										string underlyingValue = underlyingf[pname].ToString();
										var month = pname.Split('.')[4];

										if (!snap_dict_date_product_underlying_f.ContainsKey(date))
										{
											snap_dict_date_product_underlying_f[date] = new Dictionary<string, Dictionary<string, string>>();
										}
										if (!snap_dict_date_product_underlying_f[date].ContainsKey(product))
										{
											snap_dict_date_product_underlying_f[date][product] = new Dictionary<string, string>();
										}
										snap_dict_date_product_underlying_f[date][product][month] = underlyingValue;
									}
								}
							}
							else
							{
								return;
							}

							// "hot" maps property names to symbols; the month (fifth part) of each
							// symbol is recorded per product.
							if (jsonDataObj["hot"] != null)
							{
								JObject hot = jsonDataObj["hot"] as JObject;
								List<string> propertyList = hot.Properties().Select(p => p.Name).ToList();
								if (propertyList.Count > 0)
								{
									foreach (var propertyName in propertyList)
									{
										string hotValue = hot[propertyName].ToString();
										// Values with fewer than five dot parts have no month part
										// and are skipped rather than allowed to throw.
										if (hotValue.Split('.').Length < 5)
										{
											continue;
										}
										string month = hotValue.Split('.')[4];

										string hotKey = "";
										// Property O is stored as HOT and O2 as HOT2.
										if (propertyName == "O")
										{
											hotKey = "HOT";
										}
										else if (propertyName == "O2")
										{
											hotKey = "HOT2";
										}

										if (!snap_dict_date_product_hot.ContainsKey(date))
										{
											snap_dict_date_product_hot[date] = new Dictionary<string, Dictionary<string, string>>();
										}
										if (!snap_dict_date_product_hot[date].ContainsKey(product))
										{
											snap_dict_date_product_hot[date][product] = new Dictionary<string, string>();
										}
										snap_dict_date_product_hot[date][product][hotKey] = month;
									}
								}
							}
							else
							{
								return;
							}

							// Each property of "data" is one snapshot item. Its "s" member gives
							// the symbol, and items without "s" are skipped. When "data" is
							// absent, processing still goes on to the notification.
							if (jsonDataObj["data"] != null)
							{
								JObject data = jsonDataObj["data"] as JObject;
								List<string> snapArr = data.Properties().Select(p => p.Name).ToList(); // 202202 ...
								if (snapArr.Count > 0)
								{
									foreach (var item in snapArr)
									{
										var dataItem = data[item] as JObject;
										if (string.IsNullOrEmpty(date))
										{
											_logManager.Debug(this, "[QuoteAPI_OnQuoteData] Snapshot data no DATE");
											return;
										}
										if (dataItem["s"] != null)
										{
											var dataItemSymbol = dataItem["s"].ToString();

											// Quotes are cached under "product,date", then by
											// symbol. A symbol already present is not parsed
											// again, so the first snapshot seen for a symbol on
											// that date is kept and later ones are ignored.
											if (
												!snap_dict_date_symbol_snap_quote.ContainsKey(product + "," + date)
												||
												(
													snap_dict_date_symbol_snap_quote.ContainsKey(product + "," + date)
													&& !snap_dict_date_symbol_snap_quote[product + "," + date].ContainsKey(dataItemSymbol))
											)
											{
												// A null result from the parser leaves the cache
												// unchanged for this item.
												var itemQuote = ParseSnapshotQuoteData(dataItem);
												if (itemQuote != null)
												{
													if (!snap_dict_date_symbol_snap_quote.ContainsKey(product + "," + date))
													{
														snap_dict_date_symbol_snap_quote[product + "," + date] = new Dictionary<string, QuoteData>();
													}
													// The entry is stored under the parsed quote's own
													// Symbol, while the duplicate check above used the
													// raw "s" value.
													snap_dict_date_symbol_snap_quote[product + "," + date][itemQuote.Symbol] = itemQuote;
												}
											}

											// Greeks use the same first-wins rule and the same
											// "product,date" key, checked independently of the
											// quote cache.
											if (
												!snap_dict_date_symbol_snap_greeks.ContainsKey(product + "," + date)
												||
												(
													snap_dict_date_symbol_snap_greeks.ContainsKey(product + "," + date)
													&& !snap_dict_date_symbol_snap_greeks[product + "," + date].ContainsKey(dataItemSymbol))
											)
											{
												var itemGreeks = ParseSnapshotGreeksData(dataItem);
												if (itemGreeks != null)
												{
													if (!snap_dict_date_symbol_snap_greeks.ContainsKey(product + "," + date))
													{
														snap_dict_date_symbol_snap_greeks[product + "," + date] = new Dictionary<string, GreeksData>();
													}
													snap_dict_date_symbol_snap_greeks[product + "," + date][itemGreeks.Symbol] = itemGreeks;
												}
											}
										}
									}
								}
							}

							// The notification is fed last, after every dictionary above has been
							// written, and carries the product and date that locate the new
							// entries.
							if (OnSnapshotSymbolList != null)
							{
								var context = new SnapshotSymbolListWorkSetDataContext() { Key = "Option", Value = Tuple.Create(product, date) };
								_quoteWorkSet.Feed(context);
							}
						}
					}
				}
				#endregion

				#region Sec
				else if (dataType == 700)
				{
					// Sec data is handled only while On1SecData has a subscriber.
					if (On1SecData != null)
					{
						TimeAndSales obj = (TimeAndSales)quoteData;
						// Column 1 of row -1 holds an optional piecewise key that separates pieces
						// of one split request.
						var key = obj.GetItemData(-1, 1);

						lock (dict_matchListData)
						{
							// Without a piecewise key the cache key is "symbol,start,end"; with
							// one, the key takes the start time's place, as in "symbol,key,end".
							if (Utility.IsNullOrEmpty(key))
							{
								// This branch writes into dict_matchListData, the same dictionary
								// the MatchList branch uses, so equal keys from either branch
								// replace each other.
								dict_matchListData[obj.Symbol + "," + obj.StartTime.ToString() + "," + obj.EndTime.ToString()] = obj;
							}
							else
							{
								dict_matchListData[obj.Symbol + "," + key + "," + obj.EndTime.ToString()] = obj;
							}
						}

						SecDataCount reqData = new SecDataCount();
						reqData.Symbol = obj.Symbol;
						reqData.Count = obj.ItemCount;
						reqData.StartTime = obj.StartTime;
						reqData.EndTime = obj.EndTime;
						if (!Utility.IsNullOrEmpty(key))
						{
							// The piecewise key is passed along so the receiver can rebuild the
							// same cache key used above.
							reqData.PiecewiseKey = key;
						}

						if (_quoteHistoryWorkSet == null)
						{
							_logManager.Warn($"[{_shortID}] RenneTix QuoteAPI_OnQuoteData[{reqData.Symbol}] fail, _quoteHistoryWorkSet is null");
						}
						else
						{
							SecWorkSetDataContext context = new SecWorkSetDataContext();
							context.Key = reqData.Symbol;
							context.Value = reqData;
							_quoteHistoryWorkSet.Feed(context);
						}
					}
				}
				#endregion

				#region MatchList
				else if (dataType == 2)
				{
					// MatchList data is handled only while OnMatchListData has a subscriber, and
					// it always uses the plain "symbol,start,end" key.
					if (OnMatchListData != null)
					{
						TimeAndSales obj = (TimeAndSales)quoteData;

						lock (dict_matchListData)
						{
							dict_matchListData[obj.Symbol + "," + obj.StartTime.ToString() + "," + obj.EndTime.ToString()] = obj;
						}

						// The descriptor carries the same symbol and range that built the cache
						// key, plus the item count.
						MatchListDataCount reqData = new MatchListDataCount();
						reqData.Symbol = obj.Symbol;
						reqData.Count = obj.ItemCount;
						reqData.StartTime = obj.StartTime;
						reqData.EndTime = obj.EndTime;

						if (_quoteHistoryWorkSet == null)
						{
							_logManager.Warn($"[{_shortID}] RenneTix QuoteAPI_OnQuoteData[{reqData.Symbol}] fail, _quoteHistoryWorkSet is null");
						}
						else
						{
							MatchListWorkSetDataContext context = new MatchListWorkSetDataContext();
							context.Key = reqData.Symbol;
							context.Value = reqData;
							_quoteHistoryWorkSet.Feed(context);
						}
					}
				}
				#endregion

				#region PriceList
				else if (dataType == 3)
				{
					if (OnPriceListData != null)
					{
						// The outer result holds the range; the price rows sit in a separate item
						// object that must be created before GetItem can fill it.
						var objVal = (PriceByVolume)quoteData;
						// The item object is created from its COM class ID through
						// Marshal.GetTypeFromCLSID and Activator.CreateInstance, then filled with
						// item 0 of the result.
						var obj = (PriceByVolumeItem)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("43480A74-349B-4CAB-9416-BEF0932BF3CD")));
						objVal.GetItem(0, obj);

						lock (dict_priceListData)
						{
							// Both objects are cached as a pair, because the range lives on the
							// outer object and the rows on the item.
							var value = new Tuple<PriceByVolume, PriceByVolumeItem>(objVal, obj);
							dict_priceListData[objVal.Symbol + "," + objVal.StartTime.ToString() + "," + objVal.EndTime.ToString()] = value;
						}

						PriceListDataCount reqData = new PriceListDataCount();
						reqData.Symbol = objVal.Symbol;
						// The count comes from the filled item, not from the outer result.
						reqData.Count = obj.ItemCount;
						reqData.StartTime = objVal.StartTime;
						reqData.EndTime = objVal.EndTime;

						if (_quoteHistoryWorkSet == null)
						{
							_logManager.Warn($"[{_shortID}] RenneTix QuoteAPI_OnQuoteData[{reqData.Symbol}] fail, _quoteHistoryWorkSet is null");
						}
						else
						{
							PriceListWorkSetDataContext context = new PriceListWorkSetDataContext();
							context.Key = reqData.Symbol;
							context.Value = reqData;
							_quoteHistoryWorkSet.Feed(context);
						}
					}
				}
				#endregion

				#region MinK
				else if (dataType == 4)
				{
					// MinK follows the Sec pattern: it is gated on OnMinKData and uses a piecewise
					// key when one is present.
					if (OnMinKData != null)
					{
						TechanicalAnalysis obj = (TechanicalAnalysis)quoteData;
						var key = obj.GetItemData(-1, 1);

						lock (dict_minK)
						{
							if (Utility.IsNullOrEmpty(key))
							{
								dict_minK[obj.Symbol + "," + obj.StartTime.ToString() + "," + obj.EndTime.ToString()] = obj;
							}
							else
							{
								dict_minK[obj.Symbol + "," + key + "," + obj.EndTime.ToString()] = obj;
							}
						}

						// The descriptor mirrors the key choice above: it includes PiecewiseKey
						// only when one was present.
						MinKDataCount reqData = new MinKDataCount();
						reqData.Symbol = obj.Symbol;
						reqData.Count = obj.ItemCount;
						reqData.StartTime = obj.StartTime;
						reqData.EndTime = obj.EndTime;
						if (!Utility.IsNullOrEmpty(key))
						{
							reqData.PiecewiseKey = key;
						}

						if (_quoteHistoryWorkSet == null)
						{
							_logManager.Warn($"[{_shortID}] RenneTix QuoteAPI_OnQuoteData[{reqData.Symbol}] fail, _quoteHistoryWorkSet is null");
						}
						else
						{
							MinKWorkSetDataContext context = new MinKWorkSetDataContext();
							context.Key = reqData.Symbol;
							context.Value = reqData;
							_quoteHistoryWorkSet.Feed(context);
						}
					}
				}
				#endregion
				#region DayK
				else if (dataType == 5)
				{
					// DayK has no piecewise handling; its key is always "symbol,start,end".
					if (OnDayKData != null)
					{
						TechanicalAnalysis obj = (TechanicalAnalysis)quoteData;

						lock (dict_dayK)
						{
							dict_dayK[obj.Symbol + "," + obj.StartTime.ToString() + "," + obj.EndTime.ToString()] = obj;
						}

						DayKDataCount reqData = new DayKDataCount();
						reqData.Symbol = obj.Symbol;
						reqData.Count = obj.ItemCount;
						reqData.StartTime = obj.StartTime;
						reqData.EndTime = obj.EndTime;

						if (_quoteHistoryWorkSet == null)
						{
							_logManager.Warn($"[{_shortID}] RenneTix QuoteAPI_OnQuoteData[{reqData.Symbol}] fail, _quoteHistoryWorkSet is null");
						}
						else
						{
							DayKWorkSetDataContext context = new DayKWorkSetDataContext();
							context.Key = reqData.Symbol;
							context.Value = reqData;
							_quoteHistoryWorkSet.Feed(context);
						}
					}
				}
				#endregion
				#region MinGreeks
				else if (dataType == 9)
				{
					// This branch has no subscriber check; one payload type serves three caches,
					// chosen by the extend value in column 2.
					TechanicalAnalysis obj = (TechanicalAnalysis)quoteData;
					var key = obj.GetItemData(-1, 1);
					var extendstr = obj.GetItemData(-1, 2);
					int extend = 0;
					if (!Utility.IsNullOrEmpty(extendstr))
					{
						// int.Parse throws on non-numeric text, which the outer catch logs, and
						// then nothing is cached or fed.
						extend = int.Parse(extendstr);
					}

					// An extend of 0 goes to greeks, 1 to IV, 2 to put/call ratio. Any other value
					// caches nothing but still feeds the descriptor below.
					if (extend == 0)
					{
						lock (dict_minGreeks)
						{
							if (Utility.IsNullOrEmpty(key))
							{
								dict_minGreeks[obj.Symbol + "," + obj.StartTime.ToString() + "," + obj.EndTime.ToString()] = obj;
							}
							else
							{
								dict_minGreeks[obj.Symbol + "," + key + "," + obj.EndTime.ToString()] = obj;
							}
						}
					}

					// Add MinIV CallBack
					else if (extend == 1)
					{
						lock (dict_minIv)
						{
							if (Utility.IsNullOrEmpty(key))
							{
								dict_minIv[obj.Symbol + "," + obj.StartTime.ToString() + "," + obj.EndTime.ToString()] = obj;
							}
							else
							{
								dict_minIv[obj.Symbol + "," + key + "," + obj.EndTime.ToString()] = obj;
							}
						}
					}

					// Add MinPCRatio CallBack
					else if (extend == 2)
					{
						lock (dict_minPCRatio)
						{
							if (Utility.IsNullOrEmpty(key))
							{
								dict_minPCRatio[obj.Symbol + "," + obj.StartTime.ToString() + "," + obj.EndTime.ToString()] = obj;
							}
							else
							{
								dict_minPCRatio[obj.Symbol + "," + key + "," + obj.EndTime.ToString()] = obj;
							}
						}
					}

					VolDataCount reqData = new VolDataCount();
					reqData.Symbol = obj.Symbol;
					reqData.Count = obj.ItemCount;
					reqData.StartTime = obj.StartTime;
					reqData.EndTime = obj.EndTime;
					// ExtendGreeks tells the receiver which of the three caches holds the data for
					// this descriptor.
					reqData.ExtendGreeks = extend;

					if (!Utility.IsNullOrEmpty(key))
					{
						reqData.PiecewiseKey = key;
					}

					if (_quoteHistoryWorkSet == null)
					{
						_logManager.Warn($"[{_shortID}] RenneTix QuoteAPI_OnQuoteData[{reqData.Symbol}] fail, _quoteHistoryWorkSet is null");
					}
					else
					{
						VolWorkSetDataContext context = new VolWorkSetDataContext();
						context.Key = reqData.Symbol;
						context.Value = reqData;
						_quoteHistoryWorkSet.Feed(context);
					}
				}
				#endregion
				#region HistoryTickGreeks
				else if (dataType == 10)
				{
					// This branch has no subscriber check and no piecewise key; it always caches
					// under "symbol,start,end".
					var objVal = (TimeAndSales)quoteData;

					lock (dict_HistoryTickData)
					{
						dict_HistoryTickData[objVal.Symbol + "," + objVal.StartTime.ToString() + "," + objVal.EndTime.ToString()] = objVal;
					}

					HistoryTickDataCount reqData = new HistoryTickDataCount();
					reqData.Symbol = objVal.Symbol;
					reqData.Count = objVal.ItemCount;
					reqData.StartTime = objVal.StartTime;
					reqData.EndTime = objVal.EndTime;

					if (_quoteHistoryWorkSet == null)
					{
						_logManager.Warn($"[{_shortID}] RenneTix QuoteAPI_OnQuoteData[{reqData.Symbol}] fail, _quoteHistoryWorkSet is null");
					}
					else
					{
						// The descriptor goes out as a VolTWorkSetDataContext keyed by symbol.
						VolTWorkSetDataContext context = new VolTWorkSetDataContext();
						context.Key = reqData.Symbol;
						context.Value = reqData;
						_quoteHistoryWorkSet.Feed(context);
					}
				}
				#endregion
				#region DayGreeks
				else if (dataType == 19)
				{
					// Day-level counterpart of the MinGreeks branch: the same extend routing, with
					// the day dictionaries and DayVolWorkSetDataContext.
					var obj = (TechanicalAnalysis)quoteData;
					var key = obj.GetItemData(-1, 1);
					var extendstr = obj.GetItemData(-1, 2);
					int extend = 0;
					if (!Utility.IsNullOrEmpty(extendstr))
					{
						extend = int.Parse(extendstr);
					}

					if (extend == 0)
					{
						lock (dict_dayGreeks)
						{
							if (Utility.IsNullOrEmpty(key))
							{
								dict_dayGreeks[obj.Symbol + "," + obj.StartTime.ToString() + "," + obj.EndTime.ToString()] = obj;
							}
							else
							{
								dict_dayGreeks[obj.Symbol + "," + key + "," + obj.EndTime.ToString()] = obj;
							}
						}
					}

					else if (extend == 1)
					{
						lock (dict_dayIv)
						{
							if (Utility.IsNullOrEmpty(key))
							{
								dict_dayIv[obj.Symbol + "," + obj.StartTime.ToString() + "," + obj.EndTime.ToString()] = obj;
							}
							else
							{
								dict_dayIv[obj.Symbol + "," + key + "," + obj.EndTime.ToString()] = obj;
							}
						}
					}

					else if (extend == 2)
					{
						lock (dict_dayPCRatio)
						{
							if (Utility.IsNullOrEmpty(key))
							{
								dict_dayPCRatio[obj.Symbol + "," + obj.StartTime.ToString() + "," + obj.EndTime.ToString()] = obj;
							}
							else
							{
								dict_dayPCRatio[obj.Symbol + "," + key + "," + obj.EndTime.ToString()] = obj;
							}
						}
					}

					DayVolDataCount reqData = new DayVolDataCount();
					reqData.Symbol = obj.Symbol;
					reqData.Count = obj.ItemCount;
					reqData.StartTime = obj.StartTime;
					reqData.EndTime = obj.EndTime;
					reqData.ExtendGreeks = extend;

					if (!Utility.IsNullOrEmpty(key))
					{
						reqData.PiecewiseKey = key;
					}

					if (_quoteHistoryWorkSet == null)
					{
						_logManager.Warn($"[{_shortID}] RenneTix QuoteAPI_OnQuoteData[{reqData.Symbol}] fail, _quoteHistoryWorkSet is null");
					}
					else
					{
						DayVolWorkSetDataContext context = new DayVolWorkSetDataContext();
						context.Key = reqData.Symbol;
						context.Value = reqData;
						_quoteHistoryWorkSet.Feed(context);
					}
				}
				#endregion
				#region SecGreeks
				else if (dataType == 20)
				{
					// Second-level greeks accept only extend 0 (greeks) and 1 (IV). Any other
					// value caches nothing, yet the descriptor below is still fed with that
					// extend.
					var obj = (TimeAndSales)quoteData;
					var key = obj.GetItemData(-1, 1);
					var extendstr = obj.GetItemData(-1, 2);
					int extend = 0;
					if (!Utility.IsNullOrEmpty(extendstr))
					{
						extend = int.Parse(extendstr);
					}

					if (extend == 0)
					{
						lock (dict_SecGreeks)
						{
							if (Utility.IsNullOrEmpty(key))
							{
								dict_SecGreeks[obj.Symbol + "," + obj.StartTime.ToString() + "," + obj.EndTime.ToString()] = obj;
							}
							else
							{
								dict_SecGreeks[obj.Symbol + "," + key + "," + obj.EndTime.ToString()] = obj;
							}
						}
					}

					else if (extend == 1)
					{
						lock (dict_SecIv)
						{
							if (Utility.IsNullOrEmpty(key))
							{
								dict_SecIv[obj.Symbol + "," + obj.StartTime.ToString() + "," + obj.EndTime.ToString()] = obj;
							}
							else
							{
								dict_SecIv[obj.Symbol + "," + key + "," + obj.EndTime.ToString()] = obj;
							}
						}
					}

					// The descriptor carries extend and any piecewise key so the receiver can find
					// the matching cache entry.
					SecGreeksDataCount reqData = new SecGreeksDataCount();
					reqData.Symbol = obj.Symbol;
					reqData.Count = obj.ItemCount;
					reqData.StartTime = obj.StartTime;
					reqData.EndTime = obj.EndTime;
					reqData.ExtendGreeks = extend;

					if (!Utility.IsNullOrEmpty(key))
					{
						reqData.PiecewiseKey = key;
					}

					if (_quoteHistoryWorkSet == null)
					{
						_logManager.Warn($"[{_shortID}] RenneTix QuoteAPI_OnQuoteData[{reqData.Symbol}] fail, _quoteHistoryWorkSet is null");
					}
					else
					{
						SecGreeksWorkSetDataContext context = new SecGreeksWorkSetDataContext();
						context.Key = reqData.Symbol;
						context.Value = reqData;
						_quoteHistoryWorkSet.Feed(context);
					}
				}
				#endregion
			}
			catch (Exception ex)
			{
				// Includes the full exception text and _shortID; the callback returns normally
				// after logging.
				_logManager.Error($"[{_shortID}] RenneTix QuoteAPI_OnQuoteData Exception[{ex.ToString()}]");
			}
		}
	}
}
