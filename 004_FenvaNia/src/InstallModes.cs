namespace FenvaNia
{
    /// <summary>
    /// GrobalSettingInfo.InstallMode の値（0:標準 1:ネット）
    /// </summary>
    public enum ClientInstallMode
    {
        INSTALL_MODE_ADMIN = 1,
    }

    /// <summary>
    /// GrobalSettingInfo.InstallMode と比べる値
    /// </summary>
    public static class InstallModeType
    {
        /// <summary>
        /// 標準（IE版と同じ構成）
        /// </summary>
        public const int IE = 0;
    }
}
