/*
 * Handles the strategy (條件單) rows of the open-lottery view: deleting, copying and editing a row,
 * and opening the add/edit form with defaults. Three stores must stay in step. m_dicStrategyData
 * holds each StrategyDataViewModel by StrategyID, ViewModel.listStrategyDataGrid is the list the
 * grid shows, and m_dicData keeps the form values as strings. The row buttons read their
 * StrategyDataViewModel from the clicked Button's Tag. Editing records the row's ID in
 * m_strEditStrategyID and then calls EditValueIni, which loads that stored strategy into the form.
 * Adding calls ValueIni, which loads fixed defaults instead. m_bIsEdit records which of the two
 * modes the form was opened in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using I4Framework;
using OptionLottery.ViewModels;

namespace OptionLottery.Views
{
    /// <summary>
    /// OpenLotteryView.xaml 的互動邏輯
    /// </summary>
    public partial class OpenLotteryView
    {
        /// <summary>
        /// Empty body: unloading the view leaves m_dicStrategyData, the grid list and m_dicData
        /// untouched.
        /// </summary>
        private void MainView_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        //*******************************************************************
        // 條件單顯示編輯刪除
        //*******************************************************************
        /// <summary>
        /// 刪除此條件單,並初始化對應參數
        /// </summary>
        private void Button_StrategyDelete_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Any exception in the handler is caught and logged rather than rethrown. If sender is
            // not a Button, the as-cast yields null and the Tag access below throws a
            // NullReferenceException that ends up here.
            try
            {
                var Parent = sender as Button;
                // A null Tag, or a Tag that is not a StrategyDataViewModel, turns the click into a
                // no-op.
                if (Parent.Tag != null)
                {
                    var Child=Parent.Tag;
                    var ChildIns=Child as StrategyDataViewModel;
                    // The strategy is removed from the dictionary first and from the bound grid
                    // list second. Dictionary.Remove on an ID that is not present just returns
                    // false. The grid change is marshalled through the application Dispatcher
                    // because the list feeds the UI.
                    if (ChildIns != null)
                    {
                        //*******************************************************************
                        // 刪除Strategy參數
                        m_dicStrategyData.Remove(ChildIns.StrategyID);
                        // 刪除dataGrid中的項目
                        App.Current.Dispatcher.Invoke((System.Action)(() =>
                        {
                            // 執行的代碼
                            this.ViewModel.listStrategyDataGrid.Remove(ChildIns);
                        }));
                        //*******************************************************************
                    }
                }

            }
            catch (Exception err)
            {
                // string.Format("{0}", err) uses the exception's ToString, so the message and
                // stack trace are logged. A parameterless StackFrame is the current frame, so the
                // name passed is this handler's own method name.
                WriteLog(string.Format("{0}", err), true, (new System.Diagnostics.StackFrame()).GetMethod().Name);
            }
        }
        
        /// <summary>
        /// 將此條件單參數複製,另外顯示
        /// </summary>
        private void Button_StrategyCopy_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var Parent = sender as Button;
                if (Parent.Tag != null)
                {
                    StrategyDataViewModel ParentIns = Parent.Tag as StrategyDataViewModel;
                    if (ParentIns != null)
                    {
                        //*******************************************************************
                        m_intStrategyID++;                                                  // 產生新的條件單編碼
                        // The counter is bumped before use so the copy gets an ID one above the
                        // last one issued. For example, if m_intStrategyID was 5, the copy gets 6
                        // and m_dicData["intStrategyID"] becomes "6".
                        m_dicData["intStrategyID"] = this.m_intStrategyID.ToString();        // output

                        // The copy is a new object filled by CopyUpdate from the source row, the
                        // new ID and m_strHashCode. Later it is stored with the indexer, so an
                        // existing entry with the same ID would be replaced rather than raising a
                        // duplicate-key error.
                        StrategyDataViewModel Child = new StrategyDataViewModel();
                        Child.CopyUpdate(m_intStrategyID, ParentIns, m_strHashCode);
                        // The serial number is taken from the first row in the grid, not from the
                        // source row. When the grid is empty, the copy keeps whatever CopyUpdate
                        // set.
                        if (this.ViewModel.listStrategyDataGrid.Count > 0)
                        {
                            string OldSN=this.ViewModel.listStrategyDataGrid.FirstOrDefault().StrategySN;
                            int intOldSN=0;
                            // TryParse failure leaves intOldSN at 0 while StrategySN still gets
                            // the raw string. For example, "12" gives 12 and "12", but "abc" gives
                            // 0 and "abc".
                            int.TryParse(OldSN, out intOldSN);
                            Child.intStrategySN = intOldSN;
                            Child.StrategySN = OldSN;
                            
                        }
                        //*******************************************************************
                        // 複製條件單參數
                        this.m_dicStrategyData[Child.StrategyID] = Child;
                        //*******************************************************************
                        // 增加dataGrid中的項目
                        App.Current.Dispatcher.Invoke((System.Action)(() =>
                        {
                            // 執行的代碼
                            this.ViewModel.listStrategyDataGrid.Add(Child);
                        }));
                        //*******************************************************************

                    }
                }

            }
            catch (Exception err)
            {
                WriteLog(string.Format("{0}", err), true, (new System.Diagnostics.StackFrame()).GetMethod().Name);
            }
        }

        /// <summary>
        /// 將此條件單參數編輯
        /// </summary>
        private void Button_StrategyEdit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var Parent = sender as Button;
                if (Parent.Tag != null)
                {
                    StrategyDataViewModel ParentIns = Parent.Tag as StrategyDataViewModel;
                    if (ParentIns != null)
                    {
                        //*******************************************************************
                        this.MainGrid.IsEnabled = false;
                        // MainGrid is disabled and the form overlay is shown, so the list cannot
                        // be clicked while the form is open. m_bIsEdit is set true here and set
                        // false in Button_AddNewStrategy_Click.
                        this.AddStrategyWindow.Visibility = System.Windows.Visibility.Visible;
                        m_bIsEdit = true;
                        // The ID must be set before EditValueIni, because every lookup there
                        // indexes m_dicStrategyData with it. An ID that is not present throws
                        // KeyNotFoundException, which is caught and logged above.
                        m_strEditStrategyID = ParentIns.StrategyID;
                        EditValueIni();
                    }
                }

            }
            catch (Exception err)
            {
                WriteLog(string.Format("{0}", err), true, (new System.Diagnostics.StackFrame()).GetMethod().Name);
            }

        }
        /// <summary>
        /// Fills the form from the stored strategy in four steps: the title and button text, then
        /// the view-model fields and radio buttons, then the string copies in m_dicData, and
        /// finally greying out the calculated-price section when the custom price is chosen. It has
        /// no try/catch of its own, so it relies on its caller's.
        /// </summary>
        private void EditValueIni()
        {
            // Prepending "" makes the result a string even when GetResource returns null.
            this.AddNewStrategyTitleText.Text = "" + I4Framework.Func.GetResource("OptionLottery.ReportDataGrid.EditStrategy.Title", "#編輯條件");
            this.ViewModel.AddStrategyButtonText = "" + I4Framework.Func.GetResource("OptionLottery.ReportDataGrid.EditStrategy", "編輯條件");
            //***********************************************************************************
            // 編輯參數
            //***********************************************************************************
            this.ViewModel.MarginDistribute = this.m_dicStrategyData[this.m_strEditStrategyID].Cash.ToString();
            // IndexOf returns -1 when Security is not in m_listProduct, and SelectedIndex -1
            // leaves the ComboBox with no selection.
            this.ComboBox_Product.SelectedIndex = m_listProduct.IndexOf(this.m_dicStrategyData[this.m_strEditStrategyID].Security);
            // Only the exact value "C" selects Call; any other value selects Put.
            if (this.m_dicStrategyData[this.m_strEditStrategyID].CP.Equals("C"))
                this.RadioButton_Call.IsChecked = true;
            else
                this.RadioButton_Put.IsChecked = true;
            this.ViewModel.OptionRangeStart = this.m_dicStrategyData[this.m_strEditStrategyID].OpenPriceDn.ToString();
            this.ViewModel.OptionRangeStop = this.m_dicStrategyData[this.m_strEditStrategyID].OpenPriceUp.ToString();
            // Each strike-price flag is copied to its check-box property explicitly, true or
            // false, so a value left over from an earlier edit is overwritten.
            if (this.m_dicStrategyData[this.m_strEditStrategyID].IsStrikePriceAt)
            {
                this.ViewModel.CheckBoxStrikePriceAtIsChecked = true;
            }
            else
            {
                this.ViewModel.CheckBoxStrikePriceAtIsChecked = false;
            }
            if (this.m_dicStrategyData[this.m_strEditStrategyID].IsStrikePriceIn)
            {
                this.ViewModel.CheckBoxStrikePriceInIsChecked = true;
            }
            else
            {
                this.ViewModel.CheckBoxStrikePriceInIsChecked = false;
            }
            this.ViewModel.StrikePriceInD = this.m_dicStrategyData[this.m_strEditStrategyID].StrikePriceInD.ToString();
            this.ViewModel.StrikePriceInU = this.m_dicStrategyData[this.m_strEditStrategyID].StrikePriceInU.ToString();
            if (this.m_dicStrategyData[this.m_strEditStrategyID].IsStrikePriceOut)
            {
                this.ViewModel.CheckBoxStrikePriceOutIsChecked = true;
            }
            else
            {
                this.ViewModel.CheckBoxStrikePriceOutIsChecked = false;
            }
            this.ViewModel.StrikePriceOutD = this.m_dicStrategyData[this.m_strEditStrategyID].StrikePriceOutD.ToString();
            this.ViewModel.StrikePriceOutU = this.m_dicStrategyData[this.m_strEditStrategyID].StrikePriceOutU.ToString();
            //***********************************************************************************
            // 委託參數
            //***********************************************************************************
            if (this.m_dicStrategyData[this.m_strEditStrategyID].Type == 1)
                this.RadioButton_OrderPrice_Custom.IsChecked = true;
            else
                this.RadioButton_OrderPrice_Cal.IsChecked = true;
            this.ViewModel.OrderPriceCustom = this.m_dicStrategyData[this.m_strEditStrategyID].Price.ToString();
            // Each price-target code sets both a radio button and objectType_OrderPriceTarget:
            // O→1, L→2, Y→3, R→4. A code outside these four changes neither, so the previous radio
            // choice and target number stay.
            switch (this.m_dicStrategyData[this.m_strEditStrategyID].PriceType)
            {
                //*******************************************************************
                case "O":
                    this.RadioButton_OrderPrice_Cal_Target_OpenPrice.IsChecked = true;
                    this.ViewModel.objectType_OrderPriceTarget = 1;
                    break;
                //*******************************************************************
                case "L":
                    this.RadioButton_OrderPrice_Cal_Target_Price.IsChecked = true;
                    this.ViewModel.objectType_OrderPriceTarget = 2;
                    break;
                //*******************************************************************
                case "Y":
                    this.RadioButton_OrderPrice_Cal_Target_YtClosed.IsChecked = true;
                    this.ViewModel.objectType_OrderPriceTarget = 3;
                    break;
                case "R":
                    this.RadioButton_OrderPrice_Cal_Target_ReferencePrice.IsChecked = true;
                    this.ViewModel.objectType_OrderPriceTarget = 4;
                    break;
                    //*******************************************************************
            }
            // The percentage-or-point radio follows IsPoint. Its foreground is highlighted only
            // when the calculated-price radio is checked, which was decided just above from Type,
            // where 1 means custom and anything else means calculated.
            if (this.m_dicStrategyData[this.m_strEditStrategyID].IsPoint)
            {
                this.RadioButton_OrderPrice_Cal_TargetUpOrDown_Point.IsChecked = true;
                if (this.RadioButton_OrderPrice_Cal.IsChecked == true)
                {
                    this.ViewModel.OrderPrice_TargetUpOrDown_Point_Foreground = OptionLottery.OptionLotteryModule.RadioButton_IsChecked_Foreground ; 
                }
            }
            else
            {
                this.RadioButton_OrderPrice_Cal_TargetUpOrDown_Per.IsChecked = true;
                if (this.RadioButton_OrderPrice_Cal.IsChecked == true)
                {
                    this.ViewModel.OrderPrice_TargetUpOrDown_Per_Foreground = OptionLottery.OptionLotteryModule.RadioButton_IsChecked_Foreground;
                }
            }
            this.ViewModel.TargetUpOrDownPoint = this.m_dicStrategyData[this.m_strEditStrategyID].UnderlyingChangePoint.ToString();
            this.ViewModel.TargetUpOrDownPer = this.m_dicStrategyData[this.m_strEditStrategyID].UnderlyingChangePer.ToString();
            // The mapping is inverted: IsAdjustIVPlus true leaves the toggle unchecked, and false
            // checks it.
            if (this.m_dicStrategyData[this.m_strEditStrategyID].IsAdjustIVPlus)
            {
                this.MPToggleButton.IsChecked = false;
            }
            else
            {
                this.MPToggleButton.IsChecked = true;
            }
            if (this.m_dicStrategyData[this.m_strEditStrategyID].IsImplied)
            {
                this.RadioButton_OrderPrice_Cal_Volatility_Implied.IsChecked = true;
            }
            else
            {
                this.RadioButton_OrderPrice_Cal_Volatility_Custom.IsChecked = true;
            }
            // A Volatility of -1 is handled apart. The custom volatility box shows "0", AdjustIV
            // goes to the implied percentage box, and that box is highlighted. Any other value is
            // shown as the custom volatility, and VolatilityImpliedPer keeps its previous text.
            if (this.m_dicStrategyData[this.m_strEditStrategyID].Volatility == -1)
            {
                this.ViewModel.VolatilityCustom = "0";
                this.ViewModel.VolatilityImpliedPer = this.m_dicStrategyData[this.m_strEditStrategyID].AdjustIV.ToString();
                this.ViewModel.OrderPrice_VolatilityImplied_Per_Foreground = OptionLottery.OptionLotteryModule.RadioButton_IsChecked_Foreground;
            }
            else
            {
                this.ViewModel.VolatilityCustom = this.m_dicStrategyData[this.m_strEditStrategyID].Volatility.ToString();
            }
            this.ViewModel.RiskFreeRate = this.m_dicStrategyData[this.m_strEditStrategyID].RF.ToString();
            this.ViewModel.CashDividendRate = this.m_dicStrategyData[this.m_strEditStrategyID].DY.ToString();
            // Only "T" selects trade days; any other EndDate selects calendar days.
            if (this.m_dicStrategyData[this.m_strEditStrategyID].EndDate.Equals("T"))
                this.RadioButton_OrderPrice_Cal_ExpiryDate_Trade.IsChecked = true;
            else
                this.RadioButton_OrderPrice_Cal_ExpiryDate_Calendar.IsChecked = true;

            this.ViewModel.OrderUpperlimit = this.m_dicStrategyData[this.m_strEditStrategyID].PriceUp.ToString();
            this.ViewModel.OrderLowerlimit = this.m_dicStrategyData[this.m_strEditStrategyID].PriceDown.ToString();
            this.ViewModel.TradeDays = this.m_dicStrategyData[this.m_strEditStrategyID].TDays.ToString();
            this.ViewModel.CalendarDays = this.m_dicStrategyData[this.m_strEditStrategyID].CDays.ToString();

            //***********************************************************************************
            m_dicData["Cash"] = this.m_dicStrategyData[this.m_strEditStrategyID].Cash.ToString();
            // m_dicData gets string copies of the stored values. The three IsStrikePrice flags are
            // read back from the view-model properties just set and written as "true" or "false".
            // EndDate, CP, Type and PriceType are not written here, so those keys keep their
            // earlier contents.
            m_dicData["OpenPriceDn"] = this.m_dicStrategyData[this.m_strEditStrategyID].OpenPriceDn.ToString();
            m_dicData["OpenPriceUp"] = this.m_dicStrategyData[this.m_strEditStrategyID].OpenPriceUp.ToString();
            m_dicData["IsStrikePriceAt"] = (this.ViewModel.CheckBoxStrikePriceAtIsChecked) ? "true" : "false";
            m_dicData["IsStrikePriceIn"] = (this.ViewModel.CheckBoxStrikePriceInIsChecked) ? "true" : "false";
            m_dicData["StrikePriceInD"] = this.m_dicStrategyData[this.m_strEditStrategyID].StrikePriceInD.ToString();
            m_dicData["StrikePriceInU"] = this.m_dicStrategyData[this.m_strEditStrategyID].StrikePriceInU.ToString();
            m_dicData["IsStrikePriceOut"] = (this.ViewModel.CheckBoxStrikePriceOutIsChecked) ? "true" : "false";
            m_dicData["StrikePriceOutD"] = this.m_dicStrategyData[this.m_strEditStrategyID].StrikePriceOutD.ToString();
            m_dicData["StrikePriceOutU"] = this.m_dicStrategyData[this.m_strEditStrategyID].StrikePriceOutU.ToString();

            m_dicData["Price"] = this.m_dicStrategyData[this.m_strEditStrategyID].Price.ToString();
            m_dicData["UnderlyingChangePoint"] = this.m_dicStrategyData[this.m_strEditStrategyID].UnderlyingChangePoint.ToString();
            m_dicData["UnderlyingChangePer"] = this.m_dicStrategyData[this.m_strEditStrategyID].UnderlyingChangePer.ToString();
            m_dicData["IsAdjustIVPlus"] = (this.m_dicStrategyData[this.m_strEditStrategyID].IsAdjustIVPlus) ? "true" : "false";
            m_dicData["AdjustIV"] = this.m_dicStrategyData[this.m_strEditStrategyID].AdjustIV.ToString();
            m_dicData["Volatility"] = this.m_dicStrategyData[this.m_strEditStrategyID].Volatility.ToString();
            m_dicData["RF"] = this.m_dicStrategyData[this.m_strEditStrategyID].RF.ToString();
            m_dicData["DY"] = this.m_dicStrategyData[this.m_strEditStrategyID].DY.ToString();
            m_dicData["PriceUp"] = this.m_dicStrategyData[this.m_strEditStrategyID].PriceUp.ToString();
            m_dicData["PriceDown"] = this.m_dicStrategyData[this.m_strEditStrategyID].PriceDown.ToString();
            m_dicData["TDays"] = this.m_dicStrategyData[this.m_strEditStrategyID].TDays.ToString();
            m_dicData["CDays"] = this.m_dicStrategyData[this.m_strEditStrategyID].CDays.ToString();
            // This runs last, so in custom-price mode it overrides the highlighted foregrounds
            // that the IsPoint and Volatility branches may have set, and disables the
            // calculated-price inputs.
            if (this.RadioButton_OrderPrice_Custom.IsChecked == true)
            {
                if (this.ViewModel != null)
                {
                    this.ViewModel.OrderPriceCalEnabled = false;
                    this.ViewModel.OrderPriceCalEnabledForeground = OptionLottery.OptionLotteryModule.Text_Enabled_Flase_Foreground;
                    this.ViewModel.OrderPrice_TargetUpOrDown_Point_Foreground = OptionLottery.OptionLotteryModule.Text_Enabled_Flase_Foreground;
                    this.ViewModel.OrderPrice_TargetUpOrDown_Per_Foreground = OptionLottery.OptionLotteryModule.Text_Enabled_Flase_Foreground;
                    this.ViewModel.OrderPrice_VolatilityImplied_Per_Foreground = OptionLottery.OptionLotteryModule.Text_Enabled_Flase_Foreground;
                }
            }
        }
        /// <summary>
        /// 顯示設定條件視窗
        /// </summary>
        private void Button_AddNewStrategy_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try 
            {
                // A running portfolio is detected as Start disabled together with Stop enabled. In
                // that state a modal notice is shown with only one button visible, and the form is
                // not opened. Every other combination of the two buttons opens the add form.
                if ((StartButton.IsEnabled == false) && (StopButton.IsEnabled == true))
                {
                    var parentWindow = System.Windows.Window.GetWindow(this);
                    var err = new TCoreAPI.DialogWindow(false)
                    {
                        Owner = parentWindow,
                        txtBlock1=
                        {
                            Text= "" + I4Framework.Func.GetResource("OptionLottery.ErrorDialog.AddStrategyNeedStop", "投資組合啓動中，無法新增條件。")
                        },
                        btn_no=
                        {
                            Visibility = System.Windows.Visibility.Hidden
                        },
                        Width = 350,
                    };
                    // ShowDialog blocks until the notice is closed. Setting e.Handled then stops
                    // the click from routing further.
                    err.ShowDialog();
                    e.Handled = true;
                }
                else
                {
                    // Clearing m_bIsEdit marks the form as a new strategy instead of an edit of
                    // m_strEditStrategyID. The titles are switched to the add-text resources,
                    // replacing any edit text that EditValueIni left behind.
                    this.m_bIsEdit = false;
                    this.MainGrid.IsEnabled = false;
                    this.AddNewStrategyTitleText.Text = "" + I4Framework.Func.GetResource("OptionLottery.ReportDataGrid.AddNewStrategy.Title", "#新增條件");
                    this.ViewModel.AddStrategyButtonText = "" + I4Framework.Func.GetResource("OptionLottery.ReportDataGrid.AddNewStrategy", "新增條件");
                    this.AddStrategyWindow.Visibility = System.Windows.Visibility.Visible;
                    // ValueIni checks the custom-price radio, so the calculated-price section is
                    // then disabled and all its foregrounds greyed, matching what EditValueIni
                    // does for a custom-price strategy.
                    ValueIni();
                    if (this.ViewModel != null)
                    {
                        this.ViewModel.OrderPriceCalEnabled = false;
                        this.ViewModel.OrderPriceCalEnabledForeground = OptionLottery.OptionLotteryModule.Text_Enabled_Flase_Foreground;
                        this.ViewModel.OrderPrice_TargetUpOrDown_Point_Foreground = OptionLottery.OptionLotteryModule.Text_Enabled_Flase_Foreground;
                        this.ViewModel.OrderPrice_TargetUpOrDown_Per_Foreground = OptionLottery.OptionLotteryModule.Text_Enabled_Flase_Foreground;
                        this.ViewModel.OrderPrice_VolatilityImplied_Per_Foreground = OptionLottery.OptionLotteryModule.Text_Enabled_Flase_Foreground;
                    }
                }
            }
            catch (Exception err)
            {
                WriteLog(string.Format("{0}", err), true, (new System.Diagnostics.StackFrame()).GetMethod().Name);
            }
            
        }   

        /// <summary>
        /// Resets the form to fixed defaults. Radio buttons and the toggle are set first, then
        /// m_dicData is filled, then the view-model text fields are copied from m_dicData. That
        /// order matters because the last step reads the dictionary values written just before it.
        /// </summary>
        public void ValueIni()
        {
            this.RadioButton_Call.IsChecked = true;
            RadioButton_OrderPrice_Custom.IsChecked = true;
            RadioButton_OrderPrice_Cal_Target_OpenPrice.IsChecked = true;
            RadioButton_OrderPrice_Cal_TargetUpOrDown_Point.IsChecked = true;
            RadioButton_OrderPrice_Cal_Volatility_Implied.IsChecked = true;
            RadioButton_OrderPrice_Cal_ExpiryDate_Trade.IsChecked = true;
            this.ViewModel.CheckBoxStrikePriceAtIsChecked = true;
            MPToggleButton.IsChecked = true;
            // Defaults include a 100–200 opening-price range, an underlying change of 200 points
            // or 15 percent, price limits of 200 and 10, and 250 trade days or 365 calendar days.
            // EndDate "T" agrees with the trade-days radio checked above.
            m_dicData["Cash"] = "0";
            m_dicData["OpenPriceDn"] = "100";
            m_dicData["OpenPriceUp"] = "200";
            m_dicData["IsStrikePriceAt"] = "true";
            m_dicData["IsStrikePriceIn"] = "false";
            m_dicData["StrikePriceInD"] = "1";
            m_dicData["StrikePriceInU"] = "1";
            m_dicData["IsStrikePriceOut"] = "false";
            m_dicData["StrikePriceOutD"] = "1";
            m_dicData["StrikePriceOutU"] = "1";
            m_dicData["Price"] = "0";
            m_dicData["UnderlyingChangePoint"] = "200";
            m_dicData["UnderlyingChangePer"] = "15";
            m_dicData["IsAdjustIVPlus"] = "false";
            m_dicData["AdjustIV"] = "0";
            m_dicData["Volatility"] = "0";
            m_dicData["RF"] = "0";
            m_dicData["DY"] = "0";
            m_dicData["PriceUp"] = "200";
            m_dicData["PriceDown"] = "10";
            m_dicData["EndDate"] = "T";
            m_dicData["TDays"] = "250";
            m_dicData["CDays"] = "365";
            this.ViewModel.MarginDistribute = m_dicData["Cash"];
            // Index 0 selects the first product in the ComboBox, unlike EditValueIni, which looks
            // the product up in m_listProduct.
            this.ComboBox_Product.SelectedIndex = 0;
            this.ViewModel.OptionRangeStart = m_dicData["OpenPriceDn"];
            this.ViewModel.OptionRangeStop = m_dicData["OpenPriceUp"];
            this.ViewModel.StrikePriceInD = m_dicData["StrikePriceInD"];
            this.ViewModel.StrikePriceInU = m_dicData["StrikePriceInU"];
            this.ViewModel.StrikePriceOutD = m_dicData["StrikePriceOutD"];
            this.ViewModel.StrikePriceOutU = m_dicData["StrikePriceOutU"];
            this.ViewModel.OrderPriceCustom = m_dicData["Price"];
            this.ViewModel.TargetUpOrDownPoint = m_dicData["UnderlyingChangePoint"];
            this.ViewModel.TargetUpOrDownPer = m_dicData["UnderlyingChangePer"];
            // The implied-volatility box gets AdjustIV ("0") and the custom-volatility box gets
            // Volatility ("0"), so both start at zero.
            this.ViewModel.VolatilityImpliedPer = m_dicData["AdjustIV"];
            this.ViewModel.VolatilityCustom = m_dicData["Volatility"];
            this.ViewModel.RiskFreeRate = m_dicData["RF"];
            this.ViewModel.CashDividendRate = m_dicData["DY"];
            this.ViewModel.OrderUpperlimit = m_dicData["PriceUp"];
            this.ViewModel.OrderLowerlimit = m_dicData["PriceDown"];
            this.ViewModel.TradeDays = m_dicData["TDays"];
            this.ViewModel.CalendarDays = m_dicData["CDays"];
        }

    }
}
