/*
 * Builds eight fixed, system-tagged folding presets in memory and hands each one to the base
 * preset manager through SystemUserList.AddListEntry. The class declares only a constructor, which
 * forwards fixed arguments to LantavoPresetManager, and the InitSystemList override.
 * InitSystemList needs SystemUserList to exist before it runs, so the base class must create that
 * list before calling it. Preset 1 turns folding off and has no mappings. Presets 2 to 8 turn
 * folding on, and each carries an ordered list of LantavoRollWidthMapping entries. Each entry ties
 * a roll width and a media size id to short- and long-edge millimetre ranges, a folding program
 * number and fallback rotations, and every preset is fully filled before it is added in Id order.
 */
using System;
using De.DorraRo;
using De.DorraRo.Model;
using Ninject;

namespace De.Lantavo.Server
{
    /// <summary>
    /// This manager holds the fixed system folding presets and serves them through
    /// ILantavoFoldingPresetProvider. Storage and change notification are left to the generic
    /// preset manager.
    /// </summary>
    public class LantavoFoldingPresetManager : LantavoPresetManager<LantavoFoldingPreset>, ILantavoFoldingPresetProvider
    {
        /// <summary>
        /// Ninject picks this constructor because of [Inject] and supplies both managers. Every
        /// other argument passed to the base is fixed: LantavoChanges.FoldingPreset, the name
        /// "folding_presets.xml", and the positional values true, null, true. Their meaning comes
        /// from the LantavoPresetManager signature, so check that signature before reordering or
        /// changing them. The body is empty, so all setup runs in the base class.
        /// </summary>
        [Inject]
        public LantavoFoldingPresetManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager)
            : base(LantavoChanges.FoldingPreset, "folding_presets.xml", sessionManager, settingManager, true, null, true)
        {
        }

