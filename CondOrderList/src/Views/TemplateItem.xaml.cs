/*
 * A removable template entry shown in a ComboBox; its close button takes the entry out of that
 * ComboBox and writes its guid with null values to the shared template file.
 */
using System.Windows.Controls;

namespace CondOrderList.Views
{
    /// <summary>
    /// TemplateItem.xaml 的交互逻辑
    /// </summary>
    public partial class TemplateItem : UserControl
    {
        private ComboBox parent;
        private string guid = "";
        public TemplateItem(ComboBox comboBox, string guid)
        {
            InitializeComponent();
            this.parent = comboBox;
            this.guid = guid;
        }

        private void btn_close_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Removal goes through the ComboBox passed to the constructor, so the item is expected
            // to sit in that same ComboBox.
            this.parent.Items.Remove(this);
            TCoreAPI.Util.WriteString(this.guid, null, null, CondOrderListView.template_file, "utf-8");
        }
    }
}
