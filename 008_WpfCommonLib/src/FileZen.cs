/*
 * Maps a FileZen XML document onto a tree of plain classes that
 * System.Xml.Serialization.XmlSerializer reads and writes. The root holds a Lastop
 * request/response pair and a ProjectList of projects; each project holds Folder elements, and
 * each folder holds File elements. SessionParam and SystemParam carry flat sets of child elements.
 * No class here holds logic: every property only reads or writes its backing field, so whatever
 * the serializer fills in reaches callers unchanged. All parsing of strings and untyped members is
 * left to the code that uses these objects.
 */
using System.Xml.Serialization;

namespace WpfCommonLib
{
    /// <summary>
    /// Deserializing requires the document element to be named FileZen in no namespace. A root with
    /// another name, or in any namespace, makes Deserialize throw InvalidOperationException.
    /// AnonymousType=true only keeps the type from appearing as a named schema type; it does not
    /// change any element names.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class FileZen {
        
        /// <summary>
        /// Backing fields stay null until the serializer meets the matching element. A document
        /// that omits SessionParam, for example, leaves SessionParam null, so callers must check
        /// before reading deeper.
        /// </summary>
        private FileZenLastop lastopField;
        
        private FileZenProject[] projectListField;
        
        private FileZenSessionParam sessionParamField;
        
        /// <summary>
        /// The mail addresses, ValidKey and Version are kept as raw element text. Nothing in this
        /// class checks their format or content.
        /// </summary>
        private string systemMailAddrField;
        
        private FileZenSystemParam systemParamField;
        
        private string userMailAddrField;
        
        private string validKeyField;
        
        private string versionField;
        
        /// <summary>
        /// Filled from an attribute on the root element rather than from a child element; see the
        /// Url property.
        /// </summary>
        private string urlField;
        
        /// <summary>
        /// There is no XmlElement attribute, so the child element name is the property name, here
        /// Lastop. Renaming a property therefore changes the XML it reads and writes.
        /// </summary>
        public FileZenLastop Lastop {
            get {
                return this.lastopField;
            }
            set {
                this.lastopField = value;
            }
        }
        
        /// <summary>
        /// Expects a wrapper element, as in
        /// &lt;ProjectList&gt;&lt;Project/&gt;&lt;Project/&gt;&lt;/ProjectList&gt;. Project
        /// elements placed directly under the root are not collected into this array. A missing
        /// ProjectList leaves the property null.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("Project", IsNullable=false)]
        public FileZenProject[] ProjectList {
            get {
                return this.projectListField;
            }
            set {
                this.projectListField = value;
            }
        }
        
        /// <summary>
        /// Read from a &lt;SessionParam&gt; child element. When writing, members are emitted in
        /// declaration order, so SessionParam comes after ProjectList and before SystemMailAddr.
        /// </summary>
        public FileZenSessionParam SessionParam {
            get {
                return this.sessionParamField;
            }
            set {
                this.sessionParamField = value;
            }
        }
        
        public string SystemMailAddr {
            get {
                return this.systemMailAddrField;
            }
            set {
                this.systemMailAddrField = value;
            }
        }
        
        /// <summary>
        /// Read from a &lt;SystemParam&gt; child element. Its members are mapped by
        /// FileZenSystemParam under their lowercase names.
        /// </summary>
        public FileZenSystemParam SystemParam {
            get {
                return this.systemParamField;
            }
            set {
                this.systemParamField = value;
            }
        }
        
        public string UserMailAddr {
            get {
                return this.userMailAddrField;
            }
            set {
                this.userMailAddrField = value;
            }
        }
        
        public string ValidKey {
            get {
                return this.validKeyField;
            }
            set {
                this.validKeyField = value;
            }
        }
        
