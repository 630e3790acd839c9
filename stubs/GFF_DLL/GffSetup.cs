// Stand-in for the native GFF graphics engine (GFF_DLL), written from the setup strings of its managed wrapper.
namespace Gff
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// A parsed setup string: entries "/name=value", "/name=(group)" and "/flag", in order.
    /// </summary>
    public sealed class GffSetup
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public IEnumerable<KeyValuePair<string, object>> Entries => this._entries;

        public static GffSetup Parse(string text)
        {
            int position = 0;
            return Parse(text ?? string.Empty, ref position);
        }

        private static GffSetup Parse(string text, ref int i)
        {
            var setup = new GffSetup();
            while (i < text.Length)
            {
                char c = text[i];
                if (c == ')') { i++; break; }
                if (char.IsWhiteSpace(c) || c == '/') { i++; continue; }
                int start = i;
                while (i < text.Length && text[i] != '=' && text[i] != '/' && text[i] != ')' && !char.IsWhiteSpace(text[i])) i++;
                string name = text.Substring(start, i - start);
                object value = string.Empty;
                if (i < text.Length && text[i] == '=')
                {
                    i++;
                    if (i < text.Length && text[i] == '(')
                    {
                        i++;
                        value = Parse(text, ref i);
                    }
                    else if (i < text.Length && text[i] == '"')
                    {
                        int end = text.IndexOf('"', i + 1);
                        if (end < 0) end = text.Length;
                        value = text.Substring(i + 1, end - i - 1);
                        i = Math.Min(end + 1, text.Length);
                    }
                    else
                    {
                        var sb = new StringBuilder();
                        int depth = 0;
                        while (i < text.Length && (depth > 0 || (!char.IsWhiteSpace(text[i]) && text[i] != ')')))
                        {
                            if (text[i] == '(') depth++;
                            if (text[i] == ')') depth--;
                            sb.Append(text[i++]);
                        }
                        value = sb.ToString();
                    }
                }
                setup._entries.Add(new KeyValuePair<string, object>(name, value));
            }
            return setup;
        }

        public bool Has(string name) => this._entries.Any(e => e.Key == name);

        public GffSetup Group(string name) => this._entries.Where(e => e.Key == name).Select(e => e.Value).OfType<GffSetup>().FirstOrDefault();

        public IEnumerable<GffSetup> Groups(string name) => this._entries.Where(e => e.Key == name).Select(e => e.Value).OfType<GffSetup>();

        public string Value(string name) => this._entries.Where(e => e.Key == name).Select(e => e.Value).OfType<string>().FirstOrDefault();

        public double Number(string name, double defaultValue)
        {
            double result;
            var value = this.Value(name);
            return value != null && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }
    }
}
