/*
 * Holds an order quantity that nine preset buttons either replace or add to, depending on the
 * operating mode, plus a button that copies the size of the current position. A button press
 * passes its command parameter to NumberClickCommanndExecute, which parses it and updates
 * CurrentNumber. Each button caption is derived from its value and the mode through
 * GetDisplayNumber, so changing a value or the mode raises caption notifications too. PositionQty
 * can be set from any thread, and the command's enabled state is re-evaluated on the
 * SynchronizationContext captured in the constructor, so the view model must be created on a
 * thread that has one.
 */
using System;
using I4Framework;
using Puzzle.Predefine.Command;
using System.Windows.Input;
using Puzzle.Predefine.Domains.Infrastructure;
using FlashOrderBox.DataModels;
using System.Threading;

namespace FlashOrderBox.ViewModels
{
    /// <summary>
    /// State behind the quick-quantity buttons. In Set mode a button sets the quantity; in any
    /// other mode it adds to the quantity.
    /// </summary>
    public class NumberSetterControlViewModel : BindingDataBase
    {
        /// <summary>
        /// Values above this limit are shown in thousands. For example, 5000 shows as "5K", while
        /// 1000 itself shows as "1000".
        /// </summary>
        private const int ReplaceUnit = 1000;

        /// <summary>
        /// Appended after integer division, so the remainder is dropped. For example, 1500 shows as
        /// "1K" and 50000 shows as "50K".
        /// </summary>
        private const string ReplaceUnitChar = "K";

        /// <summary>
        /// Added in front of every caption when the mode is anything other than Set, so an add-mode
        /// button for 100 reads "+100".
        /// </summary>
        private const string IsAddInsertChar = "+";

        /// <summary>
        /// 原始数量
        /// </summary>
        private int originalNumber;

        /// <summary>
        /// 設定器功能
        /// </summary>
        private NumberSetterOperatingTypeEnum numberSetterOperatingType;

        /// <summary>
        /// 持仓按钮
        /// </summary>
        private RelayCommand positionQtyClickCommand;

        /// <summary>
        /// Setting the original number also resets the current number to the same value, and change
        /// notifications are raised for both.
        /// </summary>
        public int OriginalNumber
        {
            get
            {
                return this.originalNumber;
            }

            set
            {
                // An equal value returns early, so the current number is left as it is even if it
                // has moved away from the original.
                if (this.originalNumber == value)
                {
                    return;
                }

                this.originalNumber = value;
                // This goes through the property rather than the field, so any edits made to the
                // current number are discarded whenever a different original value arrives.
                this.CurrentNumber = value;

                // Both notifications are raised only after both fields hold the new value, so a
                // listener reading either property sees a consistent pair.
                this.FirePropertyChanged(nameof(this.OriginalNumber));
                this.FirePropertyChanged(nameof(this.CurrentNumber));
            }
        }

        /// <summary>
        /// 当前数量
        /// </summary>
        private int currentNumber = 1;

        /// <summary>
        /// 当前数量
        /// </summary>
        public int CurrentNumber
        {
            get
            {
                return this.currentNumber;
            }

            set
            {
                // The guard means bindings are notified only when the quantity actually changes.
                if (this.currentNumber == value)
                {
                    return;
                }

                this.currentNumber = value;

                this.FirePropertyChanged(nameof(this.CurrentNumber));
            }
        }

        /// <summary>
        /// 設定器功能
        /// </summary>
        public NumberSetterOperatingTypeEnum NumberSetterOperatingType
        {
            get
            {
                return this.numberSetterOperatingType;
            }

            // Each change is stored in the shared app properties. Notifications are raised for all
            // nine button captions because the "+" prefix depends on the mode.
            set
            {
                if (this.numberSetterOperatingType == value)
                {
                    return;
                }

                this.numberSetterOperatingType = value;

                // Persisted as the enum's integer value in string form under a fixed key. The last
                // argument is passed exactly as shown.
                I4Framework.Func.SetAppCommonProperty("FlashOrderBox_NumberSetterOperatingType", ((int)this.numberSetterOperatingType).ToString(), false);

                // The nine caption notifications below are needed because each caption's text
                // depends on this mode as well as on its button value.
                this.FirePropertyChanged(nameof(this.NumberSetterOperatingType));
                this.FirePropertyChanged(nameof(this.Button1Content));
                this.FirePropertyChanged(nameof(this.Button2Content));
                this.FirePropertyChanged(nameof(this.Button3Content));
                this.FirePropertyChanged(nameof(this.Button4Content));
                this.FirePropertyChanged(nameof(this.Button5Content));
                this.FirePropertyChanged(nameof(this.Button6Content));
                this.FirePropertyChanged(nameof(this.Button7Content));
                this.FirePropertyChanged(nameof(this.Button8Content));
                this.FirePropertyChanged(nameof(this.Button9Content));
            }
        }

