/*
 * Mirrors the mailbox callbacks; replies are matched to the earlier request by its request id, or
 * carry the request itself.
 */
using System;

namespace De.DorraRo
{
    public interface ILantavoServiceCallbackMailbox
    {
        void ServiceCallbackHandleMailboxResponseMailboxObjects(Guid requestId, MidaNorResponse mailboxResponse);

        void ServiceCallbackHandleMailboxResponseError(Guid requestId, MidaNorException mailboxError);

        void ServiceCallbackHandleMailboxAuthenticationNeeded(MidaNorRequest request, Uri url);

        void ServiceCallbackHandleServerFileUpload(Guid requestId, bool successful);
    }
}
