/*
 * Data contracts for JSON exchanged with a REST service: a login request with its success and
 * error replies, a list of PassEntry records, per-user data, and a user-info reply, plus a table
 * of numeric result codes. In every class the DataMember Name, not the C# name, is the JSON key,
 * matched exactly as written; for example "Pass" maps to pass and "FORM_V1" to from_v1. Nested
 * classes mirror nested JSON objects.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace WpfCommonLib
{
    #region SecureGateway Web REST API: SSG_REST_LoginRequest
    [DataContract]
    public class SSGRestLogin
    {
        /// <summary>
        /// Serialized as {"type":…,"id":…,"pass":…}, and a null member is still written as null
        /// because EmitDefaultValue keeps its default here.
        /// </summary>
        [DataMember(Name = "type")]
        public string type { get; set; }
        [DataMember(Name = "id")]
        public string id { get; set; }
        [DataMember(Name = "pass")]
        public string pass { get; set; }
    }
    #endregion

    #region SecureGateway Web REST API: SSG_REST_LoginResponse
    [DataContract]
    public class SSGRestLoginResponse
    {
        /// <summary>
        /// ticket and user stay null when the reply lacks those keys, so reading ticket.code or
        /// user.general needs a null check first.
        /// </summary>
        [DataMember(Name = "ticket")]
        public Ticket ticket { get; set; }
        [DataMember(Name = "user")]
        public User user { get; set; }

        [DataContract]
        public class Ticket
        {
            [DataMember(Name = "code")]
            public string code { get; set; }
            /// <summary>
            /// expired is kept as the raw string, and no date parsing happens in these contracts.
            /// </summary>
            [DataMember(Name = "expired")]
            public string expired { get; set; }
        }
        [DataContract]
        public class User
        {
            [DataMember(Name = "general")]
            public General general { get; set; }

            [DataContract]
            public class General
            {
                [DataMember(Name = "cn")]
                public string cn { get; set; }
                [DataMember(Name = "account")]
                public string account { get; set; }
                [DataMember(Name = "sn")]
                public string sn { get; set; }
                [DataMember(Name = "givenName")]
                public string givenName { get; set; }
                [DataMember(Name = "upn")]
                public string upn { get; set; }
                [DataMember(Name = "desc")]
                public string desc { get; set; }
                [DataMember(Name = "email")]
                public string email { get; set; }
                [DataMember(Name = "role")]
                public string role { get; set; }
            }
        }
    }
    #endregion

    #region SecureGateway Web REST API: SSG_REST_LoginError
    /// <summary>
    /// Kept apart from SSGRestLoginResponse, so the caller chooses which of the two contracts to
    /// deserialize a login reply into.
    /// </summary>
    [DataContract]
    public class SSGRestLoginError
    {
        [DataMember(Name = "code")]
        public string code { get; set; }
        [DataMember(Name = "msg")]
        public string msg { get; set; }
    }
    #endregion

    #region SecureGateway Web REST API: SSG_REST_PassData
    [DataContract]
    public class SSGRestPassData
    {
        [DataMember(Name = "user")]
        public User user { get; set; }

        [DataContract]
        public class User
        {
            [DataMember(Name = "Pass")]
            public Pass pass { get; set; }

        }

        [DataContract]
        public class Pass
        {
            /// <summary>
            /// passEntry is null when "PassEntry" is absent, while an empty JSON array gives a
            /// zero-length array.
            /// </summary>
            [DataMember(Name = "PassEntry")]
            public PassEntry[] passEntry { get; set; }

            [DataContract]
            public class PassEntry
            {
                [DataMember(Name = "Type")]
                public string type { get; set; }
                [DataMember(Name = "Id")]
                public int id { get; set; }
                [DataMember(Name = "Version")]
                public int version { get; set; }
                /// <summary>
                /// The property is spelled from_v1 while its key is FORM_V1; only the Name decides
                /// what is read and written.
                /// </summary>
                [DataMember(Name = "FORM_V1")]
                public FORMV1 from_v1 { get; set; }

                [DataContract]
                public class FORMV1
                {
                    [DataMember(Name = "Name")]
                    public string name { get; set; }
                    [DataMember(Name = "URL")]
                    public string url { get; set; }
                    [DataMember(Name = "ELEMENT_ACCOUNT")]
                    public string element_account { get; set; }
                    [DataMember(Name = "ELEMENT_PASSWORD")]
                    public string element_password { get; set; }
                    [DataMember(Name = "ELEMENT_BUTTON")]
                    public string element_button { get; set; }
                    [DataMember(Name = "INPUT_ACCOUNT")]
                    public string input_account { get; set; }
                    [DataMember(Name = "INPUT_PASSWORD")]
                    public string input_password { get; set; }
                    [DataMember(Name = "SETTING_FLAG")]
                    public int setting_flag { get; set; }
                    [DataMember(Name = "CONTROL_FLAG")]
                    public int control_flag { get; set; }
                    [DataMember(Name = "ELEM_BTN_TYPE")]
                    public int elem_btn_type { get; set; }
                }
            }
        }
    }
    #endregion

    #region SecureGateway Web REST API: SSG_REST_UserData
    /// <summary>
    /// Through IExtensibleDataObject, keys this class does not declare are kept in ExtensionData on
    /// read and written back on write, so user data can be loaded, changed and saved again without
    /// dropping them.
    /// </summary>
    [DataContract]
    public class SSGUserData : IExtensibleDataObject
    {
        [DataMember(Name = "general")]
        public General general { get; set; }

        [DataContract]
        public class General
        {
            [DataMember(Name = "lastupdate")]
            public string lastupdate { get; set; }
        }

        /// <summary>
        /// With EmitDefaultValue = false, a null section here or in the other optional members is
        /// left out of the JSON entirely rather than written as null.
        /// </summary>
        [DataMember(Name = "personal-bookmark", EmitDefaultValue = false)]
        public SSGPolicy.CommonBookmark personalbookmark { get; set; }

        [DataMember(Name = "quick-access", EmitDefaultValue = false)]
        public SSGPolicy.Quickaccess quickaccess { get; set; }

        [DataMember(Name = "cred-mgr", EmitDefaultValue = false)]
        public CredMgr credmgr { get; set; }

        [DataContract]
        public class CredMgr
        {
            [DataMember(Name = "init", EmitDefaultValue = false)]
            public string init { get; set; }

            [DataMember(Name = "item", EmitDefaultValue = false)]
            public SSGPolicy.PortalSite.Item[] item { get; set; }
        }

        [DataMember(Name = "bookmark-bar", EmitDefaultValue = false)]
        public SSGPolicy.CommonBookmark bookmarkbar { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
    #endregion

    #region SecureGateway Web REST API: UserInfoResonse
    [DataContract]
    public class SSGUserInfoResonse
    {
        /// <summary>
        /// errors is null when the key is absent; each entry pairs a numeric reason with a message
        /// text.
        /// </summary>
        [DataMember(Name = "errors")]
        public Errors[] errors { get; set; }

        /// <summary>
        /// data is held as a plain string, so any structure inside it has to be parsed separately.
        /// </summary>
        [DataMember(Name = "data")]
        public string data { get; set; }

        [DataContract]
        public class Errors
        {
            [DataMember(Name = "reason")]
            public int reason{ get; set; }
            [DataMember(Name = "message")]
            public string  message { get; set; }
        }
    }
    /// <summary>
    /// The codes are static int fields, not const, so they cannot be used as case labels in a
    /// switch; compare them with == instead. The numbers have gaps: 7, 8 and 14 have no name here,
    /// 97 to 99 cover process, API and server errors, and 404 stands apart.
    /// </summary>
    public static class SSGUserInfoResonseCode
    {
        public static int SUCCESS = 0;
        public static int INVALID_ARGUMENT = 1;
        public static int INVALID_VALUE = 2;
        public static int ELEMENT_NOT_FOUND = 3;
        public static int OBJECT_IS_NOT_FOUND = 4;
        public static int PROFILE_RULE_NOT_FOUND = 5;
        public static int PROFILE_NOT_FOUND = 6;
        public static int FAILED_TO_SAVE_ATTRIBUTE_DATA = 9;
        public static int FAILED_TO_DELETE_ATTRIBUTE_DATA = 10;
        public static int ATTRIBUTE_IS_EMPTY = 11;
        public static int LDAP_ERROR = 12;
        public static int ATTRIBUTE_IS_NOT_FOUND = 13;
        public static int AUTHENTICATION_IS_DISACTIVE = 15;
        public static int NO_MATCHING_RULE = 16;

        public static int PROCESS_ERROR = 97;
        public static int API_ERROR = 98;
        public static int SERVER_ERROR = 99;

        public static int NOT_FOUND = 404;
    }
    #endregion
}
