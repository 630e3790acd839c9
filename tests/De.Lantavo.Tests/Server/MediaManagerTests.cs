using System.IO;
using System.Threading;
using System.Linq;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Server.Logic;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// The media of a printer model are read from its media folder; a user clones and renames a medium.
    /// </summary>
    [Collection(DeviceServerCollection.Name)]
    public class MediaManagerTests
    {
        [Fact]
        public void MediumIsClonedAndRenamed()
        {
            using (var context = new DeviceServerContext())
            {
                var media = context.MediaManager;
                Assert.Equal("Paper", media.GetMediaInfoSubsetsByMediaGroupId(DeviceServerContext.MediaGroupId).Single().DisplayName);

                var cloneId = media.CloneMedia(DeviceServerContext.MediumId, DeviceServerContext.MediaGroupId, "My paper", null, true, 3);

                Assert.NotEqual(DeviceServerContext.MediumId, cloneId);
                // The medium file is written in the background.
                Assert.True(SpinWait.SpinUntil(() => Directory.GetFiles(context.MediaDirectory).Length == 2, 60000));
                var clone = media.GetMediaInfoSubsetsByMediaGroupId(DeviceServerContext.MediaGroupId).Single(x => x.Identifier.MediaId == cloneId);
                Assert.Equal("My paper", clone.DisplayName);
                Assert.Equal(LantavoMediaCreator.User, clone.Creator);

                media.RenameMedia(cloneId, DeviceServerContext.MediaGroupId, "Our paper");

                // The renamed medium is stored in the background too; what is read back is the stored one.
                Assert.True(SpinWait.SpinUntil(() => media.GetMediaInfo(new LantavoMediaIdentifier { MediaGroupId = DeviceServerContext.MediaGroupId, MediaId = cloneId, MediaVersionId = 1 }).DisplayName == "Our paper", 60000));
                Assert.Equal("Paper", media.GetMediaInfoSubsetsByMediaGroupId(DeviceServerContext.MediaGroupId).Single(x => x.Identifier.MediaId == DeviceServerContext.MediumId).DisplayName);
            }
        }

        [Fact]
        public void JobAreaChoosingMediumAndPrintModeByTagGetsTheTaggedOnes()
        {
            using (var context = new DeviceServerContext())
            {
                var jobArea = new LantavoJobArea
                {
                    MediaIdentifier = new LantavoMediaIdentifier { TagType = LantavoTagType.SystemTag, TagId = DeviceServerContext.MediaTagId },
                    PrintModeIdentifier = new LantavoPrintModeIdentifier { PrintModeId = -1, TagType = LantavoTagType.SystemTag, TagId = DeviceServerContext.PrintModeTagId },
                    UsedMediaIdentifier = new LantavoMediaIdentifier(),
                    UsedPrintModeIdentifier = new LantavoPrintModeIdentifier()
                };

                new LantavoDefaultClusterJobTargeting().ResolveMediaAndPrintModeIdentifier(jobArea, context.MediaManager.GetMediaInfoSubsetsByMediaGroupId(DeviceServerContext.MediaGroupId));

                Assert.Equal(DeviceServerContext.MediumId, jobArea.UsedMediaIdentifier.MediaId);
                Assert.Equal(DeviceServerContext.MediaGroupId, jobArea.UsedMediaIdentifier.MediaGroupId);
                Assert.Equal(1, jobArea.UsedPrintModeIdentifier.PrintModeId);
                Assert.Equal(1, jobArea.UsedPrintModeIdentifier.PrintModeVersionId);
            }
        }

        [Fact]
        public void MediumIsMadeFromTheTemplateOfItsType()
        {
            using (var context = new DeviceServerContext())
            {
                var printerId = context.TargetManager.AddTarget(context.TargetManager.AvailablePrinterInfos.Single().ToInstalledPrinter());

                var newId = context.MediaManager.CloneMediaByTemplate(printerId, "1", "Plain", "Banner paper", false);

                var created = context.MediaManager.GetMediaInfoSubsetsByTargetId(printerId).Single(x => x.Identifier.MediaId == newId);
                Assert.Equal("Banner paper", created.DisplayName);
                Assert.Equal("1", created.MediaType.MediaTypeParameter);
                Assert.Equal(LantavoMediaCreator.User, created.Creator);
                Assert.True(SpinWait.SpinUntil(() => Directory.GetFiles(context.MediaDirectory).Length == 2, 60000));
            }
        }
    }
}
