/*
 * Data contract for a JSON reply carrying ERROR and MESSAGE as string-to-string maps. Keys it does
 * not declare are kept in ExtensionData and written back when the object is serialized again.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace WpfCommonLib
{
    #region FileZenS
    [DataContract]
    public class FileZenSMessageResponse : IExtensibleDataObject
    {
        [DataMember(Name = "ERROR")]
        public Dictionary<string, string> ERROR = null;
        [DataMember(Name = "MESSAGE")]
        public Dictionary<string, string> MESSAGE = null;
        public ExtensionDataObject ExtensionData { get; set; }
    }
    #endregion
}
