using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MelneDex;
using Xunit;

namespace MelraLor.Tests
{
    public class IxdezoTests
    {
        [Theory]
        [InlineData("OK\r\n", true)]
        [InlineData("ERROR\r\n", false)]
        public void ACommandIsTrueOnlyForOk(string reply, bool expected)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task<string> device = Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    byte[] buffer = new byte[64];
                    int count = client.GetStream().Read(buffer, 0, buffer.Length);
                    byte[] answer = Encoding.ASCII.GetBytes(reply);
                    client.GetStream().Write(answer, 0, answer.Length);
                    return Encoding.ASCII.GetString(buffer, 0, count);
                }
            });

            IXDEZO ixdezo = new IXDEZO();
            Assert.True(ixdezo.Connect("127.0.0.1", port));
            Assert.Equal(expected, ixdezo.SendAtCommand("AT*AMRFWU=2\r"));
            Assert.Equal("AT*AMRFWU=2\r", device.Result);
            listener.Stop();
        }

        [Fact]
        public void ConnectIsFalseWhenNothingListens()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Assert.False(new IXDEZO().Connect("127.0.0.1", port));
        }
    }
}
