/*
 * Turns a RichTextBox into a single-line address bar that colours a leading "https" by trust
 * state. It raises routed events for a click on the secure icon and for Escape, and selects all
 * text when it gains focus. Each text change strips line breaks into the read-only Text and
 * HasText properties and, unless a colouring pass is running, resets all formatting to the
 * control's defaults. SetHttpsColor then restyles the "https" run, and IsColorChanged keeps the
 * two from undoing each other. Keyboard handling blocks rich-text formatting shortcuts and Insert,
 * and sends Ctrl+V through PasteExec, which inserts plain clipboard text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using WpfCommonLib;

namespace SecureBrowserUserControl
{
  public class CustomAddressTextbox : RichTextBox
  {
    FlowDocument DefaultDocument;

    /// <summary>
    /// https 변경 이벤트발생됨을 제어하기 위한 용도
    /// </summary>
    public bool IsColorChanged = false;
    /// <summary>
    /// Set while a context menu is open, so the focus that returns when it closes does not select
    /// all text and drop the user's selection.
    /// </summary>
    private bool IsContextMenuOpened = false;
    /// <summary>
    /// Nullable and null by default; its three values match the three styles SetHttpsColor applies
    /// for its isTrust argument.
    /// </summary>
    public bool? IsTrustSite
    {
      get { return (bool?)GetValue(IsTrustSiteProperty); }
      set { SetValue(IsTrustSiteProperty, value); }
    }
    public bool IsSecure
    {
      get { return (bool)GetValue(IsSecureProperty); }
      set { SetValue(IsSecureProperty, value); }
    }





    #region DependencyProperty
    public static DependencyProperty IsTrustSiteProperty =
      DependencyProperty.Register("IsTrustSite", typeof(bool?), typeof(CustomAddressTextbox), new PropertyMetadata(null));
    public static DependencyProperty IsSecureProperty =
      DependencyProperty.Register("IsSecure", typeof(bool), typeof(CustomAddressTextbox), new PropertyMetadata(false));
    #endregion



    #region RoutedEvent
    /// <summary>
    /// Bubbles from this control, so a parent can handle it through OnSecureIconClick or by the
    /// routed event id.
    /// </summary>
    public static readonly RoutedEvent SecureIconClickEvent =
      EventManager.RegisterRoutedEvent("SecureIconClick",
                          RoutingStrategy.Bubble,
                          typeof(RoutedEventHandler),
                          typeof(CustomAddressTextbox));

    public event RoutedEventHandler OnSecureIconClick
    {
      add { AddHandler(SecureIconClickEvent, value); }
      remove { RemoveHandler(SecureIconClickEvent, value); }
    }

    public static readonly RoutedEvent EscapeKeyDownEvent =
      EventManager.RegisterRoutedEvent("EscapeKeyDown",
                          RoutingStrategy.Bubble,
                          typeof(RoutedEventHandler),
                          typeof(CustomAddressTextbox));

    public event RoutedEventHandler OnEscapeKeyDown
    {
      add { AddHandler(EscapeKeyDownEvent, value); }
      remove { RemoveHandler(EscapeKeyDownEvent, value); }
    }
    #endregion



    #region Class Constructor / Finalizer
    /// <summary>
    /// Class 생성자
    /// </summary>
    static CustomAddressTextbox()
    {
      // Makes WPF look up a style keyed to this type; the template that GetTemplateChild searches
      // for SecureIcon and LabelText comes from that style.
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
          typeof(CustomAddressTextbox), new FrameworkPropertyMetadata(typeof(CustomAddressTextbox)));
    }
    #endregion



    #region Instance Constructor / Finalizer
    /// <summary>
    /// Instance 생성자
    /// </summary>
    public CustomAddressTextbox()
    {
      // A very wide page keeps the address on one line instead of wrapping it at the control
      // width.
      Document.PageWidth = 100000;

      DefaultDocument = Document;

      // Enter does not start a new paragraph, keeping the content a single line.
      this.AcceptsReturn = false;


    }

    #endregion



    #region Action Method
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();


    }

    /// <summary>
    /// 보안 이벤트를 발생시킨다.
    /// </summary>
    private void RaiseSecureIconClickEvent()
    {
      RoutedEventArgs eventArg = new RoutedEventArgs(SecureIconClickEvent);
      this.RaiseEvent(eventArg);
    }
    protected override void OnPreviewTextInput(TextCompositionEventArgs e)
    {
      base.OnPreviewTextInput(e);
    }
    #endregion



    #region Override Method
    public string LabelText
    {
      get { return (string)GetValue(LabelTextProperty); }
      set
      {
        // Shows the placeholder label only while the box is empty; this check runs only through
        // this CLR setter, since bindings and styles set the dependency property directly.
        SetValue(LabelTextProperty, value);
        Label label = this.GetTemplateChild("LabelText") as Label;
        if (label != null)
        {
          if (this.HasText)
            label.Visibility = Visibility.Collapsed;
          else
            label.Visibility = Visibility.Visible;
        }



      }
    }
    public Brush LabelTextColor
    {
      get { return (Brush)GetValue(LabelTextColorProperty); }
      set { SetValue(LabelTextColorProperty, value); }
    }
    public double LabelFontSize
    {
      get { return (double)GetValue(LabelFontSizeProperty); }
      set { SetValue(LabelFontSizeProperty, value); }
    }

    /// <summary>
    /// Set by OnTextChanged after removing CR and LF, so a document holding only its paragraph
    /// break counts as empty.
    /// </summary>
    public bool HasText
    {
      get { return (bool)GetValue(HasTextProperty); }
      private set { SetValue(HasTextPropertyKey, value); }
    }

    /// <summary>
    /// True between a left press on the secure icon and the next release or mouse leave.
    /// </summary>
    public bool IsMouseLeftButtonDown
    {
      get { return (bool)GetValue(IsMouseLeftButtonDownProperty); }
      private set { SetValue(IsMouseLeftButtonDownPropertyKey, value); }
    }

    /// <summary>
    /// Plain address without line breaks, kept in step with the document by OnTextChanged.
    /// </summary>
    public string Text
    {
      get { return (string)GetValue(TextProperty); }
      private set { SetValue(TextPropertyKey, value); }
    }

    public bool IsSearch
    {
      get { return (bool)GetValue(IsSearchProperty); }
      set { SetValue(IsSearchProperty, value); }
    }

    public bool CanStop
    {
      get { return (bool)GetValue(CanStopProperty); }
      set { SetValue(CanStopProperty, value); }
    }

    /// <summary>
    /// Read-only properties are registered with a key; only code that holds the key can set the
    /// value, as the private setters above do.
    /// </summary>
    private static DependencyPropertyKey HasTextPropertyKey =
             DependencyProperty.RegisterReadOnly("HasText", typeof(bool), typeof(CustomAddressTextbox), new PropertyMetadata());
    public static DependencyProperty HasTextProperty = HasTextPropertyKey.DependencyProperty;

    private static DependencyPropertyKey IsMouseLeftButtonDownPropertyKey =
             DependencyProperty.RegisterReadOnly("IsMouseLeftButtonDown", typeof(bool), typeof(CustomAddressTextbox), new PropertyMetadata());
    public static DependencyProperty IsMouseLeftButtonDownProperty = IsMouseLeftButtonDownPropertyKey.DependencyProperty;

    public static DependencyPropertyKey TextPropertyKey =
             DependencyProperty.RegisterReadOnly("Text", typeof(string), typeof(CustomAddressTextbox), new PropertyMetadata(""));
    public static DependencyProperty TextProperty = TextPropertyKey.DependencyProperty;

    public static DependencyProperty IsSearchProperty =
             DependencyProperty.Register("IsSearch", typeof(bool), typeof(CustomAddressTextbox), new PropertyMetadata(true));

    public static DependencyProperty CanStopProperty =
             DependencyProperty.Register("CanStop", typeof(bool), typeof(CustomAddressTextbox), new PropertyMetadata(false));

    public static DependencyProperty LabelTextProperty =
      DependencyProperty.Register("LabelText", typeof(string), typeof(CustomAddressTextbox));
    public static DependencyProperty LabelTextColorProperty =
      DependencyProperty.Register("LabelTextColor", typeof(Brush), typeof(CustomAddressTextbox));
    public static DependencyProperty LabelFontSizeProperty =
      DependencyProperty.Register("LabelFontSize", typeof(double), typeof(CustomAddressTextbox));





    /// <summary>
    /// 텍스트 전체 선택
    /// </summary>
    public void SelectAllText()
    {
      if (Document != null)
        Selection.Select(Document.ContentStart, Document.ContentEnd);

    }


    /// <summary>
    /// Https 텍스트만 색 변경 
    /// </summary>
    public void SetHttpsColor(bool? isTrust)
    {
      // An empty box has nothing to colour.
      if (HasText == false)
        return;

      try
      {
        // Applying formatting raises TextChanged; the flag makes OnTextChanged skip
        // ResetHttpsColor so the new colour is not wiped straight away.
        IsColorChanged = true;

        TextRange text = new TextRange(Document.ContentStart, Document.ContentEnd);
        if (text == null)
          return;



        TextRange httpsText = FindWordFromPosition(Document.ContentStart, "https");

        // Without a leading https the whole text goes back to the default colour, normal weight
        // and no decoration.
        if (httpsText == null)
        {
          text.ApplyPropertyValue(TextBox.ForegroundProperty, this.Foreground);
          text.ApplyPropertyValue(TextBox.FontWeightProperty, FontWeights.Normal);
          text.ApplyPropertyValue(Inline.TextDecorationsProperty, null);
          return;
        }
        // true gives blue bold, false gives grey with strikethrough, and null gives grey without
        // decoration.
        if (isTrust == true)
        {
          httpsText.ApplyPropertyValue(TextBox.ForegroundProperty, new SolidColorBrush(Color.FromRgb(45, 167, 224)));
          httpsText.ApplyPropertyValue(TextBox.FontWeightProperty, FontWeights.Bold);
          httpsText.ApplyPropertyValue(Inline.TextDecorationsProperty, null);
        }
        else if (isTrust == false)
        {
          httpsText.ApplyPropertyValue(TextBox.ForegroundProperty, new SolidColorBrush(Color.FromRgb(203, 203, 203)));
          httpsText.ApplyPropertyValue(TextBox.FontWeightProperty, FontWeights.Normal);
          httpsText.ApplyPropertyValue(Inline.TextDecorationsProperty, TextDecorations.Strikethrough);
        }
        else
        {
          httpsText.ApplyPropertyValue(TextBox.ForegroundProperty, new SolidColorBrush(Color.FromRgb(203, 203, 203)));
          httpsText.ApplyPropertyValue(TextBox.FontWeightProperty, FontWeights.Normal);
          httpsText.ApplyPropertyValue(Inline.TextDecorationsProperty, null);
        }

      }
      catch (Exception)
      {
      }
      finally
      {

        // Cleared on every path, including early returns and swallowed exceptions, so later edits
        // reset the formatting again.
        IsColorChanged = false;
      }
    }
    /// <summary>
    /// 텍스티 추가될 때 Http 디폴트 상태로 초기화
    /// </summary>
    private void ResetHttpsColor()
    {
      try
      {
        IsColorChanged = true;

        TextRange text = new TextRange(Document.ContentStart, Document.ContentEnd);
        if (text == null)
          return;

        // TextRange.Text ends each paragraph with a line break, so a break only at the very end is
        // the normal single paragraph; e.g. "ab\r\ncd\r\n" finds its first break at 2, not 8 − 2 =
        // 6, and is cut to "ab".
        if (text.Text.Contains(Environment.NewLine))
        {
          var index = text.Text.IndexOf(Environment.NewLine);
          if (text.Text.Length - Environment.NewLine.Length != index)
          {
            // Setting Text raises TextChanged again, which the flag turns into a no-op; the caret
            // then moves to the end.
            text.Text = text.Text.Substring(0, index);
            this.CaretPosition = this.Document.ContentEnd;

          }


        }

        // Typed or pasted formatting is reset to the control's own colour, weight, font family and
        // size, with no decoration.
        text.ApplyPropertyValue(TextBox.ForegroundProperty, this.Foreground);
        text.ApplyPropertyValue(TextBox.FontWeightProperty, FontWeights.Normal);
        text.ApplyPropertyValue(TextBox.FontFamilyProperty, this.FontFamily);
        text.ApplyPropertyValue(TextBox.FontSizeProperty, this.FontSize);
        text.ApplyPropertyValue(Inline.TextDecorationsProperty, null);

        return;
      }
      catch
      {

      }
      finally
      {
        IsColorChanged = false;
      }
    }
    /// <summary>
    /// Walks forward over context positions and returns the range of word only where a text run
    /// begins with it; a run that contains it later is passed over, and null means no run starts
    /// with it.
    /// </summary>
    private TextRange FindWordFromPosition(TextPointer position, string word)
    {
      while (position != null)
      {
        if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
        {
          string textRun = position.GetTextInRun(LogicalDirection.Forward);
          int indexInRun = textRun.IndexOf(word);
          if (indexInRun == 0)
          {
            TextPointer start = position.GetPositionAtOffset(indexInRun);
            TextPointer end = start.GetPositionAtOffset(word.Length);
            return new TextRange(start, end);
          }
        }

        position = position.GetNextContextPosition(LogicalDirection.Forward);
      }

      return null;
    }
    protected override void OnTextChanged(TextChangedEventArgs e)
    {
      try
      {
        TextRange text = new TextRange(Document.ContentStart, Document.ContentEnd);
        if (text == null)
          return;

        // The reset is skipped while a colouring pass is running, and when the text is empty.
        if (IsColorChanged == false && string.IsNullOrEmpty(text.Text) == false)
        {
          ResetHttpsColor();
        }


        // Line breaks are ignored, so a document reading "abc\r\n" yields Text "abc" and HasText
        // true.
        var txt = text.Text.Replace("\r", "").Replace("\n", "");
        HasText = (txt.Length != 0);
        Text = txt;

        // Runs after Text and HasText are updated, so TextChanged handlers see the new values; if
        // anything above throws, the exception goes to the console and this base call is skipped.
        base.OnTextChanged(e);
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex.StackTrace);
      }
    }

    protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
      try
      {
        // Focus coming back from a context menu is marked handled and leaves the selection as it
        // was.
        if (IsContextMenuOpened)
        {
          IsContextMenuOpened = false;

          e.Handled = true;

        }
        else
        {
          base.OnGotKeyboardFocus(e);

          if (Document != null)
          {
            // Any other focus gain selects the whole content.
            Selection.Select(Document.ContentStart, Document.ContentEnd);
          }
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex.StackTrace);
      }
    }

    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      Image icon = this.GetTemplateChild("SecureIcon") as Image;
      // Hit-testing happens only while the icon is visible; clicks anywhere else fall through to
      // the normal handling below.
      if (icon != null && icon.Visibility == Visibility.Visible)
      {
        Point pt = Mouse.GetPosition(icon);
        // HitTest returns null when the point lies outside the icon's rendered shape.
        if (VisualTreeHelper.HitTest(icon, pt) != null)
        {
          IsMouseLeftButtonDown = true;  // 보안 첫 클릭 != 주소창 첫 클릭

          e.Handled = true;  // 마우스 클릭으로 텍스트에 포커스가 이동하는 것 방지
          return;
        }
      }
      IsMouseLeftButtonDown = false;

      // The click is handled so the caret does not move and undo the select-all that focusing
      // triggers in OnGotKeyboardFocus.
      if (!this.IsKeyboardFocusWithin)
      {
        e.Handled = true;
        this.Focus();

        // 주소창에 포커스 들어온 이후부터 마우스 포커스는 this.SelectAll로 대체됨

      }
      else
      {
        base.OnPreviewMouseLeftButtonDown(e);
      }
    }

    protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
    {
      // SecureIconClick fires only for a release that follows a press on the icon, so pressing in
      // the text and releasing over the icon does nothing.
      if (IsMouseLeftButtonDown)
      {
        e.Handled = true;

        // 보안 이벤트 발생 명시
        RaiseSecureIconClickEvent();

        IsMouseLeftButtonDown = false;
      }
      else
      {
        IsMouseLeftButtonDown = false;

        base.OnPreviewMouseLeftButtonUp(e);
      }
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      // Leaving the control cancels a pending icon click, so a release outside never raises the
      // event.
      IsMouseLeftButtonDown = false;

      base.OnMouseLeave(e);
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
      base.OnRenderSizeChanged(sizeInfo);
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      // Escape is handled here and reported through EscapeKeyDown, so the base editor never
      // receives it.
      if (e.Key == Key.Escape)
      {
        RoutedEventArgs eventArg = new RoutedEventArgs(EscapeKeyDownEvent);
        this.RaiseEvent(eventArg);

        e.Handled = true;

        return;
      }

      if ((Keyboard.Modifiers & ModifierKeys.Control) > 0)
      {
        // With Ctrl, E, I, R, B, U, J, ] and [ are RichTextBox formatting shortcuts (alignment,
        // bold, italic, underline, font size); swallowing them keeps the address unformatted.
        if (e.Key == Key.E || e.Key == Key.I || e.Key == Key.R || e.Key == Key.B || e.Key == Key.U || e.Key == Key.J || e.Key == Key.Oem6 || e.Key == Key.Oem4)
        {
          e.Handled = true;
          return;
        }

        // Ctrl+V, with or without Shift, always goes through PasteExec and is marked handled even
        // if it throws, so the base control's own paste never runs.
        if (e.Key == Key.V)
        {
          try
          {
            this.PasteExec();

            e.Handled = true;
          }
          catch
          {
            e.Handled = true;
          }
          return;
        }
        else if ((Keyboard.Modifiers & ModifierKeys.Shift) > 0)
        {
          // These Ctrl+Shift combinations are blocked the same way.
          if (e.Key == Key.N || e.Key == Key.L || e.Key == Key.OemPlus || e.Key == Key.Oem1)
          {
            e.Handled = true;
            return;
          }
        }
      }

      // Insert is blocked with any modifier, which also stops Shift+Insert and Ctrl+Insert from
      // reaching the base control.
      if (e.Key == Key.Insert)
      {
        e.Handled = true;
      }
      else
        base.OnPreviewKeyDown(e);
    }

    protected override void OnContextMenuOpening(ContextMenuEventArgs e)
    {
      // The selection is saved before the base call and restored after it, so a right-click keeps
      // what the user had selected.
      TextPointer start = this.Selection.Start;
      TextPointer end = this.Selection.End;

      base.OnContextMenuOpening(e);

      Selection.Select(start, end);

      // OnGotKeyboardFocus reads this to skip select-all when focus returns from the menu.
      IsContextMenuOpened = true;
    }
    protected override void OnContextMenuClosing(ContextMenuEventArgs e)
    {
      base.OnContextMenuClosing(e);

      IsContextMenuOpened = false;
    }
    /// <summary>
    /// Replaces the selection, or inserts at the caret, with clipboard text stripped of CR and LF,
    /// by rebuilding the whole document text as a string.
    /// </summary>
    public void PasteExec()
    {
      // The text is fetched through SysUtil with argument 5; null or empty text leaves the box
      // unchanged.
      var cliptext = SysUtil.TryGetTextFromClipboad(5);
      if (!string.IsNullOrEmpty(cliptext))
      {
        cliptext = cliptext.Replace("\r", "").Replace("\n", "");

        TextRange text = new TextRange(Document.ContentStart, Document.ContentEnd);

        TextPointer start = this.Document.ContentStart;
        int n;

        if (!Selection.IsEmpty) // 선택된 영역 존재
        {
          TextPointer end = this.Selection.Start;
          TextRange range = new TextRange(start, end);
          // n counts the characters before the selection; e.g. "abcdef" with "cd" selected and
          // "XY" pasted gives n = 2 and "abXYef".
          n = range.Text.Length;

          text.Text = text.Text.Substring(0, n) + cliptext
            + text.Text.Substring(n + this.Selection.Text.Length);

          // Collapses the selection to its former start.
          Selection.Select(end, end);
        }
        else // 선택된 영역 없음
        {
          TextPointer end = this.CaretPosition;
          TextRange range = new TextRange(start, end);
          n = range.Text.Length;
          // With no selection the text goes in at the caret's character index, e.g. the caret
          // after "ab" in "abcd" plus "XY" gives "abXYcd".
          text.Text = text.Text.Insert(n, cliptext);
        }

        // The caret is moved from its position after the rewrite by n plus the pasted length, 2 +
        // 2 = 4 in the examples above.
        this.CaretPosition = this.CaretPosition.GetPositionAtOffset(n + cliptext.Length);
      }


    }


    #endregion



  }
}
