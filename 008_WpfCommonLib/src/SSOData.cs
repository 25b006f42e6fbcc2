/*
 * Matches the JSON that Script.GET_FORM_HAS_PASS_SCRIPT returns: the page url and, for the user,
 * password and submit inputs, how to find each one.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace WpfCommonLib
{
    #region SSO Data
    public class SSOData
    {
        [DataMember(Name = "url")]
        public string url { get; set; }

        [DataMember(Name = "User")]
        public ElementData User { get; set; }

        [DataMember(Name = "Pass")]
        public ElementData Pass { get; set; }

        [DataMember(Name = "Submit")]
        public ElementData Submit { get; set; }

        [DataContract]
        public class ElementData
        {
            /// <summary>
            /// tag is 'id', 'name', or empty when no input was found, and val is that attribute's
            /// value.
            /// </summary>
            [DataMember(Name = "tag")]
            public string tag{ get; set; }
            [DataMember(Name = "val")]
            public string val { get; set; }
        }
    }
    #endregion
}
