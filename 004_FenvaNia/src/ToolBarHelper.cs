/*
 * Walks up the visual tree from an element to decide whether it lies in a toolbar's overflow panel
 * rather than on the bar itself.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace FenvaNia
{
    public static class ToolBarHelper
    {
        /// <summary>
        /// 要素がツールバーのオーバーフローパネル（隠れたメニュー）の中にあればtrue
        /// </summary>
        public static bool GetIsInOverflowPanel(DependencyObject element)
        {
            while (element != null)
            {
                if (element is ToolBarOverflowPanel)
                {
                    return true;
                }
                // Meeting the ordinary ToolBarPanel first means the element is shown on the bar,
                // so the walk stops; running out of parents also gives false.
                if (element is ToolBarPanel)
                {
                    return false;
                }
                element = VisualTreeHelper.GetParent(element);
            }
            return false;
        }
    }
}
