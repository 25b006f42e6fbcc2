/*
 * Holds a policy document and maps its hyphenated member names onto C# properties through
 * data-contract attributes, so a data contract serializer can read and write it. SSGPolicy is the
 * root: each top-level member is a nested contract type, and those types contain further nested
 * types and arrays. SSGPrivatePolicy wraps an error list and a profile that reuses the same nested
 * types. Most properties are plain storage. The exception is PortalSite.Item, which adds
 * runtime-only state that is never serialized, properties derived from the "@"-joined id strings,
 * and a hook that sets defaults before its members are read.
 */
using System.Runtime.Serialization;

namespace WpfCommonLib
{
    /// <summary>
    /// Root contract. Each property is bound to its serialized name by DataMember, so renaming a C#
    /// property is safe but changing a Name string breaks reading existing data.
    /// </summary>
    [DataContract]
    public class SSGPolicy
    {
        [DataMember(Name = "common-bookmark")]
        public CommonBookmark commonbookmark { get; set; }
        [DataMember(Name = "general")]
        public General general { get; set; }
        [DataMember(Name = "portal-site")]
        public PortalSite portalsite { get; set; }
        [DataMember(Name = "common-policy")]
        public CommonPolicy commonpolicy { get; set; }
        [DataMember(Name = "application")]
        public Application application { get; set; }
        [DataMember(Name = "ssg-info")]
        public SsgInfo ssginfo { get; set; }
        [DataMember(Name = "api-info")]
        public ApiInfo apiinfo { get; set; }
        /// <summary>
        /// The only root member marked EmitDefaultValue = false. A null quickaccess is left out on
        /// write, whereas the other root members are written even when null.
        /// </summary>
        [DataMember(Name = "quick-access", EmitDefaultValue = false)]
        public Quickaccess quickaccess { get; set; }

        /// <summary>
        /// Implements IExtensibleDataObject, so members found on read that have no matching
        /// property are kept in ExtensionData and written back on serialization instead of being
        /// dropped.
        /// </summary>
        [DataContract]
        public class CommonBookmark : IExtensibleDataObject
        {
            /// <summary>
            /// With EmitDefaultValue = false, a null array is omitted from the output rather than
            /// written as null.
            /// </summary>
            [DataMember(Name = "item", EmitDefaultValue = false)]
            public Item[] item { get; set; }

            /// <summary>
            /// Filled by the serializer with any unrecognised members; code should not need to set
            /// it directly.
            /// </summary>
            public ExtensionDataObject ExtensionData { get; set; }

            /// <summary>
            /// A node in a bookmark tree: its own item array holds child nodes of the same type, so
            /// nesting can go to any depth the input has.
            /// </summary>
            [DataContract]
            public class Item : IExtensibleDataObject
            {
                /// <summary>
                /// Children of this node. When it is null (a leaf), the member is left out on
                /// write.
                /// </summary>
                [DataMember(Name = "item", EmitDefaultValue = false)]
                public Item[] item { get; set; }
                /// <summary>
                /// Written on every serialization, even when it is 0, because this member does not
                /// set EmitDefaultValue = false.
                /// </summary>
                [DataMember(Name = "type")]
                public int type { get; set; }
                /// <summary>
                /// A plain int, so an order of 0 is treated as the default and omitted on write.
                /// Quickaccess.Item.order is nullable instead, which keeps 0 in the output.
                /// </summary>
                [DataMember(Name = "order", EmitDefaultValue = false)]
                public int order { get; set; }
                [DataMember(Name = "label", EmitDefaultValue = false)]
                public string label { get; set; }
                [DataMember(Name = "URL", EmitDefaultValue = false)]
                public string URL { get; set; }

                [DataMember(Name = "id", EmitDefaultValue = false)]
                public string id { get; set; }

                public ExtensionDataObject ExtensionData { get; set; }
            }
        }

