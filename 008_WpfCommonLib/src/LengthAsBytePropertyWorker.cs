/*
 * Makes TextBox.MaxLength count bytes, as measured by SysUtil.GetByteLength, instead of characters
 * whenever the attached LengthAsByte flag is on. It hooks typed text, the Paste command and the
 * Enter key. OnWorkerSet attaches all three hooks and OnDispose detaches them. The handlers are
 * static and read all their state from the sending TextBox.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace WpfCommonLib
{
  internal class LengthAsBytePropertyWorker : AttachedPropertyWorker
  {
    private CommandBinding pasteCommandBinding_;

    protected override void OnWorkerSet()
    {
      var textBox = AttachedElement as TextBox;
      textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
      this.pasteCommandBinding_ = new CommandBinding(
        ApplicationCommands.Paste,
        OnExecutePasted,
        OnCanExecutePasted);
      textBox.CommandBindings.Add(this.pasteCommandBinding_);
      TextCompositionManager.AddPreviewTextInputHandler(textBox, OnPreviewTextInput);
    }

    protected override void OnDispose(bool disposing)
    {
      if (this.IsDisposed) return;
      if (disposing)
      {
        var textBox = AttachedElement as TextBox;
        textBox.PreviewKeyDown -= TextBox_PreviewKeyDown;
        if (this.pasteCommandBinding_ != null)
        {
          textBox.CommandBindings.Remove(this.pasteCommandBinding_);
          this.pasteCommandBinding_ = null;
        }
        TextCompositionManager.RemovePreviewTextInputHandler(textBox, OnPreviewTextInput);
      }
      base.OnDispose(disposing);
    }

    /// <summary>
    /// A MaxLength of zero or less means no limit. Without the IME, input is blocked when current
    /// bytes minus selected bytes plus new bytes exceed the limit: with a limit of 10, 9 bytes
    /// present and a 2-byte character typed, 11 &gt; 10 and the input is marked handled.
    /// </summary>
    private static void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      var tbox = sender as TextBox;
      if (!TextBoxBehavior.GetLengthAsByte(tbox))
        return;

      var nowLen = SysUtil.GetByteLength(tbox.Text);
      var maxLen = tbox.MaxLength;
      if (maxLen <= 0)
        return;
      var addLen = SysUtil.GetByteLength(e.Text);
      var bakStr = tbox.Text;
      var selLen = SysUtil.GetByteLength(tbox.SelectedText);
      var isIme = InputMethod.Current.ImeState == InputMethodState.On;

      // With the IME on, the box can already be over the limit, so the committed string is cut
      // back out: from the front when the caret sits just after it, from the end when the caret is
      // at the end, otherwise at its last occurrence before the caret.
      if (isIme && nowLen > maxLen)
      {
        var caretIdx = tbox.CaretIndex;
        if (caretIdx == e.Text.Length)
        {
          tbox.Text = tbox.Text.Substring(e.Text.Length);
          tbox.Select(0, 0);
        }
        else if (caretIdx == tbox.Text.Length)
        {
          tbox.Text = tbox.Text.Substring(0, tbox.Text.Length - e.Text.Length);
          tbox.Select(tbox.Text.Length, 0);
        }
        else
        {
          var idx = tbox.Text.Substring(0, caretIdx + 1).LastIndexOf(e.Text);
          if (0 <= idx)
          {
            tbox.Text = tbox.Text.Substring(0, idx) + tbox.Text.Substring(caretIdx);
            tbox.Select(idx, 0);
          }
          else
            tbox.Text = bakStr;
        }
      }
      else if (!isIme && (nowLen - selLen) + addLen > maxLen)
      {
        e.Handled = true;
      }
    }

    /// <summary>
    /// Replaces the default paste. Empty clipboard text clears the box only when its whole text is
    /// selected. Tabs become spaces unless AcceptsTab is set, and without AcceptsReturn only the
    /// first line is kept. The pasted text is then trimmed to fit and spliced in at the caret or
    /// over the selection. COM errors from the clipboard are ignored.
    /// </summary>
    private static void OnExecutePasted(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        if (!SysUtil.TryContainsTextFromClipboad(5)) return;
        var tbox = sender as TextBox;
        var addStr = SysUtil.TryGetTextFromClipboad(5);
        var seltxt = tbox.SelectedText;
        var text = tbox.Text;
        var crlf = Environment.NewLine;

        if (string.IsNullOrEmpty(addStr))
        {
          if (string.IsNullOrEmpty(text))
          { e.Handled = true; return; }
          else if (tbox.Text == seltxt)
          { tbox.Text = string.Empty; return; }
        }

        if (!tbox.AcceptsTab)
          addStr = addStr.Replace("\t", " ");

        if (!tbox.AcceptsReturn && addStr.Contains(crlf))
        {
          var crlfIdx = addStr.IndexOf(crlf);
          addStr = addStr.Substring(0, crlfIdx);
          if (string.IsNullOrEmpty(addStr))
          {
            if (string.IsNullOrEmpty(text))
            { e.Handled = true; return; }
            else if (tbox.Text == seltxt)
            { tbox.Text = string.Empty; return; }
          }
        }

        if (TextBoxBehavior.GetLengthAsByte(tbox))
        {
          var oldLen = SysUtil.GetByteLength(text);
          var addLen = SysUtil.GetByteLength(addStr);
          var delLen = SysUtil.GetByteLength(seltxt);
          if (tbox.MaxLength > 0 && (oldLen + addLen - delLen) > tbox.MaxLength)
          {
            // Example: limit 10, 8 bytes present, 2 selected, 6 pasted gives 12 > 10, so the
            // pasted text is cut to 10 - 8 + 2 = 4 bytes.
            var newLen = tbox.MaxLength - oldLen + delLen;
            if (0 < newLen)
              addStr = SysUtil.CutByteLength(addStr, newLen);
            else
              addStr = string.Empty;
          }
        }
        else if (tbox.MaxLength > 0 && (tbox.Text.Length - seltxt.Length + addStr.Length) > tbox.MaxLength)
        {
          var maxLen = tbox.MaxLength - tbox.Text.Length + seltxt.Length;
          if (0 < maxLen)
            addStr = SysUtil.CutCharLength(addStr, maxLen);
          else
            addStr = string.Empty;
        }

        var f = string.Empty;
        var n = tbox.CaretIndex;
        if (string.IsNullOrEmpty(seltxt))
        {
          f = text.Insert(n, addStr).ToString();
          n += addStr.Length;
        }
        else if (string.IsNullOrEmpty(addStr))
        {
          var selstart = tbox.SelectionStart;
          f = text.Remove(selstart, seltxt.Length);
        }
        else
        {
          var selstart = tbox.SelectionStart;
          f = text.Remove(selstart, seltxt.Length).Insert(selstart, addStr);
          n = selstart + addStr.Length;
        }
        tbox.Text = f;
        tbox.CaretIndex = n;
      }
      catch (System.Runtime.InteropServices.COMException) { }
      return;
    }

    /// <summary>
    /// Paste is offered only while the clipboard holds text and the box is editable, enabled and
    /// visible; marking it handled stops further routing.
    /// </summary>
    private static void OnCanExecutePasted(object sender,
      System.Windows.Input.CanExecuteRoutedEventArgs e)
    {
      var tbox = sender as TextBox;
      e.CanExecute = SysUtil.TryContainsTextFromClipboad(5) &&
        !tbox.IsReadOnly && tbox.IsEnabled && tbox.Visibility == System.Windows.Visibility.Visible;
      e.Handled = true;
    }

    /// <summary>
    /// For a multiline box with a byte limit, Enter is blocked when adding the newline's length
    /// (two characters on Windows) would pass the limit: with limit 10 and 9 bytes present, 11 &gt;
    /// 10.
    /// </summary>
    private static void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      var tbox = sender as TextBox;
      if (!tbox.AcceptsReturn || ((e.Key != Key.Return) &&
        (e.Key != Key.Return)))
        return;
      if (!(bool)TextBoxBehavior.GetLengthAsByte(tbox) || tbox.MaxLength <= 0)
        return;
      var maxLen = tbox.MaxLength;
      var oldLen = SysUtil.GetByteLength(tbox.Text);
      if ((maxLen > 0) && ((oldLen + Environment.NewLine.Length) > maxLen))
        e.Handled = true;
    }
  }
}
