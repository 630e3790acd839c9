using System;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Client.Common.Controllers
{
	/// <summary>
	/// Keeps the font presets of the server (read only); a subclass says which fonts are installed here.
	/// </summary>
	public abstract class LantavoFontPresetController : LantavoListEntryController<LantavoFontEntry>
	{
		protected LantavoFontPresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController,
			ILantavoProviders providers)
			: base(communicationContext, changesManager, connectionController, context => context.Execute(service => service.ServiceGetFontPresets()),
			null, LantavoChanges.LantavoImagePresetManager)
		{
			if (providers == null) { throw new ArgumentNullException("providers"); }
			providers.FontPresetProvider = this;
			FinalizeConstructor();
		}

		/// <summary>
		/// Tells whether the font of a font string is installed for the graphics engine.
		/// </summary>
		public abstract bool CheckIfGSRelatedFontIsInstalledLocally(string fontName);
	}
}
