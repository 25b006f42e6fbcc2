namespace FenvaNia
{
    /// <summary>
    /// SSGConfig.UseTlsVersion の値（TLS1.2→2、TLS1.3→3）
    /// </summary>
    public enum TlsVersionEnum : uint
    {
        TLS1_2 = 2,
    }
}
