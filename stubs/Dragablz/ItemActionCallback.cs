// Stand-in for Dragablz's item action callback (the Dragablz package is not served here). Only
// what the project uses: the callback a TabablzControl calls before it closes a tab, and its
// arguments with the tab being closed and Cancel to keep it.
using System.Windows;

namespace Dragablz
{
    /// <summary>
    /// Called by <see cref="TabablzControl"/> before a tab is closed.
    /// </summary>
    public delegate void ItemActionCallback(ItemActionCallbackArgs<TabablzControl> args);

    public class ItemActionCallbackArgs<TOwner> where TOwner : FrameworkElement
    {
        public ItemActionCallbackArgs(DragablzItem dragablzItem)
        {
            DragablzItem = dragablzItem;
        }

        /// <summary>The tab header container; its DataContext is the tab's item.</summary>
        public DragablzItem DragablzItem { get; private set; }

        public bool IsCancelled { get; private set; }

        /// <summary>Keeps the tab: the control does not remove its item.</summary>
        public void Cancel()
        {
            IsCancelled = true;
        }
    }
}
