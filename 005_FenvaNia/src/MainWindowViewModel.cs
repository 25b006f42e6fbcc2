/*
 * Loads gateway connection settings and policies into the main window view model and the shared
 * GrobalInfo state. ReadSsgPolicyFromWB gets the tunnel endpoint from the tray plugin and stores
 * user or certificate credentials from the passed gateway info. It then reads the default policy
 * JSON, queries the gateway for its policy to get the host name, reads the private policy JSON
 * when profile service is on, and finally fetches the Mars port and TLS flag. SetCertInfo runs
 * along the way to find the chosen client certificate in the user store, and SetSSDApp puts the
 * secure desktop entry into the app menu.
 */
namespace FenvaNia
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Windows;
    using System.Windows.Threading;
    using SecureBrowserUserControl;
    using WpfCommonLib;
    // ブラウザプラグイン制御
    using TrayPluginWrapper = WpfCommonLib.TrayPluginWrapper;

    public partial class MainWindowViewModel : ViewModelBase,
        IRequestTabStateChangeViewModel,
        IRequestControlFocusViewModel,
        IRequestLocationChangedViewModel,
        IRequestStatusTextChangedViewModel,
        IRequestSecurityStateChangeViewModel
    {
        public void SetSSDApp(bool isAddQA = true)
        {
            // 接続先があればアプリメニューに出す（クイックアクセスのタイルは Visible を見て作られる）
            if (this.SecureDesktopApp.DataList.Count > 0 && !this.m_AppList.Contains(this.SecureDesktopApp))
            {
                this.SecureDesktopApp.Visible = Visibility.Visible;
                this.SecureDesktopApp.AppClick += this.SecureDesktopApp_AppClick;
                this.m_AppList.Add(this.SecureDesktopApp);
                OnPropertyChanged("AppMenuVisibility");
            }
        }

        /// <summary>
        /// Read SSG info from WB
        /// </summary>
        /// <returns>処理結果</returns>
        public int ReadSsgPolicyFromWB(TrayPluginWrapper.SecureGatewayInfo ssgInfo)
        {
            //------------------------------------------
            // Get LoadTunneledSSG
            //------------------------------------------
            string server;
            UInt16 port;

            // Any positive return code is a failure and ends the method with 1 before any property
            // is touched; zero or negative values carry on.
            int result = TrayPluginWrapper.LoadTunneledSSG(out server, out port);
            if (result > 0)
            {
                logger.WriteErrorLog("LoadTunneledSSG failed.[{0}]", result.ToString());
                return 1;
            }

            // MainWindowで組立した場合に利用
            MainSSGAddress = ssgInfo.ServerAddress;
            // Both the address and port from the passed info and those from the tunnel are kept;
            // the tunnel values (ServerAddress, ServerPort) are the ones used for the gateway
            // calls below.
            ServerAddress = server;
            MainSSGPort = ssgInfo.ServerPort.ToString();
            ServerPort = port.ToString();

            //最初に取れるポリシーで切り分け
            if (!string.IsNullOrEmpty(ssgInfo.AccountName))
            {
                logger.WriteInfoLog("User Auth:{0}", ssgInfo.AccountName);
                GrobalInfo.UserId = ssgInfo.AccountName;
                // The encryption key is the app title plus a millisecond timestamp with its
                // characters shuffled, so it differs on each run; it is kept in GrobalInfo.Dummy
                // because the same key is needed to decrypt the password later.
                string tmpDummy = GrobalInfo.AppTitle + DateTime.Now.ToString(SysUtil.FORMAT_YEARtoMILISEC);
                GrobalInfo.Dummy = new string(tmpDummy.Shuffle().ToArray());
                GrobalInfo.Password = WpfCommonLib.SysUtil.EncryptString(ssgInfo.Password, GrobalInfo.Dummy);

                UseUserId = GrobalInfo.UserId;
                TlsVerson = ssgInfo.TLSVersion;
            }
            if (!string.IsNullOrEmpty(ssgInfo.CertificateName))
            {
                logger.WriteInfoLog("Client Auth:{0}, {1}", ssgInfo.CertificateName, ssgInfo.SerialNumber);
                ClientCertName = ssgInfo.CertificateName;
                SerialNo = ssgInfo.SerialNumber;
                // SetCertInfo needs ClientCertName and SerialNo set first, since it matches store
                // certificates against them.
                SetCertInfo();
            }

            IsUseUserAuth = string.IsNullOrEmpty(ssgInfo.AccountName) ? false : true;
            IsUseClientAuth = string.IsNullOrEmpty(ssgInfo.CertificateName) ? false : true;
            UseTlsVersion = ssgInfo.TLSVersion;
            // Without an account name, both services are turned off; ProfileServiceEnabled is the
            // flag that gates the private-policy step further down.
            if (IsUseUserAuth == false)
            {
                GrobalInfo.ProfileServiceEnabled = false;
                GrobalInfo.UserInfoServiceEnabled = false;
                AuthFormEnabled = false;
            }

            //------------------------------------------
            // GetJSONpath
            //------------------------------------------
            string defaultPath = string.Empty;
            string privatePath = string.Empty;
            result = TrayPluginWrapper.GetJSONpath(out defaultPath, out privatePath);
            if (result > 0)
            {
                logger.WriteErrorLog("GetJSONpath failed.[{0}]", result.ToString());
                // Unlike the other failures, this one returns the plugin's own code rather than 1.
                return result;
            }
            logger.WriteInfoLog("GetJSONpath default:{0} private:{1}", defaultPath, privatePath);

            //------------------------------------------
            // Get Default Policy
            //------------------------------------------
            if (!string.IsNullOrEmpty(defaultPath) && File.Exists(defaultPath))
            {
                try
                {
                    using (var reader = new StreamReader(defaultPath))
                    {
                        m_DefaultPolicyString = reader.ReadToEnd();
                        if (!string.IsNullOrEmpty(m_DefaultPolicyString))
                        {
                            // Trailing NUL characters are removed before parsing, since the
                            // deserializer would otherwise read them as part of the text.
                            m_DefaultPolicyString = m_DefaultPolicyString.Trim('\0');

                            var serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(SSGPolicy));
                            using (var sourceStream = new MemoryStream(Encoding.UTF8.GetBytes(m_DefaultPolicyString)))
                            {
                                m_DefaultPolicy = (SSGPolicy)serializer.ReadObject(sourceStream);
                            }
                        }
                    }

                    if (m_DefaultPolicy != null)
                    {
                        SetDefaultPolicy();
                    }
                    else
                    {
                        // The file existed but gave no policy, for example when it was empty, so
                        // the method stops with 1.
                        logger.WriteErrorLog("Default policy get failed.[{0}][{1}]", defaultPath, File.Exists(defaultPath).ToString());
                        return 1;
                    }
                }
                catch (Exception ex)
                {
                    logger.WriteErrorLog(ex.Message);
                    logger.WriteErrorLog(ex.StackTrace);
                    return 1;
                }

                // The policy buffer starts at 1 MiB (1,048,576 bytes).
                UInt32 size = 1024 * 1024;
                byte[] info = new byte[size];
                int retry = 0;
                UInt32 ret = 0;
                while (true)
                {
                    UInt32 needsize = 0;
                    // At most two calls are made: on the first short-buffer reply retry becomes 1
                    // and the call is repeated; if that is short as well, retry becomes 2, the
                    // loop ends, and the short-buffer status falls to the success check below.
                    if (retry > 1)
                    {
                        break;
                    }
                    logger.WriteInfoLog("Get SSG Policy.{0}:{1}:{2}:{3}", ServerAddress, ServerPort, ClientCertName, SerialNo);
                    ret = ssbauth_getpolicyinfoonly(ServerAddress, UInt32.Parse(ServerPort), 0,
                        ClientCertName, info, size, ref needsize, TlsVerson, SerialNo.ToLower());
                    if (ret == GrobalSettingInfo.SSBAUTH_INFO_BUFFER_SHORT)
                    {
                        logger.WriteWarnLog("INFO buffer is short.[{0}][{1}]", size.ToString(), needsize.ToString());
                        // The buffer is regrown to the size the gateway reported plus one byte;
                        // for example, needsize 2,000,000 gives a 2,000,001-byte buffer.
                        size = needsize + 1;
                        info = new byte[size];
                        retry++;
                    }
                    else 
                    {
                        break;
                    }
                }
                if (ret == GrobalSettingInfo.SSBAUTH_UNTRUSTED_ROOT_SRV)
                {
                    logger.WriteInfoLog("Result SSBAUTH_UNTRUSTED_ROOT_SRV");
                    // An untrusted server root is logged and then treated as success, so policy
                    // reading carries on.
                    ret = GrobalSettingInfo.SSBAUTH_SUCCESS;
                }
                if (ret != GrobalSettingInfo.SSBAUTH_SUCCESS)
                {
                    logger.WriteErrorLog("Default policy get failed.[{0}]", ret.ToString("X"));
                    return 1;
                }
                // A zero first byte means the gateway wrote no policy text, so the host name is
                // left unchanged.
                if (info != null && info[0] != 0)
                {
                    string szPolicy = DecodeUTF8(info);
                    if (!string.IsNullOrEmpty(szPolicy))
                    {
                        if (!szPolicy.EndsWith("}"))
                        {
                            // Anything after the last closing brace is cut off; for example,
                            // {"a":1}xx gives a last brace index of 6 and Substring(0, 7) keeps
                            // {"a":1}.
                            szPolicy = szPolicy.Substring(0, szPolicy.LastIndexOf("}") + 1);
                        }

                        var serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(SSGPolicy));
                        using (var sourceStream = new MemoryStream(Encoding.UTF8.GetBytes(szPolicy)))
                        {
                            SSGPolicy tmp = (SSGPolicy)serializer.ReadObject(sourceStream);
                            if (tmp != null && tmp.general != null)
                            {
                                // Only the host name is taken from the gateway's policy; the
                                // default policy itself comes from the file read above.
                                GrobalInfo.HostName = tmp.general.hostname;
                            }
                        }
                    }
                }
            }
            else
            {
                // A missing or empty default-policy path is a hard failure, while a missing
                // private-policy path below is not.
                logger.WriteErrorLog("Default policy get failed.[{0}][{1}]", defaultPath, File.Exists(defaultPath).ToString());
                return 1;
            }

            //------------------------------------------
            // Get Private Policy
            //------------------------------------------
            if (GrobalInfo.ProfileServiceEnabled)
            {
                if (!string.IsNullOrEmpty(privatePath) && File.Exists(privatePath))
                {
                    // Errors while reading the private policy are only logged, so a broken private
                    // file does not stop the method.
                    try
                    {
                        using (var reader = new StreamReader(privatePath))
                        {
                            string szPolicy = reader.ReadToEnd();
                            if (!string.IsNullOrEmpty(szPolicy))
                            {
                                szPolicy = szPolicy.Trim('\0');
                                var serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(SSGPrivatePolicy));
                                using (var sourceStream = new MemoryStream(Encoding.UTF8.GetBytes(szPolicy)))
                                {
                                    SSGPrivatePolicy policy = (SSGPrivatePolicy)serializer.ReadObject(sourceStream);
                                    if (policy != null)
                                    {
                                        m_PrivatePolicyTemp = policy.profile;
                                    }
                                }
                            }
                        }

                        // SetPrivatePolicy is called only when the parsed JSON held a profile.
                        if (m_PrivatePolicyTemp != null)
                        {
                            SetPrivatePolicy();
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.WriteErrorLog(ex.Message);
                        logger.WriteErrorLog(ex.StackTrace);
                    }
                }
            }

            GrobalInfo.AllowAuthForm = false;

            //------------------------------------------
            // Get Mars setting
            //------------------------------------------
            UInt16 marsPort = 0;
            bool marsTls = false;
            UInt32 marsResult = 0;
            // This call uses the numeric tunnel port directly rather than parsing ServerPort, and
            // it passes the lower-cased serial number like the policy call above.
            marsResult = ssbauth_getmarssetting(
                ServerAddress,
                port,
                0,
                ClientCertName,
                UseUserId,
                GrobalInfo.Password2,
                UseTlsVersion,
                SerialNo.ToLower(),
                ref marsPort,
                ref marsTls);

            // The Mars result is only logged, not checked; the port and TLS flag are stored either
            // way, so they keep their start values of 0 and false if the call did not set them.
            logger.WriteInfoLog("ssbauth_getmarssetting[{0}]", marsResult.ToString("X"));
            GrobalInfo.m_MarsPort = marsPort;
            GrobalInfo.m_MarsIsTsl = marsTls;
            logger.WriteInfoLog("MarsPort:[{0}] MarsTls:[{1}]", GrobalInfo.m_MarsPort.ToString(), GrobalInfo.m_MarsIsTsl.ToString());
            // SmartOnMenuVisibility is raised here because the Mars values it is built from have
            // just changed.
            OnPropertyChanged("SmartOnMenuVisibility");

            AuthFormEnabled = (GrobalInfo.AllowAuthForm && GrobalInfo.UserInfoServiceEnabled);

            // At this point result still holds the GetJSONpath return code, which the check above
            // guarantees is not positive.
            return result;
        }

        /// <summary>
        /// クライアント証明書情報の取得
        /// </summary>
        private void SetCertInfo()
        {
            // Only the current user's personal store is searched, and it is opened read-only.
            X509Store store = new X509Store("My", StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            foreach (var cert in store.Certificates)
            {
                // A certificate that has no extensions at all is never accepted. One with
                // extensions but no EKU extension is accepted. One with an EKU extension is
                // accepted only if that extension lists the OID compared below.
                bool allowUse = false;

                X509ExtensionCollection extClt = cert.Extensions;
                if (extClt != null && extClt.Count > 0)
                {
                    bool hasEKU = false;
                    foreach (X509Extension ext in extClt)
                    {
                        if (ext is X509EnhancedKeyUsageExtension)
                        {
                            hasEKU = true;
                            var eku = (X509EnhancedKeyUsageExtension)ext;
                            foreach (var Oid in eku.EnhancedKeyUsages)
                            {
                                if (Oid.Value == "1.3.6.1.5.5.7.3.2")
                                {
                                    allowUse = true;
                                    break;
                                }
                            }

                            if (allowUse)
                            {
                                // Once a matching EKU entry is found, scanning the rest of the
                                // extensions stops.
                                break;
                            }
                        }
                    }

                    if (!hasEKU)
                    {
                        allowUse = true;
                    }
                }

                if (allowUse)
                {
                    var info = new CustomX509Certificate(cert);
                    // The name and the serial number are both compared without regard to case. The
                    // loop does not stop on a match, so if several certificates match, the last
                    // one found sets the values.
                    if (string.Compare(info.CertName, ClientCertName, true) == 0 && string.Compare(info.SrcCert.SerialNumber, SerialNo, true) == 0)
                    {
                        ExpireDate = info.SrcCert.NotAfter.ToString("yyyy/MM/dd HH:mm:ss");

                        X509Extension extRaw = info.SrcCert.Extensions["2.5.29.14"];
                        if (extRaw != null)
                        {
                            // When the data starts with 0x04, the first two bytes are taken as a
                            // DER octet-string tag and length and are dropped, so only the key
                            // identifier bytes are stored. Otherwise the raw data is kept as it
                            // is.
                            if (extRaw.RawData.Length > 2 && extRaw.RawData[0] == 0x04)
                            {
                                SubjectKeyIdentifier = extRaw.RawData.Skip(2).ToArray();
                            }
                            else
                            {
                                SubjectKeyIdentifier = extRaw.RawData;
                            }
                        }
                    }
                }
            }

            store.Close();
        }
    }
}
