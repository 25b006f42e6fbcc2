// Stand-in for Dragablz's TabablzControl (the Dragablz package is not served here): a plain WPF
// TabControl with only what the project uses: DragablzItem containers, the close command with
// the ClosingItemCallback that may cancel it, the visibility of the header panel (the template's TabPanel) and the headers
// in their order. Tabs are not reordered by dragging, so the order is the item order.
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Dragablz
{
    public class TabablzControl : TabControl
    {
        /// <summary>
        /// Closes the tab whose header holds the command source, or the DragablzItem given as the
        /// parameter.
        /// </summary>
        public static readonly RoutedCommand CloseItemCommand = new RoutedUICommand("Close", "Close", typeof(TabablzControl));

        public static readonly DependencyProperty ClosingItemCallbackProperty = DependencyProperty.Register(
            "ClosingItemCallback", typeof(ItemActionCallback), typeof(TabablzControl));

        public static readonly DependencyProperty IsHeaderPanelVisibleProperty = DependencyProperty.Register(
            "IsHeaderPanelVisible", typeof(bool), typeof(TabablzControl),
            new FrameworkPropertyMetadata(true, (d, e) => ((TabablzControl)d).ApplyHeaderPanelVisibility()));

        public TabablzControl()
        {
            CommandBindings.Add(new CommandBinding(CloseItemCommand, CloseItemExecuted));
        }

        /// <summary>Called before a tab closes; the callee may cancel the close.</summary>
        public ItemActionCallback ClosingItemCallback
        {
            get { return (ItemActionCallback)GetValue(ClosingItemCallbackProperty); }
            set { SetValue(ClosingItemCallbackProperty, value); }
        }

        /// <summary>False hides the row of tab headers (the template's TabPanel).</summary>
        public bool IsHeaderPanelVisible
        {
            get { return (bool)GetValue(IsHeaderPanelVisibleProperty); }
            set { SetValue(IsHeaderPanelVisibleProperty, value); }
        }

        /// <summary>The header containers in the order they are shown.</summary>
        public IEnumerable<DragablzItem> GetOrderedHeaders()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                var container = ItemContainerGenerator.ContainerFromIndex(i) as DragablzItem;
                if (container != null)
                {
                    yield return container;
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ApplyHeaderPanelVisibility();
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DragablzItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is DragablzItem;
        }

        private void ApplyHeaderPanelVisibility()
        {
            var panel = FindHeaderPanel(this);
            if (panel != null)
            {
                panel.Visibility = IsHeaderPanelVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>The panel of the template that holds the tab headers.</summary>
        private static TabPanel FindHeaderPanel(DependencyObject element)
        {
            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                var panel = child as TabPanel ?? FindHeaderPanel(child);
                if (panel != null)
                {
                    return panel;
                }
            }
            return null;
        }

        private void CloseItemExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var container = e.Parameter as DragablzItem ?? FindItem(e.OriginalSource as DependencyObject);
            if (container == null)
            {
                return;
            }
            var callback = ClosingItemCallback;
            if (callback != null)
            {
                var args = new ItemActionCallbackArgs<TabablzControl>(container);
                callback(args);
                if (args.IsCancelled)
                {
                    return;
                }
            }
            object item = ItemContainerGenerator.ItemFromContainer(container);
            if (item == DependencyProperty.UnsetValue)
            {
                item = container;
            }
            var source = ItemsSource as IList;
            if (source != null)
            {
                source.Remove(item);
            }
            else
            {
                Items.Remove(item);
            }
        }

        private static DragablzItem FindItem(DependencyObject element)
        {
            while (element != null && !(element is DragablzItem))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return element as DragablzItem;
        }
    }
}
