using System;
using System.Windows;

namespace WpfCommonLib
{
  /// <summary>
  /// Does the work of an attached property for one element: Attach hands the element over and
  /// calls OnWorkerSet, where the worker hooks its handlers; Dispose calls OnDispose to unhook
  /// them.
  /// </summary>
  public abstract class AttachedPropertyWorker : IDisposable
  {
    public DependencyObject AttachedElement { get; private set; }

    protected bool IsDisposed { get; private set; }

    public void Attach(DependencyObject element)
    {
      this.AttachedElement = element;
      OnWorkerSet();
    }

    protected abstract void OnWorkerSet();

    protected virtual void OnDispose(bool disposing)
    {
      this.IsDisposed = true;
    }

    public void Dispose()
    {
      OnDispose(true);
    }
  }
}