        /// <summary>
        /// Command parameter that resets the quantity to 1, not to 0.
        /// </summary>
        public string SetToZero { get; } = "SetToZero";

        /// <summary>
        /// 设定器按钮按下事件
        /// </summary>
        public ICommand NumberClickCommand
        {
            // A new command instance is returned on every read.
            get
            {
                // Wraps NumberClickCommanndExecute. The parameter each button supplies arrives
                // there as the object argument.
                return new RelayCommand<object>(this.NumberClickCommanndExecute);
            }
        }

        /// <summary>
        /// Created in the constructor. The setter raises a notification so that bindings pick up a
        /// replacement command, and the PositionQty setter always calls RaiseCanExecuteChanged on
        /// whichever command is current when the posted callback runs.
        /// </summary>
        public RelayCommand PositionQtyClickCommand
        {
            get
            {
                return this.positionQtyClickCommand;
            }

            set
            {
                this.positionQtyClickCommand = value;
                this.FirePropertyChanged(nameof(this.PositionQtyClickCommand));
            }
        }

        /// <summary>
        /// Sets the quantity to the absolute position size, so a short of -7 becomes 7. If there is
        /// no position, the quantity falls back to 1.
        /// </summary>
        private void PositionQtyClickCommanndExecute()
        {
            this.CurrentNumber = this.PositionQty == 0 ? 1 : Math.Abs(this.PositionQty);
        }

        private bool PositionQtyClickCommanndCanExecute()
        {
            // Any non-zero position enables the button, whether it is long (positive) or short
            // (negative).
            return this.PositionQty != 0;
        }

        /// <summary>
        /// 按鍵1值
        /// </summary>
        private int button1Value = 1;

        public int Button1Value
        {
            get
            {
                return this.button1Value;
            }

            set
            {
                if (this.button1Value == value)
                {
                    return;
                }

                // The caption is computed, so it has no field of its own and needs its own
                // notification whenever the value changes. All nine button setters raise this same
                // pair.
                this.button1Value = value;

                this.FirePropertyChanged(nameof(this.Button1Value));
                this.FirePropertyChanged(nameof(this.Button1Content));
            }
        }

        /// <summary>
        /// 按鍵1顯示 - 如果大於一千轉換為Ｋ单位
        /// </summary>
        public string Button1Content
        {
            get
            {
                // With the default value of 1, this reads "1" in Set mode and "+1" in any other
                // mode.
                return this.GetDisplayNumber(this.Button1Value);
            }
        }

        /// <summary>
        /// 按鍵2值
        /// </summary>
        private int button2Value = 5;

        public int Button2Value
        {
            get
            {
                return this.button2Value;
            }

            set
            {
                if (this.button2Value == value)
                {
                    return;
                }

                this.button2Value = value;

                this.FirePropertyChanged(nameof(this.Button2Value));
                this.FirePropertyChanged(nameof(this.Button2Content));
            }
        }

        /// <summary>
        /// 按鍵2顯示 - 如果大於一千轉換為Ｋ单位
        /// </summary>
        public string Button2Content
        {
            get
            {
                return this.GetDisplayNumber(this.Button2Value);
            }
        }

        /// <summary>
        /// 按鍵3值
        /// </summary>
        private int button3Value = 10;

        public int Button3Value
        {
            get
            {
                return this.button3Value;
            }

            set
            {
                if (this.button3Value == value)
                {
                    return;
                }

                this.button3Value = value;

                this.FirePropertyChanged(nameof(this.Button3Value));
                this.FirePropertyChanged(nameof(this.Button3Content));
            }
        }