        /// <summary>
        /// Does not implement IExtensibleDataObject, so members not declared here are lost after a
        /// read and write round trip.
        /// </summary>
        [DataContract]
        public class General
        {
            [DataMember(Name = "portal")]
            public string portal { get; set; }
            /// <summary>
            /// Read straight from the data here. PortalSite.Item has a property with the same name,
            /// but it is computed from two other flags and never serialized.
            /// </summary>
            [DataMember(Name = "sso-enable")]
            public bool ssoenable { get; set; }
            [DataMember(Name = "sso-acc-id")]
            public string ssoaccid { get; set; }
            [DataMember(Name = "sso-pwd-id")]
            public string ssopwdid { get; set; }
            [DataMember(Name = "sso-btn-enable")]
            public bool ssobtnenable { get; set; }
            [DataMember(Name = "sso-form-submit")]
            public bool ssoformsubmit { get; set; }
            [DataMember(Name = "sso-btn-tag")]
            public string ssobtntag { get; set; }
            [DataMember(Name = "sso-btn-id")]
            public string ssobtnid { get; set; }
            [DataMember(Name = "sso-url-comp-type")]
            public int ssourlcomptype { get; set; }
            [DataMember(Name = "hostname")]
            public string hostname { get; set; }
            [DataMember(Name = "lastupdate")]
            public string lastupdate { get; set; }
        }

        /// <summary>
        /// Also keeps unknown members in ExtensionData. Its per-site entries in item carry the
        /// settings that the derived properties further down read.
        /// </summary>
        [DataContract]
        public class PortalSite : IExtensibleDataObject
        {
            [DataMember(Name = "portal")]
            public string portal { get; set; }
            /// <summary>
            /// Omitted on write when null. The portal string above is always written, even when
            /// null.
            /// </summary>
            [DataMember(Name = "item", EmitDefaultValue = false)]
            public Item[] item { get; set; }

            public ExtensionDataObject ExtensionData { get; set; }

            /// <summary>
            /// One site entry. The DataMember properties come from the data; the IgnoreDataMember
            /// properties are runtime state that serialization neither reads nor writes, so they
            /// must be set again after each read.
            /// </summary>
            [DataContract]
            public class Item : IExtensibleDataObject
            {
                [DataMember(Name = "URL")]
                public string URL { get; set; }
                [DataMember(Name = "sso-acc-id")]
                public string ssoaccid { get; set; }
                [DataMember(Name = "sso-pwd-id")]
                public string ssopwdid { get; set; }
                [DataMember(Name = "sso-btn-enable")]
                public bool ssobtnenable { get; set; }
                [DataMember(Name = "sso-form-submit")]
                public bool ssoformsubmit { get; set; }
                [DataMember(Name = "sso-btn-tag")]
                public string ssobtntag { get; set; }
                [DataMember(Name = "sso-btn-id")]
                public string ssobtnid { get; set; }
                [DataMember(Name = "sso-url-comp-type")]
                public int ssourlcomptype { get; set; }
                [DataMember(Name = "sso-wait-time")]
                public int ssowaittime { get; set; }
                /// <summary>
                /// The C# names differ from the serialized names "account" and "password". These
                /// two values are written out whenever the object is serialized.
                /// </summary>
                [DataMember(Name = "account")]
                public string ClientSsoUserId { get; set; }
                [DataMember(Name = "password")]
                public string ClientSsoPass { get; set; }

                public ExtensionDataObject ExtensionData { get; set; }

                /// <summary>
                /// Runtime-only flag. Because it is ignored by serialization, it starts as false
                /// after a read and is set only by code that uses this object.
                /// </summary>
                [IgnoreDataMember]
                public bool IsHomeSite { get; set; }
                [IgnoreDataMember]
                public bool IsSSOAlreadyExec { get; set; }
                /// <summary>
                /// Computed each time it is read: true when either sso-btn-enable or
                /// sso-form-submit is true. For example, false and true gives true. Having no
                /// setter, it cannot be assigned.
                /// </summary>
                [IgnoreDataMember]
                public bool ssoenable => ssobtnenable || ssoformsubmit;
                /// <summary>
                /// Runtime-only. defaultDeserializing sets it to true before members are read, so
                /// every freshly read item starts with it true.
                /// </summary>
                [IgnoreDataMember]
                public bool IsSSOEnable { get; set; }
                [IgnoreDataMember]
                public bool IsSmartOn { get; set; }
                [IgnoreDataMember]
                public bool IsFormAuth { get; set; }
                [IgnoreDataMember]
                public string SmartOnUserId { get; set; }
                [IgnoreDataMember]
                public string SmartOnUserPass { get; set; }
                [IgnoreDataMember]
                public bool IsClientSsoData { get; set; }

