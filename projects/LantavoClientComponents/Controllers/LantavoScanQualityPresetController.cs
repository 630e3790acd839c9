using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Client.Common.Controllers
{
	/// <summary>
	/// Keeps the scan quality presets of the server.
	/// </summary>
	public class LantavoScanQualityPresetController : LantavoListEntryController<LantavoScanQualityPreset>, ILantavoScanQualityPresetProvider
	{
		public LantavoScanQualityPresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController)
			: base(communicationContext, changesManager, connectionController, context => context.Execute(service => service.ServiceGetScanQualityPresets()),
			(context, entries) => context.Execute(service => service.ServiceAddUpdateScanQualityPresets(entries)), LantavoChanges.ScanQualityPreset)
		{
			FinalizeConstructor();
		}
	}
}
