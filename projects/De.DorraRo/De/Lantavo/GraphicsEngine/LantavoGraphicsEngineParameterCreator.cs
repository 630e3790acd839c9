using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace De.Lantavo.GraphicsEngine {
	/// <summary>
	/// Writes the tokens of a graphics engine setup string: a flag "/name ", a value "/name=value "
	/// and a group "/name=(inner) ". Numbers use the invariant culture, booleans are Y or N, and a
	/// text that is empty or holds blanks or brackets is put in double quotes.
	/// </summary>
	public static class LantavoGraphicsEngineParameterCreator {
		public static string CreateParameterString(string name) {
			CheckName(name);
			return "/" + name + " ";
		}

		public static string CreateParameterString(string name, string value) {
			CheckName(name);
			return "/" + name + "=" + QuoteIfNeeded(value ?? string.Empty) + " ";
		}

		public static string CreateParameterString(string name, bool value) {
			return CreateParameterString(name, value ? "Y" : "N");
		}

		public static string CreateParameterString(string name, byte value) {
			return CreateParameterString(name, value.ToString(CultureInfo.InvariantCulture));
		}

		public static string CreateParameterString(string name, int value) {
			return CreateParameterString(name, value.ToString(CultureInfo.InvariantCulture));
		}

		public static string CreateParameterString(string name, long value) {
			return CreateParameterString(name, value.ToString(CultureInfo.InvariantCulture));
		}

		public static string CreateParameterString(string name, double value) {
			return CreateParameterString(name, value.ToString("0.######", CultureInfo.InvariantCulture));
		}

		public static string CreateParameterGroup(string name, string innerParameters) {
			CheckName(name);
			return "/" + name + "=(" + (innerParameters ?? string.Empty).Trim() + ") ";
		}

		/// <summary>
		/// Makes a setup text typed by a user one line: line breaks and tabs become blanks, runs of
		/// blanks one blank; the result ends with a blank unless it is empty.
		/// </summary>
		public static string NormalizeString(string setup) {
			if (string.IsNullOrWhiteSpace(setup)) {
				return string.Empty;
			}
			return Regex.Replace(setup, @"\s+", " ").Trim() + " ";
		}

		/// <summary>
		/// Doubles every percent sign, because the engine reads a percent sign as the start of a
		/// format.
		/// </summary>
		public static string MaskPercents(string value) {
			return (value ?? string.Empty).Replace("%", "%%");
		}

		private static string QuoteIfNeeded(string value) {
			if (value.Length > 0 && value[0] == '"') {
				return value;
			}
			if (value.Length == 0 || value.IndexOfAny(new[] { ' ', '\t', '\r', '\n', '(', ')' }) >= 0) {
				return "\"" + value + "\"";
			}
			return value;
		}

		private static void CheckName(string name) {
			if (string.IsNullOrEmpty(name)) {
				throw new ArgumentException("Empty name", "name");
			}
		}
	}
}
