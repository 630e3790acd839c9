namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Which lists of a list entry controller an update changed.
    /// </summary>
    public class LantavoListEntryControllerDispatcherHelperResult
    {
        public bool AllListEntriesUpdated { get; set; }

        public bool VisibleListEntriesUpdated { get; set; }

        public bool ActiveListEntriesUpdated { get; set; }
    }
}
