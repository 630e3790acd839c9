using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Client.Common.Controllers
{
	/// <summary>
	/// Keeps the colour profiles of the server (read only: the server adds them from its profile folder).
	/// </summary>
	public class LantavoColorProfileController : LantavoListEntryController<LantavoColorProfile>, ILantavoColorProfileProvider
	{
		public LantavoColorProfileController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController)
			: base(communicationContext, changesManager, connectionController, context => context.Execute(service => service.ServiceGetColorProfiles()),
			null, LantavoChanges.ColorProfileChanged)
		{
			FinalizeConstructor();
		}
	}
}
