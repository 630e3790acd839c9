using System;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// Ipc command for the graphics engine: detect the pages of a file.
	/// </summary>
	[Serializable]
	public class LantavoIpcCommandSizeDetect : LantavoIpcCommandBase
	{
		public string InputFile { get; }
		public bool DoExtendedDetection { get; }
		public bool DoDetectColor { get; }

		public LantavoIpcCommandSizeDetect(GraphicsEngine.LantavoGffCommandParameterSizeDetect command, Guid info) : base(info)
		{
			if (command == null) throw new ArgumentNullException(nameof(command));
			this.InputFile = command.InputFile;
			this.DoExtendedDetection = command.Extended;
			this.DoDetectColor = command.DetectColor;
		}
	}
}
