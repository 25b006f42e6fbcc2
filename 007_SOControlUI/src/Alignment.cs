/*
 * A popup window for choosing an alignment from buttons in ButtonGrid, where each button's Tag
 * holds its AlignmentEnum value. The constructor highlights the button whose Tag matches the
 * starting value. A click highlights the clicked button and resets every other one. It then stores
 * the clicked button's Tag and raises AlignmentSelected, so listeners can read SelectedAlignment.
 * Mouse capture on the window's subtree keeps mouse input routed here, and a mouse-down handled by
 * the window closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;

namespace SOControlUI
{
    /// <summary>
    /// Interaction logic for Alignment.xaml
    /// </summary>
    public partial class Alignment : Window
    {
        AlignmentEnum _selectedAlignment;
        public event AlignmentEventHandler AlignmentSelected;
        public AlignmentEnum SelectedAlignment { get { return _selectedAlignment; } }

        public Alignment(AlignmentEnum initialAlignment)
        {
            InitializeComponent();
            foreach (Button button in ButtonGrid.Children.OfType<Button>())
            {
                // The cast needs every Button in ButtonGrid to carry an AlignmentEnum Tag. If no
                // button matches, all buttons keep their markup background, but the value is still
                // stored below.
                if ((AlignmentEnum)button.Tag == initialAlignment)
                {
                    selectButton(button);
                    break;
                }
            }
            _selectedAlignment = initialAlignment;
        }
        
        public void selectButton(Button button)
        {
            button.Background = (SolidColorBrush)ButtonGrid.FindResource("selectedColor");
        }
        public void deselectButton(Button button)
        {
            button.Background = (SolidColorBrush)ButtonGrid.FindResource("defaultColor");
        }

        private void alignClick(object sender, RoutedEventArgs e)
        {
            // e.Source is the button the click started on, so its Tag and Name drive the rest of
            // this handler.
            Button btnSender = (Button)e.Source;
            selectButton(btnSender);
            _selectedAlignment = (AlignmentEnum)btnSender.Tag;
            foreach (Button button in ButtonGrid.Children.OfType<Button>())
            {
                // Buttons are told apart by Name, so they need distinct names for the clicked one
                // to stay highlighted.
                if (button.Name != btnSender.Name)
                    deselectButton(button);
            }
            // The delegate is copied to a local first, so a handler removed after the null check
            // cannot cause a null call.
            AlignmentEventHandler handler = AlignmentSelected;
            if (handler != null)
                handler(this, EventArgs.Empty);
            Mouse.Capture(Window.GetWindow(this), CaptureMode.SubTree); // needed for ZoomWindow update (when zoom control in status bar) to work
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Because the window captures the mouse, a mouse-down that reaches this override
            // closes the popup.
            this.Close();
        }
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            Mouse.Capture(this, CaptureMode.SubTree); // needed for ZoomWindow update (when zoom control on status bar) to work
        }
    }
}