        /// <summary>
        /// 按鍵3顯示 - 如果大於一千轉換為Ｋ单位
        /// </summary>
        public string Button3Content
        {
            get
            {
                return this.GetDisplayNumber(this.Button3Value);
            }
        }

        /// <summary>
        /// 按鍵4值
        /// </summary>
        private int button4Value = 100;

        public int Button4Value
        {
            get
            {
                return this.button4Value;
            }

            set
            {
                if (this.button4Value == value)
                {
                    return;
                }

                this.button4Value = value;

                this.FirePropertyChanged(nameof(this.Button4Value));
                this.FirePropertyChanged(nameof(this.Button4Content));
            }
        }

        /// <summary>
        /// 按鍵4顯示 - 如果大於一千轉換為Ｋ单位
        /// </summary>
        public string Button4Content
        {
            get
            {
                return this.GetDisplayNumber(this.Button4Value);
            }
        }

        /// <summary>
        /// 按鍵5值
        /// </summary>
        private int button5Value = 500;

        public int Button5Value
        {
            get
            {
                return this.button5Value;
            }

            set
            {
                if (this.button5Value == value)
                {
                    return;
                }

                this.button5Value = value;

                this.FirePropertyChanged(nameof(this.Button5Value));
                this.FirePropertyChanged(nameof(this.Button5Content));
            }
        }

        /// <summary>
        /// 按鍵5顯示 - 如果大於一千轉換為Ｋ单位
        /// </summary>
        public string Button5Content
        {
            get
            {
                return this.GetDisplayNumber(this.Button5Value);
            }
        }

        /// <summary>
        /// 按鍵6值
        /// </summary>
        private int button6Value = 1000;

        public int Button6Value
        {
            get
            {
                return this.button6Value;
            }

            set
            {
                if (this.button6Value == value)
                {
                    return;
                }

                this.button6Value = value;

                this.FirePropertyChanged(nameof(this.Button6Value));
                this.FirePropertyChanged(nameof(this.Button6Content));
            }
        }

        /// <summary>
        /// 按鍵6顯示 - 如果大於一千轉換為Ｋ单位
        /// </summary>
        public string Button6Content
        {
            get
            {
                return this.GetDisplayNumber(this.Button6Value);
            }
        }

        /// <summary>
        /// 按鍵7值
        /// </summary>
        private int button7Value = 10000;

        public int Button7Value
        {
            get
            {
                return this.button7Value;
            }

            set
            {
                if (this.button7Value == value)
                {
                    return;
                }

                this.button7Value = value;

                this.FirePropertyChanged(nameof(this.Button7Value));
                this.FirePropertyChanged(nameof(this.Button7Content));
            }
        }

        /// <summary>
        /// 按鍵7顯示 - 如果大於一千轉換為Ｋ单位
        /// </summary>
        public string Button7Content
        {
            get
            {
                // With the default value of 10000, 10000 is above the limit and 10000 / 1000 = 10,
                // so this reads "10K" in Set mode and "+10K" otherwise.
                return this.GetDisplayNumber(this.Button7Value);
            }
        }

        /// <summary>
        /// 按鍵8值
        /// </summary>
        private int button8Value = 50000;

        public int Button8Value
        {
            get
            {
                return this.button8Value;
            }

            set
            {
                if (this.button8Value == value)
                {
                    return;
                }

                this.button8Value = value;

                this.FirePropertyChanged(nameof(this.Button8Value));
                this.FirePropertyChanged(nameof(this.Button8Content));
            }
        }

        /// <summary>
        /// 按鍵8顯示 - 如果大於一千轉換為Ｋ单位
        /// </summary>
        public string Button8Content
        {
            get
            {
                return this.GetDisplayNumber(this.Button8Value);
            }
        }

        /// <summary>
        /// 按鍵9值
        /// </summary>
        private int button9Value = 100000;

        public int Button9Value
        {
            get
            {
                return this.button9Value;
            }

            set
            {
                if (this.button9Value == value)
                {
                    return;
                }

                this.button9Value = value;

                this.FirePropertyChanged(nameof(this.Button9Value));
                this.FirePropertyChanged(nameof(this.Button9Content));
            }
        }

