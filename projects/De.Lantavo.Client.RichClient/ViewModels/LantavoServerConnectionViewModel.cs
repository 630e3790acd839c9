/*
 * Server connection view model typed to LantavoImageProClientSetting. It forwards the client
 * setting controller and the connection controller to the generic base class and rejects a null
 * setting controller.
 */
namespace De.Lantavo.Client.RichClient.ViewModels {
  using System;

  using De.Lantavo.Client.Common.Controllers;
  using De.Lantavo.Client.RichClient.Views;
  using De.Lantavo.Client.XamlTools;
  using De.Lantavo.Client.XamlTools.ViewModels;
  using De.DorraRo;

  using GalaSoft.MvvmLight.Command;

  using LantavoImageProClientSetting = De.Lantavo.Client.RichClient.LantavoImageProClientSetting;

  using Ninject;


  [LantavoFeaturePart(
    "Activated")]
  public class LantavoServerConnectionViewModel : LantavoServerConnectionViewModelBase<LantavoImageProClientSetting> {
    // ReSharper disable RedundantBaseConstructorCall
    [Inject]
    public LantavoServerConnectionViewModel(
      ILantavoClientSettingController<LantavoImageProClientSetting> clientSettingController,
      ILantavoConnectionController connectionController)
      : base(clientSettingController, connectionController) {
      // ReSharper restore RedundantBaseConstructorCall
      if (clientSettingController == null) {
        // The check runs only after the base constructor has already received the null argument,
        // so the base sees it first.
        throw new ArgumentNullException("clientSettingController");
      }
    }
  }
}
