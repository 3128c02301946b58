/*
 * Dialog for reserve-order start and end times: the model constructor copies the checkbox states
 * and times into the controls, dragging the grid with the left button moves the window, and the
 * buttons report the choice through DialogResult.
 */
using SpreadTechChart.Models;
using System.Windows;
using System.Windows.Input;

namespace SpreadTechChart.Views
{
    /// <summary>
    /// ReserveWindowView.xaml 的交互逻辑
    /// </summary>
    public partial class ReserveWindowView : Window
    {
        public ReserveWindowView(ReserveOrderInfoModel reserveOrderInfo)
        {
            InitializeComponent();
            if(reserveOrderInfo !=null)
            {
                chb_Start.IsChecked = reserveOrderInfo.StartTimeChecked;
                chb_End.IsChecked = reserveOrderInfo.EndTimeChecked;
                cmb_Start.Time = reserveOrderInfo.StartTime;
                cmb_End.Time = reserveOrderInfo.EndTime;
            }
        }

        public ReserveWindowView()
        {
            InitializeComponent();
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove throws unless the left button is down, hence the check above.
                this.DragMove();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog also closes it.
            this.DialogResult = true;
        }
    }
}