        /// <summary>
        /// 按鍵9顯示 - 如果大於一千轉換為Ｋ单位
        /// </summary>
        public string Button9Content
        {
            get
            {
                // With the default value of 100000, this reads "100K" or "+100K".
                return this.GetDisplayNumber(this.Button9Value);
            }
        }

        /// <summary>
        /// 持仓数量
        /// </summary>
        private int positionQty;
        /// <summary>
        /// 线程上下文
        /// </summary>
        private readonly SynchronizationContext synchronizationContext;

        /// <summary>
        /// 持仓数量
        /// </summary>
        public int PositionQty
        {
            get
            {
                return this.positionQty;
            }
            // Re-evaluating CanExecute is posted to the context captured at construction, so a set
            // from a worker thread is handled on that context. This fails if the view model was
            // built where SynchronizationContext.Current was null.
            set
            {
                // An unchanged value raises nothing and posts nothing.
                if (this.positionQty != value)
                {
                    this.positionQty = value;
                    // Post is asynchronous, so CanExecute is re-evaluated later on the captured
                    // context, after the PositionQty notification below has already been raised.
                    synchronizationContext.Post(_ =>
                    {
                        this.PositionQtyClickCommand.RaiseCanExecuteChanged();
                    }, null);
                    this.FirePropertyChanged(nameof(this.PositionQty));
                }
            }
        }

        public NumberSetterControlViewModel()
        {
            // This captures the context of the constructing thread. The PositionQty setter posts
            // to it and does not check it again.
            synchronizationContext = SynchronizationContext.Current;
            // The CanExecute delegate reads PositionQty each time it is queried. PositionQty
            // starts at 0, so the button starts disabled until a non-zero position is set.
            this.PositionQtyClickCommand = new RelayCommand(o => this.PositionQtyClickCommanndExecute(), o => this.PositionQtyClickCommanndCanExecute());
        }

        /// <summary>
        /// 設定器按鈕按下Event
        /// </summary>
        /// <param name="sender">传入的参数</param>
        private void NumberClickCommanndExecute(object sender)
        {
            // A button with no parameter does nothing.
            if (sender == null)
            {
                return;
            }

            // The parameter is turned into text, so both string and numeric parameters are
            // handled. For example, an int 100 becomes "100".
            var tmpSende = sender.ToString();
            // The reset sentinel has to be checked separately because it is not numeric and would
            // otherwise fall through the parse below and be ignored.
            if (tmpSende == this.SetToZero)
            {
                // This resets to 1 in every mode, including add mode.
                this.CurrentNumber = 1;
                return;
            }
            // Any parameter that is neither the sentinel nor an integer is ignored without notice.
            if (int.TryParse(tmpSende, out var parameter))
            {
                if (this.NumberSetterOperatingType == NumberSetterOperatingTypeEnum.Set)
                {
                    // In Set mode the value replaces the quantity. For example, a current quantity
                    // of 7 and a press of 100 gives 100.
                    this.CurrentNumber = parameter;
                }
                else
                {
                    // In any other mode the value is added. For example, 7 plus a press of 100
                    // gives 107, and repeated presses keep adding with no cap applied.
                    this.CurrentNumber += parameter;
                }
            }
        }

        /// <summary>
        /// 取得顯示數字
        /// </summary>
        /// <param name="number">數字</param>
        /// <returns>顯示數字字串，大於千為Ｋ單位</returns>
        private string GetDisplayNumber(int number)
        {
            // Builds the prefix first, then the number. In Set mode 500 gives "" + "500" = "500".
            // In add mode 50000 is above 1000, so 50000 / 1000 = 50 and the result is "+50K". In
            // add mode 1999 becomes "+1K" because of truncation. Values at or below 1000,
            // including zero and negatives, are shown in full.
            return (this.NumberSetterOperatingType == NumberSetterOperatingTypeEnum.Set ? string.Empty : IsAddInsertChar) + (number > ReplaceUnit ? (number / ReplaceUnit) + ReplaceUnitChar : number.ToString());
        }
    }
}