                [IgnoreDataMember]
                public string SsoAccAttrName
                {
                    get
                    {
                        if (!string.IsNullOrEmpty(ssoaccid))
                        {
                            // The split runs again on every read of the property; nothing is
                            // cached, so a change to ssoaccid shows up immediately.
                            string[] array = ssoaccid.Split('@');
                            if (array.Length == 2)
                            {
                                return array[0];
                            }
                        }
                        return "";
                    }
                }
                [IgnoreDataMember]
                public string SsoAccAttrValue
                {
                    get
                    {
                        if (!string.IsNullOrEmpty(ssoaccid))
                        {
                            string[] array = ssoaccid.Split('@');
                            if (array.Length == 2)
                            {
                                return array[1];
                            }
                        }
                        return "";
                    }
                }
                /// <summary>
                /// Applies the same two-part "@" rule to ssopwdid and returns the part before the
                /// "@". Any other shape gives "".
                /// </summary>
                [IgnoreDataMember]
                public string SsoPwdAttrName
                {
                    get
                    {
                        if (!string.IsNullOrEmpty(ssopwdid))
                        {
                            string[] array = ssopwdid.Split('@');
                            if (array.Length == 2)
                            {
                                return array[0];
                            }
                        }
                        return "";
                    }
                }
                /// <summary>
                /// Applies the same two-part "@" rule to ssopwdid and returns the part after the
                /// "@". Any other shape gives "".
                /// </summary>
                [IgnoreDataMember]
                public string SsoPwdAttrValue
                {
                    get
                    {
                        if (!string.IsNullOrEmpty(ssopwdid))
                        {
                            string[] array = ssopwdid.Split('@');
                            if (array.Length == 2)
                            {
                                return array[1];
                            }
                        }
                        return "";
                    }
                }
                /// <summary>
                /// Applies the same two-part "@" rule to ssobtnid and returns the part before the
                /// "@".
                /// </summary>
                [IgnoreDataMember]
                public string SsoBtnAttrName
                {
                    get
                    {
                        if (!string.IsNullOrEmpty(ssobtnid))
                        {
                            string[] array = ssobtnid.Split('@');
                            if (array.Length == 2)
                            {
                                return array[0];
                            }
                        }
                        return "";
                    }
                }
                /// <summary>
                /// Applies the same two-part "@" rule to ssobtnid and returns the part after the
                /// "@". Callers read the name and value as a pair, and both are "" together
                /// whenever the split does not give two parts.
                /// </summary>
                [IgnoreDataMember]
                public string SsoBtnAttrValue
                {
                    get
                    {
                        if (!string.IsNullOrEmpty(ssobtnid))
                        {
                            string[] array = ssobtnid.Split('@');
                            if (array.Length == 2)
                            {
                                return array[1];
                            }
                        }
                        return "";
                    }
                }

                /// <summary>
                /// Called by the serializer before any member of an item is read. A data contract
                /// serializer does not run constructors or property initialisers, so this is where
                /// IsSSOEnable gets its true starting value. The other ignored properties keep
                /// their zeroed values: false or null.
                /// </summary>
                [OnDeserializing]
                public void defaultDeserializing(StreamingContext sc)
                {
                    IsSSOEnable = true;
                    IsSmartOn = false;
                    IsClientSsoData = false;
                }
            }
        }

