/*
 * Wraps an X509Certificate2 with its simple name, read once in the constructor from the subject
 * (false selects subject, not issuer) and fixed from then on.
 */
using System.Security.Cryptography.X509Certificates;

namespace FenvaNia
{
    /// <summary>
    /// 証明書ストアのクライアント証明書と、その名前（サブジェクトのCN）
    /// </summary>
    public class CustomX509Certificate
    {
        public CustomX509Certificate(X509Certificate2 cert)
        {
            SrcCert = cert;
            CertName = cert.GetNameInfo(X509NameType.SimpleName, false);
        }

        public X509Certificate2 SrcCert { get; private set; }

        public string CertName { get; private set; }
    }
}
