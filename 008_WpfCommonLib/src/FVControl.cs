// Stand-in for the Artifex document viewer control (an outside renderer, not rebuilt here).
// FileViewerViewModel only keeps a reference to it; no member of it is called.
using System.Windows.Controls;

namespace WpfCommonLib
{
    public class FVControl : UserControl
    {
    }
}