        /// <summary>
        /// Groups five policy sections, each read from its own serialized member. Unknown members
        /// in these types are not kept.
        /// </summary>
        [DataContract]
        public class CommonPolicy
        {
            [DataMember(Name = "ssg")]
            public Ssg ssg { get; set; }
            [DataMember(Name = "browser")]
            public Browser browser { get; set; }
            [DataMember(Name = "file-manager")]
            public FileManager filemanager { get; set; }
            [DataMember(Name = "passcode")]
            public Passcode passcode { get; set; }
            [DataMember(Name = "mars")]
            public Mars mars { get; set; }
            /// <summary>
            /// Non-nullable bool members that are missing from the input come out as false. The
            /// int? and bool? members stay null, so a consumer can tell "absent" apart from an
            /// explicit false or 0.
            /// </summary>
            [DataContract]
            public class Ssg
            {
                [DataMember(Name = "ssg-1")]
                public bool ssg1 { get; set; }
                [DataMember(Name = "ssg-2")]
                public bool ssg2 { get; set; }
                [DataMember(Name = "ssg-3")]
                public bool ssg3 { get; set; }
                [DataMember(Name = "ssg-4")]
                public bool ssg4 { get; set; }
                /// <summary>
                /// Nullable; it is null when the member is missing or null in the data.
                /// </summary>
                [DataMember(Name = "ssg-5")]
                public int? ssg5 { get; set; }
                [DataMember(Name = "ssg-6")]
                public bool? ssg6 { get; set; }
                [DataMember(Name = "ssg-7")]
                public int? ssg7 { get; set; }
                [DataMember(Name = "ssg-8")]
                public bool? ssg8 { get; set; }
                [DataMember(Name = "ssg-9")]
                public Ssg9 ssg9 { get; set; }
                [DataMember(Name = "ssg-10")]
                public int? ssg10 { get; set; }
                /// <summary>
                /// Nested settings object for ssg-9: a nullable day count plus two strings kept
                /// exactly as they appear in the data, with no parsing here.
                /// </summary>
                [DataContract]
                public class Ssg9
                {
                    [DataMember(Name = "days")]
                    public int? days { get; set; }
                    [DataMember(Name = "time-before")]
                    public string timebefore { get; set; }
                    [DataMember(Name = "time-after")]
                    public string timeafter { get; set; }
                }
            }
            /// <summary>
            /// Every member is nullable, so an absent member stays null rather than taking false or
            /// 0.
            /// </summary>
            [DataContract]
            public class Browser
            {
                [DataMember(Name = "browser-1")]
                public bool? browser1 { get; set; }
                [DataMember(Name = "browser-2")]
                public bool? browser2 { get; set; }
                [DataMember(Name = "browser-3")]
                public bool? browser3 { get; set; }
                [DataMember(Name = "browser-4")]
                public bool? browser4 { get; set; }
                [DataMember(Name = "browser-5")]
                public int? browser5 { get; set; }
                [DataMember(Name = "browser-6")]
                public bool? browser6 { get; set; }
                [DataMember(Name = "browser-7")]
                public bool? browser7 { get; set; }
                [DataMember(Name = "browser-8")]
                public bool? browser8 { get; set; }
                [DataMember(Name = "browser-9")]
                public bool? browser9 { get; set; }
                [DataMember(Name = "browser-10")]
                public bool? browser10 { get; set; }
                [DataMember(Name = "browser-11")]
                public int? browser11 { get; set; }
                [DataMember(Name = "browser-12")]
                public int? browser12 { get; set; }
                [DataMember(Name = "browser-13")]
                public bool? browser13 { get; set; }
                [DataMember(Name = "browser-14")]
                public bool? browser14 { get; set; }
                [DataMember(Name = "browser-15")]
                public bool? browser15 { get; set; }
                [DataMember(Name = "browser-16")]
                public int? browser16 { get; set; }
                [DataMember(Name = "browser-17")]
                public bool? browser17 { get; set; }
                [DataMember(Name = "browser-18")]
                public bool? browser18 { get; set; }
                [DataMember(Name = "browser-19")]
                public bool? browser19 { get; set; }
                [DataMember(Name = "browser-20")]
                public bool? browser20 { get; set; }
                [DataMember(Name = "browser-21")]
                public bool? browser21 { get; set; }
                [DataMember(Name = "browser-22")]
                public bool? browser22 { get; set; }
                [DataMember(Name = "browser-23")]
                public bool? browser23 { get; set; }
                [DataMember(Name = "browser-24")]
                public bool? browser24 { get; set; }
                [DataMember(Name = "browser-25")]
                public bool? browser25 { get; set; }
            }
            /// <summary>
            /// All members are non-nullable, so any that are missing read as false or 0, which
            /// cannot be told apart from an explicit false or 0.
            /// </summary>
            [DataContract]
            public class FileManager
            {
                [DataMember(Name = "file-1")]
                public bool file1 { get; set; }
                [DataMember(Name = "file-2")]
                public bool file2 { get; set; }
                [DataMember(Name = "file-3")]
                public bool file3 { get; set; }
                [DataMember(Name = "file-4")]
                public bool file4 { get; set; }
                [DataMember(Name = "file-5")]
                public bool file5 { get; set; }
                [DataMember(Name = "file-6")]
                public int file6 { get; set; }
            }
            /// <summary>
            /// Non-nullable like FileManager: an absent passcode member reads as false or 0.
            /// </summary>
            [DataContract]
            public class Passcode
            {
                [DataMember(Name = "passcode-1")]
                public bool passcode1 { get; set; }
                [DataMember(Name = "passcode-2")]
                public int passcode2 { get; set; }
                [DataMember(Name = "passcode-3")]
                public bool passcode3 { get; set; }
                [DataMember(Name = "passcode-4")]
                public int passcode4 { get; set; }
                [DataMember(Name = "passcode-5")]
                public bool passcode5 { get; set; }
            }
            /// <summary>
            /// Holds a single non-nullable flag, which reads as false when it is missing.
            /// </summary>
            [DataContract]
            public class Mars
            {
                [DataMember(Name = "mars-1")]
                public bool mars1 { get; set; }
            }
        }

