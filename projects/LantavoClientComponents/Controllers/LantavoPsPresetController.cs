/*
 * Manages preset list entries by passing the base class the service calls that fetch and add or
 * update presets, plus the preset change kind. It then registers itself as the preset provider
 * before FinalizeConstructor runs.
 */
using System;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Client.Common.Controllers
{
	public class LantavoPsPresetController : LantavoListEntryController<LantavoPsPreset>, ILantavoPsPresetProvider
	{
		public LantavoPsPresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController,
			ILantavoProviders providers)
			: base(communicationContext, changesManager, connectionController, context => context.Execute(service => service.ServiceGetPsPresets()),
			(context, entries) => context.Execute(service => service.ServiceAddUpdatePsPresets(entries)), LantavoChanges.LantavoPsPresetChanged)
		{
			// The check runs before registration, so a missing providers object leaves nothing
			// registered.
			if (providers == null) { throw new ArgumentNullException("providers"); }
			providers.PsPresetProvider = this;
			FinalizeConstructor();
		}

		public LantavoPsPreset FindActiveListEntryBySetting(LantavoPsSetting setting)
		{
			// The second lambda is called with the matching presets when the setting does not pick
			// out exactly one, and it traces the conflict.
			return ActiveListEntries.SingleOrFirstOrDefault(x => x.Setting.ValueEquals(setting), p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"));
		}

		public LantavoPsPreset FindActiveListEntryBySetting(LantavoUnitaryPsSetting setting)
		{
			// Unlike the other overload, this one returns null for a null setting before
			// searching.
			if (setting == null) { return null; }
			return ActiveListEntries.SingleOrFirstOrDefault(x => setting.HasSameContent(x.Setting), p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"));
		}
	}
}
