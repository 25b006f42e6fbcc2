namespace FenvaNia
{
    /// <summary>
    /// ダウンロード時に認証が通ったホストのIDとパスワード
    /// </summary>
    public class AuthInfo
    {
        public string Host { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }
    }
}
