/*
 * Shows a dialog that hosts a symbol picker and passes the symbols picked in it back to the
 * caller. The constructor stores the exchange, class type, symbol types and preselected symbols,
 * then registers for the reply topic suffixed with this window's hash code. Once the window has
 * loaded, it sends the picker its mode, the preselection, the symbol-type filter and the
 * select-all flag, each on a topic with that same suffix. Every reply reaches
 * OnFrameworkMessageEx, which gathers the symbols and publishes the whole list on the product
 * selector channel and on four reply channels. Closing the window unregisters all of its messages.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using I4Framework;
using static I4Framework.Define;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Interfaces.Infrastructure;
using System;
using System.Windows.Threading;
using System.Diagnostics;
using System.Windows.Controls;

namespace WidgetsContainer
{
	/// <summary>
	/// ProductSelectorWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class ProductSelectorWindow : Window
	{
		/// <summary>
		/// Selection type 3 adds a suffix to the title; every value is also sent to the picker
		/// inside the mode tuple on load.
		/// </summary>
		private int m_selectionType;
		private Guid Channel;
		private IEventPlatform eventPlatform;
		private ISymbolInfoService symbolInfoService;
		private List<string> list_symbol;
		private bool enableSelectAll;
		private string ExchangeCode = "";
		private string ClassTypeCode = "";
		private List<SymbolType> symbolTypeList = new List<SymbolType>();
		/// <summary>
		/// Filled from picker replies: a single symbol is appended, and a list replaces the
		/// contents with a copy.
		/// </summary>
		public List<SymbolInfoBase> list_SymbolInfoBase = new List<SymbolInfoBase>();

		/// <summary>
		/// 建構式
		/// </summary>
		/// <param name="_eventPlatform">與組合件交換的事件平台</param>
		public ProductSelectorWindow(IEventPlatform _eventPlatform, ISymbolInfoService _symbolInfoService, Guid _Channel, int _SelectionType = 0, string _ExchangeCode = "", string _ClassTypeCode = "", List<SymbolType> _SymbolTypeList = null, List<string> listSymbol = null, bool enableSelectAll = false)
		{
			InitializeComponent();
			// The picker (SymbolPicker) fills the window; it answers on SymbolPickerReturn_ with this window's hash. Its own channel:
			// on load it asks for its class there (SymbolInfoPickerBaseView.OnLoaded).
			var picker = new global::SymbolPicker.Views.SymbolInfoPickerView(WidgetsContainerModule.EventPlatformFactory);
			picker.SetChannelId(Guid.NewGuid());
			SymbolPicker.Content = picker;

			m_selectionType = _SelectionType;

			if (m_selectionType == 3)
			{
				Title = Title + " - " + Func.GetResource("WidgetsContainer.ProductSelector.Title.1", "合成期货");
			}

			eventPlatform = _eventPlatform;
			Channel = _Channel;
			ExchangeCode = _ExchangeCode;
			ClassTypeCode = _ClassTypeCode;
			// ToList makes a copy, so later changes to the caller's lists do not reach this
			// window.
			if (_SymbolTypeList != null)
			{
				symbolTypeList = _SymbolTypeList.ToList();
			}

			symbolInfoService = _symbolInfoService; // 使用宿主傳遞過來的服務實例

			if (listSymbol != null)
			{
				list_symbol = listSymbol.ToList();
			}
			else
			{
				list_symbol = new List<string>();
			}

			// Adding the hash code to the topic keeps replies apart between open instances; the
			// topics sent in Window_Loaded carry the same suffix.
			Func.RegisterMessage(this, "SymbolPickerReturn_" + GetHashCode(), false);

			// DarkTheme Refactor
			if (string.Concat(Func.GetAppCommonProperty("AppExtendedResources", "")) == "Dark")
			{
				this.Style = Func.GetResource("BlackWindow", null) as Style;
			}

			// Hooks the close button and the title-bar drag; a template part that is not found is
			// skipped.
			OnApplyTemplate();

			this.enableSelectAll = enableSelectAll;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Runs at ContextIdle priority, after pending dispatcher work of higher priority.
			Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
			{
				ExchangeInfo exchangeInfo = null;
				ClassTypeInfo classTypeInfo = null;
				// Needs both codes. With no symbol type (only OP_ names are mapped; QuikVol, PositionAnalyzer send Option) the exchange is the one
				// holding the class, and its symbol type is used. If no exchange matches, exchangeInfo stays null.
				if (!string.IsNullOrEmpty(ExchangeCode) && !string.IsNullOrEmpty(ClassTypeCode))
				{
					foreach (ExchangeInfo item in symbolInfoService.GetAllExchangeInfos())
					{
						// Both ways require the exchange code to match. With no symbol types, the
						// exchange must also hold a class with ClassTypeCode. With symbol types,
						// its SymbolType must equal the first one listed, and the class code is
						// not checked. The first exchange that matches wins.
						if (((ClassificationsGroupInfo)item).Code == ExchangeCode && (symbolTypeList.Count == 0 ? item.ClassTypeInfoHashSet.Any(c => c.Code == ClassTypeCode) : item.SymbolType == symbolTypeList[0]))
						{
							exchangeInfo = item;
							break;
						}
					}

					// The symbol type comes from the first listed type, or else from the matched
					// exchange; if neither exists it is null when passed to GetClassTypeInfo.
					string symbolType = symbolTypeList.Count > 0 ? symbolTypeList[0].ToString() : "";
					if (string.IsNullOrEmpty(symbolType))
					{
						symbolType = exchangeInfo?.SymbolType.ToString();
					}


					classTypeInfo = symbolInfoService.GetClassTypeInfo(ExchangeCode, ClassTypeCode, symbolType);
				}

				// The tuple is sent even when either code is empty and both infos stay null, so
				// the picker still receives the selection type.
				Tuple<ExchangeInfo, ClassTypeInfo, int> tuple = null;
				tuple = Tuple.Create(exchangeInfo, classTypeInfo, m_selectionType);
				Trace.WriteLine("[ProductSelectorWindow] [Window_Loaded] SendMessage SwitchProductSelectorWindowMode_" + GetHashCode());
				Func.SendMessage(this, MessageType.FormAndForm, tuple, "SwitchProductSelectorWindowMode_" + GetHashCode());
				// The preselection is sent only when the caller supplied symbols.
				if (list_symbol.Count > 0)
				{
					Trace.WriteLine("[ProductSelectorWindow] [Window_Loaded] SendMessage ProductSelectorWindowMode_SelectSymbol_" + GetHashCode());
					Func.SendMessage(this, MessageType.FormAndForm, list_symbol, "ProductSelectorWindowMode_SelectSymbol_" + GetHashCode());
				}

				Trace.WriteLine("[ProductSelectorWindow] [Window_Loaded] SendMessage ExchangeSearch_FilterSymbolType_" + GetHashCode());
				Func.SendMessage(this, MessageType.FormAndForm, symbolTypeList, "ExchangeSearch_FilterSymbolType_" + GetHashCode());

				if (enableSelectAll)
				{
					Trace.WriteLine("[ProductSelectorWindow] [Window_Loaded] SendMessage SymbolPicker_EnableSelectAll_" + GetHashCode());
					Func.SendMessage(this, MessageType.FormAndForm, enableSelectAll, "SymbolPicker_EnableSelectAll_" + GetHashCode());
				}
			}));
		}

		/// <summary>
		/// 事件订阅
		/// </summary>
		public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
		{

			// Only replies addressed to this instance are handled; any other group is ignored.
			if (Group.ToString() == "SymbolPickerReturn_" + GetHashCode())
			{
				SymbolInfoBase symbolInfoBase = MsgData as SymbolInfoBase;
				if (symbolInfoBase != null)
				{
					// Repeated single picks keep growing the list, while a list reply replaces it
					// outright.
					list_SymbolInfoBase.Add(symbolInfoBase);
				}
				else
				{
					List<SymbolInfoBase> list = MsgData as List<SymbolInfoBase>;
					if (list != null)
					{
						list_SymbolInfoBase = list.ToList();
					}
				}

				// Nothing is published until at least one symbol has arrived, for example if the
				// reply was neither a symbol nor a list.
				if (list_SymbolInfoBase != null && list_SymbolInfoBase.Count > 0)
				{
					EventPlatformArgs eventPlatformArgs = new EventPlatformArgs(this, Channel);
					eventPlatformArgs.SetChannel(EventPlatformChannelEnum.ProductSelectorChannel);
					eventPlatformArgs.Args = list_SymbolInfoBase;
					eventPlatform.Publish(eventPlatformArgs);
					// The asking widgets wait for the pick under their own channel names (CondOrderList, PaperTradeDataSetting, PositionAnalyzer, QuikVol).
					foreach (EventPlatformChannelEnum replyChannel in new[] { EventPlatformChannelEnum.EventPlatformChannel_Symbol_Selected, EventPlatformChannelEnum.SymbolSelected, EventPlatformChannelEnum.QuoteSearch, EventPlatformChannelEnum.ChartGeneralSettingService })
					{
						EventPlatformArgs replyArgs = new EventPlatformArgs(this, Channel) { Args = list_SymbolInfoBase };
						replyArgs.SetChannel(replyChannel);
						WidgetsContainerModule.EventPlatformFactory.FetchEventPlatform(replyChannel).Publish(replyArgs);
					}
				}
			}

		}

		private void Window_Closed(object sender, EventArgs e)
		{
			// After this, the closed window no longer handles picker replies.
			Func.UnRegisterAllMessage(this);
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}

		public override void OnApplyTemplate()
		{
			Button button = GetTemplateChild("PART_Close") as Button;
			if (button != null)
			{
				button.Click += Btn_close_Click;
			}

			Border border = GetTemplateChild("PART_TITLEBAR") as Border;
			if (border != null)
			{
				border.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
			}
		}
		private void Btn_close_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
		/// <summary>
		/// DragMove throws when the left mouse button is not pressed; the exception is logged
		/// instead of being passed on.
		/// </summary>
		private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				base.DragMove();
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.Error, this, new string[1] { ex.Message + Environment.NewLine + ex.StackTrace });
			}
		}
	}
}
