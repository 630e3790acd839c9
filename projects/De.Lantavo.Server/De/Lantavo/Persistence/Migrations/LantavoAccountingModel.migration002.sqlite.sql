-- Users keep their security id (a domain user's SID; empty for a local user, whose id stands in for it).
ALTER TABLE [Users] ADD COLUMN [Sid] nvarchar NULL
GO
