/*
 * Holds a proxy server address and port, both kept as strings.
 */
namespace WpfCommonLib
{
    public class SSBPProxySetting
    {
        public string ServerAddress { get; set; }
        public string ServerPort { get; set; }
    }
}
