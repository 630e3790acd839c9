namespace De.DorraRo.Model
{
    /// <summary>
    /// Gives the workflow setting of the system.
    /// </summary>
    public interface ILantavoWorkflowSettingsProvider
    {
        LantavoWorkflowSetting WorkflowSetting { get; }
    }
}
