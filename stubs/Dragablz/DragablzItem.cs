// Stand-in for Dragablz's DragablzItem (the Dragablz package is not served here): the header
// container of one tab of a TabablzControl, a plain TabItem. As in Dragablz, a Thumb in the header
// template takes the mouse, so pressing a Thumb inside the header selects the tab. Tabs are not
// dragged or torn off.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Dragablz
{
    public class DragablzItem : TabItem
    {
        public DragablzItem()
        {
            AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler((s, e) => IsSelected = true));
        }
    }
}
