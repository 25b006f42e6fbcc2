using System.Windows.Media;

namespace SOControlUI
{
    /// <summary>
    /// One choice of the number format lists: the sample shown, the format (or template with DEC)
    /// written to the cell, and the colour the sample is drawn in.
    /// </summary>
    public class NumberItem
    {
        public NumberItem(string desc, string format, Color color)
        {
            ItemDesc = desc; ItemFormat = format; ItemColor = color;
        }
        public string ItemDesc { get; set; }
        public string ItemFormat { get; set; }
        public Color ItemColor { get; set; }
    }
}
