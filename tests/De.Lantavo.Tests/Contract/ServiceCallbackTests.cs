using System;
using De.DorraRo;
using De.DorraRo.Model;
using Xunit;

namespace De.Lantavo.Tests.Contract
{
    /// <summary>
    /// The client's callback object hands each service callback to the handler of its area.
    /// </summary>
    public class ServiceCallbackTests
    {
        private sealed class ChangesHandler : ILantavoServiceCallbackChanges
        {
            public LantavoChanges Received { get; private set; }

            public bool Fail { get; set; }

            public void ServiceInformChanges(LantavoChanges changesObject)
            {
                if (this.Fail) throw new InvalidOperationException("handler failed");
                this.Received = changesObject;
            }
        }

        private static LantavoStandardServiceCallback CreateCallback(ILantavoServiceCallbackChanges changes)
        {
            var callback = new LantavoStandardServiceCallback();
            callback.InitializeServiceCallbackHandlers(null, null, null, null, changes, null, null, null, null, null, null, null);
            return callback;
        }

        [Fact]
        public void ChangesReachTheirHandlerAndAFailingHandlerDoesNotFailTheService()
        {
            var handler = new ChangesHandler();
            var callback = CreateCallback(handler);

            callback.ServiceInformChanges(LantavoChanges.Accounting);
            Assert.Equal(LantavoChanges.Accounting, handler.Received);

            handler.Fail = true;
            callback.ServiceInformChanges(LantavoChanges.None);
            Assert.Equal(LantavoChanges.Accounting, handler.Received);
        }

        [Fact]
        public void WithoutAHandlerAVoidCallbackIsDroppedAndATwoWayCallbackAnswersTheDefault()
        {
            var callback = CreateCallback(null);

            callback.ServiceInformChanges(LantavoChanges.Accounting);
            Assert.Equal(default(DateTime), callback.ServiceCallbackRequestLastActivityDateTime());
            Assert.Null(callback.OnServiceSubmitPrintSet(null));
        }
    }
}
