/*
 * A list box item whose template has a delete button part. Clicking the button raises
 * DeleteButtonClick; when the button is to be shown, its visibility is bound to the item's
 * IsMouseOver through a converter set to use Hidden, and otherwise it is collapsed.
 */
using QuikVol.Converters;
using QuikVol.Enums;
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;

namespace QuikVol.ViewModels
{
  internal class TemplateItemControl : ListBoxItem
  {
    private bool _showDeleteButton;
    public readonly TemplateItemType Type;
    public event Action DeleteButtonClick;

    /// <summary>
    /// Makes WPF look up a default style keyed by this type.
    /// </summary>
    static TemplateItemControl() => DefaultStyleKeyProperty.OverrideMetadata(typeof(TemplateItemControl), new FrameworkPropertyMetadata(typeof(TemplateItemControl)));
    public TemplateItemControl(TemplateItemType type, bool showDeleteButton) : base()
    {
      _showDeleteButton = showDeleteButton;
      Type = type;
    }

    public override void OnApplyTemplate()
    {
      if (Template.FindName("PART_DeleteButton", this) is Button btn)
      {
        btn.Click += (s, e) => { DeleteButtonClick?.Invoke(); };
        if (_showDeleteButton)
        {
          Binding binding = new Binding("IsMouseOver")
          {
            Converter = new Converters.BooleanToVisibilityConverter { InvisibleType = Visibility.Hidden },
            Source = this
          };
          btn.SetBinding(Button.VisibilityProperty, binding);
        }
        else
        {
          btn.Visibility = Visibility.Collapsed;
        }
      }
      base.OnApplyTemplate();
    }
  }
}
