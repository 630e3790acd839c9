namespace De.Lantavo.Tests.Model
{
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Threading;
    using System.Xml.Linq;
    using De.DorraRo;
    using De.DorraRo.Model;
    using Xunit;

    /// <summary>
    /// Rules of the preset list entries: ordering, copying, visibility and the stored XML form.
    /// </summary>
    public class PresetModelTests
    {
        private static T RoundTrip<T>(T value, out XElement xml)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                stream.Position = 0;
                xml = XElement.Load(stream);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        [Fact]
        public void EntriesSortByOrderThenIdAndMatchById()
        {
            var list = new List<LantavoPsPreset>
            {
                new LantavoPsPreset { Id = 3, Order = 1 },
                new LantavoPsPreset { Id = 2, Order = 1 },
                new LantavoPsPreset { Id = 9, Order = 0 },
            };
            list.Sort(LantavoListEntry.SortComparer as IComparer<LantavoPsPreset>);

            Assert.Equal(new[] { 9, 2, 3 }, list.ConvertAll(x => x.Id));
            Assert.True(LantavoListEntry.IdComparer.Equals(new LantavoPsPreset { Id = 2, DisplayName = "a" }, new LantavoHotFolderPreset { Id = 2 }));
        }

        [Fact]
        public void CopiedPresetOwnsItsSetting()
        {
            var source = new LantavoPsPreset { Id = 4, DisplayName = "Plans", LocalizationKey = "k", TagType = LantavoTagType.User };
            source.Setting.ScreenFrequency = 90;
            source.Setting.DitherMode = LantavoPostscriptDitherModeEx.DitherLight;

            var copy = new LantavoPsPreset();
            copy.CopyContentFrom(source);
            source.Setting.ScreenFrequency = 120;

            Assert.Equal(4, copy.Id);
            Assert.Equal("k", copy.LocalizationKey);
            Assert.NotSame(source.Setting, copy.Setting);
            Assert.Equal(90, copy.Setting.ScreenFrequency);
            Assert.False(copy.Setting.ContentEquals(source.Setting));
            Assert.Equal(LantavoClassificationType.User, copy.Classification);
        }

        [Fact]
        public void OnlyVisibleActiveNonPrivateEntriesArePublicAndChangesAreReported()
        {
            var entry = new LantavoPsPreset { IsActive = true };
            var changed = new List<string>();
            entry.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            Assert.True(entry.IsPublicVisibleActive());
            entry.IsPrivate = true;
            entry.IsPrivate = true;
            Assert.False(entry.IsPublicVisibleActive());
            Assert.Equal(new[] { "IsPrivate" }, changed);
        }

        [Fact]
        public void PresetSurvivesTheListFileSerializationWithoutItsLock()
        {
            var preset = new LantavoPsPreset { Id = 7, DisplayName = "Default", IsActive = true, ReaderWriterLock = new ReaderWriterLockSlim() };
            preset.Setting.MinLineWidth = LantavoPostscriptMinLineWidth.Thicker;

            var read = RoundTrip(preset, out _);

            Assert.Equal("Default", read.DisplayName);
            Assert.True(read.IsVisible);
            Assert.Null(read.ReaderWriterLock);
            Assert.True(read.Setting.ContentEquals(preset.Setting));
        }

        [Fact]
        public void ActivationEntryIsWrittenInTheNamespaceTheMigrationUses()
        {
            var entry = LantavoHelperIdActive.FromListEntry(new LantavoPsPreset { Id = 5, IsActive = true, Order = 2 });

            var read = RoundTrip(entry, out var xml);

            Assert.Equal(XName.Get("LantavoHelperIdActive", "http://schemas.datacontract.org/2004/07/De.DorraRo"), xml.Name);
            Assert.NotNull(xml.Element(XName.Get("IsActive", xml.Name.NamespaceName)));
            Assert.True(read.IsEqualTo(entry));
            read.Order = 3;
            Assert.False(read.IsEqualTo(entry));
        }

        [Fact]
        public void FontStringsMatchFontsByNameAndTypeface()
        {
            var font = new LantavoFontEntry { Name = "Arial", FontProperties = "Bold\tNormal\tNormal" + LantavoFontEntry.FONT_PROPERTIES_DELIMITER + "Normal\tItalic\tNormal" };
            var parsed = LantavoFontEntry.ParseFontString("arial" + LantavoFontEntry.FONT_PROPERTIES_DELIMITER + "Normal\tItalic\tNormal");

            Assert.True(parsed.Item1);
            Assert.True(LantavoFontEntry.IsFontIdentical(font, parsed.Item2, parsed.Item3));
            Assert.False(LantavoFontEntry.IsFontIdentical(font, "Arial", "Light\tNormal\tNormal"));
            Assert.False(LantavoFontEntry.ParseFontString("  ").Item1);
        }
    }
}
