/*
 * Upload targets; the last name aliases the third member, so both equal 2.
 */
namespace SecureBrowserUserControl
{
    public enum UploadSite
    {
        FileZen,
        FileZenS,
        FileZenSN,
        MyBox = FileZenSN
    }
}
