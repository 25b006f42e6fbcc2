/*
 * Public string constants, each a short label followed by a GUID-formatted suffix, so every value
 * is distinct. Being const, the values are copied into any assembly that references them.
 */
namespace WpfCommonLib
{
    public static class GateNames
    {
        public const string Log = "Log-007F4880-CB13-4D5F-B771-EED5EA2F27E0";
        public const string BM = "BM-6AD62263-C533-4D18-834C-040876D0D667";
        public const string QA = "QA-F6144BA7-F1D1-4BB9-9A10-2E24AD6359DD";
        public const string FAVICON = "FA-19D27E0E-2131-4B68-9ACC-6463B00C1015";
        public const string HISTORY = "HISTORY-DFC186A1-C885-49B5-A68B-8FF1A88DD0FA";
        public const string COOKIE = "COOKIE-57966C8D-0E65-46D7-9939-DF03BF220904";
        /// <summary>
        /// Shares the QA- prefix with QA, but its suffix differs, so the two values stay distinct.
        /// </summary>
        public const string QATEMPLATE = "QA-ED2DFCA0-27C2-45F4-AFD4-4F263525EBC4";
        public const string PROXY = "PROXY-55D454A0-A198-405C-B04E-1864857C10AC";
    }
}
