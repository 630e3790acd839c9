using System.Collections.Generic;
using System.Linq;
using De.Lantavo.GraphicsEngine;
using Xunit;

namespace De.Lantavo.Tests.Engine
{
    /// <summary>
    /// The queue of graphics engine commands: order by priority, then job rank, then arrival;
    /// cancelling queued commands.
    /// </summary>
    public class GraphicsCoreCommandQueueTests
    {
        private static LantavoGffCommandParameterEngineCall Parameter(LantavoGffCommandType type, LantavoGffCommandPriority priority, string tag, double jobRank = 0)
        {
            return new LantavoGffCommandParameterEngineCall(type, priority, "/in_dummy", "/out_dummy", tag, null) { JobRank = jobRank };
        }

        [Fact]
        public void CommandsWaitByPriorityThenJobRankThenArrival()
        {
            using (var manager = new LantavoGraphicsCoreCommandManager())
            {
                manager.AddCommandFromParameter(Parameter(LantavoGffCommandType.FileSizeDetection, LantavoGffCommandPriority.LowPriority, "low"));
                manager.AddCommandFromParameter(Parameter(LantavoGffCommandType.PreviewGeneration, LantavoGffCommandPriority.Normal, "normal 1", 2.0));
                manager.AddCommandFromParameter(Parameter(LantavoGffCommandType.PreviewGeneration, LantavoGffCommandPriority.Normal, "normal 2", 5.0));
                manager.AddCommandFromParameter(Parameter(LantavoGffCommandType.PreviewGeneration, LantavoGffCommandPriority.NormalPriority, "normal 3", 2.0));
                manager.AddCommandFromParameter(Parameter(LantavoGffCommandType.ScannerCommand, LantavoGffCommandPriority.ImmediateHighPriority, "high"));
                manager.AddCommandFromParameter(Parameter(LantavoGffCommandType.PreviewGenerationTile, LantavoGffCommandPriority.ClientHigherPriority, "client"));

                Assert.Equal(
                    new[] { "high", "client", "normal 2", "normal 1", "normal 3", "low" },
                    manager.QueuedCommands.Select(x => (string)x.CommandParameter.Tag));
            }
        }

        [Fact]
        public void ClearingCancelsOnlyTheMatchingQueuedCommands()
        {
            using (var manager = new LantavoGraphicsCoreCommandManager())
            {
                var canceled = new List<object>();
                manager.ExecutingCommandCanceled += (s, e) => canceled.Add(e.CommandParameter.Tag);
                manager.AddCommandFromParameter(Parameter(LantavoGffCommandType.PreviewGeneration, LantavoGffCommandPriority.Normal, "preview"));
                manager.AddCommandFromParameter(Parameter(LantavoGffCommandType.PreviewGenerationTile, LantavoGffCommandPriority.Normal, "tiles"));
                manager.AddCommandFromParameter(Parameter(LantavoGffCommandType.FileSizeDetection, LantavoGffCommandPriority.Normal, "size"));

                // Callers name the preview types Preview and PreviewTiles.
                int cleared = manager.ClearAllCommands(x => x.CommandType == LantavoGffCommandType.Preview || x.CommandType == LantavoGffCommandType.PreviewTiles);

                Assert.Equal(2, cleared);
                Assert.Equal(new object[] { "preview", "tiles" }, canceled);
                Assert.Equal("size", manager.QueuedCommands.Single().CommandParameter.Tag);
            }
        }
    }
}
