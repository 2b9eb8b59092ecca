/*
 * Checks the Wirecast listener models: WirecastListenerApiModel against the WirecastApplication
 * object, and WirecastListenerTcpModel against station clients on the TCP port. Each API test
 * makes a WirecastApplication, which joins the running document or starts a fresh one when the
 * last was quit. Dispose quits it, so every test starts with no shots and with shot IDs counting
 * from 1. The TCP tests share one listener through a class fixture, so a station that one test
 * connects has to be disconnected again before that test ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Lanvalor.TL1_Api;
using Lanvalor.TL1_WirecastApi;
using Lanvalor.TL1_WirecastCtrlWin.Models;
using WirecastStub;
using Xunit;

namespace Lanvalor.Tests
{
    public class WirecastApiModelTests : IDisposable
    {
        readonly WirecastApplication wirecast = new WirecastApplication();

        public void Dispose()
        {
            // After Quit, every call on that document throws a COMException, and the next
            // constructor starts a new document.
            wirecast.Quit();
        }

        [Fact]
        public void LoadLayerShots_GivesTheShotsOfEveryLayer()
        {
            var camA = wirecast.AddShot(1, "Cam A");
            var camB = wirecast.AddShot(1, "Cam B");
            var title = wirecast.AddShot(5, "Title");
            var model = new WirecastListenerApiModel();

            var shots = model.LoadLayerShots();
            // Shots come layer by layer and in adding order within a layer, so the two layer 1
            // shots come before the layer 5 title.
            Assert.Equal(new[] { camA, camB, title }, shots.Select(shot => shot.id));
            Assert.Equal(new[] { "Cam A", "Cam B", "Title" }, shots.Select(shot => shot.Name));
            Assert.Equal(3, model.GetShotNum());
        }

        [Fact]
        public void LiveAndPreview_FollowWirecast()
        {
            var camA = wirecast.AddShot(1, "Cam A");
            var camB = wirecast.AddShot(1, "Cam B");
            var model = new WirecastListenerApiModel();
            wirecast.SetLive(1, camA);
            wirecast.SetPreview(1, camB);
            Assert.True(model.IsShotIDLive(camA));
            Assert.False(model.IsShotIDInPreview(camA));
            Assert.True(model.IsShotIDInPreview(camB));
            Assert.False(model.IsShotIDLive(camB));

            // Moving live to Cam B clears it from Cam A, because a layer holds a single live ID
            // and the model reads it on each call.
            wirecast.SetLive(1, camB);
            Assert.False(model.IsShotIDLive(camA));
            Assert.True(model.IsShotIDLive(camB));
        }

        [Fact]
        public void AShotWirecastNoLongerHas_Throws()
        {
            var camA = wirecast.AddShot(2, "Cam A");
            var model = new WirecastListenerApiModel();
            // After the removal ShotByShotID finds nothing, and the test asks only that the model
            // throws some exception.
            wirecast.RemoveShot(2, camA);
            Assert.ThrowsAny<Exception>(() => model.IsShotIDLive(camA));
        }

        [Fact]
        public void AfterWirecastQuits_EveryCallThrows()
        {
            var model = new WirecastListenerApiModel();
            Assert.Equal(0, model.GetShotNum());
            wirecast.Quit();
            Assert.ThrowsAny<Exception>(() => model.GetShotNum());
        }
    }

    /// <summary>One listener serves every test: it holds its port for the process's life.</summary>
    public class TcpModelFixture
    {
        public readonly WirecastListenerTcpModel Model = new WirecastListenerTcpModel();
    }

    public class WirecastTcpModelTests : IClassFixture<TcpModelFixture>
    {
        readonly WirecastListenerTcpModel model;

        public WirecastTcpModelTests(TcpModelFixture fixture)
        {
            model = fixture.Model;
        }

        /// <summary>
        /// Connects and sends the station number as a CRLF-ended line; the five-second receive
        /// timeout makes a read that gets nothing fail instead of hanging.
        /// </summary>
        static TcpClient Station(string line)
        {
            var client = new TcpClient("127.0.0.1", InternalConfiguration_T.TCP_Port);
            var data = Encoding.ASCII.GetBytes(line + "\r\n");
            client.GetStream().Write(data, 0, data.Length);
            client.ReceiveTimeout = 5000;
            return client;
        }

        static void WaitFor(Func<bool> condition)
        {
            // The listener updates connection state on its own thread, so the test polls for up to
            // five seconds.
            Assert.True(SpinWait.SpinUntil(condition, 5000));
        }

        [Fact]
        public void AStation_ConnectsReceivesItsPhraseAndDisconnects()
        {
            Assert.Equal(WirecastConst.TCPIP_DISCONNECTED, model.StationID3_Connect.Value);
            using (var client = Station("3"))
            {
                WaitFor(() => model.StationID3_Connect.Value == WirecastConst.TCPIP_CONNECTED);
                model.SendComm(3, "1020000000000000");
                Assert.Equal("1020000000000000", new StreamReader(client.GetStream(), Encoding.ASCII).ReadLine());
            }
            // Closing the client has to bring station 3 back to disconnected, and sending to it
            // after that must not throw.
            WaitFor(() => model.StationID3_Connect.Value == WirecastConst.TCPIP_DISCONNECTED);
            model.SendComm(3, "0000000000000000");
        }

        [Fact]
        public void ALineThatIsNotAFreeStation_ClosesThatConnection()
        {
            using (var first = Station("5"))
            {
                WaitFor(() => model.StationID5_Connect.Value == WirecastConst.TCPIP_CONNECTED);
                // Station 5 is already held by the first client, and the other lines are no free
                // station. For each, a read of 0 bytes shows that the listener closed that
                // connection.
                foreach (var line in new[] { "5", "7", "-1", "station" })
                {
                    using (var other = Station(line))
                    {
                        Assert.Equal(0, other.GetStream().Read(new byte[1], 0, 1));
                    }
                }
                // The refused attempts leave the first connection in place.
                Assert.Equal(WirecastConst.TCPIP_CONNECTED, model.StationID5_Connect.Value);
            }
        }
    }
}
