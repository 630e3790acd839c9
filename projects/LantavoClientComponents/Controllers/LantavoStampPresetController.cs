using System;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Client.Common.Controllers
{
	/// <summary>
	/// Keeps the stamp presets of the server; a subclass says where the stamp images are.
	/// </summary>
	public abstract class LantavoStampPresetController : LantavoListEntryController<LantavoStampPreset>, ILantavoStampPresetProvider
	{
		protected LantavoStampPresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController,
			ILantavoProviders providers)
			: base(communicationContext, changesManager, connectionController, context => context.Execute(service => service.ServiceGetStampPresets()),
			(context, entries) => context.Execute(service => service.ServiceAddUpdateStampPresets(entries)), LantavoChanges.StampPreset)
		{
			if (providers == null) { throw new ArgumentNullException("providers"); }
			providers.StampPresetProvider = this;
			FinalizeConstructor();
		}

		/// <summary>
		/// Turns a stored image subpath into a full path.
		/// </summary>
		public abstract string ResolveImagePath(string imageSubpathName);
	}
}
