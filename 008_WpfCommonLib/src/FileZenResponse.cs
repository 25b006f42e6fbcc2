/*
 * Declares data contracts for JSON replies read with System.Runtime.Serialization.Json.
 * FileZenSResponse wraps a common block, a message and an extra block whose fields cover login,
 * quota, virus-check and file-list data. FileZenSFileList, together with List_File, describes a
 * folder's file list. Every class implements IExtensibleDataObject, so JSON keys with no matching
 * DataMember are kept in ExtensionData and written back on re-serialization instead of being lost.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace WpfCommonLib
{
    [DataContract]
    public class FileZenSResponse : IExtensibleDataObject
    {
        /// <summary>
        /// Only members marked DataMember take part. The Name strings are the JSON keys and must
        /// match them exactly; ExtensionData itself is never written as a key.
        /// </summary>
        [DataMember(Name = "common")]
        public Common common { get; set; }
        [DataMember(Name = "message")]
        public string message { get; set; }
        [DataMember(Name = "extra")]
        public Extra extra { get; set; }
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract]
    public class Common : IExtensibleDataObject
    {
        [DataMember(Name = "client_ip")]
        public string client_ip { get; set; }
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract]
    public class Extra : IExtensibleDataObject
    {
        [DataMember(Name = "jwt")]
        public string jwt { get; set; }

        [DataMember(Name ="num_file_can_download")]
        public string num_file_can_download { get; set; }
        [DataMember(Name = "total_size_used")]
        public string total_size_used { get; set; }
        [DataMember(Name = "percent_of_capacity")]
        public string percent_of_capacity { get; set; }
        [DataMember(Name = "quota")]
        public string quota { get; set; }
        /// <summary>
        /// Non-nullable bool: a missing is_inside or has_check_virus reads as false, which cannot
        /// be told apart from an explicit false. can_login below is bool?, so its absence shows as
        /// null.
        /// </summary>
        [DataMember(Name = "is_inside")]
        public bool is_inside { get; set; }

        [DataMember(Name = "has_check_virus")]
        public bool has_check_virus { get; set; }
        [DataMember(Name = "folder_name")]
        public string folder_name { get; set; }
        [DataMember(Name = "time_upload")]
        public string time_upload { get; set; }
        [DataMember(Name = "filename_guid")]
        public string filename_guid { get; set; }
        [DataMember(Name = "bit_defender")]
        public string bit_defender { get; set; }
        [DataMember(Name = "stage_bitdefender")]
        public string stage_bitdefender { get; set; }
        [DataMember(Name = "time_check_virus")]
        public string time_check_virus { get; set; }
        [DataMember(Name = "can_login")]
        public bool? can_login { get; set; }

        //---- inside_info
        [DataMember(Name = "file_extension")]
        public string file_extension { get; set; }
        [DataMember(Name = "file_name")]
        public string file_name { get; set; }

        /// <summary>
        /// Maps a JSON array of integers. A missing key leaves null, not an empty array.
        /// </summary>
        [DataMember(Name = "list_id")]
        public int[] list_id { get; set; }
        [DataMember(Name = "list_file")]
        public List_File[] list_file { get; set; }
        [DataMember(Name = "approval_policy")]
        public Approval_Policy approval_policy { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract]
    public class FileZenSFileList : IExtensibleDataObject
    {
        /// <summary>
        /// EmitDefaultValue=false drops null members when this type is written. For example, a
        /// FileZenSFileList with only folder_name set serializes with just that one key. Because
        /// is_checkbox is bool?, false is still written while null is omitted.
        /// </summary>
        [DataMember(Name = "folder_name", EmitDefaultValue = false)]
        public string folder_name { get; set; }
        [DataMember(Name = "list_file", EmitDefaultValue = false)]
        public List_File[] list_file { get; set; }
        [DataMember(Name = "comment_request", EmitDefaultValue = false)]
        public string comment_request { get; set; }
        [DataMember(Name = "is_checkbox", EmitDefaultValue = false)]
        public bool? is_checkbox { get; set; }
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract]
    public class List_File : IExtensibleDataObject
    {
        [DataMember(Name = "file_name", EmitDefaultValue = false)]
        public string file_name { get; set; }
        [DataMember(Name = "filename_guid", EmitDefaultValue = false)]
        public string filename_guid { get; set; }
        [DataMember(Name = "bit_defender", EmitDefaultValue = false)]
        public string bit_defender { get; set; }
        [DataMember(Name = "stage_bitdefender", EmitDefaultValue = false)]
        public string stage_bitdefender { get; set; }
        [DataMember(Name = "time_check_virus", EmitDefaultValue = false)]
        public string time_check_virus { get; set; }
        [DataMember(Name = "time_upload", EmitDefaultValue = false)]
        public string time_upload { get; set; }
        /// <summary>
        /// id and skip_sanitize are nullable, so with EmitDefaultValue=false an unset value is
        /// omitted while 0 or false is still written.
        /// </summary>
        [DataMember(Name = "id", EmitDefaultValue = false)]
        public int? id { get; set; }
        [DataMember(Name = "skip_sanitize", EmitDefaultValue = false)]
        public bool? skip_sanitize { get; set; }
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract]
    public class Approval_Policy : IExtensibleDataObject
    {
        [DataMember(Name = "status")]
        public bool status { get; set; }
        public ExtensionDataObject ExtensionData { get; set; }
    }

}
