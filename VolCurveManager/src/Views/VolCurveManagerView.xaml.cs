/*
 * Binds a volatility-curve widget to one option class and keeps its child views in step with it.
 * Initial passes a ClassTypeInfo to the view model and to four child views: product expiration,
 * volatility curve graph, ATM volatility graph and toolbar. GetSettingString saves their settings
 * as a flat JSON map of strings, and SetSettingString restores them on a pool thread, calling
 * Initial before any child setting is applied. Three events rebuild the widget by the same steps
 * (snapshot the settings, ClearData(false), then restore the snapshot): the symbol service
 * reporting a new month, a greeks-setting topic, or a cleared underlying. Service handlers are
 * attached in the constructor and detached in Dispose.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Utilities;
using TCoreAPI;
using DataObject = System.Windows.DataObject;
using VolCurveManager.Utilities;
using VolCurveManager.ViewModels;

#endregion

namespace VolCurveManager.Views;
public partial class VolCurveManagerView : IMasterOpenWidget
{
    #region Private Fields

    /// <summary>
    /// Both services are read from the module's static fields when the view is constructed, so
    /// every instance shares the same service objects and their events.
    /// </summary>
    private readonly ISymbolInfoService m_objSymbolInfoService = VolCurveManagerModule.m_objSymbolInfoService;
    private readonly IQuoteService m_objQuoteService = VolCurveManagerModule.m_objQuoteService;

    /// <summary>
    /// Set from DataContext in the constructor, which needs a VolCurveManagerViewModel there. Every
    /// method except WriteLog then dereferences it without a null check.
    /// </summary>
    private VolCurveManagerViewModel? m_objViewModel;

    /// <summary>
    /// Replaced on each Initial call by a channel fetched for the current class code and this
    /// instance's hash.
    /// </summary>
    private IEventPlatform m_objMouseCardInfoEventPlatform;

    /// <summary>
    /// Filled by ProcessUnderlying. While it is empty, OnSubSecurityClear matches no non-empty
    /// symbol, because an empty string contains no other non-empty string.
    /// </summary>
    private string m_strUnderlying = "";

    #endregion

    #region Public Construction

    public VolCurveManagerView()
    {
        InitializeComponent();
        // The cast must follow InitializeComponent, because the DataContext it reads comes from
        // the XAML.
        m_objViewModel = DataContext as VolCurveManagerViewModel;

        m_objSymbolInfoService.ServiceReady += M_objSymbolInfoService_ServiceReady;
        m_objQuoteService.OnSubSecurityClear += OnSubSecurityClear;
        m_objQuoteService.OnSetTopic += OnSetTopic;

        // Only this topic is handled, and OnSetTopic filters on the same string.
        m_objQuoteService.TopicSub("App_UpdateGreeksSetting2");
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Only the ATMStraddleDisplayType parameter of this topic triggers a rebuild. Other parameters
    /// and topics are ignored.
    /// </summary>
    private void OnSetTopic(string topic, int iParam, string strParam, object? objParam)
    {
        if (topic == "App_UpdateGreeksSetting2")
        {
            if (strParam == "ATMStraddleDisplayType")
            {
                // The rebuild runs on a pool thread. SetSettingString then starts its own pool
                // task, so this task ends before the restore completes.
                Task.Run(() =>
                {
                    var strSetting = GetSettingString();
                    ClearData(false);
                    SetSettingString(strSetting);
                });
            }
        }
    }

    /// <summary>   商品Service Ready. </summary>
    /// <remarks>   2024/10/8. </remarks>
    private void M_objSymbolInfoService_ServiceReady()
    {
        // LongRunning is used because the task may block for five seconds before switching to the
        // UI thread.
        Task.Factory.StartNew(() =>
        {
            //如果是新月份 需要重新讀寫設定檔
            ClassTypeInfo? info;
            var bIsChange = false;

            WriteLog($"VarietyNameCode:{m_objViewModel.VarietyName}");
            // An empty VarietyName means no class has been loaded yet, so there is nothing to
            // compare or rebuild.
            if (m_objViewModel.VarietyName == "")
            {
                return;
            }

            info = m_objSymbolInfoService.GetClassTypeInfo(m_objViewModel.Exchange, m_objViewModel.VarietyNameCode,
                SymbolType.Option.ToString());

            // Counts as a change only when the service lists a month the view model lacks. With
            // view-model months {X, Y}, service {Y, Z} is a change because Z is new, but service
            // {X} is not. A null info also counts as no change.
            if (info is not null)
                foreach (var strMonth in info.MonthList)
                    if (!m_objViewModel.MonthList.Contains(strMonth))
                    {
                        bIsChange = true;

                        break;
                    }

            if (!bIsChange)
            {
                WriteLog("same month");

                return;
            }

            // 延遲 5 秒
            Thread.Sleep(5000);

            // 使用 Dispatcher 調用 UI 線程
            Dispatcher.Invoke(() =>
            {
                try
                {
                    // The settings are captured before ClearData so the user's choices survive the
                    // reset and are reapplied by SetSettingString.
                    var strSetting = GetSettingString();
                    ClearData(false);

                    SetSettingString(strSetting);
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }
            });
        }, TaskCreationOptions.LongRunning);
    }

    #endregion

    #region IMasterOpenWidget Members

    /// <summary>
    /// This member has an empty body; opening parameters are ignored.
    /// </summary>
    public void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
    {
    }

    #endregion

    #region Public Event Handlers

    private void btnInfoCardClose_Click(object sender, RoutedEventArgs e)
    {
        // Hidden hides the info card but keeps its layout space.
        borderForInfor.Visibility = Visibility.Hidden;
    }

    #endregion

    #region Public Methods

    public override string GetSettingString()
    {
        // Every value is stored as a string. Nested child settings are kept as their ToString
        // text, and the curve graph as compact JSON, so the whole state fits one flat map.
        var dicForSerialized = new Dictionary<string, string>();
        WriteLog();

        dicForSerialized.Add("Tag", m_objViewModel.VarietyName);

        dicForSerialized.Add("VarietyNameCode", m_objViewModel.VarietyNameCode);
        dicForSerialized.Add("Exchange", m_objViewModel.Exchange);

        //VCMToolbarView
        var arguments = m_objVCMToolbarView.GetSetting();
        dicForSerialized.Add("VCMToolbar-IsDisplayStockSplit", arguments.GetData("IsDisplayStockSplit").ToString());
        dicForSerialized.Add("VCMToolbar-MonthSelection", arguments.GetData("MonthSelection").ToString());

        //ProductExpirationView
        arguments = m_objProductExpirationView.GetSetting();
        dicForSerialized.Add("ProductExpiration-SelectMonth", arguments.GetData("SelectMonth").ToString());
        dicForSerialized.Add("ProductExpiration-Data", arguments.GetData("Data").ToString());
        dicForSerialized.Add("ProductExpiration-ShowMonth", arguments.GetData("ShowMonth").ToString());

        //VolatilityCurveGraphView
        dicForSerialized.Add("VolatilityCurveGraph",
            m_objVolatilityCurveGraphView.GetSetting().ToString(Newtonsoft.Json.Formatting.None));

        //ATMVolatilityGraphView
        arguments = m_objATMVolatilityGraphView.GetSetting();
        dicForSerialized.Add("ATMVolatilityGraph-HideLine", arguments.GetData("HideLine").ToString());
        dicForSerialized.Add("ATMVolatilityGraph-ChartSetting", arguments.GetData("ChartSetting").ToString());
        dicForSerialized.Add("ATMVolatilityGraph-ChartPeriod", arguments.GetData("ChartPeriod").ToString());
        dicForSerialized.Add("ATMVolatilityGraph-IsPercentageMode", arguments.GetData("IsPercentageMode").ToString());
        dicForSerialized.Add("ATMVolatilityGraph-IsOneDayMode", arguments.GetData("IsOneDayMode").ToString());

        // The result is the string that SetSettingString reads back and that the rebuild paths
        // pass through.
        return dicForSerialized.SerializableToJson();
    }

    /// <summary>
    /// This method returns at once and does its work on a pool thread. Callers that snapshot, clear
    /// and restore do not wait for the restore to finish.
    /// </summary>
    public override void SetSettingString(string setting)
    {
        Task.Run(() =>
        {
            try
            {
                // An empty setting means no product is stored yet, so the search mask is shown for
                // the user to pick one.
                if (string.IsNullOrEmpty(setting))
                {
                    //showMask
                    this.mdiWindow.ShowSearchMask();

                    return;
                }

                // The task blocks on SpinUntil until the symbol service is ready, because the
                // class lookup below depends on it.
                WriteLog();

                //等待商品暨群組資訊完成
                SpinWait.SpinUntil(() => m_objSymbolInfoService.IsSymbolInfoServiceReady);
                WriteLog("SymbolInfoServiceReady ok");

                var dicForSerialized =
                    setting.DeserializableFromJson<Dictionary<string, string>>();
                // A string that deserializes to null takes the else branch, which shows the search
                // mask instead.
                if (dicForSerialized is not null)
                {
                    // The class is looked up only by the stored Exchange and VarietyNameCode,
                    // always as an option class.
                    var classTypeInfo = m_objSymbolInfoService.GetClassTypeInfo(
                        dicForSerialized.GetSafeMapData("Exchange"),
                        dicForSerialized.GetSafeMapData("VarietyNameCode"),
                        SymbolType.Option.ToString());

                    var arguments = new DataObject();

                    if (classTypeInfo is null)
                    {
                        WriteLog("ClassTypeInfo is null");
                        //showMask
                        this.mdiWindow.ShowSearchMask();

                        return;
                    }

                    //Initial
                    Initial(classTypeInfo);

                    //ProductExpirationView
                    arguments.SetData("SelectMonth", dicForSerialized.GetSafeMapData("ProductExpiration-SelectMonth"));
                    arguments.SetData("Data", dicForSerialized.GetSafeMapData("ProductExpiration-Data"));
                    arguments.SetData("ShowMonth", dicForSerialized.GetSafeMapData("ProductExpiration-ShowMonth"));
                    // The keys are mapped back from their prefixed stored names to the plain names
                    // the child view used in GetSetting.
                    m_objProductExpirationView.SetSetting(arguments);

                    //VolatilityCurveGraphView
                    m_objVolatilityCurveGraphView.SetSetting(
                        dicForSerialized.GetSafeMapData("VolatilityCurveGraph").TryParseJObject());

                    //ATMVolatilityGraphView
                    arguments = new DataObject();
                    // Settings saved without these keys fall back to the defaults given here:
                    // chart period "1" and both mode flags "False".
                    arguments.SetData("HideLine", dicForSerialized.GetSafeMapData("ATMVolatilityGraph-HideLine"));
                    arguments.SetData("ChartSetting",
                        dicForSerialized.GetSafeMapData("ATMVolatilityGraph-ChartSetting"));
                    arguments.SetData("ChartPeriod",
                        dicForSerialized.GetSafeMapData("ATMVolatilityGraph-ChartPeriod", "1"));
                    arguments.SetData("IsPercentageMode",
                        dicForSerialized.GetSafeMapData("ATMVolatilityGraph-IsPercentageMode", "False"));
                    arguments.SetData("IsOneDayMode",
                        dicForSerialized.GetSafeMapData("ATMVolatilityGraph-IsOneDayMode", "False"));
                    m_objATMVolatilityGraphView.SetSetting(arguments);


                    // VCMToolbarView
                    arguments.SetData("IsDisplayStockSplit",
                        dicForSerialized.GetSafeMapData("VCMToolbar-IsDisplayStockSplit", "False"));
                    // This DataObject is the one already filled for the ATM graph, so the toolbar
                    // receives the ATM keys as well as its own two.
                    arguments.SetData("MonthSelection", dicForSerialized.GetSafeMapData("VCMToolbar-MonthSelection"));
                    m_objVCMToolbarView.SetSetting(arguments);
                }
                else
                {
                    WriteLog("ClassTypeInfo is null");

                    //showMask
                    this.mdiWindow.ShowSearchMask();
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        });
    }

    public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
    {
        // Parameters other than ClassTypeInfo are ignored.
        if (parameter is ClassTypeInfo selectedProduct)
        {
            Initial(selectedProduct);

            // Once Initial has run, the toolbar is given back its own current setting, which makes
            // it apply that setting to the new class.
            m_objVCMToolbarView.SetSetting(m_objVCMToolbarView.GetSetting());
        }
    }

    protected override void OnEventPlatformMessage(object obj)
    {
        // Only messages whose Guid matches this widget's channel id are handled, and of those only
        // AddNewTab.
        if (obj is EventPlatformArgs eventPlatformArgs)
            if (eventPlatformArgs.Guid == GetChannelId())
                switch (eventPlatformArgs.EventPlatformChannel)
                {
                    case EventPlatformChannelEnum.AddNewTab:
                    {
                        var addNewTabArgs = obj as AddNewTabEventPlatformArgs;
                        if (eventPlatformArgs.Args is List<ClassTypeInfo> arrVariety) ApplyClass(arrVariety, addNewTabArgs.IsAddNewTab);

                        break;
                    }
                }
    }

    /// <summary>   Applies the class described by arrVariety and BIsAddNewTab. </summary>
    /// <remarks>   2024/10/18. </remarks>
    /// <param name="arrVariety">   arrVariety. </param>
    /// <param name="bIsAddNewTab"> True if this object is add new tab, false if not. </param>
    private void ApplyClass(List<ClassTypeInfo> arrVariety, bool bIsAddNewTab)
    {
        // VarietyName is checked again for each entry. While it is empty, the entry initializes
        // this widget; otherwise the entry opens a tab, with the last AddTab argument true only
        // for index 0.
        for (var iCount = 0; iCount < arrVariety.Count; iCount++)
        {
            WriteLog(
                $"AddTab. VarietyName:{arrVariety[iCount].Name}, IsLast:{iCount == arrVariety.Count - 1}, IsAddNewTab:{bIsAddNewTab}, CurrVarietyName:{m_objViewModel.VarietyName}");
            if (m_objViewModel.VarietyName == "")
            {
                Initial(arrVariety[iCount]);

                m_objVCMToolbarView.SetSetting(m_objVCMToolbarView.GetSetting());
            }
            else
            {
                if (this.MdiWindow is not null)
                    this.MdiWindow.AddTab(arrVariety[iCount], arrVariety[iCount].Name,
                        iCount == 0);
            }
        }
    }

    /// <summary>   Initials. </summary>
    /// <remarks>   2024/10/4. </remarks>
    /// <param name="objInfo">  The information. </param>
    private void Initial(ClassTypeInfo objInfo)
    {
        try
        {
            ProcessUnderlying(objInfo);
            // The same GetHashCode value goes to the view model and every child view. It also
            // names the mouse-card channel and prefixes the log lines, which ties them all to this
            // instance.
            m_objViewModel.Initial(objInfo, GetHashCode());

            //ProductExpirationInfoView
            m_objProductExpirationView.Initial(objInfo, GetHashCode());

            //VolatilityCurveGraphView
            m_objVolatilityCurveGraphView.Initial(objInfo, GetHashCode());

            //ATMVolatilityGraphView
            m_objATMVolatilityGraphView.Initial(objInfo, GetHashCode());

            //VCMToolbar
            m_objVCMToolbarView.Initial(objInfo, GetHashCode());

            // Tag is set through the Dispatcher because Initial can run on a pool thread when
            // called from SetSettingString.
            Dispatcher.Invoke(() => { Tag = objInfo.Name; });

            //Subscribe
            m_objMouseCardInfoEventPlatform =
                VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform(
                    $"VolCurveManager.ATMCardMouseInfoClick-{objInfo.Code}-{GetHashCode()}");
            // The channel name holds both the class code and the instance hash, which keeps it
            // separate from other classes and instances.
            m_objMouseCardInfoEventPlatform.Subscribe(OnMouseCardInfo);
        }
        catch (Exception ex)
        {
            WriteLog($"{ex}", true);
        }
    }

    /// <summary>   Disposes this object. </summary>
    /// <remarks>   2024/10/15. </remarks>
    public override void Dispose()
    {
        WriteLog();

        // The service handlers are detached first so that no rebuild starts while ClearData(true)
        // tears down the child views.
        m_objSymbolInfoService.ServiceReady -= M_objSymbolInfoService_ServiceReady;
        m_objQuoteService.OnSubSecurityClear -= OnSubSecurityClear;
        m_objQuoteService.OnSetTopic -= OnSetTopic;

        ClearData(true);
    }

    /// <summary>   Clears the data. </summary>
    /// <remarks>   2024/10/15. </remarks>
    /// <param name="bIsWidgetClose">   True if this object is widget close. </param>
    private void ClearData(bool bIsWidgetClose)
    {
        //ProductExpirationInfoView
        m_objProductExpirationView.Dispose(bIsWidgetClose);

        //ATMVolatilityGraphView
        m_objATMVolatilityGraphView.Dispose(bIsWidgetClose);

        //VolatilityCurveGraphView
        m_objVolatilityCurveGraphView.Dispose(bIsWidgetClose);
    }

    /// <summary>
    /// Any message on the mouse-card channel shows the info card; the payload is not read.
    /// </summary>
    private void OnMouseCardInfo(object obj)
    {
        // 使用 Dispatcher 調用 UI 線程
        Dispatcher.Invoke(() => { borderForInfor.Visibility = Visibility.Visible; });
    }

    /// <summary>   Process the underlying described by objInfo. </summary>
    /// <remarks>   2024/12/18. </remarks>
    /// <param name="objInfo">  The information. </param>
    private void ProcessUnderlying(ClassTypeInfo? objInfo)
    {
        // On any of these guard exits the previously stored underlying is left unchanged.
        if (objInfo == null)
        {
            WriteLog("ClassTypeInfo is null");

            return;
        }

        if (objInfo.SymbolInfoHashSet == null)
        {
            WriteLog("SymbolInfoHashSet is null");

            return;
        }

        if (objInfo.SymbolInfoHashSet.Count == 0)
        {
            WriteLog("SymbolInfoHashSet count is 0");

            return;
        }

        var firstElement = objInfo.SymbolInfoHashSet.First();
        // The underlying is taken from the first symbol the set yields, on the assumption that
        // every symbol in the class shares one underlying.
        m_strUnderlying = Util.GetUnderlying(firstElement.Symbol);
        WriteLog("Underlying -> " + m_strUnderlying);
    }

    /// <summary>   Executes the sub security clear action. </summary>
    /// <remarks>   2024/12/18. </remarks>
    /// <param name="strSymbol">    The symbol. </param>
    private void OnSubSecurityClear(string strSymbol)
    {
        WriteLog("Symbol:" + strSymbol);

        // This is a substring test, not equality. For example, with an underlying "AB12", a
        // cleared symbol "AB1" matches and triggers a rebuild.
        if (m_strUnderlying.Contains(strSymbol))
        {
            // The snapshot and ClearData run on the UI thread. SetSettingString then moves the
            // restore onto a pool thread.
            Dispatcher.Invoke(() =>
            {
                try
                {
                    var strSetting = GetSettingString();
                    ClearData(false);

                    SetSettingString(strSetting);
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }
            });
        }
    }

    /// <summary>   Writes a log. </summary>
    /// <remarks>   2024/10/7. </remarks>
    /// <param name="strMsg">               (Optional) Message describing the string. </param>
    /// <param name="bIsException">         (Optional) True if this object is exception. </param>
    /// <param name="strCallerName">        (Optional) Name of the string caller. </param>
    private void WriteLog(string strMsg = "", bool bIsException = false,
        [CallerMemberName] string strCallerName = "")
    {
        // Each line is prefixed with the variety code, the instance hash, the view name and the
        // calling member, for example "[code-hash][VolCurveManagerView]Initial() message".
        VolCurveManagerModule.WriteLog(
            $"[{m_objViewModel?.VarietyNameCode.ToString()}-{GetHashCode()}][VolCurveManagerView]{strCallerName}() {strMsg}",
            bIsException);
    }

    private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        // A mouse press anywhere outside the curve graph's two popups closes both of them: the
        // standard-strike popup flag is cleared and the settings toggle is unchecked.
        if (!(m_objVolatilityCurveGraphView.SettingPopup.IsMouseOver ||
              m_objVolatilityCurveGraphView.StandardStrikePopup.IsMouseOver))
        {
            m_objVolatilityCurveGraphView.ViewModel.IsShowStandardStrikePopup = false;
            m_objVolatilityCurveGraphView.SettingToggleButton.IsChecked = false;
        }
    }

    #endregion
}
