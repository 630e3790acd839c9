/*
 * Page size main group list with no extra visibility filter, loaded and saved through the main
 * group service calls and refreshed on PageSizeMainGroupUpdate.
 */
namespace De.Lantavo.Client.Common.Controllers {
	using De.DorraRo;
	using De.DorraRo.Model;

	public class LantavoPageSizeMainGroupSubController : LantavoListEntryController<LantavoPageSizeMainGroup> {
		public LantavoPageSizeMainGroupSubController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController)
			: base(communicationContext, changesManager, connectionController, context => context.Execute(service => service.ServiceGetPageSizeMainGroups()), (context, entries) => context.Execute(service => service.ServiceAddUpdatePageSizeMainGroup(entries)), LantavoChanges.PageSizeMainGroupUpdate) {
			FinalizeConstructor();
		}
	}
}
