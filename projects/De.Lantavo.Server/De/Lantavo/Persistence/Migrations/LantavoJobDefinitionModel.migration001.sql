-- Packing sheets are no longer kept with the jobs.
IF OBJECT_ID(N'[dbo].[LantavoPackingSheetDatas]', 'U') IS NOT NULL DROP TABLE [dbo].[LantavoPackingSheetDatas]
GO
