/*
 * Relays traffic between connections accepted by a local LocalProxyServer2 and per-connection
 * SslTcpClient links to the server named in the shared GrobalSettingInfo. Start creates the server
 * and hooks its three events. Each connection is keyed by the remote port of its endpoint in three
 * dictionaries that are filled and emptied together. For each chunk of data the handler forwards
 * it upstream, waits briefly for a reply and sends that reply back to the same endpoint; when the
 * reply marks the session as new, it first reconnects and re-authenticates. Stop disposes the
 * server and closes every upstream link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Threading;

namespace WpfCommonLib
{
	public class LocalProxyManager
	{
		private static object lockObj;
		private static LocalProxyManager m_Manager;
		/// <summary>
		/// Created on first access; the constructor also makes lockObj and the three dictionaries.
		/// </summary>
		public static LocalProxyManager Instance
		{
			get
			{
				if (m_Manager == null)
				{
					m_Manager = new LocalProxyManager();
				}
				return m_Manager;
			}
		}
		GrobalSettingInfo Ginfo = GrobalSettingInfo.GetInstance();
		private LocalProxyServer2 m_Server;
		/// <summary>
		/// Keyed by the remote port of the local connection; dicIsFirstRecv says whether the next
		/// chunk sent upstream gets the session id prefix, and dicIsFirstSend says whether the next
		/// reply loses its first eight bytes.
		/// </summary>
		private Dictionary<int, SslTcpClient> dicSslClient;
		private Dictionary<int, Boolean> dicIsFirstSend;
		private Dictionary<int, Boolean> dicIsFirstRecv;
		private LocalProxyManager()
		{
			lockObj = new object();
			dicSslClient = new Dictionary<int, SslTcpClient>();
			dicIsFirstSend = new Dictionary<int, bool>();
			dicIsFirstRecv = new Dictionary<int, bool>();
		}

		public void Start(int port)
		{
			m_Server = new LocalProxyServer2(port);
			m_Server.SocketConnected += new EventHandler<IPEndPointEventArgs>(m_Server_SocketConnected);
			m_Server.DataReceived += new EventHandler<DataReceivedEventArgs>(m_Server_DataReceived);
			m_Server.SocketDisconnected += new EventHandler<IPEndPointEventArgs>(m_Server_SocketDisconnected);
		}

		public void Stop()
		{
			if (m_Server != null)
			{
				m_Server.Dispose();
			}
			
			foreach(var kv in dicSslClient)
			{
				kv.Value.CloseClient();
			}
			dicSslClient.Clear();
			dicIsFirstSend.Clear();
			dicIsFirstRecv.Clear();
		}


		private void m_Server_SocketDisconnected(object sender, IPEndPointEventArgs e)
		{
			if (dicSslClient.ContainsKey(e.IPEndPoint.Port))
			{
				dicSslClient[e.IPEndPoint.Port].CloseClient();
				lock (lockObj)
				{
					dicSslClient.Remove(e.IPEndPoint.Port);
					dicIsFirstSend.Remove(e.IPEndPoint.Port);
					dicIsFirstRecv.Remove(e.IPEndPoint.Port);
				}
			}
		}

		private void m_Server_DataReceived(object sender, DataReceivedEventArgs e)
		{
			// Data from a port with no upstream link, or an empty chunk, is dropped.
			if (!dicSslClient.ContainsKey(e.IPEndPoint.Port) || e.Data.Length == 0)
			{
				return;
			}
			SslTcpClient tcpClient = null;
			lock (lockObj)
			{
				tcpClient = dicSslClient[e.IPEndPoint.Port];
			}

			var polCt = 0;
			// Poll waits 100 microseconds per call, so this loop gives up after about 1001 tries,
			// roughly 0.1 s, and sends anyway.
			while(!tcpClient.MyClient.Client.Poll(100, SelectMode.SelectWrite))
			{
				if(polCt > 1000)
				{
					break;
				}
				polCt++;
			}

			// Only the first chunk on a connection is prefixed with the current session id.
			if (dicIsFirstRecv[e.IPEndPoint.Port])
			{
				tcpClient.SendPacket(Ginfo.SessionId.Concat(e.Data).ToArray(), -1);
				lock (lockObj)
				{
					dicIsFirstRecv[e.IPEndPoint.Port] = false;
				}
			}
			else
			{
				tcpClient.SendPacket(e.Data, -1);
			}

			//ブラウザレスポンスから応答が帰るまで待つ(応答無い場合もある)
			Byte[] recvPacket = null;

			polCt = 0;
			while (!tcpClient.MyClient.Client.Poll(100, SelectMode.SelectRead))
			{
				if (polCt > 1000)
				{
					break;
				}
				polCt++;
			}

			//レスポンス受信
			tcpClient.RecvPacketNoCheck(out recvPacket, 500);
			if (recvPacket != null && recvPacket.Length > 0)
			{
				if (recvPacket.Length >= 8 && recvPacket[0] == 0x00 && recvPacket[1] == 0x00 && recvPacket[2] == 0x00 && recvPacket[3] == 0x00 && recvPacket[4] == 0x00 && recvPacket[5] == 0x00 && recvPacket[6] == 0x00 && recvPacket[7] == 0x00)
				{
					//Sessionidが応答のパケットの先頭に8つの0x00が入っていたら初めての通信なので接続処理をする
					bool ret = tcpClient.ClientInit(Ginfo.ServerIpAddress, Ginfo.ServerCN, Ginfo.ServerPort);

					ret = tcpClient.SendPacket(PacketUtil.CreateClientInfoPacket(), 5000);

					ret = tcpClient.RecvPacket(out recvPacket, 5000);

					if (PacketUtil.GetAuthIndicate(recvPacket) == PacketUtil.AUTH_INDICATE_IDPW)
					{
						//認証指示が0:IDPWの時は認証処理をする
						ret = tcpClient.SendPacket(PacketUtil.CreateAuthInfo(recvPacket, Ginfo.ServerUserId, Ginfo.ServerUserPass), 5000);
						ret = tcpClient.RecvPacket(out recvPacket, 5000);
						ret = PacketUtil.GetAuthResult(recvPacket);
					}

					// Stored on the shared settings object, so the first chunk of every later
					// connection carries this id.
					Ginfo.SessionId = PacketUtil.GetSessionId(recvPacket);

					polCt = 0;
					while (!tcpClient.MyClient.Client.Poll(100, SelectMode.SelectWrite))
					{
						if (polCt > 1000)
						{
							break;
						}
						polCt++;
					}

					// The same chunk is sent again with the new id as its prefix.
					ret = tcpClient.SendPacket(Ginfo.SessionId.Concat(e.Data).ToArray(), 500);

					polCt = 0;
					while (!tcpClient.MyClient.Client.Poll(100, SelectMode.SelectRead))
					{
						if (polCt > 1000)
						{
							break;
						}
						polCt++;
					}

					ret = tcpClient.RecvPacketNoCheck(out recvPacket, 500);
					// An empty reply to the retry sends nothing back and leaves the first-send
					// flag set.
					if (recvPacket == null || recvPacket.Length == 0)
					{
						return;
					}
				}

				// The first reply longer than 8 bytes loses its first 8 bytes, so a 20-byte reply
				// becomes 12; shorter replies go through whole and the flag stays set.
				if (dicIsFirstSend[e.IPEndPoint.Port] && recvPacket.Length > 8)
				{
					byte[] pieceData = new byte[recvPacket.Length - 8];
					Array.Copy(recvPacket, 8, pieceData, 0, pieceData.Length);
					m_Server.SendData(pieceData, e.IPEndPoint);
					lock (lockObj)
					{
						dicIsFirstSend[e.IPEndPoint.Port] = false;
					}
				}
				else
				{
					m_Server.SendData(recvPacket, e.IPEndPoint);
				}
			}
		}

		/// <summary>
		/// A new port gets a fresh upstream link with both flags set; a port already known is
		/// reconnected upstream with both flags cleared, so neither the prefix nor the trim applies
		/// to it.
		/// </summary>
		private void m_Server_SocketConnected(object sender, IPEndPointEventArgs e)
		{
			if (!dicSslClient.ContainsKey(e.IPEndPoint.Port))
			{
				SslTcpClient sslClient = new SslTcpClient();
				sslClient.ClientInit(Ginfo.ServerIpAddress, Ginfo.ServerCN, Ginfo.ServerPort);
				sslClient.BrowserEndPoint = e.IPEndPoint;
				lock (lockObj)
				{
					dicSslClient.Add(e.IPEndPoint.Port, sslClient);
					dicIsFirstSend.Add(e.IPEndPoint.Port, true);
					dicIsFirstRecv.Add(e.IPEndPoint.Port, true);
				}
			}
			else
			{
				lock (lockObj)
				{
					SslTcpClient tcpclient = dicSslClient[e.IPEndPoint.Port];
					tcpclient.CloseClient();
					tcpclient.ClientInit(Ginfo.ServerIpAddress, Ginfo.ServerCN, Ginfo.ServerPort);
					dicIsFirstSend[e.IPEndPoint.Port] = false;
					dicIsFirstRecv[e.IPEndPoint.Port] = false;
				}
			}
		}

		/// <summary>
		/// Runs queued dispatcher work of higher priority than Background; the nested frame ends
		/// when ExitFrames, queued at Background priority, clears Continue.
		/// </summary>
		public void DoEvents()
		{
			DispatcherFrame df = new DispatcherFrame();
			Dispatcher.CurrentDispatcher.BeginInvoke( DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrames), df ); 
			Dispatcher.PushFrame( df );
		}

		public object ExitFrames(object f) 
		{ 
			((DispatcherFrame)f).Continue = false;
			return null;
		}
	}
		/// <summary>
		/// Carries the remote endpoint whose Port keys the manager's dictionaries.
		/// </summary>
		public class IPEndPointEventArgs : EventArgs
		{
			public IPEndPointEventArgs(IPEndPoint ipEndPoint)
			{
				IPEndPoint = ipEndPoint;
			}

			public IPEndPoint IPEndPoint { get; private set; }
		}

		public class DataReceivedEventArgs : EventArgs
		{
			public DataReceivedEventArgs(byte[] data, IPEndPoint ipEndPoint)
			{
				Data = data;

				IPEndPoint = ipEndPoint;
			}

			public byte[] Data { get; private set; }

			public IPEndPoint IPEndPoint { get; private set; }
		}
}
