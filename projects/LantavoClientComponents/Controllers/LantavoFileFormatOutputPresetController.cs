using System;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Client.Common.Controllers
{
	/// <summary>
	/// Keeps the file format output presets of the server.
	/// </summary>
	public class LantavoFileFormatOutputPresetController : LantavoListEntryController<LantavoFileFormatOutputPreset>, ILantavoFileFormatOutputPresetController
	{
		public LantavoFileFormatOutputPresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController,
			ILantavoProviders providers)
			: base(communicationContext, changesManager, connectionController, context => context.Execute(service => service.ServiceGetFileFormatOutputPresets()),
			(context, entries) => context.Execute(service => service.ServiceAddUpdateFileFormatOutputPresets(entries)), LantavoChanges.FileFormatOutputPresets)
		{
			if (providers == null) { throw new ArgumentNullException("providers"); }
			providers.FileFormatOutputPresetProvider = this;
			FinalizeConstructor();
		}
	}
}
