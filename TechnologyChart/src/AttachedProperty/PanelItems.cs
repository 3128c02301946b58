/*
 * Lets a panel set one margin, height and width for all of its children through attached
 * properties. A change to any of the three properties registers the panel once for Loaded and
 * Unloaded, and the static set records which panels are registered. On Loaded, each
 * FrameworkElement child gets the panel's values, except values still at their default. On
 * Unloaded, when the panel is no longer in a window, the handlers are removed and the panel leaves
 * the set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TechnologyChart.AttachedProperty
{
    /// <summary>
    /// 面板中WPF元素设置附加属性
    /// </summary>
    public static class PanelItems
    {
        /// <summary>
        /// 标识 <see cref="ItemsMargin"/> 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ItemsMarginProperty =
             DependencyProperty.RegisterAttached(
                 "ItemsMargin",                     // 依赖属性的名称
                 typeof(Thickness),                 // 依赖属性的类型
                 typeof(PanelItems),                // 依赖属性所属的类
                 new PropertyMetadata(default(Thickness), OnValueChanged)    // 依赖属性的默认值、用于响应属性变更的回调函数等
             );
        /// <summary>
        /// 标识 <see cref="ItemsHeight"/> 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ItemsHeightProperty =
             DependencyProperty.RegisterAttached(
                 "ItemsHeight",                     // 依赖属性的名称
                 typeof(double),                    // 依赖属性的类型
                 typeof(PanelItems),                // 依赖属性所属的类
                 new PropertyMetadata(default(double), OnValueChanged)    // 依赖属性的默认值、用于响应属性变更的回调函数等
             );
        /// <summary>
        ///  标识 <see cref="ItemsWidth"/> 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ItemsWidthProperty =
            DependencyProperty.RegisterAttached(
                "ItemsWidth",                     // 依赖属性的名称
                typeof(double),                    // 依赖属性的类型
                typeof(PanelItems),                // 依赖属性所属的类
                new PropertyMetadata(default(double), OnValueChanged)    // 依赖属性的默认值、用于响应属性变更的回调函数等
            );

        /// <summary>
        /// Panels that already have Loaded and Unloaded handlers. It stops a second property, or a
        /// repeated change, from adding duplicate handlers, and it keeps a panel referenced until
        /// Unloaded removes it.
        /// </summary>
        private static readonly HashSet<object> set = new HashSet<object>();

        /// <summary>
        /// 读取附加属性
        /// </summary>
        /// <param name="uIElement">面板中的元素</param>
        /// <returns></returns>
        public static Thickness GetItemsMargin(UIElement uIElement)
        {
            // The value is read from the element it was set on; Panel_Loaded reads it from the
            // panel, not from each child.
            return (Thickness)(uIElement.GetValue(ItemsMarginProperty));
        }

        /// <summary>
        /// 写入附加属性
        /// </summary>
        /// <param name="uIElement">面板中的元素</param>
        /// <param name="thickness">值</param>
        public static void SetItemsMargin(UIElement uIElement, Thickness thickness)
        {
            uIElement.SetValue(ItemsMarginProperty, thickness);
        }


        /// <summary>
        /// 读取附加属性
        /// </summary>
        /// <param name="uIElement">面板中的元素</param>
        /// <returns></returns>
        public static double GetItemsHeight(UIElement uIElement)
        {
            return (double)(uIElement.GetValue(ItemsHeightProperty));
        }

        /// <summary>
        /// 写入附加属性
        /// </summary>
        /// <param name="uIElement">面板中的元素</param>
        /// <param name="thickness">值</param>
        public static void SetItemsHeight(UIElement uIElement, double thickness)
        {
            uIElement.SetValue(ItemsHeightProperty, thickness);
        }


        /// <summary>
        /// 读取附加属性
        /// </summary>
        /// <param name="uIElement">面板中的元素</param>
        /// <returns></returns>
        public static double GetItemsWidth(UIElement uIElement)
        {
            return (double)(uIElement.GetValue(ItemsWidthProperty));
        }

        /// <summary>
        /// 写入附加属性
        /// </summary>
        /// <param name="uIElement">面板中的元素</param>
        /// <param name="thickness">值</param>
        public static void SetItemsWidth(UIElement uIElement, double thickness)
        {
            uIElement.SetValue(ItemsWidthProperty, thickness);
        }

        /// <summary>
        /// 想要感知附加属性发生变更，有2种范式。
        /// 一种是使用DependencyPropertyDescriptor，本质也是监听属性变更（需要代码进行输入）；
        /// 另一种就像这里演示的一样，在定义时进行指定。
        /// 这些属性的值发生变更时都会导致该回调函数执行
        /// </summary>
        /// <param name="sender">UI元素</param>
        /// <param name="e">事件对象</param>
        private static void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Only panels are tracked; on other elements the value is stored but nothing reads it.
            Panel element = sender as Panel;
            // The callback does not copy values to the children. A change made after the panel has
            // loaded takes effect only at the panel's next Loaded.
            if (element != null && !set.Contains(element))
            {
                element.Loaded += Panel_Loaded;
                element.Unloaded += Panel_Unloaded;

                set.Add(element);
            }

        }
        private static void Panel_Unloaded(object sender, RoutedEventArgs e)
        {
            Panel element = sender as Panel;
            // An Unloaded while the panel is still in a window keeps the handlers, so they fire
            // again at the next Loaded.
            if (element != null && Window.GetWindow(element) == null)
            {
                if (set.Contains(element))
                {
                    set.Remove(element);
                }

                // Removing both handlers together with the set entry lets a later property change
                // register the panel again.
                element.Loaded -= Panel_Loaded;
                element.Unloaded -= Panel_Unloaded;
            }
        }

        private static void Panel_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is Panel element)
            {
                // Only the children present at Loaded are updated; children added later are not.
                foreach (var uiEle in element.Children)
                {
                    if (uiEle is FrameworkElement frameworuElement)
                    {
                        var margin = GetItemsMargin(element);
                        // A zero thickness means the child keeps its own margin, so this property
                        // cannot force a zero margin.
                        if (margin != default)
                        {
                            frameworuElement.Margin = margin;
                        }
                        var itemHeight = GetItemsHeight(element);
                        // A height or width of 0 is the default and is treated as unset, so
                        // children keep their own size.
                        if (itemHeight != default)
                        {
                            frameworuElement.Height = itemHeight;
                        }
                        var itemWidth = GetItemsWidth(element);
                        if (itemWidth != default)
                        {
                            frameworuElement.Width = itemWidth;
                        }
                    }
                }
            }
        }
    }
}
