/*
 * Lets a dirty issues provider be registered with an implementing handler.
 */
namespace De.Lantavo.Client.XamlTools
{
    public interface ILantavoDirtyIssuesHandler
    {
        void RegisterDirtyIssuesProvider(ILantavoDirtyIssuesProvider dirtyIssuesProvider);
    }
}
