namespace De.Lantavo.Tests.Model
{
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using De.DorraRo.Model;
    using De.DorraRo.PresetImportExport;
    using Xunit;

    /// <summary>
    /// Rules of the print, scan and stamp settings: ICC profile resolution, adaptive black and
    /// white points, stamp anchors under rotation, copying presets into job settings and the
    /// preset export containers.
    /// </summary>
    public class PresetSettingsTests
    {
        private sealed class ColorProfiles : ILantavoColorProfileProvider
        {
            public ObservableCollection<LantavoColorProfile> ActiveListEntries { get; } = new ObservableCollection<LantavoColorProfile>
            {
                new LantavoColorProfile { Id = 1, FileName = "sRGB.icc", InputColorManagementColorSpace = LantavoColorManagementColorSpace.Rgb, IsActive = true },
                new LantavoColorProfile { Id = 7, FileName = "ISOcoated_v2_eci.icc", InputColorManagementColorSpace = LantavoColorManagementColorSpace.Cmyk, IsActive = true },
            };

            public LantavoColorProfile FindActiveListEntryById(int id) => this.ActiveListEntries.FirstOrDefault(x => x.Id == id);

            public LantavoColorProfile FindAllListEntryById(int id) => this.FindActiveListEntryById(id);
        }

        [Fact]
        public void IccContainerResolvesProfileIdsToFiles()
        {
            var iccSetting = new LantavoIccSetting { RgbInputProfileId = 1, CmykInputProfileId = 42, CmykUseEmbeddedProfile = true, RenderingIntent = LantavoRenderingIntent.Perceptual };
            var container = new LantavoIccContainer();

            container.SetValuesFrom(iccSetting, new ColorProfiles(), "embedded.icc");

            Assert.Equal("sRGB.icc", container.RgbInputIccProfileFileName);
            Assert.Null(container.CmykInputIccProfileFileName);
            Assert.Equal("embedded.icc", container.ExtractedIccProfileFileName);
            Assert.True(container.CmykUseEmbeddedProfile);
            Assert.Equal(LantavoRenderingIntent.Perceptual, container.RenderingIntent);
        }

        [Fact]
        public void AdaptivePointsNeedCalculationOnlyAfterClearing()
        {
            var setting = new LantavoPrintQualitySetting { ColorMode = LantavoColorMode.Color, ColorManagementColorSpace = LantavoColorManagementColorSpace.Cmyk }.CreateFilters();
            var blackPoint = setting.FilterChainCmyk.BlackWhitePoint.BlackPoint;
            blackPoint.IsAdaptive = true;
            blackPoint.Value = new LantavoColorQuad(10, 10, 10, 0);

            Assert.False(setting.NeedAdaptiveCalculation(LantavoColorMode.Color));

            setting.ClearCalculatedAdaptiveValues();

            Assert.True(setting.NeedAdaptiveCalculation(LantavoColorMode.Color));
            Assert.False(setting.NeedAdaptiveCalculation(LantavoColorMode.Gray));
        }

        [Fact]
        public void StampAnchorTurnsWithThePage()
        {
            Assert.Equal(LantavoAnchorPage.TopRight, LantavoAnchorPage.TopLeft.AddRotation(LantavoRotation.Rotate90));
            Assert.Equal(LantavoAnchorPage.BottomRight, LantavoAnchorPage.TopLeft.AddRotation(LantavoRotation.Rotate180));
            Assert.Equal(LantavoAnchorPage.TopCenter, LantavoAnchorPage.MiddleLeft.AddRotation(LantavoRotation.Rotate90));
            Assert.Equal(LantavoAnchorPage.MiddleCenter, LantavoAnchorPage.MiddleCenter.AddRotation(LantavoRotation.Rotate270));
        }

        [Fact]
        public void AppliedPresetSharesNothingWithTheJobSetting()
        {
            var preset = new LantavoPrintQualityPreset { ColorManagementColorSpace = LantavoColorManagementColorSpace.Lab };
            preset.IccSetting.RgbInputProfileId = 1;
            var jobSetting = new LantavoPrintQualitySetting { Id = 5 }.CreateFilters();

            preset.ApplySettingTo(jobSetting);
            jobSetting.IccSetting.RgbInputProfileId = 2;

            Assert.Equal(5, jobSetting.Id);
            Assert.Equal(LantavoColorManagementColorSpace.Lab, jobSetting.ColorManagementColorSpace);
            Assert.Equal(1, preset.IccSetting.RgbInputProfileId);
            Assert.NotSame(preset.Setting.FilterChainRgb, jobSetting.FilterChainRgb);
        }

        [Fact]
        public void ExportKeepsOnlyEnabledEntries()
        {
            var stamps = new LantavoEnabledListEntriesContainer(typeof(LantavoStampPreset));
            stamps.Add(new ILantavoListEntry[] { new LantavoStampPreset { Id = 4 }, new LantavoStampPreset { Id = 5 } });
            stamps.Entries[1].IsEnabled = false;
            var folding = new LantavoEnabledListEntriesContainer(typeof(LantavoFoldingPreset)) { IsEnabled = false };
            folding.Add(new ILantavoListEntry[] { new LantavoFoldingPreset { Id = 1 } });
            var enabled = new LantavoEnabledListOfEnabledListEntriesContainer();
            enabled.Add(stamps);
            enabled.Add(folding);

            var export = new LantavoListOfListEntriesContainer(enabled);

            Assert.Equal("1", export.Header.HeaderVersion);
            var exported = Assert.Single(export.Entries);
            Assert.Equal(typeof(LantavoStampPreset).FullName, exported.FullName);
            Assert.Equal(4, Assert.Single(exported.Entries).Id);
        }

        [Fact]
        public void OutputParameterFollowsTheCompressionOfTheColourDepth()
        {
            var setting = new LantavoFileFormatOutputSetting { ImageDataFormat = LantavoImageDataOutputFormat.Tiff };
            setting.FileCompressionMono.Method = LantavoFileCompressionMethod.Group4;
            setting.FileCompressionColor.Method = LantavoFileCompressionMethod.Jpeg;
            setting.FileCompressionColor.Value = 80;
            setting.Title.Value = "Plan A";

            Assert.Equal("/compression=group4 /title=\"Plan A\" ", setting.GetGraphicsEngineParameter(LantavoFileFormatOutputSetting.Convert(LantavoColorMode.BlackWhite)));
            Assert.Equal("/compression=jpeg /quality=80 /title=\"Plan A\" ", setting.GetGraphicsEngineParameter(LantavoFileFormatOutputSetting.Convert(LantavoColorMode.Color)));
            Assert.Equal("tif", setting.GraphicsEngineIdentifier);
            Assert.True(setting.MultipageAllowed);
        }


        [Fact]
        public void UnitaryScalingReadsSharedValuesAndWritesAll()
        {
            var first = new LantavoScalingSetting { ScaleBy = LantavoScaleBy.Factor, Factor = 0.5 };
            var second = new LantavoScalingSetting { ScaleBy = LantavoScaleBy.Factor, Factor = 2.0 };
            var unitary = new LantavoUnitaryScalingSetting(new[] { first, second });

            Assert.Equal(LantavoScaleBy.Factor, unitary.ScaleBy);
            Assert.Equal(LantavoUnitaryScalingSetting.NonUnitaryFactor, unitary.Factor);

            unitary.Factor = 1.5;

            Assert.Equal(1.5, first.Factor);
            Assert.Equal(1.5, unitary.Factor);
        }
    }
}
