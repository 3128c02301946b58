/*
 * A chart annotation view that swaps between two images on hover and, on a left-button press,
 * opens a NoMoreDataCard as a modal dialog owned by the window that contains the annotation.
 */
using TechChart.Views;
using System.Windows;
using System.Windows.Input;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Core.Extensions;

namespace TechChart.Annotations
{
    public partial class NoMoreDataAnnotationView : CustomAnnotation
    {
        public NoMoreDataAnnotationView()
        {
            this.InitializeComponent();

            this.DefaultStyleKey = typeof(NoMoreDataAnnotationView);
        }

        private void CustomAnnotation_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Window owner = Window.GetWindow(this);

            NoMoreDataCard card = new NoMoreDataCard
            {
                Owner = owner,
            };

            // ShowDialog blocks this handler until the card closes, and the Owner keeps the card
            // above that window.
            card.ShowDialog();
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            img1.Visibility = Visibility.Hidden;
            img2.Visibility = Visibility.Visible;
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            img1.Visibility = Visibility.Visible;
            img2.Visibility = Visibility.Hidden;
        }
    }
}
