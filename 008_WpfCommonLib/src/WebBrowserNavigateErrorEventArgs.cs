/*
 * Carries the details of a failed browser navigation: the URL, the frame, the status code, and a
 * Cancel flag. Every value is set through the constructor and can also be changed later through
 * its property.
 */
using System;

namespace WpfCommonLib
{
  public class WebBrowserNavigateErrorEventArgs : EventArgs
  {
    private string urlValue;
    public string Url
    {
      get { return this.urlValue; }
      set { this.urlValue = value; }
    }
    private string frameValue;
    public string Frame
    {
      get { return this.frameValue; }
      set { this.frameValue = value; }
    }
    private int statusCodeValue;
    public int StatusCode
    {
      get { return this.statusCodeValue; }
      set { this.statusCodeValue = value; }
    }
    private bool cancelValue;
    /// <summary>
    /// A handler can set this to ask the raiser to cancel; the class itself never reads it.
    /// </summary>
    public bool Cancel
    {
      get { return this.cancelValue; }
      set { this.cancelValue = value; }
    }

    public WebBrowserNavigateErrorEventArgs(string url, string frame,
      int statusCode, bool cancel)
    {
      this.urlValue = url;
      this.frameValue = frame;
      this.statusCodeValue = statusCode;
      this.cancelValue = cancel;
    }
  }
}
