namespace FenvaNia
{
    /// <summary>
    /// ダウンロード時に認証が通ったホストのIDとパスワード
    /// </summary>
    public class AuthInfo
    {
    }
}
