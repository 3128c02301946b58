/*
 * Holds one chart setting row's product, symbol and template name as bindable strings. Each setter
 * raises PropertyChanged only when the new value differs from the stored one. DoNotify lets
 * outside code raise the event for any property name. dataobj starts out pointing at the instance
 * itself and can be replaced.
 */
using System.ComponentModel;

namespace ChartSetting
{
    public class ChartSettingData : INotifyPropertyChanged
    {
        //-----------------------------------------------
        public void DoNotify(string propName)
        {
            Notify(propName);
        }
        //-----------------------------------------------
        private string _Product    = "";
        private string _Symbol     = "";
        private string _TemplateName  = "";

        private object _dataobj;
        //-----------------------------------------------
        //Constructor
        public ChartSettingData()
        {
            // dataobj refers back to this same instance until a caller assigns another object.
            _dataobj = this;
        }
        //-----------------------------------------------
        public object dataobj 
        {
            set { _dataobj = value; }
            get { return _dataobj; }
        }
        //-----------------------------------------------
        public string RowTitle
        {
            // RowTitle always reads as an empty string and discards anything assigned, so it never
            // raises a notification.
            get { return ""; }
            set { }
        }
        public string Product
        {
            get { return _Product; }
            set
            {
                // String inequality compares text, so assigning the same text again raises no
                // event, but changing from "" to null does.
                if (_Product != value)
                {
                    _Product = value;
                    Notify("Product");
                }
            }
        }
        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                if (_Symbol != value)
                {
                    _Symbol = value;
                    Notify("Symbol");
                }
            }
        }
        public string TemplateName
        {
            get { return _TemplateName; }
            set
            {
                if (_TemplateName != value)
                {
                    _TemplateName = value;
                    Notify("TemplateName");
                }
            }
        }
        //-----------------------------------------------
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            // With no subscribers the event field is null, and invoking it directly would throw a
            // NullReferenceException.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        //-----------------------------------------------
    }
}
