/*
 * Bindable set of chart style settings, each a value paired with a flag telling whether that
 * setting applies. Every setter stores its value and raises PropertyChanged unconditionally, even
 * when the value is unchanged, so bindings refresh on each assignment. The value properties are
 * virtual so that a subclass such as SeriesModel can also push them to a rendered series. The
 * flags are not virtual.
 */
using System.Windows.Media;
using Prism.Mvvm;
namespace CandlestickChart.Models
{
    public class SettingInfo : BindableBase
    {
        private bool _IsPrimaryColorUsed;
        /// <summary>
        /// The flag and its color are independent; assigning PrimaryColor does not turn this flag
        /// on, and clearing the flag keeps the color.
        /// </summary>
        public bool IsPrimaryColorUsed {
            get { return _IsPrimaryColorUsed; }
            set
            {
                // The notification string must match the property name exactly, or bindings to
                // IsPrimaryColorUsed will not update.
                _IsPrimaryColorUsed = value;
                RaisePropertyChanged("IsPrimaryColorUsed");
            }
        }
        private Color _PrimaryColor;
        /// <summary>
        /// Virtual so an override can mirror the color elsewhere. An override must still call the
        /// base setter, or the backing field and the notification are skipped.
        /// </summary>
        public virtual Color PrimaryColor {
            get { return _PrimaryColor; }
            set
            {
                _PrimaryColor = value;
                RaisePropertyChanged("PrimaryColor");
            }
        }
        private bool _IsSecondaryColorUsed;
        public bool IsSecondaryColorUsed {
            get { return _IsSecondaryColorUsed; }
            set
            {
                _IsSecondaryColorUsed = value;
                RaisePropertyChanged("IsSecondaryColorUsed");
            }
        }
        private Color _SecondaryColor;
        public virtual Color SecondaryColor {
            get { return _SecondaryColor; }
            set
            {
                _SecondaryColor = value;
                RaisePropertyChanged("SecondaryColor");
            }
        }
        private bool _IsBorderColorUsed;
        public bool IsBorderColorUsed {
            get { return _IsBorderColorUsed; }
            set
            {
                _IsBorderColorUsed = value;
                RaisePropertyChanged("IsBorderColorUsed");
            }
        }
        private Color _BorderColor;
        public virtual Color BorderColor {
            get { return _BorderColor; }
            set
            {
                _BorderColor = value;
                RaisePropertyChanged("BorderColor");
            }
        }
        private bool _IsBackgroundColorUsed;
        public bool IsBackgroundColorUsed {
            get { return _IsBackgroundColorUsed; }
            set
            {
                _IsBackgroundColorUsed = value;
                RaisePropertyChanged("IsBackgroundColorUsed");
            }
        }
        private Color _BackgroundColor;
        public virtual Color BackgroundColor {
            get { return _BackgroundColor; }
            set
            {
                _BackgroundColor = value;
                RaisePropertyChanged("BackgroundColor");
            }
        }
        private bool _IsForegroundColorUsed;
        public bool IsForegroundColorUsed {
            get { return _IsForegroundColorUsed; }
            set
            {
                _IsForegroundColorUsed = value;
                RaisePropertyChanged("IsForegroundColorUsed");
            }
        }
        private Color _ForegroundColor;
        public virtual Color ForegroundColor {
            get { return _ForegroundColor; }
            set
            {
                _ForegroundColor = value;
                RaisePropertyChanged("ForegroundColor");
            }
        }
        private bool _IsStrokeUsed;
        /// <summary>
        /// SeriesModel turns this flag on in its constructor.
        /// </summary>
        public bool IsStrokeUsed {
            get { return _IsStrokeUsed; }
            set
            {
                _IsStrokeUsed = value;
                RaisePropertyChanged("IsStrokeUsed");
            }
        }
        private Color _Stroke;
        /// <summary>
        /// SeriesModel overrides this to also set the stroke color of its series.
        /// </summary>
        public virtual Color Stroke {
            get { return _Stroke; }
            set
            {
                _Stroke = value;
                RaisePropertyChanged("Stroke");
            }
        }
        private bool _IsThicknessUsed;
        public bool IsThicknessUsed {
            get { return _IsThicknessUsed; }
            set
            {
                _IsThicknessUsed = value;
                RaisePropertyChanged("IsThicknessUsed");
            }
        }
        private int _Thickness;
        /// <summary>
        /// Thickness is an int here; SeriesModel copies it to the series StrokeThickness.
        /// </summary>
        public virtual int Thickness {
            get { return _Thickness; }
            set
            {
                _Thickness = value;
                RaisePropertyChanged("Thickness");
            }
        }
        private bool _IsBorderThicknessUsed;
        public bool IsBorderThicknessUsed {
            get { return _IsBorderThicknessUsed; }
            set
            {
                _IsBorderThicknessUsed = value;
                RaisePropertyChanged("IsBorderThicknessUsed");
            }
        }
        private int _BorderThickness;
        /// <summary>
        /// BorderThickness has no override in SeriesModel and is only stored and announced.
        /// </summary>
        public virtual int BorderThickness {
            get { return _BorderThickness; }
            set
            {
                _BorderThickness = value;
                RaisePropertyChanged("BorderThickness");
            }
        }
        /// <summary>
        /// Sets every flag to false through the backing fields, so construction raises no
        /// PropertyChanged. Colors and thicknesses keep their type defaults.
        /// </summary>
        public SettingInfo()
        {
            _IsPrimaryColorUsed = false;
            _IsSecondaryColorUsed = false;
            _IsBorderColorUsed = false;
            _IsBackgroundColorUsed = false;
            _IsForegroundColorUsed = false;
            _IsStrokeUsed = false;
            _IsThicknessUsed = false;
            _IsBorderThicknessUsed = false;
        }
    }
}
