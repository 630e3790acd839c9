using System;
using De.DorraRo.Model;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// Ipc command for the graphics engine: write a preview image of a page.
	/// </summary>
	[Serializable]
	public class LantavoIpcCommandPreview : LantavoIpcCommandBase
	{
		public string InputFile { get; }
		public LantavoFileType FileType { get; }
		public LantavoImageDataFormat ImageDataFormat { get; }
		public int PageIndex { get; }
		public LantavoMillimeterRectangle Rectangle { get; }
		public long PreviewWidth { get; }
		public long PreviewHeight { get; }
		public string OutputFile { get; }
		public LantavoResolution Resolution { get; }

		/// <summary>
		/// Packet size in bytes of the streamed image data.
		/// </summary>
		public uint DataWidth { get; }

		public LantavoIpcCommandPreview(GraphicsEngine.LantavoGffCommandParameterPreview command, Guid info) : base(info)
		{
			if (command == null) throw new ArgumentNullException(nameof(command));
			this.InputFile = command.InputFile;
			this.FileType = command.FileType;
			this.ImageDataFormat = command.ImageDataFormat;
			this.PageIndex = command.PageIndex;
			this.Rectangle = command.Rectangle;
			this.PreviewWidth = command.PreviewWidth;
			this.PreviewHeight = command.PreviewHeight;
			this.OutputFile = command.OutputFile;
			this.Resolution = command.Resolution;
			this.DataWidth = command.GraphicsDataWidth;
		}
	}
}
