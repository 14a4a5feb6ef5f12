using System.Net;
using System.Net.Sockets;

namespace MelneDex
{
	/// <summary>
	/// The state handed to UdpClient.BeginReceive: the server socket and the end point it receives on.
	/// </summary>
	public class UdpState
	{
		public UdpClient server;
		public IPEndPoint ipEndPoint;
	}
}
