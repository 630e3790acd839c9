namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using De.DorraRo;

    /// <summary>
    /// Receives the server's change notices and runs each executor whose change is among them.
    /// </summary>
    public class LantavoChangesManager : ILantavoChangesManager
    {
        private readonly List<KeyValuePair<LantavoChanges, LantavoTaskExecutionHelper>> _executors = new List<KeyValuePair<LantavoChanges, LantavoTaskExecutionHelper>>();

        /// <summary>
        /// Initializes a new instance and registers it for the change callbacks of the context.
        /// </summary>
        public LantavoChangesManager(ILantavoCommunicationContext communicationContext)
        {
            if (communicationContext == null) throw new ArgumentNullException(nameof(communicationContext));
            communicationContext.RegisterServiceCallbackHandler(this);
        }

        /// <inheritdoc />
        public event EventHandler<LantavoChangesEventArgs> ChangesReceived;

        /// <inheritdoc />
        public void RegisterChanges(ChangeDictionary changeDictionary)
        {
            if (changeDictionary == null)
            {
                return;
            }

            lock (this._executors)
            {
                this._executors.AddRange(changeDictionary);
            }
        }

        /// <summary>
        /// Runs every executor registered for one of the changes, each once.
        /// </summary>
        public void ServiceInformChanges(LantavoChanges changesObject)
        {
            List<LantavoTaskExecutionHelper> executors;
            lock (this._executors)
            {
                executors = this._executors.Where(x => x.Key != LantavoChanges.None && (changesObject & x.Key) != LantavoChanges.None)
                    .Select(x => x.Value).Distinct().ToList();
            }

            LantavoTracer.TraceDebug("Changes {0} received; {1} executor(s) run.", changesObject, executors.Count);
            foreach (var executor in executors)
            {
                executor.RunAsync().WaitNot("LantavoChangesManager." + executor.Name);
            }

            this.ChangesReceived.Raise(this, new LantavoChangesEventArgs(changesObject));
        }
    }
}
