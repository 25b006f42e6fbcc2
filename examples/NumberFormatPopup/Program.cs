// Example: a window hosting SOControlUI's status bar (BottomBar) with a button that opens the
// number-format popup and prints the format the user picked when the popup closes.
using System;
using System.Windows;
using System.Windows.Controls;
using SOControlUI;

namespace NumberFormatPopup
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            var status = new SOControlUI.Delegate { pageCount = 1 };
            var office = new DelegateOffice { cellFormat = "0.00" };
            var bar = new BottomBar(status);
            var button = new Button { Content = "Number format...", Margin = new Thickness(8) };
            var panel = new DockPanel();
            DockPanel.SetDock(bar, Dock.Bottom);
            panel.Children.Add(bar);
            panel.Children.Add(button);
            var window = new Window { Title = "NumberFormatPopup", Width = 480, Height = 200, Content = panel };
            button.Click += (s, e) =>
            {
                // The popup writes each pick into office.cellFormat and closes when it loses focus.
                var popup = new EditNumberFormatNumber(office) { Owner = window };
                popup.Closed += (s2, e2) => Console.WriteLine("cellFormat = " + office.cellFormat);
                popup.Show();
            };
            new Application().Run(window);
        }
    }
}
