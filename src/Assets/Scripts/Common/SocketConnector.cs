/*
 * Maintains one TCP connection to a game server. connect starts a background thread that connects
 * and then reads packets in a loop. Each body is decoded by command number and handed to
 * socketNotificationHandler, together with any clientData stored by the last send for that
 * command. Connection results, disconnects and exceptions are queued as objects in events and are
 * raised only when update drains the queue on the calling thread. Each receive thread compares its
 * own socket with the current field, so a connection replaced by close or by a new connect reports
 * nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace common
{
	public delegate void SocketConnectHandler(bool connected);
	public delegate void SocketExceptionHandler(Exception ex);
	public delegate void SocketNotificationHandler(Notification note);

	/// <summary>
	/// 游戏服连接:每个包为4字节包头(包体长度、协议号,均为大端uint16)+protobuf包体。
	/// 工作线程收包,经ProtoMeditor.translate解码后以协议号为通知名交给socketNotificationHandler(默认投递到NotificationManager,主线程分发);
	/// 连接、异常事件在主线程的update中回调
	/// </summary>
	public class SocketConnector
	{
		public const int HEADER_SIZE = 4;
		private static SocketConnector instance;

		public SocketConnectHandler socketConnectedHandler;
		public SocketExceptionHandler socketExceptionHandler;
		public SocketNotificationHandler socketNotificationHandler;

		private Socket socket;
		private ConcurrentQueue<object> events = new ConcurrentQueue<object>();      // bool:连接事件, Exception:异常事件
		/// <summary>
		/// Holds the clientData of the latest send for each command. The receive thread removes it
		/// when a reply with that command arrives, so a second send before the reply overwrites the
		/// first value.
		/// </summary>
		private ConcurrentDictionary<int, object> clientDatas = new ConcurrentDictionary<int, object>();

		public SocketConnector()
		{
			socketNotificationHandler = NotificationManager.getInstance().post;
		}

		public static SocketConnector getInstance()
		{
			if (instance == null)
			{
				instance = new SocketConnector();
			}
			return instance;
		}

		public bool connected { get { return socket != null && socket.Connected; } }
		public bool connecting { get; private set; }
		public string ip { get; private set; }
		public int port { get; private set; }

		public void connect(string ip, int port)
		{
			// A call while a connection is pending or open is ignored; call close first to connect
			// again.
			if (connecting || connected) return;
			this.ip = ip;
			this.port = port;
			connecting = true;
			Debug.Log(string.Format("正在创建连接...ip:{0}  port:{1}", ip, port));
			// The field is assigned before the thread starts so that receive can tell whether its
			// socket is still the current one.
			Socket s = socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			new Thread(() => receive(s)) { IsBackground = true }.Start();
		}

		private void receive(Socket s)
		{
			try
			{
				s.Connect(ip, port);
			}
			catch (Exception)
			{
				s.Close();
				// Only the current socket reports the failure, so a socket already dropped by
				// close stays silent.
				if (socket == s) { connecting = false; events.Enqueue(false); }
				return;
			}
			connecting = false;
			events.Enqueue(true);
			byte[] header = new byte[HEADER_SIZE];
			object end = false;     // 服务端断开为连接事件false
			try
			{
				while (read(s, header))
				{
					// Example: header bytes 0x00 0x10 0x03 0xE9 give a body length of 16 and
					// command 1001.
					int cmd = header[2] << 8 | header[3];
					byte[] body = new byte[header[0] << 8 | header[1]];
					if (!read(s, body)) break;
					object data = null;
					try
					{
						// A decoding failure is logged, and the notification still goes out with
						// null data, so listeners for that command still see the reply.
						data = ProtoMeditor.translate(cmd, body);
					}
					catch (Exception err)
					{
						Debug.LogError("cmd:" + cmd + "\n" + err.Message);
					}
					object clientData;
					clientDatas.TryRemove(cmd, out clientData);
					if (socketNotificationHandler != null) socketNotificationHandler(new Notification(cmd.ToString(), data, cmd, clientData));
				}
			}
			catch (Exception err)
			{
				// 连接已断开(如被重置)仍报告为断开,否则为异常事件
				if (s.Connected) end = err;
			}
			s.Close();
			// When the server closes the stream, read returns false and a false connection event
			// is reported. A socket already replaced by close reports nothing.
			if (socket == s) events.Enqueue(end);
		}

		private static bool read(Socket s, byte[] buff)
		{
			for (int n = 0; n < buff.Length; )
			{
				int r = s.Receive(buff, n, buff.Length - n, SocketFlags.None);
				// A zero-byte receive means the peer closed the stream, which ends the read loop
				// in receive.
				if (r == 0) return false;
				n += r;
			}
			return true;
		}

		/// <summary>
		/// 发送协议包,clientData随该协议号的下一个返回通知带回
		/// </summary>
		public void send(int cmd, byte[] data, object clientData = null)
		{
			if (!connected)
			{
				// Sending while disconnected is reported as a disconnect event rather than an
				// exception.
				events.Enqueue(false);
				return;
			}
			int len = data != null ? data.Length : 0;
			byte[] bytes = new byte[HEADER_SIZE + len];
			// Only the low 16 bits of length and command are written, high byte first; for
			// example, len 300 gives bytes 0x01 0x2C.
			bytes[0] = (byte)(len >> 8);
			bytes[1] = (byte)len;
			bytes[2] = (byte)(cmd >> 8);
			bytes[3] = (byte)cmd;
			if (len > 0) data.CopyTo(bytes, HEADER_SIZE);
			// The clientData is stored before Send, so a fast reply cannot arrive before it is
			// registered.
			clientDatas[cmd] = clientData;
			try
			{
				socket.Send(bytes);
			}
			catch (Exception err)
			{
				events.Enqueue(err);
			}
		}

		/// <summary>
		/// 主线程调用(NotificationManager.update),回调连接与异常事件
		/// </summary>
		public void update()
		{
			object e;
			// Bool entries are dropped when socketConnectedHandler is null, while exceptions
			// without a handler are logged.
			while (events.TryDequeue(out e))
			{
				if (e is Exception)
				{
					if (socketExceptionHandler != null) socketExceptionHandler((Exception)e);
					else Debug.LogError(e);
				}
				else if (socketConnectedHandler != null)
				{
					socketConnectedHandler((bool)e);
				}
			}
		}

		/// <summary>
		/// 主动断开连接
		/// </summary>
		public void close()
		{
			Socket s = socket;
			// Clearing the field first makes the receive thread treat its socket as stale and skip
			// its disconnect event.
			socket = null;
			connecting = false;
			if (s != null) s.Close();
		}
	}
}
