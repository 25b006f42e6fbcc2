// Stand-in for MahApps.Metro's ProgressRing (the MahApps.Metro package is not served here). Only
// what the project uses: the control under the MahApps controls XAML namespace and its IsActive
// property. It is drawn as WPF's own indeterminate ProgressBar, which runs its busy animation while
// IsActive is true and is collapsed while it is false, as the real ring is.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class ProgressRing : ProgressBar
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            "IsActive", typeof(bool), typeof(ProgressRing),
            new FrameworkPropertyMetadata(true, (d, e) => ((ProgressRing)d).ApplyIsActive()));

        /// <summary>True while the busy animation runs; false collapses the ring.</summary>
        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        public ProgressRing()
        {
            MinWidth = 60;
            MinHeight = 10;
            ApplyIsActive();
        }

        private void ApplyIsActive()
        {
            IsIndeterminate = IsActive;
            Visibility = IsActive ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
