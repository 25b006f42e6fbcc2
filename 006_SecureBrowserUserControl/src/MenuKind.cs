/*
 * Menu actions; HistoryDelete and HistoryDeleteAll alias DELETE (2) and ALLDEL (3).
 */
namespace SecureBrowserUserControl
{
    public enum MenuKind
    {
        ADD,
        EDIT,
        DELETE,
        ALLDEL,
        HistoryDelete = DELETE,
        HistoryDeleteAll = ALLDEL
    }
}
