/*
 * Keeps an order quantity, CurrentNumber, that nine preset buttons either replace or add to,
 * depending on NumberSetterOperatingType. A clicked preset arrives as a command parameter, is
 * parsed in NumberClickCommanndExecute and written through the CurrentNumber setter, which raises
 * the change notification the view binds to. Each button pairs a stored value with a label that
 * GetDisplayNumber computes from that value and the current mode, so changing either one refreshes
 * the label. PositionQty feeds a second command that copies the position's size into the quantity.
 * That command's enabled state is refreshed by posting to the SynchronizationContext captured at
 * construction.
 */
using Puzzle.Predefine.Domains.Infrastructure;
using System;
using System.Collections.Concurrent;
using Puzzle.Predefine.Command;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using SpreadTrade.DataModels;
using static I4Framework.Define;
using I4Framework;

namespace SpreadTrade.ViewModels
{
    /// <summary>
    /// Holds the order quantity and nine preset buttons. In Set mode a button replaces the
    /// quantity, and in any other mode it adds to it.
    /// </summary>
    public class NumberSetterControlViewModel : BindingDataBase
    {
        #region Fields

        /// <summary>
        /// Assigned in the constructor through the PositionQtyClickCommand setter, and read by the
        /// PositionQty setter to refresh its enabled state.
        /// </summary>
        private Puzzle.Predefine.Command.RelayCommand positionQtyClickCommand;

        /// <summary>
        /// Serves both as the label threshold and divisor in GetDisplayNumber and as the base of
        /// the Button6 to Button9 presets, so changing it changes those presets and how every label
        /// is shortened.
        /// </summary>
        private const int ReplaceUnit = 1000;
        /// <summary>
        /// Appended after the divided value, so 10000 is shown as "10" followed by this suffix.
        /// </summary>
        private const string ReplaceUnitChar = "K";
        /// <summary>
        /// Put before every label in any mode other than Set, to show that a click adds to the
        /// quantity.
        /// </summary>
        private const string IsAddInsertChar = "+";
        /// <summary>
        /// Signed. The command uses its absolute value, and a value of zero disables the command.
        /// </summary>
        private int positionQty;
        #endregion

        #region construction
        public NumberSetterControlViewModel()
        {
            // Must be built on a thread that has a SynchronizationContext, normally the UI thread.
            // Otherwise this stays null and setting PositionQty throws.
            this.synchronizationContext = SynchronizationContext.Current;
            // Set through the property so that a binding is notified of the command. positionQty
            // starts at 0, so the command stays disabled until a nonzero position arrives.
            PositionQtyClickCommand = new Puzzle.Predefine.Command.RelayCommand(o => PositionQtyClickCommanndExecute(), o => PositionQtyClickCommanndCanExecute());
        }
        #endregion

        #region Properties

        /// <summary>
        /// A new original value also resets CurrentNumber to it. Setting the same value leaves an
        /// edited CurrentNumber as it is.
        /// </summary>
        public int OriginalNumber
        {
            get
            {
                return this.originalNumber;
            }
            set
            {
                if (this.originalNumber != value)
                {
                    this.originalNumber = value;
                    this.CurrentNumber = value;
                    this.FirePropertyChanged(nameof(this.OriginalNumber));
                    // When CurrentNumber differed, its setter has already raised this, so
                    // listeners see it twice. When it already matched, this line is the only
                    // notification.
                    this.FirePropertyChanged(nameof(this.CurrentNumber));
                }
            }
        }

        public int CurrentNumber
        {
            get
            {
                return this.currentNumber;
            }
            set
            {
                // Only a real change notifies, so writing the quantity it already holds, for
                // example clicking the preset already shown in Set mode, raises nothing.
                if (this.currentNumber != value)
                {
                    this.currentNumber = value;
                    this.FirePropertyChanged(nameof(this.CurrentNumber));
                }
            }
        }

