using System.Windows.Media;

namespace SOControlUI
{
    /// <summary>
    /// One choice of the number format lists: the sample shown and the format (or template with
    /// DEC) written to the cell. The callers also hand in the sample's colour, which is not kept.
    /// </summary>
    public class NumberItem
    {
        public NumberItem(string desc, string format, Color color)
        {
            ItemDesc = desc; ItemFormat = format;
        }
        public string ItemDesc { get; set; }
        public string ItemFormat { get; set; }
    }
}
