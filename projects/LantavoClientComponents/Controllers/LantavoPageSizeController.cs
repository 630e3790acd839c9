/*
 * Groups the list-entry controllers for page sizes, page size groups and page size main groups
 * behind one object. That object registers itself as the page size provider.
 */
namespace De.Lantavo.Client.Common.Controllers {
	using De.DorraRo;
	using De.DorraRo.Model;

	public class LantavoPageSizeController : ILantavoPageSizeController {
		/// <summary>
		/// Each field is exposed twice below, as a controller interface and as a provider
		/// interface, and both properties return the same instance.
		/// </summary>
		private LantavoListEntryController<LantavoPageSizeHelper> _pageSizeHelperController;
		private LantavoListEntryController<LantavoPageSizeGroupHelper> _pageSizeGroupHelperController;
		private LantavoListEntryController<LantavoPageSizeMainGroup> _pageSizeMainGroupController;

		public ILantavoListEntryController<LantavoPageSizeHelper> PageSizeHelperController {
			get {
				return _pageSizeHelperController;
			}
		}

		public ILantavoListEntryController<LantavoPageSizeGroupHelper> PageSizeGroupHelperController {
			get {
				return _pageSizeGroupHelperController;
			}
		}

		public ILantavoListEntryController<LantavoPageSizeMainGroup> PageSizeMainGroupController {
			get {
				return _pageSizeMainGroupController;
			}
		}

		public ILantavoListEntryProvider<LantavoPageSizeHelper> PageSizeHelperProvider {
			get {
				return _pageSizeHelperController;
			}
		}

		public ILantavoListEntryProvider<LantavoPageSizeGroupHelper> PageSizeGroupHelperProvider {
			get {
				return _pageSizeGroupHelperController;
			}
		}

		public ILantavoListEntryProvider<LantavoPageSizeMainGroup> PageSizeMainGroupProvider {
			get {
				return _pageSizeMainGroupController;
			}
		}

		/// <summary>
		/// Throws ArgumentNullException for null providers. Otherwise it registers this instance
		/// before the three sub-controllers are created, so until the constructor ends the
		/// properties return null.
		/// </summary>
		public LantavoPageSizeController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoProviders providers) {
			if (providers == null) {
				throw new System.ArgumentNullException("providers");
			}

			providers.PageSizeProvider = this;

			_pageSizeHelperController = new LantavoPageSizeSubController(communicationContext, changesManager, connectionController);
			// Only the group controller gets a tag type; its visibility filter checks groups
			// against Diginav.
			_pageSizeGroupHelperController = new LantavoPageSizeGroupSubController(communicationContext, changesManager, connectionController, LantavoTagType.Diginav);
			_pageSizeMainGroupController = new LantavoPageSizeMainGroupSubController(communicationContext, changesManager, connectionController);
		}
	}
}
