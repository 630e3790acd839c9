/*
 * Page size group helper list whose visible entries are limited to groups that are active and
 * visible for the given tag type. Entries are loaded and saved through the group helper service
 * calls.
 */
namespace De.Lantavo.Client.Common.Controllers {
	using De.DorraRo;
	using De.DorraRo.Model;

	public class LantavoPageSizeGroupSubController : LantavoListEntryController<LantavoPageSizeGroupHelper> {
		public LantavoPageSizeGroupSubController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, LantavoTagType? tagType)
			: base(communicationContext, changesManager, connectionController, entry => !entry.IsActiveVisibleGroup(tagType), context => context.Execute(service => service.ServiceGetPageSizeGroupHelpers()), (context, entries) => context.Execute(service => service.ServiceAddUpdatePageSizeGroupHelper(entries)), LantavoChanges.PageSizeGroupHelperUpdate) {
			FinalizeConstructor();
		}
	}
}
