using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Xml.Serialization;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Server;
using De.Lantavo.Server.Logic;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// The server's printer and media managers as the host manager starts them (printer modules, target manager, tags,
    /// media storage and media manager), on a temporary data folder whose static printer folder holds one printer model
    /// (template 1, media group 7) with one medium and a media template of its type (tagged with a media tag, its print mode with a print-mode tag
    /// and an ICC profile).
    /// </summary>
    public sealed class DeviceServerContext : IDisposable
    {
        public const int MediaGroupId = 7;
        public const long MediumId = 1;

        /// <summary>
        /// The system media tag the medium carries.
        /// </summary>
        public const int MediaTagId = 3;

        /// <summary>
        /// The print-mode tag (one of the server's default print-mode tags) its print mode carries.
        /// </summary>
        public const int PrintModeTagId = 2;

        private static readonly object MediaCacheCreation = new object();

        public DeviceServerContext()
        {
            this.DataDirectory = Path.Combine(Path.GetTempPath(), "lantavo-devices-" + Guid.NewGuid().ToString("N"));
            var printerDirectory = Path.Combine(this.DataDirectory, "Printer");
            var modelDirectory = Path.Combine(this.DataDirectory, "StaticPrinter", "Model");
            this.MediaDirectory = Path.Combine(modelDirectory, "Media");
            Directory.CreateDirectory(printerDirectory);
            Directory.CreateDirectory(this.MediaDirectory);
            Directory.CreateDirectory(Path.Combine(modelDirectory, "MediaTemplates"));
            // The ICC profile of the print mode, in the model's resource folder.
            Directory.CreateDirectory(Path.Combine(modelDirectory, "Resources"));
            File.WriteAllBytes(Path.Combine(modelDirectory, "Resources", "paper.icc"), new byte[] { 1, 2, 3, 4 });

            var model = new LantavoPrinterInfo
            {
                Id = 1,
                DisplayName = "Model",
                LantavoHeader = new LantavoHeader { XmlFile = new LantavoHeaderXmlFile { Name = "printer.xml", Version = "1.0.0.0" } },
                Template = new LantavoPrinterInfoTemplate { Id = 1, MediaGroupId = MediaGroupId, MediaPath = "Media", MediaTemplatesPath = "MediaTemplates" }
            };
            using (var stream = File.Create(Path.Combine(modelDirectory, "printer.xml")))
            {
                new XmlSerializer(typeof(LantavoPrinterInfo), new[] { typeof(LantavoPrinterStatePrinterSpecificOpenApi) }).Serialize(stream, model);
            }

            this.PrinterModuleManager = new LantavoPrinterModuleManager();
            var medium = new LantavoMediaInfo
            {
                MediaId = MediumId,
                DisplayName = "Paper",
                Creator = LantavoMediaCreator.Printer,
                UserTags = new List<int>(),
                SystemTags = new List<int> { MediaTagId },
                MediaInfoVersions = new Collection<LantavoMediaInfoVersion>
                {
                    new LantavoMediaInfoVersion
                    {
                        Id = 1,
                        DisplayName = "Paper",
                        MediaType = new LantavoMediaType { MediaTypeParameter = "Paper", MediaSubTypeParameter = "Plain" },
                        MediaColorantCompatibilities = new Collection<LantavoMediaColorantCompatibility>
                        {
                            new LantavoMediaColorantCompatibility
                            {
                                ColorantTypes = LantavoColorantTypes.Color,
                                PrintModes = new Collection<LantavoPrintMode>
                                {
                                    new LantavoPrintMode
                                    {
                                        Id = 1,
                                        DisplayName = "Normal",
                                        SystemTags = new List<int> { PrintModeTagId },
                                        UserTags = new List<int>(),
                                        PrintModeVersions = new Collection<LantavoPrintModeVersion> { new LantavoPrintModeVersion { Id = 1, PrinterParams = "<p/>", IccFile = "paper.icc" } }
                                    }
                                }
                            }
                        }
                    }
                }
            };
            File.WriteAllText(Path.Combine(this.MediaDirectory, "paper.xml"), this.PrinterModuleManager.GetPrinterMediaManager(MediaGroupId).SerializeMediaInfo(medium));
            // The same medium, as the media template of its type, in the template folder.
            medium.MediaId = 50;
            medium.DisplayName = "Paper template";
            File.WriteAllText(Path.Combine(modelDirectory, "MediaTemplates", "paper.xml"), this.PrinterModuleManager.GetPrinterMediaManager(MediaGroupId).SerializeMediaInfo(medium));

            this.ServerSetting = new LantavoServerSetting
            {
                DatabaseDirectory = this.DataDirectory,
                PrinterDirectory = printerDirectory,
                StaticPrinterDirectory = Path.Combine(this.DataDirectory, "StaticPrinter")
            };
            this.SettingManager = MailboxServerContext.Answer<ILantavoSettingManager>(call =>
            {
                switch (call.MethodName)
                {
                    case "get_ServerSetting": return this.ServerSetting;
                    case "get_ServerDataDirectory": return this.DataDirectory;
                    case "get_ServerType": return LantavoServerType.Online;
                    case "get_NetworkSetting": return new LantavoNetworkSetting { HostName = "controller" };
                    default: return null;
                }
            });
            this.SessionManager = MailboxServerContext.Answer<ILantavoSessionManager>(call =>
            {
                this.SessionCalls.Enqueue(call);
                return null;
            });
            var callbackManager = MailboxServerContext.Answer<ILantavoCallbackManager>(call =>
            {
                this.CallbackCalls.Enqueue(call);
                return null;
            });

            this.TargetManager = new LantavoTargetManager(this.PrinterModuleManager, this.SessionManager, callbackManager, this.SettingManager, new LantavoProviders());
            this.TagManager = new LantavoTagManager(this.SessionManager, this.SettingManager);
            // The media caches read their configuration section when made: one at a time, also beside tests of other collections.
            lock (MediaCacheCreation)
            {
                this.MediaManager = new LantavoMediaManager(new LantavoMediaStorage(this.PrinterModuleManager), this.TargetManager, this.SessionManager, this.TagManager, this.SettingManager, this.PrinterModuleManager);
            }
            this.TargetManager.Initialize();
            this.TagManager.Initialize();
            this.MediaManager.Initialize(MailboxServerContext.Answer<ILantavoFileTransferManager>(call => null));
        }

        public string DataDirectory { get; }

        public string MediaDirectory { get; }

        public LantavoServerSetting ServerSetting { get; }

        public ILantavoSettingManager SettingManager { get; }

        public ILantavoSessionManager SessionManager { get; }

        /// <summary>
        /// The calls the managers made on the session manager (print services, changes announced to the clients).
        /// </summary>
        public ConcurrentQueue<IMethodCallMessage> SessionCalls { get; } = new ConcurrentQueue<IMethodCallMessage>();

        /// <summary>
        /// The calls the managers made on the callback manager (calls to clients).
        /// </summary>
        public ConcurrentQueue<IMethodCallMessage> CallbackCalls { get; } = new ConcurrentQueue<IMethodCallMessage>();

        public LantavoPrinterModuleManager PrinterModuleManager { get; }

        public LantavoTargetManager TargetManager { get; }

        public LantavoTagManager TagManager { get; }

        public LantavoMediaManager MediaManager { get; }

        public void Dispose()
        {
            this.MediaManager.Dispose();
            this.TargetManager.Dispose();
            try
            {
                Directory.Delete(this.DataDirectory, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
