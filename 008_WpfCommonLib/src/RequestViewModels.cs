/*
 * Four interfaces, each with a single event, let an object ask whichever subscriber handles it to
 * close, report an error, initialize or change window state.
 */
using System;

namespace WpfCommonLib
{
    public interface IRequestCloseViewModel
    {
        event EventHandler<RequestCloseEventArgs> RequestClose;
    }

    public interface IRequestErrorViewModel
    {
        event EventHandler<RequestErrorEventArgs> RequestError;
    }

    public interface IRequestInitViewModel
    {
        /// <summary>
        /// Carries no data beyond plain EventArgs.
        /// </summary>
        event EventHandler<EventArgs> RequestInit;
    }

    public interface IRequestWindowStateViewModel
    {
        event EventHandler<RequestWindowStateEventArgs> RequestWindowState;
    }
}
