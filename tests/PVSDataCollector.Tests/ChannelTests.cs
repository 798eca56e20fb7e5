/*
 * Runs SoapChannel against the SoapServer process started by StandIn, checking reads, writes, byte
 * transfers and error handling. xUnit builds a new ChannelTests for each test, so each test gets
 * its own server process, and Dispose stops it. Each test opens a channel, issues calls, checks
 * their return codes and records, then closes the channel. The last test also kills and restarts
 * the server to show that a communication failure sticks to the channel until openChannel is
 * called again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using SoapServer;
using Xunit;

namespace PVSDataCollector.Tests
{
    public class ChannelTests : IDisposable
    {
        const int Port = 54399;   // TCP adds 1: the stand-in listens on 54400
        static readonly string Host = Dns.GetHostName();
        Process server = StandIn.Start(Port + 1);

        public void Dispose()
        {
            // The latch test kills the server itself and then starts another, so only a live
            // process is killed. WaitForExit makes sure the process is gone before the next test
            // starts a new one.
            if (!server.HasExited)
                server.Kill();
            server.WaitForExit();
        }

        static KeyValuePair<string, string> Pair(string key, string value)
        {
            return new KeyValuePair<string, string>(key, value);
        }

        [Fact]
        public void GetAcrossPagesInfoAndKeepAlive()
        {
            IChannel channel = SoapChannel.connect(Host, Port, ConnectProtocol.PROTOCOL_TCP, "admin", "secret", "corp");
            Assert.NotNull(channel);
            Assert.True(channel.usingCredentials);
            Assert.Equal(new[] { "admin", "secret", "corp" }, new[] { channel.username, channel.password, channel.domain });

            KeyValuePair<string, string>[][] records;
            // With no filters and no field list the whole deviceinfo table comes back. Skip(1)
            // drops the CSV header, and each record's values joined by commas must equal the
            // matching CSV line.
            Assert.Equal(0, channel.ExecuteGet("deviceinfo", null, null, true, null, out records).returnCode);
            string[] table = File.ReadAllLines(Path.Combine(Repo.Root, "stubs", "PvsSoapServer", "tables", "deviceinfo.csv"));
            Assert.Equal(table.Skip(1), records.Select(r => string.Join(",", r.Select(f => f.Value))));

            Assert.Equal(0, channel.ExecuteInfo("Version", null, new[] { "type" }, out records).returnCode);
            Assert.Equal("type", records.Single().Single().Key);

            // An error the server reports is handed back but does not latch the channel.
            MapiReturn unknown = channel.ExecuteInfo("nosuchtable", null, null, out records);
            Assert.NotEqual(0, unknown.returnCode);
            Assert.Equal(0, channel.ExecuteInfo("Version", null, null, out records).returnCode);

            Assert.Equal(0, channel.KeepAlive(1));
            channel.closeChannel();
            Assert.Equal(4001, channel.KeepAlive(1));
        }

        [Fact]
        public void ByteArraysGoInChunksAndComeBack()
        {
            IChannel channel = SoapChannel.connect(Host, Port, ConnectProtocol.PROTOCOL_TCP);
            Assert.False(channel.usingCredentials);
            Assert.Null(channel.username);
            foreach (int size in new[] { 100, 25001 })
            {
                byte[] data = new byte[size];
                // Seeding Random with the size makes the data repeatable. The round trip must give
                // back every byte for both the small and the larger buffer.
                new Random(size).NextBytes(data);
                Assert.Equal(0, channel.ExecuteRunByteArrayInput("blob", null, data).returnCode);
                byte[] back;
                Assert.Equal(0, channel.ExecuteRunByteArrayOutput("blob", null, out back).returnCode);
                Assert.Equal(data, back);
            }
            channel.closeChannel();
        }

        [Fact]
        public void ChangesAreSeenByALaterGet()
        {
            IChannel channel = SoapChannel.connect(Host, Port, ConnectProtocol.PROTOCOL_TCP);
            string id;
            // The id returned through ExecuteAdd is the key that the later Set, SetList, Get and
            // Delete calls use to select the site.
            Assert.Equal(0, channel.ExecuteAdd("site", new[] { Pair("siteName", "Site3") }, out id).returnCode);
            var byId = new[] { Pair("siteId", id) };
            Assert.Equal(0, channel.ExecuteSet("site", byId, new[] { Pair("description", "Lab") }).returnCode);
            KeyValuePair<string, string>[][] records;
            channel.ExecuteGet("site", byId, null, true, new[] { "siteName", "description" }, out records);
            Assert.Equal(new[] { Pair("siteName", "Site3"), Pair("description", "Lab") }, records.Single());

            // ExecuteSetList takes one record per row; here a single row renames the site.
            Assert.Equal(0, channel.ExecuteSetList("site", byId, new[] { new[] { Pair("siteId", id), Pair("siteName", "Site4") } }).returnCode);
            channel.ExecuteGet("site", byId, null, true, new[] { "siteName" }, out records);
            Assert.Equal("Site4", records.Single().Single().Value);

            Assert.Equal(0, channel.ExecuteDelete("site", byId).returnCode);
            channel.ExecuteGet("site", byId, null, true, null, out records);
            // Once the site is deleted, a Get by the same id returns an empty array, not null.
            Assert.Empty(records);

            string rv;
            Assert.Equal(0, channel.ExecuteRun("RebootDevice", byId).returnCode);
            Assert.Equal(0, channel.ExecuteRunWithReturn("DiskVersionPromote", byId, out rv).returnCode);
            Assert.Equal(0, channel.ExecuteMacroSet(new[] { new TransactionCommand() }).returnCode);
            channel.closeChannel();
        }

        [Fact]
        public void CommunicationErrorIsLatchedUntilReopened()
        {
            var channel = new SoapChannel();
            Assert.Equal(0, channel.openChannel(Host, Port, ConnectProtocol.PROTOCOL_TCP));
            KeyValuePair<string, string>[][] records;
            Assert.Equal(0, channel.ExecuteInfo("Version", null, null, out records).returnCode);

            server.Kill();
            server.WaitForExit();
            MapiReturn failed = channel.ExecuteInfo("Version", null, null, out records);
            // Mono reports the dropped connection as a timeout (4002); both codes latch.
            Assert.Contains(failed.returnCode, new[] { 4000, 4002 });

            // Even with a server listening again, the channel hands back the very same MapiReturn
            // object and a null record array, so it does not try the server until it is reopened.
            server = StandIn.Start(Port + 1);
            Assert.Same(failed, channel.ExecuteGet("farm", null, null, true, null, out records));
            Assert.Null(records);

            // openChannel clears the latched error, and the next Get reaches the restarted server.
            Assert.Equal(0, channel.openChannel(Host, Port, ConnectProtocol.PROTOCOL_TCP));
            Assert.Equal(0, channel.ExecuteGet("farm", null, null, true, null, out records).returnCode);
            channel.closeChannel();
        }
    }
}
