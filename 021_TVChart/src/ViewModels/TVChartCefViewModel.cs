using System;
using System.Drawing.Imaging;
using System.Timers;
using System.Security.Principal;

using System.Windows;
using TVChart.Models;
using TVChart.Charting;
using I4.Framework.Prism;
using Prism.Commands;
using Prism.Regions;
using System.Windows.Interop;
using I4.Framework.Prism.Events;
using ReadWriteService;
using Object = I4.Framework.ReadWriteService.Object;
using I4.Framework.CoreAPI;
using I4.Framework.Prism.Mobile;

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
