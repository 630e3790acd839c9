/*
 * Builds the fixed catalogue of system page sizes for this preset manager by overriding the
 * InitSystemList hook. The method first requires SystemUserList to exist and throws otherwise, so
 * the caller must create that list before invoking it. It then appends 178 LantavoPageSize entries
 * with Ids 1 through 178, in ascending order and without gaps. Each entry is tagged
 * LantavoTagType.System and carries a GroupId from 1 to 12 that buckets it by paper family. Every
 * size is written as width by height in millimetres, and inch-based formats are converted at 25.4
 * mm per inch. Only some entries in groups 2 to 10 start out active.
 */
using System;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
    public partial class LantavoPageSizeSubManager : LantavoPresetSubManager<LantavoPageSize>
    {
        /// <summary>
        /// Fills SystemUserList one AddListEntry call at a time. Any reordering or removal changes
        /// which Id sits at which position. The list's behaviour on a repeated Id or a repeated
        /// call depends on AddListEntry, so Ids must stay unique across the whole method.
        /// </summary>
        protected override void InitSystemList()
        {
            // This guard runs before any entry is added, so a missing list fails with nothing
            // half-filled. The property name is passed as the argument for the {0} placeholder in
            // the message.
            if (SystemUserList == null)
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created",
                                                                                  "SystemUserList"));

            // Id 1 is a placeholder and the only entry that sets IsVisible, here to false. Its
            // width and height of -1 lie outside every real size below, so no real page can match
            // it. It has no ShortName, and it sits alone in GroupId 1.
            SystemUserList.AddListEntry(new LantavoPageSize{
			Width=-1d,
			Height=-1d,
			Id=1,
			DisplayName="Unknown",
			GroupId=1,
			IsActive=false,
			IsVisible=false,
			TagType=LantavoTagType.System
		});
		// GroupId 2 holds the ISO A series, Ids 2 to 8. Each entry there has a ShortName equal to
		// its sheet name ("A0" to "A6"). Width is the short side and height the long side, as in
		// every upright entry in this method.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=841d,
			Height=1189d,
			Id=2,
			DisplayName="ISO A0 841x1189",
			GroupId=2,
			IsActive=true,
			ShortName="A0",
			TagType=LantavoTagType.System
		});
		// Each A size halves the long side of the one before and rounds down. A0's 1189 halved is
		// 594.5, written 594, and A0's short side of 841 becomes A1's long side.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=594d,
			Height=841d,
			Id=3,
			DisplayName="ISO A1 594x841",
			GroupId=2,
			IsActive=true,
			ShortName="A1",
			TagType=LantavoTagType.System
		});
		// A2 stays active like A0, A1, A3 and A4. These five, with the B1/B2, ANSI, Arch, CHN and
		// JIS B1–B4 entries, are the only ones created with IsActive true.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=420d,
			Height=594d,
			Id=4,
			DisplayName="ISO A2 420x594",
			GroupId=2,
			IsActive=true,
			ShortName="A2",
			TagType=LantavoTagType.System
		});
		// Worked step: A2 is 420x594, and half of 594 is 297, which gives A3 at 297x420.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=297d,
			Height=420d,
			Id=5,
			DisplayName="ISO A3 297x420",
			GroupId=2,
			IsActive=true,
			ShortName="A3",
			TagType=LantavoTagType.System
		});
		// A4 at 210x297 is the last active ISO A size. 420/2 = 210 gives its short side.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=210d,
			Height=297d,
			Id=6,
			DisplayName="ISO A4 210x297",
			GroupId=2,
			IsActive=true,
			ShortName="A4",
			TagType=LantavoTagType.System
		});
		// A5 and A6 are created inactive although they belong to the same group as the active
		// A0–A4.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=148d,
			Height=210d,
			Id=7,
			DisplayName="ISO A5 148x210",
			GroupId=2,
			IsActive=false,
			ShortName="A5",
			TagType=LantavoTagType.System
		});
		// A6 closes GroupId 2. The next Id starts the B series in a new group.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=105d,
			Height=148d,
			Id=8,
			DisplayName="ISO A6 105x148",
			GroupId=2,
			IsActive=false,
			ShortName="A6",
			TagType=LantavoTagType.System
		});
		// GroupId 3 holds ISO B0–B6, Ids 9 to 15, with ShortNames "B0" to "B6". B0 itself is
		// inactive.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=1000d,
			Height=1414d,
			Id=9,
			DisplayName="ISO B0 1000x1414",
			GroupId=3,
			IsActive=false,
			ShortName="B0",
			TagType=LantavoTagType.System
		});
		// Only B1 and B2 are active in GroupId 3. B1 halves B0's 1414 long side to 707.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=707d,
			Height=1000d,
			Id=10,
			DisplayName="ISO B1 707x1000",
			GroupId=3,
			IsActive=true,
			ShortName="B1",
			TagType=LantavoTagType.System
		});
		// B2 at 500x707 is the second and last active B size.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=500d,
			Height=707d,
			Id=11,
			DisplayName="ISO B2 500x707",
			GroupId=3,
			IsActive=true,
			ShortName="B2",
			TagType=LantavoTagType.System
		});
		// B3 to B6 are inactive. 707/2 = 353.5 is written as 353.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=353d,
			Height=500d,
			Id=12,
			DisplayName="ISO B3 353x500",
			GroupId=3,
			IsActive=false,
			ShortName="B3",
			TagType=LantavoTagType.System
		});
		// B4 at 250x353 has the same dimensions as the later "Envelope B4" and "B4 (ISO)" entries
		// in GroupId 12, which differ only by Id and group.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=250d,
			Height=353d,
			Id=13,
			DisplayName="ISO B4 250x353",
			GroupId=3,
			IsActive=false,
			ShortName="B4",
			TagType=LantavoTagType.System
		});
		// B5 at 176x250 has the same dimensions as the later "Envelope B5" entry at Id 94.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=176d,
			Height=250d,
			Id=14,
			DisplayName="ISO B5 176x250",
			GroupId=3,
			IsActive=false,
			ShortName="B5",
			TagType=LantavoTagType.System
		});
		// B6 closes GroupId 3. Its 125x176 matches "PRC Envelope #3" at Id 158.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=125d,
			Height=176d,
			Id=15,
			DisplayName="ISO B6 125x176",
			GroupId=3,
			IsActive=false,
			ShortName="B6",
			TagType=LantavoTagType.System
		});
		// GroupId 4 holds ISO C0–C6, Ids 16 to 22, and all of them are inactive. JIS C0–C4 later
		// repeat the same dimensions under other Ids.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=917d,
			Height=1297d,
			Id=16,
			DisplayName="ISO C0 917x1297",
			GroupId=4,
			IsActive=false,
			ShortName="C0",
			TagType=LantavoTagType.System
		});
		// C1 halves C0's 1297 long side to 648 (648.5 written 648).
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=648d,
			Height=917d,
			Id=17,
			DisplayName="ISO C1 648x917",
			GroupId=4,
			IsActive=false,
			ShortName="C1",
			TagType=LantavoTagType.System
		});
		// C2 at 458x648 shares its size with JIS C2 at Id 58.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=458d,
			Height=648d,
			Id=18,
			DisplayName="ISO C2 458x648",
			GroupId=4,
			IsActive=false,
			ShortName="C2",
			TagType=LantavoTagType.System
		});
		// C3 at 324x458 is repeated in GroupId 12 as "Envelope C3" and "PRC Envelope #10".
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=324d,
			Height=458d,
			Id=19,
			DisplayName="ISO C3 324x458",
			GroupId=4,
			IsActive=false,
			ShortName="C3",
			TagType=LantavoTagType.System
		});
		// C4 at 229x324 is repeated as "Envelope C4" and "PRC Envelope #9". Because several
		// entries share one size, size alone does not identify an entry here, while Id does.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=229d,
			Height=324d,
			Id=20,
			DisplayName="ISO C4 229x324",
			GroupId=4,
			IsActive=false,
			ShortName="C4",
			TagType=LantavoTagType.System
		});
		// C5 at 162x229 is repeated as "Envelope C5" at Id 88.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=162d,
			Height=229d,
			Id=21,
			DisplayName="ISO C5 162x229",
			GroupId=4,
			IsActive=false,
			ShortName="C5",
			TagType=LantavoTagType.System
		});
		// C6 closes GroupId 4. Its 114x162 matches "Envelope C6" at Id 91.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=114d,
			Height=162d,
			Id=22,
			DisplayName="ISO C6 114x162",
			GroupId=4,
			IsActive=false,
			ShortName="C6",
			TagType=LantavoTagType.System
		});
		// GroupId 5 holds the D series, Ids 23 to 29, with ShortNames "D0" to "D6", and all of
		// them are inactive.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=771d,
			Height=1091d,
			Id=23,
			DisplayName="ISO D0 771x1091",
			GroupId=5,
			IsActive=false,
			ShortName="D0",
			TagType=LantavoTagType.System
		});
		// D1 halves D0's 1091 long side to 545, the same rounding-down rule as the A, B and C
		// series.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=545d,
			Height=771d,
			Id=24,
			DisplayName="ISO D1 545x771",
			GroupId=5,
			IsActive=false,
			ShortName="D1",
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=385d,
			Height=545d,
			Id=25,
			DisplayName="ISO D2 385x545",
			GroupId=5,
			IsActive=false,
			ShortName="D2",
			TagType=LantavoTagType.System
		});
		// D3 at 272x385: 545/2 = 272.5 rounds down to 272.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=272d,
			Height=385d,
			Id=26,
			DisplayName="ISO D3 272x385",
			GroupId=5,
			IsActive=false,
			ShortName="D3",
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=192d,
			Height=272d,
			Id=27,
			DisplayName="ISO D4 192x272",
			GroupId=5,
			IsActive=false,
			ShortName="D4",
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=136d,
			Height=192d,
			Id=28,
			DisplayName="ISO D5 136x192",
			GroupId=5,
			IsActive=false,
			ShortName="D5",
			TagType=LantavoTagType.System
		});
		// D6 at 96x136 closes GroupId 5 and is the smallest entry in the ISO-style groups.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=96d,
			Height=136d,
			Id=29,
			DisplayName="ISO D6 96x136",
			GroupId=5,
			IsActive=false,
			ShortName="D6",
			TagType=LantavoTagType.System
		});
		// GroupId 6 holds ANSI E down to A, Ids 30 to 34, all active. Inches are converted to mm:
		// 34 x 25.4 = 863.6 and 44 x 25.4 = 1117.6. A decimal literal without a suffix is already
		// a double in C#, so 1117.6 and 863.6d have the same type.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=863.6d,
			Height=1117.6,
			Id=30,
			DisplayName="ANSI E 34x44",
			GroupId=6,
			IsActive=true,
			ShortName="EE",
			TagType=LantavoTagType.System
		});
		// ShortNames in this group start with "E" ("EE" to "EA"), so they do not collide with the
		// ISO "A0"-style names or the Arch "A"-prefixed names.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=558.8d,
			Height=863.6d,
			Id=31,
			DisplayName="ANSI D 22x34",
			GroupId=6,
			IsActive=true,
			ShortName="ED",
			TagType=LantavoTagType.System
		});
		// ANSI C at 17x22 inches gives 431.8x558.8. The same size appears again as "C size sheet"
		// at Id 84.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=431.8d,
			Height=558.8d,
			Id=32,
			DisplayName="ANSI C 17x22",
			GroupId=6,
			IsActive=true,
			ShortName="EC",
			TagType=LantavoTagType.System
		});
		// ANSI B at 11x17 inches gives 279.4x431.8, which also matches "Tabloid" and "11×17" in
		// GroupId 12.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=279.4d,
			Height=431.8d,
			Id=33,
			DisplayName="ANSI B 11x17",
			GroupId=6,
			IsActive=true,
			ShortName="EB",
			TagType=LantavoTagType.System
		});
		// ANSI A at 8.5x11 inches gives 215.9x279.4, the same size as "Letter" at Id 61.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=215.9d,
			Height=279.4d,
			Id=34,
			DisplayName="ANSI A 8.5x11",
			GroupId=6,
			IsActive=true,
			ShortName="EA",
			TagType=LantavoTagType.System
		});
		// GroupId 7 holds the Arch sizes, Ids 35 to 40, all active. 36 x 25.4 = 914.4 and 48 x
		// 25.4 = 1219.2.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=914.4d,
			Height=1219.2,
			Id=35,
			DisplayName="Arch. E 36x48",
			GroupId=7,
			IsActive=true,
			ShortName="AE",
			TagType=LantavoTagType.System
		});
		// E1 at 30x42 inches gives 762x1066.8. Its ShortName "AE1" is the only three-character one
		// in this group.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=762d,
			Height=1066.8,
			Id=36,
			DisplayName="Arch. E1 30x42",
			GroupId=7,
			IsActive=true,
			ShortName="AE1",
			TagType=LantavoTagType.System
		});
		// Arch D at 24x36 inches gives 609.6x914.4. Its short side equals Arch C's long side.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=609.6d,
			Height=914.4d,
			Id=37,
			DisplayName="Arch. D 24x36",
			GroupId=7,
			IsActive=true,
			ShortName="AD",
			TagType=LantavoTagType.System
		});
		// Arch C at 18x24 inches gives 457.2x609.6.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=457.2d,
			Height=609.6d,
			Id=38,
			DisplayName="Arch. C 18x24",
			GroupId=7,
			IsActive=true,
			ShortName="AC",
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=304.8d,
			Height=457.2d,
			Id=39,
			DisplayName="Arch. B 12x18",
			GroupId=7,
			IsActive=true,
			ShortName="AB",
			TagType=LantavoTagType.System
		});
		// Arch A at 9x12 inches gives 228.6x304.8 and closes GroupId 7.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=228.6d,
			Height=304.8d,
			Id=40,
			DisplayName="Arch. A 9x12",
			GroupId=7,
			IsActive=true,
			ShortName="AA",
			TagType=LantavoTagType.System
		});
		// GroupId 8 holds the CHN A0–A4 sizes, Ids 41 to 45, all active, with ShortNames prefixed
		// "CA". Each long side equals the previous short side: 880 follows 880x1230.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=880d,
			Height=1230d,
			Id=41,
			DisplayName="CHN A0 880x1230",
			GroupId=8,
			IsActive=true,
			ShortName="CA0",
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=620d,
			Height=880d,
			Id=42,
			DisplayName="CHN A1 620x880",
			GroupId=8,
			IsActive=true,
			ShortName="CA1",
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=440d,
			Height=620d,
			Id=43,
			DisplayName="CHN A2 440x620",
			GroupId=8,
			IsActive=true,
			ShortName="CA2",
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=310d,
			Height=440d,
			Id=44,
			DisplayName="CHN A3 310x440",
			GroupId=8,
			IsActive=true,
			ShortName="CA3",
			TagType=LantavoTagType.System
		});
		// CHN A4 at 220x310 is the last entry of GroupId 8.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=220d,
			Height=310d,
			Id=45,
			DisplayName="CHN A4 220x310",
			GroupId=8,
			IsActive=true,
			ShortName="CA4",
			TagType=LantavoTagType.System
		});
		// GroupId 9 holds JIS A0–A4, Ids 46 to 50. They have the same millimetre sizes as ISO
		// A0–A4 but are inactive and use ShortNames prefixed "JA".
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=841d,
			Height=1189d,
			Id=46,
			DisplayName="JIS A0 841x1189",
			GroupId=9,
			IsActive=false,
			ShortName="JA0",
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=594d,
			Height=841d,
			Id=47,
			DisplayName="JIS A1 594x841",
			GroupId=9,
			IsActive=false,
			ShortName="JA1",
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=420d,
			Height=594d,
			Id=48,
			DisplayName="JIS A2 420x594",
			GroupId=9,
			IsActive=false,
			ShortName="JA2",
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=297d,
			Height=420d,
			Id=49,
			DisplayName="JIS A3 297x420",
			GroupId=9,
			IsActive=false,
			ShortName="JA3",
			TagType=LantavoTagType.System
		});
		// JIS A4 at 210x297 closes GroupId 9.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=210d,
			Height=297d,
			Id=50,
			DisplayName="JIS A4 210x297",
			GroupId=9,
			IsActive=false,
			ShortName="JA4",
			TagType=LantavoTagType.System
		});
		// GroupId 10 holds JIS B0–B4, Ids 51 to 55. Their sizes differ from ISO B, for example
		// 1030x1456 against 1000x1414. JB0 is inactive.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=1030d,
			Height=1456d,
			Id=51,
			DisplayName="JIS B0 1030x1456",
			GroupId=10,
			IsActive=false,
			ShortName="JB0",
			TagType=LantavoTagType.System
		});
		// JIS B1 to B4 are active, the only active entries among the JIS groups.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=728d,
			Height=1030d,
			Id=52,
			DisplayName="JIS B1 728x1030",
			GroupId=10,
			IsActive=true,
			ShortName="JB1",
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=515d,
			Height=728d,
			Id=53,
			DisplayName="JIS B2 515x728",
			GroupId=10,
			IsActive=true,
			ShortName="JB2",
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=364d,
			Height=515d,
			Id=54,
			DisplayName="JIS B3 364x515",
			GroupId=10,
			IsActive=true,
			ShortName="JB3",
			TagType=LantavoTagType.System
		});
		// JIS B4 at 257x364 has the same size as "B4 (JIS)" at Id 72.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=257d,
			Height=364d,
			Id=55,
			DisplayName="JIS B4 257x364",
			GroupId=10,
			IsActive=true,
			ShortName="JB4",
			TagType=LantavoTagType.System
		});
		// GroupId 11 holds JIS C0–C4, Ids 56 to 60, all inactive, with the same sizes as ISO
		// C0–C4.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=917d,
			Height=1297d,
			Id=56,
			DisplayName="JIS C0 917x1297",
			GroupId=11,
			IsActive=false,
			ShortName="JC0",
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=648d,
			Height=917d,
			Id=57,
			DisplayName="JIS C1 648x917",
			GroupId=11,
			IsActive=false,
			ShortName="JC1",
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=458d,
			Height=648d,
			Id=58,
			DisplayName="JIS C2 458x648",
			GroupId=11,
			IsActive=false,
			ShortName="JC2",
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=324d,
			Height=458d,
			Id=59,
			DisplayName="JIS C3 324x458",
			GroupId=11,
			IsActive=false,
			ShortName="JC3",
			TagType=LantavoTagType.System
		});
		// JIS C4 at 229x324 closes GroupId 11 and the last group that sets ShortName.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=229d,
			Height=324d,
			Id=60,
			DisplayName="JIS C4 229x324",
			GroupId=11,
			IsActive=false,
			ShortName="JC4",
			TagType=LantavoTagType.System
		});
		// From here to Id 178 every entry is in GroupId 12, has no ShortName, and is created
		// inactive.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=215.9d,
			Height=279.4d,
			Id=61,
			DisplayName="Letter",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		// "Letter Small" has exactly the same size as "Letter" above, so only Id and DisplayName
		// tell them apart.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=215.9d,
			Height=279.4d,
			Id=62,
			DisplayName="Letter Small",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=279.4d,
			Height=431.8d,
			Id=63,
			DisplayName="Tabloid",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		// Ledger is stored landscape, with width 431.8 greater than height 279.4: Tabloid's values
		// swapped.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=431.8d,
			Height=279.4d,
			Id=64,
			DisplayName="Ledger",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		// Legal at 8.5x14 inches gives 215.9 by 14 x 25.4 = 355.6.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=215.9d,
			Height=355.6d,
			Id=65,
			DisplayName="Legal",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=139.7d,
			Height=215.9d,
			Id=66,
			DisplayName="Statement",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		// Executive at 7.25x10.5 inches gives 7.25 x 25.4 = 184.15 and 10.5 x 25.4 = 266.7.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=184.15d,
			Height=266.7d,
			Id=67,
			DisplayName="Executive",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		// This "A3" repeats ISO A3's 297x420 under Id 68 in GroupId 12, and it has no ShortName.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=297d,
			Height=420d,
			Id=68,
			DisplayName="A3",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=210d,
			Height=297d,
			Id=69,
			DisplayName="A4",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=210d,
			Height=297d,
			Id=70,
			DisplayName="A4 Small",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=148d,
			Height=210d,
			Id=71,
			DisplayName="A5",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		// "B4 (JIS)" at 257x364 uses JIS B dimensions, while "B4 (ISO)" at Id 102 uses 250x353.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=257d,
			Height=364d,
			Id=72,
			DisplayName="B4 (JIS)",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=182d,
			Height=257d,
			Id=73,
			DisplayName="B5 (JIS)",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=215.9d,
			Height=330.2,
			Id=74,
			DisplayName="Folio",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=215d,
			Height=275d,
			Id=75,
			DisplayName="Quarto",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		// The display name uses the multiplication sign character rather than the letter x. 10 x
		// 25.4 = 254 and 14 x 25.4 = 355.6.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=254d,
			Height=355.6d,
			Id=76,
			DisplayName="10×14",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=279.4d,
			Height=431.8d,
			Id=77,
			DisplayName="11×17",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=215.9d,
			Height=279.4d,
			Id=78,
			DisplayName="Note",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		// Envelope #9 at 3 7/8 x 8 7/8 inches gives 3.875 x 25.4 = 98.425 and 8.875 x 25.4 =
		// 225.425.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=98.425d,
			Height=225.425,
			Id=79,
			DisplayName="Envelope #9",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		// Envelope #10 at 4 1/8 x 9 1/2 inches gives 104.775x241.3. Both literals lack the d
		// suffix and are still doubles.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=104.775,
			Height=241.3,
			Id=80,
			DisplayName="Envelope #10",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=114.3,
			Height=263.525,
			Id=81,
			DisplayName="Envelope #11",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=120.65d,
			Height=279.4d,
			Id=82,
			DisplayName="Envelope #12",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=127d,
			Height=292.1,
			Id=83,
			DisplayName="Envelope #14",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		// The C, D and E size sheets at Ids 84 to 86 repeat ANSI C, D and E from GroupId 6.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=431.8d,
			Height=558.8d,
			Id=84,
			DisplayName="C size sheet",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=558.8d,
			Height=863.6d,
			Id=85,
			DisplayName="D size sheet",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=863.6d,
			Height=1117.6,
			Id=86,
			DisplayName="E size sheet",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		// "Envelope DL" at 110x220 has the same size as "PRC Envelope #5" at Id 160.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=110d,
			Height=220d,
			Id=87,
			DisplayName="Envelope DL",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=162d,
			Height=229d,
			Id=88,
			DisplayName="Envelope C5",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=324d,
			Height=458d,
			Id=89,
			DisplayName="Envelope C3",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=229d,
			Height=324d,
			Id=90,
			DisplayName="Envelope C4",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=114d,
			Height=162d,
			Id=91,
			DisplayName="Envelope C6",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=114d,
			Height=229d,
			Id=92,
			DisplayName="Envelope C65",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=250d,
			Height=353d,
			Id=93,
			DisplayName="Envelope B4",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=176d,
			Height=250d,
			Id=94,
			DisplayName="Envelope B5",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=176d,
			Height=125d,
			Id=95,
			DisplayName="Envelope B6",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=110d,
			Height=230d,
			Id=96,
			DisplayName="Envelope",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=98.425d,
			Height=190.5,
			Id=97,
			DisplayName="Envelope Monarch",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=92.075d,
			Height=165.1,
			Id=98,
			DisplayName="6 3/4 Envelope",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		// US Std Fanfold at 14 7/8 x 11 inches gives 14.875 x 25.4 = 377.825 by 279.4. It is
		// stored wider than tall.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=377.825,
			Height=279.4d,
			Id=99,
			DisplayName="US Std Fanfold",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=215.9d,
			Height=304.8d,
			Id=100,
			DisplayName="German Std Fanfold",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=215.9d,
			Height=330.2,
			Id=101,
			DisplayName="German Legal Fanfold",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=250d,
			Height=353d,
			Id=102,
			DisplayName="B4 (ISO)",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=100d,
			Height=148d,
			Id=103,
			DisplayName="Japanese Postcard",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=228.6d,
			Height=279.4d,
			Id=104,
			DisplayName="9×11",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=254d,
			Height=279.4d,
			Id=105,
			DisplayName="10×11",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=381d,
			Height=279.4d,
			Id=106,
			DisplayName="15×11",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		// "Envelope Invite" is square, with width and height both 220.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=220d,
			Height=220d,
			Id=107,
			DisplayName="Envelope Invite",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		// Ids 108 and 109 have both dimensions set to 0.001, not the -1 used by the Id 1
		// placeholder, so a check for -1 does not treat them like it.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=0.001,
			Height=0.001,
			Id=108,
			DisplayName="Reserved48",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=0.001,
			Height=0.001,
			Id=109,
			DisplayName="Reserved49",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		// Letter Extra at 9.5x12 inches gives 241.3x304.8.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=241.3d,
			Height=304.8d,
			Id=110,
			DisplayName="Letter Extra",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=241.3d,
			Height=381d,
			Id=111,
			DisplayName="Legal Extra",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=304.8d,
			Height=457.2d,
			Id=112,
			DisplayName="Tabloid Extra",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=235.458,
			Height=322.326,
			Id=113,
			DisplayName="A4 Extra",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=215.9d,
			Height=279.4d,
			Id=114,
			DisplayName="Letter Transverse",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=210d,
			Height=297d,
			Id=115,
			DisplayName="A4 Transverse",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=241.3d,
			Height=304.8d,
			Id=116,
			DisplayName="Letter Extra Transverse",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=227d,
			Height=356d,
			Id=117,
			DisplayName="Super A",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=305d,
			Height=487d,
			Id=118,
			DisplayName="Super B",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=215.9d,
			Height=322.326,
			Id=119,
			DisplayName="Letter Plus",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=210d,
			Height=330d,
			Id=120,
			DisplayName="A4 Plus",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=148d,
			Height=210d,
			Id=121,
			DisplayName="A5 Transverse",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=182d,
			Height=257d,
			Id=122,
			DisplayName="B5 (JIS) Transverse",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=322d,
			Height=445d,
			Id=123,
			DisplayName="A3 Extra",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=174d,
			Height=235d,
			Id=124,
			DisplayName="A5 Extra",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=201d,
			Height=276d,
			Id=125,
			DisplayName="B5 (ISO) Extra",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=420d,
			Height=594d,
			Id=126,
			DisplayName="A2",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=297d,
			Height=420d,
			Id=127,
			DisplayName="A3 Transverse",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=322d,
			Height=445d,
			Id=128,
			DisplayName="A3 Extra Transverse",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		// The double postcard is stored as 200x148, wider than tall, which is twice the 100 mm
		// width of the single postcard at Id 103.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=200d,
			Height=148d,
			Id=129,
			DisplayName="Japanese Double Postcard",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=105d,
			Height=148d,
			Id=130,
			DisplayName="A6",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=240d,
			Height=332d,
			Id=131,
			DisplayName="Japanese Envelope Kaku #2",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=216d,
			Height=277d,
			Id=132,
			DisplayName="Japanese Envelope Kaku #3",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=120d,
			Height=235d,
			Id=133,
			DisplayName="Japanese Envelope Chou #3",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=90d,
			Height=205d,
			Id=134,
			DisplayName="Japanese Envelope Chou #4",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		// Entries named "Rotated" swap width and height of their base size. Letter's 215.9x279.4
		// becomes 279.4x215.9.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=279.4d,
			Height=215.9d,
			Id=135,
			DisplayName="Letter Rotated",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		// A3 Rotated at 420x297 is A3's 297x420 swapped.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=420d,
			Height=297d,
			Id=136,
			DisplayName="A3 Rotated",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=297d,
			Height=210d,
			Id=137,
			DisplayName="A4 Rotated",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=210d,
			Height=148d,
			Id=138,
			DisplayName="A5 Rotated",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=364d,
			Height=257d,
			Id=139,
			DisplayName="B4 (JIS) Rotated",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=257d,
			Height=182d,
			Id=140,
			DisplayName="B5 (JIS) Rotated",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=148d,
			Height=100d,
			Id=141,
			DisplayName="Japanese Postcard Rotated",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=148d,
			Height=200d,
			Id=142,
			DisplayName="Double Japan Postcard Rotated",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=148d,
			Height=105d,
			Id=143,
			DisplayName="A6 Rotated",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=332d,
			Height=240d,
			Id=144,
			DisplayName="Japan Envelope Kaku #2 Rotated",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=277d,
			Height=216d,
			Id=145,
			DisplayName="Japan Envelope Kaku #3 Rotated",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=235d,
			Height=120d,
			Id=146,
			DisplayName="Japan Envelope Chou #3 Rotated",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=205d,
			Height=90d,
			Id=147,
			DisplayName="Japan Envelope Chou #4 Rotated",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		// B6 (JIS) at 128x182 and its rotation at Id 149 (182x128) are adjacent.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=128d,
			Height=182d,
			Id=148,
			DisplayName="B6 (JIS)",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=182d,
			Height=128d,
			Id=149,
			DisplayName="B6 (JIS) Rotated",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=304.932,
			Height=279.521,
			Id=150,
			DisplayName="12×11",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		// You #4 at 105x235 and its rotation at Id 152 (235x105) are adjacent.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=105d,
			Height=235d,
			Id=151,
			DisplayName="Japan Envelope You #4",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=235d,
			Height=105d,
			Id=152,
			DisplayName="Japan Envelope You #4 Rotated",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		// The PRC block spans Ids 153 to 165. Its rotated forms follow at Ids 166 to 178 in the
		// same order, so each rotated Id equals the base Id + 13. For example, PRC 16K is 153 and
		// PRC 16K Rotated is 166.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=188d,
			Height=260d,
			Id=153,
			DisplayName="PRC 16K",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=130d,
			Height=184d,
			Id=154,
			DisplayName="PRC 32K",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=140d,
			Height=203d,
			Id=155,
			DisplayName="PRC 32K(Big)",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=102d,
			Height=165d,
			Id=156,
			DisplayName="PRC Envelope #1",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=102d,
			Height=176d,
			Id=157,
			DisplayName="PRC Envelope #2",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=125d,
			Height=176d,
			Id=158,
			DisplayName="PRC Envelope #3",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=110d,
			Height=208d,
			Id=159,
			DisplayName="PRC Envelope #4",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=110d,
			Height=220d,
			Id=160,
			DisplayName="PRC Envelope #5",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=120d,
			Height=230d,
			Id=161,
			DisplayName="PRC Envelope #6",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=160d,
			Height=230d,
			Id=162,
			DisplayName="PRC Envelope #7",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		// PRC Envelope #8 at 120x309 has the largest height-to-width ratio in the PRC block.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=120d,
			Height=309d,
			Id=163,
			DisplayName="PRC Envelope #8",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=229d,
			Height=324d,
			Id=164,
			DisplayName="PRC Envelope #9",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=324d,
			Height=458d,
			Id=165,
			DisplayName="PRC Envelope #10",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		// This is the start of the rotated PRC run. 16K's 188x260 is swapped to 260x188.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=260d,
			Height=188d,
			Id=166,
			DisplayName="PRC 16K Rotated",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=184d,
			Height=130d,
			Id=167,
			DisplayName="PRC 32K Rotated",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=203d,
			Height=140d,
			Id=168,
			DisplayName="PRC 32K(Big) Rotated",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=165d,
			Height=102d,
			Id=169,
			DisplayName="PRC Envelope #1 Rotated",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=176d,
			Height=102d,
			Id=170,
			DisplayName="PRC Envelope #2 Rotated",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=176d,
			Height=125d,
			Id=171,
			DisplayName="PRC Envelope #3 Rotated",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=208d,
			Height=110d,
			Id=172,
			DisplayName="PRC Envelope #4 Rotated",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=220d,
			Height=110d,
			Id=173,
			DisplayName="PRC Envelope #5 Rotated",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=230d,
			Height=120d,
			Id=174,
			DisplayName="PRC Envelope #6 Rotated",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=230d,
			Height=160d,
			Id=175,
			DisplayName="PRC Envelope #7 Rotated",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=309d,
			Height=120d,
			Id=176,
			DisplayName="PRC Envelope #8 Rotated",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=324d,
			Height=229d,
			Id=177,
			DisplayName="PRC Envelope #9 Rotated",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
		// Id 178 is the last entry, the rotation of Id 165 (324x458 becomes 458x324). A new system
		// size added after it would take Id 179 to keep the sequence gapless.
		SystemUserList.AddListEntry(new LantavoPageSize{
			Width=458d,
			Height=324d,
			Id=178,
			DisplayName="PRC Envelope #10 Rotated",
			GroupId=12,
			IsActive=false,
			TagType=LantavoTagType.System
		});
        }
    }
}
