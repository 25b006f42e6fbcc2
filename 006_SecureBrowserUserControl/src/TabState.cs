/*
 * Tab changes numbered 0 to 2; reordering members shifts their numbers.
 */
namespace SecureBrowserUserControl
{
    public enum TabState
    {
        ADD,
        DELETE,
        SELECT
    }
}
