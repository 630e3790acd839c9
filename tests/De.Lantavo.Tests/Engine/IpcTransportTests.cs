using System;
using System.Collections.Concurrent;
using System.Threading;
using De.Lantavo.Ipc;
using Xunit;

namespace De.Lantavo.Tests.Engine
{
    /// <summary>
    /// The pipe between the application and the graphics engine helper process.
    /// </summary>
    public class IpcTransportTests
    {
        [Fact]
        public void MessagesCrossThePipeInBothDirections()
        {
            var pipeId = "LantavoTest." + Guid.NewGuid().ToString("N");
            var atServer = new BlockingCollection<LantavoIpcCommandBase>();
            var atClient = new BlockingCollection<LantavoIpcCommandBase>();
            using (var server = new LantavoIpcServer(pipeId))
            using (var client = new LantavoIpcClient(pipeId))
            {
                var connected = new ManualResetEventSlim();
                server.Connected += (s, e) => connected.Set();
                server.DataReceived += (s, e) => atServer.Add(e.Command);
                client.DataReceived += (s, e) => atClient.Add(e.Command);
                server.StartListeningThread();
                client.StartListeningThread();
                Assert.True(connected.Wait(60000));

                var request = Guid.NewGuid();
                server.SendCommand(new LantavoIpcCommandInterruptGff(request));
                client.SendCommand(new LantavoIpcReplyError(new InvalidOperationException("engine failed"), request));

                LantavoIpcCommandBase command;
                Assert.True(atClient.TryTake(out command, 60000));
                Assert.IsType<LantavoIpcCommandInterruptGff>(command);
                Assert.Equal(request, command.Info);
                Assert.True(atServer.TryTake(out command, 60000));
                var error = Assert.IsType<LantavoIpcReplyError>(command);
                Assert.Equal("engine failed", error.Error.Message);
            }
        }

        [Fact]
        public void ClosingThePipeIsReportedToTheOtherSide()
        {
            var pipeId = "LantavoTest." + Guid.NewGuid().ToString("N");
            var closed = new ManualResetEventSlim();
            var connected = new ManualResetEventSlim();
            using (var client = new LantavoIpcClient(pipeId))
            {
                var server = new LantavoIpcServer(pipeId);
                server.Connected += (s, e) => connected.Set();
                client.PipeReadWriteError += (s, e) => closed.Set();
                server.StartListeningThread();
                client.StartListeningThread();
                Assert.True(connected.Wait(60000));
                server.Dispose();
                Assert.True(closed.Wait(60000));
            }
        }
    }
}
