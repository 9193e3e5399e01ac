/*
 * Keeps one TCP link to a hit-test server, framing each message as a 3-byte header (a two-byte
 * big-endian body length, then one command byte) followed by a UTF-8 JSON body. Socket callbacks
 * run on thread-pool threads and never invoke handlers directly; they enqueue PackData items,
 * including the synthetic ON_CONNECT and ON_EXCEPTION events. update must be called each frame on
 * the main thread to drain that queue and dispatch to the handlers and message methods. The read
 * cycle runs connect, then header, then body, then parseMessage, which resets the counters and
 * posts the next header read. update also closes the socket after 10 seconds without a login,
 * heartbeat or hit reply.
 */
using System;
using UnityEngine;
using System.Net.Sockets;
using System.Net;
using common;
using System.Collections;

public class TcpHitTestConnection
{
  
    private Socket socket;
    /// <summary>
    /// Receive buffer: bytes 0-2 hold the current header, and the body is read in right after it at
    /// offset HEADER_SIZE; it grows when a header announces a larger body and never shrinks.
    /// </summary>
    private byte[] bytes;
    private const int HEADER_SIZE = 3;        // 包头所占字节
    private const int HEADER_SIZE_TOS = 3;    // 发送数据包头所占字节
    /// <summary>
    /// PackData items waiting for update; cmd is either a server command number or
    /// ON_CONNECT/ON_EXCEPTION.
    /// </summary>
    private Queue packs;
    private int bodySize;                   // 解析body长度
    /// <summary>
    /// Counts the bytes of the current packet received so far, header included, and doubles as the
    /// write offset for the next partial read.
    /// </summary>
    private int buffSize;                   // 接收buff的长度
    private int cmd;
    /// <summary>
    /// Largest body that fits in bytes after the header, e.g. 2045 for the initial 2048-byte
    /// buffer.
    /// </summary>
    private int maxBodySize;
    /// <summary>
    /// When false, parseMessage still reads whole packets so it stays aligned with the stream, but
    /// discards them.
    /// </summary>
    private bool receiveEnable = true;
    private static TcpHitTestConnection connection;

    public TcpHitTestConnection()
    {
        bytes = new byte[2048];
        maxBodySize = bytes.Length - HEADER_SIZE;
        packs = Queue.Synchronized(new Queue()); // 接收回调在线程池线程入队,update在主线程出队
    }

    /// <summary>
    /// Lazily creates one shared instance on the first call; the constructor stays public, so other
    /// code can still build separate connections.
    /// </summary>
    public static TcpHitTestConnection getInstance()
    {
        if (connection == null)
        {
            connection = new TcpHitTestConnection();
        }
        return connection;
    }
     

    public SocketConnectHandler socketConnectedHandler;
    public SocketExceptionHandler socketExceptionHandler;

    public delegate void TcpHitTestCall(m_hit_toc hit);
    public TcpHitTestCall onHitTest;

    public delegate void TcpLogin();
    public TcpLogin onLogin;

    public HitTestMsgCall onMsgCall;


    public bool connected
    {
        get
        {
            return socket != null && socket.Connected;
        }
    }

    public bool connecting { get; private set; }
    public string ip { get; private set; }      // 连接ip
    public int port { get; private set; }       // 端口
    /// <summary>
    /// Time.time of the last reply to command 1, 2 or 3; update compares against it for the
    /// 10-second silence timeout.
    /// </summary>
    private float latestRespondTime;
    private bool pauseState;

    /// <summary>
    /// Negative so they cannot clash with server command numbers, which the header carries as one
    /// unsigned byte.
    /// </summary>
    public const int ON_CONNECT = -1;           // 连接事件
    private const int ON_EXCEPTION = -2;        // 异常事件


    public void reconnect()
    {
        // Does nothing until connect has stored an address at least once.
        if (ip == null) return;
        if (connecting || connected) return;

        connect(ip, port);
    }

    public void connect(string ip, int port)
    {
        // A socket is created on the first call and again after close has set it to null.
        if (socket == null)
        {
			socket = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
		}

        if (connecting)
        {
            Debug.Log("正在连接中，请稍后.");
            return;
        }

        if (connected)
        {
            return;
        }
        // Stored before the attempt so reconnect can retry the same endpoint even if this attempt
        // fails.
        this.ip = ip;
        this.port = port;

        connecting = true;

        Debug.Log(string.Format("正在创建连接...ip:{0}  port:{1}", ip, port));

        // A malformed ip makes IPAddress.Parse throw here; the failure is then queued as
        // ON_CONNECT false, or logged when no handler is set.
        try
        {
            IPEndPoint address = new IPEndPoint(IPAddress.Parse(ip), port);
            socket.BeginConnect(address, new AsyncCallback(this.connectCallback), null);
          
        }catch (Exception e)
        {
            connecting = false;
            if(socketConnectedHandler != null)
            {
                addPack(ON_CONNECT, false);
            }
            else
            {
                Debug.LogError(e.Message);
            }
        }
}