        /// <summary>
        /// Holds six application entries, each a separate class. They all pair an app_name with a
        /// shared Config; only the serialized member names tell them apart.
        /// </summary>
        [DataContract]
        public class Application
        {
            [DataMember(Name = "SecureDesktop")]
            public Securedesktop SecureDesktop { get; set; }
            [DataMember(Name = "SecureMail")]
            public Securemail SecureMail { get; set; }
            [DataMember(Name = "SecureFile")]
            public Securefile SecureFile { get; set; }
            [DataMember(Name = "FileZen")]
            public FileZenPolicy FileZen { get; set; }
            [DataMember(Name = "WrappingBox")]
            public Wrappingbox WrappingBox { get; set; }
            [DataMember(Name = "FileZenS")]
            public FileZenSPolicy FileZenS { get; set; }
            /// <summary>
            /// Member order in the class does not affect which members are read; matching is by the
            /// Name in each DataMember.
            /// </summary>
            [DataContract]
            public class Securedesktop
            {
                [DataMember(Name = "config")]
                public Config config { get; set; }
                [DataMember(Name = "app_name")]
                public string app_name { get; set; }
            }
            [DataContract]
            public class Securemail
            {
                [DataMember(Name = "config")]
                public Config config { get; set; }
                [DataMember(Name = "app_name")]
                public string app_name { get; set; }
            }
            [DataContract]
            public class Securefile
            {
                [DataMember(Name = "config")]
                public Config config { get; set; }
                [DataMember(Name = "app_name")]
                public string app_name { get; set; }
            }
            [DataContract]
            public class FileZenPolicy
            {
                [DataMember(Name = "app_name")]
                public string app_name { get; set; }
                [DataMember(Name = "config")]
                public Config config { get; set; }
            }
            [DataContract]
            public class Wrappingbox
            {
                [DataMember(Name = "config")]
                public Config config { get; set; }
                [DataMember(Name = "app_name")]
                public string app_name { get; set; }
            }
            [DataContract]
            public class FileZenSPolicy
            {
                [DataMember(Name = "app_name")]
                public string app_name { get; set; }
                [DataMember(Name = "config")]
                public Config config { get; set; }
            }

            /// <summary>
            /// Shared by every application entry. connection is an array of endpoints, and
            /// use-network-white-list is read as a single bool.
            /// </summary>
            [DataContract]
            public class Config
            {
                /// <summary>
                /// Written even when null, because EmitDefaultValue is not set to false here.
                /// </summary>
                [DataMember(Name = "connection")]
                public Connection[] connection { get; set; }
                [DataMember(Name = "use-network-white-list")]
                public bool usenetworkwhitelist { get; set; }
                [DataMember(Name = "project")]
                public string project { get; set; }
                [DataMember(Name = "folder")]
                public string folder { get; set; }
                [DataMember(Name = "menu-label")]
                public string menulabel { get; set; }

                /// <summary>
                /// One endpoint. All three fields are strings, so the port is not checked as
                /// numeric here, and any conversion happens where it is used.
                /// </summary>
                [DataContract]
                public class Connection
                {
                    [DataMember(Name = "host")]
                    public string host { get; set; }
                    /// <summary>
                    /// A string here, whereas SsgList.port and ApiInfo.Item.port are int. The input
                    /// must match each declared type or the read fails.
                    /// </summary>
                    [DataMember(Name = "port")]
                    public string port { get; set; }
                    [DataMember(Name = "protocol")]
                    public string protocol { get; set; }
                }
                [DataContract]
                public class Networkwhitelist
                {
                    [DataMember(Name = "host")]
                    public string host { get; set; }
                    [DataMember(Name = "mask")]
                    public string mask { get; set; }
                    [DataMember(Name = "port")]
                    public string port { get; set; }
                }
            }
        }

        /// <summary>
        /// maxsession is a plain int, so it reads as 0 when missing. ssglist is an array of host
        /// and port pairs.
        /// </summary>
        [DataContract]
        public class SsgInfo
        {
            [DataMember(Name = "max-session")]
            public int maxsession { get; set; }
            [DataMember(Name = "ssg-list")]
            public SsgList[] ssglist { get; set; }
            [DataContract]
            public class SsgList
            {
                [DataMember(Name = "host")]
                public string host { get; set; }
                /// <summary>
                /// An int, so the serialized value must be numeric for the read to succeed.
                /// </summary>
                [DataMember(Name = "port")]
                public int port { get; set; }
            }
        }

