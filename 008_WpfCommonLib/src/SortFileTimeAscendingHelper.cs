/*
 * Sorts STATURL entries by last-visit time, oldest first, through the Win32 CompareFileTime, for
 * non-generic IComparer sorts.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace WpfCommonLib;

public class SortFileTimeAscendingHelper : IComparer
{
    [DllImport("Kernel32.dll")]
    private static extern int CompareFileTime(
        [In] ref FILETIME lpFileTime1,
        [In] ref FILETIME lpFileTime2);
    int IComparer.Compare(object a, object b)
    {
        // Arguments that are not STATURL throw InvalidCastException here.
        var c = (STATURL)a;
        var d = (STATURL)b;
        return CompareFileTime(ref c.ftLastVisited, ref d.ftLastVisited);
    }
    public static IComparer SortFileTimeAscending()
    {
        return new SortFileTimeAscendingHelper();
    }
}
