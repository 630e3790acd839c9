/*
 * Declares one entry point that receives the interaction card when a file interaction is
 * initiated.
 */
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
    public interface ILantavoFileRoutingManager
    {
        void HandleInitiateFileInteraction(LantavoFileInteractionCard interactionCard);
    }
}