    private void connectCallback(IAsyncResult asyncResult)
    {
        // Cleared before EndConnect so that connecting ends up false after a failure as well as
        // after a success.
        connecting = false;

        try
        {
            socket.EndConnect(asyncResult);
			// Starts the read cycle at offset 0, relying on buffSize being 0 as left by the
			// constructor or by close.
			socket.BeginReceive (bytes, 0, HEADER_SIZE, SocketFlags.None, new AsyncCallback (this.receiveHeaderCallback), null); 

            Debug.Log("连接成功.");

            if(socketConnectedHandler != null)
            {
                addPack(ON_CONNECT, true);
            }
        }     
        catch (Exception err)
        {
            if (socketConnectedHandler != null)
            {
                addPack(ON_CONNECT, false);
            }
            else
            {
                Debug.LogError(err);
            }
        }
    }

    /// <summary>
    /// Reads until HEADER_SIZE bytes are present, then decodes the length and command. A bodyless
    /// packet goes straight to parseMessage; otherwise the body read is posted.
    /// </summary>
    private void receiveHeaderCallback(IAsyncResult asyncResult)
    {
        int readByte;
        try { readByte = this.socket.EndReceive(asyncResult); } catch (Exception) { return; } // close()后的回调
        this.buffSize += readByte;

        // 判断连接是否断开
        if (readByte == 0)
        {
            // A zero-byte read means the peer closed the link; no further read is posted, so the
            // read loop ends and the loss is left to the 10-second silence check in update.
            return;
        }

        try
        {
            if (buffSize < HEADER_SIZE)
            {
                // A partial header read continues at offset buffSize for the missing bytes; e.g.
                // after 1 byte it asks for 2 more at offset 1.
                this.socket.BeginReceive(this.bytes, buffSize, HEADER_SIZE - buffSize, SocketFlags.None, new AsyncCallback(this.receiveHeaderCallback), null); 
            }
            else
            {                
                // Swaps the two length bytes so that BitConverter on a little-endian host reads
                // them as big-endian: a header of 01 2C 03 gives bodySize 300 and cmd 3.
                byte[] buff = new byte[2];
                buff[0] = bytes[1];
                buff[1] = bytes[0];
                this.bodySize = BitConverter.ToUInt16(buff, 0);
                this.cmd = bytes[2];

                // 判断是否接受完整的协议包头
                if (this.bodySize == 0)
                {
                    parseMessage(); 
                }
                else
                {
                    if (this.bodySize > this.maxBodySize)
                    {
                        // Doubles from the current size until the whole packet fits, capped at
                        // 65538 bytes (the largest 16-bit length plus the header); e.g. bodySize
                        // 5000 goes 4096, then 8192, leaving maxBodySize 8189.
                        int size = bytes.Length * 2;
                        while(size < (bodySize + HEADER_SIZE) &&  size < 65535 + HEADER_SIZE)
                        {
                            size = Mathf.Min(65535 + HEADER_SIZE, size * 2);
                        }
                        byte[] newBytes = new byte[size];
                        // Copies the old contents so the header already read stays at the start.
                        bytes.CopyTo(newBytes,0);

                        bytes = newBytes;
                        maxBodySize = size - HEADER_SIZE;
                    }

                    // The body lands right after the header so parseMessage can copy it out from
                    // offset HEADER_SIZE.
                    this.socket.BeginReceive(this.bytes, HEADER_SIZE, this.bodySize, SocketFlags.None, new AsyncCallback(this.receiveBodyCallback), null); 
                }
            }
        }
        catch (Exception err)
        {
            // While not connected, a failure here is reported as a lost connection rather than as
            // an exception.
            if (!connected && socketConnectedHandler != null)
            {
                addPack(ON_CONNECT, false);
                return;
            }

            if(socketExceptionHandler != null)
            {
                addPack(ON_EXCEPTION, err);
            }
            else
            {
                Debug.LogError(err);
            }
        }
    }

    private void receiveBodyCallback(IAsyncResult asyncResult)
    {
        int readByte;
        try { readByte = this.socket.EndReceive(asyncResult); } catch (Exception) { return; } // close()后的回调

        // 判断连接是否断开
        if (readByte == 0)
        {
            return;
        }

        this.buffSize += readByte;

        try
        {
            // buffSize counts the header too, so the packet is complete at HEADER_SIZE + bodySize
            // bytes; a short read asks only for the remainder.
            if (buffSize < HEADER_SIZE + this.bodySize)
            {
                this.socket.BeginReceive(this.bytes, buffSize, HEADER_SIZE + bodySize - buffSize,
                    SocketFlags.None, new AsyncCallback(receiveBodyCallback), null); 
            }
            else
            {
                parseMessage();
            }

          

        }
        catch (Exception err)
        {
            if (!connected && socketConnectedHandler != null)
            {
                addPack(ON_CONNECT, false);
                return;
            }

            if(socketExceptionHandler != null)
            {
                addPack(ON_EXCEPTION, err);
            }
            else
            {
                Debug.LogError(err);
            }
        }
    }

