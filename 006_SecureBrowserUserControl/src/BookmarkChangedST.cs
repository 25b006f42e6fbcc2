/*
 * Bookmark change kinds, numbered 0 to 3 in declaration order.
 */
namespace SecureBrowserUserControl
{
    public enum BookmarkChangedST
    {
        ADD,
        EDIT,
        MOVED,
        DELETE
    }
}
