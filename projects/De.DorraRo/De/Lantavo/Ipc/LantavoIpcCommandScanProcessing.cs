/*
 * Turns a scan-processing parameter into a serializable command by reading each of its eight
 * values once in the constructor. The Guid goes to the base class. The get-only properties cannot
 * change after construction. The file names keep a protected setter, so derived classes can still
 * change them.
 */
using System;
using De.DorraRo.Model;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// Ipc commend for  the graphics engine
	/// </summary>
	[System.Serializable]
	public class LantavoIpcCommandScanProcessing :LantavoIpcCommandBase
	{
		/// <summary>
		/// the input file
		/// </summary>
		public string InputFile { get; protected set; }

		/// <summary>
		/// the name of the output file.
		/// </summary>
		public string OutputFile { get; protected set; }

		public string ExtractedIccProfileFileName { get; protected set; }


		/// <summary>
		/// Has no setter, so only the constructor can assign it. The same holds for the other
		/// get-only properties below.
		/// </summary>
		public LantavoJobFile JobFile
		{
			get;
		}

		public LantavoStampSetting StampSetting
		{
			get;
		}


		public bool DoDemoStamp
		{
			get;
		}

		public bool DoAppend
		{
			get;
		}

		public LantavoMillimeterBorder AdditionalBorder
		{
			get;
		}

		public LantavoIpcCommandScanProcessing(GraphicsEngine.LantavoGffCommandParameterScanProcessing command, Guid info) : base(info)
		{
			// A null parameter fails fast here, after the base constructor has already stored the
			// Guid.
			if (command == null) throw new ArgumentNullException(nameof(command));
			this.InputFile = command.InputFile;
			this.JobFile = command.JobFile;
			this.OutputFile = command.OutputFile;
			this.ExtractedIccProfileFileName = command.ExtractedIccProfileFileName;
			this.StampSetting = command.StampSetting;
			this.DoDemoStamp = command.DoDemoStamp;
			this.DoAppend = command.DoAppend;
			this.AdditionalBorder = command.AdditionalBorder;
		}
	}
}
