using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace WpfCommonLib
{
	/// <summary>
	/// Local TCP listener for the browser's connections (loopback only). Each connection is read on
	/// its own thread and known by its remote end point, whose port LocalProxyManager keys on.
	/// </summary>
	public class LocalProxyServer2 : IDisposable
	{
		private readonly TcpListener m_Listener;
		private readonly ConcurrentDictionary<IPEndPoint, Socket> m_Sockets = new ConcurrentDictionary<IPEndPoint, Socket>();
		private volatile bool m_Disposed;

		public event EventHandler<IPEndPointEventArgs> SocketConnected;
		public event EventHandler<IPEndPointEventArgs> SocketDisconnected;
		public event EventHandler<DataReceivedEventArgs> DataReceived;

		public LocalProxyServer2(int port)
		{
			m_Listener = new TcpListener(IPAddress.Loopback, port);
			m_Listener.Start();
			new Thread(AcceptLoop) { IsBackground = true, Name = "LocalProxyServer2" }.Start();
		}

		private void AcceptLoop()
		{
			while (!m_Disposed)
			{
				Socket socket;
				try
				{
					socket = m_Listener.AcceptSocket();
				}
				catch (Exception)
				{
					// The listener was stopped by Dispose.
					return;
				}
				var endPoint = (IPEndPoint)socket.RemoteEndPoint;
				m_Sockets[endPoint] = socket;
				SocketConnected?.Invoke(this, new IPEndPointEventArgs(endPoint));
				new Thread(() => ReceiveLoop(socket, endPoint)) { IsBackground = true }.Start();
			}
		}

		private void ReceiveLoop(Socket socket, IPEndPoint endPoint)
		{
			var buffer = new byte[0x10000];
			try
			{
				while (!m_Disposed)
				{
					int length = socket.Receive(buffer);
					if (length <= 0)
					{
						break;
					}
					var data = new byte[length];
					Array.Copy(buffer, data, length);
					DataReceived?.Invoke(this, new DataReceivedEventArgs(data, endPoint));
				}
			}
			catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
			{
				// Closed by the browser or by Dispose.
			}
			m_Sockets.TryRemove(endPoint, out _);
			socket.Close();
			if (!m_Disposed)
			{
				SocketDisconnected?.Invoke(this, new IPEndPointEventArgs(endPoint));
			}
		}

		/// <summary>
		/// Sends the data to the browser connection of that end point; false when it is gone.
		/// </summary>
		public bool SendData(byte[] data, IPEndPoint endPoint)
		{
			if (!m_Sockets.TryGetValue(endPoint, out Socket socket))
			{
				return false;
			}
			try
			{
				socket.Send(data);
				return true;
			}
			catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
			{
				return false;
			}
		}

		/// <summary>
		/// Stops listening and closes every browser connection.
		/// </summary>
		public void Dispose()
		{
			m_Disposed = true;
			m_Listener.Stop();
			foreach (var socket in m_Sockets.Values)
			{
				socket.Close();
			}
			m_Sockets.Clear();
		}
	}
}
