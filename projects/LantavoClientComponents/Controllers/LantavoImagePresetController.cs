using System;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Client.Common.Controllers
{
	/// <summary>
	/// Keeps the image presets of the server and takes the image files it sends.
	/// </summary>
	public class LantavoImagePresetController : LantavoListEntryController<LantavoImageEntry>, ILantavoDownloadAcceptor
	{
		public LantavoImagePresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController)
			: base(communicationContext, changesManager, connectionController, context => context.Execute(service => service.ServiceGetImagePresets()),
			(context, entries) => context.Execute(service => service.ServiceAddUpdateImagePresets(entries)), LantavoChanges.LantavoImagePresetManager)
		{
			FinalizeConstructor();
		}
	}
}
