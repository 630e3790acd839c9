using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;

namespace De.Lantavo.Client.XamlTools.ViewHelpers
{
    /// <summary>
    /// A preset (or value) offered in a list with a check mark; it is checked when it equals the value in use.
    /// </summary>
    public class LantavoCheckablePreset<T> : ObservableObject
    {
        private bool isChecked;

        /// <summary>
        /// Initializes the entry with its value; it is checked when the value equals the value in use.
        /// </summary>
        public LantavoCheckablePreset(T value, T currentValue)
        {
            this.Value = value;
            this.AdjustIsChecked(currentValue);
        }

        /// <summary>
        /// Gets the offered value.
        /// </summary>
        public T Value { get; private set; }

        /// <summary>
        /// Gets or sets whether the value is the one in use.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return this.isChecked;
            }

            set
            {
                this.Set(nameof(this.IsChecked), ref this.isChecked, value);
            }
        }
    

        /// <summary>
        /// Checks the entry when its value equals the value in use, else unchecks it.
        /// </summary>
        public void AdjustIsChecked(T currentValue)
        {
            this.IsChecked = currentValue != null && EqualityComparer<T>.Default.Equals(this.Value, currentValue);
        }
    }
}
