/*
 * A transient popup that builds one swatch button per supplied colour in ColorPickerPanel, plus an
 * optional transparency button. A click stores the chosen colour, raises ColorPicked and closes
 * the window. The buttonId passed in is only stored and exposed through ButtonId for the event's
 * handler. Losing activation also closes the window. The _isClosing flag stops that path from
 * calling Close while a close is already running.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SOControlUI
{
    /// <summary>
    /// Interaction logic for ColorPicker.xaml
    /// </summary>
    public partial class ColorPicker : Window
    {
        private Color _pickedColor;
        private int _buttonId;
        private bool _isClosing;

        public event ColorPickedEventHandler ColorPicked;

        public Color PickedColor { get { return _pickedColor; } }
        public int ButtonId { get { return _buttonId; } }

        public ColorPicker(int buttonId, List<Color> colors, Boolean addTransparent)
        {
            InitializeComponent();
            _isClosing = false;
            _buttonId = buttonId;
            populateDialog(colors, addTransparent);
        }

        private void populateDialog(List<Color> colors, Boolean addTransparent)
        {
            WrapPanel panel = (WrapPanel)this.FindName("ColorPickerPanel");
            // Without the panel, no swatches are added and the window keeps its markup content.
            if (panel == null)
                return;
            foreach (var col in colors)
            {
                Button btn = new Button();
                btn.Background = new SolidColorBrush(col);
                btn.Click += new RoutedEventHandler(colorClick);
                panel.Children.Add(btn);
            }

            Button transparencyBtn = (Button)this.FindName("transparencyBtn");
            if (transparencyBtn != null)
            {
                if (addTransparent)
                {
                    transparencyBtn.Click += new RoutedEventHandler(transparencyClick);
                    // The first child of the panel is removed and transparencyBtn is inserted at
                    // index colors.Count. If transparencyBtn is the panel's only markup child,
                    // three colours give [T,c1,c2,c3], then [c1,c2,c3], then [c1,c2,c3,T].
                    panel.Children.RemoveAt(0);
                    panel.Children.Insert(colors.Count, transparencyBtn);
                }
                else
                    transparencyBtn.Visibility = Visibility.Collapsed;
            }

            this.Content = panel;
        }

        private void colorClick(object sender, RoutedEventArgs e)
        {
            Button btnSender = (Button)e.Source;
            // The colour is read back from the button's brush, so swatch backgrounds must stay
            // SolidColorBrush.
            _pickedColor = ((SolidColorBrush)btnSender.Background).Color;
            ColorPickedEventHandler handler = ColorPicked;
            if (handler != null)
                handler(this, EventArgs.Empty);
            Close();
        }

        private void transparencyClick(object sender, RoutedEventArgs e)
        {
            // new Color() has all channels at zero, so the result is fully transparent black.
            _pickedColor = new Color();
            _pickedColor.A = 0;
            ColorPickedEventHandler handler = ColorPicked;
            if (handler != null)
                handler(this, EventArgs.Empty);
            Close();
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            _isClosing = true;
        }
        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            // WPF rejects a call to Close on a window that is already closing. The flag set in
            // OnClosing avoids that when deactivation happens during a close.
            if (!_isClosing)
                Close();
        }
    }
}
