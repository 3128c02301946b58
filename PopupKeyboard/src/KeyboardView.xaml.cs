using System.Windows.Controls;

namespace PopupKeyboard
{
    /// <summary>
    /// The key pad shown by <see cref="Keyboard"/>; the keys are filled in by Keyboard.Reload.
    /// </summary>
    public partial class KeyboardView : UserControl
    {
        public KeyboardView()
        {
            InitializeComponent();
        }
    }
}
