-- Packing sheets are no longer kept with the jobs.
DROP TABLE IF EXISTS [LantavoPackingSheetDatas]
GO
