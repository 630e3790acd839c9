using System;
using De.DorraRo;
using De.DorraRo.Model;
using GalaSoft.MvvmLight.Messaging;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the editors of one filter chain (RGB, gray, black, Lab): they hold a copy of the chain being edited
    /// and ask the area preview for a picked rectangle when a colour picker is chosen.
    /// </summary>
    public abstract class LantavoFilterPresetAdministrationViewModelBase : LantavoControlViewModel
    {
        private LantavoFilterChain filterChain = new LantavoFilterChain();
        private LantavoColorPickerMode currentColorPickerMode = LantavoColorPickerMode.NoColorPicker;
        private Guid colorPickerRequestId = Guid.Empty;
        private bool previewAvailable;
        private bool controlIsEnabled = true;

        /// <summary>
        /// Initializes the editor with a neutral chain; it listens for the area preview's picker results.
        /// </summary>
        protected LantavoFilterPresetAdministrationViewModelBase()
        {
            Messenger.Default.Register<LantavoColorPickerResultMessageObject>(this, this.HandleColorPickerResult);
        }

        /// <summary>
        /// Raised when the user has picked a rectangle for the current colour picker.
        /// </summary>
        public event EventHandler<LantavoColorPickerEventArgs> ColorPickerRequested;

        /// <summary>
        /// Gets or sets the edited filter chain (a copy; the owner writes it back with <see cref="CopyDataFromViewModelToItem"/>).
        /// </summary>
        public LantavoFilterChain FilterChain
        {
            get
            {
                return this.filterChain;
            }

            set
            {
                this.filterChain = (value ?? new LantavoFilterChain()).CreateFilters();
                this.RaisePropertyChanged(nameof(this.FilterChain));
            }
        }

        /// <summary>
        /// Gets or sets the running colour picker; choosing one asks the area preview for a rectangle, choosing
        /// none again switches it off.
        /// </summary>
        public LantavoColorPickerMode CurrentColorPickerMode
        {
            get
            {
                return this.currentColorPickerMode;
            }

            set
            {
                if (this.currentColorPickerMode != value)
                {
                    var running = this.currentColorPickerMode;
                    this.currentColorPickerMode = value;
                    this.RaisePropertyChanged(nameof(this.CurrentColorPickerMode));
                    this.colorPickerRequestId = value == LantavoColorPickerMode.NoColorPicker ? Guid.Empty : Guid.NewGuid();
                    Messenger.Default.Send(new LantavoColorPickerRequestMessageObject(value == LantavoColorPickerMode.NoColorPicker ? running : value, this.colorPickerRequestId));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether a preview is there to pick from.
        /// </summary>
        public bool PreviewAvailable
        {
            get
            {
                return this.previewAvailable;
            }

            set
            {
                if (this.previewAvailable != value)
                {
                    this.previewAvailable = value;
                    this.RaisePropertyChanged(nameof(this.PreviewAvailable));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the editor's controls can be changed.
        /// </summary>
        public bool ControlIsEnabled
        {
            get
            {
                return this.controlIsEnabled;
            }

            set
            {
                if (this.controlIsEnabled != value)
                {
                    this.controlIsEnabled = value;
                    this.RaisePropertyChanged(nameof(this.ControlIsEnabled));
                }
            }
        }

        /// <summary>
        /// Takes a copy of the given chain as the edited values.
        /// </summary>
        public void CopyDataFromItemToViewModel(LantavoFilterChain item)
        {
            this.FilterChain = LantavoNewTools.DeepClone(item);
        }

        /// <summary>
        /// Writes a copy of the edited filters into the given chain (its id stays).
        /// </summary>
        public void CopyDataFromViewModelToItem(LantavoFilterChain item)
        {
            var copy = LantavoNewTools.DeepClone(this.FilterChain);
            item.BlackWhitePoint = copy.BlackWhitePoint;
            item.GreyCorrection = copy.GreyCorrection;
            item.GammaAdjust = copy.GammaAdjust;
            item.SnapGrey = copy.SnapGrey;
            item.SharpSmooth = copy.SharpSmooth;
            item.ColorExchange = copy.ColorExchange;
            item.AutoThreshold = copy.AutoThreshold;
            item.SnapBlackWhite = copy.SnapBlackWhite;
            item.ModifyMonochrome = copy.ModifyMonochrome;
        }

        /// <summary>
        /// Stops listening for picker results.
        /// </summary>
        public override void Cleanup()
        {
            Messenger.Default.Unregister<LantavoColorPickerResultMessageObject>(this, this.HandleColorPickerResult);
            base.Cleanup();
        }

        private void HandleColorPickerResult(LantavoColorPickerResultMessageObject messageObject)
        {
            try
            {
                if (messageObject == null || messageObject.RequestId == Guid.Empty || messageObject.RequestId != this.colorPickerRequestId)
                {
                    return;
                }

                this.colorPickerRequestId = Guid.Empty;
                this.currentColorPickerMode = LantavoColorPickerMode.NoColorPicker;
                this.RaisePropertyChanged(nameof(this.CurrentColorPickerMode));
                if (messageObject.Rectangle != null)
                {
                    this.ColorPickerRequested?.Invoke(this, new LantavoColorPickerEventArgs(messageObject.Mode, messageObject.Rectangle));
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }
    }
}
