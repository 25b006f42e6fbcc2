/*
 * Wraps a TCP connection in TLS on the client side. The constructor collects certificates from the
 * personal store whose DNS name equals the configured server name. ClientInit closes any earlier
 * connection, sets keep-alive, connects, and authenticates through an SslStream, offering those
 * certificates when client authentication is configured. SendPacket, RecvPacket and
 * RecvPacketNoCheck all work on the shared sslStream, which is null until ClientInit succeeds and
 * again after CloseClient, so ClientInit must come first. RecvPacket keeps reading until
 * PacketUtil judges the bytes a complete packet, while RecvPacketNoCheck reads for as long as the
 * socket reports pending data.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Collections.Generic;

namespace WpfCommonLib {

	/// <summary>
	/// SSL通信クライアントモジュール
	/// </summary>
	public class SslTcpClient
	{
		/// <summary>
		/// The TCP connection and the two stream layers on top of it; CloseClient releases and
		/// nulls all three.
		/// </summary>
		private TcpClient m_Client;				//TcpClient
		private SslStream sslStream = null;		//SslStream
        private NetworkStream netwkStream = null;

		/// <summary>
		/// Results of CheckRecvBuffer; RECV_SHORTAGE keeps RecvPacket's loop reading, and the other
		/// two end it.
		/// </summary>
		public const int RECV_OK = 0;			//受信ステート : ステートOK
		public const int RECV_SHORTAGE = 1;		//受信ステート : データ不足
		public const int RECV_UNKNWON = -1;		//受信ステート : 受信データ異常

        // サーバにてクライアント認証を行っている時に
        // 登録を行うための証明書リスト
        private X509CertificateCollection CerList = new X509CertificateCollection();

		// Hashtable to store errors:
		private Hashtable certificateErrors = new Hashtable();
		/// <summary>
		/// Shared settings supplying ServerDispName for certificate selection and IsClientAuth for
		/// the handshake.
		/// </summary>
		private GrobalSettingInfo Ginfo = GrobalSettingInfo.GetInstance();

        /// <summary>
        /// TcpClient
        /// </summary>
        public TcpClient MyClient
		{
			get{ return m_Client;}
		}

        /// <summary>
        /// 接続先ソケット
        /// </summary>
        public IPEndPoint BrowserEndPoint
		{
			get;
			set ;
		}

        public SslTcpClient()
        {
            // With no location given, the store opened is the current user's personal store; if no
            // certificate matches, CerList stays empty.
            X509Store store = new X509Store(StoreName.My);
            store.Open(OpenFlags.ReadOnly);

            var allCert = store.Certificates.GetEnumerator();
            while (allCert.MoveNext())
            {
                // Passing false asks for the subject's DNS name rather than the issuer's, and the
                // match must be exact.
                if (allCert.Current.GetNameInfo(X509NameType.DnsName, false) == Ginfo.ServerDispName)
                {
                    CerList.Add(allCert.Current);
                }
            }
            store.Close();
        }

        /// <summary>
        /// SSL　証明書　検証
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="certificate">証明書</param>
        /// <param name="chain">チェーン</param>
        /// <param name="sslPolicyErrors">エラー</param>
        public bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {

            // The server certificate is accepted only when the framework reports no policy error,
            // so a name mismatch or an untrusted chain makes AuthenticateAsClient throw and
            // ClientInit return false.
            return sslPolicyErrors == SslPolicyErrors.None;

        }

		/// <summary>
		/// クライアント初期化
		/// </summary>
		/// <param name="machineName">マシン名</param>
		/// <param name="serverName">サーバ名</param>
		/// <param name="port">ポート番号</param>
		public bool ClientInit(string machineName, string serverName, int port)
		{
            try
            {
                //クライアントのクローズ
                CloseClient();
                //TcpClientを初期化します。
                this.m_Client = new TcpClient();

                // TCP Keep-Alive　設定
                List<byte> keepAlive = new List<byte>(12);
                // On or Off
                keepAlive.AddRange(BitConverter.GetBytes((uint)1));
                // Time before first Keep-Alive: ms
                keepAlive.AddRange(BitConverter.GetBytes((uint)10000));
                // Send repeated Keep-Alive Packets: ms
                keepAlive.AddRange(BitConverter.GetBytes((uint)1000));

                // The 12 bytes are three 4-byte unsigned values: enabled (1), 10000 ms of idleness
                // before the first probe, then 1000 ms between probes.
                this.m_Client.Client.IOControl(IOControlCode.KeepAliveValues, keepAlive.ToArray(), null);

                //IPアドレスとポートを指定して、サーバーに接続します。
                this.m_Client.Connect(machineName, port);
                Logger.Instance.WriteInfoLog("SSL Connect");

                //クライアントからサーバーへのデータ送信に用いるネットワークストリームを返します。
                netwkStream = this.m_Client.GetStream();
                //暗号化通信用のストリームを作成し、認証
                this.sslStream = new SslStream(netwkStream, false, new RemoteCertificateValidationCallback(ValidateServerCertificate), null);

                // Only with client authentication enabled are the CerList certificates offered.
                // Either way TLS 1.0 to 1.2 is allowed, and false skips the revocation check.
                if (Ginfo.IsClientAuth)
                {

                    sslStream.AuthenticateAsClient(serverName, CerList, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);

                }
                else
                {
                    sslStream.AuthenticateAsClient(serverName, null, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);

                }

                Logger.Instance.WriteInfoLog("SSL Authenticate");

                return true;
            }
            catch (Exception)
            {
                // Any failure, whether resolving, connecting, setting keep-alive or the handshake,
                // reaches the caller only as false.
                return false;
            }

		}

		/// <summary>
		/// クライアントを閉じる
		/// </summary>
		public void CloseClient()
		{
            Logger.Instance.WriteInfoLog("SSL Close");
			// Layers close from the top down, and each is nulled, so repeated calls are harmless
			// and later Send or Recv calls return false.
			if (sslStream != null)
			{
				sslStream.Close();
				sslStream = null;
			}

            if (netwkStream != null)
            {
                netwkStream.Close();
                netwkStream = null;
            }

			if (this.m_Client != null)
			{
				this.m_Client.Close();
				this.m_Client = null;
			}

		}

		/// <summary>
		/// クライアントをシャットダウン
		/// </summary>
		/// <param name="opt"></param>
		public void ClientShutDown(SocketShutdown opt)
		{

			// Needs a live connection, because m_Client is null before ClientInit and after
			// CloseClient.
			this.m_Client.Client.Shutdown(opt);

		}

		/// <summary>
		/// パケット送信
		/// </summary>
		/// <param name="buf">送信データ</param>
		/// <param name="timeout">タイムアウト</param>
		/// <returns></returns>
		public bool SendPacket(byte[] buf, int timeout)
		{

			// With no buffer or no authenticated stream, nothing is attempted.
			if ((buf == null) || (this.sslStream == null))
			{
				return false;
			}

			try
			{
				// The timeout is in milliseconds; zero or a negative value means wait forever.
				if (timeout > 0)
				{
					this.sslStream.WriteTimeout = timeout;
				}
				else
				{
					//タイムアウト無し設定
					this.sslStream.WriteTimeout = System.Threading.Timeout.Infinite;
				}

				//クライアントにデータを送信する
                //送信するデータを取得
				this.sslStream.Write(buf, 0, buf.Length);
				// Flush pushes the encrypted bytes out before success is reported.
				this.sslStream.Flush();

			}
			catch (System.IO.IOException )
			{
				//サーバーが強制的に接続を切断した場合
				return false;

			}
			catch (Exception)
			{
                // Timeouts and other failures alike come back as false.
                return false;
            }

			return true;
		}

		/// <summary>
		/// パケット受信
		/// </summary>
		/// <param name="retBuffer">受信データ</param>
		/// <param name="timeout">タイムアウト</param>
		/// <returns>結果:true(正常),false(異常)</returns>
		public bool RecvPacket(out byte[] retBuffer, int timeout)
		{
            // retBuffer is empty on every path that does not complete a packet.
            retBuffer = new byte[0];

			if (this.sslStream == null)
			{
				return false;
			}

			//受信タイムアウト設定
			if (timeout > 0)
			{
				sslStream.ReadTimeout = timeout;
			}
			else
			{
				//タイムアウト無し設定
				sslStream.ReadTimeout = System.Threading.Timeout.Infinite;
			}

			int readLen = -1;	//受信サイズ
			int retVal = 0;
			// 0x1400 is 5120 bytes per read; a larger packet is gathered over several reads.
			byte[] buffer = new byte[0x1400];	//受信バッファ(5Kbyte)

			System.IO.BinaryReader reader = new System.IO.BinaryReader(sslStream);

			try
			{
                using (MemoryStream ms = new MemoryStream())
                {

                    //受信データを格納するリスト
                    do
                    {
                        // Read returns whatever has arrived, up to 5120 bytes, so packet
                        // boundaries need not line up with reads.
                        readLen = sslStream.Read(buffer, 0, buffer.Length);

                        // Zero means the peer closed the connection; the method then returns true
                        // with an empty retBuffer.
                        if (readLen == 0)
                        {
                            break;
                        }

                        ms.Write(buffer, 0, readLen);
                        // The whole accumulated buffer is rechecked after each read. For example,
                        // reads of 5120, 5120 and 1760 bytes are checked at 5120, 10240 and 12000
                        // bytes, finishing when the length check passes.
                        retVal = CheckRecvBuffer(ms.ToArray());
                        if (retVal == RECV_OK)
                        {
                            //処理終了
                            retBuffer = ms.ToArray();
                            ms.Close();
                            break;
                        }
                        else if (retVal == RECV_UNKNWON)
                        {
                            //受信データ異常
                            return false;
                        }

                    } while (retVal == RECV_SHORTAGE);
                }
			}
			catch
			{
                // A read timeout surfaces here as an exception and becomes false.
                return false;
			}


			return true;

		}

        /// <summary>
        /// パケット受信（チェックなし）
        /// </summary>
        /// <param name="retBuffer">受信データ</param>
        /// <param name="timeout">タイムアウト</param>
        /// <returns>結果:true(正常),false(異常)</returns>
        public bool RecvPacketNoCheck(out byte[] retBuffer, int timeout)
        {
            retBuffer = new byte[0];

            if (this.sslStream == null)
            {
                return false;
            }

            //受信タイムアウト設定
            if (timeout > 0)
            {
                sslStream.ReadTimeout = timeout;
            }
            else
            {
                //タイムアウト無し設定
                sslStream.ReadTimeout = System.Threading.Timeout.Infinite;
            }

            int readLen = -1;   //受信サイズ

            byte[] buffer = new byte[0x1400];   //受信バッファ(5Kbyte)


            try
            {
                using (MemoryStream ms = new MemoryStream())
                {

                    //受信データを格納するリスト
                    do
                    {
                        try
                        {
                            // An IOException, including a read timeout, only ends the loop, and
                            // whatever was collected is returned with true.
                            readLen = sslStream.Read(buffer, 0, buffer.Length);
                        }
                        catch (IOException)
                        {
                            break;
                        }

                        // A closed connection also ends collection rather than failing.
                        if (readLen <= 0)
                        {
                            break;
                        }

                        ms.Write(buffer, 0, readLen);


                        // The 50 ms pause gives more data time to reach the socket before
                        // DataAvailable is checked on the underlying network stream.
                        System.Threading.Thread.Sleep(50);
                    } while (this.netwkStream.DataAvailable);

                    retBuffer = ms.ToArray();
                }

            }
            catch (Exception)
            {
                return false;
            }


            return true;

        }

        /// <summary>
        /// The magic number is checked first: a mismatch gives RECV_UNKNWON, which makes RecvPacket
        /// fail at once. Otherwise the length check alone decides between complete and still short.
        /// </summary>
        private int CheckRecvBuffer(byte[] buf)
        {

            if (PacketUtil.CheckMagicNumber(buf) == false)
            {
                //マジックナンバー不正
                return RECV_UNKNWON;
            }

            if (PacketUtil.CheckPacketLength(buf))
            {
                //処理終了
                return RECV_OK;
            }
            else
            {
                //まだデータ受信が必要
                return RECV_SHORTAGE;
            }

        }
    }
}
