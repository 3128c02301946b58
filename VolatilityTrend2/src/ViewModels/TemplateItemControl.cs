/*
 * A list box item that carries a fixed item type and wires up a delete button taken from its
 * control template. The constructor records whether deleting is offered. When the template is
 * applied, the button's click is forwarded to DeleteButtonClick. The button's visibility then
 * either follows mouse hover or stays hidden.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using VolatilityTrend2.Converters;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Views;

namespace VolatilityTrend2.ViewModels
{
    /// <summary>
    /// テンプレートアイテムコントロールクラス
    /// </summary>
    class TemplateItemControl : ListBoxItem
    {
        /// <summary>
        /// 削除ボタン
        /// </summary>
        private bool _showDeleteButton;
        /// <summary>
        /// テンプレートアイテム種別
        /// </summary>
        public readonly TemplateItemType Type;

        static TemplateItemControl()
        {
            // WPF looks up the default style by this type rather than by ListBoxItem, so that
            // style must supply the template holding PART_DeleteButton.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TemplateItemControl), new FrameworkPropertyMetadata(typeof(TemplateItemControl)));
        }

        /// <summary>
        /// 削除ボタンをクリック時
        /// </summary>
        public event Action DeleteButtonClick;
        public TemplateItemControl(TemplateItemType type, bool showDeleteButton)
        {
            _showDeleteButton = showDeleteButton;
            Type = type;
        }

        /// <summary>
        /// テンプレートを適用
        /// </summary>
        public override void OnApplyTemplate()
        {

            // If the template has no element named PART_DeleteButton, or that element is not a
            // Button, nothing is wired and DeleteButtonClick is never raised.
            if (Template.FindName("PART_DeleteButton", this) is Button deleteButton)
            {
                deleteButton.Click += (s, e) => { DeleteButtonClick?.Invoke(); };
                if (_showDeleteButton)
                {
                    var converter = new Converters.BooleanToVisibilityConverter()
                    {
                        InvisibleType = Visibility.Hidden
                    };
                    // Binding to the item's own IsMouseOver shows the button only while the
                    // pointer is over this row. Hidden, unlike Collapsed, keeps the button's
                    // layout space, so the row does not resize on hover.
                    Binding binding = new Binding("IsMouseOver") { Source = this, Converter = converter };
                    deleteButton.SetBinding(VisibilityProperty, binding);
                }
                else
                {
                    deleteButton.Visibility = Visibility.Hidden;
                }
            }
            base.OnApplyTemplate();
        }
    }
}
