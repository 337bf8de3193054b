/*
 * Exercises two network classes over loopback. An RJ45 link to a device is followed through its
 * connect and disconnect events and its ReadError flag as replies arrive, fail the check and stop.
 * A Privinix TcpServer hands received bytes to its ReceiveDataEvent and accepts no connections
 * once stopped.
 */
using System.Net;
using System.Net.Sockets;
using ConnectOBJ;
using Tests;
using Xunit;

namespace Engine.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void SilentDeviceIsDroppedAfterMaxErrorsAndGoodReplyConnects()
        {
            // Port 0 lets the OS pick a free port, and the link is built with the port read back
            // from LocalEndpoint.
            TcpListener Listener = new TcpListener(IPAddress.Loopback, 0);
            Listener.Start();
            RJ45 Link = new RJ45("127.0.0.1", ((IPEndPoint)Listener.LocalEndpoint).Port);
            int Connected = 0, Dropped = 0;
            Link.ConnectEventHappen += () => Connected++;
            Link.DisConnectEventHappen += () => Dropped++;
            // Before TestConnect the link reports ReadError; once it connects and the device side
            // is accepted, the flag clears.
            Assert.True(Link.ReadError);
            Assert.True(Link.TestConnect());
            Socket Device = Listener.AcceptSocket();
            Assert.False(Link.ReadError);

            // A checked function-3 reply from slave 1 makes GetReceive return data and fires the
            // connect event once.
            Device.Send(JBusTests.Reply(1, 9));
            Assert.NotNull(Link.GetReceive());
            Assert.Equal(1, Connected);

            // This is Reply(1, 9) with its last two bytes zeroed instead of a computed CRC, so it
            // is refused; one refused reply neither drops the link nor sets ReadError.
            Device.Send(new byte[] { 1, 3, 2, 0, 9, 0, 0 });
            Assert.Null(Link.GetReceive());
            Assert.Equal(0, Dropped);
            Assert.False(Link.ReadError);

            Device.Close();
            // The loop makes MaxError-1 reads, which with the refused frame's read gives MaxError
            // failed reads; the test expects exactly one disconnect event after them.
            for (int i = 1; i < DeviceClass.MaxError; i++)
                Assert.Null(Link.GetReceive());
            Assert.Equal(1, Dropped);
            Assert.True(Link.ReadError);
            Listener.Stop();
        }

        [Fact]
        public void SettingsServerHandsOnTheBytesReceivedAndStops()
        {
            // Random.Next excludes its upper bound, so the port is in 20000-29999.
            int Port = new System.Random().Next(20000, 30000);
            Privinix.TcpServer Server = new Privinix.TcpServer();
            Server.SetPort(Port);
            byte[] Received = null;
            Server.ReceiveDataEvent += (User, Data) => Received = Data;
            Assert.True(Server.StartService());
            using (TcpClient Client = new TcpClient("127.0.0.1", Port))
            {
                // 18 is the byte length of the ASCII text, so the whole message goes in one write.
                Client.GetStream().Write(System.Text.Encoding.ASCII.GetBytes("SMS Setting Change"), 0, 18);
                Assert.True(Programs.WaitFor(() => Received != null, 10));
            }
            Assert.Equal("SMS Setting Change", System.Text.Encoding.ASCII.GetString(Received));
            Server.StopService();
            // After StopService nothing listens on the port, so connecting throws.
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", Port));
        }
    }
}
