/*
 * Hosts a web page in a WebView2 control that follows the widget's current symbol. Each time the
 * symbol changes, the code converts it to an SS2-form code and navigates to a URL whose fragment
 * carries a small JSON payload with that code, the system name and the theme. A symbol can arrive
 * from saved settings through SetSettingString, or from SendSymbol messages on this widget's
 * channel. When sync is on, it can also arrive from the change-symbol platform through
 * OnChangeSymbol; each of these paths updates m_strSymbol and calls SearchSymbol. On Loaded, the
 * widget publishes its sync flag to symbol search, and the SetSyncSymbol reply switches the
 * change-symbol subscription on or off once Loaded has run.
 */
namespace OIList.Views
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using Puzzle.Predefine.Domains;
	using Puzzle.Interfaces.Infrastructure;
	using Puzzle.Predefine.Interfaces.Services;
	using Puzzle.Predefine.Enum;
	using I4Framework;
	using Newtonsoft.Json.Linq;
	using Puzzle.Predefine.Interfaces;
	using TCoreAPI;

	/// <summary>
	/// OIListView.xaml 的互動邏輯
	/// </summary>
	public partial class OIListView : SimpleSymbolWidget
	{
		/// <summary>
		/// 事件平台
		/// </summary>
		public IEventPlatformFactory eventPlatformFactory;
		/// <summary>
		/// 全局設定
		/// </summary>
		public IGobalSetting gobalSetting;
		/// <summary>
		/// 事件平臺。
		/// </summary>
		private IEventPlatform changeSymbolPlatform;
		/// <summary>
		/// 唯一碼
		/// </summary>
		private String m_strGuid;

		/// <summary>
		/// 戳記
		/// </summary>
		private String m_strDT;

		/// <summary>
		/// CK
		/// </summary>
		private String m_strCK;

		/// <summary>
		/// HashCode
		/// </summary>
		private String m_strHashCode;


		/// <summary>
		/// Set by UserControl_Loaded; SetSyncSymbol messages are ignored until it is true, so the
		/// change-symbol subscription is only toggled after the view has loaded.
		/// </summary>
		private bool m_bIsLoaded = false;

		/// <summary>
		/// 是否同步商品
		/// </summary>
		private bool m_bIsSyncSymbol = false;

		/// <summary>
		/// TCoreSymbol
		/// </summary>
		private string m_tcoreSymbol;

		/// <summary>
		/// 來自symbol search的 symbol物件
		/// </summary>
		private SymbolInfoBase m_symbolInfo;

		/// <summary>
		/// symbol search 來的 symbol是不是未開奇權.
		/// </summary>
		private string m_status;

		/// <summary>
		/// 主機網址Network domain
		/// </summary>
		private string m_strDomain = "http://localhost:8000";

		/// <summary>
		/// 指定語系culture
		/// </summary>
		private String m_strAppCulture = Func.GetAppGlobalPermanentData("AppCulture", "", false); // i4config

		/// <summary>
		/// TCore部屬名稱system name
		/// </summary>
		private String m_strTcSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "", false); // i4config

		/// <summary>
		/// 顏色主題theme
		/// </summary>
		private String m_strTheme = Func.GetAppCommonProperty("AppExtendedResources", "Dark").ToString(); // white or dark

		/// <summary>
		/// Symbol
		/// </summary>
		private String m_strSymbol = "TC.S.SSE.510050"; //setting xml

		//Dictionary of SS2 Symbols
		private Dictionary<string, string> m_dicSS2Symbol = new Dictionary<string, string>();

		/// <summary>
		/// 第一次載入的旗標.
		/// </summary>
		private bool m_bIsFirstLoaded = true;

		/// <summary>
		/// Initializes a new instance of the OIListView class.
		/// </summary>
		/// <param name="eventPlatformFactory">The IEventPlatformFactory.</param>
		/// <param name="gobalSetting">The IGobalSetting.</param>
		public OIListView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
		{
			this.InitializeComponent();

			//訂閱指定事件
			this.changeSymbolPlatform = eventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_ChangeSymbol);
			this.eventPlatformFactory = eventPlatformFactory;
			this.gobalSetting = gobalSetting;

			//讀取相關設置
			String tmpDomain = Func.GetAppGlobalPermanentData("OIListDomain", "", false);

			// An empty or missing OIListDomain value keeps the localhost default.
			if (!String.IsNullOrEmpty(tmpDomain))
				m_strDomain = tmpDomain;
		}

		/// <summary>
		/// Runs for every navigation, including ones started by the page itself, so the text box
		/// always mirrors the page's actual address rather than only what SetWebViewSource set.
		/// </summary>
		private void webView_SourceChanged(object sender, Microsoft.Web.WebView2.Core.CoreWebView2SourceChangedEventArgs e)
		{
			this.textBox.Text = this.webView.Source.ToString();
			OIListModule.m_objCommonLogs.Debug(this, String.Format("[Source]{0}", this.webView.Source));
		}
		/// <summary>
		/// User control's Loaded event handler. 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				// Loaded can fire more than once; only the first time builds the URL and
				// navigates, and later calls keep the current page.
				if (this.m_bIsFirstLoaded)
				{
					this.m_bIsFirstLoaded = false;
					String strSource = null;
					// SymbolReplace also records the converted-to-original pair in m_dicSS2Symbol;
					// the JSON goes after '#', so it reaches the page as the URL fragment, in the
					// same shape that SearchSymbol builds.
					strSource = "{\"to\":\"OIList\",\"s\":\"" + SymbolReplace() + "\",\"tcSystemName\":\"" + m_strTcSystemName + "\",\"theme\":\"" + m_strTheme + "\"}";

					//組合webView網址
					String strDynamicUrl = this.m_strDomain + "?id=" + this.m_strGuid + "&dt=" + this.m_strDT + "&ck=" + this.m_strCK + "&hashcode=" + this.m_strHashCode + "&theme=" + m_strTheme + "#" + strSource;

					SetWebViewSource(strDynamicUrl);
				}
				m_bIsLoaded = true;
				// Runs on every Loaded, so symbol search is told the current sync flag again each
				// time.
				this.SendSetSyncSymbolMessageToSymbolSearch();

				// A symbol already resolved earlier, for example by SetSettingString, is reapplied
				// at ContextIdle so the base widget applies it after pending higher-priority
				// dispatcher work; otherwise the saved or default m_strSymbol is resolved first.
				if (m_symbolInfo != null)
				{
					this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate ()
					{
						base.ApplySymbol(m_symbolInfo);
					}));
				}
				else if (!String.IsNullOrEmpty(m_strSymbol))
				{
					m_symbolInfo = OIListModule.m_objSymbolInfoService.GetSymbolInfo(m_strSymbol);
					if (m_symbolInfo != null)
					{
						this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate ()
						{
							base.ApplySymbol(m_symbolInfo);
						}));
					}
				}


			}
			catch (Exception ex)
			{
				OIListModule.m_objCommonLogs.Error(this, ex);
			}
		}

		/// <summary>
		/// 設置WebView Source.
		/// </summary>
		public void SetWebViewSource(String source)
		{
			try
			{
				OIListModule.m_objCommonLogs.Debug(this, "[SetWebViewSource] " + source);
				// With UriKind.Absolute, a relative or malformed string makes the constructor
				// throw; the catch logs it, and the text box keeps its previous text.
				this.webView.Source = new System.Uri(source, System.UriKind.Absolute);
				this.textBox.Text = source;
			}
			catch (Exception ex)
			{
				OIListModule.m_objCommonLogs.Error(this, ex);
			}
		}

		/// <summary>
		/// 設定設置
		/// </summary>
		/// <param name="setting">The sets.</param>
		public override void SetSettingString(string setting)
		{
			try
			{
				// JSON that is not an object becomes null after the cast, so nothing changes;
				// invalid JSON throws and is logged.
				JObject jobj = Newtonsoft.Json.JsonConvert.DeserializeObject(setting) as JObject;
				if (jobj != null && jobj["Symbol"] != null)
				{
					// Invoke runs the update synchronously on the UI thread, because SearchSymbol
					// touches the web view and the base widget.
					System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
					{
						m_strSymbol = jobj["Symbol"].ToString();
						// Only symbols with a TC.S or TC.O prefix are copied to m_tcoreSymbol; any
						// other symbol leaves its previous value.
						if (m_strSymbol.StartsWith("TC.S") || m_strSymbol.StartsWith("TC.S") || m_strSymbol.StartsWith("TC.O"))
						{
							m_tcoreSymbol = m_strSymbol;
						}
						SearchSymbol();
					}));
				}
			}
			catch (Exception ex)
			{
				OIListModule.m_objCommonLogs.Error(this, ex);
			}
		}
		/// <summary>
		/// The web view is released when the widget closes, not when its settings are saved.
		/// </summary>
		public override void Dispose()
		{
			try
			{
				// Errors from disposing the web view are logged, so base.Dispose still runs.
				this.webView.Dispose();
			}
			catch (Exception ex)
			{
				OIListModule.m_objCommonLogs.Error(this, ex);
			}
			base.Dispose();
		}
		/// <summary>
		/// 取得設置
		/// </summary>
		/// <returns>Settings.</returns>
		public override string GetSettingString()
		{
			// An unset symbol returns null, so nothing is persisted; otherwise this produces
			// compact JSON with a single Symbol property, which SetSettingString reads back.
			if (!String.IsNullOrEmpty(m_strSymbol))
			{
				return JObject.FromObject(new { Symbol = this.m_strSymbol }).ToString(Newtonsoft.Json.Formatting.None);
			}

			return null;
		}
		public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
		{

		}

		/// <summary>
		/// 處理事件平台訊息。
		/// </summary>
		/// <param name="obj">The object.</param>
		protected override void OnEventPlatformMessage(object obj)
		{
			try
			{
				EventPlatformArgs eventPlatformArgs = obj as EventPlatformArgs;
				// Only messages tagged with this widget's own channel are handled; all others are
				// ignored.
				if (eventPlatformArgs != null && eventPlatformArgs.Guid == this.channel)
				{
					switch (eventPlatformArgs.EventPlatformChannel)
					{
						case EventPlatformChannelEnum.EventPlatformChannel_SendSymbol: //傳送商品代碼
							System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
							{
								// Each list entry is processed in turn, so several symbols reload
								// the page once per entry and leave the last one current. Because
								// m_status is cleared after the first entry, later entries always
								// pass the check.
								if (eventPlatformArgs.Args is List<SymbolInfoBase>)
								{
									foreach (SymbolInfoBase symbolInfo in eventPlatformArgs.Args as List<SymbolInfoBase>)
									{
										// An empty m_status or "search" accepts the symbol; any
										// other value skips this one entry, and m_status is then
										// cleared.
										if (String.IsNullOrEmpty(m_status) || m_status.Equals("search"))
										{
											m_strSymbol = symbolInfo.Symbol;

											if (m_strSymbol.StartsWith("TC.S") || m_strSymbol.StartsWith("TC.S") || m_strSymbol.StartsWith("TC.O"))
											{
												m_tcoreSymbol = m_strSymbol;
											}
											SearchSymbol();
										}
										m_status = null;
									}
								}
								else if (eventPlatformArgs.Args is SymbolInfoBase)
								{
									if (String.IsNullOrEmpty(m_status) || m_status.Equals("search"))
									{
										m_strSymbol = (eventPlatformArgs.Args as SymbolInfoBase).Symbol;

										if (m_strSymbol.StartsWith("TC.S") || m_strSymbol.StartsWith("TC.S") || m_strSymbol.StartsWith("TC.O"))
										{
											m_tcoreSymbol = m_strSymbol;
										}
										SearchSymbol();
									}
									m_status = null;
								}

							}));


							break;
						case EventPlatformChannelEnum.EventPlatformChannel_SetSyncSymbol:
							// The handler is always removed first and re-added only when IsSync is
							// true, so a false flag stops updates from the change-symbol channel.
							if (eventPlatformArgs is SetSyncSymbolEventPlatformArgs && m_bIsLoaded)
							{
								this.m_bIsSyncSymbol = (eventPlatformArgs as SetSyncSymbolEventPlatformArgs).IsSync;
								if (this.changeSymbolPlatform != null)
								{
									this.changeSymbolPlatform.Unsubscribe(this.OnChangeSymbol);
									if (this.m_bIsSyncSymbol)
									{
										this.changeSymbolPlatform.Subscribe(this.OnChangeSymbol);
									}
								}
							}
							break;
						default:
							break;
					}
				}
			}
			catch (Exception ex)
			{
				OIListModule.m_objCommonLogs.Error(this, ex);
			}
		}
		//訂閱SymbolSearch的Symbol變化(SendSymbol事件)
		private void OnChangeSymbol(object obj)
		{
			SymbolInfoBase _symbolInfo;

			try
			{
				var args = obj as EventPlatformArgs;

				if (args != null)
				{
					var item = args.Args;
					// Only a single SymbolInfoBase is handled here; unlike the SendSymbol path,
					// there is no list case and no m_status check.
					_symbolInfo = item as Puzzle.Predefine.Domains.SymbolInfoBase;
					if (_symbolInfo != null)
					{
						// BeginInvoke queues the update on the UI thread at Normal priority and
						// returns without waiting.
						this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
						 new ThreadStart(delegate ()
						 {
							 try
							 {
								 m_strSymbol = _symbolInfo.Symbol;

								 if (m_strSymbol.StartsWith("TC.S") || m_strSymbol.StartsWith("TC.S") || m_strSymbol.StartsWith("TC.O"))
								 {
									 m_tcoreSymbol = m_strSymbol;
								 }
								 SearchSymbol();
							 }
							 catch (Exception ex)
							 {
								 OIListModule.m_objCommonLogs.Error(this, ex);
							 }
						 }));


					}

				}
			}
			catch (Exception ex)
			{
				OIListModule.m_objCommonLogs.Error(this, ex);
			}
		}

		//SS2轉成 TC.S
		private String SymbolReplace(string symbol = null)
		{
			try
			{
				// When the instrument lookup returns blank, known prefixes are rewritten: TC.F.A.B
				// becomes I.F.A.B, TC.O. becomes I.O., and TC.F2.A^B becomes I.F.A.B, because
				// every '^' also turns into '.'.
				string ss2Symbol = null;
				if (String.IsNullOrEmpty(symbol))
				{
					ss2Symbol = TCoreAPI.Util.GetSingleInstrumentInfo("Symbol.SS2", m_strSymbol);

					if (string.IsNullOrEmpty(ss2Symbol) || string.IsNullOrWhiteSpace(ss2Symbol))
					{
						if (m_strSymbol.StartsWith("TC.F."))
						{
							ss2Symbol = m_strSymbol.Replace("TC.F.", "I.F.");
						}
						else if (m_strSymbol.StartsWith("TC.O."))
						{
							ss2Symbol = m_strSymbol.Replace("TC.O.", "I.O.");
						}
						else if (m_strSymbol.StartsWith("TC.F2."))
						{
							ss2Symbol = m_strSymbol.Replace("TC.F2.", "I.F.").Replace("^", ".");
						}
					}
					else
					{
						// When the lookup returns a value, the first four dot-separated parts are
						// taken from it and any later parts are kept from the original: P.Q.R.S.T
						// with lookup a.b.c.d gives a.b.c.d.T. Both strings need at least four
						// parts; with fewer, the indexer throws, the catch logs it and the method
						// returns null.
						List<string> ls = m_strSymbol.Split('.').ToList();
						for (int i = 0; i < 4; i++)
						{
							ls[i] = ss2Symbol.Split('.')[i];
						}

						ss2Symbol = string.Join(".", ls.ToArray());
					}

					// A prefix that matches none of the cases falls back to the unconverted
					// symbol.
					if (string.IsNullOrEmpty(ss2Symbol))
					{
						ss2Symbol = m_strSymbol;
					}
					// Maps the converted code back to the original; converting again to the same
					// code overwrites the entry.
					m_dicSS2Symbol[ss2Symbol] = m_strSymbol;
				}
				else
				{
					// Same conversion applied to the given argument; this branch reads and changes
					// nothing in m_strSymbol.
					ss2Symbol = TCoreAPI.Util.GetSingleInstrumentInfo("Symbol.SS2", symbol);

					if (string.IsNullOrEmpty(ss2Symbol) || string.IsNullOrWhiteSpace(ss2Symbol))
					{
						if (symbol.StartsWith("TC.F."))
						{
							ss2Symbol = symbol.Replace("TC.F.", "I.F.");
						}
						else if (symbol.StartsWith("TC.O."))
						{
							ss2Symbol = symbol.Replace("TC.O.", "I.O.");
						}
						else if (symbol.StartsWith("TC.F2."))
						{
							ss2Symbol = symbol.Replace("TC.F2.", "I.F.").Replace("^", ".");
						}
					}
					else
					{
						List<string> ls = symbol.Split('.').ToList();
						for (int i = 0; i < 4; i++)
						{
							ls[i] = ss2Symbol.Split('.')[i];
						}

						ss2Symbol = string.Join(".", ls.ToArray());
					}

					if (string.IsNullOrEmpty(ss2Symbol))
					{
						ss2Symbol = symbol;
					}
					m_dicSS2Symbol[ss2Symbol] = symbol;
				}
				OIListModule.m_objCommonLogs.Debug(this, "[SS2Symbol]" + ss2Symbol);
				return ss2Symbol;
			}
			catch (Exception ex)
			{
				OIListModule.m_objCommonLogs.Error(this, ex);
			}

			return null;
		}
		private void SearchSymbol()
		{
			try
			{
				// A null or whitespace symbol skips both resolution and navigation, and is only
				// logged.
				if (!String.IsNullOrWhiteSpace(m_strSymbol))
				{
					String strDynamicUrl = null;
					String strSource = null;
					strSource = "{\"to\":\"OIList\",\"s\":\"" + SymbolReplace() + "\",\"tcSystemName\":\"" + m_strTcSystemName + "\",\"theme\":\"" + m_strTheme + "\"}";

					//讀取URL
					strDynamicUrl = this.m_strDomain + "?id=" + this.m_strGuid + "&dt=" + this.m_strDT + "&ck=" + this.m_strCK + "&hashcode=" + this.m_strHashCode + "&theme=" + m_strTheme + "#" + strSource;

					// Symbol info is resolved and applied before navigating; if the service
					// returns null, the page still reloads with the converted code, and
					// UserControl_Loaded later sees the stored null.
					this.m_symbolInfo = OIListModule.m_objSymbolInfoService.GetSymbolInfo(m_strSymbol);
					if (m_symbolInfo != null)
					{
						base.ApplySymbol(m_symbolInfo);
					}

					this.SetWebViewSource(strDynamicUrl);
				}
				else
				{
					OIListModule.m_objCommonLogs.Debug(this, $"[SearchSymbol] m_strSymbol is null");
				}

			}
			catch (Exception ex)
			{
				OIListModule.m_objCommonLogs.Error(this, ex);
			}
		}

		private void SendSetSyncSymbolMessageToSymbolSearch()
		{
			// ContextIdle holds the publish until higher-priority dispatcher work has run. The
			// message carries this widget's channel, so a reply passes the channel check in
			// OnEventPlatformMessage.
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate ()
			{
				try
				{
					var eventPlatformArgs = new SetSyncSymbolEventPlatformArgs(this, this.channel);
					eventPlatformArgs.IsSync = this.m_bIsSyncSymbol;

					//透過EventPlatform去發送訊息給Widget,這邊發送給主動的Widget:symbol search
					if (this.eventPlatform != null)
					{
						this.eventPlatform.Publish(eventPlatformArgs);
					}
					// Each target, the event platform or the window's title content, is skipped on
					// its own when null, so a widget without a window still notifies symbol
					// search.
					if (this.mdiWindow != null) //透過win去訊息方式是發射給target顯示塔裂欄的content
					{
						this.mdiWindow.SendMessageToTitleContent(eventPlatformArgs);
					}


				}
				catch (Exception ex)
				{
					OIListModule.m_objCommonLogs.Error(this, ex);
				}
			}));
		}
	} //end class
} //end namespace
