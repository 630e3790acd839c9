/*
 * Serves as the stamp preset provider that turns stored image sub-paths into full paths under the
 * stamp image folder set in the client settings.
 */
using System;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.DorraRo;
using De.DorraRo.Model;
using System.IO;

namespace De.Lantavo.Client.RichClient
{
    public class LantavoLocalStampPresetController : LantavoStampPresetController, ILantavoStampPresetProvider, ILantavoListEntryProvider<LantavoStampPreset>
    {
        private readonly ILantavoClientSettingController<LantavoImageProClientSetting> _clientSettingController;

        public LantavoLocalStampPresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoClientSettingController<LantavoImageProClientSetting> clientSettingController, ILantavoProviders providers) : base(communicationContext, changesManager, connectionController, providers)
        {
            _clientSettingController = clientSettingController ?? throw new ArgumentNullException("clientSettingController");
        }

        /// <summary>
        /// Null or empty input gives an empty string. Otherwise it joins the path with
        /// StampImagePath, so "C:\Stamps" and "logo.png" give "C:\Stamps\logo.png". A rooted
        /// sub-path is returned as it is, following Path.Combine.
        /// </summary>
        public override string ResolveImagePath(string imageSubpathName)
        {
            if (string.IsNullOrEmpty(imageSubpathName))
            {
                return string.Empty;
            }
            return Path.Combine(_clientSettingController.ClientSetting.StampImagePath, imageSubpathName);
        }
    }
}
