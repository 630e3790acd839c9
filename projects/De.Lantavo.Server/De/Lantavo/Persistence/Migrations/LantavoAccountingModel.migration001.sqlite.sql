-- Accounting items, roles and users keep whether they are active and deleted (read by the authentication checks).
ALTER TABLE [AccountingItems] ADD COLUMN [IsActive] bit NOT NULL DEFAULT 1
GO
ALTER TABLE [AccountingItems] ADD COLUMN [IsDeleted] bit NOT NULL DEFAULT 0
GO
UPDATE [AccountingItems] SET [IsActive] = CASE WHEN [DeactivatedAt] IS NULL THEN 1 ELSE 0 END, [IsDeleted] = CASE WHEN [DeletedAt] IS NULL THEN 0 ELSE 1 END
GO
ALTER TABLE [Roles] ADD COLUMN [IsActive] bit NOT NULL DEFAULT 1
GO
ALTER TABLE [Roles] ADD COLUMN [IsDeleted] bit NOT NULL DEFAULT 0
GO
UPDATE [Roles] SET [IsActive] = CASE WHEN [DeactivatedAt] IS NULL THEN 1 ELSE 0 END, [IsDeleted] = CASE WHEN [DeletedAt] IS NULL THEN 0 ELSE 1 END
GO
ALTER TABLE [Users] ADD COLUMN [IsActive] bit NOT NULL DEFAULT 1
GO
ALTER TABLE [Users] ADD COLUMN [IsDeleted] bit NOT NULL DEFAULT 0
GO
UPDATE [Users] SET [IsActive] = CASE WHEN [DeactivatedAt] IS NULL THEN 1 ELSE 0 END, [IsDeleted] = CASE WHEN [DeletedAt] IS NULL THEN 0 ELSE 1 END
GO
