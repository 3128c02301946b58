/*
 * Bindable state for the user panel; each setter raises PropertyChanged only when the value
 * changes.
 */
using Prism.Mvvm;
using System.Windows.Media;

namespace WidgetsContainer.ViewModels
{
    /// <summary>The user panel: member name and the expiry dates and warning of the account and of the API.</summary>
    public class UserInfoViewModel : BindableBase
    {
        /// <summary>
        /// Strings start as "" rather than null, so bindings show nothing until they are set.
        /// </summary>
        private string vipName = "";
        private string dCoreExpireAt = "";
        private string dCoreExpireAtStatus = "";
        /// <summary>
        /// Until set, the expiry badge has a transparent background and white text.
        /// </summary>
        private Brush dCoreExpireAtBG = Brushes.Transparent;
        private Brush dCoreExpireAtFG = Brushes.White;
        private bool isAPIDate;
        private string mcExpire = "";
        private string mcExpireAsp = "";

        public string VIP_NAME { get { return vipName; } set { SetProperty(ref vipName, value); } }
        public string DCoreExpireAt { get { return dCoreExpireAt; } set { SetProperty(ref dCoreExpireAt, value); } }
        public string DCoreExpireAt_Status { get { return dCoreExpireAtStatus; } set { SetProperty(ref dCoreExpireAtStatus, value); } }
        public Brush DCoreExpireAt_BG { get { return dCoreExpireAtBG; } set { SetProperty(ref dCoreExpireAtBG, value); } }
        public Brush DCoreExpireAt_FG { get { return dCoreExpireAtFG; } set { SetProperty(ref dCoreExpireAtFG, value); } }
        /// <summary>
        /// Plain flag; nothing in this class links it to the other properties.
        /// </summary>
        public bool IsAPIDate { get { return isAPIDate; } set { SetProperty(ref isAPIDate, value); } }
        public string MCExpire { get { return mcExpire; } set { SetProperty(ref mcExpire, value); } }
        public string MCExpireAsp { get { return mcExpireAsp; } set { SetProperty(ref mcExpireAsp, value); } }
    }
}
