/*
 * A plain holder pairing an identifier with a nullable display order and a nullable visibility
 * flag, all set by the constructor and still writable afterwards.
 */
namespace FenvaNia
{
    /// <summary>
    /// 使えないクイックアクセス項目の表示順と表示有無（固定GUIDごと）
    /// </summary>
    public class CustomUserdataVisible
    {
        public CustomUserdataVisible(string uid, int? order, bool? visible)
        {
            this.uid = uid;
            this.order = order;
            this.visible = visible;
        }

        public string uid { get; set; }
        public int? order { get; set; }
        public bool? visible { get; set; }
    }
}
