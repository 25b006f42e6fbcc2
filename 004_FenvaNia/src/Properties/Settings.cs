namespace FenvaNia.Properties
{
    /// <summary>
    /// 設定はSSBSettingProviderでユーザーごとのフォルダに保存する
    /// </summary>
    [global::System.Configuration.SettingsProvider(typeof(FenvaNia.SSBSettingProvider))]
    internal sealed partial class Settings
    {
    }
}
