/*
 * Mirrors the software update callbacks; in the WCF contract each one waits for its reply.
 */
using System;

namespace De.DorraRo
{
    public interface ILantavoServiceCallbackSoftwareUpdate
    {
        void ServiceCallbackVerifyUpdate(Guid updateId, string pathToUpdatePackage);

        void ServiceCallbackTriggerUpdate(Guid updateId);

        void ServiceCallbackTriggerShutdown();
    }
}
