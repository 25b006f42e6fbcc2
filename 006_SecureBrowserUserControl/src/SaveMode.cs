/*
 * Save choices numbered 0 to 3 by declaration order, CANCEL last.
 */
namespace SecureBrowserUserControl
{
    public enum SaveMode
    {
        DOWNLOAD,
        UPLOAD,
        INTEGRATE,
        CANCEL
    }
}
