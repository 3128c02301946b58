/*
 * Holds one editable entry of a calculation list as bindable properties. Each setter stores the
 * new value and raises PropertyChanged only when it differs, so assigning the same value again
 * stays silent. Setting Qty also sends a framework command message before its notification.
 * Oristyle, Cell and Operation are plain public fields with no change notification.
 */
using I4Framework;
using static I4Framework.Define;
using System.Windows;
using System.Windows.Controls;

namespace PositionTracker
{
	public class CalMember : System.ComponentModel.INotifyPropertyChanged
	{
		private string _SymbolName;

		private string _ColumHeader;

		private string _Symbol;

		private decimal _Dec;

		private decimal _Qty;

		public Style Oristyle;

		public DataGridCell Cell;

		public OperationCal Operation = OperationCal.Non;

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises the event only when a handler is attached, naming the changed property.
		/// </summary>
		protected void Notify(string propName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
			}
		}

		public string SymbolName
		{
			get
			{
				return _SymbolName;
			}
			set
			{
				if (!(_SymbolName == value))
				{
					_SymbolName = value;
					Notify("SymbolName");
				}
			}
		}

		public string ColumHeader
		{
			get
			{
				return _ColumHeader;
			}
			set
			{
				if (!(_ColumHeader == value))
				{
					_ColumHeader = value;
					Notify("ColumHeader");
				}
			}
		}

		public string Symbol
		{
			get
			{
				return _Symbol;
			}
			set
			{
				if (!(_Symbol == value))
				{
					_Symbol = value;
					Notify("Symbol");
				}
			}
		}

		public decimal Dec
		{
			get
			{
				return _Dec;
			}
			set
			{
				if (!(_Dec == value))
				{
					_Dec = value;
					Notify("Dec");
				}
			}
		}

		public decimal Qty
		{
			get
			{
				return _Qty;
			}
			set
			{
				if (!(_Qty == value))
				{
					_Qty = value;
					// Sent on each real change of Qty, before listeners get the PropertyChanged
					// notification for Qty.
					MessageType messageType = MessageType.Command;
					string arg = "PositionTracker_RestartCalTool";
					Func.SendMessage(this, messageType, null, arg);
					Notify("Qty");
				}
			}
		}

		/// <summary>
		/// A fixed string computed on each read, not stored.
		/// </summary>
		public string Multi => "×";
	}
}
