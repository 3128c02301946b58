/*
 * View models for selectable header items whose colours follow their selection state. The
 * IsSelected setter stores the flag through SetProperty and then raises change notifications for
 * BGColor and FGColor, so bound views re-read the computed brushes. Those brushes are fixed
 * colours or named resources looked up through Func.GetResource.
 */
#nullable disable
using PositionTracker.ViewModels;
using Prism.Mvvm;
using System.Windows.Media;
using I4Framework;

namespace PositionTracker.ViewModels
{
   public class CallPutItemViewModel : BindableBase
   {
      private string _Header;
      private bool _IsSelected;
      public string Header
      {
         get { return _Header; }
         set { SetProperty(ref _Header, value); }
      }
      /// <summary>
      /// Tag raises no change notification, so BGColor reflects a new Tag only after IsSelected
      /// next raises its notifications.
      /// </summary>
      public string Tag { get; set; }
      public bool IsSelected
      {
         get { return _IsSelected; }
         set
         {
            SetProperty(ref _IsSelected, value);
            RaisePropertyChanged(nameof(BGColor));
            RaisePropertyChanged(nameof(FGColor));
         }
      }
      public SolidColorBrush BGColor
      {
         get
         {
            if (IsSelected)
            {
                    // Selected items tagged exactly "Call" or "Put" get dark orange, and any other
                    // selected item gets the BuyBG resource, which the as-cast turns into null if
                    // that resource is not a SolidColorBrush.
                    if (Tag == "Call" || Tag == "Put")
                        return Brushes.DarkOrange;
                    else
                        return Func.GetResource("BuyBG") as SolidColorBrush;
            }
            else return Brushes.Transparent;
         }
         // Assigned values are discarded, and the getter always recomputes from IsSelected and
         // Tag.
         set { }
      }
      public SolidColorBrush FGColor
      {
         get
         {
            if (IsSelected)
               return Brushes.White;
            else
               return Func.GetResource("DataGridFG") as SolidColorBrush;
         }
         set { }
      }
   }

   public class MonthItemViewModel : BindableBase
   {
      private string _Header;
      private bool _IsSelected;
      public string Header
      {
         get { return _Header; }
         set { SetProperty(ref _Header, value); }
      }
      public bool IsSelected
      {
         get { return _IsSelected; }
         set
         {
            SetProperty(ref _IsSelected, value);
            RaisePropertyChanged(nameof(BGColor));
            RaisePropertyChanged(nameof(FGColor));
         }
      }
      public SolidColorBrush BGColor
      {
         get
         {
            // Unlike the call/put item, every selected month uses the SellBG resource.
            if (IsSelected)
               return Func.GetResource("SellBG") as SolidColorBrush;
            else
               return Brushes.Transparent;
         }
         set { }
      }
      public SolidColorBrush FGColor
      {
         get
         {
            if (IsSelected)
               return Brushes.White;
            else
               return Func.GetResource("DataGridFG") as SolidColorBrush;
         }
         set { }
      }
   }
}
