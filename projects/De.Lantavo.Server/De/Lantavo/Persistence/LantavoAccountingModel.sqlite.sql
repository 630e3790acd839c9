CREATE TABLE [AccountingItems] (
    [Id] INTEGER PRIMARY KEY,
    [AccountingTagId] int NOT NULL,
    [ServerAuthenticationSalt] blob NULL,
    [ServerAuthenticationSecret] blob NULL,
    [ClientAuthenticationSalt] blob NULL,
    [ClientAuthenticationSecret] blob NULL,
    [DisplayName] nvarchar NULL,
    [DeactivatedAt] datetime NULL,
    [DeletedAt] datetime NULL,
    [IsActive] bit NOT NULL,
    [IsDeleted] bit NOT NULL,
    FOREIGN KEY ([AccountingTagId]) REFERENCES [AccountingTags] ([Id]) ON DELETE CASCADE
);
GO
CREATE TABLE [AccountingTags] (
    [Id] INTEGER PRIMARY KEY,
    [DisplayName] nvarchar NULL
);
GO
CREATE TABLE [Features] (
    [Id] INTEGER PRIMARY KEY,
    [Key] nvarchar NULL,
    [LocalizationKey] nvarchar NULL,
    [IsReassignable] bit NOT NULL,
    [IsLicenseRelevant] bit NOT NULL,
    [DisplayName] nvarchar NULL,
    [DeactivatedAt] datetime NULL,
    [DeletedAt] datetime NULL,
    [IsActive] bit NOT NULL,
    [IsDeleted] bit NOT NULL
);
GO
CREATE TABLE [Roles] (
    [Id] INTEGER PRIMARY KEY,
    [LocalizationKey] nvarchar NULL,
    [AllowRename] bit NOT NULL,
    [AllowDelete] bit NOT NULL,
    [DisplayName] nvarchar NULL,
    [DeactivatedAt] datetime NULL,
    [DeletedAt] datetime NULL,
    [IsActive] bit NOT NULL,
    [IsDeleted] bit NOT NULL
);
GO
CREATE TABLE [Users] (
    [Id] INTEGER PRIMARY KEY,
    [FirstName] nvarchar NULL,
    [LastName] nvarchar NULL,
    [Email] nvarchar NULL,
    [Language] nvarchar NULL,
    [CardNumber] nvarchar NULL,
    [AllowAuthenticateByCard] bit NOT NULL,
    [CreatedAt] datetime NULL,
    [Sid] nvarchar NULL,
    [ServerAuthenticationSalt] blob NULL,
    [ServerAuthenticationSecret] blob NULL,
    [ClientAuthenticationSalt] blob NULL,
    [ClientAuthenticationSecret] blob NULL,
    [DisplayName] nvarchar NULL COLLATE NOCASE,
    [DeactivatedAt] datetime NULL,
    [DeletedAt] datetime NULL,
    [IsActive] bit NOT NULL,
    [IsDeleted] bit NOT NULL
);
GO
CREATE TABLE [RolesFeatures] (
    [RoleId] integer NOT NULL,
    [FeatureId] integer NOT NULL,
    PRIMARY KEY ([RoleId], [FeatureId]),
    FOREIGN KEY ([RoleId]) REFERENCES [Roles] ([Id]) ON DELETE CASCADE,
    FOREIGN KEY ([FeatureId]) REFERENCES [Features] ([Id]) ON DELETE CASCADE
);
GO
CREATE TABLE [UsersRoles] (
    [UserId] integer NOT NULL,
    [RoleId] integer NOT NULL,
    PRIMARY KEY ([UserId], [RoleId]),
    FOREIGN KEY ([UserId]) REFERENCES [Users] ([Id]) ON DELETE CASCADE,
    FOREIGN KEY ([RoleId]) REFERENCES [Roles] ([Id]) ON DELETE CASCADE
);
GO
