using System;
using De.DorraRo.Model;

namespace De.Lantavo.Ipc
{
	/// <summary>
	/// Ipc command for the graphics engine: create the engine instance of the helper process.
	/// </summary>
	[Serializable]
	public class LantavoIpcCommandInit : LantavoIpcCommandBase
	{
		/// <summary>
		/// The <see cref="LantavoPsSetting"/> rendering options of the application, handed to the helper process.
		/// </summary>
		public LantavoPostscriptAntialiasingMode TextAlphaBits { get; }
		public LantavoPostscriptAntialiasingMode GraphicsAlphaBits { get; }
		public bool AlignToPixels { get; }
		public int MinimumLineWidthMode { get; }
		public bool SuppressDelayBind { get; }

		public int MaximumTextRenderSize { get; }
		public bool UseCheckGamut2 { get; }
		public string GraphicsEnginePath { get; }
		public string GraphicsEngineDataPath { get; }
		public string GraphicsEngineDebugPath { get; }
		public bool VerboseMode { get; }

		/// <summary>
		/// The id of the engine instance.
		/// </summary>
		public long Id { get; }

		/// <summary>
		/// Takes the rendering options from the static members of <see cref="LantavoPsSetting"/>.
		/// </summary>
		public LantavoIpcCommandInit(long id, string graphicsEnginePath, string graphicsEngineDataPath, string graphicsEngineDebugPath,
			bool verboseMode, int maximumTextRenderSize, bool useCheckGamut2, Guid info) : base(info)
		{
			this.TextAlphaBits = LantavoPsSetting.TextAlphaBits;
			this.GraphicsAlphaBits = LantavoPsSetting.GraphicsAlphaBits;
			this.AlignToPixels = LantavoPsSetting.AlignToPixels;
			this.MinimumLineWidthMode = LantavoPsSetting.MinimumLineWidthMode;
			this.SuppressDelayBind = LantavoPsSetting.SuppressDelayBind;
			this.Id = id;
			this.GraphicsEnginePath = graphicsEnginePath;
			this.GraphicsEngineDataPath = graphicsEngineDataPath;
			this.GraphicsEngineDebugPath = graphicsEngineDebugPath;
			this.VerboseMode = verboseMode;
			this.MaximumTextRenderSize = maximumTextRenderSize;
			this.UseCheckGamut2 = useCheckGamut2;
		}
	}
}
