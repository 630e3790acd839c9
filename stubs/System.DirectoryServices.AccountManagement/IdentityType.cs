namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// The form of a principal's identity value.
    /// </summary>
    public enum IdentityType
    {
        SamAccountName = 0,
        Name = 1,
        UserPrincipalName = 2,
        DistinguishedName = 3,
        Sid = 4,
        Guid = 5
    }
}
