/*
 * A TextBox that overlays a placeholder label while it is empty and clears its text when a left
 * click lands on its icon border. The static constructor points the default style key at this
 * type, so the template comes from a style keyed to ClearButtonTextBox; OnApplyTemplate then hooks
 * mouse handlers onto the named parts PART_SearchIconBorder and LabelText. OnTextChanged
 * recomputes HasText and calls SetLabelState, and the focus overrides show or hide the label. A
 * clear needs a press and a release on the border with no MouseLeave in between, tracked through
 * IsMouseLeftButtonDown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Windows.Media;

namespace SecureBrowserUserControl
{
	/// <summary>
	/// クリアボタン付きTextBox
	/// </summary>
	public class ClearButtonTextBox : System.Windows.Controls.TextBox
    {
		/// <summary>
		/// No metadata is given, so LabelFontSize starts at 0.0 and the other two properties start
		/// at null.
		/// </summary>
		public static DependencyProperty LabelTextProperty = DependencyProperty.Register(
			"LabelText", typeof(string), typeof(ClearButtonTextBox));
		public static DependencyProperty LabelTextColorProperty = DependencyProperty.Register(
			"LabelTextColor", typeof(System.Windows.Media.Brush), typeof(ClearButtonTextBox));
		public static DependencyProperty LabelFontSizeProperty = DependencyProperty.Register(
			"LabelFontSize", typeof(double), typeof(ClearButtonTextBox));

		/// <summary>
		/// Read-only dependency property: only this class can write it, and it starts false.
		/// </summary>
		private static readonly DependencyPropertyKey HasTextPropertyKey = DependencyProperty.RegisterReadOnly(
			"HasText", typeof(bool), typeof(ClearButtonTextBox), new PropertyMetadata());
		public static readonly DependencyProperty HasTextProperty = HasTextPropertyKey.DependencyProperty;

		private static readonly DependencyPropertyKey IsMouseLeftButtonDownPropertyKey = DependencyProperty.RegisterReadOnly(
			"IsMouseLeftButtonDown", typeof(bool), typeof(ClearButtonTextBox), new PropertyMetadata());
		public static readonly DependencyProperty IsMouseLeftButtonDownProperty = IsMouseLeftButtonDownPropertyKey.DependencyProperty;
		
		/// <summary>
		/// TextBoxに入力がない場合に表示する文字列
		/// </summary>
        public string LabelText
        {
            get
            {
				return (string)GetValue(LabelTextProperty);
			}
            set
            {
				SetValue(LabelTextProperty, value);
				// Unlike HasText's setter, this setter updates the label directly; it ignores
				// focus and looks only at HasText.
				Label lb = this.GetTemplateChild("LabelText") as Label;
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
			}
        }

		/// <summary>
		/// TextBoxに入力がない場合に表示するLabelの文字色
		/// </summary>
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

		/// <summary>
		/// TextBoxに入力がない場合に表示するLabelの文字サイズ
		/// </summary>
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

		/// <summary>
		/// TextBoxに値が入っているか
		/// </summary>
		public bool HasText
        {
            get
            {
				return (bool)GetValue(HasTextProperty);
			}
			private set
			{
				// The setter does not touch the visuals; OnTextChanged calls SetLabelState right
				// after it sets this value.
				SetValue(HasTextPropertyKey, value);
			}
		}

		/// <summary>
		/// Xボタンをマウスが押しているか
		/// </summary>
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
		/// 静的コンストラクタ
		/// </summary>
		static ClearButtonTextBox()
		{
			// Without this override WPF would apply the plain TextBox style, and the named parts
			// this class looks for would not exist.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ClearButtonTextBox), new FrameworkPropertyMetadata(typeof(ClearButtonTextBox)));
		}
		
		// Applies a template to the ClearButtonTextBox control.
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// The handlers are attached each time a template is applied, because every new
			// template creates new part instances.
			Border bd = this.GetTemplateChild("PART_SearchIconBorder") as Border;
			if (bd!=null)
            {
				bd.MouseLeftButtonDown += new MouseButtonEventHandler(this.IconBorder_MouseLeftButtonDown);
				bd.MouseLeftButtonUp += new MouseButtonEventHandler(this.IconBorder_MouseLeftButtonUp);
				bd.MouseLeave += new MouseEventHandler(this.IconBorder_MouseLeave);
			}
			Label label = this.GetTemplateChild("LabelText") as Label;
			if (label != null)
			{
				label.PreviewMouseRightButtonDown += new MouseButtonEventHandler(viewLabel_PreviewMouseRightButtonDown);
			}
		}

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
			IsMouseLeftButtonDown = true;
		}
		private void IconBorder_MouseLeftButtonUp(object obj, MouseButtonEventArgs e)
        {
			if (!IsMouseLeftButtonDown)
				return;

			// Setting Text to empty raises OnTextChanged, which resets HasText and shows the label
			// again.
			if (HasText)
				Text = String.Empty;
			
			IsMouseLeftButtonDown = false;
		}
		private void IconBorder_MouseLeave(object obj, MouseEventArgs e)
		{
			// Leaving the border cancels the pending click, so a press followed by a drag off the
			// border never clears the text.
			IsMouseLeftButtonDown = false;
		}

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);

			// base.OnTextChanged raises the TextChanged event first, so its handlers still see the
			// old HasText value; for example "a" gives true and "" gives false.
			HasText = Text.Length != 0;

			SetLabelState();
		}

		/// <summary>
		/// フォーカスが外れた場合に、テキストが空ならば表示させる
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLostFocus(RoutedEventArgs e)
		{
			base.OnLostFocus(e);
			if (!HasText)
			{
				Label lb = this.GetTemplateChild("LabelText") as Label;
				if (lb != null)
				{
					// The label comes back only when the box is empty at the moment focus leaves.
					lb.Visibility = Visibility.Visible;
				}
			}
		}

		/// <summary>
		/// キーボードにフォーカスがある場合
		/// </summary>
		/// <param name="e"></param>
		protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			// Only the text check hides the label here, so an empty box keeps its placeholder
			// while it has keyboard focus.
			base.OnGotKeyboardFocus(e);
			if (HasText)
			{
				Label lb = this.GetTemplateChild("LabelText") as Label;
				if (lb != null)
				{
					lb.Visibility = Visibility.Hidden;
				}
			}
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			// Writes a debug trace on every render size change, then runs the default behavior.
			Debug.WriteLine("●ClearButtonTextBox.cs:OnRenderSizeChanged");
			base.OnRenderSizeChanged(sizeInfo);
		}

		/// <summary>
		/// 文字が空の場合には、黒い文字が表示されているため、薄い文字に変更する
		/// </summary>
		public void SetLabelState()
		{
			// Only the label is toggled here; no icon is looked up in this control.
			Label lb = this.GetTemplateChild("LabelText") as Label;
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
		}
	}
}
