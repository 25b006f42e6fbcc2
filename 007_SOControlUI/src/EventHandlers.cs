using System;

namespace SOControlUI
{
    /// <summary>Raised by Alignment; the pick is in its SelectedAlignment.</summary>
    public delegate void AlignmentEventHandler(Object sender, EventArgs e);

    /// <summary>Raised by ColorPicker; the pick is in its PickedColor, the caller in ButtonId.</summary>
    public delegate void ColorPickedEventHandler(Object sender, EventArgs e);

    /// <summary>Raised by FormulaPicker with the picked formula's name as sender.</summary>
    public delegate void FormulaPickedEventHandler(Object sender, EventArgs e);

    /// <summary>The nine cell alignments of the Alignment popup, one per button.</summary>
    public enum AlignmentEnum
    {
        TopLeft,
        TopCenter,
        TopRight,
        CenterLeft,
        Center,
        CenterRight,
        BottomLeft,
        BottomCenter,
        BottomRight
    }
}
