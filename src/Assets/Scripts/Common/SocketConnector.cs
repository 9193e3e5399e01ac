using System;
using System.Collections.Concurrent;
using System.Net.Sockets;

namespace common
{
	public delegate void SocketConnectHandler(bool connected);
	public delegate void SocketExceptionHandler(Exception ex);
	public delegate void SocketNotificationHandler(Notification note);
}