        /// <summary>
        /// Fills the system list with the fixed standard folding presets.
        /// </summary>
        protected override void InitSystemList()
        {
            // The method fills SystemUserList in place, so the base must have created that list
            // first. If it is still null, the call stops at once with an InvalidOperationException
            // whose message names SystemUserList. Without this check it would fail later with a
            // NullReferenceException at the first AddListEntry.
            if (SystemUserList == null)
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", "SystemUserList"));

            // Preset Id 1 is the only one here created with IsActive true; presets 2 to 8 all
            // start inactive. It is also the only one with DoFolding false and IconKey Off, and no
            // RollWidthMappings are added to it. Every preset in this method is visible, tagged
            // LantavoTagType.System and has UseLegendPosition false. SetLocalizedDisplayName is
            // chained on the initializer, and its return value is what gets stored and added.
            var nf = new LantavoFoldingPreset
            {
                Id = 1,
                IsActive = true,
                IsVisible = true,
                TagType = LantavoTagType.System,
                DoFolding = false,
                UseLegendPosition = false,
                IconKey = LantavoFoldingPresetIconKey.Off,
            }.SetLocalizedDisplayName("FoldingPreset_NoFolding_Name", "No folding");
            // Added first, so it is the first entry this method puts into SystemUserList; the
            // others follow in Id order 2 to 8.
            SystemUserList.AddListEntry(nf);

            // Preset Id 2 gets four mappings, for roll widths 880, 620, 440 and 310. All four use
            // FoldingProgramNumber 1, Center alignment, a BottomRight legend, DelayForNextPage 0,
            // and fallback rotations of 270 for landscape and 90 for portrait.
            var automaticChan = new LantavoFoldingPreset
            {
                Id = 2,
                IsActive = false,
                IsVisible = true,
                TagType = LantavoTagType.System,
                DoFolding = true,
                UseLegendPosition = false,
                IconKey = LantavoFoldingPresetIconKey.Automatic,
            }.SetLocalizedDisplayName("FoldingPreset_AutoChn_Name", "Auto Chn");

            // Roll width 880 with media size id 1002 covers short edges from 625 to 885 and long
            // edges from 800 to 6000. The short-edge top sits 5 mm past the roll width, and the
            // same +5 step holds for the other three rolls in this preset (620→625, 440→445,
            // 310→315). Every range state in this method is RangeValueUndefined. SnapToLength is
            // non-empty only in DLA Snap.
            automaticChan.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 1,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6000,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 800,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 1002,
                RollWidth = 880,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 885,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 625,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // Roll width 620 uses media size id 1004. Its short-edge maximum of 625 equals the
            // minimum of the 880 mapping, so the short-edge bands of this preset meet end to end:
            // 625–885, 445–625, 315–445 and 290–315. Together they cover 290 to 885 with no gap,
            // and each shared bound, such as 625, appears in two neighbouring mappings. The long
            // edge here starts at 625.
            automaticChan.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 1,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6000,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 625,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 1004,
                RollWidth = 620,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 625,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 445,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });


            // Roll width 440 uses media size id 1006, with short edges 315 to 445 and long edges
            // 500 to 6000. Because the long-edge minimum of 500 is above the short-edge maximum of
            // 445, every sheet in this band has a long edge strictly longer than its short edge.
            // The 880 band differs here: its ranges 625–885 and 800–6000 overlap.
            automaticChan.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 1,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6000,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 500,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 1006,
                RollWidth = 440,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 445,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 315,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // Roll width 310 with media size id 1019 is the narrowest band of the preset, with
            // short edges 290 to 315 and long edges 290 to 6000. Because both minimums are 290, a
            // 290 × 290 sheet lies inside both ranges. A 280 mm short edge falls below every Auto
            // Chn short-edge band.
            automaticChan.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 1,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6000,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 290,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 1019,
                RollWidth = 310,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 315,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 290,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });
            // Auto Chn goes into the list only after all four mappings are attached, so
            // AddListEntry receives the complete preset. The mappings stay in the order added,
            // widest roll first and narrowest last.
            SystemUserList.AddListEntry(automaticChan);

            // Preset Id 3 carries six mappings, for rolls 914.40, 841, 594 and 420, and twice for
            // 297. Unlike Auto Chn, its FoldingProgramNumber changes per mapping (6, 1, 2, 1, 2,
            // 2). Every long-edge range is 305 to 6000 except in the last mapping, which has its
            // own 290 to 305 range.
            var automaticDin = new LantavoFoldingPreset
                {
                    Id = 3,
                    IsActive = false,
                    IsVisible = true,
                    TagType = LantavoTagType.System,
                    DoFolding = true,
                    UseLegendPosition = false,
                    IconKey = LantavoFoldingPresetIconKey.Automatic,
                }.SetLocalizedDisplayName("FoldingPreset_AutoDin_Name", "Auto DIN");

            // Roll width 914.40 uses media size id 1007 and FoldingProgramNumber 6, the only use
            // of 6 in this method. Short edges run from 847 to 920, and the top sits 5.6 mm above
            // the roll width. The first five DIN mappings all share long edges 305 to 6000, so
            // only their short-edge ranges tell them apart.
            automaticDin.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 6,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6000,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 305,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 1007,
                RollWidth = 914.40,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 920,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 847,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // Roll width 841 uses media size id 100 and program 1, with short edges 600 to 847,
            // six millimetres above the roll width at the top. The DIN short-edge bands chain
            // downward through shared bounds: 847–920, 600–847, 426–600, 305–426 and 290–305.
            // Media size id 100 with roll width 841 recurs in Auto JIS, Auto JPN1 and Auto JPN2,
            // each time with a different short-edge range.
            automaticDin.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 1,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6000,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 305,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 100,
                RollWidth = 841,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 847,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 600,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // Roll width 594 uses media size id 101 and program 2, with short edges 426 to 600. It
            // shares 600 with the band above and 426 with the band below. A sheet with a 500 mm
            // short edge and a 1000 mm long edge fits both ranges of this mapping only: 500 lies
            // outside every other DIN short-edge band.
            automaticDin.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 2,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6000,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 305,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 101,
                RollWidth = 594,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 600,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 426,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // Roll width 420 uses media size id 102 and program 1, with short edges 305 to 426 and
            // long edges 305 to 6000. The short-edge floor equals the long-edge floor, so the
            // smallest sheet this band covers is 305 × 305.
            automaticDin.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 1,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6000,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 305,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 102,
                RollWidth = 420,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 426,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 305,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // This is the first of two mappings for roll 297 and media size id 103, both with
            // program 2. It takes short edges from 290 to 305, which is 7 mm below to 8 mm above
            // the roll width, and long edges from 305 to 6000. It uses the usual 270/90 fallback
            // rotations.
            automaticDin.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 2,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6000,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 305,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 103,
                RollWidth = 297,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 305,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 290,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // The second 297 mapping keeps media size id 103 and program 2 but swaps which edge
            // sits near the roll width: the long edge must be 290 to 305 and the short edge 200 to
            // 220. Its fallback rotations also change, to 90 for landscape and 180 for portrait. A
            // 210 × 297 sheet matches only this mapping, and a 297 × 420 sheet matches only the
            // previous one. A 300 × 300 sheet matches neither, and no other DIN mapping either.
            automaticDin.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle90,
                FallbackRotationPortrait = LantavoRotation.Angle180,
                FoldingProgramNumber = 2,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 305,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 290,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 103,
                RollWidth = 297,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 220,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 200,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // Auto DIN joins the list with all six mappings in place. Both entries for media size
            // id 103 stay, and nothing in this method merges mappings that share a media size id
            // or roll width.
            SystemUserList.AddListEntry(automaticDin);

            // Preset Id 4 uses a single roll, width 279.4 with media size id 1016, and splits it
            // into ten mappings by long-edge length only. All ten share short edges 273.05 to
            // 285.75, which is 6.35 mm either side of the roll width, plus program 2 and the
            // 270/90 fallback rotations. It is the only preset that fills SnapToLength.
            var dlaSnap = new LantavoFoldingPreset
                {
                    Id = 4,
                    IsActive = false,
                    IsVisible = true,
                    TagType = LantavoTagType.System,
                    DoFolding = true,
                    UseLegendPosition = false,
                    IconKey = LantavoFoldingPresetIconKey.Automatic,
                }.SetLocalizedDisplayName("FoldingPreset_DlaSnap_Name", "DLA Snap");

            // The first long-edge band runs from 279.4 up to 432.05400000000003. SnapToLength
            // gives the same two ends as text joined by a semicolon, with the maximum written as
            // 432.054. The band starts at the roll width, so its smallest sheet is 273.05 × 279.4.
            dlaSnap.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 2,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 432.05400000000003,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 279.4,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 1016,
                RollWidth = 279.4,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 285.75,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 273.05,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = "279.4;432.054"
            });

            // The second band runs from 432.308 to 596.9. Its minimum is the previous maximum plus
            // 0.254 (432.054 + 0.254 = 432.308), and every later band starts the same 0.254 above
            // the one before. So, unlike the Chan, DIN, JIS, JPN and USA bands, these ranges leave
            // a small gap instead of sharing a bound.
            dlaSnap.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 2,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 596.9,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 432.308,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 1016,
                RollWidth = 279.4,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 285.75,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 273.05,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = "432.308;596.9;"
            });

            // The third band runs from 597.154 (596.9 + 0.254) up to 673.0999999999999. A 600 mm
            // long edge on this roll lands here. SnapToLength writes this band's ends as 597.154
            // and 673.1.
            dlaSnap.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 2,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 673.0999999999999,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 597.154,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 1016,
                RollWidth = 279.4,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 285.75,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 273.05,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = "597.154;673.1"
            });

            // The fourth band runs from 673.354 (673.1 + 0.254) to 723.9. From here on, successive
            // maxima step by 50.8 mm: 723.9, 774.7, 825.5, 876.3, 927.1 and 977.9. For example,
            // 774.7 − 723.9 = 50.8.
            dlaSnap.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 2,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 723.9,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 673.354,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 1016,
                RollWidth = 279.4,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 285.75,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 273.05,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = "673.354;723.9"
            });

            // The fifth band runs from 724.154 up to 774.6999999999999. A 750 mm long edge matches
            // this mapping only. A 723.95 mm long edge falls in the 0.254 gap between this band
            // and the previous one and matches neither.
            dlaSnap.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 2,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 774.6999999999999,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 724.154,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 1016,
                RollWidth = 279.4,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 285.75,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 273.05,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = "724.154;774.7"
            });

            // The sixth band runs from 774.954 to 825.5, with snap text "774.954;825.5". Only the
            // long-edge range and SnapToLength change between DLA mappings. Media size id, roll
            // width, short-edge range, program and rotations are repeated literally in all ten
            // entries, so an edit to any of them must be made ten times.
            dlaSnap.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 2,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 825.5,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 774.954,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 1016,
                RollWidth = 279.4,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 285.75,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 273.05,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = "774.954;825.5"
            });

            // The seventh band starts at the literal 825.7539999999999, while its snap text writes
            // the start as 825.754. The numeric range and the string are not written identically,
            // so code that compares one with the other meets that difference in the last digits.
            // The band ends at 876.3.
            dlaSnap.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 2,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 876.3,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 825.7539999999999,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 1016,
                RollWidth = 279.4,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 285.75,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 273.05,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = "825.754;876.3"
            });

            // The eighth band runs from 876.5539999999999 up to 927.0999999999999. It has the same
            // 0.254 gap below it and the same 50.8 mm step between maxima as its neighbours.
            dlaSnap.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 2,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 927.0999999999999,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 876.5539999999999,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 1016,
                RollWidth = 279.4,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 285.75,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 273.05,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = "876.554;927.1"
            });

            // The ninth band runs from 927.3539999999999 to 977.9, the last of the 50.8 mm steps
            // between maxima.
            dlaSnap.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 2,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 977.9,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 927.3539999999999,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 1016,
                RollWidth = 279.4,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 285.75,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 273.05,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = "927.354;977.9"
            });

            // The last DLA band takes long edges from 978.1539999999999 up to 2489.2. Its
            // SnapToLength is empty, the only empty one in this preset. Its maximum is well below
            // the 6000 or 6096 used as upper bounds elsewhere, so a 3000 mm long edge on this roll
            // matches no DLA Snap mapping.
            dlaSnap.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 2,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 2489.2,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 978.1539999999999,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 1016,
                RollWidth = 279.4,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 285.75,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 273.05,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // DLA Snap enters the list with its ten long-edge bands in ascending order.
            SystemUserList.AddListEntry(dlaSnap);

            // Preset Id 5 has five mappings, for rolls 841, 728, 515, 364 and 257; the first four
            // use program 1 and the last uses program 0. Each short-edge maximum is the roll width
            // plus 5 (846, 733, 520, 369, 262). Each band's minimum is the next band's maximum, so
            // together they cover short edges from 200 to 846.
            var automaticJis = new LantavoFoldingPreset
                {
                    Id = 5,
                    IsActive = false,
                    IsVisible = true,
                    TagType = LantavoTagType.System,
                    DoFolding = true,
                    UseLegendPosition = false,
                    IconKey = LantavoFoldingPresetIconKey.Automatic,
                }.SetLocalizedDisplayName("FoldingPreset_AutoJis_Name", "Auto JIS");

            // Roll width 841 uses media size id 100, the same id and width as the second Auto DIN
            // mapping. Here the short edges run from 733 to 846 and the long edges from 600 to
            // 6000, instead of 600–847 and 305–6000.
            automaticJis.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 1,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6000,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 600,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 100,
                RollWidth = 841,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 846,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 733,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // Roll width 728 uses media size id 750, with short edges 520 to 733. It shares 733
            // with the band above and 520 with the band below. The long edge also starts at 520,
            // so the smallest sheet here is 520 × 520.
            automaticJis.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 1,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6000,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 520,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 750,
                RollWidth = 728,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 733,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 520,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // Roll width 515 uses media size id 751, with short edges 369 to 520 and long edges
            // 380 to 6000. A 400 × 600 sheet matches this mapping: 400 lies in 369–520 and outside
            // every other JIS short-edge band, and 600 lies in 380–6000.
            automaticJis.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 1,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6000,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 380,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 751,
                RollWidth = 515,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 520,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 369,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // Roll width 364 uses media size id 753, with short edges 262 to 369 and long edges
            // 270 to 6000. The long-edge floor is only 8 mm above the short-edge floor.
            automaticJis.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 1,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6000,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 270,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 753,
                RollWidth = 364,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 369,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 262,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // The narrowest JIS band, roll 257 with media size id 754, differs from the other four
            // in three ways. It uses FoldingProgramNumber 0, fallback rotations of 180 for
            // landscape and 90 for portrait, and a closed long-edge range of 280 to 369. A 210 ×
            // 300 sheet fits, but 210 × 400 does not, because 400 exceeds 369 and 210 is below
            // every other JIS short-edge band.
            automaticJis.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle180,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 0,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 369,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 280,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 754,
                RollWidth = 257,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 262,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 200,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // Auto JIS is added with its five mappings, widest roll first.
            SystemUserList.AddListEntry(automaticJis);

            // Preset Id 6 maps rolls 841, 594, 420, 297 and 210 to media size ids 100 to 104 in
            // that order. The first four use FoldingProgramNumber 10 and the 270/90 fallbacks, and
            // the last uses program 0 with 90/180. Short-edge maxima are the roll width plus 5,
            // and the bands chain through the shared bounds 599, 425, 302 and 215.
            var automaticJpn1 = new LantavoFoldingPreset
                {
                    Id = 6,
                    IsActive = false,
                    IsVisible = true,
                    TagType = LantavoTagType.System,
                    DoFolding = true,
                    UseLegendPosition = false,
                    IconKey = LantavoFoldingPresetIconKey.Automatic,
                }.SetLocalizedDisplayName("FoldingPreset_AutoJpn1_Name", "Auto JPN1");

            // Roll width 841 uses media size id 100, with short edges 599 to 846 and long edges
            // 600 to 6000. Apart from program number 10, this mapping matches the first Auto JPN2
            // mapping field for field.
            automaticJpn1.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 10,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6000,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 600,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 100,
                RollWidth = 841,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 846,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 599,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // Roll width 594 uses media size id 101, with short edges 425 to 599. The long edge
            // must still reach 600. So a 500 × 580 sheet matches no Auto JPN1 mapping, even though
            // 500 lies in this short-edge band.
            automaticJpn1.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 10,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6000,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 600,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 101,
                RollWidth = 594,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 599,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 425,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // Roll width 420 uses media size id 102, with short edges 302 to 425 and long edges
            // 420 to 6000. Here the long-edge floor equals the roll width.
            automaticJpn1.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 10,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6000,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 420,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 102,
                RollWidth = 420,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 425,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 302,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // Roll width 297 uses media size id 103, with short edges 215 to 302 and long edges
            // 305 to 6000. It is the last Auto JPN1 mapping whose long edge runs to 6000. The
            // matching Auto JPN2 entry starts its long edges at 297 instead.
            automaticJpn1.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 10,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6000,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 305,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 103,
                RollWidth = 297,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 302,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 215,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // Roll 210 uses media size id 104 and program 0, with the 90/180 fallback pair also
            // used by the last Auto DIN and Auto JPN2 mappings. Short edges are limited to 205–215
            // and long edges to 280–305. So a 210 × 297 sheet fits here, while a 200 × 297 sheet
            // matches no Auto JPN1 mapping.
            automaticJpn1.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle90,
                FallbackRotationPortrait = LantavoRotation.Angle180,
                FoldingProgramNumber = 0,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 305,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 280,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 104,
                RollWidth = 210,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 215,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 205,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // Auto JPN1 is added complete. Its first four mappings reuse media size ids 100 to 103
            // with the same roll widths those ids have in Auto DIN.
            SystemUserList.AddListEntry(automaticJpn1);

            // Preset Id 7 repeats Auto JPN1's rolls, media size ids and short-edge bands in its
            // first four mappings, but with FoldingProgramNumber 13 instead of 10. Its fourth and
            // fifth mappings have different range bounds, so the two presets do not accept exactly
            // the same sheets.
            var automaticJpn2 = new LantavoFoldingPreset
                {
                    Id = 7,
                    IsActive = false,
                    IsVisible = true,
                    TagType = LantavoTagType.System,
                    DoFolding = true,
                    UseLegendPosition = false,
                    IconKey = LantavoFoldingPresetIconKey.Automatic,
                }.SetLocalizedDisplayName("FoldingPreset_AutoJpn2_Name", "Auto JPN2");

            // Roll width 841 uses media size id 100, with short edges 599 to 846, long edges 600
            // to 6000 and program 13.
            automaticJpn2.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 13,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6000,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 600,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 100,
                RollWidth = 841,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 846,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 599,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // Roll width 594 uses media size id 101, with short edges 425 to 599 and long edges
            // 600 to 6000. These are the same bounds as in the Auto JPN1 entry.
            automaticJpn2.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 13,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6000,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 600,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 101,
                RollWidth = 594,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 599,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 425,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // Roll width 420 uses media size id 102, with short edges 302 to 425 and long edges
            // 420 to 6000, again matching Auto JPN1 except for the program number.
            automaticJpn2.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 13,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6000,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 420,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 102,
                RollWidth = 420,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 425,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 302,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // Roll width 297 uses media size id 103. Its long-edge minimum of 297 is 8 mm below
            // Auto JPN1's 305. So a 250 × 300 sheet matches this mapping but no Auto JPN1 mapping.
            automaticJpn2.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 13,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6000,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 297,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 103,
                RollWidth = 297,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 302,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 215,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // Roll 210 uses media size id 104, program 0 and rotations 90/180. Compared with Auto
            // JPN1, the short-edge range widens to 200–215 and the long-edge range narrows to
            // 280–302. So a 200 × 290 sheet matches here but not in Auto JPN1, and a 210 × 304
            // sheet matches in Auto JPN1 but nowhere in Auto JPN2.
            automaticJpn2.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle90,
                FallbackRotationPortrait = LantavoRotation.Angle180,
                FoldingProgramNumber = 0,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 302,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 280,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 104,
                RollWidth = 210,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 215,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 200,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // Auto JPN2 is added right after Auto JPN1, keeping Ids 6 and 7 in order in the list.
            SystemUserList.AddListEntry(automaticJpn2);


            // Preset Id 8 has the most mappings of any preset built here, nine, and uses 6096
            // instead of 6000 as the top of each long-edge range. In the first eight mappings,
            // each short-edge maximum is the roll width plus 6.35 (914.4 + 6.35 = 920.75), and the
            // short-edge bands share bounds all the way from 920.75 down to 273.05. Long-edge
            // minimums follow the next smaller roll width.
            var automaticUsa = new LantavoFoldingPreset
                {
                    Id = 8,
                    IsActive = false,
                    IsVisible = true,
                    TagType = LantavoTagType.System,
                    DoFolding = true,
                    UseLegendPosition = false,
                    IconKey = LantavoFoldingPresetIconKey.Automatic,
                }.SetLocalizedDisplayName("FoldingPreset_AutoUsa_Name", "Auto USA");

            // Roll width 914.4 uses media size id 1007 and program 3. Long edges start at
            // 863.5999999999999, the next roll width 863.6 written with trailing digits. Short
            // edges run from 869.9499999999999 to 920.75. Media size id 1007 also appears in Auto
            // DIN's first mapping, there with roll width 914.40 and short edges 847 to 920.
            automaticUsa.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 3,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6096,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 863.5999999999999,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 1007,
                RollWidth = 914.4,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 920.75,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 869.9499999999999,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // Roll width 863.6 uses media size id 1008 and program 10. Its short-edge maximum is
            // the literal 869.9499999999999, the same literal as the 914.4 band's minimum, so the
            // two bands meet at exactly that value. Short edges run down to 768.3499999999999, and
            // long edges start at 762.
            automaticUsa.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 10,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6096,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 762,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 1008,
                RollWidth = 863.6,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 869.9499999999999,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 768.3499999999999,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // Roll width 762 uses media size id 1009 and FoldingProgramNumber 15, the only 15 in
            // this method. Short edges run from 615.95 to 768.35, a band 152.4 mm wide. Long edges
            // run from 609.6, the next roll width, to 6096.
            automaticUsa.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 15,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6096,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 609.5999999999999,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 1009,
                RollWidth = 762,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 768.3499999999999,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 615.9499999999999,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // Roll width 609.6 uses media size id 1010 and program 3. Short edges run from 565.15
            // to 615.95, a band 50.8 mm wide. Long edges start at 558.8, the next roll width.
            automaticUsa.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 3,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6096,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 558.8,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 1010,
                RollWidth = 609.6,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 615.9499999999999,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 565.15,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // Roll width 558.8 uses media size id 1011 and program 1, with short edges 463.55 to
            // 565.15 and long edges from 457.2. A 500 × 700 sheet lands here: 500 lies inside this
            // short-edge band and outside every other USA band, and 700 is above 457.2.
            automaticUsa.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 1,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6096,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 457.2,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 1011,
                RollWidth = 558.8,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 565.15,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 463.54999999999995,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // Roll width 457.2 uses media size id 1012 and program 3. Its short-edge band, 438.15
            // to 463.55, is only 25.4 mm wide. Long edges start at 431.8.
            automaticUsa.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 3,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6096,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 431.79999999999995,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 1012,
                RollWidth = 457.2,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 463.54999999999995,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 438.15,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // Roll width 431.8 uses media size id 1013 and program 1. Short edges run from 285.75
            // to 438.15, 152.4 mm, as wide as the 762 band. Long edges start at 279.4.
            automaticUsa.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 1,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6096,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 279.4,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 1013,
                RollWidth = 431.8,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 438.15,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 285.75,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // Roll width 279.4 uses media size id 1016 and program 2, with short edges 273.05 to
            // 285.75, the same roll, id, program and short-edge range that DLA Snap splits into
            // ten bands. Here a single mapping covers every long edge from 279.4 to 6096, and
            // SnapToLength is empty.
            automaticUsa.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 2,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 6096,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 279.4,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 1016,
                RollWidth = 279.4,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 285.75,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 273.05,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // This second 279.4 mapping, with media size id 1016 and program 1, swaps the roles of
            // the edges as the last Auto DIN entry does. The long edge must lie in 273.05–285.75
            // and the short edge in 209.55–222.25, but the 270/90 fallbacks stay. A 216 × 280
            // sheet matches only this mapping, and a 279.4 × 431.8 sheet matches only the previous
            // one.
            automaticUsa.RollWidthMappings.Add(new LantavoRollWidthMapping
            {
                Alignment = LantavoAnchorRoll.Center,
                DelayForNextPage = 0,
                FallbackRotationLandscape = LantavoRotation.Angle270,
                FallbackRotationPortrait = LantavoRotation.Angle90,
                FoldingProgramNumber = 1,
                LegendLocation = LantavoCorner.BottomRight,
                LongEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 285.75,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 273.05,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                MediaSizeId = 1016,
                RollWidth = 279.4,
                ShortEdgeRange = new LantavoMillimeterRange
                {
                    Maximum = 222.25,
                    MaximumRangeValueState = LantavoRangeValueState.RangeValueUndefined,
                    Minimum = 209.54999999999998,
                    MinimumRangeValueState = LantavoRangeValueState.RangeValueUndefined
                },
                SnapToLength = string.Empty
            });

            // Auto USA is the last preset this method adds. Ids are fixed literals, not generated,
            // so a new system preset added here needs an Id other than 1 to 8.
            SystemUserList.AddListEntry(automaticUsa);
        }
    }
}
