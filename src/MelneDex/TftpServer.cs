/*
 * Serves files over TFTP on UDP port 69, handling only read requests and sending one file at a
 * time in 512-byte blocks. Start binds the socket and begins an asynchronous receive, and
 * ReceiveCallback decodes each packet. A read request opens a stream through the GetFileStream
 * delegate, which must be set beforehand. Each acknowledgement of the current block sends the next
 * one, and a one-second timer resends the last block until it is acknowledged or ten retries are
 * spent. The socket, timer, retry count and last datagram are static and guarded by one static
 * lock, while the stream and block number belong to the instance.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Timers;
using System.Net.NetworkInformation;

namespace MelneDex
{
	public class TftpServer
	{
		private enum Opcodes
		{
			TftpRrq = 1,
			TftpWrq,
			TftpData,
			TftpAck,
			TftpError,
			TftpOack
		}

		/// <summary>
		/// Holds a copy of the last data packet sent, so the timer can resend it unchanged.
		/// </summary>
		private struct TftpDatagram
		{
			public byte[] buffer;
			public int length;
			public IPEndPoint ipEndPoint;
		}

		private static readonly object locker = new object();
		
		/// <summary>
		/// Throws when any local UDP listener already uses port 69, found by scanning the system's
		/// active listeners. Nothing is bound here.
		/// </summary>
		public TftpServer()
		{
			bool portAvailable = true;

			IPGlobalProperties ipProp = IPGlobalProperties.GetIPGlobalProperties();
			IPEndPoint[] udpEndPoints = ipProp.GetActiveUdpListeners();
			foreach (IPEndPoint endPoint in udpEndPoints)
			{
				if (endPoint.Port == SERVER_PORT)
				{
					portAvailable = false;
					break;
				}
			}

			if (!portAvailable)
			{
				throw new Exception("Another tftp server already started...");
			}
		}

		/// <summary>
		/// A call while Running is ignored. Otherwise Initialize creates a fresh socket, and the
		/// receive handle is stored for ReceiveHandle.
		/// </summary>
		public void Start()
		{
			if (Running)
				return;

			Initialize();
			Running = true;
			receiveHandle = server.BeginReceive(ReceiveCallback, udpState);
		}

		/// <summary>
		/// Afterwards the pending receive completes, and ReceiveCallback closes any open stream and
		/// clears Running.
		/// </summary>
		public static void RequestStop()
		{
			lock (locker)
			{
				_shouldStop = true;
				resendTimer.Stop();
				server.Close();
			}
		}

		#region Initialization

		private void Initialize()
		{
			_shouldStop = false;

			// The socket listens on port 69 on every local address.
			IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Any, TftpServer.SERVER_PORT);
			server = new UdpClient(ipEndPoint);
			udpState = new UdpState();
			udpState.ipEndPoint = ipEndPoint;
			udpState.server = server;

			resendTimer.Enabled = false;
			resendTimer.AutoReset = true;
			// Removing the previous handler first keeps a restarted server from attaching a second
			// one. On the first start the field is null, so the removal does nothing.
			resendTimer.Elapsed -= resendHandler;
			resendHandler = new ElapsedEventHandler(resendTimer_Elapsed);
			resendTimer.Elapsed += resendHandler;
		}

		#endregion

		#region Udp Async

		private const int SERVER_PORT = 69;
		private const int MAX_PACKET_RESEND_RETRIES = 10;
		
		/// <summary>
		/// These constants are lower-case, like the mode text that HandleReadrequest lower-cases
		/// before passing it to GetFileStream.
		/// </summary>
		public const string REQUEST_MODE_NETASCII = "netascii";
		public const string REQUEST_MODE_OCTET = "octet";
		public const string REQUEST_MODE_MAIL = "mail";

		private static bool __initialized;
		private static bool __running;
		/// <summary>
		/// Block number of the data packet awaiting acknowledgement. It can count past 65535, but
		/// packets carry only its low 16 bits.
		/// </summary>
		private int currentBlock = 1;
		private static IAsyncResult receiveHandle;
		
		private static UdpClient server;
		private UdpState udpState;

		private Stream currentReadStream = null;
		private BinaryReader binaryReader;
		/// <summary>
		/// Size of the last data packet including its 4-byte header; 516 means a full block, so
		/// more data may follow.
		/// </summary>
		private int lastBlockLength;

		/// <summary>
		/// The timer fires one second after each send. The handler stops it on entry, and the next
		/// send restarts it.
		/// </summary>
		private static Timer resendTimer = new Timer(1000);
		private static ElapsedEventHandler resendHandler;
		/// <summary>
		/// Counts the resends made for the current block. It resets when the block's ACK arrives or
		/// when retries give up.
		/// </summary>
		private static int resendCounter = 0;
		private static TftpDatagram datagram = new TftpDatagram();
		private static volatile bool _shouldStop;

		/// <summary>
		/// Returns the stream for a requested file name and lower-cased mode; returning null
		/// rejects the request with a Failed status.
		/// </summary>
		public delegate Stream GetFileStreamDelegate(string filename, string mode);
		public GetFileStreamDelegate GetFileStream;

		public static bool Initialized
		{
			get { return __initialized; }
			set { __initialized = value; }
		}

		private static bool Running
		{
			get { return __running; }
			set { __running = value; }
		}

		public static IAsyncResult ReceiveHandle
		{
			get { return receiveHandle; }
		}

		/// <summary>
		/// While a transfer is open, this resends the stored datagram up to ten times, one second
		/// apart. The expiry after the tenth resend closes the stream and reports failure. It runs
		/// on a timer thread, so it takes the shared lock.
		/// </summary>
		private void resendTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			lock (locker)
			{
				resendTimer.Stop();
				if (currentReadStream == null)
				{
					return;
				}
				if (resendCounter < MAX_PACKET_RESEND_RETRIES)
				{
					ReSendStream(datagram);
					resendCounter++;
				}
				else
				{
					resendCounter = 0;
					binaryReader.Close();
					currentReadStream.Close();
					currentReadStream = null;
					OnTftpDownloadComplete(new TftpDownloadStatusEventArgs(StatusMode.Failed, string.Format("Download failed!")));
				}
			}
		}

		private void ReceiveCallback(IAsyncResult ar)
		{
			lock (locker)
			{
				if (Running)
				{
					try
					{
						UdpClient server = ((UdpState)(ar.AsyncState)).server;
						IPEndPoint packetIpEndPoint = ((UdpState)(ar.AsyncState)).ipEndPoint;
						Byte[] receivedBytes = server.EndReceive(ar, ref packetIpEndPoint);

						if (!_shouldStop)
						{
							// TFTP fields are big-endian, so bytes 0x00 0x04 give opcode 4, an
							// ACK. Bytes 2-3 hold an ACK's block number or an ERROR's code.
							Opcodes opCode = (Opcodes)((receivedBytes[0] * 256) + (receivedBytes[1]));
							int packetField = (receivedBytes[2] * 256) + (receivedBytes[3]);

							switch (opCode)
							{
								case Opcodes.TftpRrq:
									HandleReadrequest(receivedBytes, packetIpEndPoint);
									break;
								case Opcodes.TftpAck:
									// Only an ACK for the current block, compared on its low 16
									// bits, moves the transfer on; for block 65537 the expected
									// field is 1. Duplicate and stale ACKs are dropped, and the
									// timer resends instead.
									if (packetField == (currentBlock & 0xFFFF))
									{
										currentBlock++;
										HandleAckResponse(packetIpEndPoint);
									}
									break;
								case Opcodes.TftpError:
									HandleErrorResponse(receivedBytes);
									break;
								default:
									break;
							}
						}
					}
					catch (Exception)
					{
					}

					// Errors above, such as a packet shorter than four bytes, are dropped without
					// a status event. The next receive is still started, so one bad packet does
					// not end the server.
					if (!_shouldStop)
					{
						try
						{
							receiveHandle = server.BeginReceive(ReceiveCallback, udpState);
						}
						catch (SocketException) { }
					}
					else
					{
						server.Close();
						Running = false;
						if (currentReadStream != null)
						{
							binaryReader.Close();
							currentReadStream.Close();
							currentReadStream = null;
						}
					}
				}
			}
		}

		private void HandleReadrequest(Byte[] data, IPEndPoint endPoint)
		{
			ASCIIEncoding asciiEncoding = new ASCIIEncoding();
			char[] charArray = "\0".ToCharArray();
			// A read request is laid out as opcode, file name, NUL, mode, NUL. Splitting from byte
			// 2 at NUL into at most three parts yields the name and mode first. With no NUL after
			// the name, fileAndMode[1] throws and the packet is dropped.
			string[] fileAndMode = asciiEncoding.GetString(data, 2, data.Length - 2).Split(charArray, 3);
			String fileToBeDownloaded = fileAndMode[0];

			String requestMode = fileAndMode[1].ToLower();

			Stream stream = GetFileStream(fileToBeDownloaded,requestMode);
			
			if (stream != null)
			{
				OnTftpDownloadStart(new TftpDownloadStartEventArgs((int)stream.Length));
				OnTftpDownloadStatus(new TftpDownloadStatusEventArgs(StatusMode.Info,
					string.Format("{0} ({1} bytes) downloading...", fileToBeDownloaded, stream.Length)));

				// A new read request replaces any transfer in progress: the old stream is closed
				// and the block count restarts at 1.
				if (currentReadStream != null)
				{
					currentReadStream.Close();
				}

				currentReadStream = stream;

				binaryReader = new BinaryReader(currentReadStream);

				currentBlock = 1;
				SendStream(endPoint, currentBlock);
			}
			else
			{
				OnTftpDownloadStatus(new TftpDownloadStatusEventArgs(StatusMode.Failed, "Could not open requested file!"));
			}
		}

		private void HandleAckResponse(IPEndPoint endPoint)
		{
			resendTimer.Stop();
			resendCounter = 0;

			if (currentReadStream != null)
			{
				// A packet shorter than a full block, even one with no data, ends a TFTP transfer.
				// For a 1024-byte file, blocks 1 and 2 are full and block 3 carries only the
				// header, so the ACK of block 3 completes the download.
				if (lastBlockLength == 4 + 512)
				{
					SendStream(endPoint, currentBlock);
				}
				else
				{
					binaryReader.Close();
					currentReadStream.Close();
					currentReadStream = null;
					OnTftpDownloadComplete(new TftpDownloadStatusEventArgs(StatusMode.Success, 
						"Download complete @ " + DateTime.Now));
				}
			}
		}

		/// <summary>
		/// Parses the error packet but does not act on it. The resend timer keeps running, so the
		/// current block is resent until it is acknowledged or the retries run out.
		/// </summary>
		private void HandleErrorResponse(Byte[] data)
		{
			string ended = "\0";
			char[] charArray = ended.ToCharArray();
			int packetField = (Int16)((data[2] * 256) + (data[3]));
			string[] errorData = Encoding.ASCII.GetString(data, 2, data.Length - 2).Split(charArray, 3);
			String errString = errorData[0];
		}

		private void SendStream(IPEndPoint endpoint, int blockNumber)
		{
			// Blocks are numbered from 1, so block 3 starts at byte 1024.
			int position = (blockNumber - 1) * 512;
			currentReadStream.Seek(position, SeekOrigin.Begin);

			byte[] dataToBeSent = new byte[4 + 512];
			dataToBeSent[0] = 0;
			dataToBeSent[1] = (byte)Opcodes.TftpData;
			// The block number is written big-endian and truncated to 16 bits, which matches the
			// ACK comparison in ReceiveCallback.
			dataToBeSent[2] = (byte)((blockNumber & 0xFF00) / 256);
			dataToBeSent[3] = (byte)(blockNumber & 0xFF);

			// HandleAckResponse uses this count plus the header to decide whether another block
			// follows.
			lastBlockLength = binaryReader.Read(dataToBeSent, 4, 512);
			lastBlockLength += 4;

			datagram.buffer = dataToBeSent;
			datagram.length = lastBlockLength;
			datagram.ipEndPoint = endpoint;

			// The event reports the byte offset where this block starts.
			OnTftpDownloading(new TftpDownloadingEventArgs(position));

			server.Send(dataToBeSent, lastBlockLength, endpoint);
			// Starting the timer after the send begins the one-second wait for this block's ACK.
			resendTimer.Start();
		}

		private static void ReSendStream(TftpDatagram datagram)
		{
			server.Send(datagram.buffer, datagram.length, datagram.ipEndPoint);
			resendTimer.Start();
		}

		#endregion

		#region Events

		public delegate void TftpDownloadStartEventHandler
			(object sender, TftpDownloadStartEventArgs args);
		public delegate void TftpDownloadStatusEventHandler
			(object sender, TftpDownloadStatusEventArgs args);
		public delegate void TftpDownloadCompleteEventHandler
			(object sender, TftpDownloadStatusEventArgs args);
		public delegate void TftpDownloadingEventHandler
			(object sender, TftpDownloadingEventArgs args);
		
		public event TftpDownloadStartEventHandler TftpDownloadStart;
		public event TftpDownloadCompleteEventHandler TftpDownloadComplete;
		public event TftpDownloadingEventHandler TftpDownloading;
		public event TftpDownloadStatusEventHandler TftpDownloadStatus;
		public event EventHandler TftpDownloadStop;

		protected virtual void OnTftpDownloadStart(TftpDownloadStartEventArgs args)
		{
			if (TftpDownloadStart != null)
				TftpDownloadStart(this, args);
		}

		protected virtual void OnTftpDownloadStop()
		{
			OnTftpDownloadStop(new EventArgs());
		}

		protected virtual void OnTftpDownloadComplete(TftpDownloadStatusEventArgs args)
		{
			if (TftpDownloadComplete != null)
				TftpDownloadComplete(this, args);
		}

		protected virtual void OnTftpDownloadStop(EventArgs args)
		{
			if (TftpDownloadStop != null)
				TftpDownloadStop(this, args);
		}

		protected virtual void OnTftpDownloading(TftpDownloadingEventArgs args)
		{
			if (TftpDownloading != null)
				TftpDownloading(this, args);
		}

		public virtual void OnTftpDownloadStatus(TftpDownloadStatusEventArgs args)
		{
			if (TftpDownloadStatus != null)
				TftpDownloadStatus(this, args);
		}

		#endregion
	}

	public class TftpDownloadStatusEventArgs : EventArgs
	{
		public String	statusMsg;	// The status text
		public StatusMode status;	// success, info or failed

		public TftpDownloadStatusEventArgs(StatusMode status, string statusMsg)
		{
			this.status = status;
			this.statusMsg = statusMsg;
		}
	}

	public class TftpDownloadStartEventArgs : EventArgs
	{
		/// <summary>
		/// Holds the requested stream's length, cast to int.
		/// </summary>
		public int fwSize;

		public TftpDownloadStartEventArgs(int fwSize)
		{
			this.fwSize = fwSize;
		}
	}

	public class TftpDownloadingEventArgs : EventArgs
	{
		/// <summary>
		/// Holds the byte offset of the block being sent, as passed by SendStream.
		/// </summary>
		public int stepSize;

		public TftpDownloadingEventArgs(int stepSize)
		{
			this.stepSize = stepSize;
		}
	}
}
