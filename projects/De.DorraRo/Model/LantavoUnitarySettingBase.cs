using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A setting of several job areas edited as one: a value reads as the value all areas share (null where they
    /// differ), and writing a value writes it to every area.
    /// </summary>
    public abstract class LantavoUnitarySettingBase<TSetting> : INotifyPropertyChanged where TSetting : class
    {
        private readonly List<TSetting> _settings = new List<TSetting>();

        /// <summary>
        /// The settings of the areas that are edited.
        /// </summary>
        public IReadOnlyList<TSetting> Settings
        {
            get { return this._settings; }
        }

        /// <summary>
        /// Replaces the settings that are edited; every value may have changed.
        /// </summary>
        public void SetSettings(IEnumerable<TSetting> settings)
        {
            this._settings.Clear();
            if (settings != null)
                this._settings.AddRange(settings.Where(x => x != null));
            this.OnSettingsReplaced();
            this.OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Called when the edited settings were replaced, before the change is told.
        /// </summary>
        protected virtual void OnSettingsReplaced()
        {
        }

        protected TValue? Common<TValue>(Func<TSetting, TValue?> read) where TValue : struct
        {
            if (this._settings.Count == 0)
                return null;
            var first = read(this._settings[0]);
            return this._settings.Skip(1).All(x => Nullable.Equals(read(x), first)) ? first : null;
        }

        /// <summary>
        /// Writes a value to every setting; null (values that differ) writes nothing.
        /// </summary>
        protected void SetAll<TValue>(TValue? value, Action<TSetting, TValue> write, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) where TValue : struct
        {
            if (!value.HasValue)
                return;
            foreach (var setting in this._settings)
                write(setting, value.Value);
            this.OnPropertyChanged(propertyName);
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged
    }
}
