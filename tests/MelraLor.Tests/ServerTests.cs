/*
 * Tests the loader's BOOTP and TFTP servers inside the test process, with the test playing the
 * device over UDP on the loopback address. Each test starts a server and collects its status
 * events in a concurrent queue, which the test thread reads while polling. It then sends
 * hand-built packets and checks the replies byte by byte. Both servers are stopped in a finally
 * block; the BOOTP test also waits until its server reports it has stopped.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MelneDex;
using Xunit;
using static MelraLor.Tests.TestSupport;

namespace MelraLor.Tests
{
    /// <summary>The loader's BOOTP and TFTP servers in this process, on 127.0.0.1.</summary>
    public class ServerTests
    {
        private static byte[] BootRequest(char bootloader)
        {
            // Fields follow the BOOTP layout: op 1 (request) at byte 0, a transaction id at bytes
            // 4–7 with marker bytes at its ends, and the server-name field at offset 44, holding
            // "stellaris", a NUL and the bootloader character.
            byte[] request = new byte[300];
            request[0] = 1;
            request[4] = 0x5A;
            request[7] = 0xA5;
            Encoding.ASCII.GetBytes("stellaris\0" + bootloader).CopyTo(request, 44);
            return request;
        }

        [Fact]
        public void BootPRepliesWithFileAndServerOnlyToAnAllowedBootloader()
        {
            BootPServer server = new BootPServer("127.0.0.1", "127.0.0.1");
            // Going by the replies below, a bootloader '1' is refused and '2' is answered under
            // these limits.
            BootPServer.SetBLLimit(2, 2);
            ConcurrentQueue<string> status = new ConcurrentQueue<string>();
            server.BootPStatus += (sender, args) => status.Enqueue(args.statusMsg);
            server.Start("fs.bin\0");
            // The device listens on 68, the BOOTP client port, and the replies are read from this
            // socket.
            using (UdpClient device = new UdpClient(new IPEndPoint(IPAddress.Any, 68)))
            {
                device.Client.ReceiveTimeout = 2000;
                IPEndPoint from = null;
                try
                {
                    // A bootloader whose version can't be read is answered, and the limits stay for the next ones.
                    device.Send(BootRequest('x'), 300, new IPEndPoint(IPAddress.Loopback, 67));
                    Assert.Equal(2, device.Receive(ref from)[0]);

                    device.Send(BootRequest('1'), 300, new IPEndPoint(IPAddress.Loopback, 67));
                    // A refused request gets no reply, so Receive fails with SocketException after
                    // the 2000 ms timeout; the only status raised is the warning.
                    Assert.Throws<SocketException>(() => device.Receive(ref from));
                    Assert.Equal(new[] { "Warning! Incompatible firmware version" }, status);

                    device.Send(BootRequest('2'), 300, new IPEndPoint(IPAddress.Loopback, 67));
                    byte[] reply = device.Receive(ref from);

                    Assert.Equal(2, reply[0]);
                    // The reply echoes the request's transaction id.
                    Assert.Equal(new byte[] { 0x5A, 0, 0, 0xA5 }, new[] { reply[4], reply[5], reply[6], reply[7] });
                    // Bytes 20–23 are the server-address field, carrying the address given to the
                    // constructor.
                    Assert.Equal(new byte[] { 127, 0, 0, 1 }, new[] { reply[20], reply[21], reply[22], reply[23] });
                    // The file field at offset 108 holds the name passed to Start, followed by NUL
                    // padding.
                    Assert.Equal("fs.bin\0\0", Encoding.ASCII.GetString(reply, 108, 8));
                }
                finally
                {
                    BootPServer.RequestStop();
                    // Port 67 is fixed, so the server must be fully stopped before another test
                    // can bind it.
                    WaitFor(() => !BootPServer.Running, 5000);
                }
            }
        }

        [Fact]
        public void TftpEndsAFullLastBlockWithAnEmptyOneCountsPastBlock32767AndRefusesUnknownFiles()
        {
            // Exactly two full 512-byte blocks, so the transfer needs a third, empty block to mark
            // its end.
            byte[] image = Image(2 * 512, 8);
            TftpServer server = new TftpServer();
            // big.bin is 32768 × 512 + 1 bytes: 32768 full blocks plus a 1-byte block, number
            // 32769.
            server.GetFileStream = (name, mode) => name == "fs.bin" ? new MemoryStream(image)
                : name == "big.bin" ? new MemoryStream(new byte[32768 * 512 + 1]) : null;
            ConcurrentQueue<string> status = new ConcurrentQueue<string>();
            server.TftpDownloadStatus += (sender, args) => status.Enqueue(args.statusMsg);
            server.TftpDownloadComplete += (sender, args) => status.Enqueue(args.status.ToString());
            server.Start();
            using (UdpClient device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                device.Client.ReceiveTimeout = 2000;
                IPEndPoint from = null;
                try
                {
                    // Read request: opcode 1, then the file name and the mode "octet".
                    device.Send(Encoding.ASCII.GetBytes("\0\u0001nothing.bin\0octet\0"), 19, new IPEndPoint(IPAddress.Loopback, 69));
                    Assert.True(WaitFor(() => status.Contains("Could not open requested file!"), 2000));

                    device.Send(Encoding.ASCII.GetBytes("\0\u0001fs.bin\0octet\0"), 14, new IPEndPoint(IPAddress.Loopback, 69));
                    MemoryStream received = new MemoryStream();
                    List<int> lengths = new List<int>();
                    for (int block = 1; block <= 3; block++)
                    {
                        byte[] data = device.Receive(ref from);
                        Assert.Equal(new byte[] { 0, 3, 0, (byte)block }, new[] { data[0], data[1], data[2], data[3] });
                        received.Write(data, 4, data.Length - 4);
                        lengths.Add(data.Length - 4);
                        // Acknowledge with opcode 4 and the same block number; the next block is
                        // only read after this.
                        device.Send(new byte[] { 0, 4, 0, (byte)block }, 4, from);
                    }

                    Assert.Equal(new[] { 512, 512, 0 }, lengths);
                    Assert.Equal(image, received.ToArray());
                    Assert.True(WaitFor(() => status.Contains("Success"), 2000));

                    device.Send(Encoding.ASCII.GetBytes("\0\u0001big.bin\0octet\0"), 15, new IPEndPoint(IPAddress.Loopback, 69));
                    byte[] last = null;
                    for (int block = 1; block <= 32769; block++)
                    {
                        last = device.Receive(ref from);
                        // The ACK copies the block bytes from the received packet, so it still
                        // matches once numbers pass one byte.
                        device.Send(new byte[] { 0, 4, last[2], last[3] }, 4, from);
                    }

                    // Block 32769 is 0x8001; its header reads 0x80 0x01, and its payload is the
                    // single zero byte left over.
                    Assert.Equal(new byte[] { 0, 3, 0x80, 0x01, 0 }, last);
                }
                finally
                {
                    TftpServer.RequestStop();
                }
            }
        }
    }
}
