/*
 * Carries one bookmark change to event handlers: what kind of change it was, the affected tree
 * node, and an IsSaveAsync flag that the constructor sets to true.
 */
using System;
using WpfCommonLib;

namespace SecureBrowserUserControl
{
    public class BookmarkDataChanedEventArgs : EventArgs
    {
	    public BookmarkChangedST Status { get; set; }
	    public TreeDataViewModel ChangedData { get; set; }

        public bool IsSaveAsync { get; set; }

        public BookmarkDataChanedEventArgs(BookmarkChangedST st, TreeDataViewModel data)
        {
    		Status = st;
	    	ChangedData = data;
            IsSaveAsync = true;
	    }
    }
}
