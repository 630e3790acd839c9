namespace De.Lantavo.Client.Common.Controllers
{
    using System.ComponentModel;
    using De.DorraRo;

    /// <summary>
    /// Base of all controllers: property change notification and the initialized state.
    /// </summary>
    public abstract class LantavoControllerBase : ILantavoControllerBase
    {
        private bool _isInitialized;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoControllerBase"/> class.
        /// </summary>
        /// <param name="isInitialized">Whether the controller counts as initialized from the start.</param>
        protected LantavoControllerBase(bool isInitialized)
        {
            this._isInitialized = isInitialized;
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <inheritdoc />
        public bool IsInitialized
        {
            get
            {
                return this._isInitialized;
            }

            protected set
            {
                if (this._isInitialized != value)
                {
                    this._isInitialized = value;
                    this.OnPropertyChanged(nameof(this.IsInitialized));
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
