/*
 * Page size helper list that hides from its visible entries every page size whose group is not an
 * active visible group. Entries are loaded and saved through the page size helper service calls.
 */
namespace De.Lantavo.Client.Common.Controllers {
	using De.DorraRo;
	using De.DorraRo.Model;

	public class LantavoPageSizeSubController : LantavoListEntryController<LantavoPageSizeHelper> {
		public LantavoPageSizeSubController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController)
			: base(communicationContext, changesManager, connectionController, entry => !entry.PageSizeGroupHelper.IsActiveVisibleGroup(), context => context.Execute(service => service.ServiceGetPageSizeHelpers()), (context, entries) => context.Execute(service => service.ServiceAddUpdatePageSizeHelper(entries)), LantavoChanges.PageSizeHelperUpdate) {
			FinalizeConstructor();
		}
	}
}