        public NumberSetterOperatingTypeEnum NumberSetterOperatingType
        {
            get
            {
                return this.numberSetterOperatingType;
            }
            set
            {
                // Assigning the same mode skips both the settings write and the label refresh.
                if (this.numberSetterOperatingType != value)
                {
                    this.numberSetterOperatingType = value;
                    // The mode is stored under this key as its integer value, so renumbering the
                    // enum members changes what saved settings mean.
                    I4Framework.Func.SetAppCommonProperty("SpreadTrade_NumberSetterOperatingType", ((int)this.numberSetterOperatingType).ToString(), false, null);
                    this.FirePropertyChanged(nameof(this.NumberSetterOperatingType));
                    // Every label carries the mode's "+" prefix, so all nine are refreshed.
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
        }
        #endregion

        #region Commands

        /// <summary>
        /// Each read returns a new command instance.
        /// </summary>
        public ICommand NumberClickCommand
        {
            get
            {
                // Built without a can-execute delegate. The parameter is passed on to
                // NumberClickCommanndExecute unchanged.
                return new Puzzle.Predefine.Command.RelayCommand<Object>(this.NumberClickCommanndExecute);
            }
        }

        public Puzzle.Predefine.Command.RelayCommand PositionQtyClickCommand
        {
            get
            {
                return positionQtyClickCommand;
            }
            set
            {
                positionQtyClickCommand = value;
                FirePropertyChanged(nameof(PositionQtyClickCommand));
            }
        }
        private void PositionQtyClickCommanndExecute()
        {
            // Uses the size of the position, so -3 gives 3. CanExecute already refuses zero, and
            // the 1 covers a direct call.
            CurrentNumber = PositionQty == 0 ? 1 : Math.Abs(PositionQty);
        }

        /// <summary>
        /// Queried again after the PositionQty setter posts RaiseCanExecuteChanged.
        /// </summary>
        private bool PositionQtyClickCommanndCanExecute()
        {
            return PositionQty != 0;
        }
        #endregion


        #region button         
        /// <summary>
        /// Command parameter text that resets the quantity to 1, not 0.
        /// </summary>
        public string SetToZero { get; } = "SetToZero";

        /// <summary>
        /// All nine value setters follow this pattern: a changed preset also raises its Content
        /// property, so the label tracks the value. Any int is accepted, and a negative preset is
        /// shown unshortened because only values above ReplaceUnit are divided.
        /// </summary>
        public int Button1Value
        {
            get
            {
                return this.button1Value;
            }
            set
            {
                if (this.button1Value != value)
                {
                    this.button1Value = value;
                    this.FirePropertyChanged(nameof(this.Button1Value));
                    this.FirePropertyChanged(nameof(this.Button1Content));
                }
            }
        }

        /// <summary>
        /// Computed on every read from the value and the mode. Nothing is cached, so both the value
        /// setter and the mode setter must raise it.
        /// </summary>
        public string Button1Content
        {
            get
            {
                return this.GetDisplayNumber(this.Button1Value);
            }
        }

        public int Button2Value
        {
            get
            {
                return this.button2Value;
            }
            set
            {
                if (this.button2Value != value)
                {
                    this.button2Value = value;
                    this.FirePropertyChanged(nameof(this.Button2Value));
                    this.FirePropertyChanged(nameof(this.Button2Content));
                }
            }
        }

        public string Button2Content
        {
            get
            {
                return this.GetDisplayNumber(this.Button2Value);
            }
        }

        public int Button3Value
        {
            get
            {
                return this.button3Value;
            }
            set
            {
                if (this.button3Value != value)
                {
                    this.button3Value = value;
                    this.FirePropertyChanged(nameof(this.Button3Value));
                    this.FirePropertyChanged(nameof(this.Button3Content));
                }
            }
        }

        public string Button3Content
        {
            get
            {
                return this.GetDisplayNumber(this.Button3Value);
            }
        }

        public int Button4Value
        {
            get
            {
                return this.button4Value;
            }
            set
            {
                if (this.button4Value != value)
                {
                    this.button4Value = value;
                    this.FirePropertyChanged(nameof(this.Button4Value));
                    this.FirePropertyChanged(nameof(this.Button4Content));
                }
            }
        }

        public string Button4Content
        {
            get
            {
                return this.GetDisplayNumber(this.Button4Value);
            }
        }

        public int Button5Value
        {
            get
            {
                return this.button5Value;
            }
            set
            {
                if (this.button5Value != value)
                {
                    this.button5Value = value;
                    this.FirePropertyChanged(nameof(this.Button5Value));
                    this.FirePropertyChanged(nameof(this.Button5Content));
                }
            }
        }

        public string Button5Content
        {
            get
            {
                return this.GetDisplayNumber(this.Button5Value);
            }
        }

        public int Button6Value
        {
            get
            {
                return this.button6Value;
            }
            set
            {
                if (this.button6Value != value)
                {
                    this.button6Value = value;
                    this.FirePropertyChanged(nameof(this.Button6Value));
                    this.FirePropertyChanged(nameof(this.Button6Content));
                }
            }
        }

        public string Button6Content
        {
            get
            {
                return this.GetDisplayNumber(this.Button6Value);
            }
        }

        public int Button7Value
        {
            get
            {
                return this.button7Value;
            }
            set
            {
                if (this.button7Value != value)
                {
                    this.button7Value = value;
                    this.FirePropertyChanged(nameof(this.Button7Value));
                    this.FirePropertyChanged(nameof(this.Button7Content));
                }
            }
        }

        public string Button7Content
        {
            get
            {
                return this.GetDisplayNumber(this.Button7Value);
            }
        }

        public int Button8Value
        {
            get
            {
                return this.button8Value;
            }
            set
            {
                if (this.button8Value != value)
                {
                    this.button8Value = value;
                    this.FirePropertyChanged(nameof(this.Button8Value));
                    this.FirePropertyChanged(nameof(this.Button8Content));
                }
            }
        }

        public string Button8Content
        {
            get
            {
                return this.GetDisplayNumber(this.Button8Value);
            }
        }

        public int Button9Value
        {
            get
            {
                return this.button9Value;
            }
            set
            {
                if (this.button9Value != value)
                {
                    this.button9Value = value;
                    this.FirePropertyChanged(nameof(this.Button9Value));
                    this.FirePropertyChanged(nameof(this.Button9Content));
                }
            }
        }

        public string Button9Content
        {
            get
            {
                return this.GetDisplayNumber(this.Button9Value);
            }
        }

        public int PositionQty
        {
            get
            {
                return positionQty;
            }
            set
            {
                // An unchanged position posts nothing and raises nothing.
                if (positionQty != value)
                {
                    positionQty = value;
                    // Posted to the captured context so that can-execute handlers run on that
                    // thread, whatever thread sets the position. The property change below is
                    // still raised on the caller's thread.
                    synchronizationContext.Post(_ =>
                    {
                        // Runs later on the captured context. Listeners then query CanExecute,
                        // which reads the latest PositionQty rather than the value at posting
                        // time.
                        PositionQtyClickCommand.RaiseCanExecuteChanged();
                    }, null);
                    FirePropertyChanged(nameof(PositionQty));
                }
            }
        }
        #endregion

        #region private

        /// <summary>
        /// Starts at 0, so assigning 0 first changes nothing and leaves CurrentNumber at its
        /// starting 1.
        /// </summary>
        private int originalNumber;
        /// <summary>
        /// Starts at 1, the same value SetToZero restores.
        /// </summary>
        private int currentNumber = 1;
        /// <summary>
        /// The constructor does not read the stored setting, so the mode starts at the enum's zero
        /// value until it is assigned.
        /// </summary>
        private NumberSetterOperatingTypeEnum numberSetterOperatingType;

        #region button
        /// <summary>
        /// Presets 1 to 5 are below ReplaceUnit and show in full, for example "500", or "+500" in
        /// add mode.
        /// </summary>
        private int button1Value = 1;
        private int button2Value = 5;
        private int button3Value = 10;
        private int button4Value = 100;
        private int button5Value = 500;

        /// <summary>
        /// These give 1000, 10000, 50000 and 100000. The labels read "1000", "10K", "50K" and
        /// "100K", because only values above 1000 are shortened.
        /// </summary>
        private int button6Value = ReplaceUnit;
        private int button7Value = 10 * ReplaceUnit;
        private int button8Value = 50 * ReplaceUnit;
        private int button9Value = 100 * ReplaceUnit;
        #endregion
        /// <summary>
        /// Captured once in the constructor and used only by the PositionQty setter.
        /// </summary>
        private readonly System.Threading.SynchronizationContext synchronizationContext;
        private void NumberClickCommanndExecute(object sender)
        {
            // A null parameter is ignored.
            if (sender == null)
            {
                return;
            }

            // The parameter must be the plain number or the SetToZero text. A label such as "10K"
            // fails to parse and is ignored, while "+5" parses as 5 because a leading sign is
            // allowed.
            string strNumber = sender.ToString();

            // An exact, case-sensitive comparison: "settozero" falls through to parsing, fails and
            // is ignored.
            if (strNumber == this.SetToZero)
            {
                this.CurrentNumber = 1;
                return;
            }

            int number;
            // Text that is neither SetToZero nor an integer is ignored. In add mode, 10 followed
            // by a 5 button gives 15.
            if (int.TryParse(strNumber, out number))
            {
                // Every mode other than Set adds, so any added enum member would behave like add
                // mode.
                if (this.NumberSetterOperatingType == NumberSetterOperatingTypeEnum.Set)
                {
                    this.CurrentNumber = number;
                }
                else
                {
                    // Nothing caps the total, so repeated clicks keep growing the quantity. For
                    // example, 1 plus the 10000 preset gives 10001.
                    this.CurrentNumber = this.CurrentNumber + number;
                }
            }
        }

        /// <summary>
        /// Example in Set mode: 50000 is above 1000, so it gives 50000 / 1000 = 50 and the label
        /// "50K", while 500 stays "500".
        /// </summary>
        private string GetDisplayNumber(int number)
        {
            // Integer division truncates, so 1500 shows as "1K" and 1000 shows in full as "1000".
            // Add mode prefixes "+", for example "+10K".
            return (this.NumberSetterOperatingType == NumberSetterOperatingTypeEnum.Set ? string.Empty : IsAddInsertChar) +
                (number > ReplaceUnit ? (number / ReplaceUnit).ToString() + ReplaceUnitChar : number.ToString());
        }
        #endregion
    }
}