        /// <summary>
        /// A list of named items, each with an enable flag and a numeric port. Missing enable or
        /// port values read as false and 0.
        /// </summary>
        [DataContract]
        public class ApiInfo
        {
            [DataMember(Name = "item")]
            public Item[] item { get; set; }

            [DataContract]
            public class Item
            {
                [DataMember(Name = "name")]
                public string name { get; set; }
                [DataMember(Name = "enable")]
                public bool enable { get; set; }
                [DataMember(Name = "port")]
                public int port { get; set; }
            }
        }

        /// <summary>
        /// Keeps unknown members in ExtensionData, like CommonBookmark and PortalSite, so a read
        /// and write round trip preserves them.
        /// </summary>
        [DataContract]
        public class Quickaccess : IExtensibleDataObject
        {
            /// <summary>
            /// Omitted on write when null.
            /// </summary>
            [DataMember(Name = "item", EmitDefaultValue = false)]
            public Item[] item { get; set; }

            public ExtensionDataObject ExtensionData { get; set; }

            [DataContract]
            public class Item : IExtensibleDataObject
            {
                /// <summary>
                /// Nullable with EmitDefaultValue = false, so only null is omitted. An order of 0
                /// is written, unlike CommonBookmark.Item.order.
                /// </summary>
                [DataMember(Name = "order", EmitDefaultValue = false)]
                public int? order { get; set; }
                [DataMember(Name = "label", EmitDefaultValue = false)]
                public string label { get; set; }
                [DataMember(Name = "URL", EmitDefaultValue = false)]
                public string URL { get; set; }
                /// <summary>
                /// Always written, even when 0.
                /// </summary>
                [DataMember(Name = "type")]
                public int type { get; set; }
                /// <summary>
                /// Nullable: null leaves the member out, while an explicit false is written.
                /// </summary>
                [DataMember(Name = "visible", EmitDefaultValue = false)]
                public bool? visible { get; set; }

                public ExtensionDataObject ExtensionData { get; set; }
            }
        }

    }
    /// <summary>
    /// A second top-level contract: an errors array plus a profile built from the same nested types
    /// that SSGPolicy uses, so both shapes share one set of definitions.
    /// </summary>
    [DataContract]
    public class SSGPrivatePolicy
    {
        /// <summary>
        /// Each entry pairs an int reason with a message string. The array is null when the member
        /// is missing.
        /// </summary>
        [DataMember(Name = "errors")]
        public Errors[] errors { get; set; }
        [DataMember(Name = "profile")]
        public Profile profile { get; set; }
        [DataContract]
        public class Errors
        {
            [DataMember(Name = "reason")]
            public int reason { get; set; }
            [DataMember(Name = "message")]
            public string message { get; set; }
        }

        /// <summary>
        /// Reuses the SSGPolicy nested types with the same member names, so an application,
        /// portal-site and similar sections read the same way here as at the SSGPolicy root.
        /// </summary>
        [DataContract]
        public class Profile
        {
            [DataMember(Name = "application")]
            public SSGPolicy.Application application { get; set; }
            [DataMember(Name = "common-bookmark")]
            public SSGPolicy.CommonBookmark commonbookmark { get; set; }
            [DataMember(Name = "common-policy")]
            public SSGPolicy.CommonPolicy commonpolicy { get; set; }
            [DataMember(Name = "portal-site")]
            public SSGPolicy.PortalSite portalsite { get; set; }
            [DataMember(Name = "profile-info")]
            public ProfileInfo profileInfo { get; set; }
            /// <summary>
            /// Unlike SSGPolicy.quickaccess, this has no EmitDefaultValue = false, so a null value
            /// is written explicitly instead of being left out.
            /// </summary>
            [DataMember(Name = "quick-access")]
            public SSGPolicy.Quickaccess quickaccess { get; set; }
        }

        /// <summary>
        /// Descriptive data for the profile. lastupdate is kept as a string, with no date parsing
        /// here.
        /// </summary>
        [DataContract]
        public class ProfileInfo
        {
            [DataMember(Name = "name")]
            public string name { get; set; }
            [DataMember(Name = "desc")]
            public string desc { get; set; }
            [DataMember(Name = "lastupdate")]
            public string lastupdate { get; set; }
        }

    }

}
