using System;
using System.Collections.Generic;
using De.DorraRo.Model;
using De.Lantavo.GraphicsEngine;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// Ipc command for the graphics engine: write preview tiles of a page.
	/// </summary>
	[Serializable]
	public class LantavoIpcCommandPreviewTile : LantavoIpcCommandBase
	{
		public string InputFile { get; }
		public LantavoFileType FileType { get; }
		public LantavoColorManagementColorSpace ColorSpace { get; }
		public LantavoImageDataFormat ImageDataFormat { get; }
		public int PageIndex { get; }
		public LantavoMillimeterRectangle Rectangle { get; }
		public long PreviewWidth { get; }
		public long PreviewHeight { get; }
		public List<LantavoGffPreviewTile> Tiles { get; }
		public LantavoResolution Resolution { get; }
		public LantavoResolution OutputResolution { get; }
		public LantavoHpglSetting HpglSetting { get; }
		public LantavoPsSetting PsSetting { get; }
		public LantavoFileFormatSetting FileFormatSetting { get; }
		public LantavoStampSetting StampSetting { get; }
		public LantavoMillimeterSize StampExtraOffset { get; }
		public LantavoColorMode ColorMode { get; }
		public string ScanPassCache { get; }
		public LantavoIccContainer IccContainer { get; }
		public LantavoScanQualitySetting ScanQualitySetting { get; }
		public LantavoPrintQualitySetting PrintQualitySetting { get; }
		public double OutputSizeToCurrentSizeRatio { get; }
		public double Scaling { get; }

		public LantavoIpcCommandPreviewTile(LantavoGffCommandParameterPreviewTiles command, Guid info) : base(info)
		{
			if (command == null) throw new ArgumentNullException(nameof(command));
			this.InputFile = command.InputFile;
			this.FileType = command.FileType;
			this.ColorSpace = command.ColorSpace;
			this.ImageDataFormat = command.ImageDataFormat;
			this.PageIndex = command.PageIndex;
			this.Rectangle = command.Rectangle;
			this.PreviewWidth = command.PreviewWidth;
			this.PreviewHeight = command.PreviewHeight;
			this.Tiles = command.Tiles;
			this.Resolution = command.Resolution;
			this.OutputResolution = command.OutputResolution;
			this.HpglSetting = command.HpglSetting;
			this.PsSetting = command.PsSetting;
			this.FileFormatSetting = command.FileFormatSetting;
			this.StampSetting = command.StampSetting;
			this.StampExtraOffset = command.StampExtraOffset;
			this.ColorMode = command.ColorMode;
			this.ScanPassCache = command.ScanPassCache;
			this.IccContainer = command.IccContainer;
			this.ScanQualitySetting = command.ScanQualitySetting;
			this.PrintQualitySetting = command.PrintQualitySetting;
			this.OutputSizeToCurrentSizeRatio = command.OutputSizeToCurrentSizeRatio;
			this.Scaling = command.Scaling;
		}
	}
}
