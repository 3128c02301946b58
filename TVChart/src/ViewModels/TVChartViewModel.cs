/*
 * Exposes the period and header height held in a TVChartData instance as bindable properties. Each
 * setter raises a change notification only when the new value differs. Log messages go to the
 * module logger with a class tag.
 */
using System;
using System.Drawing.Imaging;
using System.Timers;
using System.Security.Principal;

using System.Windows;
using TVChart.Models;
using Prism.Commands;
using Prism.Regions;
using System.Windows.Interop;

namespace TVChart.ViewModels
{
    public class TVChartViewModel : ViewModelBase
    {
        public TVChart.Views.TVChartView parent;
        public int objectType_Period
        {
            get
            {
                return m_objModel.objectType_Period;
            }
            set
            {
                // Returning on equal values keeps bindings from getting redundant change
                // notifications.
                if (m_objModel.objectType_Period == value)
                { return; }
                m_objModel.objectType_Period = value;
                OnPropertyChanged("objectType_Period");
            }
        }
        public string HeaderHeight
        {
            get
            {
                return m_objModel.HeaderHeight;
            }
            set
            {
                if (m_objModel.HeaderHeight == value)
                { return; }
                m_objModel.HeaderHeight = value;
                OnPropertyChanged("HeaderHeight");
            }
        }
        /// <summary>
        /// The field initializer creates the model before any property can be read, so getters
        /// never see null.
        /// </summary>
        private TVChartData m_objModel = new TVChartData();


        public TVChartViewModel() 
        {
            
        }
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            // The prefix marks which class wrote each entry in the shared module log.
            TVChartModule.WriteLog("[TVChartViewModel]" + strMsg, bIsException);
        }
    }
}
