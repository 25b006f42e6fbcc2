/*
 * Registers two attached properties of type ImageSource, so any element can carry two images set
 * from XAML or code through the static Get and Set pairs.
 */
using System.Windows;
using System.Windows.Media;

namespace SOControlUI
{
    public class AttachedProps : DependencyObject
    {
        /// <summary>
        /// The default is null, so GetImageSource returns null on elements where nothing was set.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
        DependencyProperty.RegisterAttached("ImageSource",
            typeof(ImageSource),
            typeof(AttachedProps),
            new PropertyMetadata(null));

        public static readonly DependencyProperty ImageSourceProperty2 =
        DependencyProperty.RegisterAttached("ImageSource2",
            typeof(ImageSource),
            typeof(AttachedProps),
            new PropertyMetadata(null));

        /// <summary>
        /// WPF finds attached properties in XAML through static Set and Get methods named after the
        /// registered name, here "ImageSource" and "ImageSource2".
        /// </summary>
        public static void SetImageSource(DependencyObject target, ImageSource imageSource)
            => target.SetValue(ImageSourceProperty, imageSource);

        public static ImageSource GetImageSource(DependencyObject target)
            => (ImageSource)target.GetValue(ImageSourceProperty);

        public static void SetImageSource2(DependencyObject target, ImageSource imageSource)
            => target.SetValue(ImageSourceProperty2, imageSource);

        public static ImageSource GetImageSource2(DependencyObject target)
            => (ImageSource)target.GetValue(ImageSourceProperty2);
    }
}
