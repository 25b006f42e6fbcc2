/*
 * A password input that shows a placeholder label over an inner PasswordBox named pbPass, and
 * shows a clear icon only while there is input. pbPass_PasswordChanged recomputes the read-only
 * HasText property, and SetLabelState maps it to the visibility of the label and the icon;
 * UserControl_Loaded runs SetLabelState once so the first frame matches the state. A left click on
 * the icon border clears the password only if the press and the release both land there: the press
 * sets IsMouseLeftButtonDown, leaving the border resets it, and the release acts only while it is
 * set. Clicks on the label follow the same press-then-release pattern through downSender and move
 * focus into pbPass. Template parts are looked up by name on every use and may be null, so each
 * access is checked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Diagnostics;

namespace SecureBrowserUserControl
{
	/// <summary>
	/// ClearButtonPasswordBox.xaml の相互作用ロジック
	/// </summary>
	public partial class ClearButtonPasswordBox : UserControl
	{
		/// <summary>
		/// Registered without metadata, so each property starts at its type's default: null for
		/// LabelText and LabelTextColor, 0.0 for LabelFontSize.
		/// </summary>
		public static DependencyProperty LabelTextProperty = DependencyProperty.Register(
			"LabelText", typeof(string), typeof(ClearButtonPasswordBox));
		public static DependencyProperty LabelTextColorProperty = DependencyProperty.Register(
			"LabelTextColor", typeof(System.Windows.Media.Brush), typeof(ClearButtonPasswordBox));
		public static DependencyProperty LabelFontSizeProperty = DependencyProperty.Register(
			"LabelFontSize", typeof(double), typeof(ClearButtonPasswordBox));

		/// <summary>
		/// Read-only registration: only code holding the private key can write HasText, while
		/// others can still read or bind to it; it starts false.
		/// </summary>
		private static readonly DependencyPropertyKey HasTextPropertyKey = DependencyProperty.RegisterReadOnly(
			"HasText", typeof(bool), typeof(ClearButtonPasswordBox), new PropertyMetadata());
		public static readonly DependencyProperty HasTextProperty = HasTextPropertyKey.DependencyProperty;

		private static readonly DependencyPropertyKey IsMouseLeftButtonDownPropertyKey = DependencyProperty.RegisterReadOnly(
			"IsMouseLeftButtonDown", typeof(bool), typeof(ClearButtonPasswordBox), new PropertyMetadata());
		public static readonly DependencyProperty IsMouseLeftButtonDownProperty = IsMouseLeftButtonDownPropertyKey.DependencyProperty;

		/// <summary>
		/// Returns null whenever the template has no PasswordBox named pbPass.
		/// </summary>
		public PasswordBox MyPassBox
		{
			get
			{
				return this.GetTemplateChild("pbPass") as PasswordBox;
			}
		}
		
		public string LabelText
		{
			get
			{
				return (string)GetValue(LabelTextProperty);
			}
			set
			{
				SetValue(LabelTextProperty, value);
				// Only this CLR setter refreshes the label; a binding or a direct SetValue on
				// LabelTextProperty skips the visibility update.
				Label lb = this.GetTemplateChild("LabelText") as Label;
				if (lb != null)
				{
					// The placeholder is hidden while there is text or while the control itself
					// holds keyboard focus.
					if (HasText || this.IsKeyboardFocused)
					{
						lb.Visibility = Visibility.Hidden;
					}
					else
					{
						lb.Visibility = Visibility.Visible;
					}
				}
			}
		}

		public System.Windows.Media.Brush LabelTextColor
		{
			get
			{
				return (System.Windows.Media.Brush)GetValue(LabelTextColorProperty);
			}
			set
			{
				SetValue(LabelTextColorProperty, value);
			}
		}

		public double LabelFontSize
		{
			get
			{
				return (double)GetValue(LabelFontSizeProperty);
			}
			set
			{
				SetValue(LabelFontSizeProperty, value);
			}
		}

		public bool HasText
		{
			get
			{
				return (bool)GetValue(HasTextProperty);
			}
			private set
			{
				// Writing HasText also toggles the label and icon at once, the same way
				// SetLabelState does.
				SetValue(HasTextPropertyKey, value);
				Label lb = this.GetTemplateChild("LabelText") as Label;
				Image img = this.GetTemplateChild("SearchIcon") as Image;
				if (value)
				{ // TextBoxにテキストがある
					if (lb != null)
					{
						lb.Visibility = Visibility.Hidden;
					}
					if (img != null)
					{
						img.Visibility = Visibility.Visible;
					}
				}
				else
				{
					if (lb != null)
					{
						lb.Visibility = Visibility.Visible;
					}
					if (img != null)
					{
						img.Visibility = Visibility.Hidden;
					}
				}
			}
		}
		
		/// <summary>
		/// パスワードを取得、設定
		/// </summary>
		public string PasswordText
		{
			get
			{
				PasswordBox pb = this.GetTemplateChild("pbPass") as PasswordBox;
				if (pb != null)
				{
					return pb.Password;
				}
				// When pbPass cannot be found, the getter returns an empty string.
				return "";
			}
			set
			{
				PasswordBox pb = this.GetTemplateChild("pbPass") as PasswordBox;
				// The setter does nothing when pbPass is missing; HasText is not touched here and
				// changes only through pbPass_PasswordChanged.
				if (pb != null)
				{
					pb.Password = value;
				}
			}
		}

		public bool IsMouseLeftButtonDown
		{
			get
			{
				return (bool)GetValue(IsMouseLeftButtonDownProperty);
			}
			private set
			{
				SetValue(IsMouseLeftButtonDownPropertyKey, value);
			}
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ClearButtonPasswordBox()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// This runs in the preview phase, so a right-button press hides the label that raised it
		/// before the label handles the event.
		/// </summary>
		private void viewLabel_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			Label label = sender as Label;
			if (label != null)
			{
				label.Visibility = Visibility.Hidden;
			}
		}
		private void IconBorder_MouseLeftButtonDown(object obj, MouseButtonEventArgs e)
		{
			// Records the press so the matching release can tell that the click started on this
			// border.
			IsMouseLeftButtonDown = true;
		}
		private void IconBorder_MouseLeftButtonUp(object obj, MouseButtonEventArgs e)
		{
			// A release without a recorded press does nothing, for example when the press began
			// elsewhere or the pointer left the border in between.
			if (!IsMouseLeftButtonDown)
				return;

			// Clearing Password raises PasswordChanged, and that handler then sets HasText false
			// and shows the placeholder again.
			if (HasText)
			{
				PasswordBox pb = this.GetTemplateChild("pbPass") as PasswordBox;
				if (pb != null)
				{
					pb.Password = String.Empty;
				}
			}
			IsMouseLeftButtonDown = false;
		}
		private void IconBorder_MouseLeave(object obj, MouseEventArgs e)
		{
			// Leaving the border cancels a pending click, so press, drag out, and release never
			// clears the password.
			IsMouseLeftButtonDown = false;
		}
		private void pbPass_PasswordChanged(object sender, RoutedEventArgs e)
		{
			PasswordBox mybox = sender as PasswordBox;
			if (mybox != null)
			{
				// For example, "abc" gives true and "" gives false; HasText must be set before
				// SetLabelState, which reads it.
				HasText = mybox.Password.Length != 0;

				SetLabelState();
			}
		}

		/// <summary>
		/// 文字が空の場合には、黒い文字が表示されているため、薄い文字に変更する
		/// </summary>
		public void SetLabelState()
		{
			Label lb = this.GetTemplateChild("LabelText") as Label;
			Image img = this.GetTemplateChild("SearchIcon") as Image;
			if (lb != null)
			{
				if (HasText)
				{
					lb.Visibility = Visibility.Hidden;
				}
				else
				{
					lb.Visibility = Visibility.Visible;
				}
			}

			if (img != null)
			{
				if (HasText)
				{
					img.Visibility = Visibility.Visible;
				}
				else
				{
					img.Visibility = Visibility.Hidden;
				}
			}
		}
		/// <summary>
		/// The label is hidden on focus only when there is text; an empty box keeps its placeholder
		/// until the label is clicked.
		/// </summary>
		private void UserControl_GotFocus(object sender, RoutedEventArgs e)
		{
			if (HasText)
			{
				Label lb = this.GetTemplateChild("LabelText") as Label;
				if (lb != null)
				{
					lb.Visibility = Visibility.Hidden;
					Debug.WriteLine("（LabelTextをHidden）");
				}
			}
		}
		/// <summary>
		/// When focus leaves an empty box, the placeholder comes back.
		/// </summary>
		private void UserControl_LostFocus(object sender, RoutedEventArgs e)
		{
			if (!HasText)
			{
				Label lb = this.GetTemplateChild("LabelText") as Label;
				if (lb != null)
				{
					lb.Visibility = Visibility.Visible;
					Debug.WriteLine("（LabelTextをVisible）");
				}
			}
		}

		/// <summary>
		/// Holds the element that received the last left press on the label, or null when no click
		/// is pending.
		/// </summary>
		private object downSender;
		private void LabelText_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			downSender = sender;
		}

		private void LabelText_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// A release on a different element than the press is ignored.
			if (downSender != sender)
			{
				return;
			}
			// With text present the label is already hidden, so a click on it does nothing.
			if (!HasText)
			{
				Label lb = this.GetTemplateChild("LabelText") as Label;
				if (lb != null)
				{
					lb.Visibility = Visibility.Hidden;
					PasswordBox pb = this.GetTemplateChild("pbPass") as PasswordBox;
					if (pb != null)
					{
						pb.Focus();
					}
				}
			}
			downSender = null;
		}
		private void LabelText_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			downSender = null;
		}
		/// <summary>
		/// Template parts exist by the time Loaded fires, so the first sync is done here.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			SetLabelState();
		}

		/// <summary>
		/// Does nothing when pbPass cannot be found.
		/// </summary>
		public void PasswordFocus()
		{
			PasswordBox pb = this.GetTemplateChild("pbPass") as PasswordBox;
			if (pb != null)
			{
				pb.Focus();
			}
		}
	}
}
