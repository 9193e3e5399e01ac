/*
 * Connects asynchronously to a network printer, sends raw bytes or GBK text, and reads the
 * printer's replies one byte at a time. The socket callbacks run off the main thread and only push
 * values into packs. update, called each frame, drains packs and raises onConnecting for the
 * ON_CONNECT marker or onReceive for each status byte.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

namespace common
{
	public delegate void OnPrinterConnecting();
	public delegate void OnPrinterReceive(PrinterSocketConnection sender, int cmd);

	/// <summary>
	/// 网络打印机连接:发送ESC/POS指令(PrinterCommand),打印机回的每个状态字节在update()中经onReceive报告
	/// </summary>
	public class PrinterSocketConnection
	{
		/// <summary>
		/// -1 cannot clash with a status byte, whose values range from 0 to 255.
		/// </summary>
		private const int ON_CONNECT = -1;          // 连接成功事件
		private Socket socket;
		private byte[] bytes = new byte[1];         // 打印机每次回一个状态字节
		/// <summary>
		/// Filled by the socket callbacks and drained by update.
		/// </summary>
		private ConcurrentQueue<int> packs = new ConcurrentQueue<int>();

		public OnPrinterConnecting onConnecting;
		public OnPrinterReceive onReceive;

		public bool connected { get { return socket != null && socket.Connected; } }
		public string ip { get; private set; }
		public int port { get; private set; }

		static PrinterSocketConnection()
		{
			// Registers code-page encodings so that GetEncoding("GBK") in print works on runtimes
			// that ship only the basic encodings.
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}

		public void connect(string ip, int port)
		{
			if (connected) return;
			this.ip = ip;
			this.port = port;
			close(); // 重试连接时先关闭上次失败的套接字
			socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			try
			{
				socket.BeginConnect(new IPEndPoint(IPAddress.Parse(ip), port), new AsyncCallback(connectCallback), socket);
			}
			catch (Exception e)
			{
				// An invalid IP string fails here in Parse and is only logged, so connected stays
				// false.
				Debug.LogError(e.Message);
			}
		}

		private void connectCallback(IAsyncResult asyncResult)
		{
			Socket s = (Socket)asyncResult.AsyncState;
			try
			{
				s.EndConnect(asyncResult);
				packs.Enqueue(ON_CONNECT);
				s.BeginReceive(bytes, 0, 1, SocketFlags.None, new AsyncCallback(receiveCallback), s);
			}
			catch (Exception err)
			{
				// A failed connection is only logged; nothing is queued, so onConnecting simply
				// never fires.
				Debug.Log("打印机连接失败:" + err.Message);
			}
		}

		private void receiveCallback(IAsyncResult asyncResult)
		{
			Socket s = (Socket)asyncResult.AsyncState;
			try
			{
				if (s.EndReceive(asyncResult) == 0)
				{
					s.Close(); // 打印机关闭了连接:connected随之为false,可再次connect
					return;
				}
				// The byte is copied into the queue before the next receive reuses the same
				// one-byte buffer.
				packs.Enqueue(bytes[0]);
				s.BeginReceive(bytes, 0, 1, SocketFlags.None, new AsyncCallback(receiveCallback), s);
			}
			catch (Exception err)
			{
				Debug.Log("打印机连接断开:" + err.Message);
				s.Close();
			}
		}

		public void send(byte[] data)
		{
			// Data sent while disconnected is dropped silently.
			if (!connected) return;
			try
			{
				socket.Send(data);
			}
			catch (Exception err)
			{
				Debug.LogError(err);
			}
		}

		/// <summary>
		/// 打印一行文字(GBK编码)并换行
		/// </summary>
		public void print(string text)
		{
			// The text and the line break go out as two separate sends.
			send(Encoding.GetEncoding("GBK").GetBytes(text));
			send(PrinterCommand.getInstance().commandEnter);
		}

		public void close()
		{
			if (socket == null) return;
			socket.Close();
			socket = null;
		}

		/// <summary>
		/// 每帧调用,在主线程派发连接和打印机状态
		/// </summary>
		public void update()
		{
			int cmd;
			while (packs.TryDequeue(out cmd))
			{
				if (cmd == ON_CONNECT)
				{
					if (onConnecting != null) onConnecting();
				}
				else if (onReceive != null)
				{
					onReceive(this, cmd);
				}
			}
		}
	}
}
