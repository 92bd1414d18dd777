/*
 * Runs LoaderFw against the firmware server of FirmwareServerFixture. The server offers LSWL
 * release 03.08 and beta 03.09, a TKLS release announced with its CRC xor 1 and an AGLS release
 * announced one byte too long; it serves nothing for AMWL. CheckFw gives a release result and a
 * beta result for a sensor's firmware text. LoadFw downloads one announced image and checks it
 * against the announcement.
 */
using System;
using System.IO.Hashing;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using FrimwareTools.Server;
using Xunit;

namespace DrameTo.Tests.Firmware
{
   [Collection("Ble")]
   public class LoaderFwTests
   {
      readonly FirmwareServerFixture _server;

      public LoaderFwTests(FirmwareServerFixture server) => _server = server;

      [Fact]
      public async Task CheckFwOffersReleaseAndBetaNewerThanTheSensor()
      {
         ResultCheckAllFw all = await new LoaderFw().CheckFw("LSWL-03.07", CancellationToken.None);
         Assert.Equal("LSWL-03.08", all.ReleaseFw.VersionFw);
         // Length, CRC32 of the served bytes and time stamp come from the server's announcement.
         Assert.Equal((600, Crc32.HashToUInt32(_server.Images["LSWL-03.08"]), 1717286400u),
            (all.ReleaseFw.LenghtFw, all.ReleaseFw.CrcFw, all.ReleaseFw.TimeT));
         Assert.Equal("LSWL-03.09", all.BetaFw.VersionFw);
      }

      [Fact]
      public async Task CheckFwAnswersNoNewVersionAndDeviceNotSupported()
      {
         LoaderFw loader = new LoaderFw();
         ResultCheckAllFw current = await loader.CheckFw("LSWL-03.08", CancellationToken.None);
         // The sensor already has the release, so the release answer carries this error type while
         // beta 03.09 is still offered.
         Assert.Equal(TypeServerError.RESPONSE_NO_NEW_VERSION, current.ReleaseFw.TypeError);
         // An answered error is no "no connection to server" for UpdateFwPage.
         Assert.False(current.ReleaseFw.IsErrorServer);
         Assert.Equal("LSWL-03.09", current.BetaFw.VersionFw);
         ResultCheckAllFw amwl = await loader.CheckFw("AMWL-01.10", CancellationToken.None);
         // A family the server does not serve gets the not-supported error on both channels.
         Assert.Equal(TypeServerError.RESPONSE_DEVICE_NO_SUPPORT, amwl.ReleaseFw.TypeError);
         Assert.Equal(TypeServerError.RESPONSE_DEVICE_NO_SUPPORT, amwl.BetaFw.TypeError);
      }

      [Fact]
      public async Task LoadFwRejectsAnImageThatDiffersFromTheAnnouncement()
      {
         LoaderFw loader = new LoaderFw();
         ResultCheckFw wrongCrc = (await loader.CheckFw("TKLS-01.00", CancellationToken.None)).ReleaseFw;
         ResultCheckFw wrongLength = (await loader.CheckFw("AGLS-02.00", CancellationToken.None)).ReleaseFw;
         ResultLoadFw crc = await loader.LoadFw(TypeComand.REQUEST_FW_RELEASE, wrongCrc, CancellationToken.None);
         ResultLoadFw size = await loader.LoadFw(TypeComand.REQUEST_FW_RELEASE, wrongLength, CancellationToken.None);
         // The downloaded image is compared with the announced CRC and length; a mismatch gives
         // the error and no image.
         Assert.Equal((TypeServerError.INVALID_CRC, null), (crc.TypeError, crc.ArrayFw));
         Assert.Equal((TypeServerError.INVALID_SIZE, null), (size.TypeError, size.ArrayFw));
      }

      [Fact]
      public async Task WithNoServerBothTasksEndInAnErrorOfNoAnswer()
      {
         // Fetched first from the live server, so LoadFw below has a valid announcement to
         // request.
         ResultCheckFw release = (await new LoaderFw().CheckFw("LSWL-03.07", CancellationToken.None)).ReleaseFw;
         // Binding to port 0 and stopping leaves a local port that nothing listens on.
         TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
         closed.Start();
         string port = ((IPEndPoint)closed.LocalEndpoint).Port.ToString();
         closed.Stop();
         string server = Environment.GetEnvironmentVariable(FirmwareServerFixture.Setting);
         Environment.SetEnvironmentVariable(FirmwareServerFixture.Setting, "localhost:" + port);
         // The address is read when LoaderFw is constructed, so the variable is changed only
         // around the constructor and put back before other tests read it.
         LoaderFw loader = new LoaderFw();
         Environment.SetEnvironmentVariable(FirmwareServerFixture.Setting, server);
         ResultCheckAllFw all = await loader.CheckFw("LSWL-03.07", CancellationToken.None);
         ResultLoadFw load = await loader.LoadFw(TypeComand.REQUEST_FW_RELEASE, release, CancellationToken.None);
         // Both CheckFw channels and LoadFw report a server error, and LoadFw's type is EXCEPTION.
         Assert.True(all.ReleaseFw.IsErrorServer && all.BetaFw.IsErrorServer && load.IsErrorServer);
         Assert.Equal(TypeServerError.EXCEPTION, load.TypeError);
      }
   }
}
