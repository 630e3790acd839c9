using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// The file detail, file transfer, connection, mailbox, setting, job management, software update and print service
    /// handlers of a client's service callback: keeps every call with its arguments, in their order; as a print service it
    /// takes every print set.
    /// </summary>
    public sealed class ServiceCallbackRecorder : ILantavoServiceCallbackMailbox, ILantavoServiceCallbackSetting, ILantavoServiceCallbackJobManagement,
        ILantavoServiceCallbackPrintServiceJob, ILantavoServiceCallbackPrintServicePrinter
    {
        private readonly ConcurrentQueue<Tuple<string, object[]>> _calls = new ConcurrentQueue<Tuple<string, object[]>>();

        /// <summary>
        /// The service callback of a client whose handlers are this recorder.
        /// </summary>
        public LantavoStandardServiceCallback CreateServiceCallback()
        {
            var callback = new LantavoStandardServiceCallback();
            callback.InitializeServiceCallbackHandlers(this.Recording<ILantavoServiceCallbackFileDetail>(), this.Recording<ILantavoServiceCallbackFileTransfer>(), this, this, null,
                this.Recording<ILantavoServiceCallbackConnection>(), this, this, this, this.Recording<ILantavoServiceCallbackSoftwareUpdate>(), null, null);
            return callback;
        }

        /// <summary>
        /// Runs <paramref name="test"/> with a logged-on client's service channel (to the server on the service port; a
        /// rich client unless <paramref name="clientType"/> names another) and the recorder of its callbacks; the
        /// channel is dropped afterwards.
        /// </summary>
        public static void WithClient(Action<ILantavoService, ServiceCallbackRecorder> test, LantavoClientTypes clientType = LantavoClientTypes.RichClient)
        {
            var recorder = new ServiceCallbackRecorder();
            var factory = new DuplexChannelFactory<ILantavoService>(new InstanceContext(recorder.CreateServiceCallback()),
                new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue }, new EndpointAddress("net.tcp://localhost:9888/LantavoServiceTcp/1.0.0.0"));
            try
            {
                var service = factory.CreateChannel();
                service.ServiceLogOn(Guid.NewGuid(), clientType);
                test(service, recorder);
            }
            finally
            {
                factory.Abort();
            }
        }

        /// <summary>
        /// Adds <paramref name="file"/> (under a new fingerprint) to a print job as the client library does (the server
        /// on this machine copies the file from its path into its pool and detects it) and returns the job file the
        /// server sends back; the server's printer model is installed first where no printer is.
        /// </summary>
        public LantavoJobFile AddFile(ILantavoService service, string file)
        {
            if (!service.ServiceGetInstalledPrinters().Any())
            {
                service.ServiceAddInstalledPrinter(service.ServiceGetAvailablePrinterInfos().Single().ToInstalledPrinter());
            }

            var customId = Guid.NewGuid();
            service.ServiceConstructNewJobItem(customId, new LantavoTemplateRequestOption { JobType = LantavoJobTypes.Print, RequestedTemplateType = LantavoTemplateType.Default });
            var templateId = (Guid)this.WaitFor(nameof(this.ServiceCallbackHandleJobItemResult), x => (Guid)x[1] == customId)[3];
            var interactionId = Guid.NewGuid();
            service.ServiceInitiateFileInteraction(interactionId, customId, LantavoInteractionCategory.FileAdd, LantavoFileInfoBasic.CreateFrom(new LantavoFileInfo(file, Guid.NewGuid().ToString("N"))),
                new LantavoFileDetectionOption(templateId, false));
            return (LantavoJobFile)this.WaitFor("ServiceCallbackHandleFileDetailFinished", x => (Guid)x[0] == interactionId)[2];
        }

        /// <summary>
        /// The arguments of the first call of <paramref name="name"/> that <paramref name="match"/> takes, waiting up to
        /// a minute for it; null if none came.
        /// </summary>
        public object[] WaitFor(string name, Func<object[], bool> match)
        {
            var stopwatch = Stopwatch.StartNew();
            while (stopwatch.Elapsed < TimeSpan.FromMinutes(1))
            {
                var call = _calls.FirstOrDefault(x => x.Item1 == name && match(x.Item2));
                if (call != null)
                {
                    return call.Item2;
                }

                Thread.Sleep(100);
            }

            return null;
        }

        public void ServiceCallbackHandleMailboxResponseMailboxObjects(Guid requestId, MidaNorResponse mailboxResponse)
        {
            this.Add(nameof(this.ServiceCallbackHandleMailboxResponseMailboxObjects), requestId, mailboxResponse);
        }

        public void ServiceCallbackHandleMailboxResponseError(Guid requestId, MidaNorException mailboxError)
        {
            this.Add(nameof(this.ServiceCallbackHandleMailboxResponseError), requestId, mailboxError);
        }

        public void ServiceCallbackHandleMailboxAuthenticationNeeded(MidaNorRequest request, Uri url)
        {
            this.Add(nameof(this.ServiceCallbackHandleMailboxAuthenticationNeeded), request, url);
        }

        public void ServiceCallbackHandleServerFileUpload(Guid requestId, bool successful)
        {
            this.Add(nameof(this.ServiceCallbackHandleServerFileUpload), requestId, successful);
        }

        public void ServiceCallbackReportTestEmailResult(Guid interactionId, int smtpResult)
        {
            this.Add(nameof(this.ServiceCallbackReportTestEmailResult), interactionId, smtpResult);
        }

        public void ServiceCallbackHandleJobItemResult(LantavoJobItemResult result, Guid customId, LantavoJobItem jobItem, Guid templateId, LantavoJobItem templateJob)
        {
            this.Add(nameof(this.ServiceCallbackHandleJobItemResult), result, customId, jobItem, templateId, templateJob);
        }

        private T Recording<T>()
        {
            return MailboxServerContext.Answer<T>(call =>
            {
                this.Add(call.MethodName, call.InArgs);
                return null;
            });
        }

        public bool? OnServiceSubmitPrintSet(LantavoPrintSetReceivedEventArgs e)
        {
            this.Add(nameof(this.OnServiceSubmitPrintSet), e);
            return true;
        }

        public bool? OnServiceTestSubmitPrintSet(LantavoPrintSetTestEventArgs e)
        {
            this.Add(nameof(this.OnServiceTestSubmitPrintSet), e);
            return true;
        }

        public void OnServiceInterruptPrintJobProcessing(LantavoPrintJobInterruptedEventArgs e)
        {
            this.Add(nameof(this.OnServiceInterruptPrintJobProcessing), e);
        }

        public void OnServiceAddPrinter(LantavoPrinterChangedEventArgs e)
        {
            this.Add(nameof(this.OnServiceAddPrinter), e);
        }

        public void OnServiceDeletePrinter(LantavoPrinterDeletedEventArgs e)
        {
            this.Add(nameof(this.OnServiceDeletePrinter), e);
        }

        public void OnServiceUpdatePrinter(LantavoPrinterChangedEventArgs e)
        {
            this.Add(nameof(this.OnServiceUpdatePrinter), e);
        }

        public void OnServiceExecuteHostPrinterFunction(LantavoHostPrinterFunctionEventArgs e)
        {
            this.Add(nameof(this.OnServiceExecuteHostPrinterFunction), e);
        }

        public void OnServiceExecuteHostPrinterResetCounter(LantavoHostPrinterResetCounterEventArgs e)
        {
            this.Add(nameof(this.OnServiceExecuteHostPrinterResetCounter), e);
        }

        private void Add(string name, params object[] arguments)
        {
            _calls.Enqueue(Tuple.Create(name, arguments));
        }
    }
}
