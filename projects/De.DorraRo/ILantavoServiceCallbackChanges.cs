namespace De.DorraRo
{
    public interface ILantavoServiceCallbackChanges
    {
        /// <summary>
        /// Sends a batch of changes held in one LantavoChanges object.
        /// </summary>
        void ServiceInformChanges(LantavoChanges changesObject);
    }
}