    /// <summary>
    /// Copies the body out of the shared buffer before queuing it, because the next read, posted at
    /// the end of this method, reuses that buffer.
    /// </summary>
    private void parseMessage()
    {
        if (!receiveEnable)
        {
            this.bodySize = 0;
            this.buffSize = 0;
            this.socket.BeginReceive(this.bytes, 0, HEADER_SIZE, SocketFlags.None, new AsyncCallback(this.receiveHeaderCallback), null); 
            return;
        }

        byte[] bodyData = null;
        object obj = null;
        
        // A bodyless packet, or one whose JSON fails to decode, is still queued with null data, so
        // update still sees the command.
        if (bodySize > 0)
        {
            bodyData = new byte[bodySize];
            System.Buffer.BlockCopy(bytes, HEADER_SIZE, bodyData, 0, bodySize);

            try
            {
                obj = decode(cmd, bodyData);
            }
            catch (Exception err)
            {
                Debug.LogError("cmd:" + cmd + "\n" + err.Message);
            }
        }

        addPack(cmd, obj);

		// The counters are reset before the next header read; the buffer itself is reused.
		this.bodySize = 0;
		this.buffSize = 0;
		this.socket.BeginReceive(this.bytes, 0, HEADER_SIZE, SocketFlags.None, new AsyncCallback(this.receiveHeaderCallback), null); 
    }

    /// <summary>
    /// Frames data with the same header layout that the receive side parses; the length is cast to
    /// UInt16 and the command to a byte, so both must fit those ranges.
    /// </summary>
    public void send(int cmd, byte[] data)
    {
        if (this.socket == null) {
            return;
        }

        // Sending while disconnected is reported as a failed connection instead of throwing.
        if (!connected)
        {
            if(socketConnectedHandler != null)
            {
                addPack(ON_CONNECT, false);
            }
            return;
        }

        int len = data != null ? data.Length : 0;
        byte[] sBytes = new byte[len + HEADER_SIZE_TOS];

        byte[] lenBytes = BitConverter.GetBytes((UInt16)len);
        // On a little-endian host this makes the length big-endian, e.g. 300 becomes 01 2C.
        Array.Reverse(lenBytes);
        lenBytes.CopyTo(sBytes, 0);
        sBytes[2] = (byte)cmd;
        if(data != null && data.Length > 0)
            data.CopyTo(sBytes, HEADER_SIZE_TOS);

        try
        {
            this.socket.BeginSend(sBytes, 0, sBytes.Length, SocketFlags.None, new AsyncCallback(this.sendCallback), null);
        }
        catch (Exception err)
        {
            if (socketConnectedHandler != null)
            {
                addPack(ON_CONNECT, false);
                return;
            }

            if (socketExceptionHandler != null)
            {
                addPack(ON_EXCEPTION, err);
            }
            else
            {
                Debug.LogError(err);
            }
        }
    }

    private void sendCallback(IAsyncResult asyncResult)
    {
        try
        {
            this.socket.EndSend(asyncResult);
        }
        catch (Exception err)
        {
            if (socketConnectedHandler != null)
            {
                addPack(ON_CONNECT, false);
                return;
            }

            if (socketExceptionHandler != null)
            {
                addPack(ON_EXCEPTION, err);
            }
            else
            {
                Debug.LogError(err);
            }
        }
    }

    /// <summary>
    ///  主动断开连接
    /// </summary>
    public void close()
    {
        if (socket == null) return;

        Debug.Log("主动断开连接.");
        try
        {
            // Any pending receive callback then throws in EndReceive and returns quietly.
            socket.Close();
        }
        catch(Exception e)
        {
            Debug.Log(e);
        }
        connecting = false;
        // A null socket makes the next connect build a fresh one, and resetting the counters keeps
        // the new read cycle aligned at offset 0.
        socket = null;
        bodySize = 0;
        buffSize = 0;
    }

    /// <summary>
    /// 关闭接收
    /// </summary>
    public void shutdownReceive()
    {
        // Affects only packets parsed after this call; reading continues.
        this.receiveEnable = false;
    }

    public void clear()
    {
        if(packs.Count > 0)
        {
            packs.Clear();
        }
    }

