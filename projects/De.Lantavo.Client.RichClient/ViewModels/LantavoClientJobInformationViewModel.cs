/*
 * Concrete rich-client job information view model that adds no behaviour of its own; its
 * constructor hands the job items controller, page size provider and setting controller straight
 * to the shared base class.
 */
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.DorraRo;
using De.DorraRo.Model;
using Ninject;
namespace De.Lantavo.Client.RichClient.ViewModels
{
    public class LantavoClientJobInformationViewModel : LantavoClientJobInformationViewModelBase
    {
        public LantavoClientJobInformationViewModel(
            ILantavoJobItemsController jobItemsController, ILantavoPageSizeProvider pageSizeProvider, ILantavoSettingController settingController)
            : base(jobItemsController, pageSizeProvider, settingController)
        { }




    }
}
