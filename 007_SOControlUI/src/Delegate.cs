using System.Collections.Generic;

namespace SOControlUI
{
    /// <summary>
    /// Carries the open document's status values between the editor host, which hands an instance
    /// to BottomBar, and the status bar. The host may derive to apply a new zoom at once.
    /// </summary>
    public class Delegate
    {
        public virtual double zoom { get; set; } = 1.0;
        public virtual int pageCount { get; set; }
        /// <summary>Zero-based index of the page shown.</summary>
        public virtual int currentPage { get; set; }
        public virtual List<string> VersionStrings { get; set; } = new List<string>();
    }

    /// <summary>
    /// Carries the selected cell's or shape's values between the editor host and the format popups;
    /// each popup writes the user's pick straight back. The host may derive to apply it at once.
    /// </summary>
    public class DelegateOffice
    {
        public virtual string cellFormat { get; set; } = "General";
        public virtual int lineType { get; set; }
        public virtual float lineWidth { get; set; } = 1.0f;

        /// <summary>
        /// One list per formula category (index as FormulaPicker.getFormulaCatIndex gives it):
        /// entry 0 is the category title, each later entry "name|description".
        /// </summary>
        public List<List<string>> formulae { get; set; } = new List<List<string>>();

        public virtual List<string> getFormulae(int catIndex)
        {
            if (catIndex < 0 || catIndex >= formulae.Count || formulae[catIndex] == null)
                return new List<string>();
            return formulae[catIndex];
        }
    }
}
