/*
 * Declares a delegate type that returns nothing and takes a sender object and EventArgs, matching
 * the usual .NET event handler signature.
 */
using System;

namespace SOControlUI
{
    public delegate void ShapesEventHandler(Object sender, EventArgs e);
}
