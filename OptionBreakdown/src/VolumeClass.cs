/*
 * Wraps a single double as a bindable Volume value that notifies listeners whenever it is set.
 */
using OptionBreakdown;
using Prism.Ioc;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using I4Framework;

namespace OptionBreakdown
{
    public class VolumeClass : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler  PropertyChanged;
        /// <summary>
        /// Backing store, starting at 0.
        /// </summary>
        private double volume;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void RaisePropertyChangeEvent(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public double Volume
        {
            get
            {
                return volume;
            }
            // Raises PropertyChanged on every assignment, even when the new value equals the old
            // one.
            set
            {
                volume = value;
                RaisePropertyChangeEvent("Volume");
            }
        }
    }
}
