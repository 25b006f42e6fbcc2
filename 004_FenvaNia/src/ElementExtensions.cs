using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Media;

namespace FenvaNia
{
    public static class ElementExtensions
    {
        /// <summary>
        /// ビジュアルツリー上の子孫のうち型Tのものを上から順に返す
        /// </summary>
        public static IEnumerable<T> Descendants<T>(this DependencyObject element) where T : DependencyObject
        {
            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (child is T)
                {
                    yield return (T)child;
                }
                foreach (var item in child.Descendants<T>())
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// ボタンをクリックしたときと同じ処理（Clickイベント、Command）を実行する
        /// </summary>
        public static void PerformClick(this Button button)
        {
            IInvokeProvider invokeProv = new ButtonAutomationPeer(button).GetPattern(PatternInterface.Invoke) as IInvokeProvider;
            if (invokeProv != null)
            {
                invokeProv.Invoke();
            }
        }
    }
}
