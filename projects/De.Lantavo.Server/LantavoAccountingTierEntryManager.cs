/*
 * Loads accounting tier presets from the application settings keys Tier1, Tier2, … and installs
 * them as system entries of a preset list. InitSystemList reads consecutive keys until one is
 * missing or empty. It splits each value at commas into a display name, a color flag and a maximum
 * coverage, and builds an active, visible, system-tagged entry from them. The collected entries go
 * through LantavoAccountingTierEntry.ConsolidateTiers and are then added to SystemUserList, which
 * the base class must already have created.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using De.DorraRo;
using Ninject;

namespace De.Lantavo.Server
{
  public class LantavoAccountingTierEntryManager
    : LantavoPresetManager<LantavoAccountingTierEntry>
  {
    #region constructor

    /// <summary>
    /// Ninject calls this constructor. The base receives a change identifier, the list file name
    /// "accounting_tiers.xml" and the two managers; the base class interprets the boolean and null
    /// arguments.
    /// </summary>
    [Inject]
    public LantavoAccountingTierEntryManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager)
      : base(LantavoChanges.ServiceAccountingTierEntrys, @"accounting_tiers.xml", sessionManager, settingManager, true, null, true)
    {
    }
    #endregion

    #region LantavoPresetSubManager implementation

    /// <summary>
    /// From config
    /// 	  <add key="Tier1" value="default,true,2,09/2009"/>
    /// 	  <add key="Tier2" value="Coated,true,25,09/2009"/>
    /// 	  <add key="Tier3" value="UncoatedColor,true,110,09/2009"/>
    /// 	  <add key="Tier4" value="UncoatedBlack,false,600,09/2009"/>
    /// 	  <add key="Tier5" value="Transparency,true,48,09/2009"/>
    /// 	  <add key="Tier6" value="ColorOverPaper,true,19,09/2009"/>
    /// 	  <add key="Tier7" value="Backlite,true,223,09/2009"/>
    /// 	  <add key="Tier8" value="4ColorBanner,true,220,09/2009"/>
    /// </summary>
    protected override void InitSystemList()
    {
      // Precondition: the base class must have created SystemUserList before this runs, otherwise
      // an InvalidOperationException is thrown.
      if (SystemUserList == null)
      {
        throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", "SystemUserList"));
      }

      AppSettingsReader appSettingsReader = new AppSettingsReader();
      // Keys are numbered from 1 and read in sequence. If Tier1 to Tier3 exist and Tier4 is
      // missing, a Tier5 key is never read.
      int entryIndex = 1;
      string accTierEntryString = string.Empty;
      List<LantavoAccountingTierEntry> tierList = new List<LantavoAccountingTierEntry>();

      do
      {
        try
        {
          // read string
          accTierEntryString = appSettingsReader.ReadNonEnumValue(LantavoNewToolsPortable.InvariantFormat("Tier{0}", entryIndex), string.Empty);

          // A missing or empty value ends the loop, so the first gap in the numbering ends the
          // tier list.
          if (!string.IsNullOrEmpty(accTierEntryString))
          {
            string[] listEntries = accTierEntryString.Split(',');

            LantavoAccountingTierEntry accTierEntry = new LantavoAccountingTierEntry
                                                    {
                                                      IsActive = true,
                                                      IsVisible = true,
                                                      TagType = LantavoTagType.System,
                                                      IsColor = Convert.ToBoolean(listEntries[1]),
                                                      MaximumCoverage = Convert.ToDouble(listEntries[2])
                                                    }.SetLocalizedDisplayName(string.Empty, listEntries[0]);

            // An entry whose display name comes out empty is dropped, but the index still
            // advances, so later tiers are still read.
            if (!string.IsNullOrEmpty(accTierEntry.DisplayName))
              tierList.Add(accTierEntry);

            // increment index for next tier
            entryIndex++;
          }
          else
          {
            // break loading ids in parent loop 'do while'
            break;
          }
        }
        catch (Exception ex)
        {
          // The while condition still sees the faulty non-empty value, so after logging, the loop
          // goes on with the next key instead of stopping.
          LantavoTracer.TraceException(ex);

          // skip the faulty tier
          entryIndex++;
        }
      }
      while (!string.IsNullOrEmpty(accTierEntryString));

      // sort entries and ensure descending coverage and index values
      LantavoAccountingTierEntry.ConsolidateTiers(tierList);

      // re-create system presets
      foreach (LantavoAccountingTierEntry accountingTierEntry in tierList)
      {
        // Entries are added in the order ConsolidateTiers leaves them in.
        SystemUserList.AddListEntry(accountingTierEntry);
      }
    }
    #endregion
  }
}
