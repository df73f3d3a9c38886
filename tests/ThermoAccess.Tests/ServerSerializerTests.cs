/*
 * Drives ServerSerializer against a real server process and runs the program against either that
 * server or an in-test TCP listener. It checks call order, error text and the requests received.
 * ServerProcess supplies the port, and the fake listener records the first byte of each request.
 */
using System.Net;
using System.Net.Sockets;
using ThermoAccess.Model;
using ThermoAccess.Serialization;

namespace ThermoAccess.Tests;

public class ServerSerializerTests
{
    [Fact]
    public void CallTestRoundTripsWithTheServer()
    {
        using var server = new ServerProcess();
        var serializer = new ServerSerializer();

        // Before InitConnexion, CallTest returns a "KO:" reply instead of failing.
        Assert.StartsWith("KO:", serializer.CallTest());
        Assert.True(serializer.InitConnexion(server.Port));
        Assert.Equal("1523148204 TEST", serializer.CallTest());
    }

    [Fact]
    public void WritesBeforeCreateMzDbAreRefusedAndCloseSendsTheEndOnlyToAnOpenDatabase()
    {
        using var server = new ServerProcess();
        var mzdb = Path.Combine(Launcher.TempDir(), "out.mzdb");
        var serializer = new ServerSerializer();
        serializer.InitConnexion(server.Port);

        // Metadata and spectrum writes are refused with this reply until CreateMzDb has opened a
        // file.
        Assert.StartsWith("KO: CreateMzdbshould be called first", serializer.WriteMeDbMetaData(new MzDbMetaData()));
        Assert.StartsWith("KO: CreateMzdbshould be called first", serializer.WriteSpectrum(null, null));
        Assert.True(serializer.CreateMzDb(mzdb, false));
        Assert.Equal("OK", serializer.CloseSerializer());
        // The server writes the opening line on create and "closed" on close, so the file proves
        // exactly one create and one close reached it.
        Assert.Equal(["mzdb DDA acquisition", "closed"], File.ReadAllLines(mzdb));
        var unopened = new ServerSerializer();
        unopened.InitConnexion(server.Port);
        // Closing a serializer that is connected but has no database, or not connected at all,
        // still gives "OK".
        Assert.Equal("OK", unopened.CloseSerializer());
        Assert.Equal("OK", new ServerSerializer().CloseSerializer());
    }

    [Theory]
    [InlineData("/no/such/folder/out.mzdb", "Unable to create MzDB File /no/such/folder/out.mzdb")]
    [InlineData(null, "Unable to connect to serializer server")]
    public void FailuresToReachOrCreateTheDatabaseStopTheConversion(string? output, string message)
    {
        // A null output means no server is started, and the port then comes from FreePort, where
        // nothing listens, so the program cannot connect.
        using var server = output == null ? null : new ServerProcess();
        var port = server?.Port ?? Launcher.FreePort();

        var (exitCode, log) = Launcher.Run("-i", Launcher.Sample("dda_run.raw"), "-o", output ?? "x.mzdb", "-p", port.ToString());

        Assert.Equal(1, exitCode);
        Assert.Contains(message, log);
        // Either failure must stop the run before any scan is written.
        Assert.DoesNotContain("Write Scans", log);
    }

    [Theory]
    [InlineData(1, "", "Unable to write spectrum of scan 1: KO:disk full", new[] { 0, 1, 3 })]
    [InlineData(2, "-s", "Error Writing MzdbMetaData: disk full", new[] { 0, 2, 3 })]
    public async Task AKoReplyStopsTheConversionAndTheFileIsStillClosed(int failingOpcode, string option, string message, int[] opcodes)
    {
        // Port 0 lets the OS pick the port. The listener is started before the program is
        // launched, so the port is known and accepting when the program connects.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var received = new List<int>();
        var fakeServer = Task.Run(() =>
        {
            // Answers each request, read whole from loopback, from its opcode alone.
            using var client = listener.AcceptTcpClient();
            var stream = client.GetStream();
            var buffer = new byte[1 << 16];
            // Read returns 0 when the program closes its socket, which ends this loop and lets the
            // awaited task finish.
            while (stream.Read(buffer) > 0)
            {
                // received is filled on the listener's thread and read only after the await below,
                // so the test sees the complete list.
                received.Add(buffer[0]);
                var reply = new MemoryStream();
                var writer = new SerializationWriter(reply);
                writer.WriteString(buffer[0] == failingOpcode ? "KO:disk full" : "OK");
                writer.Flush();
                stream.Write(reply.ToArray());
            }
        });
        var port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();

        // An empty option is filtered out so that no blank argument reaches the program.
        var (exitCode, log) = Launcher.Run([.. new[] { "-i", Launcher.Sample("dda_run.raw"), "-o", "x.mzdb", "-p", port, option }.Where(a => a != "")]);
        await fakeServer;
        listener.Stop();

        Assert.Equal(1, exitCode);
        Assert.Contains(message, log);
        // With opcode 1 failing, only 0, 1 and 3 arrive; with 2 failing, 0, 2 and 3. The last
        // request follows the KO reply in both cases, which is what keeps the file closed.
        Assert.Equal(opcodes, received);
    }
}
