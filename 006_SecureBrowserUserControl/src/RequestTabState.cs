/*
 * Tab requests numbered 0 to 5; reordering members shifts their numbers.
 */
namespace SecureBrowserUserControl
{
    public enum RequestTabState
    {
        ADD,
        REMOVE,
        SELECT,
        REMOVE_ALL,
        SET_ICON,
        SET_TITLE
    }
}
