namespace De.DorraRo.Model
{
    /// <summary>
    /// An entry of the user accounting (user, role, feature, accounting item) identified by its id.
    /// </summary>
    public interface ILantavoAccountingItem
    {
        long Id { get; }

        string DisplayName { get; }

        bool IsActive { get; }

        bool IsDeleted { get; }
    }
}
