namespace De.Lantavo.Client.XamlTools
{
    /// <summary>
    /// Feature keys that stand for the activation of the client rather than for a licensed function.
    /// </summary>
    public enum LantavoFeatureActivation
    {
        Activated
    }
}
