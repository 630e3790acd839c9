/*
 * Builds the text parameters and setup lines that drive an external graphics engine: reading
 * raster, DWF, PostScript/PDF and HPGL input, ICC color conversion, filter chains, rotation,
 * mirroring, scaling, stamping and writing output files. Public methods turn model objects and
 * enums into name/value fragments through LantavoGraphicsEngineParameterCreator and nest them into
 * named groups. Most results end in AddFilterSetupLine, so each step becomes one trimmed line
 * ending in a newline, or nothing when the step is unused. GetGraphicsEngineSetupFileReadString
 * dispatches on file type to the per-format readers, and GetGraphicsEngineSetupFilterChain emits
 * the filter steps in a fixed order. Two nested classes translate a free-form HPGL option string
 * such as "-p 1,2,3 -b" into engine parameters. The static MaximumTextRenderSize and
 * UseCheckGamut2 settings are shared by every caller and are read while stamp and ICC strings are
 * built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.GraphicsEngine {
	/// <summary>
	/// Converts parameters to strings to invoke the graphics engine
	/// </summary>
	public static class LantavoGraphicsEngineParameterConverter {
		/// <summary>
		/// Profile file name written as icc_lab and icc_out wherever the output is "labu" (the
		/// PostScript Lab branch and both raster ICC builders), and as icc_lab at the start of
		/// GetIccParameterInputToOutput.
		/// </summary>
		private const string ICC_PROFILE_FILENAME_LAB = "lab.icm";
		private const int PGF_QUALITY = 90;
		/// <summary>
		/// Millimetres per inch; PostscriptMinimumLineWidthToDouble uses it to turn a width in
		/// pixels at a given dpi into millimetres.
		/// </summary>
		private const double MM_PER_INCH = 25.4;
		/// <summary>
		/// Text of the diagonal label built by GetEvaluationStampGraphicsEngineSetup.
		/// </summary>
		private const string EVALUATION_LABEL_TEXT = "Feature not licensed";
		/// <summary>
		/// Divisor applied to SharpValue for the sharp_new strength when no filter radius is set; a
		/// SharpValue of 100 gives a strength of 25.
		/// </summary>
		private const double SHARP_FUDGE_FACTOR = 4.0;
		/// <summary>
		/// Grey levels that stand for pure black and pure white: they replace a grey value of -1,
		/// and a blended result equal to both makes the grey black/white steps write nothing.
		/// </summary>
		private const short PURE_GREY_BLACK = 0;
		private const short PURE_GREY_WHITE = 255;

		/// <summary>
		/// Lower bound enforced by the MaximumTextRenderSize setter and the start value of
		/// _maximumTextRenderSize. It is a mutable static field rather than a const, but nothing in
		/// this class assigns it.
		/// </summary>
		private static int MINIMUM_VALUE_FOR_MAXIMUM_TEXT_RENDER_SIZE = 100;
		/// <summary>
		/// Default black and white for the RGB black/white calculations: they replace an invalid
		/// color quad, and a result equal to both means no RGB black/white parameter is written.
		/// </summary>
		private static readonly LantavoRgbColorValue _pureRgbBlack = new LantavoRgbColorValue((short)0, (short)0, (short)0);
		private static readonly LantavoRgbColorValue _pureRgbWhite = new LantavoRgbColorValue((short)255, (short)255, (short)255);

		/// <summary>
		/// Neutral Lab white in the offset form used here, where a and b are shifted by 128 so that
		/// 128 means zero. A white point equal to it, together with a black L of 0, suppresses the
		/// Lab black/white parameters.
		/// </summary>
		private static readonly LantavoLabColorValue _pureLabWhite =
			new LantavoLabColorValue((byte)255, (short)128, (short)128);

		/// <summary>
		/// Shared by all callers of this static class; every text stamp writes it as
		/// render_size_limit.
		/// </summary>
		private static int _maximumTextRenderSize = MINIMUM_VALUE_FOR_MAXIMUM_TEXT_RENDER_SIZE;

		/// <summary>
		/// Translates an HPGL additional-option string into engine parameters. Each option is '-'
		/// followed by one case-sensitive character, and the handler for that character reads its
		/// own arguments through the shared reader and appends to _gffString. ParseString resets
		/// _gffString on each call, so one instance can be reused.
		/// </summary>
		private class LantavoDorrelorOptionParser {
			/// <summary>
			/// Cursor over the option string; all handlers share it, so each one resumes where the
			/// previous one stopped.
			/// </summary>
			private LantavoDorrelorOptionReader _optionReader;
			/// <summary>
			/// Accumulates the translated parameters; handlers only ever append to it.
			/// </summary>
			private string _gffString;

			public LantavoDorrelorOptionParser() {
				this._optionReader = new LantavoDorrelorOptionReader();
			}

			/// <summary>
			/// Reads one comma-separated argument of a pen list. Once isDone is set no further text
			/// is read, so later calls return false and the pen group stays short. A comma directly
			/// after the value is consumed and keeps the list open; anything else (end of input, a
			/// space, the next option) marks the list done. Whitespace before the comma is not
			/// skipped here, so in "1 ,2" the space ends the list after 1.
			/// </summary>
			private bool ReadOptionalPara(out string paraString, ref bool isDone) {
				paraString = string.Empty;
				if (!isDone) {
					_optionReader.SkipWhitespace();
					paraString = _optionReader.ReadText();
				}
				if (_optionReader.PeekCharOptional() == ',') {
					_optionReader.ReadChar();
				}
				else {
					isDone = true;
				}
				return ( paraString.Length != 0 );
			}

			/// <summary>
			/// Handles -S: reads up to four values (left, top, right, bottom) and writes viewport
			/// offsets and sizes as arithmetic expressions that are passed on as text, with the
			/// sizes as right minus left and bottom minus top. Example: "-S 10,20,110,220" yields
			/// /xoffs=(10/40*25.4*7200), /yoffs=(20/40*25.4*7200), /xsize=((110-10)/40*25.4*7200)
			/// and /ysize=((220-20)/40*25.4*7200) inside one /viewport=( ... ) group.
			/// </summary>
			private void DoDorrelorOptionClipLimits() {
				string leftValue = "0";
				string topValue = "0";
				string rightValue = "0";
				string bottomValue = "0";
				// Opens the viewport group; the closing parenthesis is appended after the last
				// value that was read, even when only the left value was present.
				_gffString += " /viewport=(";
				leftValue = _optionReader.ReadText();
				_gffString += " /xoffs=(" + leftValue + "/40*25.4*7200)";
				// Whitespace is skipped before each comma check, so "10 , 20" is accepted here,
				// unlike in the pen list.
				_optionReader.SkipWhitespace();
				if (_optionReader.PeekCharOptional() == ',') {
					_optionReader.ReadChar();
					topValue = _optionReader.ReadText();
					_gffString += " /yoffs=(" + topValue + "/40*25.4*7200)";
				}
				_optionReader.SkipWhitespace();
				if (_optionReader.PeekCharOptional() == ',') {
					_optionReader.ReadChar();
					rightValue = _optionReader.ReadText();
					_gffString += " /xsize=((" + rightValue + "-" + leftValue + ")/40*25.4*7200)";
				}
				_optionReader.SkipWhitespace();
				if (_optionReader.PeekCharOptional() == ',') {
					_optionReader.ReadChar();
					bottomValue = _optionReader.ReadText();
					_gffString += " /ysize=((" + bottomValue + "-" + topValue + ")/40*25.4*7200)";
				}
				_gffString += ")";
			}

			/// <summary>
			/// Handles -G: the first value becomes raster_density and an optional second one
			/// graylevel_vector, each written as value/100 for the engine to evaluate. For example,
			/// "-G 50,30" gives /raster_density=(50/100) /graylevel_vector=(30/100).
			/// </summary>
			private void DoDorrelorOptionGray() {
				string rasterDensity = _optionReader.ReadText();
				_gffString += " /raster_density=(" + rasterDensity + "/100)";
				_optionReader.SkipWhitespace();
				if (_optionReader.PeekCharOptional() == ',') {
					_optionReader.ReadChar();
					string grayLevelVector = _optionReader.ReadText();
					_gffString += " /graylevel_vector=(" + grayLevelVector + "/100)";
				}
			}

			/// <summary>
			/// Handles -Y: a single value is used for both the vector and the raster minimum
			/// halftone, so "-Y 5" yields /min_halftone_vector=5 /min_halftone_raster=5, while "-Y
			/// 5,8" sets the raster value to 8.
			/// </summary>
			private void DoDorrelorOptionMinHalftone() {
				string minHalftoneVector = _optionReader.ReadText();
				_gffString += " /min_halftone_vector=" + minHalftoneVector;
				_optionReader.SkipWhitespace();
				if (_optionReader.PeekCharOptional() == ',') {
					_optionReader.ReadChar();
					string minHalftoneRaster = _optionReader.ReadText();
					_gffString += " /min_halftone_raster=" + minHalftoneRaster;
				}
				else {
					_gffString += " /min_halftone_raster=" + minHalftoneVector;
				}
			}

			/// <summary>
			/// Handles -D: the next token is passed unchanged as assumed_rtl_dpi.
			/// </summary>
			private void DoDorrelorOptionRtlDpi() {
				string rtlDpi = _optionReader.ReadText();
				_gffString += LantavoGraphicsEngineParameterCreator.CreateParameterString("assumed_rtl_dpi", rtlDpi);
			}

			/// <summary>
			/// Handles -F: the next token, or a quoted name with spaces, becomes
			/// truetype_font_name.
			/// </summary>
			private void DoDorrelorOptionFontName() {
				string fontName = _optionReader.ReadText();
				_gffString += LantavoGraphicsEngineParameterCreator.CreateParameterString("truetype_font_name", fontName);
			}

			/// <summary>
			/// Handles -p: the arguments are read in triples of pen number, grey level and width,
			/// and each triple becomes one /do_pen=( ... ) group. The loop continues as long as
			/// commas follow. The grey level is written to r, g and b alike. Example: "-p
			/// 1,128,3,2,0,5" gives /do_pen=( /nr=1 /r=128 /g=128 /b=128 /w=3) followed by
			/// /do_pen=( /nr=2 /r=0 /g=0 /b=0 /w=5).
			/// </summary>
			private void DoDorrelorOptionPenSettings() {
				string currentValue;
				bool isDone = false;
				// This is a do-while loop, so at least one group is written even if no argument
				// follows. A list of four values produces a second group that holds only a pen
				// number: "-p 1,2,3,4" ends with /do_pen=( /nr=4).
				do {
					_gffString += " /do_pen=(";
					if (ReadOptionalPara(out currentValue, ref isDone)) {
						_gffString += " /nr=" + currentValue;
					}
					if (ReadOptionalPara(out currentValue, ref isDone)) {
						_gffString += " /r=" + currentValue + " /g=" + currentValue + " /b=" + currentValue;
					}
					if (ReadOptionalPara(out currentValue, ref isDone)) {
						_gffString += " /w=" + currentValue;
					}
					_gffString += ")";
				}
				while (!isDone);
			}

			/// <summary>
			/// Handles -Z, and the two methods below handle -N and -h: the raw token is prefixed
			/// with "mode=" and passed as the fill, line or raster dither options respectively.
			/// </summary>
			private void DoDorrelorOptionDitherFill() {
				_gffString +=
					LantavoGraphicsEngineParameterCreator.CreateParameterString("dither_options_fill", "mode=" + _optionReader.ReadText());
			}

			private void DoDorrelorOptionDitherLine() {
				_gffString +=
					LantavoGraphicsEngineParameterCreator.CreateParameterString("dither_options_line", "mode=" + _optionReader.ReadText());
			}

			private void DoDorrelorOptionDitherRaster() {
				_gffString +=
					LantavoGraphicsEngineParameterCreator.CreateParameterString("dither_options_raster", "mode=" + _optionReader.ReadText());
			}

			/// <summary>
			/// Handles -W: the token is passed unchanged as the pixel line width offset.
			/// </summary>
			private void DoDorrelorOptionLineWidthOffset() {
				string offset = _optionReader.ReadText();
				_gffString += LantavoGraphicsEngineParameterCreator.CreateParameterString("line_width_offset_px", offset);
			}

			/// <summary>
			/// Handles -: (the colon option): the unit-based minimum width is reset to 0 and the
			/// pixel minimum is taken from the token, so "-: 2" gives /min_width_pu=0
			/// /min_width_px=2.
			/// </summary>
			private void DoDorrelorOptionMinWidth() {
				string minimumLineWidth = _optionReader.ReadText();
				_gffString += " /min_width_pu=0 /min_width_px=" + minimumLineWidth;
			}

			/// <summary>
			/// Handles -a: turns on merging and its override together, each with an explicit Y.
			/// </summary>
			private void DoDorrelorOptionMerge() {
				_gffString += LantavoGraphicsEngineParameterCreator.CreateParameterString("do_merge", "Y");
				_gffString += LantavoGraphicsEngineParameterCreator.CreateParameterString("do_merge_override", "Y");
			}

			/// <summary>
			/// Handles -2; the methods below handle -9, -e, -r and -c the same way, each writing
			/// one fixed flag with an explicit Y or N value and reading no argument.
			/// </summary>
			private void DoDorrelorOptionSrcXpar() {
				_gffString += LantavoGraphicsEngineParameterCreator.CreateParameterString("is_default_source_transparent", "N");
			}

			private void DoDorrelorOptionText16Bit() {
				_gffString += LantavoGraphicsEngineParameterCreator.CreateParameterString("text_default_16bit", "Y");
			}

			private void DoDorrelorOptionEndCappings() {
				_gffString += LantavoGraphicsEngineParameterCreator.CreateParameterString("do_round_end_cappings", "N");
			}

			private void DoDorrelorOptionBlack() {
				_gffString += LantavoGraphicsEngineParameterCreator.CreateParameterString("do_black_only", "Y");
			}

			private void DoDorrelorOptionDisablePenOverrides() {
				_gffString += LantavoGraphicsEngineParameterCreator.CreateParameterString("enable_pen_overrides", "N");
			}

			/// <summary>
			/// Writes a bare switch such as /do_add_border with no value; this is the shared
			/// handler for -A, -X, -b, -k, -R, -P and -u.
			/// </summary>
			private void DoDorrelorOptionGenericFlag(String gffOptionName) {
				_gffString += " /" + gffOptionName;
			}

			/// <summary>
			/// Reads one option. Whitespace is skipped, then one character is consumed. Anything
			/// other than '-' is dropped, so the argument text of an unknown option is swallowed
			/// one character per call until the next '-'. The character after '-' selects the
			/// handler, and unknown characters write nothing. At the end of the string ReadChar
			/// throws InvalidOperationException, which is how ParseString's loop stops.
			/// </summary>
			private void ParseOneOption() {
				char ch;

				_optionReader.SkipWhitespace();
				ch = _optionReader.ReadChar();
				if (ch != '-') {
					return;
				}
				ch = _optionReader.ReadChar();
				// The character becomes a one-character string for the switch; matching is
				// case-sensitive, so -p selects pen settings while -P selects photo raster mode.
				string opt = string.Concat(string.Empty, ch.ToString());
				switch (opt) {
					case "S":
						DoDorrelorOptionClipLimits();
						break;
					case "G":
						DoDorrelorOptionGray();
						break;
					case "Y":
						DoDorrelorOptionMinHalftone();
						break;
					case "D":
						DoDorrelorOptionRtlDpi();
						break;
					case "F":
						DoDorrelorOptionFontName();
						break;
					case "p":
						DoDorrelorOptionPenSettings();
						break;
					case "Z":
						DoDorrelorOptionDitherFill();
						break;
					case "N":
						DoDorrelorOptionDitherLine();
						break;
					case "h":
						DoDorrelorOptionDitherRaster();
						break;
					case "W":
						DoDorrelorOptionLineWidthOffset();
						break;
					case ":":
						DoDorrelorOptionMinWidth();
						break;
					case "A":
						DoDorrelorOptionGenericFlag("do_reduce_to_inked_area");
						break;
					case "X":
						DoDorrelorOptionGenericFlag("do_inked_area");
						break;
					case "b":
						DoDorrelorOptionGenericFlag("do_add_border");
						break;
					case "a":
						DoDorrelorOptionMerge();
						break;
					case "k":
						DoDorrelorOptionGenericFlag("do_truetype_text");
						break;
					case "R":
						DoDorrelorOptionGenericFlag("do_auto_rotate");
						break;
					case "P":
						DoDorrelorOptionGenericFlag("do_photo_raster_mode");
						break;
					// -u writes enable_pen_overrides as a bare switch, whereas -c writes the same
					// name with the value N.
					case "u":
						DoDorrelorOptionGenericFlag("enable_pen_overrides");
						break;
					case "c":
						DoDorrelorOptionDisablePenOverrides();
						break;
					case "e":
						DoDorrelorOptionEndCappings();
						break;
					case "r":
						DoDorrelorOptionBlack();
						break;
					case "2":
						DoDorrelorOptionSrcXpar();
						break;
					case "9":
						DoDorrelorOptionText16Bit();
						break;
				}
			}

			/// <summary>
			/// Purpose : Parse additional option string and output graphics engine parameters
			/// Input    : additionalOptionString : additional parameter, ex. "-p 1,2,3 -b"
			/// Output   : parameter string usable for graphics engine
			/// </summary>
			/// <param name="additionalOptionString"></param>
			/// <returns></returns>
			public string ParseString(string additionalOptionString) {
				// Reset on each call. A null or empty option string returns an empty result
				// without touching the reader.
				this._gffString = String.Empty;
				if (!String.IsNullOrEmpty(additionalOptionString)) {
					try {
						this._optionReader.SetString(additionalOptionString);
						// Runs until a reader call throws at the end of the input. The catch below
						// ends the loop, and everything appended before the throw is kept.
						while (true) {
							this.ParseOneOption();
						}
					}
					catch (InvalidOperationException) {
						// normal end of parsing when the end of the string is reached
					}
				}
				return this._gffString;
			}

		}

		private class LantavoDorrelorOptionReader {
			private string _additionalOptionString;
			private int _index;
			private int _endIndex;

			public LantavoDorrelorOptionReader() {
			}

			/// <summary>
			/// Must be called before any read; it sets the text and moves the cursor back to the
			/// first character.
			/// </summary>
			public void SetString(string st) {
				this._additionalOptionString = st;
				this._index = 0;
				this._endIndex = this._additionalOptionString.Length;
			}

			private static bool IsWhitespace(char ch) {
				return ( ch == ' ' || ch == '\n' || ch == '\r' || ch == '\t' || ch == '\f' );
			}

			/// <summary>
			/// Does nothing when already at the end. Otherwise whitespace that runs up to the end
			/// makes PeekChar throw, which the parser treats as the end of input.
			/// </summary>
			public void SkipWhitespace() {
				if (this._index != this._endIndex) {
					while (IsWhitespace(this.PeekChar())) {
						this.ReadChar();
					}
				}
			}

			public char PeekChar() {
				if (this._index == this._endIndex) {
					throw new InvalidOperationException("Cannot peek after last character");
				}
				return this._additionalOptionString[this._index];
			}

			public char PeekCharOptional() {
				if (this._index == this._endIndex) {
					return '\u00FF';
				}
				return this._additionalOptionString[this._index];
			}

			public char ReadChar() {
				if (this._index == this._endIndex) {
					throw new InvalidOperationException("Cannot read after last character");
				}
				char ch = this._additionalOptionString[this._index];
				this._index++;
				return ch;
			}

			/// <summary>
			/// Steps back one character, never below the start; ReadText uses it to give back a
			/// character it read too far.
			/// </summary>
			private void UnReadChar() {
				if (this._index > 0) {
					this._index--;
				}
			}

			/// <summary>
			/// Reads one argument token. Leading whitespace is skipped. A token starting with '"'
			/// runs to the next '"', which is consumed, and may contain spaces and commas. An
			/// unquoted token ends before whitespace or a comma, which stay unread for the caller.
			/// Examples: ' 12,3' returns "12" and leaves ",3"; '"a b",c' returns "a b" and leaves
			/// ",c". Reaching the end returns what was collected and rethrows only when nothing was
			/// collected.
			/// </summary>
			public string ReadText() {
				bool delim = false;
				bool escape = false;
				char character;
				string st = string.Empty;
				try {
					do {
						// Reads past the whitespace, then UnReadChar steps back so the first real
						// character is examined again.
						character = this.ReadChar();
					}
					while (IsWhitespace(character));
					this.UnReadChar();
					if (this.PeekChar() == '"') {
						delim = true;
						this.ReadChar();
					}
					bool isBreak = false;
					do {
						character = this.ReadChar();
						if (delim) {
							if (character == '"') {
								if (escape) {
									escape = false;
								}
								else {
									isBreak = true;
								}
							}
						}
						else if (IsWhitespace(character) || character == ',') {
							// An unquoted token ends here, and the delimiter is pushed back so
							// that callers such as ReadOptionalPara and the -S handler can still
							// see the comma.
							isBreak = true;
							this.UnReadChar();
						}
						if (isBreak == false) {
							st += character.ToString();
						}
					}
					while (isBreak == false);
				}
				catch (InvalidOperationException) {
					// Reaching the end after at least one character counts as the end of the
					// token. An empty token lets the exception reach ParseString's loop.
					if (st.Length == 0) {
						throw;
					}
				}
				return st;
			}
		}

		/// <summary>
		/// Maps an image format to the engine's reader type name. Unknown asks the engine to detect
		/// the type, single-page and multipage TIFF share "tif", and any format not listed throws
		/// ArgumentException.
		/// </summary>
		[LantavoTraceEntryExit]
		private static string GetParamsFromFiletype(LantavoImageDataFormat dataFormat) {
			string fileType;
			switch (dataFormat) {
				case LantavoImageDataFormat.Unknown:
					fileType = "detect";
					break;
				case LantavoImageDataFormat.Bmp:
					fileType = "bmp";
					break;
				case LantavoImageDataFormat.Gif:
					fileType = "gif";
					break;
				case LantavoImageDataFormat.Jpg:
					fileType = "jpg";
					break;
				case LantavoImageDataFormat.Jpeg2000:
					fileType = "j2k";
					break;
				case LantavoImageDataFormat.Tif:
				case LantavoImageDataFormat.TifMultipage:
					fileType = "tif";
					break;
				case LantavoImageDataFormat.Iff:
					fileType = "iff";
					break;
				case LantavoImageDataFormat.Tga:
					fileType = "tga";
					break;
				case LantavoImageDataFormat.Pcx:
					fileType = "pcx";
					break;
				case LantavoImageDataFormat.Pcd:
					fileType = "pcd";
					break;
				case LantavoImageDataFormat.Png:
					fileType = "png";
					break;
				case LantavoImageDataFormat.Ldf:
					fileType = "ldf";
					break;
				default:
					throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("Filetype {0} not translatable for graphics engine", dataFormat), "dataFormat");
			}
			return fileType;
		}

		/// <summary>
		/// Maps an RGB clamp mode to its engine name. An undefined value is traced as an error and
		/// yields an empty string, so the surrounding group simply lacks its clamp_rgb_mode entry.
		/// </summary>
		private static string CreateParameterString(string name, LantavoClampRgb value) {
			string mode;
			switch (value) {
				case LantavoClampRgb.Clip:
					mode = "clip";
					break;
				case LantavoClampRgb.Scale:
					mode = "scale";
					break;
				case LantavoClampRgb.Simple:
					mode = "simple";
					break;
				default:
					LantavoTracer.TraceError("Invalid LantavoClampRgb {0}", value);
					return string.Empty;
			}
			return LantavoGraphicsEngineParameterCreator.CreateParameterString(name, mode);
		}

		/// <summary>
		/// Maps a descreen mode to its engine name. The plain, RGB and Lab variants of Mixed all
		/// become "mixed". An undefined value is traced and falls back to "default" rather than
		/// being dropped.
		/// </summary>
		private static string CreateParameterString(string name, LantavoDescreenMode value) {
			string mode;
			switch (value) {
				case LantavoDescreenMode.Default:
					mode = "default";
					break;
				case LantavoDescreenMode.LSteered:
					mode = "l_steered";
					break;
				case LantavoDescreenMode.LOnly:
					mode = "l_only";
					break;
				case LantavoDescreenMode.Mixed:
					mode = "mixed";
					break;
				case LantavoDescreenMode.SnapToGrey:
					mode = "snap_to_grey";
					break;
				case LantavoDescreenMode.RgbLSteered:
					mode = "rgb_l_steered";
					break;
				case LantavoDescreenMode.RgbLOnly:
					mode = "rgb_l_only";
					break;
				case LantavoDescreenMode.RgbMixed:
					mode = "mixed";
					break;
				case LantavoDescreenMode.RgbSnapToGrey:
					mode = "rgb_snap_to_grey";
					break;
				case LantavoDescreenMode.LabLSteered:
					mode = "lab_l_steered";
					break;
				case LantavoDescreenMode.LabLOnly:
					mode = "lab_l_only";
					break;
				case LantavoDescreenMode.LabMixed:
					mode = "mixed";
					break;
				case LantavoDescreenMode.LabSnapToGrey:
					mode = "lab_snap_to_grey";
					break;
				default:
					mode = "default";
					LantavoTracer.TraceError("Invalid LantavoDescreenMode {0}", value);
					break;
			}
			return LantavoGraphicsEngineParameterCreator.CreateParameterString(name, mode);
		}

		/// <summary>
		/// Converts an adaptive level to a strength by adding 100 and multiplying by 0.2: -100
		/// gives 0, 0 gives 20 and 100 gives 40.
		/// </summary>
		private static double DescreenValueToStrength(double value) {
			return (value + 100.0) * 0.2;
		}

		/// <summary>
		/// Negates the index and divides it by 10 before handing it to
		/// LantavoPrinterGamma.ModifiedGamma2Gamma; an index of 5 is passed as -0.5.
		/// </summary>
		private static double LabGammaIndexToValue(double value) {
			return LantavoPrinterGamma.ModifiedGamma2Gamma(0.1 * -value);
		}

		/// <summary>
		/// Maps a contrast index exponentially as 1.5 raised to a tenth of the index, so 0 gives 1,
		/// 10 gives 1.5 and -10 gives about 0.667.
		/// </summary>
		private static double LabSetContrastToIndex(double value) {
			return Math.Pow(1.5, 0.1 * value);
		}

		/// <summary>
		/// Blends linearly from value1 toward value2 by fraction and rounds to the nearest integer,
		/// with ties going to the even number under Math.Round's default. From 0 toward 255 at 0.1
		/// the result is 25.5, rounded to 26; from 255 toward 0 at 0.2 it is 204.
		/// </summary>
		private static short CalculateBlackWhiteFraction(short value1, short value2, double fraction) {
			return Convert.ToInt16(Math.Round(value1 * (1.0 - fraction) + value2 * fraction));
		}

		/// <summary>
		/// Blends each channel separately through CalculateBlackWhiteFraction and returns a new
		/// color object, leaving both inputs unchanged.
		/// </summary>
		private static LantavoRgbColorValue CreateFractionedRgbColorValue(LantavoRgbColorValue colorValue1, LantavoRgbColorValue colorValue2, double fraction) {
			return new LantavoRgbColorValue(
				CalculateBlackWhiteFraction(colorValue1.ValueR, colorValue2.ValueR, fraction),
				CalculateBlackWhiteFraction(colorValue1.ValueG, colorValue2.ValueG, fraction),
				CalculateBlackWhiteFraction(colorValue1.ValueB, colorValue2.ValueB, fraction));
		}

		/// <summary>
		/// Pulls the black point toward white by blackFraction percent and the white point toward
		/// black by whiteFraction percent, then forces black below white in each channel: black is
		/// capped at 254 and white raised to at least black plus 1. For example, black 254 with
		/// white 200 in one channel ends as 254 and 255. Returns true only when either result
		/// differs from its default, and callers use that to decide whether to write anything.
		/// </summary>
		private static bool CreateFractionedBlackWhite(out LantavoRgbColorValue fractionedBlackRgbColorValue, out LantavoRgbColorValue fractionedWhiteRgbColorValue, LantavoColorQuad blackRgbColorQuad, LantavoColorQuad whiteRgbColorQuad, double blackFraction100based, double whiteFraction100based, LantavoRgbColorValue defaultBlackRgbColorValue, LantavoRgbColorValue defaultWhiteRgbColorValue) {
			// An invalid quad falls back to the default color; a null quad or default makes
			// CreateRgbColorValueFromColorQuad return null.
			LantavoRgbColorValue blackValue = CreateRgbColorValueFromColorQuad(blackRgbColorQuad, defaultBlackRgbColorValue);
			LantavoRgbColorValue whiteValue = CreateRgbColorValueFromColorQuad(whiteRgbColorQuad, defaultWhiteRgbColorValue);
			fractionedBlackRgbColorValue = CreateFractionedRgbColorValue(blackValue, whiteValue, 0.01 * blackFraction100based);
			fractionedWhiteRgbColorValue = CreateFractionedRgbColorValue(whiteValue, blackValue, 0.01 * whiteFraction100based);
			// keep black below white in every channel
			fractionedBlackRgbColorValue.ValueR = Math.Min((short)254, fractionedBlackRgbColorValue.ValueR);
			fractionedBlackRgbColorValue.ValueG = Math.Min((short)254, fractionedBlackRgbColorValue.ValueG);
			fractionedBlackRgbColorValue.ValueB = Math.Min((short)254, fractionedBlackRgbColorValue.ValueB);
			// The clamps write only to the new objects created by CreateFractionedRgbColorValue,
			// so the shared _pureRgbBlack and _pureRgbWhite defaults are never modified.
			fractionedWhiteRgbColorValue.ValueR = Math.Max((short)(fractionedBlackRgbColorValue.ValueR + 1), fractionedWhiteRgbColorValue.ValueR);
			fractionedWhiteRgbColorValue.ValueG = Math.Max((short)(fractionedBlackRgbColorValue.ValueG + 1), fractionedWhiteRgbColorValue.ValueG);
			fractionedWhiteRgbColorValue.ValueB = Math.Max((short)(fractionedBlackRgbColorValue.ValueB + 1), fractionedWhiteRgbColorValue.ValueB);
			return !fractionedBlackRgbColorValue.ValueEquals(defaultBlackRgbColorValue, true) || !fractionedWhiteRgbColorValue.ValueEquals(defaultWhiteRgbColorValue, true);
		}

		/// <summary>
		/// Feeds a black/white point filter's colors and percentage fractions into the RGB
		/// calculation, with pure black and pure white as defaults.
		/// </summary>
		private static bool CreateFractionedBlackWhite(out LantavoRgbColorValue fractionedBlackRgbColorValue, out LantavoRgbColorValue fractionedWhiteRgbColorValue, LantavoFilterBlackWhitePoint filterBlackWhitePoint) {
			return CreateFractionedBlackWhite(
				out fractionedBlackRgbColorValue,
				out fractionedWhiteRgbColorValue,
				filterBlackWhitePoint.BlackPoint.Value,
				filterBlackWhitePoint.WhitePoint.Value,
				filterBlackWhitePoint.BlackPoint.Fraction,
				filterBlackWhitePoint.WhitePoint.Fraction,
				_pureRgbBlack,
				_pureRgbWhite);
		}

		/// <summary>
		/// Same as the overload above, for the snap-to-black/white filter.
		/// </summary>
		private static bool CreateFractionedBlackWhite(out LantavoRgbColorValue fractionedBlackRgbColorValue, out LantavoRgbColorValue fractionedWhiteRgbColorValue, LantavoFilterSnapBlackWhite filterSnapBlackWhite) {
			return CreateFractionedBlackWhite(
				out fractionedBlackRgbColorValue,
				out fractionedWhiteRgbColorValue,
				filterSnapBlackWhite.BlackPoint.Value,
				filterSnapBlackWhite.WhitePoint.Value,
				filterSnapBlackWhite.BlackPoint.Fraction,
				filterSnapBlackWhite.WhitePoint.Fraction,
				_pureRgbBlack,
				_pureRgbWhite);
		}

		/// <summary>
		/// Grey variant: a value of -1 stands for the default, then the same percentage blending
		/// applies, but without the 254/255 ordering clamp of the RGB variant. Example: black -1
		/// and white 240 with both fractions 0 give 0 and 240, and the method returns true because
		/// white is not 255.
		/// </summary>
		private static bool CreateFractionedBlackWhite(out short fractionedBlackGrayValue, out short fractionedWhiteGrayValue, short blackGrayValue, short whiteGrayValue, double blackFraction100based, double whiteFraction100based, short defaultBlackGrayValue, short defaultWhiteGrayValue) {
			short blackValue = blackGrayValue == -1 ? defaultBlackGrayValue : blackGrayValue;
			short whiteValue = whiteGrayValue == -1 ? defaultWhiteGrayValue : whiteGrayValue;
			fractionedBlackGrayValue = CalculateBlackWhiteFraction(blackValue, whiteValue, 0.01 * blackFraction100based);
			fractionedWhiteGrayValue = CalculateBlackWhiteFraction(whiteValue, blackValue, 0.01 * whiteFraction100based);
			return fractionedBlackGrayValue != PURE_GREY_BLACK || fractionedWhiteGrayValue != PURE_GREY_WHITE;
		}

		/// <summary>
		/// Uses only the first channel of each point as its grey level.
		/// </summary>
		private static bool CreateFractionedBlackWhite(out short fractionedBlackGrayValue, out short fractionedWhiteGrayValue, LantavoFilterBlackWhitePoint filterBlackWhitePoint) {
			return CreateFractionedBlackWhite(
				out fractionedBlackGrayValue,
				out fractionedWhiteGrayValue,
				filterBlackWhitePoint.BlackPoint.Value.Value0,
				filterBlackWhitePoint.WhitePoint.Value.Value0,
				filterBlackWhitePoint.BlackPoint.Fraction,
				filterBlackWhitePoint.WhitePoint.Fraction,
				PURE_GREY_BLACK,
				PURE_GREY_WHITE);
		}

		/// <summary>
		/// Uses only the first channel of each snap point as its grey level, with the same defaults
		/// as the black/white point.
		/// </summary>
		private static bool CreateFractionedBlackWhite(out short fractionedBlackGrayValue, out short fractionedWhiteGrayValue, LantavoFilterSnapBlackWhite filterSnapBlackWhite) {
			return CreateFractionedBlackWhite(
				out fractionedBlackGrayValue,
				out fractionedWhiteGrayValue,
				filterSnapBlackWhite.BlackPoint.Value.Value0,
				filterSnapBlackWhite.WhitePoint.Value.Value0,
				filterSnapBlackWhite.BlackPoint.Fraction,
				filterSnapBlackWhite.WhitePoint.Fraction,
				PURE_GREY_BLACK,
				PURE_GREY_WHITE);
		}

		/// <summary>
		/// Writes a despeckle-style block only when the setting is active. The prefix names the
		/// block and forms its sub-keys, so "fill_hole" gives fill_hole_neighbor_is_8,
		/// fill_hole_size and fill_hole_area_size, with both sizes cast to int.
		/// </summary>
		private static string GetGraphicsEngineSetupDespeckle(string prefix, LantavoDespeckleSetting options) {
			string parameterString = string.Empty;
			if (options.Active) {
				parameterString = LantavoGraphicsEngineParameterCreator.CreateParameterString(prefix, options.Active) +
					LantavoGraphicsEngineParameterCreator.CreateParameterString(prefix + "_neighbor_is_8", options.AllPixelNeighbors) +
					LantavoGraphicsEngineParameterCreator.CreateParameterString(prefix + "_size", (int)options.FilterSize) +
					LantavoGraphicsEngineParameterCreator.CreateParameterString(prefix + "_area_size", (int)options.RelativeAreaSize);
			}
			return parameterString;
		}

		/// <summary>
		/// Builds one color exchange entry. The Lab source and target colors are stored in RGB
		/// color objects, with L in the red slot and a and b shifted by 128 into green and blue, so
		/// a = -20 becomes 108. CreateParameterString then writes a single all entry when the three
		/// numbers coincide. The radius is written only when positive, and the fixed l_factor and
		/// mode are always appended.
		/// </summary>
		private static string GetGraphicsEngineSetupExchange(LantavoColorExchange colorExchange) {
			string parameterString = string.Empty;
			LantavoRgbColorValue sourceColor = new LantavoRgbColorValue();
			sourceColor.ValueR = (short)colorExchange.SourceColor.ValueL;
			sourceColor.ValueG = Convert.ToInt16(colorExchange.SourceColor.ValueA + 128);
			sourceColor.ValueB = Convert.ToInt16(colorExchange.SourceColor.ValueB + 128);
			LantavoRgbColorValue targetColor = new LantavoRgbColorValue();
			targetColor.ValueR = (short)colorExchange.TargetColor.ValueL;
			targetColor.ValueG = Convert.ToInt16(colorExchange.TargetColor.ValueA + 128);
			targetColor.ValueB = Convert.ToInt16(colorExchange.TargetColor.ValueB + 128);
			parameterString = CreateParameterString("ex_color", sourceColor) + CreateParameterString("to_color", targetColor);
			if (colorExchange.ExchangeRadius > 0) {
				parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterString("color_radius", (int)colorExchange.ExchangeRadius);
			}
			parameterString += " /l_factor=2.55 /mode=shift";
			return parameterString;
		}

		private static string GetGraphicsEngineSetupFilter(LantavoFilterColorExchange filterColorExchange, LantavoFilterChainColorSpace colorSpace) {
			string parameterString = string.Empty;
			string entries = string.Empty;
			// Only an active exchange filter in the Lab color space produces output; each entry is
			// prefixed with /entry.
			if (colorSpace == LantavoFilterChainColorSpace.Lab && filterColorExchange.Active) {
				foreach (LantavoColorExchange colorExchange in filterColorExchange.ColorExchanges) {
					entries = entries + "/entry " + GetGraphicsEngineSetupExchange(colorExchange);
				}
				// An empty exchange list writes no exchange_color group at all.
				if (!string.IsNullOrEmpty(entries)) {
					parameterString = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("exchange_color", entries);
				}
			}
			return parameterString;
		}

		/// <summary>
		/// Sharpen, smooth and adaptive modes map to different engine groups. Within each mode, a
		/// FilterRadius of exactly 0 selects the simple group, and any other radius selects
		/// shsm_jane with the radius as gauss_width_um. Only RGB, Lab and grey produce output;
		/// other color spaces and unknown modes give an empty string.
		/// </summary>
		private static string GetGraphicsEngineSetupFilter(LantavoFilterSharpSmooth filterSharpSmooth, LantavoFilterChainColorSpace colorSpace) {
			string parameterString = string.Empty;
			if (colorSpace == LantavoFilterChainColorSpace.Rgb || colorSpace == LantavoFilterChainColorSpace.Lab || colorSpace == LantavoFilterChainColorSpace.Grey) {
				switch (filterSharpSmooth.Mode) {
					case LantavoSharpSmoothMode.Sharp:
						// Example: SharpValue 60 with radius 0 writes a strength of 15 (60 / 4);
						// with a nonzero radius it writes smooth and sharp factors of 0.6.
						if (filterSharpSmooth.FilterRadius == 0.0) {
							parameterString = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
								"sharp_new",
								LantavoGraphicsEngineParameterCreator.CreateParameterString("strength", filterSharpSmooth.SharpValue / SHARP_FUDGE_FACTOR) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("l_only", filterSharpSmooth.LuminosityOnly));
						}
						else {
							parameterString = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
								"shsm_jane",
								LantavoGraphicsEngineParameterCreator.CreateParameterString("smooth_value", 0) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("sharp_value", 1) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("smooth_factor", filterSharpSmooth.SharpValue * 0.01) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("sharp_factor", filterSharpSmooth.SharpValue * 0.01) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("gauss_width_um", filterSharpSmooth.FilterRadius) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("grey_steered", filterSharpSmooth.GreySteered) +
								CreateParameterString("mode", filterSharpSmooth.DescreenMode) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("simple_grey", filterSharpSmooth.SimpleGrey) +
								CreateParameterString("clamp_rgb_mode", filterSharpSmooth.RgbClampMode));
						}
						break;
					case LantavoSharpSmoothMode.Smooth:
						// With radius 0 the smooth_new group takes SmoothValue cast to int. With a
						// radius, shsm_jane gets the same fixed 0 and 1 values used for sharpening
						// but negated factors, so SmoothValue 40 gives -0.4.
						if (filterSharpSmooth.FilterRadius == 0.0) {
							parameterString = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
								"smooth_new",
								LantavoGraphicsEngineParameterCreator.CreateParameterString("strength", (int)filterSharpSmooth.SmoothValue) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("l_only", filterSharpSmooth.LuminosityOnly));
						}
						else {
							parameterString = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
								"shsm_jane",
								LantavoGraphicsEngineParameterCreator.CreateParameterString("smooth_value", 0) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("sharp_value", 1) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("smooth_factor", -filterSharpSmooth.SmoothValue * 0.01) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("sharp_factor", -filterSharpSmooth.SmoothValue * 0.01) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("gauss_width_um", filterSharpSmooth.FilterRadius) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("grey_steered", filterSharpSmooth.GreySteered) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("simple_grey", filterSharpSmooth.SimpleGrey) +
								CreateParameterString("clamp_rgb_mode", filterSharpSmooth.RgbClampMode) +
								CreateParameterString("mode", filterSharpSmooth.DescreenMode));
						}
						break;
					case LantavoSharpSmoothMode.Adaptive:
						// Adaptive mode with radius 0 converts the levels through
						// DescreenValueToStrength (a level of 0 gives 20). With a radius, the
						// limits and levels are divided by 100 and the transfer settings are
						// added.
						if (filterSharpSmooth.FilterRadius == 0.0) {
							parameterString = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
								"shsm_new",
								LantavoGraphicsEngineParameterCreator.CreateParameterString("smooth", filterSharpSmooth.AdaptiveSmoothLimit) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("sharp", filterSharpSmooth.AdaptiveSharpLimit) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("strength_smooth", DescreenValueToStrength(filterSharpSmooth.AdaptiveSmoothLevel)) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("strength_sharp", DescreenValueToStrength(filterSharpSmooth.AdaptiveSharpLevel)) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("l_only", filterSharpSmooth.LuminosityOnly));
						}
						else {
							parameterString = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
								"shsm_jane",
								LantavoGraphicsEngineParameterCreator.CreateParameterString("smooth_value", filterSharpSmooth.AdaptiveSmoothLimit * 0.01) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("sharp_value", filterSharpSmooth.AdaptiveSharpLimit * 0.01) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("smooth_factor", filterSharpSmooth.AdaptiveSmoothLevel * 0.01) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("sharp_factor", filterSharpSmooth.AdaptiveSharpLevel * 0.01) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("gauss_width_um", filterSharpSmooth.FilterRadius) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("grey_steered", filterSharpSmooth.GreySteered) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("transfer_factor", filterSharpSmooth.TransferFactor) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("primal_transfer", filterSharpSmooth.PrimalTransfer) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("simple_grey", filterSharpSmooth.SimpleGrey) +
								CreateParameterString("clamp_rgb_mode", filterSharpSmooth.RgbClampMode) +
								CreateParameterString("mode", filterSharpSmooth.DescreenMode));
						}
						break;
				}
			}
			return parameterString;
		}

		/// <summary>
		/// Despeckle and hole filling are built only for black/white, and the modify_bw group is
		/// skipped when both are inactive. Invert is written in any color space.
		/// GetGraphicsEngineSetupFilterChain passes grey here when black/white is drawn as grey,
		/// which leaves only the invert flag.
		/// </summary>
		private static string GetGraphicsEngineSetupFilter(LantavoFilterModifyMonochrome filterModifyMonochrome, LantavoFilterChainColorSpace colorSpace) {
			string parameterString = string.Empty;
			if (colorSpace == LantavoFilterChainColorSpace.BlackWhite) {
				string modifyParameters = GetGraphicsEngineSetupDespeckle("despeckle", filterModifyMonochrome.Despeckle) +
					GetGraphicsEngineSetupDespeckle("fill_hole", filterModifyMonochrome.HoleFilling);
				if (!string.IsNullOrEmpty(modifyParameters)) {
					parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterGroup("modify_bw", modifyParameters);
				}
			}
			if (filterModifyMonochrome.Invert) {
				parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterString("invert");
			}
			return parameterString;
		}

		/// <summary>
		/// Active only for grey input. The radius key depends on whether the radius is in pixels or
		/// millimetres. min_white is written as 255 minus MinimumWhite and the offset with its sign
		/// flipped, so MinimumWhite 30 and Offset 5 become 225 and -5.
		/// </summary>
		private static string GetGraphicsEngineSetupFilter(LantavoFilterAutoThreshold filterAutoThreshold, LantavoFilterChainColorSpace colorSpace) {
			string parameterString = string.Empty;
			if (colorSpace == LantavoFilterChainColorSpace.Grey && filterAutoThreshold.Active) {
				string thresholdParameters = string.Empty;
				if (filterAutoThreshold.RadiusIsPixel) {
					thresholdParameters = LantavoGraphicsEngineParameterCreator.CreateParameterString("radius", filterAutoThreshold.Radius);
				}
				else {
					thresholdParameters = LantavoGraphicsEngineParameterCreator.CreateParameterString("radius_mm", filterAutoThreshold.Radius);
				}
				thresholdParameters = thresholdParameters +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("chop_black", (int)filterAutoThreshold.ChopBlack) +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("chop_white", (int)filterAutoThreshold.ChopWhite) +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("max_black", (int)filterAutoThreshold.MaximumBlack) +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("min_white", 255 - filterAutoThreshold.MinimumWhite) +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("offset", -filterAutoThreshold.Offset) +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("contrast", filterAutoThreshold.DifferenceFactor);
				parameterString = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("auto_threshold1", thresholdParameters);
			}
			return parameterString;
		}

		/// <summary>
		/// Dispatches the black/white point step by color space. RGB uses the snap-grey variant
		/// when a snap-grey filter is given, Lab combines the black/white point with gamma adjust,
		/// grey uses only the black/white point, and other spaces yield nothing.
		/// </summary>
		private static string GetGraphicsEngineSetupFilter(LantavoFilterBlackWhitePoint filterBlackWhitePoint, LantavoFilterGreyCorrection filterGreyCorrection, LantavoFilterGammaAdjust filterGammaAdjust, LantavoFilterSnapGrey filterSnapGrey, LantavoFilterChainColorSpace colorSpace) {
			switch (colorSpace) {
				case LantavoFilterChainColorSpace.Rgb:
					if (filterSnapGrey == null) {
						return GetGraphicsEngineSetupFilterRgb(filterBlackWhitePoint, filterGreyCorrection);
					}
					return GetGraphicsEngineSetupFilterRgb(filterBlackWhitePoint, filterGreyCorrection, filterSnapGrey);
				case LantavoFilterChainColorSpace.Lab:
					return GetGraphicsEngineSetupFilterLab(filterBlackWhitePoint, filterGammaAdjust);
				case LantavoFilterChainColorSpace.Grey:
					return GetGraphicsEngineSetupFilterGrey(filterBlackWhitePoint);
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// RGB black/white point and grey table combined with snap grey. Neither gets its own
		/// group: both are passed as inner parameters to the snap-grey shsm_jane group, and a
		/// non-empty inner string forces that group to be written even when the snap-grey settings
		/// are neutral.
		/// </summary>
		private static string GetGraphicsEngineSetupFilterRgb(LantavoFilterBlackWhitePoint filterBlackWhitePoint, LantavoFilterGreyCorrection filterGreyCorrection, LantavoFilterSnapGrey filterSnapGrey) {
			string innerParameters = string.Empty;
			LantavoRgbColorValue blackValue;
			LantavoRgbColorValue whiteValue;
			if (CreateFractionedBlackWhite(out blackValue, out whiteValue, filterBlackWhitePoint)) {
				innerParameters = innerParameters + CreateParameterString("black_in", blackValue) + CreateParameterString("white_in", whiteValue);
			}
			if (filterGreyCorrection.Active) {
				string greyTable = string.Empty;
				// Each correction contributes one rgb color group. The concatenation is trimmed,
				// passed through MaskPercents and wrapped in a literal /grey_tbl=( ... ) with a
				// trailing space as separator.
				foreach (LantavoGreyCorrection greyCorrection in filterGreyCorrection.GreyCorrections) {
					LantavoRgbColorValue greyValue = new LantavoRgbColorValue(greyCorrection.Value.Value0, greyCorrection.Value.Value1, greyCorrection.Value.Value2);
					greyTable += CreateParameterString("rgb", greyValue);
				}
				if (!string.IsNullOrEmpty(greyTable)) {
					innerParameters = innerParameters + "/grey_tbl=(" + LantavoGraphicsEngineParameterCreator.MaskPercents(greyTable.Trim()) + ") ";
				}
			}
			return GetGraphicsEngineSetupFilter(filterSnapGrey, LantavoFilterChainColorSpace.Rgb, innerParameters);
		}

		/// <summary>
		/// RGB black/white point and grey table without snap grey. Both go into a single flt/create
		/// group, which is emitted only when at least one of them produced content. The black/white
		/// values are written with no_clamp_bw_point and bw_mode 0, and a grey table adds
		/// tbl_change.
		/// </summary>
		private static string GetGraphicsEngineSetupFilterRgb(LantavoFilterBlackWhitePoint filterBlackWhitePoint, LantavoFilterGreyCorrection filterGreyCorrection) {
			string parameterString = string.Empty;
			string createParameters = string.Empty;
			LantavoRgbColorValue blackValue;
			LantavoRgbColorValue whiteValue;
			if (CreateFractionedBlackWhite(out blackValue, out whiteValue, filterBlackWhitePoint)) {
				createParameters = createParameters +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("no_clamp_bw_point", true) +
					CreateParameterString("black", blackValue) +
					CreateParameterString("white", whiteValue) +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("bw_mode", 0);
			}
			if (filterGreyCorrection.Active) {
				string greyTable = string.Empty;
				foreach (LantavoGreyCorrection greyCorrection in filterGreyCorrection.GreyCorrections) {
					LantavoRgbColorValue greyValue = new LantavoRgbColorValue(greyCorrection.Value.Value0, greyCorrection.Value.Value1, greyCorrection.Value.Value2);
					greyTable += CreateParameterString("rgb", greyValue);
				}
				if (!string.IsNullOrEmpty(greyTable)) {
					createParameters = createParameters + "/grey_tbl=(" + LantavoGraphicsEngineParameterCreator.MaskPercents(greyTable.Trim()) + ") " +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("tbl_change", true);
				}
			}
			if (!string.IsNullOrEmpty(createParameters)) {
				parameterString = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
					"flt",
					LantavoGraphicsEngineParameterCreator.CreateParameterGroup("create", createParameters.Trim()));
			}
			return parameterString;
		}

		/// <summary>
		/// Grey black/white point: one bw_point group with integer levels, written only when black
		/// is not 0 or white is not 255 after blending.
		/// </summary>
		private static string GetGraphicsEngineSetupFilterGrey(LantavoFilterBlackWhitePoint filterBlackWhitePoint) {
			string parameterString = string.Empty;
			short blackValue;
			short whiteValue;
			if (CreateFractionedBlackWhite(out blackValue, out whiteValue, filterBlackWhitePoint)) {
				parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
					"bw_point",
					LantavoGraphicsEngineParameterCreator.CreateParameterString("no_clamp_bw_point", true) +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("black_point", (int)blackValue) +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("white_point", (int)whiteValue));
			}
			return parameterString;
		}

		/// <summary>
		/// Lab black/white point plus gamma adjust in one bw_point group. A negative L in either
		/// point means unset: black L stays 0, and white stays at 255 with a and b at 128. White a
		/// and b are shifted by 128 and clamped to 0..255, so a = -10 becomes 118 and a = 200
		/// becomes 255.
		/// </summary>
		private static string GetGraphicsEngineSetupFilterLab(LantavoFilterBlackWhitePoint filterBlackWhitePoint, LantavoFilterGammaAdjust filterGammaAdjust) {
			string parameterString = string.Empty;
			byte blackL = 0;
			if (filterBlackWhitePoint.BlackPoint.Value.Value0 >= 0) {
				blackL = Convert.ToByte(filterBlackWhitePoint.BlackPoint.Value.Value0);
			}
			byte whiteL = 255;
			byte whiteA = 128;
			byte whiteB = 128;
			if (filterBlackWhitePoint.WhitePoint.Value.Value0 >= 0) {
				whiteL = Convert.ToByte(filterBlackWhitePoint.WhitePoint.Value.Value0);
				whiteA = Convert.ToByte(Math.Min(255, Math.Max(0, filterBlackWhitePoint.WhitePoint.Value.Value1 + 128)));
				whiteB = Convert.ToByte(Math.Min(255, Math.Max(0, filterBlackWhitePoint.WhitePoint.Value.Value2 + 128)));
			}
			LantavoLabColorValue whitePoint = new LantavoLabColorValue(whiteL, (short)whiteA, (short)whiteB);
			string blackWhiteParameters = string.Empty;
			// The black/white part is written only when black L is above 0 or white differs from
			// neutral white; the whole group is skipped when both this part and the gamma part are
			// empty.
			if (blackL > 0 || !whitePoint.ValueEquals(_pureLabWhite, true)) {
				blackWhiteParameters = LantavoGraphicsEngineParameterCreator.CreateParameterString("bw_mode", filterBlackWhitePoint.KeepSaturation) +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("black_point", (int)blackL) +
					CreateParameterString("white_point_lab", whitePoint);
			}
			string gammaParameters = CreateFilterGammaAdjustSetup(filterGammaAdjust);
			if (!string.IsNullOrEmpty(blackWhiteParameters) || !string.IsNullOrEmpty(gammaParameters)) {
				parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterGroup("bw_point", blackWhiteParameters + gammaParameters);
			}
			return parameterString;
		}

		/// <summary>
		/// Brightness and both color-axis gammas are written together as soon as any one of them is
		/// outside AlmostNull's 0.001 tolerance; otherwise nothing is written.
		/// </summary>
		private static string CreateFilterGammaAdjustSetup(LantavoFilterGammaAdjust filterGammaAdjust) {
			string parameterString = string.Empty;
			if (!LantavoNewToolsPortable.AlmostNull(filterGammaAdjust.Brightness, 0.001) ||
				!LantavoNewToolsPortable.AlmostNull(filterGammaAdjust.GammaGreenRed, 0.001) ||
				!LantavoNewToolsPortable.AlmostNull(filterGammaAdjust.GammaBlueYellow, 0.001)) {
				parameterString = LantavoGraphicsEngineParameterCreator.CreateParameterString("adjust_gamma", filterGammaAdjust.Brightness) +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("adjust_gr", filterGammaAdjust.GammaGreenRed) +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("adjust_by", filterGammaAdjust.GammaBlueYellow);
			}
			return parameterString;
		}

		/// <summary>
		/// Used for grey input when the gamma is 1: the brightness is written as gamma, or nothing
		/// when the brightness is within the 0.001 tolerance.
		/// </summary>
		private static string CreateFilterBrightnessAdjustSetup(LantavoFilterGammaAdjust filterGammaAdjust) {
			string parameterString = string.Empty;
			if (!LantavoNewToolsPortable.AlmostNull(filterGammaAdjust.Brightness, 0.001)) {
				parameterString = LantavoGraphicsEngineParameterCreator.CreateParameterString("gamma", filterGammaAdjust.Brightness);
			}
			return parameterString;
		}

		/// <summary>
		/// RGB always writes one flt/create gamma group, plus a second one for brightness and
		/// color-axis gammas when any of them is non-negligible. Grey writes a bw_point group with
		/// the gamma when it is not 1 and otherwise falls back to brightness. Lab and other spaces
		/// get nothing here.
		/// </summary>
		private static string GetGraphicsEngineSetupFilterRgbGrayAdjust(LantavoFilterGammaAdjust filterGammaAdjust, LantavoFilterChainColorSpace colorSpace) {
			string parameterString = string.Empty;
			switch (colorSpace) {
				case LantavoFilterChainColorSpace.Rgb: {
						string gammaParameters = LantavoGraphicsEngineParameterCreator.CreateParameterString("no_clamp_bw_point", true);
						// A single all entry is used only when the three gammas are equal and not
						// 1. Three gammas of exactly 1 take the else branch and are written per
						// channel as r, g and b.
						if (filterGammaAdjust.Gamma.Value0 != 1.0 && filterGammaAdjust.Gamma.AllSameValue(3)) {
							gammaParameters += LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
								"gamma",
								LantavoGraphicsEngineParameterCreator.CreateParameterString("all", filterGammaAdjust.Gamma.Value0));
						}
						else {
							gammaParameters += LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
								"gamma",
								LantavoGraphicsEngineParameterCreator.CreateParameterString("r", filterGammaAdjust.Gamma.Value0) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("g", filterGammaAdjust.Gamma.Value1) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("b", filterGammaAdjust.Gamma.Value2));
						}
						gammaParameters += LantavoGraphicsEngineParameterCreator.CreateParameterString("gamma_is_cmy", filterGammaAdjust.GammaIsCmy);
						parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
							"flt",
							LantavoGraphicsEngineParameterCreator.CreateParameterGroup("create", gammaParameters));
						// This check uses the same 0.001 tolerance as
						// CreateFilterGammaAdjustSetup, but the values go into a separate
						// flt/create group after the gamma group.
						if (!LantavoNewToolsPortable.AlmostNull(filterGammaAdjust.Brightness, 0.001) ||
							!LantavoNewToolsPortable.AlmostNull(filterGammaAdjust.GammaGreenRed, 0.001) ||
							!LantavoNewToolsPortable.AlmostNull(filterGammaAdjust.GammaBlueYellow, 0.001)) {
							string adjustParameters = LantavoGraphicsEngineParameterCreator.CreateParameterString("adjust_gamma=all", filterGammaAdjust.Brightness) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("adjust_gr", filterGammaAdjust.GammaGreenRed) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("adjust_by", filterGammaAdjust.GammaBlueYellow);
							parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
								"flt",
								LantavoGraphicsEngineParameterCreator.CreateParameterGroup("create", adjustParameters));
						}
					}
					break;
				case LantavoFilterChainColorSpace.Grey:
					// A grey gamma other than 1 takes precedence: brightness is then not written
					// for grey at all.
					if (filterGammaAdjust.Gamma.Value0 != 1.0) {
						parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
							"bw_point",
							LantavoGraphicsEngineParameterCreator.CreateParameterString("gamma", filterGammaAdjust.Gamma.Value0));
					}
					else {
						string brightnessParameters = CreateFilterBrightnessAdjustSetup(filterGammaAdjust);
						if (!string.IsNullOrWhiteSpace(brightnessParameters)) {
							parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterGroup("bw_point", brightnessParameters);
						}
					}
					break;
			}
			return parameterString;
		}

		/// <summary>
		/// Lab only. All five values are written as soon as any saturation gamma or the contrast is
		/// non-zero, the gammas converted through LabGammaIndexToValue and the contrast through
		/// LabSetContrastToIndex, so an untouched axis is still written as its converted zero.
		/// </summary>
		private static string GetGraphicsEngineSetupFilterLabAdjust(LantavoFilterGammaAdjust filterGammaAdjust, LantavoFilterChainColorSpace colorSpace) {
			string parameterString = string.Empty;
			if (colorSpace == LantavoFilterChainColorSpace.Lab) {
				if (filterGammaAdjust.Saturation.GammaAPlus != 0 || filterGammaAdjust.Saturation.GammaBPlus != 0 ||
					filterGammaAdjust.Saturation.GammaAMinus != 0 || filterGammaAdjust.Saturation.GammaBMinus != 0 ||
					filterGammaAdjust.Contrast != 0.0) {
					parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
						"lab_adjust",
						LantavoGraphicsEngineParameterCreator.CreateParameterString("a_plus_gamma", LabGammaIndexToValue(filterGammaAdjust.Saturation.GammaAPlus)) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("a_minus_gamma", LabGammaIndexToValue(filterGammaAdjust.Saturation.GammaAMinus)) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("b_plus_gamma", LabGammaIndexToValue(filterGammaAdjust.Saturation.GammaBPlus)) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("b_minus_gamma", LabGammaIndexToValue(filterGammaAdjust.Saturation.GammaBMinus)) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("l_contrast", LabSetContrastToIndex(filterGammaAdjust.Contrast)));
				}
			}
			return parameterString;
		}

		/// <summary>
		/// Snap to black/white: RGB writes an rgb_cut group, and grey a bw_point group with
		/// black_cut and white_cut. Both reuse the black/white blending and skip output when the
		/// results equal pure black and white. Other color spaces give nothing.
		/// </summary>
		private static string GetGraphicsEngineSetupFilter(LantavoFilterSnapBlackWhite filterSnapBlackWhite, LantavoFilterChainColorSpace colorSpace) {
			switch (colorSpace) {
				case LantavoFilterChainColorSpace.Rgb:
					return GetGraphicsEngineSetupFilterRgb(filterSnapBlackWhite);
				case LantavoFilterChainColorSpace.Grey:
					return GetGraphicsEngineSetupFilterGrey(filterSnapBlackWhite);
				default:
					return string.Empty;
			}
		}

		private static string GetGraphicsEngineSetupFilterRgb(LantavoFilterSnapBlackWhite filterSnapBlackWhite) {
			string parameterString = string.Empty;
			LantavoRgbColorValue blackValue;
			LantavoRgbColorValue whiteValue;
			if (CreateFractionedBlackWhite(out blackValue, out whiteValue, filterSnapBlackWhite)) {
				parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
					"rgb_cut",
					CreateParameterString("black", blackValue) + CreateParameterString("white", whiteValue));
			}
			return parameterString;
		}

		private static string GetGraphicsEngineSetupFilterGrey(LantavoFilterSnapBlackWhite filterSnapBlackWhite) {
			string parameterString = string.Empty;
			short blackValue;
			short whiteValue;
			if (CreateFractionedBlackWhite(out blackValue, out whiteValue, filterSnapBlackWhite)) {
				parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
					"bw_point",
					LantavoGraphicsEngineParameterCreator.CreateParameterString("black_cut", (int)blackValue) +
					LantavoGraphicsEngineParameterCreator.CreateParameterString("white_cut", (int)whiteValue));
			}
			return parameterString;
		}

		/// <summary>
		/// Snap-to-grey step for RGB. It is written when inner parameters were passed in, when the
		/// output saturation maximum is not 255, or when an input saturation differs from its
		/// output counterpart. A null innerParams counts as empty and concatenates as nothing.
		/// </summary>
		private static string GetGraphicsEngineSetupFilter(LantavoFilterSnapGrey filterSnapGrey, LantavoFilterChainColorSpace colorSpace, string innerParams) {
			string parameterString = string.Empty;
			if (colorSpace == LantavoFilterChainColorSpace.Rgb) {
				if (!string.IsNullOrEmpty(innerParams) || filterSnapGrey.OutputSaturationMaximum != 255 ||
					filterSnapGrey.InputSaturationLow != filterSnapGrey.OutputSaturationLow ||
					filterSnapGrey.InputSaturationHigh != filterSnapGrey.OutputSaturationHigh) {
					double saturationOutMaximum = filterSnapGrey.OutputSaturationMaximum;
					double saturationIn1 = filterSnapGrey.InputSaturationLow;
					double saturationIn2;
					double saturationOut1 = filterSnapGrey.OutputSaturationLow;
					double saturationOut2;
					// The second input point is derived from the first: 20 gives 30 and 100 gives
					// 110, while a value of 0 or less, or one of 245 or more, gives 255.
					if (saturationIn1 > 0.0 && saturationIn1 + 10.0 < 255.0) {
						saturationIn2 = saturationIn1 + 10.0;
					}
					else if (saturationIn1 > 0.0 && Math.Round(saturationIn1 * 2.0) < 255.0) {
						saturationIn2 = Math.Round(saturationIn1 * 2.0);
					}
					else {
						saturationIn2 = 255.0;
					}
					// The second output point always equals the second input point, so only the
					// first point can change the saturation mapping.
					saturationOut2 = saturationIn2;
					parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
						"shsm_jane",
						innerParams +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("snap_to_grey", true) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("sat_out_max", saturationOutMaximum) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("sat_in_1", saturationIn1) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("sat_in_2", saturationIn2) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("sat_out_1", saturationOut1) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("sat_out_2", saturationOut2) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("gauss_width_um", 0));
				}
			}
			return parameterString;
		}

		/// <summary>
		/// Gets or sets the maximum text render size.
		/// </summary>
		/// <value>the maximum text render size.</value>
		public static int MaximumTextRenderSize {
			get {
				return _maximumTextRenderSize;
			}
			// Any value below 100 is raised to 100, so setting 50 stores 100. The value is static
			// and affects every later stamp.
			set {
				_maximumTextRenderSize = Math.Max(MINIMUM_VALUE_FOR_MAXIMUM_TEXT_RENDER_SIZE, value);
			}
		}

		/// <summary>
		/// gets or sets a value indicating whether to use enhanced gamut checking (CheckGamutEx).
		/// </summary>
		/// <value><c>true</c> if [use check gamut2]; otherwise, <c>false</c>.</value>
		public static bool UseCheckGamut2 { get; set; }

		/// <summary>
		/// Create parameter string from a single color.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="value">Color value to convert.</param>
		/// <returns>Graphics engine parameter string that represents a single color.</returns>
		/// <exception cref="System.ArgumentException"><paramref name="name" /> is empty or null</exception>
		/// <exception cref="System.ArgumentNullException"><paramref name="value" /> is <c>null</c>.</exception>
		public static string CreateParameterString(string name, LantavoRgbColorValue value) {
			// Writes a color group named name. When all three channels are equal a single all
			// entry is used, so (128,128,128) gives one all entry of 128; otherwise separate r, g
			// and b entries are written. Numbers are formatted with the invariant culture, so the
			// output does not depend on the thread's locale.
			if (value == null) {
				throw new ArgumentNullException("value");
			}
			if (String.IsNullOrEmpty(name)) {
				throw new ArgumentException("Empty string", "name");
			}
			string gffString;
			if (value.ValueR == value.ValueG && value.ValueR == value.ValueB) {
				gffString = LantavoGraphicsEngineParameterCreator.CreateParameterString(
					"all",
					value.ValueR.ToString(CultureInfo.InvariantCulture));
			}
			else {
				gffString = LantavoGraphicsEngineParameterCreator.CreateParameterString(
					"r",
					value.ValueR.ToString(CultureInfo.InvariantCulture));
				gffString += LantavoGraphicsEngineParameterCreator.CreateParameterString(
					"g",
					value.ValueG.ToString(CultureInfo.InvariantCulture));
				gffString += LantavoGraphicsEngineParameterCreator.CreateParameterString(
					"b",
					value.ValueB.ToString(CultureInfo.InvariantCulture));
			}
			return LantavoGraphicsEngineParameterCreator.CreateParameterGroup(name, gffString);
		}

		/// <summary>
		/// Create parameter string from a single color.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="value">Color value to convert.</param>
		/// <returns>Graphics engine parameter string that represents a single color.</returns>
		/// <exception cref="System.ArgumentException"><paramref name="name" /> is empty or null</exception>
		/// <exception cref="System.ArgumentNullException"><paramref name="value" /> is <c>null</c>.</exception>
		public static string CreateParameterString(string name, LantavoLabColorValue value) {
			// Lab colors always get separate L, a and b entries. The values are written as stored,
			// so callers that use the +128 offset form pass 128 for a neutral a or b.
			if (value == null) {
				throw new ArgumentNullException("value");
			}
			if (String.IsNullOrEmpty(name)) {
				throw new ArgumentException("Empty string", "name");
			}
			string gffString = LantavoGraphicsEngineParameterCreator.CreateParameterString(
				"L",
				value.ValueL.ToString(CultureInfo.InvariantCulture));
			gffString += LantavoGraphicsEngineParameterCreator.CreateParameterString(
				"a",
				value.ValueA.ToString(CultureInfo.InvariantCulture));
			gffString += LantavoGraphicsEngineParameterCreator.CreateParameterString(
				"b",
				value.ValueB.ToString(CultureInfo.InvariantCulture));
			return LantavoGraphicsEngineParameterCreator.CreateParameterGroup(name, gffString);
		}

		/// <summary>
		/// Create parameter string from rendering intent.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="value">Rendering intent value to convert.</param>
		/// <param name="gammutWarning">The gammut warning.</param>
		/// <param name="useCheckGamutEx">if set to <c>true</c> [use enhanced gamut checking].</param>
		/// <returns>Graphics engine parameter string that represents a rendering intent.</returns>
		/// <exception cref="System.ArgumentException"><paramref name="value" /> is not a valid rendering intent.</exception>
		public static string CreateParameterString(string name, LantavoRenderingIntent value, bool gammutWarning, bool useCheckGamutEx) {
			// Maps a rendering intent to its engine name. Saturation becomes perceptual only when
			// a gamut warning is requested and enhanced gamut checking is on; values outside the
			// four intents throw ArgumentException.
			string intent = string.Empty;
			switch (value) {
				case LantavoRenderingIntent.Absolute:
					intent = "absolute";
					break;
				case LantavoRenderingIntent.Perceptual:
					intent = "perceptual";
					break;
				case LantavoRenderingIntent.Relative:
					intent = "relative";
					break;
				case LantavoRenderingIntent.Saturation:
					if (gammutWarning && useCheckGamutEx) {
						intent = "perceptual";
					}
					else {
						intent = "saturation";
					}
					break;
				default:
					throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("Invalid rendering intent {0}", value), "value");
			}
			return LantavoGraphicsEngineParameterCreator.CreateParameterString(name, intent);
		}

		/// <summary>
		/// Convert the internal color mode to the rendering bits value of the rendering engine.
		/// </summary>
		/// <param name="color">The color mode.</param>
		/// <param name="colorSpace">The color space.</param>
		/// <returns>the value of the render bits rendering engine command</returns>
		/// <exception cref="System.ArgumentOutOfRangeException">Invalid color value</exception>
		public static int ConvertColorModeToRenderBits(LantavoColorMode color, LantavoColorManagementColorSpace colorSpace) {
			// Rendering bit depth per color mode: RGB gives 32 when the color management space is
			// CMYK or CMYK-gray and 24 otherwise, grey gives 8 and black/white gives 1. Any other
			// mode, Cmyk included, throws ArgumentOutOfRangeException.
			int renderBits;
			switch (color) {
				case LantavoColorMode.Rgb:
					if (colorSpace == LantavoColorManagementColorSpace.Cmyk || colorSpace == LantavoColorManagementColorSpace.CmykGray) {
						renderBits = 32;
					}
					else {
						renderBits = 24;
					}
					break;
				case LantavoColorMode.Gray:
					renderBits = 8;
					break;
				case LantavoColorMode.BlackWhite:
					renderBits = 1;
					break;
				default:
					throw new ArgumentOutOfRangeException("color", color, "Invalid color value");
			}
			return renderBits;
		}

		/// <summary>
		/// Gets the inner string for graphics engine setup for rectangle.
		/// </summary>
		/// <param name="rectangle">The rectangle.</param>
		/// <param name="resolution">The resolution to use for size calculation.</param>
		/// <returns>the inner string for graphics engine setup for rectangle</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="rectangle" /> is <c>null</c>.</exception>
		/// <exception cref="System.ArgumentNullException"><paramref name="resolution" /> is <c>null</c>.</exception>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEngineSetupRectangleInnerString(LantavoMillimeterRectangle rectangle, LantavoResolution resolution) {
			// Converts the millimetre area of interest to pixels and writes cut_x, cut_y, cut_len
			// and cut_lin. A rectangle without positive area yields an empty string and so leaves
			// the page uncut. A positive area with either dpi at 0 throws ArgumentException.
			if (rectangle == null) {
				throw new ArgumentNullException("rectangle");
			}
			if (resolution == null) {
				throw new ArgumentNullException("resolution");
			}
			string gffString = string.Empty;
			if (rectangle.Area > 0) {
				if (resolution.HorizontalDpi == 0 || resolution.VerticalDpi == 0) {
					throw new ArgumentException("Cannot calculate area of interest with zero resolution");
				}
				// Horizontal quantities use the horizontal dpi and vertical ones the vertical dpi,
				// so a non-square resolution scales x and y differently.
				long x = rectangle.Position.Left.FromMillimeterToPixel(resolution.HorizontalDpi);
				long y = rectangle.Position.Top.FromMillimeterToPixel(resolution.VerticalDpi);
				long width = rectangle.Size.Width.FromMillimeterToPixel(resolution.HorizontalDpi);
				long height = rectangle.Size.Height.FromMillimeterToPixel(resolution.VerticalDpi);
				gffString = LantavoGraphicsEngineParameterCreator.CreateParameterString("cut_x", (double)x) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
					"cut_y",
					(double)y) + LantavoGraphicsEngineParameterCreator.CreateParameterString("cut_len", (double)width) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
						"cut_lin",
						(double)height);
			}
			return gffString;
		}

		/// <summary>
		/// Gets a part of the setup string for reset resolution.
		/// </summary>
		/// <param name="resolution">The resolution.</param>
		/// <returns>a part of the setup string for reset resolution</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="resolution" /> is <c>null</c>.</exception>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEngineSetupResolutionString(LantavoResolution resolution) {
			// Writes the x and y dpi as a config group; a horizontal dpi of 0 yields an empty
			// string regardless of the vertical dpi.
			if (resolution == null) {
				throw new ArgumentNullException("resolution");
			}
			string gffString = string.Empty;
			if (resolution.HorizontalDpi != 0) {
				gffString =
					LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
						"config",
						LantavoGraphicsEngineParameterCreator.CreateParameterString("x_dpi", resolution.HorizontalDpi) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
							"y_dpi",
							resolution.VerticalDpi));
			}
			return AddFilterSetupLine(gffString);
		}

		/// <summary>
		/// Gets a part of the setup string for border.
		/// </summary>
		/// <param name="border">The border.</param>
		/// <param name="resolution">The resolution to translate.</param>
		/// <returns>a part of the setup string for boarder</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="border" /> is <c>null</c>.</exception>
		/// <exception cref="System.ArgumentNullException"><paramref name="resolution" /> is <c>null</c>.</exception>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEngineSetupBorderString(LantavoMillimeterBorder border, LantavoResolution resolution) {
			// Converts the millimetre border to pixels through ToPixelBorder and writes it as a
			// border group; the group is skipped when the horizontal dpi is 0.
			if (border == null) {
				throw new ArgumentNullException("border");
			}
			if (resolution == null) {
				throw new ArgumentNullException("resolution");
			}
			string gffString = string.Empty;
			if (resolution.HorizontalDpi != 0) {
				LantavoPixelBorder pixelBorder = border.ToPixelBorder(resolution);
				gffString = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
					"border",
					LantavoGraphicsEngineParameterCreator.CreateParameterString("t", (double)pixelBorder.Top) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
						"l",
						(double)pixelBorder.Left) + LantavoGraphicsEngineParameterCreator.CreateParameterString("r", (double)pixelBorder.Right) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
							"b",
							(double)pixelBorder.Bottom));
			}
			return AddFilterSetupLine(gffString);
		}

		/// <summary>
		/// Gets graphics engine setup only for hpgl setting options.
		/// </summary>
		/// <param name="hpglSetting">The hpgl setting describing the layout details.</param>
		/// <param name="color">The color mode.</param>
		/// <param name="isInkedArea">if set to <c>true</c> [is inked area].</param>
		/// <returns>graphics engine setup only for hpgl setting options</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="hpglSetting" /> is <c>null</c>.</exception>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEngineSetupHpglSettingInnerString(LantavoHpglSetting hpglSetting, LantavoColorMode color, bool isInkedArea) {
			// Translates HPGL layout settings into engine parameters: dither modes, color-mode
			// flags, merging, pen locks, explicit pen definitions and, last, the parsed additional
			// option string. Pen groups from the option string therefore follow the settings-based
			// ones in the result.
			if (hpglSetting == null) {
				throw new ArgumentNullException("hpglSetting");
			}
			string gffString = string.Empty;
			if (hpglSetting != null) {
				#region --[ Line Raster Mode ]------------------------------------------------

				string ditherOptionsLine = string.Empty;
				int valueGffLine;
				// Threshold maps to 4 and dithered to 0; any other mode leaves the line dither
				// options empty. The same value is also written as the fill dither options further
				// down.
				switch (hpglSetting.LineRasterMode) {
					case LantavoHpglLineRasterMode.Threshold:
						valueGffLine = 4;
						break;
					case LantavoHpglLineRasterMode.Dithered:
						valueGffLine = 0;
						break;
					default:
						valueGffLine = -1;
						break;
				}
				// -1 marks an unmapped mode, leaving the options text empty.
				if (valueGffLine != -1) {
					ditherOptionsLine = "mode=" + valueGffLine.ToString(CultureInfo.InvariantCulture);
				}

				#endregion
				#region --[ Rtl Raster Mode ]-------------------------------------------------

				string ditherOptionsRtl = string.Empty;
				int valueGffRtl;
				// Raster dither codes are 8 for threshold with hole filling, 6 for threshold and 4
				// for dithered; other modes leave the option empty.
				switch (hpglSetting.RtlRasterMode) {
					case LantavoHpglRtlRasterMode.ThresholdWithHolefilling:
						valueGffRtl = 8;
						break;
					case LantavoHpglRtlRasterMode.Threshold:
						valueGffRtl = 6;
						break;
					case LantavoHpglRtlRasterMode.Dithered:
						valueGffRtl = 4;
						break;
					default:
						valueGffRtl = -1;
						break;
				}
				if (valueGffRtl != -1) {
					ditherOptionsRtl = "mode=" + valueGffRtl.ToString(CultureInfo.InvariantCulture);
				}

				#endregion
				#region --[ Color Mode dependend Parameters ]---------------------------------

				string isMono = string.Empty;
				string doGrayscale = string.Empty;
				string hpcBits = string.Empty;
				// Black/white sets mono with 1 bit, grey sets grayscale with 24 bits, and every
				// other mode, including CMYK and RGB, writes color with 24 bits.
				switch (color) {
					case LantavoColorMode.BlackWhite:
						isMono = LantavoGraphicsEngineParameterCreator.CreateParameterString("is_mono", true);
						doGrayscale = LantavoGraphicsEngineParameterCreator.CreateParameterString("do_grayscale", true);
						hpcBits = LantavoGraphicsEngineParameterCreator.CreateParameterString("hpc_bits", 1);
						break;
					case LantavoColorMode.Gray:
						isMono = LantavoGraphicsEngineParameterCreator.CreateParameterString("is_mono", false);
						doGrayscale = LantavoGraphicsEngineParameterCreator.CreateParameterString("do_grayscale", true);
						hpcBits = LantavoGraphicsEngineParameterCreator.CreateParameterString("hpc_bits", 24);
						break;
					case LantavoColorMode.Cmyk:
					case LantavoColorMode.Rgb:
					default:
						isMono = LantavoGraphicsEngineParameterCreator.CreateParameterString("is_mono", false);
						doGrayscale = LantavoGraphicsEngineParameterCreator.CreateParameterString("do_grayscale", false);
						hpcBits = LantavoGraphicsEngineParameterCreator.CreateParameterString("hpc_bits", 24);
						break;
				}

				#endregion
				#region --[ Merge Parameters ]------------------------------------------------

				string doMerge = string.Empty;
				// Both merge flags are written in either case, so the engine always receives
				// explicit values.
				if (hpglSetting.Merge) {
					doMerge = LantavoGraphicsEngineParameterCreator.CreateParameterString("do_merge", true) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
						"do_merge_override",
						true);
				}
				else {
					doMerge = LantavoGraphicsEngineParameterCreator.CreateParameterString("do_merge", false) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
						"do_merge_override",
						false);
				}

				#endregion
				// color_lock and width_lock are the inverse of taking pen color and width from the
				// file, and ignore_ps follows the isInkedArea argument.
				gffString = doMerge + LantavoGraphicsEngineParameterCreator.CreateParameterString(
					"do_snap_to_solid",
					hpglSetting.SnapToSolid) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
						"do_photo_raster_mode",
						hpglSetting.UsePhotoRasterMode) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
							"ignore_ps",
							isInkedArea) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
								"do_round_end_cappings",
								hpglSetting.UseRoundEndCappings) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
									"raster_density",
									hpglSetting.RasterDensity) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
										"line_width_offset_px",
										hpglSetting.LineWidthCompensation) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
											"color_lock",
											!hpglSetting.PenColorByFile) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
												"width_lock",
												!hpglSetting.PenWidthByFile) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
													"dither_options_line",
													ditherOptionsLine) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
														"dither_options_fill",
														ditherOptionsLine) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
															"dither_options_raster",
															ditherOptionsRtl) + isMono + doGrayscale + hpcBits + string.Empty;

				#region --[ New Pen Definitions ]---------------------------------------------

				string penProcessing;
				// Pens are listed only when at least one property is not taken from the file, and
				// each pen carries only the locked properties. Example: pen 3 with width 0.35 and
				// color (255,0,0), both locked, gives /do_pen=(/nr=3 /w=0.35 /r=255 /g=0 /b=0)
				// followed by a space.
				if (!(hpglSetting.PenColorByFile && hpglSetting.PenWidthByFile)) {
					// Compose a list of pen settings 
					foreach (LantavoHpglPen settings in hpglSetting.HpglPens) {
						string penSetting = string.Empty;
						if (!hpglSetting.PenWidthByFile) {
							penSetting = "/w=" + settings.Width.ToString(CultureInfo.InvariantCulture);
						}
						if (!hpglSetting.PenColorByFile) {
							if (!hpglSetting.PenWidthByFile) {
								// A separator is needed only when a width was written first.
								penSetting += " ";
							}
							penSetting = penSetting + "/r=" + settings.Color.ValueR.ToString(CultureInfo.InvariantCulture) + " " + "/g=" + settings.Color.ValueG.ToString(
								CultureInfo.InvariantCulture) + " " + "/b=" + settings.Color.ValueB.ToString(CultureInfo.InvariantCulture);
						}
						gffString = gffString + "/do_pen=(" + "/nr=" + settings.PenNumber.ToString(CultureInfo.InvariantCulture) + " " + penSetting + ") ";
					}
				}

				#endregion
				#region --[ Additional Options ]----------------------------------------------

				// The additional option string is parsed last; a null or empty string adds
				// nothing.
				var parser = new LantavoDorrelorOptionParser();
				penProcessing = parser.ParseString(hpglSetting.AdditionalParameter);
				gffString += penProcessing;

				#endregion
			}
			return gffString;
		}

		/// <summary>
		/// Gets the setup string for setting up a HPGL read.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="pageIndex">Index of the page.</param>
		/// <param name="color">The color mode.</param>
		/// <param name="resolution">The resolution.</param>
		/// <param name="hpglSetting">The hpgl setting describing the layout details.</param>
		/// <param name="rectangle">The rectangle.</param>
		/// <param name="rotation">The rotation.</param>
		/// <param name="minimumLineWidth">Width of the minimum line.</param>
		/// <param name="minimumGrayscale">The minimum grayscale.</param>
		/// <param name="minimumDitheredLineWidth">Minimum width of the line to be dithered.</param>
		/// <param name="isInkedArea">if set to <c>true</c> [is inked area].</param>
		/// <returns>the setup string for setting up a HPGL read</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="resolution" /> is <c>null</c>.</exception>
		/// <exception cref="System.ArgumentNullException"><paramref name="hpglSetting" /> is <c>null</c>.</exception>
		/// <exception cref="System.ArgumentNullException"><paramref name="rectangle" /> is <c>null</c>.</exception>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEngineSetupFileReadHpglString(string fileName, int pageIndex, LantavoColorMode color, LantavoResolution resolution, LantavoHpglSetting hpglSetting, LantavoMillimeterRectangle rectangle, LantavoRotation rotation, double minimumLineWidth, double minimumGrayscale, double minimumDitheredLineWidth, bool isInkedArea) {
			// Builds the hg group for reading one HPGL page: input file, bit depth by color mode,
			// minimum widths, dpi, page index, rotation and, for a positive area, the viewport,
			// followed by the settings from GetGraphicsEngineSetupHpglSettingInnerString. A skip_x
			// step for the viewport length is appended after the group on the same line.
			if (resolution == null) {
				throw new ArgumentNullException("resolution");
			}
			if (hpglSetting == null) {
				throw new ArgumentNullException("hpglSetting");
			}
			if (rectangle == null) {
				throw new ArgumentNullException("rectangle");
			}
			string bits = string.Empty;
			// The bit flags per color mode are literal text with trailing spaces; a color mode not
			// listed adds no bits.
			switch (color) {
				case LantavoColorMode.Cmyk:
				case LantavoColorMode.Rgb:
					bits = "/bits=25 " + "/rgb_24=Y ";
					break;
				case LantavoColorMode.Gray:
					bits = "/gray=Y " + "/bits=8 " + "/rgb_24=Y ";
					break;
				case LantavoColorMode.BlackWhite:
					bits = "/bits=1 ";
					break;
			}
			string hpglProcessing = string.Empty;
			string useIntterframeOptions = string.Empty;
			if (rectangle != null && rectangle.Area > 0) {
				long x = rectangle.Position.Left.FromMillimeterToPixel(resolution.HorizontalDpi);
				long y = rectangle.Position.Top.FromMillimeterToPixel(resolution.VerticalDpi);
				long width = rectangle.Size.Width.FromMillimeterToPixel(resolution.HorizontalDpi);
				long height = rectangle.Size.Height.FromMillimeterToPixel(resolution.VerticalDpi);
				useIntterframeOptions =
					LantavoGraphicsEngineParameterCreator.CreateParameterGroup("viewport_hpgl", LantavoGraphicsEngineParameterCreator.CreateParameterString(
						"xoffs",
						(double)x) + LantavoGraphicsEngineParameterCreator.CreateParameterString("yoffs", (double)y) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
							"xsize",
							(double)width) + LantavoGraphicsEngineParameterCreator.CreateParameterString("ysize", (double)height));
				// The skip length is the viewport width for 0 and 180 degrees and its height for
				// 90 and 270 degrees. An unexpected rotation is only traced here, but
				// RotationToGffAngle below throws ArgumentOutOfRangeException for it.
				switch (rotation) {
					case LantavoRotation.Rotation0Degree:
					case LantavoRotation.Rotation180Degrees:
						hpglProcessing =
							LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
								"skip_x",
								LantavoGraphicsEngineParameterCreator.CreateParameterString("offset", 0) + " " + LantavoGraphicsEngineParameterCreator.CreateParameterString(
									"len",
									(double)width));
						break;
					case LantavoRotation.Rotation90Degrees:
					case LantavoRotation.Rotation270Degrees:
						hpglProcessing =
							LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
								"skip_x",
								LantavoGraphicsEngineParameterCreator.CreateParameterString("offset", 0) + " " + LantavoGraphicsEngineParameterCreator.CreateParameterString(
									"len",
									(double)height));
						break;
					default:
						LantavoTracer.TraceWarning("Unexpected rotation {0}", rotation);
						break;
				}
			}
			// Only the horizontal dpi is written for HPGL; the vertical dpi affects only the
			// viewport conversion.
			string hpglString = LantavoGraphicsEngineParameterCreator.CreateParameterString("in", fileName) + bits + LantavoGraphicsEngineParameterCreator.CreateParameterString(
				"min_width_pt",
				minimumLineWidth) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
					"line_snap_threshold_width_pt",
					minimumDitheredLineWidth) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
						"min_halftone",
						minimumGrayscale) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
							"dpi",
							resolution.HorizontalDpi) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
								"index",
								pageIndex) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
									"rotate",
									RotationToGffAngle(rotation)) + useIntterframeOptions;
			if (hpglSetting != null) {
				hpglString += GetGraphicsEngineSetupHpglSettingInnerString(hpglSetting, color, isInkedArea);
			}

			// hpglProcessing stays empty without a positive area, and AddFilterSetupLine trims the
			// trailing space that joins it.
			return AddFilterSetupLine(
				LantavoGraphicsEngineParameterCreator.CreateParameterGroup("hg", hpglString) + " " + hpglProcessing);
		}

		/// <summary>
		/// Gets the setup string for setting up a HPGL read with default HPGL settings.
		/// </summary>
		/// <param name="fileName">The file name.</param>
		/// <param name="pageIndex">The page index.</param>
		/// <param name="color">The color mode.</param>
		/// <param name="resolution">The resolution.</param>
		/// <param name="rectangle">The rectangle.</param>
		/// <param name="rotation">The rotation.</param>
		/// <returns>the setup string for setting up a HPGL read</returns>
		public static string ConvertSetupFileReadHpgl(string fileName, int pageIndex, LantavoColorMode color, LantavoResolution resolution, LantavoMillimeterRectangle rectangle, LantavoRotation rotation) {
			// Reads HPGL with a default-constructed setting, zero minimum widths and grey level,
			// and the inked-area flag off.
			LantavoHpglSetting hpglSettingEmpty = new LantavoHpglSetting();
			return GetGraphicsEngineSetupFileReadHpglString(
				fileName,
				pageIndex,
				color,
				resolution,
				hpglSettingEmpty,
				rectangle,
				rotation,
				0,
				0,
				0,
				false);
		}

		/// <summary>
		/// Gets the setup string for setting up a postscript read.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="pageIndex">Index of the page.</param>
		/// <param name="color">The color mode.</param>
		/// <param name="colorSpace">The color space.</param>
		/// <param name="resolution">The resolution.</param>
		/// <param name="rectangle">The rectangle.</param>
		/// <param name="additionalParameter">The additional parameter.</param>
		/// <returns>the setup string for setting up a postscript read</returns>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEngineSetupFileReadPostscriptString(string fileName, int pageIndex, LantavoColorMode color, LantavoColorManagementColorSpace colorSpace, LantavoResolution resolution, LantavoMillimeterRectangle rectangle, String additionalParameter) {
			// Builds the gs group for one PostScript/PDF page: input, render bits from
			// ConvertColorModeToRenderBits, page index, both dpi values, the area of interest, the
			// rip flag, and the caller's additional parameters appended as given at the end.
			if (resolution == null) {
				throw new ArgumentNullException("resolution");
			}
			if (rectangle == null) {
				throw new ArgumentNullException("rectangle");
			}
			Int32 renderBits = ConvertColorModeToRenderBits(color, colorSpace);
			string renderingAreaPart = GetGraphicsEngineSetupRectangleInnerString(rectangle, resolution);
			string gsParameters =
				LantavoGraphicsEngineParameterCreator.CreateParameterString("in", fileName) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
					"bits",
					renderBits) + LantavoGraphicsEngineParameterCreator.CreateParameterString("index", pageIndex) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
						"x_dpi",
						resolution.HorizontalDpi) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
							"y_dpi",
							resolution.VerticalDpi) + renderingAreaPart + " " + LantavoGraphicsEngineParameterCreator.CreateParameterString("rip", true) + " " + additionalParameter;
			return AddFilterSetupLine(LantavoGraphicsEngineParameterCreator.CreateParameterGroup("gs", gsParameters));
		}

		/// <summary>
		/// Gets the setup string for setting up a postscript read without additional parameters.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="pageIndex">Index of the page.</param>
		/// <param name="color">The color mode.</param>
		/// <param name="colorSpace">The color space.</param>
		/// <param name="resolution">The resolution.</param>
		/// <param name="rectangle">The rectangle.</param>
		/// <returns>the setup string for setting up a postscript read</returns>
		public static string GetGraphicsEngineSetupFileReadPostscriptString(string fileName, int pageIndex, LantavoColorMode color, LantavoColorManagementColorSpace colorSpace, LantavoResolution resolution, LantavoMillimeterRectangle rectangle) {
			// Same read with no additional parameters.
			return GetGraphicsEngineSetupFileReadPostscriptString(fileName, pageIndex, color, colorSpace, resolution, rectangle, string.Empty);
		}

		/// <summary>
		/// Gets the setup string for setting up a postscript separate multipage output with postscript result ouput.
		/// </summary>
		/// <param name="fileName">Name of the postscript input file.</param>
		/// <param name="outPathAndName">The out path and name.</param>
		/// <param name="color">The color mode.</param>
		/// <param name="colorSpace">The color space.</param>
		/// <param name="resolution">The resolution.</param>
		/// <param name="rectangle">The rectangle.</param>
		/// <param name="iccParameter">The icc parameter.</param>
		/// <returns>the setup string for setting up a postscript separate multipage output ps result ouput</returns>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEngineSetupFileSeparatePostscriptMultipageString(string fileName, string outPathAndName, LantavoColorMode color, LantavoColorManagementColorSpace colorSpace, LantavoResolution resolution, LantavoMillimeterRectangle rectangle, string iccParameter) {
			// Renders all pages of a PostScript input as separate outputs. n_out_prototype gives
			// the output name, f_page_finished_stdcall carries the literal text {0}, which this
			// method leaves unfilled, and the ICC parameter string is appended as given.
			if (resolution == null) {
				throw new ArgumentNullException("resolution");
			}
			if (rectangle == null) {
				throw new ArgumentNullException("rectangle");
			}
			int renderBits = ConvertColorModeToRenderBits(color, colorSpace);
			string gsParameters = LantavoGraphicsEngineParameterCreator.CreateParameterString("in", fileName) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
				"bits",
				renderBits) + LantavoGraphicsEngineParameterCreator.CreateParameterString("pages", "all") + LantavoGraphicsEngineParameterCreator.CreateParameterString(
					"f_page_finished_stdcall",
					"{0}") + LantavoGraphicsEngineParameterCreator.CreateParameterString(
						"n_out_prototype",
						outPathAndName) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
							"x_dpi",
							resolution.HorizontalDpi) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
								"y_dpi",
								resolution.VerticalDpi) + " " + LantavoGraphicsEngineParameterCreator.CreateParameterString("rip", true) + iccParameter;
			return AddFilterSetupLine(LantavoGraphicsEngineParameterCreator.CreateParameterGroup("gs", gsParameters));
		}

		/// <summary>
		/// Gets the graphics engine setup for enhance black/white.
		/// </summary>
		/// <param name="psSetting">The postscript setting.</param>
		/// <param name="scaling">size multiplier.</param>
		/// <returns>graphics engine setup for enhance black/white</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="psSetting" /> is <c>null</c>.</exception>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEngineSetupEnhanceBlackWhiteString(LantavoPsSetting psSetting, double scaling) {
			// Maps the minimum feature size setting to a step from 0 to 3, scales it and clamps
			// the result to 0..3. Convert.ToInt32 rounds to the nearest integer with ties to even:
			// Higher (2) at scale 0.75 gives 1.5, rounded to 2; On (1) at 0.4 gives 0 and writes
			// nothing; Highest (3) at 2 gives 6, clamped to 3.
			if (psSetting == null) {
				throw new ArgumentNullException("psSetting");
			}
			string gffString = string.Empty;
			int size;
			switch (psSetting.MinFeatureSize) {
				case LantavoPostscriptMinFeatureSize.On:
					size = 1;
					break;
				case LantavoPostscriptMinFeatureSize.Higher:
					size = 2;
					break;
				case LantavoPostscriptMinFeatureSize.Highest:
					size = 3;
					break;
				case LantavoPostscriptMinFeatureSize.None:
				default:
					size = 0;
					break;
			}
			int scaledSize = Math.Max(0, Math.Min(3, Convert.ToInt32(size * scaling)));
			if (scaledSize > 0) {
				string formin = LantavoGraphicsEngineParameterCreator.CreateParameterString("size", scaledSize) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
					"method",
					0);
				gffString = AddFilterSetupLine(LantavoGraphicsEngineParameterCreator.CreateParameterGroup("enhance_bw", formin));
			}
			return gffString;
		}

		/// <summary>
		/// Gets the setup string for reading a DWF file.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="pageIndex">Index of the page.</param>
		/// <param name="color">The color mode.</param>
		/// <param name="colorSpace">The color space.</param>
		/// <param name="resolution">The resolution.</param>
		/// <param name="minimumLineWeight">The minimum line weight.</param>
		/// <param name="rectangle">The rectangle.</param>
		/// <returns>the setup string for reading a DWF file</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="resolution" /> is <c>null</c>.</exception>
		/// <exception cref="System.ArgumentNullException"><paramref name="rectangle" /> is <c>null</c>.</exception>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEngineSetupFileReadDwfString(string fileName, int pageIndex, LantavoColorMode color, LantavoColorManagementColorSpace colorSpace, LantavoResolution resolution, int minimumLineWeight, LantavoMillimeterRectangle rectangle) {
			// Builds the in group and the dwf reader group on separate lines, with the render dpi
			// taken from the horizontal resolution, render bits from the color mode and color
			// space, the minimum line weight and the area of interest.
			if (resolution == null) {
				throw new ArgumentNullException("resolution");
			}
			if (rectangle == null) {
				throw new ArgumentNullException("rectangle");
			}
			string renderingAreaPart = GetGraphicsEngineSetupRectangleInnerString(rectangle, resolution);
			string readerGroupFile = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
				"in",
				LantavoGraphicsEngineParameterCreator.CreateParameterString("name", fileName)) + Environment.NewLine;
			string readerParameters = "/type=dwf " +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("index", pageIndex) +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("render_dpi", resolution.HorizontalDpi) +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("render_bits", ConvertColorModeToRenderBits(color, colorSpace)) +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("min_line_weight", minimumLineWeight) +
				renderingAreaPart;
			return AddFilterSetupLine(readerGroupFile + LantavoGraphicsEngineParameterCreator.CreateParameterGroup("reader", readerParameters));
		}

		/// <summary>
		/// Gets a setup string for reading a file.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="pageIndex">Index of the page.</param>
		/// <param name="imageDataFormat">The image data format.</param>
		/// <param name="resolution">The resolution to use for size calculations.</param>
		/// <param name="rectangle">The area of the page to be read in.</param>
		/// <param name="exportIccFileName">Name of the export icc profile file.</param>
		/// <returns>a setup string for reading a file</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="resolution" /> is <c>null</c>.</exception>
		/// <exception cref="System.ArgumentNullException"><paramref name="rectangle" /> is <c>null</c>.</exception>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEngineSetupFileReadRasterString(string fileName, int pageIndex, LantavoImageDataFormat imageDataFormat, LantavoResolution resolution, LantavoMillimeterRectangle rectangle, string exportIccFileName) {
			// Reads a raster file. The in group names the file, and the reader group gives the
			// type, page index, area of interest, an optional ICC profile and
			// ignore_unpack_errors. An unknown image format is left for the engine to detect; an
			// untranslatable one throws from GetParamsFromFiletype.
			if (resolution == null) {
				throw new ArgumentNullException("resolution");
			}
			if (rectangle == null) {
				throw new ArgumentNullException("rectangle");
			}
			string cutAreaParm = GetGraphicsEngineSetupRectangleInnerString(rectangle, resolution);
			string readerGroupFile = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
				"in",
				LantavoGraphicsEngineParameterCreator.CreateParameterString("name", fileName)) + Environment.NewLine;
			string innerStrings =
				LantavoGraphicsEngineParameterCreator.CreateParameterString(
					"type",
					GetParamsFromFiletype(imageDataFormat)) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
						"index",
						pageIndex) + cutAreaParm;
			// A null or empty profile name writes no icc entry.
			if (!string.IsNullOrEmpty(exportIccFileName))
			{
				innerStrings += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc", exportIccFileName);
			}
			innerStrings += LantavoGraphicsEngineParameterCreator.CreateParameterString("ignore_unpack_errors", true);
			return AddFilterSetupLine(readerGroupFile + LantavoGraphicsEngineParameterCreator.CreateParameterGroup("reader", innerStrings));
		}

		/// <summary>
		/// Minimum line width steps: Normal and unlisted values give 0, Thick 1, Thicker 2 and
		/// Thickest 3; PostscriptMinimumLineWidthToDouble treats them as pixels at the rendering
		/// resolution.
		/// </summary>
		private static int PostscriptMinimumLineWidthToInt32(LantavoPostscriptMinLineWidth postscriptMinimumLineWidth) {
			int gffMinimumLineWidth;
			switch (postscriptMinimumLineWidth) {
				case LantavoPostscriptMinLineWidth.Thick:
					gffMinimumLineWidth = 1;
					break;
				case LantavoPostscriptMinLineWidth.Thicker:
					gffMinimumLineWidth = 2;
					break;
				case LantavoPostscriptMinLineWidth.Thickest:
					gffMinimumLineWidth = 3;
					break;
				case LantavoPostscriptMinLineWidth.Normal:
				default:
					gffMinimumLineWidth = 0;
					break;
			}
			return gffMinimumLineWidth;
		}

		/// <summary>
		/// Convert postscript minimum line width as an enumeration to millimeter value.
		/// </summary>
		/// <param name="postscriptMinimumLineWidth">Resolution independent minimum line width.</param>
		/// <param name="resolution">Resolution in dpi at which the line width is measured.</param>
		/// <returns>millimeter size at current resolution; 0.0 if resolution is 0.0</returns>
		[LantavoTraceEntryExit]
		private static double PostscriptMinimumLineWidthToDouble(LantavoPostscriptMinLineWidth postscriptMinimumLineWidth, double resolution) {
			double lineWidth;
			// The width in millimetres is steps / dpi * 25.4, so Thicker (2) at 600 dpi gives
			// about 0.0847 mm. A dpi of 0 or less gives 0, which the caller treats as no minimum
			// width.
			if (resolution > 0.0) {
				lineWidth = PostscriptMinimumLineWidthToInt32(postscriptMinimumLineWidth) / resolution * MM_PER_INCH;
			}
			else {
				lineWidth = 0.0;
			}
			return lineWidth;
		}

		/// <summary>
		/// Gets the additional parameter for PS format import.
		/// </summary>
		/// <param name="colorMode">The color mode.</param>
		/// <param name="psSetting">The ps setting.</param>
		/// <param name="renderingDpi">The rendering dpi.</param>
		/// <returns>the additional parameter for PS format import</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="psSetting" /> is <c>null</c>.</exception>
		/// <exception cref="System.ArgumentNullException"><paramref name="renderingDpi" /> is <c>null</c>.</exception>
		public static string GetAdditionalParameterForPostscriptImport(LantavoColorMode colorMode, LantavoPsSetting psSetting, LantavoResolution renderingDpi) {
			// Builds PostScript import options. Black/white output adds a dither mode, the screen
			// frequency when positive, and do_icc. Every mode gets transparency, interpolation
			// control, minimum line width settings, antialiasing bits when above one sample per
			// pixel, pixel alignment, annotation display and the scan converter type.
			if (psSetting == null) {
				throw new ArgumentNullException("psSetting");
			}
			if (renderingDpi == null) {
				throw new ArgumentNullException("renderingDpi");
			}
			string additionalParameter = string.Empty;
			if (colorMode == LantavoColorMode.BlackWhite) {
				string dorrelorBwMode = string.Empty;
				// Standard and vector/text dithering map to no mode, so no dorrelor_bw_mode entry
				// is written for them.
				switch (psSetting.DitherMode) {
					case LantavoPostscriptDitherModeEx.DitherLight:
						dorrelorBwMode = "lmkip";
						break;
					case LantavoPostscriptDitherModeEx.DitherHigherResolution:
						dorrelorBwMode = "pekip";
						break;
					case LantavoPostscriptDitherModeEx.DitherHighestResolution:
						dorrelorBwMode = "lekip";
						break;
					case LantavoPostscriptDitherModeEx.BlackWhiteMapping:
						dorrelorBwMode = "wtkip";
						break;
					case LantavoPostscriptDitherModeEx.DitherAiSmoothing:
						dorrelorBwMode = "smkip";
						break;
					case LantavoPostscriptDitherModeEx.DitherAiSharpening:
						dorrelorBwMode = "ddkip";
						break;
					case LantavoPostscriptDitherModeEx.DitherAiSmoothingHighestResolution:
						dorrelorBwMode = "fbkipnew";
						break;
					case LantavoPostscriptDitherModeEx.DitherStandard:
					case LantavoPostscriptDitherModeEx.DitherVectorGraphicsOrText:
						break;
				}
				if (String.IsNullOrEmpty(dorrelorBwMode) == false) {
					additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("dorrelor_bw_mode", dorrelorBwMode);
				}
				if (psSetting.ScreenFrequency > 0) {
					additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("lpi", psSetting.ScreenFrequency);
				}
				additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("do_icc", true);
			}
			additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("apply_transparency", psSetting.ApplyTransparency);
			// Interpolation is always off in the engine parameters themselves; NoInterpolation
			// selects only the InterpolateControl value passed as arg_extra: 0 when set, 1
			// otherwise.
			additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("do_interpolation", false);
			if (psSetting.NoInterpolation) {
				additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString(
					"arg_extra", "-dInterpolateControl=0");
			}
			else {
				additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString(
					"arg_extra", "-dInterpolateControl=1");
			}
			double minimumLineWidthMillimeter = PostscriptMinimumLineWidthToDouble(psSetting.MinLineWidth, renderingDpi.HorizontalDpi);
			// The method value comes from a static LantavoPsSetting member rather than from
			// psSetting, so it is the same for every call.
			additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString(
				"min_line_width_method",
				(Int32)LantavoPsSetting.MinimumLineWidthMode);
			// Written only for a positive width, that is, a step above Normal at a positive dpi.
			if (minimumLineWidthMillimeter > 0) {
				additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("min_line_width_mm", minimumLineWidthMillimeter);
			}
			// The antialiasing bits and AlignToPixels also come from static LantavoPsSetting
			// members and are written as their numeric values.
			if (LantavoPsSetting.TextAlphaBits != LantavoPostscriptAntialiasingMode.SamplesPerPixel1) {
				additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString(
					"arg_extra",
					String.Format(CultureInfo.InvariantCulture, "-dTextAlphaBits={0}", Convert.ToByte(LantavoPsSetting.TextAlphaBits, CultureInfo.InvariantCulture)));
			}
			if (LantavoPsSetting.GraphicsAlphaBits != LantavoPostscriptAntialiasingMode.SamplesPerPixel1) {
				additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString(
					"arg_extra",
					String.Format(CultureInfo.InvariantCulture, "-dGraphicsAlphaBits={0}", Convert.ToByte(LantavoPsSetting.GraphicsAlphaBits, CultureInfo.InvariantCulture)));
			}
			additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString(
				"arg_extra",
				String.Format(CultureInfo.InvariantCulture, "-dAlignToPixels={0}", Convert.ToByte(LantavoPsSetting.AlignToPixels)));
			// ShowAnnotations is written as the words true or false, unlike the numeric flags
			// above.
			additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString(
				"arg_extra",
				String.Format(CultureInfo.InvariantCulture, "-dShowAnnots={0}", (psSetting.ShowAnnotations) ? "true" : "false"));
			additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString(
				"arg_extra",
				String.Format(CultureInfo.InvariantCulture, "-dSCANCONVERTERTYPE={0}", 0));
			return additionalParameter;
		}

		/// <summary>
		/// Gets graphics engine setup for file Read string.
		/// </summary>
		/// <param name="commandParameterExtended">
		/// Command parameter: file type, resolution, color mode, color management settings,
		/// rectangle to use and format specific settings.
		/// </param>
		/// <returns>graphics engine setup for file Read string</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="commandParameterExtended" /> is <c>null</c>.</exception>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEngineSetupFileReadString(LantavoGffCommandParameterExtended commandParameterExtended) {
			// Dispatches to the reader for the input's file type. Raster kinds read through the
			// raster reader with any extracted ICC profile. DWF is read without a color management
			// space. PostScript and PDF always render as RGB with the caller's color space, adding
			// scan cache, import and ICC options. HPGL falls back to a default setting and no
			// rotation. Other file types throw ArgumentException.
			if (commandParameterExtended == null) {
				throw new ArgumentNullException("commandParameterExtended");
			}
			string fileReadSetup = string.Empty;

			LantavoFileType fileType = commandParameterExtended.FileType;
			switch (fileType) {
				case LantavoFileType.PixelBasedFile:
				case LantavoFileType.Raster:
				case LantavoFileType.Dithered:
					fileReadSetup = GetGraphicsEngineSetupFileReadRasterString(
						commandParameterExtended.InputFile,
						commandParameterExtended.PageIndex,
						commandParameterExtended.ImageDataFormat,
						commandParameterExtended.Resolution,
						commandParameterExtended.Rectangle,
						commandParameterExtended.IccContainer != null
							? commandParameterExtended.IccContainer.ExtractedIccProfileFileName
							: null);
					break;

				case LantavoFileType.Dwf:
					LantavoColorMode colorModeForDwf = commandParameterExtended.ColorMode;
					// Black/white DWF is rendered as grey, so the reader gets 8 render bits
					// instead of 1.
					if (colorModeForDwf == LantavoColorMode.BlackWhite) {
						colorModeForDwf = LantavoColorMode.Gray;
					}
					int dwfMinimumLineWeight = 0;
					if (commandParameterExtended.FileFormatSetting != null) {
						dwfMinimumLineWeight = commandParameterExtended.FileFormatSetting.DwfMinimumLineWeight;
					}
					fileReadSetup = GetGraphicsEngineSetupFileReadDwfString(
						commandParameterExtended.InputFile,
						commandParameterExtended.PageIndex,
						colorModeForDwf,
						LantavoColorManagementColorSpace.None,
						commandParameterExtended.Resolution,
						dwfMinimumLineWeight,
						commandParameterExtended.Rectangle);
					break;

				case LantavoFileType.Pdf:
				case LantavoFileType.Ps:
				case LantavoFileType.PsPdf: {
						int index = commandParameterExtended.PageIndex;

						LantavoPsSetting psSetting = commandParameterExtended.PsSetting;

						string additionalParameter = string.Empty;
						// With a scan pass cache the reader gets get_sizes turned off and the
						// cache value passed on.
						if (!string.IsNullOrEmpty(commandParameterExtended.ScanPassCache)) {
							additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("get_sizes", false);
							additionalParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString(
								"scan_pass_cache",
								commandParameterExtended.ScanPassCache);
						}

						if (psSetting != null) {
							additionalParameter += GetAdditionalParameterForPostscriptImport(
								commandParameterExtended.ColorMode,
								psSetting,
								commandParameterExtended.Resolution);
						}

						// ICC options are added only when ICC use is on and the container's color
						// space is not None; GetIccParameterForPostscript throws for the spaces it
						// does not handle.
						if (commandParameterExtended.IccContainer != null && commandParameterExtended.IccContainer.UseIcc) {
							if (commandParameterExtended.IccContainer.ColorSpace != LantavoColorManagementColorSpace.None) {
								additionalParameter += GetIccParameterForPostscript(commandParameterExtended.IccContainer);
							}
						}

						// The color mode is fixed to RGB here, so the render bits depend only on
						// whether the color space is CMYK or CMYK-gray (32) or not (24).
						fileReadSetup = GetGraphicsEngineSetupFileReadPostscriptString(
							commandParameterExtended.InputFile,
							index,
							LantavoColorMode.Rgb,
							commandParameterExtended.ColorSpace,
							commandParameterExtended.Resolution,
							commandParameterExtended.Rectangle,
							additionalParameter);
					}
					break;

				case LantavoFileType.HpglPlt: {
						double minimumLineWidth = 0;
						double minimumGrayscale = 0;
						double minimumDitheredLineWidth = 0;
						if (commandParameterExtended.FileFormatSetting != null) {
							minimumLineWidth = commandParameterExtended.FileFormatSetting.HpglMinimumLineWidth;
							minimumGrayscale = commandParameterExtended.FileFormatSetting.HpglMinimumGrayscale;
							minimumDitheredLineWidth = commandParameterExtended.FileFormatSetting.HpglMinimumDitheredLineWidth;
						}
						LantavoHpglSetting currentHpglSetting = commandParameterExtended.HpglSetting;
						// A missing HPGL setting is replaced by a default one, so
						// GetGraphicsEngineSetupFileReadHpglString never receives null from here.
						if (currentHpglSetting == null) {
							currentHpglSetting = new LantavoHpglSetting();
						}

						fileReadSetup = GetGraphicsEngineSetupFileReadHpglString(
							commandParameterExtended.InputFile,
							commandParameterExtended.PageIndex,
							commandParameterExtended.ColorMode,
							commandParameterExtended.Resolution,
							currentHpglSetting,
							commandParameterExtended.Rectangle,
							LantavoRotation.Rotation0Degree,
							minimumLineWidth,
							minimumGrayscale,
							minimumDitheredLineWidth,
							false);
					}
					break;

				default:
					throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("Filetype {0} not supported", commandParameterExtended.FileType));
			}

			return fileReadSetup;
		}

		/// <summary>
		/// Gets the setup string for processing icc profiles in postscript.
		/// </summary>
		/// <param name="iccContainer">The icc container.</param>
		/// <returns>setup string for processing icc profiles in postscript</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="iccContainer" /> is <c>null</c>.</exception>
		/// <exception cref="System.ArgumentException">The color space of <paramref name="iccContainer" /> is not supported.</exception>
		public static string GetIccParameterForPostscript(LantavoIccContainer iccContainer) {
			// Builds ICC options for PostScript input by target color space. Lab converts CMYK and
			// RGB input to Lab through the fixed Lab profile, RGB only turns color management off,
			// CMYK-gray turns it off and sets the fallback output, and CMYK configures profiles
			// and the output device. Other spaces throw ArgumentException.
			if (iccContainer == null) {
				throw new ArgumentNullException("iccContainer");
			}
			string parameterString = string.Empty;
			string fallbackColorSpace = string.Empty;
			// Fallback output name: an unsupported fallback is traced and treated as RGB.
			switch (iccContainer.FallbackOutputColorSpace) {
				case LantavoColorManagementColorSpace.Rgb:
					fallbackColorSpace = "rgb";
					break;
				case LantavoColorManagementColorSpace.Cmyk:
					fallbackColorSpace = "cmyk";
					break;
				case LantavoColorManagementColorSpace.Lab:
					fallbackColorSpace = "lab";
					break;
				default:
					fallbackColorSpace = "rgb";
					LantavoTracer.TraceError("Unsupported fallback color space {0}", iccContainer.FallbackOutputColorSpace);
					break;
			}
			switch (iccContainer.ColorSpace) {
				case LantavoColorManagementColorSpace.Lab:
					// Convert RGB and CMYK to Lab.
					parameterString +=
						LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_cmyk", iccContainer.CmykInputIccProfileFileName) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_rgb", iccContainer.RgbInputIccProfileFileName) +
						CreateParameterString("intent", iccContainer.RenderingIntent, false, false) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("find_darkest_black", iccContainer.FindDarkestBlack) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("compensate_grey", iccContainer.CompensateGrey) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_out", ICC_PROFILE_FILENAME_LAB) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("do_icc", true) +
						LantavoGraphicsEngineParameterCreator.CreateParameterString("output", "labu");
					// Embedded RGB and CMYK profiles are preferred over the configured files only
					// when the matching flag is set; otherwise the configured file is always used.
					if (iccContainer.RgbUseEmbeddedProfile) {
						parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_override", "icc_embedded_or_file");
					}
					else {
						parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_override", "icc_file_always");
					}
					if (iccContainer.CmykUseEmbeddedProfile) {
						parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_cmyk_override", "icc_embedded_or_file");
					}
					else {
						parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_cmyk_override", "icc_file_always");
					}
					break;
				case LantavoColorManagementColorSpace.Rgb:
					// Just disable color management.
					parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterString("do_icc", false);
					break;
				// CMYK-gray turns color management off but still names the fallback output space.
				case LantavoColorManagementColorSpace.CmykGray:
					parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterString("do_icc", false);
					parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterString("output", fallbackColorSpace);
					break;
				case LantavoColorManagementColorSpace.Cmyk: {
						// When the fallback output is CMYK, the configured OutputProfile is used
						// and the output follows the fallback. Otherwise the CMYK input profile
						// serves as both input and output profile, and the output is forced to
						// cmyk.
						if (iccContainer.FallbackOutputColorSpace == LantavoColorManagementColorSpace.Cmyk) {
							// DisableColorManagementForDeviceCmyk and UseX3Profile write raw
							// arg_extra entries with the profile path in quotes instead of
							// icc_cmyk and icc_out; these strings are assembled by hand rather
							// than through the parameter creator.
							if (iccContainer.DisableColorManagementForDeviceCmyk) {
								// Circumvent color management by setting "-sDefaultCMYKProfile".
								parameterString += "/arg_extra=\"-sDefaultCMYKProfile=" + iccContainer.OutputProfile + "\"";
							}
							else {
								parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterString(
									"icc_cmyk",
									iccContainer.CmykInputIccProfileFileName);
							}
							if (iccContainer.UseX3Profile) {
								// Circumvent PDFX3 color management by setting "-sPostRenderProfile" and "-dUsePDFX3Profile".
								parameterString += "/arg_extra=\"-sPostRenderProfile=" + iccContainer.OutputProfile + "\"/arg_extra=\"-dUsePDFX3Profile=0\"";
							}
							else {
								parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterString(
									"icc_out",
									iccContainer.OutputProfile);
							}
							parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterString(
								"output",
								fallbackColorSpace);
						}
						else {
							// Convert to CMYK
							if (iccContainer.DisableColorManagementForDeviceCmyk) {
								parameterString += "/arg_extra=\"-sDefaultCMYKProfile=" + iccContainer.CmykInputIccProfileFileName + "\"";
							}
							else {
								parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterString(
									"icc_cmyk",
									iccContainer.CmykInputIccProfileFileName);
							}
							if (iccContainer.UseX3Profile) {
								parameterString += "/arg_extra=\"-sPostRenderProfile=" + iccContainer.CmykInputIccProfileFileName + "\"";
								parameterString += "/arg_extra=\"-dUsePDFX3Profile=0\"";
							}
							else {
								parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterString(
									"icc_out",
									iccContainer.CmykInputIccProfileFileName);
							}
							parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterString(
								"output",
								"cmyk");
						}
						// These entries are written in both CMYK sub-cases, after the profile and
						// output choice.
						parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterString(
							"icc_rgb",
							iccContainer.RgbInputIccProfileFileName) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
								"find_darkest_black",
								iccContainer.FindDarkestBlack) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
									"compensate_grey",
									iccContainer.CompensateGrey) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
										"do_icc",
										true) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
											"no_color_callbacks",
											true);
						// Overprint selects the spot device flag and otherwise the plain device
						// flag, so exactly one of the two is written.
						if (iccContainer.EnableOverprint) {
							parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterString("use_dorrelor_spot_device", true);
						}
						else {
							parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterString("use_dorrelor_device", true);
						}
						if (iccContainer.UseFastColor) {
							parameterString += "/arg_extra=\"-dUseFastColor=true\"";
						}
						if (iccContainer.RgbUseEmbeddedProfile) {
							parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_override", "icc_embedded_or_file");
						}
						else {
							parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_override", "icc_file_always");
						}
						if (iccContainer.CmykUseEmbeddedProfile) {
							parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_cmyk_override", "icc_embedded_or_file");
						}
						else {
							parameterString += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_cmyk_override", "icc_file_always");
						}
					}
					break;
				default:
					throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("ColorManagementColorSpace {0} not supported", iccContainer.ColorSpace));
			}
			return parameterString;
		}

		/// <summary>
		/// Gets the setup string for processing icc profiles in raster files.
		/// </summary>
		/// <param name="iccContainer">The icc container.</param>
		/// <returns>setup string for processing icc profiles in raster files</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="iccContainer" /> is <c>null</c>.</exception>
		public static string GetIccParameterForRaster(LantavoIccContainer iccContainer) {
			// Builds an icc group for raster input only when the target is Lab or CMYK; any other
			// space gives an empty string. The output is "labu" through the fixed Lab profile in
			// both cases. A scanner profile, when set, replaces the RGB input profile.
			if (iccContainer == null) {
				throw new ArgumentNullException("iccContainer");
			}
			var profile = iccContainer.RgbInputIccProfileFileName;
			if(!string.IsNullOrWhiteSpace(iccContainer.ScannerIcc))
			{
				//Prefer scanner icc to image icc.
				profile = iccContainer.ScannerIcc;
			}
			string profileParameter = string.Empty;
			if (iccContainer.ColorSpace == LantavoColorManagementColorSpace.Lab || iccContainer.ColorSpace == LantavoColorManagementColorSpace.Cmyk) {
				string guessIccIntentParameter = string.Empty;
				// When an extracted profile exists and embedded use is on, it is listed before the
				// configured profile under the same key, for CMYK and RGB alike.
				if (!string.IsNullOrEmpty(iccContainer.ExtractedIccProfileFileName) & iccContainer.CmykUseEmbeddedProfile) {
					guessIccIntentParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString(
						"icc_cmyk",
						iccContainer.ExtractedIccProfileFileName);
				}
				guessIccIntentParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString(
					"icc_cmyk",
					iccContainer.CmykInputIccProfileFileName);
				if (!string.IsNullOrEmpty(iccContainer.ExtractedIccProfileFileName) & iccContainer.RgbUseEmbeddedProfile) {
					guessIccIntentParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString(
						"icc_rgb",
						iccContainer.ExtractedIccProfileFileName);
				}
				guessIccIntentParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_rgb", profile);
				// Rendering intent goes through the intent mapping without gamut warning, so
				// Saturation always stays saturation here.
				guessIccIntentParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_lab", ICC_PROFILE_FILENAME_LAB) +
				LantavoGraphicsEngineParameterCreator.CreateParameterString(
					"output",
					"labu") +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_out", ICC_PROFILE_FILENAME_LAB) +
				CreateParameterString("intent", iccContainer.RenderingIntent, false, false) +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("find_darkest_black", iccContainer.FindDarkestBlack) +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("compensate_grey", iccContainer.CompensateGrey) +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("render_intent_by_icm", true) +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("ignore_missing", true);
				profileParameter = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("icc", guessIccIntentParameter);
			}
			return profileParameter;
		}

		/// <summary>
		/// Gets the setup string for processing icc profiles in raster files.
		/// </summary>
		/// <param name="colorSpace">Color space to output.</param>
		/// <param name="intent">Rendering intent used for conversion.</param>
		/// <param name="useRgbEmbedded">Use embedded RGB profiles from images if available.</param>
		/// <param name="useCmykEmbedded">Use embedded CMYK profiles from images if available.</param>
		/// <param name="compensateGrey">Compensate grey.</param>
		/// <param name="findDarkestBlack">Find darkest black.</param>
		/// <param name="rgbInputProfile">Input profile for non embedded RGB data.</param>
		/// <param name="cmykInputProfile">Input profile for non embedded CMYK data.</param>
		/// <param name="scannerIccProfileFileName">Input profile for non embedded RGB data, takes precedence over <paramref name="rgbInputProfile" />.</param>
		/// <param name="profileExtractedFromFile">Profile extracted from the file to convert.</param>
		/// <returns>setup string for processing icc profiles in raster files</returns>
		public static string GetIccParameterForRaster(LantavoColorManagementColorSpace colorSpace, LantavoRenderingIntent intent, bool useRgbEmbedded, bool useCmykEmbedded, bool compensateGrey, bool findDarkestBlack, string rgbInputProfile, string cmykInputProfile, string scannerIccProfileFileName, string profileExtractedFromFile) {
			// Parameter-based form of the raster ICC builder. Unlike the container form, it writes
			// the intent as the enum name through ToString, for example Perceptual, instead of the
			// mapped engine name.
			string profileParameter = String.Empty;
			if (!string.IsNullOrWhiteSpace(scannerIccProfileFileName))
			{
				rgbInputProfile = scannerIccProfileFileName;
			}
			if (colorSpace == LantavoColorManagementColorSpace.Lab || colorSpace == LantavoColorManagementColorSpace.Cmyk) {
				string guessIccIntentParameter = String.Empty;
				if (!String.IsNullOrEmpty(profileExtractedFromFile) & useCmykEmbedded) {
					guessIccIntentParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_cmyk", profileExtractedFromFile);
				}
				guessIccIntentParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_cmyk", cmykInputProfile);
				if (!String.IsNullOrEmpty(profileExtractedFromFile) & useRgbEmbedded) {
					guessIccIntentParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_rgb", profileExtractedFromFile);
				}
				guessIccIntentParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_rgb", rgbInputProfile);
				guessIccIntentParameter += LantavoGraphicsEngineParameterCreator.CreateParameterString(
					"icc_lab",
					ICC_PROFILE_FILENAME_LAB) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
						"output",
						"labu") + LantavoGraphicsEngineParameterCreator.CreateParameterString(
							"icc_out",
							ICC_PROFILE_FILENAME_LAB) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
								"intent",
								intent.ToString()) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
									"find_darkest_black",
									findDarkestBlack) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
										"compensate_grey",
										compensateGrey) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
											"render_intent_by_icm",
											true) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
												"ignore_missing",
												true);
				profileParameter = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("icc", guessIccIntentParameter);
			}
			return profileParameter;
		}

		/// <summary>
		/// Gets the setup for scanner RGB to display RGB profiles.
		/// </summary>
		/// <param name="colorMode">The color mode.</param>
		/// <param name="scannerIcc">The scanner icc.</param>
		/// <param name="displayIcc">The display icc.</param>
		/// <param name="renderingIntent">The rendering intent.</param>
		/// <param name="compensateGrey">if set to <c>true</c> [compensate grey].</param>
		/// <param name="findDarkestBlack">if set to <c>true</c> [find darkest black].</param>
		/// <param name="gamutWarning">if set to <c>true</c> [gamut warning].</param>
		/// <returns>a setup string for scanner RGB to display RGB profiles.</returns>
		public static string GetIccParameterScannerRgbToDisplayRgb(LantavoColorMode colorMode, string scannerIcc, string displayIcc, LantavoRenderingIntent renderingIntent, bool compensateGrey, bool findDarkestBlack, bool gamutWarning) {
			// Converts scanner RGB to display RGB, only for RGB color mode with a non-empty
			// scanner profile; otherwise the result is an empty string. A null display profile
			// throws even when nothing would be written. With a gamut warning, the intent mapping
			// may switch saturation to perceptual, and gamut-check options are appended.
			if (displayIcc == null) {
				throw new ArgumentNullException("displayIcc");
			}
			string profileParameter = String.Empty;
			if (!String.IsNullOrEmpty(scannerIcc) && colorMode == LantavoColorMode.Rgb) {
				string guessIccIntentParameter = LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_rgb", scannerIcc) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
					"icc_out",
					displayIcc) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
						"output",
						"rgb") + CreateParameterString(
							"intent",
							renderingIntent,
							gamutWarning, UseCheckGamut2) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
								"find_darkest_black",
								findDarkestBlack) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
									"compensate_grey",
									compensateGrey) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
										"render_intent_by_icm",
										true) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
											"ignore_missing",
											true);
				if (gamutWarning) {
					guessIccIntentParameter += GetIccParameterGamutWarning();
				}
				profileParameter = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("icc", guessIccIntentParameter);
			}
			return profileParameter;
		}

		/// <summary>
		/// Gets icc parameter from input and output profiles.
		/// </summary>
		/// <param name="colorSpaceIn">The color space in.</param>
		/// <param name="profileNameIn">The profile name in.</param>
		/// <param name="colorSpaceOut">The color space out.</param>
		/// <param name="profileNameOut">The profile name out.</param>
		/// <param name="iccSetting">The icc setting.</param>
		/// <param name="compensateGrey">if set to <c>true</c> [compensate grey].</param>
		/// <param name="findDarkestBlack">if set to <c>true</c> [find darkest black].</param>
		/// <param name="gamutWarning">if set to <c>true</c> [gamut warning].</param>
		/// <returns>the icc parameter from input and output profiles</returns>
		/// <exception cref="System.ArgumentException"><paramref name="colorSpaceIn" /> is not valid.<paramref name="colorSpaceOut" /> is not valid.</exception>
		/// <exception cref="System.ArgumentNullException"><paramref name="iccSetting" /> is <c>null</c>.</exception>
		public static string GetIccParameterInputToOutput(LantavoColorManagementColorSpace colorSpaceIn, string profileNameIn, LantavoColorManagementColorSpace colorSpaceOut, string profileNameOut, LantavoIccSetting iccSetting, bool compensateGrey, bool findDarkestBlack, bool gamutWarning) {
			// Builds an icc group from an explicit input and output profile. RGB and CMYK input
			// need a profile name and add it under icc_rgb or icc_cmyk; Lab input adds none beyond
			// the icc_lab entry written first. The output must be RGB or CMYK with a profile name,
			// and anything else throws ArgumentException.
			if (iccSetting == null) {
				throw new ArgumentNullException("iccSetting");
			}
			string iccParameters = LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_lab", ICC_PROFILE_FILENAME_LAB);
			switch (colorSpaceIn) {
				case LantavoColorManagementColorSpace.Rgb:
					if (profileNameIn == null) {
						throw new ArgumentNullException("profileNameIn");
					}
					iccParameters += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_rgb", profileNameIn);
					break;
				case LantavoColorManagementColorSpace.Cmyk:
					if (profileNameIn == null) {
						throw new ArgumentNullException("profileNameIn");
					}
					iccParameters += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_cmyk", profileNameIn);
					break;
				case LantavoColorManagementColorSpace.Lab:
					break;
				default:
					throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("'{0}' is not valid", colorSpaceIn), "colorSpaceIn");
			}
			switch (colorSpaceOut) {
				case LantavoColorManagementColorSpace.Rgb:
					if (profileNameOut == null) {
						throw new ArgumentNullException("profileNameOut");
					}
					iccParameters += LantavoGraphicsEngineParameterCreator.CreateParameterString("output", "rgb");
					break;
				case LantavoColorManagementColorSpace.Cmyk:
					if (profileNameOut == null) {
						throw new ArgumentNullException("profileNameOut");
					}
					iccParameters += LantavoGraphicsEngineParameterCreator.CreateParameterString("output", "cmyk");
					break;
				default:
					throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat("'{0}' is not valid", colorSpaceOut), "colorSpaceOut");
			}
			// The intent respects UseCheckGamut2, so a saturation intent with a gamut warning
			// under enhanced checking is written as perceptual.
			iccParameters += LantavoGraphicsEngineParameterCreator.CreateParameterString("icc_out", profileNameOut) + CreateParameterString("intent", iccSetting.RenderingIntent, gamutWarning, UseCheckGamut2) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
				"find_darkest_black",
				findDarkestBlack) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
					"compensate_grey",
					compensateGrey) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
						"render_intent_by_icm",
						true) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
							"ignore_missing",
							true);
			if (gamutWarning) {
				iccParameters += GetIccParameterGamutWarning();
			}
			return LantavoGraphicsEngineParameterCreator.CreateParameterGroup("icc", iccParameters);
		}

		/// <summary>
		/// Gets the mirror setup.
		/// </summary>
		/// <param name="mirror">The mirror.</param>
		/// <param name="rotation">The rotation.</param>
		/// <returns>mirror setup</returns>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEngineSetupMirror(LantavoMirroring mirror, LantavoRotation rotation) {
			// Only vertical mirroring is supported. For 90 and 270 degree rotations the axis
			// swaps, so mirror_y is written instead of mirror_x. Any other value except None
			// throws, and None returns an empty string.
			string gffString = string.Empty;
			if (mirror != LantavoMirroring.None) {
				if (mirror == LantavoMirroring.Vertical) {
					if (rotation == LantavoRotation.Rotation90Degrees || rotation == LantavoRotation.Rotation270Degrees) {
						gffString = LantavoGraphicsEngineParameterCreator.CreateParameterString("mirror_y");
					}
					else {
						gffString = LantavoGraphicsEngineParameterCreator.CreateParameterString("mirror_x");
					}
				}
				else {
					//in our case, only fixed values for mirroring.
					throw new ArgumentOutOfRangeException("mirror", mirror, "Only fixed mirror values possible.");
				}
				return AddFilterSetupLine(gffString);
			}
			return gffString;
		}

		/// <summary>
		/// Gets the setup for rotation command.
		/// </summary>
		/// <param name="rotation">The rotation.</param>
		/// <returns>setup string for rotate command.</returns>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEngineSetupRotate(LantavoRotation rotation) {
			// Writes a rotate group with the angle converted by RotationToGffAngle, so a 90-degree
			// rotation is written as 270.
			string gffString = string.Empty;
			int angle = RotationToGffAngle(rotation);

			gffString = LantavoGraphicsEngineParameterCreator.CreateParameterGroup("rotate", LantavoGraphicsEngineParameterCreator.CreateParameterString("angle", angle));
			return AddFilterSetupLine(gffString);
		}

		/// <summary>
		/// Converts to the engine's angle as (360 - angle) mod 360: 0 stays 0, 90 becomes 270, 180
		/// stays 180 and 270 becomes 90. Values other than the four fixed rotations throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		private static int RotationToGffAngle(LantavoRotation rotation) {
			int angle;
			switch (rotation) {
				case LantavoRotation.Rotation0Degree:
					angle = 0;
					break;
				case LantavoRotation.Rotation90Degrees:
					angle = PGF_QUALITY;
					break;
				case LantavoRotation.Rotation180Degrees:
					angle = 180;
					break;
				case LantavoRotation.Rotation270Degrees:
					angle = 270;
					break;
				default:
					//only fixed rotation values possible.
					throw new ArgumentOutOfRangeException("rotation", rotation, "Only fixed rotation values possible.");
			}
			//change to gff rotation, gff turns clockwise.
			return (360 - angle) % 360;
		}

		/// <summary>
		/// Gets the scale.
		/// </summary>
		/// <param name="factor">The factor.</param>
		/// <returns>a graphics engine parameter string for scaling.</returns>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEngineSetupScaleByFactor(double factor) {
			// Uniform scaling: the same factor is used for both axes.
			return GetGraphicsEngineSetupScaleByFactor(factor, factor);
		}

		/// <summary>
		/// Gets the setup parameter for scaling by a given factor (horizontal and vertical).
		/// </summary>
		/// <param name="horizontalFactor">The horizontal factor.</param>
		/// <param name="verticalFactor">The vertical factor.</param>
		/// <returns>graphics engine parameter for scaling</returns>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEngineSetupScaleByFactor(double horizontalFactor, double verticalFactor) {
			// Both factors are written together with the median scale method.
			return AddFilterSetupLine(LantavoGraphicsEngineParameterCreator.CreateParameterGroup("scale",
				LantavoGraphicsEngineParameterCreator.CreateParameterString("x_factor", horizontalFactor) +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("y_factor", verticalFactor) +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("scale_method", "median")));
		}

		/// <summary>
		/// Gets the setup for saving as a PGF file, that is equal to "-entry=PGF -pack=max".
		/// </summary>
		/// <param name="imageFileName">Name of the image file.</param>
		/// <param name="iccFileName">icc profile file name</param>
		/// <returns>setup string for saving a PGF file</returns>
		/// <exception cref="System.ArgumentException"><paramref name="imageFileName" /> is not valid</exception>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEngineSetupPgfWrite(string imageFileName, string iccFileName) {
			// Writes a PGF file by passing the entry and pack options as the writer's type
			// parameter; the file is always created rather than appended to.
			if (String.IsNullOrEmpty(imageFileName)) {
				throw new ArgumentException("Invalid file name", "imageFileName");
			}
			string fileEntryParameter = "/entry=\"PGF\"" + " " + "/pack=max";
			return GetGraphicsEngineSetupWriteFile(imageFileName, "pgf", fileEntryParameter, false, iccFileName);
		}

		/// <summary>
		/// Gets the setup for reading a dithered file.
		/// </summary>
		/// <param name="fileName">Name of the dithered file.</param>
		/// <param name="rectangle">The area of interest.</param>
		/// <param name="resolution">The resolution in dpi.</param>
		/// <param name="exportIccFileName">Name of the export icc file.</param>
		/// <returns>setup string for reading a dithered file</returns>
		/// <exception cref="System.ArgumentException"><paramref name="fileName" /> is not valid</exception>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEngineSetupReadDitheredFile(string fileName, LantavoMillimeterRectangle rectangle, LantavoResolution resolution, string exportIccFileName) {
			if (String.IsNullOrEmpty(fileName)) {
				throw new ArgumentException("Invalid file name", "fileName");
			}
			// The file extension without its dot is used as the reader type, so "page.tif" is read
			// as tif.
			string fileExtension = Path.GetExtension(fileName);
			// remove dot
			fileExtension = fileExtension.Remove(0, 1);
			string readerGroupFile = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
				"in",
				LantavoGraphicsEngineParameterCreator.CreateParameterString("name", fileName)) + Environment.NewLine;
			string icc = string.Empty;
			if (!string.IsNullOrWhiteSpace(exportIccFileName))
			{
				icc = LantavoGraphicsEngineParameterCreator.CreateParameterString("icc", exportIccFileName);
			}
			string rectangleGroup = string.Empty;
			// The area of interest is applied only when a rectangle is given; the ICC profile is
			// applied only when its name is not blank.
			if (rectangle != null) {
				rectangleGroup = GetGraphicsEngineSetupRectangleInnerString(rectangle, resolution);
			}
			return AddFilterSetupLine(
				readerGroupFile + LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
					"reader",
					LantavoGraphicsEngineParameterCreator.CreateParameterString("type", fileExtension) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
						"use_first_index",
						true) + rectangleGroup + icc));
		}

		/// <summary>
		/// Gets the setup for reading a dithered file.
		/// </summary>
		/// <param name="fileName">Name of the dithered file.</param>
		/// <param name="exportIccFileName">Name of the export icc file.</param>
		/// <returns>setup string for reading a dithered file</returns>
		/// <exception cref="System.ArgumentException"><paramref name="fileName" /> is not valid</exception>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEngineSetupReadDitheredFile(string fileName, string exportIccFileName) {
			// Without a rectangle the area step is skipped, so the null resolution is never used.
			return GetGraphicsEngineSetupReadDitheredFile(fileName, null, null, exportIccFileName);
		}

		/// <summary>
		/// Gets a setup string for saving a file.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="fileType">type of the file, like TIF or JPG.</param>
		/// <param name="fileTypeParameter">any additional parameter.</param>
		/// <param name="doMultipage">If set to <c>true</c> the page is appended to the file, otherwise the file is created.</param>
		/// <param name="iccFileName">name of the icc file</param>
		/// <returns>setup string for saving a file</returns>
		/// <exception cref="System.ArgumentException"><paramref name="fileName" /> is not valid or <paramref name="fileType" /> is not valid.</exception>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEngineSetupWriteFile(string fileName, string fileType, string fileTypeParameter, bool doMultipage, string iccFileName) {
			// Builds a writer group and an out group on separate lines. The ICC profile is added
			// only when its name is not blank, and doMultipage selects append over create. An
			// empty file name or type throws ArgumentException.
			if (String.IsNullOrEmpty(fileName)) {
				throw new ArgumentException("Invalid file name", "fileName");
			}
			if (String.IsNullOrEmpty(fileType)) {
				throw new ArgumentException("Invalid file type", "fileType");
			}
			string icc = string.Empty;
			if (!string.IsNullOrWhiteSpace(iccFileName))
			{
				icc = " " + LantavoGraphicsEngineParameterCreator.CreateParameterString("icc", iccFileName);
			}
			string entry = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
				"writer",
				LantavoGraphicsEngineParameterCreator.CreateParameterString("type", fileType) + fileTypeParameter + icc) + Environment.NewLine;
			string mode = doMultipage ? "append" : "create";
			return AddFilterSetupLine(
				entry + LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
					"out",
					LantavoGraphicsEngineParameterCreator.CreateParameterString("name", fileName) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
						"mode",
						mode)));
		}

		/// <summary>
		/// Gets the stamp string for evaluation version.
		/// </summary>
		/// <param name="resolution">The resolution in dot per inch.</param>
		/// <returns>stamp string for evaluation version</returns>
		[LantavoTraceEntryExit]
		public static string GetEvaluationStampGraphicsEngineSetup(double resolution) {
			// Fixed 45-degree evaluation label whose size is a third of the resolution, so 300 dpi
			// gives 100. The result is not passed through AddFilterSetupLine and carries no
			// trailing newline.
			return LantavoGraphicsEngineParameterCreator.CreateParameterGroup("stamp",
				LantavoGraphicsEngineParameterCreator.CreateParameterString("angle", 45) +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("text", EVALUATION_LABEL_TEXT) +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("size", resolution / 3.0) +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("rel_distance", 0.3) +
				LantavoGraphicsEngineParameterCreator.CreateParameterString("xalign", "center"));
		}

		/// <summary>
		/// Gets the setup string for stamping image file.
		/// </summary>
		/// <param name="stampSetting">The stamp setting.</param>
		/// <param name="fullArea">The full area.</param>
		/// <param name="scale">The scale factor of the image.</param>
		/// <param name="rotation">The rotation of the Atlas coordinate system related to the scanner coordinate system.</param>
		/// <param name="colorMode">Color mode the graphics engine gets to render the stamp.</param>
		/// <param name="stampExtraOffset">Additional offset that should be applied to the stamp.</param>
		/// <returns>setup string for stamping image file</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="stampSetting" /> or <paramref name="fullArea" /> is <c>null</c>.</exception>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEngineSetupStamping(LantavoStampSetting stampSetting, LantavoMillimeterRectangle fullArea, double scale, LantavoRotation rotation, LantavoColorMode colorMode, LantavoMillimeterSize stampExtraOffset) {
			// Builds one ng_label stamp with text, an image or both. Size and border scale with
			// the image only when the matching setting is on. The stamp angle and anchor are
			// adjusted for the atlas rotation, and the border sides are remapped to match. Nothing
			// is written when there is neither text nor an existing image, or when opacity is 0 or
			// less.
			if (stampSetting == null) {
				throw new ArgumentNullException("stampSetting");
			}
			if (fullArea == null) {
				throw new ArgumentNullException("fullArea");
			}
			double sizeFactor = stampSetting.ScaleWithImage ? scale : 1.0;
			double borderFactor = stampSetting.ScalePositionWithImage ? scale : 1.0;
			// Consider atlas rotation in stamp rotation angle.
			double angle = stampSetting.Angle + rotation.ToAngle();
			// Anchor point is also affected by rotation seen from view of the graphics engine.
			LantavoAnchorPage anchor = stampSetting.Anchor.AddRotation(rotation);
			double opacity = stampSetting.Opacity;
			string parmStipple = string.Empty;
			// For black/white output with an opacity other than 0 and 1, a stipple pattern for the
			// coverage 1 - opacity is attached to the text options; opacity 0.25 asks for a
			// pattern for 0.75.
			if ((colorMode == LantavoColorMode.BlackWhite) && (opacity != 1.0) && (opacity != 0.0)) {
				string stipplePattern = new LantavoPrintPatternGenerator().GetPrintBWPatternAsString(1.0 - opacity);
				parmStipple = "/shade=Y /shade_pattern=$" + stipplePattern;
			}
			// Relative placement defaults to the centre (0.5) and is set to 0 or 1 on the anchor's
			// side: BottomRight gives x 1 and y 1, and TopCenter gives x 0.5 and y 0.
			double rel_x = 0.5;
			double rel_y = 0.5;

			// Consider atlas rotation for stamp border position.
			double topFactor = (rotation == LantavoRotation.Rotation0Degree ? stampSetting.Border.Top : 0.0) + (rotation == LantavoRotation.Rotation90Degrees ? stampSetting.Border.Left : 0.0) +
				(rotation == LantavoRotation.Rotation180Degrees ? stampSetting.Border.Bottom : 0.0) + (rotation == LantavoRotation.Rotation270Degrees ? stampSetting.Border.Right : 0.0);
			// Each side takes the border of the side that lands there after rotation. At 90
			// degrees the top uses Border.Left, the right Border.Top, the bottom Border.Right and
			// the left Border.Bottom; at 0 degrees each side keeps its own border.
			double rightFactor = (rotation == LantavoRotation.Rotation0Degree ? stampSetting.Border.Right : 0.0) + (rotation == LantavoRotation.Rotation90Degrees ? stampSetting.Border.Top : 0.0) +
				(rotation == LantavoRotation.Rotation180Degrees ? stampSetting.Border.Left : 0.0) + (rotation == LantavoRotation.Rotation270Degrees ? stampSetting.Border.Bottom : 0.0);
			double bottomFactor = (rotation == LantavoRotation.Rotation0Degree ? stampSetting.Border.Bottom : 0.0) + (rotation == LantavoRotation.Rotation90Degrees ? stampSetting.Border.Right : 0.0) +
				(rotation == LantavoRotation.Rotation180Degrees ? stampSetting.Border.Top : 0.0) + (rotation == LantavoRotation.Rotation270Degrees ? stampSetting.Border.Left : 0.0);
			double leftFactor = (rotation == LantavoRotation.Rotation0Degree ? stampSetting.Border.Left : 0.0) + (rotation == LantavoRotation.Rotation90Degrees ? stampSetting.Border.Bottom : 0.0) +
				(rotation == LantavoRotation.Rotation180Degrees ? stampSetting.Border.Right : 0.0) + (rotation == LantavoRotation.Rotation270Degrees ? stampSetting.Border.Top : 0.0);
			if (anchor == LantavoAnchorPage.BottomLeft || anchor == LantavoAnchorPage.BottomCenter || anchor == LantavoAnchorPage.BottomRight) {
				rel_y = 1.0;
			}
			else if (anchor == LantavoAnchorPage.TopLeft || anchor == LantavoAnchorPage.TopCenter || anchor == LantavoAnchorPage.TopRight) {
				rel_y = 0.0;
			}
			if (anchor == LantavoAnchorPage.TopLeft || anchor == LantavoAnchorPage.MiddleLeft || anchor == LantavoAnchorPage.BottomLeft) {
				rel_x = 0.0;
			}
			else if (anchor == LantavoAnchorPage.TopRight || anchor == LantavoAnchorPage.MiddleRight || anchor == LantavoAnchorPage.BottomRight) {
				rel_x = 1.0;
			}
			string imageRelToTextParm = string.Empty;
			// Stamp if stamping text / image has been specified.
			if ((!string.IsNullOrEmpty(stampSetting.TextContent)) || (!string.IsNullOrEmpty(stampSetting.ImagePath))) {
				if ((opacity > 0.0) && (rel_x >= 0.0) && (rel_x <= 1.0) && (rel_y >= 0.0) && (rel_y <= 1.0)) {
					// calculate font style
					int fontStyle = 0;
					// The style bits add up as bold 1, italic 2 and underline 4, so bold plus
					// underline gives 5.
					if (stampSetting.TextFontIsBold) {
						fontStyle += 1;
					}
					if (stampSetting.TextFontIsItalic) {
						fontStyle += 2;
					}
					if (stampSetting.TextFontIsUnderline) {
						fontStyle += 4;
					}
					string gffMergingModeValue;
					bool rotatorMergeSimple;
					// All and unlisted methods store the stamp as is and write rotate_transparent
					// as true; PreferReference stores with transparent white and writes it as
					// false.
					switch (stampSetting.MergingMethod) {
						case LantavoStampMergingMethod.All:
							gffMergingModeValue = "store";
							rotatorMergeSimple = true;
							break;
						case LantavoStampMergingMethod.PreferReference:
							gffMergingModeValue = "store_transparent_white";
							rotatorMergeSimple = false;
							break;
						default:
							gffMergingModeValue = "store";
							rotatorMergeSimple = true;
							break;
					}
					string textImagePlacementAlignX;
					string textImagePlacementAlignY;
					// Alignment of the image relative to the text for each placement;
					// TextLeftImage and unlisted placements align left and centred vertically.
					switch (stampSetting.TextImagePlacement) {
						case LantavoTextImagePlacement.ImageUpText:
							textImagePlacementAlignX = "center";
							textImagePlacementAlignY = "top";
							break;
						case LantavoTextImagePlacement.TextRightImage:
							textImagePlacementAlignX = "right";
							textImagePlacementAlignY = "center";
							break;
						case LantavoTextImagePlacement.TextOverImage:
							textImagePlacementAlignX = "center";
							textImagePlacementAlignY = "bottom";
							break;
						case LantavoTextImagePlacement.TextAboveImage:
							textImagePlacementAlignX = "center";
							textImagePlacementAlignY = "center";
							break;
						case LantavoTextImagePlacement.TextLeftImage:
						default:
							textImagePlacementAlignX = "left";
							textImagePlacementAlignY = "center";
							break;
					}
					// A blank font family is passed on as null.
					string fontFamily = string.IsNullOrWhiteSpace(stampSetting.TextFontFamily) ? null : stampSetting.TextFontFamily;
					string stampText = (stampSetting.TextContent ?? string.Empty).Trim();
					// the graphics engine expects newlines as '\u0001'.
					stampText = stampText.Replace("\t", " "); // remove tab
					// CRLF is replaced before lone LF and CR, so one Windows line break becomes a
					// single separator rather than two.
					stampText = stampText.Replace("\r\n", "\u0001");
					stampText = stampText.Replace("\n", "\u0001");
					stampText = stampText.Replace("\r", "\u0001");
					// An image path that is blank or names no existing file is dropped, so a
					// missing image file leaves a text-only stamp or no stamp at all.
					string stampImage = string.IsNullOrWhiteSpace(stampSetting.ImagePath) ? string.Empty : (File.Exists(stampSetting.ImagePath) ? stampSetting.ImagePath : string.Empty);
					// The text angle is the negated total angle, normalized by NormalizeAngle.
					double textAngle = LantavoNewToolsPortable.NormalizeAngle(-angle);
					var colorQuad = new LantavoColorQuad(stampSetting.TextFontColor);
					colorQuad.FixIfWhite();
					// Checked again after cleaning, because trimming may empty the text and the
					// image may have been dropped.
					if (!String.IsNullOrEmpty(stampText) || !String.IsNullOrEmpty(stampImage)) {
						string textPlacementDistance = string.Empty;
						// Spacing is vertical for the image-over and text-over placements,
						// horizontal for side-by-side placements, and both offsets for
						// TextAboveImage; each is scaled like the stamp size.
						switch (stampSetting.TextImagePlacement) {
							case LantavoTextImagePlacement.TextOverImage:
							case LantavoTextImagePlacement.ImageUpText:
								textPlacementDistance = LantavoGraphicsEngineParameterCreator.CreateParameterString(
									"distance_mm",
									stampSetting.TextImageVerticalSpacing * sizeFactor);
								break;
							case LantavoTextImagePlacement.TextLeftImage:
							case LantavoTextImagePlacement.TextRightImage:
								textPlacementDistance = LantavoGraphicsEngineParameterCreator.CreateParameterString(
									"distance_mm",
									stampSetting.TextImageHorizontalSpacing * sizeFactor);
								break;
							case LantavoTextImagePlacement.TextAboveImage:
								textPlacementDistance =
									LantavoGraphicsEngineParameterCreator.CreateParameterString(
										"text_ofs_x_mm",
										stampSetting.TextImageHorizontalSpacing * sizeFactor) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
											"text_ofs_y_mm",
											stampSetting.TextImageVerticalSpacing * sizeFactor);
								break;
						}
						// The label border is a twentieth of the scaled text height, so 10 mm text
						// gives 0.5 mm. The extra offset is added only when given, and the page
						// border uses the rotation-remapped sides times the border factor.
						imageRelToTextParm = LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
							"ng_label",
							LantavoGraphicsEngineParameterCreator.CreateParameterString("text", stampText) +
							LantavoGraphicsEngineParameterCreator.CreateParameterString("text_auto_cut", true) +
							LantavoGraphicsEngineParameterCreator.CreateParameterGroup("text_opt",
							LantavoGraphicsEngineParameterCreator.CreateParameterString("line_break", 1) +
							LantavoGraphicsEngineParameterCreator.CreateParameterString("max_text_len", 100) +
							LantavoGraphicsEngineParameterCreator.CreateParameterString("use_char_height", true) +
							LantavoGraphicsEngineParameterCreator.CreateParameterString("render_size_limit", MaximumTextRenderSize) +
							LantavoGraphicsEngineParameterCreator.CreateParameterString("style", fontStyle) +
							LantavoGraphicsEngineParameterCreator.CreateParameterString("font", fontFamily) +
							LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
								"color",
								LantavoGraphicsEngineParameterCreator.CreateParameterString("r", (Int32)colorQuad.Value0) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("g", (Int32)colorQuad.Value1) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("b", (Int32)colorQuad.Value2)) +
							parmStipple) +
							LantavoGraphicsEngineParameterCreator.CreateParameterString("angle", textAngle) +
							LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
								"rotate_opt",
								LantavoGraphicsEngineParameterCreator.CreateParameterString("smooth", true)) +
							LantavoGraphicsEngineParameterCreator.CreateParameterString("rotate_transparent", rotatorMergeSimple) +
							textPlacementDistance +
							LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
								"image_rel_to_text",
								LantavoGraphicsEngineParameterCreator.CreateParameterString("x", textImagePlacementAlignX) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("y", textImagePlacementAlignY)) +
							LantavoGraphicsEngineParameterCreator.CreateParameterString("n_image", stampImage) +
							LantavoGraphicsEngineParameterCreator.CreateParameterString("image_width_mm", stampSetting.ImageWidth * sizeFactor) +
							LantavoGraphicsEngineParameterCreator.CreateParameterString("image_height_mm", stampSetting.ImageHeight * sizeFactor) +
							LantavoGraphicsEngineParameterCreator.CreateParameterString("image_anisotropic", true) +
							LantavoGraphicsEngineParameterCreator.CreateParameterString("text_height_mm", stampSetting.TextFontHeight * sizeFactor) +
							LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
								"lbl_border_mm",
								LantavoGraphicsEngineParameterCreator.CreateParameterString("all", (stampSetting.TextFontHeight * sizeFactor) / 20.0)) +
							LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
								"rel_placement",
								LantavoGraphicsEngineParameterCreator.CreateParameterString("x", rel_x) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("y", rel_y)) +
							(stampExtraOffset != null ? LantavoGraphicsEngineParameterCreator.CreateParameterString(
								"extra_ofs_x_mm", stampExtraOffset.Width) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
									"extra_ofs_y_mm", stampExtraOffset.Height) : string.Empty) +
							//Gap between text/image stamping and page borders.
							LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
								"border_mm",
								LantavoGraphicsEngineParameterCreator.CreateParameterString("l", leftFactor * borderFactor) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("t", topFactor * borderFactor) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("r", rightFactor * borderFactor) +
								LantavoGraphicsEngineParameterCreator.CreateParameterString("b", bottomFactor * borderFactor)) +
							LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
								"compose_entry_opt",
								LantavoGraphicsEngineParameterCreator.CreateParameterString("method", gffMergingModeValue)) +
							LantavoGraphicsEngineParameterCreator.CreateParameterString("alpha", opacity));
					}
				}
			}
			// Returns an empty string when no stamp was built.
			return AddFilterSetupLine(imageRelToTextParm);
		}

		/// <summary>
		/// Gets the setup for filter chains.
		/// </summary>
		/// <param name="filterChain">The filter chain.</param>
		/// <param name="colorSpace">The color space.</param>
		/// <returns>a graphics engine setup for filter chains</returns>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEngineSetupFilterChain(LantavoFilterChain filterChain, LantavoFilterChainColorSpace colorSpace) {
			// Black/white stays black/white for the monochrome step in this overload.
			return GetGraphicsEngineSetupFilterChain(filterChain, colorSpace, false);
		}

		/// <summary>
		/// Gets the setup for filter chains.
		/// </summary>
		/// <param name="filterChain">The filter chain.</param>
		/// <param name="colorSpace">The color space.</param>
		/// <param name="overwriteBlackWhiteByGray">if set to <c>true</c> for black/white color mode, gray color filters are used for the monochrome step.</param>
		/// <returns>a graphics engine setup for filter chains</returns>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEngineSetupFilterChain(LantavoFilterChain filterChain, LantavoFilterChainColorSpace colorSpace, bool overwriteBlackWhiteByGray) {
			// Builds all filter steps in a fixed order, each non-empty step on its own line:
			// black/white point (merged with snap grey when saturation is kept, otherwise as two
			// steps), gamma, sharpen/smooth, Lab adjust, color exchange, auto threshold, snap to
			// black/white and finally monochrome modification. A null chain yields an empty
			// string.
			string parameterString = String.Empty;
			if (filterChain != null) {
				// With KeepSaturation, the snap-grey filter is handed to the RGB black/white point
				// so that both land in one shsm_jane group; otherwise the black/white point and
				// snap grey become separate lines.
				if (filterChain.BlackWhitePoint.KeepSaturation) {
					parameterString += AddFilterSetupLine(
						GetGraphicsEngineSetupFilter(filterChain.BlackWhitePoint, filterChain.GreyCorrection, filterChain.GammaAdjust, filterChain.SnapGrey, colorSpace));
				}
				else {
					parameterString +=
						AddFilterSetupLine(GetGraphicsEngineSetupFilter(filterChain.BlackWhitePoint, filterChain.GreyCorrection, filterChain.GammaAdjust, null, colorSpace)) +
						AddFilterSetupLine(GetGraphicsEngineSetupFilter(filterChain.SnapGrey, colorSpace, null));
				}

				LantavoFilterChainColorSpace usedColorSpace;
				// Drawing black/white as grey changes only the monochrome step's color space;
				// every other step still receives the color space passed in.
				if ((colorSpace == LantavoFilterChainColorSpace.BlackWhite) && overwriteBlackWhiteByGray) {
					usedColorSpace = LantavoFilterChainColorSpace.Grey;
				}
				else {
					usedColorSpace = colorSpace;
				}

				// The final monochrome step is appended without AddFilterSetupLine, so its text
				// gets no trimming and no newline of its own.
				parameterString +=
					AddFilterSetupLine(GetGraphicsEngineSetupFilterRgbGrayAdjust(filterChain.GammaAdjust, colorSpace)) +
					AddFilterSetupLine(GetGraphicsEngineSetupFilter(filterChain.SharpSmooth, colorSpace)) +
					AddFilterSetupLine(GetGraphicsEngineSetupFilterLabAdjust(filterChain.GammaAdjust, colorSpace)) +
					AddFilterSetupLine(GetGraphicsEngineSetupFilter(filterChain.ColorExchange, colorSpace)) +
					AddFilterSetupLine(GetGraphicsEngineSetupFilter(filterChain.AutoThreshold, colorSpace)) +
					AddFilterSetupLine(GetGraphicsEngineSetupFilter(filterChain.SnapBlackWhite, colorSpace)) +
					GetGraphicsEngineSetupFilter(filterChain.ModifyMonochrome, usedColorSpace);
			}
			// The complete setup is traced, flattened to one line, for debugging.
			LantavoTracer.TraceDebug("GetGraphicsEngineSetupFilterChain: {0}", LantavoNewToolsPortable.FlatLine(parameterString));

			return parameterString;
		}

		/// <summary>
		/// Gets the setup for conversion from a printquality setting to a gff command file.
		/// </summary>
		/// <param name="printQualitySetting">The print quality setting.</param>
		/// <returns>
		/// a setup string for printquality setting and gffcommands
		/// </returns>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEngineSetupPrintQualitySetting(LantavoPrintQualitySetting printQualitySetting) {
			return GetGraphicsEngineSetupPrintQualitySetting(printQualitySetting, false);
		}

		/// <summary>
		/// Gets the setup for conversion from a printquality setting to a gff command file.
		/// </summary>
		/// <param name="printQualitySetting">The print quality setting.</param>
		/// <param name="overwriteBlackWhiteByGray">if true overwrite BW images by gray color.</param>
		/// <returns>
		/// a setup string for printquality setting and gffcommands
		/// </returns>
		[LantavoTraceEntryExit]
		public static string GetGraphicsEngineSetupPrintQualitySetting(LantavoPrintQualitySetting printQualitySetting, bool overwriteBlackWhiteByGray) {
			// Prefixes the filter chain for the print color mode with a fixed bit-depth config.
			// Black/white uses 1 bit, or 8 when drawn as grey; grey uses 8; RGB chooses CMYK, RGB
			// or Lab output by the color management space. Other combinations, including a color
			// management space of None, give an empty string.
			if (printQualitySetting == null) {
				throw new ArgumentNullException("printQualitySetting");
			}
			switch (printQualitySetting.ColorMode) {
				case LantavoColorMode.BlackWhite:
					if (overwriteBlackWhiteByGray) {
						return "/config=(/bits=8 /planes=1) " +
							GetGraphicsEngineSetupFilterChain(printQualitySetting.FilterChainBlack, LantavoFilterChainColorSpace.BlackWhite, overwriteBlackWhiteByGray);
					}
					return "/config=(/bits=1 /planes=1) " +
						GetGraphicsEngineSetupFilterChain(printQualitySetting.FilterChainBlack, LantavoFilterChainColorSpace.BlackWhite);

				case LantavoColorMode.Gray:
					return "/config=(/bits=8 /planes=1) " +
						GetGraphicsEngineSetupFilterChain(printQualitySetting.FilterChainGray, LantavoFilterChainColorSpace.Grey);

				case LantavoColorMode.Rgb:
					switch (printQualitySetting.ColorManagementColorSpace) {
						case LantavoColorManagementColorSpace.Cmyk:
						case LantavoColorManagementColorSpace.CmykGray:
							return "/color_space=output=cmyk " +
								GetGraphicsEngineSetupFilterChain(printQualitySetting.FilterChainCmyk, LantavoFilterChainColorSpace.Cmyk);

						case LantavoColorManagementColorSpace.Rgb:
							return "/color_space=output=rgb /config=(/bits=24 /planes=1) " +
								GetGraphicsEngineSetupFilterChain(printQualitySetting.FilterChainRgb, LantavoFilterChainColorSpace.Rgb);

						case LantavoColorManagementColorSpace.Lab:
							return "/color_space=output=labu /config=(/bits=24 /planes=1) " +
								GetGraphicsEngineSetupFilterChain(printQualitySetting.FilterChainLab, LantavoFilterChainColorSpace.Lab);

						default:
							return string.Empty;
					}
			}
			return string.Empty;
		}

		private static string GetIccParameterGamutWarning() {
			string gamutWarningParameter;
			// Enhanced checking writes check_gamut_ex with grey-out, a fixed limit of 12 and a
			// margin of 2; the plain form writes check_gamut. Both forms set the gamut check color
			// to red 255, 0, 0.
			if (UseCheckGamut2) {
				gamutWarningParameter = LantavoGraphicsEngineParameterCreator.CreateParameterString("check_gamut_ex") + LantavoGraphicsEngineParameterCreator.CreateParameterString(
					"check_gamut_greyout",
					true) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
						"gamut_limit",
						12) + LantavoGraphicsEngineParameterCreator.CreateParameterString(
							"gamut_margin",
							2);
			}
			else {
				gamutWarningParameter = LantavoGraphicsEngineParameterCreator.CreateParameterString("check_gamut", true);
			}
			gamutWarningParameter += LantavoGraphicsEngineParameterCreator.CreateParameterGroup(
						"check_gamut_color",
						LantavoGraphicsEngineParameterCreator.CreateParameterString(
							"r",
							"255") + LantavoGraphicsEngineParameterCreator.CreateParameterString(
								"g",
								"0") + LantavoGraphicsEngineParameterCreator.CreateParameterString(
									"b",
									"0"));
			return gamutWarningParameter;
		}

		/// <summary>
		/// Trims a step and ends it with a newline. Null, empty or whitespace-only input gives an
		/// empty string, so an unused step adds no blank line.
		/// </summary>
		private static string AddFilterSetupLine(string filterSetupString) {
			if (!string.IsNullOrWhiteSpace(filterSetupString)) {
				return filterSetupString.Trim() + Environment.NewLine;
			}
			return string.Empty;
		}

		/// <summary>
		/// Converts a color quad's first three values to an RGB color. An invalid result is
		/// replaced by the default object itself rather than a copy, and a null quad or default
		/// gives null.
		/// </summary>
		private static LantavoRgbColorValue CreateRgbColorValueFromColorQuad(LantavoColorQuad colorQuad, LantavoRgbColorValue defaultRgbColorValue) {
			if (colorQuad != null && defaultRgbColorValue != null) {
				LantavoRgbColorValue colorValue = new LantavoRgbColorValue(colorQuad.Value0, colorQuad.Value1, colorQuad.Value2);
				if (!colorValue.IsValid()) {
					colorValue = defaultRgbColorValue;
				}
				return colorValue;
			}
			return null;
		}
	}
}
