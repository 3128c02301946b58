/*
 * Shows a color control in a dialog window and returns the user's choice. The constructor starts
 * the control's initial and selected brushes at the given color and passes it the thickness. After
 * the dialog closes, SelectedColor and SelectedThickness read their values back from the control.
 * Button captions come from a Language object used as DataContext, and SetLanguage replaces them.
 * OnApplyTemplate applies the BlackWindow style and wires up the template's close button and title
 * bar.
 */
using ColorDialog.DataStruct;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ColorDialog
{
    /// <summary>
    /// Color Window
    /// </summary>
    public partial class SmallColorDialog
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SmallColorDialog(Color initialColor, int thickness = 1)
        {
            this.InitializeComponent();

            DataContext = m_objLanguage;      // 语言
            // Both brushes begin at the same color, so they match until the user picks a different
            // one.
            colorControl.InitialColorBrush.Color = initialColor;
            colorControl.SelectedColorBrush.Color = initialColor;
            colorControl.SetThickness(thickness);      // 设置粗细
        }

        /// <summary>
        /// 设置语言
        /// </summary>
        public void SetLanguage(string strDetermine,string strCancel,string strTitle,string strThickness)
        {
            m_objLanguage.Determine = strDetermine;
            m_objLanguage.Cancel = strCancel;
            m_objLanguage.Title = strTitle;
            m_objLanguage.Thickness = strThickness;
            // The bindings read the captions when the constructor set DataContext, so it is set again.
            DataContext = null;
            DataContext = m_objLanguage;
        }

        #region 数据

        /// <summary>
        /// Created when the field is initialized, so it already exists when the constructor assigns
        /// it. SetLanguage changes this same instance.
        /// </summary>
        private Language m_objLanguage = new Language();
        /// <summary>
        /// 获取线条颜色
        /// </summary>
        public Color SelectedColor
        {
            get
            {
                return colorControl.SelectedColor;
            }
        }

        /// <summary>
        /// 获取线条粗细
        /// </summary>
        public int SelectedThickness
        {
            get
            {
                return colorControl.SelectedThickness;
            }
        }

        #endregion

        private void Determine_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // ShowDialog returns this value to the caller, which can then read SelectedColor and
            // SelectedThickness.
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        /// <summary>
        /// style 模板化控件初始化完成后调用
        /// </summary>
        public override void OnApplyTemplate()
        {
            var objStyle = FindResource("BlackWindow") as System.Windows.Style;
            // FindResource throws when the key is missing, so this check only catches a resource
            // that is not a Style; the default look then stays.
            if (objStyle == null)
            {
                return;
            }
            Style = objStyle;
            WindowStyle = System.Windows.WindowStyle.None;

            // Each template part is optional, and its handler is attached only if a part with that
            // name and type exists.
            Button objBtnClose = GetTemplateChild("PART_Close") as Button;
            Border objBtnTitleBar = GetTemplateChild("PART_TITLEBAR") as Border;

            if (objBtnClose != null)
            {
                objBtnClose.Click += objBtnClose_Click;
            }

            if (objBtnTitleBar != null)
            {
                objBtnTitleBar.MouseLeftButtonDown += objBorder_MouseLeftButtonDown;
            }
        }
        private void objBtnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }
        private void objBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The title bar is made draggable because WindowStyle None removes the system one.
            this.DragMove();
        }
    }
}
