using System;
using De.DorraRo.Model;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// Ipc command for the graphics engine: histogram of an area of a page.
	/// </summary>
	[Serializable]
	public class LantavoIpcCommandHistogram : LantavoIpcCommandBase
	{
		public string InputFile { get; }
		public LantavoFileType FileType { get; }
		public LantavoImageDataFormat ImageDataFormat { get; }
		public int PageIndex { get; }
		public LantavoMillimeterRectangle Rectangle { get; }
		public LantavoResolution Resolution { get; }
		public LantavoColorManagementColorSpace ColorSpace { get; }
		public LantavoIccContainer IccContainer { get; }

		public LantavoIpcCommandHistogram(GraphicsEngine.LantavoGffCommandParameterHistogram command, Guid info) : base(info)
		{
			if (command == null) throw new ArgumentNullException(nameof(command));
			this.InputFile = command.InputFile;
			this.FileType = command.FileType;
			this.ImageDataFormat = command.ImageDataFormat;
			this.PageIndex = command.PageIndex;
			this.Rectangle = command.Rectangle;
			this.Resolution = command.Resolution;
			this.ColorSpace = command.ColorSpace;
			this.IccContainer = command.IccContainer;
		}
	}
}
