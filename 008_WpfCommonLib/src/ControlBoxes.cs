/*
 * Bit flags with one distinct bit per value, so they combine with bitwise OR.
 */
using System;

namespace WpfCommonLib
{
    [Flags]
    public enum ControlBoxes
    {
        None = 0,
        Maximize = 1,
        Minimize = 2,
        Control = 4
    }
}
