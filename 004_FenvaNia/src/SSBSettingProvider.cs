/*
 * Stores application settings as a small XML document in a per-user folder under the common
 * application data folder. It also defines a class holding one server group's connection options.
 * The provider loads the document lazily through SettingsXML and caches it for all later reads and
 * writes of the same instance. GetPropertyValues reads each property from a child element of the
 * Settings root, falling back to the property's default. SetPropertyValues writes every value into
 * that cached document and then saves the whole file, so a failed save still leaves the changes
 * visible to later reads.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Xml;
using WpfCommonLib;

namespace FenvaNia
{
    /// <summary>
    /// サイドバーで保存する設定(Save in sidebar)
    /// </summary>
    public class SSBSettingProvider : SettingsProvider
    {
        /// <summary>
        /// Shared by all instances; it is filled from the assembly title on the first read of
        /// ApplicationName while empty, and that cached value is returned afterwards.
        /// </summary>
        private static string AppName = "";
        private const String SETTINGSROOT = "Settings";
        
        /// <summary>
        /// Null until SettingsXML is first read; after that it holds the loaded or newly built
        /// document used by every read and write.
        /// </summary>
        private XmlDocument _settingsXML;

        public override void Initialize(string name, NameValueCollection col)
        {
            // The name supplied by the settings infrastructure is not used; the base provider is
            // initialized under ApplicationName instead.
            base.Initialize(this.ApplicationName, col);
        }

        public override string ApplicationName
        {
            get
            {
                if (string.IsNullOrEmpty(AppName))
                {
                    System.Reflection.Assembly asmbly = System.Reflection.Assembly.GetExecutingAssembly();
                    var assemblyTitle = System.Attribute.GetCustomAttribute(asmbly, typeof(AssemblyTitleAttribute)) as AssemblyTitleAttribute;
                    AppName = assemblyTitle.Title;
                }
                return AppName;
            }
            // Assigned values are discarded, so the name returned is the assembly title or a value
            // already cached in AppName.
            set
            {
            }
        }

        public override string Name
        {
            get
            {
                return "SSBSettingProvider";
            }
        }

        /// <summary>
        /// The folder is the common application data folder, then a fixed product folder name, then
        /// a per-user folder named user name, a dot and domain name; for example, user u1 in domain
        /// D1 gets a folder named u1.D1.
        /// </summary>
        public virtual string GetAppSettingsPath()
        {
            string programDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string brand = "Talvora SecureBrowser Pro";
            string userId = Environment.UserName + "." + Environment.UserDomainName;
            return Path.Combine(programDataFolderPath, brand, userId);
        }

        /// <summary>
        /// The file name is the application name plus .ssbp, so a title of App gives App.ssbp.
        /// </summary>
        public virtual string GetAppSettingsFilename()
        {
            return ApplicationName + ".ssbp";
        }

        /// <summary>
        /// Every value is written, dirty or not, and the file is saved once afterwards; no folder
        /// is created here, so XmlDocument.Save needs the settings folder to exist, and any
        /// exception it throws is ignored.
        /// </summary>
        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection propvals)
        {
            //変更されているか分からないのですべて保存する(add or update)
            foreach (SettingsPropertyValue propVal in propvals)
            {
                SetValue(propVal);
            }

            try
            {
                SettingsXML.Save(Path.Combine(GetAppSettingsPath(), GetAppSettingsFilename()));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each requested property gets a new value marked not dirty, holding the serialized text
        /// from GetValue; the settings infrastructure then converts that text to the property's
        /// type.
        /// </summary>
        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection props)
        {
            SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty setting in props)
            {
                SettingsPropertyValue value = new SettingsPropertyValue(setting);
                value.IsDirty = false;
                value.SerializedValue = GetValue(setting);
                values.Add(value);
            }
            return values;
        }

        /// <summary>
        /// If the file is missing or cannot be parsed, the document starts with only a UTF-8 XML
        /// declaration and an empty Settings root, which SetValue then fills.
        /// </summary>
        private XmlDocument SettingsXML
        {
            get
            {
                //create the settings file if it is null
                if (_settingsXML == null)
                {
                    _settingsXML = new XmlDocument();
                    try
                    {
                        _settingsXML.Load(Path.Combine(GetAppSettingsPath(), GetAppSettingsFilename()));
                    }
                    catch (Exception)    //file load error
                    {
                        // Create new document
                        _settingsXML = new XmlDocument();
                        XmlDeclaration dec = _settingsXML.CreateXmlDeclaration("1.0", "utf-8", string.Empty);
                        _settingsXML.AppendChild(dec);

                        XmlNode nodeSettings;
                        nodeSettings = _settingsXML.CreateNode(XmlNodeType.Element, SETTINGSROOT, "");
                        _settingsXML.AppendChild(nodeSettings);
                    }
                }
                return _settingsXML;
            }
        }

        /// <summary>
        /// The result is the inner text of Settings/Name; if that element is absent, it is the
        /// default value's text, and if that is null, an empty string. An exception during lookup,
        /// such as a property name that XPath cannot parse, also falls back to the default.
        /// </summary>
        private string GetValue(SettingsProperty setting)
        {
            string ret = "";

            try
            {
                // The same lookup is made whichever value IsRoaming returns.
                if (IsRoaming(setting))
                {
                    XmlNode node = SettingsXML.SelectSingleNode("Settings/" + setting.Name);
                    if (node != null)
                    {
                        ret = node.InnerText;
                    }
                    else if (setting.DefaultValue != null)
                    {
                        ret = setting.DefaultValue.ToString();
                    }
                    else
                    {
                        ret = "";
                    }


                }
                else
                {
                    XmlNode node = SettingsXML.SelectSingleNode("Settings/" + setting.Name);
                    if (node != null)
                    {
                        ret = node.InnerText;
                    }
                    else if (setting.DefaultValue != null)
                    {
                        ret = setting.DefaultValue.ToString();
                    }
                    else
                    {
                        ret = "";
                    }

                }
            }
            catch (Exception)
            {

                if (setting.DefaultValue != null)
                {
                    ret = setting.DefaultValue.ToString();
                }
                else
                {
                    ret = "";
                }
            }

            return ret;
        }

        /// <summary>
        /// An existing Settings/Name element gets its text replaced; otherwise a new element named
        /// after the property is created and appended under the Settings root.
        /// </summary>
        private void SetValue(SettingsPropertyValue propVal)
        {

            XmlElement settingElement = null;
            XmlElement e = null;
            try
            {
                if (IsRoaming(propVal.Property))
                {
                    e = (XmlElement)SettingsXML.SelectSingleNode("Settings/" + propVal.Name);
                }
                else
                {
                    e = (XmlElement)SettingsXML.SelectSingleNode("Settings/" + propVal.Name);
                }
            }
            catch (Exception)
            {
                e = null;
            }

            if (e != null)
            {
                // A null SerializedValue is stored as an empty string.
                e.InnerText = Convert.ToString(propVal.SerializedValue);
            }
            else
            {
                //add a new node.
                if (IsRoaming(propVal.Property))
                {
                    // New elements go directly under the root, so the file is a flat list of
                    // Settings/PropertyName elements, which is the shape GetValue reads back.
                    e = SettingsXML.CreateElement(propVal.Name);
                    e.InnerText = Convert.ToString(propVal.SerializedValue);
                    SettingsXML.SelectSingleNode(SETTINGSROOT).AppendChild(e);

                }
                else
                {
                    //get RegionSection to save the parameter
                    try
                    {
                        settingElement = (XmlElement)SettingsXML.SelectSingleNode(SETTINGSROOT);
                    }
                    catch (Exception)
                    {
                        //閉域を追加した場合などでXMLスキーマが古い場合はここが発生する
                    }

                    e = SettingsXML.CreateElement(propVal.Name);
                    e.InnerText = Convert.ToString(propVal.SerializedValue);
                    settingElement.AppendChild(e);

                }
            }
        }

        /// <summary>
        /// Returns true as soon as any attribute on the property is a
        /// SettingsManageabilityAttribute; a property with no attributes returns false.
        /// </summary>
        private bool IsRoaming(SettingsProperty prop)
        {
            foreach (DictionaryEntry attrib in prop.Attributes)
            {
                Attribute attr = (Attribute)attrib.Value;

                if (attr is SettingsManageabilityAttribute)
                {
                    return true;
                }


            }
            return false;
        }
    }

    /// <summary>
    /// XMLで保存するグループ
    /// </summary>
    public class SSGConfig : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// 選択状態<IsSelected>true</IsSelected><b>true/ false</b>
        /// </summary>
        [System.Xml.Serialization.XmlAttribute()]
        public bool IsSelected { get; set; }      //<==このプロパティだけ属性

        /// <summary>
        /// Position of the group; it defaults to 0.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// <IsInit>true</IsInit><b>true/ false</b>
        /// </summary>
        public bool IsInit { get; set; }

        /// <summary>
        /// ="<ServerAddress>192.168.56.103</ServerAddress>
        /// </summary>
        public string ServerAddress { get; set; }

        /// <summary>
        /// <ServerPort>443</ServerPort>
        /// </summary>
        public string ServerPort { get; set; }

        /// <summary>
        /// クライアント証明書による認証 <IsClientCertAuth>true</IsClientCertAuth><b>true/ false</b>
        /// </summary>
        public bool IsClientCertAuth { get; set; }

        /// <summary>
        /// クライアント証明書 <ClientCertName>cert0002</ClientCertName><b>cert0002</b>
        /// </summary>
        public string ClientCertName { get; set; }

        /// <summary>
        /// クライアント証明書 シリアルNo <ClientCertSerialNo>1234567890123456789012345678901234567890</ClientCertSerialNo>
        /// </summary>
        public string ClientCertSerialNo { get; set; }

        /// <summary>
        /// <IsUserAuth>true</IsUserAuth><b>true/false</b>
        /// </summary>
        public bool IsUserAuth { get; set; }


        /// <summary>
        /// 認証IDを保存 <IsStoreUserId>true</IsStoreUserId>
        /// </summary>
        public bool IsStoreUserId { get; set; }

        /// <summary>
        /// Defaults to true in the constructor, while AllowEditUserId keeps false.
        /// </summary>
        public bool AllowStoreUserId { get; set; }
        public bool AllowEditUserId { get; set; }

        /// <summary>
        /// <StoreUserId>user901</StoreUserId>
        /// </summary>
        public string StoreUserId { get; set; }

        /// <summary>
        /// XmlSerializer writes the alias through the public ServerAlias property; this field is
        /// only its backing store.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        private string _ServerAlias = "";
        /// <summary>
        ///<ServerAlias>別名</ServerAlias>
        /// </summary>
        public string ServerAlias
        {
            get
            {
                return _ServerAlias;
            }
            set
            {
                // PropertyChanged is raised only when the new value differs, so bound views
                // refresh only on real edits.
                if (_ServerAlias != value)
                {
                    _ServerAlias = value;
                    OnPropertyChanged(nameof(ServerAlias));
                }
            }
        }

        /// <summary>
        /// クライアント証明書のCNをアカウントとして使用する
        /// </summary>
        public bool UseCertCNforUserId { get; set; }

        /// <summary>
        /// 使用するアカウント名
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string UseUserId
        {
            get
            {
                // The certificate name is used only when the flag is set and no user id is stored;
                // for example, the flag true with StoreUserId empty returns ClientCertName, while
                // any non-empty StoreUserId is returned regardless of the flag.
                if (UseCertCNforUserId && string.IsNullOrEmpty(StoreUserId))
                {
                    return ClientCertName;
                }
                else
                {
                    return StoreUserId;
                }
            }
        }

        /// <summary>
        /// ユーザID自体を変更しない場合：Trueとする
        /// Trueとする場合は、userId の記載は削除する
        /// </summary>
        public bool? DonotChangeUserId { get; set; }
        /// <summary>
        /// 使用するTlsのバージョン
        /// TLS1.2→2
        /// TLS1.3→3
        /// </summary>
        public uint UseTlsVersion { get; set; }



        /// <summary>
        /// An empty value means no separate load-balancing address, and the getter falls back to
        /// ServerAddress.
        /// </summary>
        private string _ServerAddressScaleOut = "";
        /// <summary>
        /// 負荷分散用のサーバの設定
        /// </summary>
        public string ServerAddressScaleOut
        {
            get
            {
                // For example, with ServerAddress a and nothing set here the result is a; after
                // setting b, the result is b.
                if (string.IsNullOrEmpty(_ServerAddressScaleOut))
                {
                    return this.ServerAddress;
                }
                else
                {
                    return _ServerAddressScaleOut;
                }
            }
            set
            {
                _ServerAddressScaleOut = value;
            }
        }

        /// <summary>
        /// 負荷分散用のポート番号
        /// </summary>
        private string _ServerPortScaleOut = "";
        public string ServerPortScaleOut
        {
            get
            {
                // With no scale-out port set, this returns ServerPort, which the constructor sets
                // to 45443.
                if (string.IsNullOrEmpty(_ServerPortScaleOut))
                {
                    return this.ServerPort;
                }
                else
                {
                    return _ServerPortScaleOut;
                }
            }
            set
            {
                _ServerPortScaleOut = value;
            }
        }

        /// <summary>
        /// グループから発布される構成のアドレスフォルダ名
        /// </summary>
        public string DirectoryName { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local first, so a subscriber removed between the null check
        /// and the call cannot cause a null invocation; one event is raised for each name given.
        /// </summary>
        protected virtual void OnPropertyChanged(params string[] names)
        {
            var h = PropertyChanged;
            if (h != null)
                foreach (var name in names)
                    h(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        public SSGConfig()
        {
            // These defaults remain for any element missing from deserialized XML, because
            // XmlSerializer runs this constructor before setting the elements it finds.
            // UseCertCNforUserId and AllowEditUserId stay false.
            IsInit = false;             //明示的にFalse
            IsSelected = false;         //明示的にFalse
            Index = 0;
            ServerAddress = "";         //デフォルト値がなければ空白
            ServerPort = "45443";       //SSLContainerサーバに通信に使用するポート番号(デフォルト値はNullにしない)
            IsClientCertAuth = false;   //明示的にFalse
            ClientCertName = "";        //デフォルト値がなければ空白
            IsUserAuth = false;        //明示的にFalse
            IsStoreUserId = false;      //明示的にFalse
            StoreUserId = "";           //デフォルト値がなければ空白
            // Raises no event here, since the field already holds an empty string and the setter
            // only notifies on change.
            ServerAlias = "";           //デフォルト値がなければ空白
            AllowStoreUserId = true;       //デフォルト値true
            DonotChangeUserId = null;
            UseTlsVersion = (uint)TlsVersionEnum.TLS1_2;            //TLS1.2を利用する
            DirectoryName = "";         //デフォルト値がなければ空白
        }


        /// <summary>
        /// 表示文字
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The alias is the text shown wherever the group is displayed as a string; an empty
            // alias shows as empty text.
            return ServerAlias;
        }
    }
}
