using System;
using System.Configuration;
using System.Windows;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// The WPF client: starts the tracer (its file is named in the settings file), loads the client setting, builds the
    /// kernel with the client's bindings for the view models and logs on to the active server; the main window opens from
    /// the start URI.
    /// </summary>
    public partial class App : Application
    {
        private IKernel _kernel;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            LantavoTracer.Init(new LantavoTracerCore(null));
            var clientSetting = LoadClientSetting();
            // The client works offline (its default connection is online/offline automatic): it runs an offline server.
            _kernel = new StandardKernel(new LantavoClientNinjectModule(true), new LantavoRichClientNinjectModule(clientSetting));
            LantavoViewModelLocator.Kernel = _kernel;
            _kernel.Get<ILantavoPreviewProvider>();
            _kernel.Get<ILantavoConnectionController>().BeginLogOn();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            try
            {
                var connectionController = _kernel?.Get<ILantavoConnectionController>();
                if (connectionController != null && connectionController.IsLoggedOn)
                {
                    connectionController.LogOff();
                }

                // The log-off's closed channel starts the automatic reconnect, which the controller's dispose stops: the kernel's
                // dispose reaches the controller last, after the graphics engine's, which takes seconds.
                connectionController?.Dispose();

                var clientSetting = _kernel?.Get<LantavoImageProClientSetting>();
                if (clientSetting != null)
                {
                    LantavoClientSetting.SaveToFile(clientSetting, LantavoClientSetting.SettingFilePath);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
            finally
            {
                _kernel?.Dispose();
                LantavoTracer.Quit();
            }
        }

        /// <summary>
        /// Loads the client setting from its file, or creates it from the defaults when there is none.
        /// </summary>
        private static LantavoImageProClientSetting LoadClientSetting()
        {
            var staticData = new LantavoImageProClientSetting().GetExternalInitializationData();
            var basicData = LantavoClientSetting.DetermineBasicData(new AppSettingsReader(), staticData);
            var clientSetting = basicData.Item1 ? LantavoClientSetting.LoadFromFile<LantavoImageProClientSetting>(staticData, basicData.Item2) : null;
            return clientSetting ?? LantavoClientSetting.CreateFromDefault<LantavoImageProClientSetting>(staticData);
        }
    }
}
