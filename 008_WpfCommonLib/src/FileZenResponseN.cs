/*
 * Declares data contracts for a second JSON reply shape. FileZenSNResponse carries a numeric code
 * plus an ExtraN block that groups user quota data, file, virus and sanitize policies, an error
 * object and three lists of per-file results. As in the other contracts, every class implements
 * IExtensibleDataObject, so unknown keys survive a read-write round trip.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace WpfCommonLib
{
    [DataContract]
    public class FileZenSNResponse : IExtensibleDataObject
    {
        /// <summary>
        /// code is a plain int, so a reply without it reads as 0. A code of 0 therefore cannot be
        /// told apart from a missing code.
        /// </summary>
        [DataMember(Name = "code")]
        public int code { get; set; }
        [DataMember(Name = "extra")]
        public ExtraN extra { get; set; }
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract]
    public class ExtraN : IExtensibleDataObject
    {
        [DataMember(Name = "user_info")]
        public UserInfo user_info { get; set; }
        [DataMember(Name = "approval_uploadable")]
        public bool approval_uploadable { get; set; }
        [DataMember(Name = "check_file_policy")]
        public CheckFilePolicy check_file_policy { get; set; }
        [DataMember(Name = "check_virus_policy")]
        public CheckVirusPolicy check_virus_policy { get; set; }
        [DataMember(Name = "sanitized_policy")]
        public SanitizedPolicy sanitized_policy { get; set; }
        [DataMember(Name = "error")]
        public Error error { get; set; }
        /// <summary>
        /// The three result lists share FileZenResultList, so a file's entry has the same shape
        /// whether it completed or failed during upload or virus checking. A list missing from the
        /// reply stays null.
        /// </summary>
        [DataMember(Name = "completed_file_list")]
        public FileZenResultList[] completed_file_list { get; set; }
        [DataMember(Name = "upload_file_error_list")]
        public FileZenResultList[] upload_file_error_list { get; set; }
        [DataMember(Name = "check_virus_file_error_list")]
        public FileZenResultList[] check_virus_file_error_list { get; set; }
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract]
    public class UserInfo: IExtensibleDataObject
    {
        /// <summary>
        /// Both quota values are long, so values above int.MaxValue (2147483647) fit. A non-integer
        /// JSON value here fails the read.
        /// </summary>
        [DataMember(Name = "current_quota")]
        public long current_quota { get; set; }
        [DataMember(Name = "limit_quota")]
        public long limit_quota { get; set; }
        [DataMember(Name = "allow_upload_to_current_network")]
        public bool allow_upload_to_current_network { get; set; }
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract]
    public class CheckFilePolicy: IExtensibleDataObject
    {
        /// <summary>
        /// Raw int whose meaning is not defined in these classes. The same holds for status in
        /// CheckVirusPolicy.
        /// </summary>
        [DataMember(Name = "action_extension_file")]
        public int action_extension_file { get; set; }
        [DataMember(Name = "including_no_extension")]
        public bool including_no_extension { get; set; }
        [DataMember(Name = "extension_file")]
        public string extension_file { get; set; }
        [DataMember(Name = "max_size_file")]
        public long max_size_file { get; set; }
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract]
    public class CheckVirusPolicy: IExtensibleDataObject
    {
        [DataMember(Name = "status")]
        public int status { get; set; }
        [DataMember(Name = "file_cannot_scan_policy")]
        public bool file_cannot_scan_policy { get; set; }
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract]
    public class SanitizedPolicy: IExtensibleDataObject
    {
        [DataMember(Name = "status")]
        public bool status { get; set; }
        [DataMember(Name = "extension_file_password")]
        public string extension_file_password { get; set; }
        [DataMember(Name = "allow_skip_sanitize")]
        public bool allow_skip_sanitize { get; set; }
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract]
    public class Error: IExtensibleDataObject
    {
        [DataMember(Name = "error_message")]
        public string error_message { get; set; }
        [DataMember(Name = "error_message_code")]
        public int error_message_code { get; set; }
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract]
    public class FileZenResultList: IExtensibleDataObject
    {
        [DataMember(Name = "file_name")]
        public string file_name { get; set; }
        [DataMember(Name = "checksum")]
        public string checksum { get; set; }
        /// <summary>
        /// The key is spelled with three s letters and the Name string is matched literally. A
        /// reply using error_message_code would therefore leave this member at 0.
        /// </summary>
        [DataMember(Name = "error_messsage_code")]
        public int error_messsage_code { get; set; }
        [DataMember(Name = "error_message")]
        public string error_message { get; set; }
        public ExtensionDataObject ExtensionData { get; set; }
    }

}
