/*
 * Adds a PerformClick extension that clicks a WPF Button through its UI Automation invoke pattern.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;

namespace FenvaNia
{
    public static class ElementExtensions
    {
        /// <summary>
        /// ボタンをクリックしたときと同じ処理（Clickイベント、Command）を実行する
        /// </summary>
        public static void PerformClick(this Button button)
        {
            IInvokeProvider invokeProv = new ButtonAutomationPeer(button).GetPattern(PatternInterface.Invoke) as IInvokeProvider;
            // If the peer offers no invoke pattern, the call does nothing.
            if (invokeProv != null)
            {
                invokeProv.Invoke();
            }
        }
    }
}
