/*
 * A ListBoxItem subclass with its own default style key, used as a template item of a fixed
 * TemplateItemType. When the template is applied, the part named PART_DeleteButton is looked up
 * and its clicks are forwarded to DeleteButtonClick. With showDeleteButton the button appears only
 * while the mouse is over the item; otherwise it is collapsed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using IntercommoditySpread.Converters;
using IntercommoditySpread.Enums;

namespace IntercommoditySpread.ViewModels
{
    /// <summary>
    /// 样板ListboxItem
    /// </summary>
    internal class TemplateItemControl : ListBoxItem
    {
        private bool _showDeleteButton;

        public readonly TemplateItemType Type;
        
        static TemplateItemControl()
        {
            // Makes WPF look up the default style for this type instead of ListBoxItem's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TemplateItemControl), new FrameworkPropertyMetadata(typeof(TemplateItemControl)));
        }

        public event Action DeleteButtonClick;

        public TemplateItemControl(TemplateItemType type, bool showDeleteButton)
        {
            _showDeleteButton = showDeleteButton;
            Type = type;
        }

        public override void OnApplyTemplate()
        {
            // If the template has no such part, or the part is not a Button, nothing is wired.
            if (Template.FindName("PART_DeleteButton", this) is Button deleteButton)
            {
                deleteButton.Click += (s, e) => { DeleteButtonClick?.Invoke(); };

                if (_showDeleteButton)
                {
                    // Visibility follows the item's own IsMouseOver. Hidden keeps the button's
                    // space reserved, so the layout does not shift on hover.
                    var visibilityBinding = new Binding("IsMouseOver")
                    {
                        Converter = new Converters.BooleanToVisibilityConverter {InvisibleType = Visibility.Hidden},
                        Source = this
                    };
                    deleteButton.SetBinding(VisibilityProperty, visibilityBinding);
                }
                else
                {
                    deleteButton.Visibility = Visibility.Collapsed;
                }
            }

            base.OnApplyTemplate();
        }
    }
}
