using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// The mailbox, setting, job management and print service handlers of a client's service callback: keeps every call
    /// with its arguments, in their order; as a print service it takes every print set.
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
            callback.InitializeServiceCallbackHandlers(null, null, this, this, null, null, this, this, this, null, null, null);
            return callback;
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
