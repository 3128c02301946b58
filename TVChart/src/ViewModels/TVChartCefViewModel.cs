/*
 * A view model with no state whose only behaviour is prefixing log messages with its class tag and
 * passing them on to TVChartModule.WriteLog.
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
    public class TVChartCefViewModel : ViewModelBase
    {
        public TVChartCefViewModel() 
        {
            
        }
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            TVChartModule.WriteLog("[TVChartCefViewModel]" + strMsg, bIsException);
        }
    }
}