    public void update()
    {
		int size = packs.Count;

        if(size == 0)
        {
            // Runs only on frames with an empty queue, and at most once per 10 seconds because it
            // resets the timer; e.g. a last reply at t=20 closes the link at t=30. Commands 1 to 3
            // refresh the timer; command 4 does not.
            if (Time.time - latestRespondTime >= 10.0f)
            {
                latestRespondTime = Time.time;
				if (connected) 
				{
					close ();
				}
                // This failure is reported directly rather than through the queue.
                if (!connecting && socketConnectedHandler != null) 
				{
					socketConnectedHandler (false);
				}
			}
            return;
        }

        // Handles only the count taken at entry, so packets queued by callbacks in the meantime
        // wait for the next frame.
        do
        {
            PackData pk = (PackData)packs.Dequeue();
            if(pk == null)
            {
                size = 0;
                packs.Clear();
                return;
            }
            --size;
            if(pk.cmd == ON_CONNECT)
            {
                // Called without a null check; ON_CONNECT and ON_EXCEPTION are queued only while
                // the matching handler is set.
                socketConnectedHandler((bool)pk.data);
                continue;
            }
            else if(pk.cmd == ON_EXCEPTION)
            {
                socketExceptionHandler((Exception)pk.data);
                continue;
            }
            
            switch (pk.cmd)
            {
                case 1:
                    latestRespondTime = Time.time;
                    LoginToc( (m_login_toc)pk.data );
                    break;
                case 2:
                    latestRespondTime = Time.time;
                    // A server heartbeat is answered with HeartbeatTos carrying the stored
                    // session.
                    HeartbeatTos();
                    break;
                case 3:
                    latestRespondTime = Time.time;
                    HitTestToc((m_hit_toc)pk.data);
                    break;
                case 4:
                    SetResolutionToc((m_resolution_toc)pk.data);
                    break;
            }
        } while (size > 0);
        
    }

    /// <summary>
    /// Only pausing has an effect here: it drops all queued packets, while resuming just stores the
    /// flag.
    /// </summary>
    public void pause(bool pauseState)
    {
        this.pauseState = pauseState;
        if (this.pauseState)
        {
            clear();
        }

    }

    private void addPack(int cmd, object data)
    {
        PackData pack = new PackData();
        pack.data = data;
		pack.cmd = cmd;
		packs.Enqueue (pack);
    }

    /// <summary>
    /// Set by LoginToc; heartbeat and resolution requests send whatever value it holds, which is
    /// null before any login.
    /// </summary>
    string Session;
    public void LoginTos(string name,string pass)
    {
        m_login_tos tos = new m_login_tos();
        // The name field carries the lowercased MD5Encrypt result of name@pass, not the plain
        // name.
        tos.name = StringUtils.MD5Encrypt(name + "@" + pass).ToLower();
        string str = JsonUtility.ToJson(tos);
        send(1, System.Text.Encoding.UTF8.GetBytes(str));
        if (onMsgCall != null) onMsgCall("请求登录:" + str);
    }
    public void LoginToc(m_login_toc toc)
    {
        Session = toc.session;
        if (onMsgCall != null) onMsgCall("登录成功,session:"+ toc.session);
        if (onLogin != null) onLogin();
    }

    public void HeartbeatTos()
    {
        m_heartbeat_tos tos = new m_heartbeat_tos();
        tos.session =Session;
        string str = JsonUtility.ToJson(tos);
        send(2, System.Text.Encoding.UTF8.GetBytes(str));
    }

    public void HitTestToc(m_hit_toc toc)
    {
        if (onHitTest != null) onHitTest(toc);
    }

    public void SetResolutionTos(int width,int height)
    {
        m_resolution_tos tos = new m_resolution_tos();
        tos.session = Session;
        tos.screenSize = new p_resolution();
        tos.screenSize.width = width;
        tos.screenSize.height = height;
        string str = JsonUtility.ToJson(tos);
        send(4, System.Text.Encoding.UTF8.GetBytes(str));
        if (onMsgCall != null) onMsgCall("设置分辨率:" + str);
    }

    public void SetResolutionToc(m_resolution_toc toc)
    {
        if (onMsgCall != null) onMsgCall("设置分辨率返回:" + toc.result);
    }

    /// <summary>
    /// Command numbers match the switch in update; an unknown command yields null, and update
    /// ignores that command.
    /// </summary>
    public object decode(int cmd,byte[] bytes)
    {
        string str = System.Text.Encoding.UTF8.GetString(bytes);
        switch (cmd)
        {
            case 1:
                return JsonUtility.FromJson<m_login_toc>(str);
            case 2:
                return JsonUtility.FromJson<m_heartbeat_toc>(str);
            case 3:
                return JsonUtility.FromJson<m_hit_toc>(str);
            case 4:
                return JsonUtility.FromJson<m_resolution_toc>(str);
        }
        return null;
    }

}
