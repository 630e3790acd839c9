using System;
using System.Threading;
using System.Threading.Tasks;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using GalaSoft.MvvmLight.Messaging;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Base of the preview of the selected job area: it takes the area the views of its job type send, and reads
    /// the settings the preview is drawn with from it.
    /// </summary>
    public abstract class LantavoAreaPreviewViewModelBase : LantavoControlViewModel
    {
        /// <summary>
        /// Milliseconds to wait after a change of a unitary value before the settings are read again.
        /// </summary>
        protected const int DELAY_AFTER_UNITARY_PROPERTY_CHANGED = 200;

        private LantavoJobArea selectedJobArea;
        private LantavoPrintQualitySetting currentPrintQualitySetting;
        private LantavoScanQualitySetting currentScanQualitySetting;
        private LantavoStampSetting currentStampSetting;
        private LantavoHpglSetting currentHpglSetting;
        private LantavoPsSetting currentPsSetting;
        private LantavoRotation currentRotation;
        private string currentScannerIcc;
        private string currentPrinterIcc;
        private int delayedSendCount;

        /// <summary>
        /// Initializes the view model with the controllers it works with.
        /// </summary>
        protected LantavoAreaPreviewViewModelBase(ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController, ILantavoTargetController targetController)
            : base()
        {
            this.ClientSettingController = clientSettingController;
            this.TargetController = targetController;
            Messenger.Default.Register<LantavoAreaPreviewMessageObject>(this, this.HandleAreaPreviewMessage);
        }

        /// <summary>
        /// Gets the client setting controller.
        /// </summary>
        public ILantavoClientSettingController<LantavoWpfClientSettingBase> ClientSettingController { get; private set; }

        /// <summary>
        /// Gets the target controller.
        /// </summary>
        public ILantavoTargetController TargetController { get; private set; }

        /// <summary>
        /// Gets or sets the job types whose areas the preview shows.
        /// </summary>
        public LantavoJobTypes JobType { get; protected set; }

        /// <summary>
        /// Gets or sets the shown job area, or null.
        /// </summary>
        public LantavoJobArea SelectedJobArea
        {
            get
            {
                return this.selectedJobArea;
            }

            set
            {
                if (!ReferenceEquals(this.selectedJobArea, value))
                {
                    if (this.selectedJobArea != null)
                    {
                        this.UnregisterSelectedJobArea(this.selectedJobArea);
                    }

                    this.selectedJobArea = value;
                    if (value != null)
                    {
                        this.RegisterSelectedJobArea(value);
                    }

                    this.RaisePropertyChanged(nameof(this.SelectedJobArea));
                    this.UpdateSettingObjects();
                }
            }
        }

        /// <summary>
        /// Gets or sets the print quality setting the preview is drawn with.
        /// </summary>
        public LantavoPrintQualitySetting CurrentPrintQualitySetting
        {
            get { return this.currentPrintQualitySetting; }
            set { this.Set(nameof(this.CurrentPrintQualitySetting), ref this.currentPrintQualitySetting, value); }
        }

        /// <summary>
        /// Gets or sets the scan quality setting the preview is drawn with.
        /// </summary>
        public LantavoScanQualitySetting CurrentScanQualitySetting
        {
            get { return this.currentScanQualitySetting; }
            set { this.Set(nameof(this.CurrentScanQualitySetting), ref this.currentScanQualitySetting, value); }
        }

        /// <summary>
        /// Gets or sets the stamp drawn on the preview.
        /// </summary>
        public LantavoStampSetting CurrentStampSetting
        {
            get { return this.currentStampSetting; }
            set { this.Set(nameof(this.CurrentStampSetting), ref this.currentStampSetting, value); }
        }

        /// <summary>
        /// Gets or sets the HP-GL setting the preview is drawn with.
        /// </summary>
        public LantavoHpglSetting CurrentHpglSetting
        {
            get { return this.currentHpglSetting; }
            set { this.Set(nameof(this.CurrentHpglSetting), ref this.currentHpglSetting, value); }
        }

        /// <summary>
        /// Gets or sets the PostScript setting the preview is drawn with.
        /// </summary>
        public LantavoPsSetting CurrentPsSetting
        {
            get { return this.currentPsSetting; }
            set { this.Set(nameof(this.CurrentPsSetting), ref this.currentPsSetting, value); }
        }

        /// <summary>
        /// Gets or sets the rotation the preview is drawn with.
        /// </summary>
        public LantavoRotation CurrentRotation
        {
            get { return this.currentRotation; }
            set { this.Set(nameof(this.CurrentRotation), ref this.currentRotation, value); }
        }

        /// <summary>
        /// Gets or sets the ICC profile of the scanner, or null.
        /// </summary>
        public string CurrentScannerIcc
        {
            get { return this.currentScannerIcc; }
            set { this.Set(nameof(this.CurrentScannerIcc), ref this.currentScannerIcc, value); }
        }

        /// <summary>
        /// Gets or sets the ICC profile of the printer, media and print mode, or null.
        /// </summary>
        public string CurrentPrinterIcc
        {
            get { return this.currentPrinterIcc; }
            set { this.Set(nameof(this.CurrentPrinterIcc), ref this.currentPrinterIcc, value); }
        }

        /// <summary>
        /// Reads the settings the preview is drawn with from the shown job area.
        /// </summary>
        public virtual void UpdateSettingObjects()
        {
            var jobArea = this.SelectedJobArea;
            this.CurrentPrintQualitySetting = jobArea?.PrintQualitySetting;
            this.CurrentHpglSetting = jobArea?.HpglSetting;
            this.CurrentPsSetting = jobArea?.PsSetting;
            this.CurrentRotation = jobArea != null ? jobArea.UserRotation : default(LantavoRotation);
        }

        /// <summary>
        /// Stops taking the areas the views send.
        /// </summary>
        public override void Cleanup()
        {
            Messenger.Default.Unregister<LantavoAreaPreviewMessageObject>(this, this.HandleAreaPreviewMessage);
            this.SelectedJobArea = null;
            base.Cleanup();
        }

        /// <summary>
        /// Called when a job area becomes the shown one.
        /// </summary>
        protected virtual void RegisterSelectedJobArea(LantavoJobArea jobArea)
        {
        }

        /// <summary>
        /// Called when a job area stops being the shown one.
        /// </summary>
        protected virtual void UnregisterSelectedJobArea(LantavoJobArea jobArea)
        {
        }

        /// <summary>
        /// Runs the action after the delay unless it is asked for again meanwhile (only the last request runs).
        /// </summary>
        protected async Task SendWithDelay(Action action, int delayMilliseconds)
        {
            var count = Interlocked.Increment(ref this.delayedSendCount);
            await Task.Delay(delayMilliseconds);
            if (count == this.delayedSendCount)
            {
                action();
            }
        }

        private void HandleAreaPreviewMessage(LantavoAreaPreviewMessageObject messageObject)
        {
            try
            {
                if (messageObject != null && messageObject.JobType.HasAny(this.JobType))
                {
                    this.SelectedJobArea = messageObject.JobArea;
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }
    }
}