        /// <summary>
        /// Version is a string, so values such as "1.10" are kept exactly and are never compared
        /// numerically here.
        /// </summary>
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        /// <summary>
        /// Unlike the other root members, Url is an attribute of the root element itself, as in
        /// &lt;FileZen Url="x"&gt;. A child &lt;Url&gt; element would be treated as unknown and
        /// ignored.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Url {
            get {
                return this.urlField;
            }
            set {
                this.urlField = value;
            }
        }
    }

    /// <summary>
    /// Holds a Req element, which carries attributes, and a Res element, which carries text. A
    /// missing Res leaves Res null, while an empty &lt;Res/&gt; gives an empty string.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class FileZenLastop {
        
        private FileZenLastopReq reqField;
        
        private string resField;
        
        public FileZenLastopReq Req {
            get {
                return this.reqField;
            }
            set {
                this.reqField = value;
            }
        }
        
        public string Res {
            get {
                return this.resField;
            }
            set {
                this.resField = value;
            }
        }
    }

    /// <summary>
    /// Both values come from attributes on &lt;Req&gt;, as in &lt;Req action="a"
    /// sub_action="b"/&gt;. The lowercase property names are the attribute names verbatim. XML
    /// names are case-sensitive, so an attribute spelled Action would not match.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class FileZenLastopReq {
        
        private string actionField;
        
        private string sub_actionField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string action {
            get {
                return this.actionField;
            }
            set {
                this.actionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string sub_action {
            get {
                return this.sub_actionField;
            }
            set {
                this.sub_actionField = value;
            }
        }
    }

    /// <summary>
    /// Name is an attribute of &lt;Project&gt;. The Folder elements sit directly inside it with no
    /// wrapper, so a project looks like &lt;Project
    /// Name="p"&gt;&lt;Folder/&gt;&lt;Folder/&gt;&lt;/Project&gt;.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class FileZenProject {
        
        private FileZenProjectFolder[] folderField;
        
        private string nameField;
        
        /// <summary>
        /// XmlElement on an array flattens it: every &lt;Folder&gt; child of the project becomes
        /// one entry, kept in document order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Folder")]
        public FileZenProjectFolder[] Folder {
            get {
                return this.folderField;
            }
            set {
                this.folderField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }

    /// <summary>
    /// A folder carries child &lt;File&gt; elements plus the attributes Access, File, Id, Limit and
    /// Name. Every attribute is kept as a string and none of them is parsed.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class FileZenProjectFolder {
        
        private FileZenProjectFolderFile[] fileField;
        
        private string accessField;
        
        private string file1Field;
        
        private string idField;
        
        private string limitField;
        
        private string nameField;
        
        /// <summary>
        /// Flattened like Folder in FileZenProject: each &lt;File&gt; child element of the folder
        /// becomes one FileZenProjectFolderFile entry, in document order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("File")]
        public FileZenProjectFolderFile[] File {
            get {
                return this.fileField;
            }
            set {
                this.fileField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Access {
            get {
                return this.accessField;
            }
            set {
                this.accessField = value;
            }
        }
        
        /// <summary>
        /// The XML has both child elements and an attribute named File. C# cannot give two members
        /// of one class the same name, so this property is called File1, while XmlAttribute("File")
        /// keeps the XML name unchanged.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("File")]
        public string File1 {
            get {
                return this.file1Field;
            }
            set {
                this.file1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <summary>
        /// Kept as text; any numeric meaning must be parsed by the caller. A missing attribute
        /// leaves null rather than a default value.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Limit {
            get {
                return this.limitField;
            }
            set {
                this.limitField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }

    /// <summary>
    /// Unlike the other classes, this one has value-typed attributes. PdfFlag, Size and TimeStamp
    /// are parsed as numbers during the read, so a non-numeric or out-of-range attribute makes
    /// Deserialize throw InvalidOperationException instead of leaving a null.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class FileZenProjectFolderFile {
        
        private object commentField;
        
        private string keyField;
        
        private string nameField;
        
        private string ownerField;
        
        private byte pdfFlagField;
        
        private uint sizeField;
        
        private uint timeStampField;
        
        /// <summary>
        /// Typed object, so the serializer has no schema for this element's content. What it builds
        /// depends on that content, and text is not delivered as a plain string. When writing, the
        /// member needs a value whose type the serializer knows. Callers should test the runtime
        /// type rather than cast.
        /// </summary>
        public object Comment {
            get {
                return this.commentField;
            }
            set {
                this.commentField = value;
            }
        }
        
        /// <summary>
        /// Key, Name and Owner are string attributes: a missing attribute reads as null and an
        /// empty one as an empty string.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Owner {
            get {
                return this.ownerField;
            }
            set {
                this.ownerField = value;
            }
        }
        
        /// <summary>
        /// byte accepts 0 through 255, so PdfFlag="256" fails the read. A missing attribute leaves
        /// 0. Because byte is a value type, the attribute is always written, even as PdfFlag="0".
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte PdfFlag {
            get {
                return this.pdfFlagField;
            }
            set {
                this.pdfFlagField = value;
            }
        }
        
        /// <summary>
        /// uint holds 0 through 4294967295. A value of 4294967296 or more, or a negative one such
        /// as -1, fails to parse and aborts the whole read.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public uint Size {
            get {
                return this.sizeField;
            }
            set {
                this.sizeField = value;
            }
        }
        
        /// <summary>
        /// Kept as the raw uint from the attribute and not converted to any date type here. An
        /// absent attribute reads as 0, which cannot be told apart from an explicit 0.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public uint TimeStamp {
            get {
                return this.timeStampField;
            }
            set {
                this.timeStampField = value;
            }
        }
    }

    /// <summary>
    /// Each ST_ member maps to a child element whose name matches the property name exactly,
    /// including the capital S and T. Only ST_user_class and ST_user_name are typed string. The
    /// rest are object, so their content reaches callers as whatever the serializer builds for
    /// untyped XML.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class FileZenSessionParam {
        
        private object sT_disk_percentField;
        
        private object sT_disk_quotaField;
        
        private object sT_disk_usedField;
        
        private object sT_i_am_adminField;
        
        private object sT_i_am_project_adminField;
        
        private object sT_i_am_system_adminField;
        
        private object sT_local_authField;
        
        private object sT_news_listField;
        
        private object sT_not_use_flashField;
        
        private object sT_privilege_meruadobinField;
        
        private object sT_privilege_rcvfolderField;
        
        private string sT_user_classField;
        
        private string sT_user_nameField;
        
        private object sT_user_serialField;
        
        /// <summary>
        /// Typed object, not a number, so no numeric parsing happens during the read and malformed
        /// content cannot make it fail. Any conversion is left to callers.
        /// </summary>
        public object ST_disk_percent {
            get {
                return this.sT_disk_percentField;
            }
            set {
                this.sT_disk_percentField = value;
            }
        }
        
        public object ST_disk_quota {
            get {
                return this.sT_disk_quotaField;
            }
            set {
                this.sT_disk_quotaField = value;
            }
        }
        
        public object ST_disk_used {
            get {
                return this.sT_disk_usedField;
            }
            set {
                this.sT_disk_usedField = value;
            }
        }
        
        /// <summary>
        /// The three ST_i_am_ members are object as well, so nothing here converts them to bool.
        /// Testing their value means inspecting the built content first.
        /// </summary>
        public object ST_i_am_admin {
            get {
                return this.sT_i_am_adminField;
            }
            set {
                this.sT_i_am_adminField = value;
            }
        }
        
        public object ST_i_am_project_admin {
            get {
                return this.sT_i_am_project_adminField;
            }
            set {
                this.sT_i_am_project_adminField = value;
            }
        }
        
        public object ST_i_am_system_admin {
            get {
                return this.sT_i_am_system_adminField;
            }
            set {
                this.sT_i_am_system_adminField = value;
            }
        }
        
        public object ST_local_auth {
            get {
                return this.sT_local_authField;
            }
            set {
                this.sT_local_authField = value;
            }
        }
        
        public object ST_news_list {
            get {
                return this.sT_news_listField;
            }
            set {
                this.sT_news_listField = value;
            }
        }
        
        public object ST_not_use_flash {
            get {
                return this.sT_not_use_flashField;
            }
            set {
                this.sT_not_use_flashField = value;
            }
        }
        
        public object ST_privilege_meruadobin {
            get {
                return this.sT_privilege_meruadobinField;
            }
            set {
                this.sT_privilege_meruadobinField = value;
            }
        }
        
        public object ST_privilege_rcvfolder {
            get {
                return this.sT_privilege_rcvfolderField;
            }
            set {
                this.sT_privilege_rcvfolderField = value;
            }
        }
        
        /// <summary>
        /// One of the two string members here: an empty element gives an empty string and a missing
        /// one gives null.
        /// </summary>
        public string ST_user_class {
            get {
                return this.sT_user_classField;
            }
            set {
                this.sT_user_classField = value;
            }
        }
        
        public string ST_user_name {
            get {
                return this.sT_user_nameField;
            }
            set {
                this.sT_user_nameField = value;
            }
        }
        
        public object ST_user_serial {
            get {
                return this.sT_user_serialField;
            }
            set {
                this.sT_user_serialField = value;
            }
        }
    }

    /// <summary>
    /// Property names in this class are lowercase with underscores and are used verbatim as child
    /// element names. Members typed string arrive as text. The seven typed object
    /// (allowed_extension, allowed_filename_length, en_on, ja_on, size_limit_per_upload, timeout,
    /// zh_on) are left unparsed.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class FileZenSystemParam {
        
        private string admin_mail_addressField;
        
        private string alert_from_addressField;
        
        private string alert_from_nameField;
        
        private object allowed_extensionField;
        
        private object allowed_filename_lengthField;
        
        private string contact_mail_addressField;
        
        private object en_onField;
        
        private object ja_onField;
        
        private string mail_langField;
        
        private object size_limit_per_uploadField;
        
        private string system_alt_nameField;
        
        private object timeoutField;
        
        private string upload_notify_from_userField;
        
        private string use_fz_pdf_protectField;
        
        private string use_mail_alertField;
        
        private string use_mb_pdf_protectField;
        
        private string use_meruadobinField;
        
        private string use_rcvfolderField;
        
        private object zh_onField;
        
        public string admin_mail_address {
            get {
                return this.admin_mail_addressField;
            }
            set {
                this.admin_mail_addressField = value;
            }
        }
        
        public string alert_from_address {
            get {
                return this.alert_from_addressField;
            }
            set {
                this.alert_from_addressField = value;
            }
        }
        
        public string alert_from_name {
            get {
                return this.alert_from_nameField;
            }
            set {
                this.alert_from_nameField = value;
            }
        }
        
        /// <summary>
        /// Typed object, so neither value is parsed here and a malformed value does not fail the
        /// read.
        /// </summary>
        public object allowed_extension {
            get {
                return this.allowed_extensionField;
            }
            set {
                this.allowed_extensionField = value;
            }
        }
        
        public object allowed_filename_length {
            get {
                return this.allowed_filename_lengthField;
            }
            set {
                this.allowed_filename_lengthField = value;
            }
        }
        
        public string contact_mail_address {
            get {
                return this.contact_mail_addressField;
            }
            set {
                this.contact_mail_addressField = value;
            }
        }
        
        public object en_on {
            get {
                return this.en_onField;
            }
            set {
                this.en_onField = value;
            }
        }
        
        public object ja_on {
            get {
                return this.ja_onField;
            }
            set {
                this.ja_onField = value;
            }
        }
        
        public string mail_lang {
            get {
                return this.mail_langField;
            }
            set {
                this.mail_langField = value;
            }
        }
        
        /// <summary>
        /// Typed object, so this value is not a number at this level. Code enforcing it must
        /// extract and parse the content itself.
        /// </summary>
        public object size_limit_per_upload {
            get {
                return this.size_limit_per_uploadField;
            }
            set {
                this.size_limit_per_uploadField = value;
            }
        }
        
        public string system_alt_name {
            get {
                return this.system_alt_nameField;
            }
            set {
                this.system_alt_nameField = value;
            }
        }
        
        /// <summary>
        /// Also object, so no unit or numeric range is applied here.
        /// </summary>
        public object timeout {
            get {
                return this.timeoutField;
            }
            set {
                this.timeoutField = value;
            }
        }
        
        public string upload_notify_from_user {
            get {
                return this.upload_notify_from_userField;
            }
            set {
                this.upload_notify_from_userField = value;
            }
        }
        
        /// <summary>
        /// The use_ switches are plain strings, not bools, so whatever text the document holds is
        /// kept as is. Callers decide which values count as enabled.
        /// </summary>
        public string use_fz_pdf_protect {
            get {
                return this.use_fz_pdf_protectField;
            }
            set {
                this.use_fz_pdf_protectField = value;
            }
        }
        
        public string use_mail_alert {
            get {
                return this.use_mail_alertField;
            }
            set {
                this.use_mail_alertField = value;
            }
        }
        
        public string use_mb_pdf_protect {
            get {
                return this.use_mb_pdf_protectField;
            }
            set {
                this.use_mb_pdf_protectField = value;
            }
        }
        
        public string use_meruadobin {
            get {
                return this.use_meruadobinField;
            }
            set {
                this.use_meruadobinField = value;
            }
        }
        
        public string use_rcvfolder {
            get {
                return this.use_rcvfolderField;
            }
            set {
                this.use_rcvfolderField = value;
            }
        }
        
        public object zh_on {
            get {
                return this.zh_onField;
            }
            set {
                this.zh_onField = value;
            }
        }
    }
}
