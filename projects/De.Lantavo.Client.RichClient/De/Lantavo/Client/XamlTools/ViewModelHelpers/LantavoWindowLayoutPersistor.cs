using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using De.DorraRo;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.RichClient;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    /// <summary>
    /// Keeps a window's layout between runs: its bounds and state, the theme and the window's own values (by key) are
    /// read from a file beside the client setting when the window is loaded and written back when it closes.
    /// </summary>
    public class LantavoWindowLayoutPersistor : INotifyPropertyChanged
    {
        private readonly Window window;
        private readonly Dictionary<string, Tuple<Func<string>, Action<string>>> specialPersistableProperties;
        private string themeIdentifier;

        /// <summary>
        /// Initializes the persistor for a window and the values it keeps under their keys.
        /// </summary>
        public LantavoWindowLayoutPersistor(Window window, Dictionary<string, Tuple<Func<string>, Action<string>>> specialPersistableProperties)
        {
            if (window == null) throw new ArgumentNullException(nameof(window));
            this.window = window;
            this.specialPersistableProperties = specialPersistableProperties ?? new Dictionary<string, Tuple<Func<string>, Action<string>>>();
            this.window.Loaded += (sender, e) => this.LoadLayout();
            this.window.Closing += (sender, e) => this.SaveLayout();
        }

        /// <summary>
        /// Raised when a property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised after the layout was loaded, reset or saved.
        /// </summary>
        public event EventHandler<LantavoWindowLayoutPersistorOperationEventArgs> OperationExecuted;

        /// <summary>
        /// Gets or sets the identifier of the window's theme.
        /// </summary>
        public string ThemeIdentifier
        {
            get
            {
                return this.themeIdentifier;
            }

            set
            {
                if (this.themeIdentifier != value)
                {
                    this.themeIdentifier = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ThemeIdentifier)));
                }
            }
        }

        /// <summary>
        /// Gets the path of the layout file.
        /// </summary>
        public static string LayoutFilePath
        {
            get { return LantavoClientSetting.GetSettingFilePathSibling(".layout"); }
        }

        /// <summary>
        /// Returns the window to its first layout: the stored layout is deleted when asked, the window is shown normal.
        /// </summary>
        public void ResetLayout(bool deleteStoredLayout, LantavoUserInterfaceMode userInterfaceMode)
        {
            if (deleteStoredLayout && LayoutFilePath != null && File.Exists(LayoutFilePath))
            {
                File.Delete(LayoutFilePath);
            }

            this.window.WindowState = WindowState.Normal;
            LantavoTracer.TraceInfo("Window layout reset for user interface mode {0}.", userInterfaceMode);
            this.OperationExecuted?.Invoke(this, new LantavoWindowLayoutPersistorOperationEventArgs(true, true));
        }

        /// <summary>
        /// Reads the stored layout, if there is one, and applies it.
        /// </summary>
        public void LoadLayout()
        {
            try
            {
                var path = LayoutFilePath;
                if (path != null && File.Exists(path))
                {
                    var values = XElement.Load(path).Elements("Value").ToDictionary(x => (string)x.Attribute("Key"), x => x.Value);
                    string value;
                    if (values.TryGetValue("Bounds", out value))
                    {
                        var bounds = Rect.Parse(value);
                        this.window.Left = bounds.Left;
                        this.window.Top = bounds.Top;
                        this.window.Width = bounds.Width;
                        this.window.Height = bounds.Height;
                    }

                    if (values.TryGetValue("WindowState", out value))
                    {
                        this.window.WindowState = (WindowState)Enum.Parse(typeof(WindowState), value);
                    }

                    if (values.TryGetValue("Theme", out value))
                    {
                        this.ThemeIdentifier = value;
                    }

                    foreach (var property in this.specialPersistableProperties.Where(x => values.ContainsKey(x.Key)))
                    {
                        property.Value.Item2(values[property.Key]);
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            this.OperationExecuted?.Invoke(this, new LantavoWindowLayoutPersistorOperationEventArgs(true, false));
        }

        /// <summary>
        /// Writes the layout to its file.
        /// </summary>
        public void SaveLayout()
        {
            try
            {
                var path = LayoutFilePath;
                if (path != null)
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Bounds", this.window.RestoreBounds.ToString(CultureInfo.InvariantCulture) },
                        { "WindowState", this.window.WindowState.ToString() },
                        { "Theme", this.ThemeIdentifier ?? string.Empty },
                    };
                    foreach (var property in this.specialPersistableProperties)
                    {
                        values[property.Key] = property.Value.Item1() ?? string.Empty;
                    }

                    new XElement("Layout", values.Select(x => new XElement("Value", new XAttribute("Key", x.Key), x.Value))).Save(path);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }

            this.OperationExecuted?.Invoke(this, new LantavoWindowLayoutPersistorOperationEventArgs(false, false));
        }
    }
}
