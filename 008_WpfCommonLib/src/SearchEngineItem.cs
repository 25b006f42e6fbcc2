namespace WpfCommonLib
{
    /// <summary>
    /// 検索エンジン（GrobalSettingInfo.SearchEngineList の 1 件）
    /// </summary>
    public class SearchEngineItem
    {
        /// <summary>
        /// 表示名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 検索URL（検索語の位置は {0}）
        /// </summary>
        public string Url { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
