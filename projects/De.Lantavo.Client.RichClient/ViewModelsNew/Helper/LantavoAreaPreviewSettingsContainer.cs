using System.ComponentModel;
using De.DorraRo;
using De.DorraRo.Model;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace De.Lantavo.Client.RichClient.ViewModelsNew.Helper
{
    /// <summary>
    /// Represents a container class, that holds some local settings for the area preview.
    /// </summary>
    public class LantavoAreaPreviewSettingsContainer : INotifyPropertyChanged
    {
        #region Public Properties

        /// <summary>
        /// Gets/Sets an ShowAoi.
        /// The backing field and change event of ShowAoi.
        /// </summary>
        public const string ShowAoiPropertyName = "ShowAoi";
        /// <summary>
        /// Each setter raises only on an actual change. The view model writes back every value it
        /// receives, and this guard stops that round trip from repeating.
        /// </summary>
        private bool _showAoi;
        public bool ShowAoi
        {
            get
            {
                return _showAoi;
            }

            set
            {
                if (_showAoi != value)
                {
                    _showAoi = value;
                    OnPropertyChanged(ShowAoiPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets/Sets an ShowAoiIsEnabled.
        /// The backing field and change event of ShowAoiIsEnabled.
        /// </summary>
        public const string ShowAoiIsEnabledPropertyName = "ShowAoiIsEnabled";
        /// <summary>
        /// This name has to match the "ShowAoiIsEnabled" literal the view model switches on.
        /// </summary>
        private bool _showAoiIsEnabled;
        public bool ShowAoiIsEnabled
        {
            get
            {
                return _showAoiIsEnabled;
            }

            set
            {
                if (_showAoiIsEnabled != value)
                {
                    _showAoiIsEnabled = value;
                    OnPropertyChanged(ShowAoiIsEnabledPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets/Sets an AoiOffsetX.
        /// The backing field and change event of AoiOffsetX.
        /// </summary>
        public const string AoiOffsetXPropertyName = "AoiOffsetX";
        private double _aoiOffsetX;
        public double AoiOffsetX
        {
            get
            {
                return _aoiOffsetX;
            }

            set
            {
                if (_aoiOffsetX != value)
                {
                    _aoiOffsetX = value;
                    OnPropertyChanged(AoiOffsetXPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets/Sets an AoiOffsetY.
        /// The backing field and change event of AoiOffsetY.
        /// </summary>
        public const string AoiOffsetYPropertyName = "AoiOffsetY";
        private double _aoiOffsetY;
        public double AoiOffsetY
        {
            get
            {
                return _aoiOffsetY;
            }

            set
            {
                if (_aoiOffsetY != value)
                {
                    _aoiOffsetY = value;
                    OnPropertyChanged(AoiOffsetYPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets/Sets an AoiHeight.
        /// The backing field and change event of AoiHeight.
        /// </summary>
        public const string AoiHeightPropertyName = "AoiHeight";
        /// <summary>
        /// Width and height default to 0 here but to 1.0 in the view model. They only agree after
        /// the view model pushes its values.
        /// </summary>
        private double _aoiHeight;
        public double AoiHeight
        {
            get
            {
                return _aoiHeight;
            }

            set
            {
                if (_aoiHeight != value)
                {
                    _aoiHeight = value;
                    OnPropertyChanged(AoiHeightPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets/Sets an AoiWidth.
        /// The backing field and change event of AoiWidth.
        /// </summary>
        public const string AoiWidthPropertyName = "AoiWidth";
        private double _aoiWidth;
        public double AoiWidth
        {
            get
            {
                return _aoiWidth;
            }

            set
            {
                if (_aoiWidth != value)
                {
                    _aoiWidth = value;
                    OnPropertyChanged(AoiWidthPropertyName);
                }
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoAreaPreviewSettingsContainer"/> class.
        /// </summary>
        public LantavoAreaPreviewSettingsContainer()
        {
            // Attaching this handler means PropertyChanged is never null after construction.
            PropertyChanged += LantavoAreaPreviewSettingsContainer_PropertyChanged;
        }       

        void LantavoAreaPreviewSettingsContainer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }


        /// <summary>
        /// The event, that is raised if a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Helps raising the property changed event.
        /// </summary>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            LantavoNewToolsPortable.Raise(PropertyChanged, this, e);
        }

        /// <summary>
        /// Helps raising the property changed event.
        /// </summary>
        /// <param name="propertyName">
        /// The name of the changed property
        /// </param>
        protected void OnPropertyChanged(string propertyName)
        {
            LantavoNewToolsPortable.Raise(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Represents the answer message for the request of the area preview settings container object.
    /// </summary>
    public class LantavoAreaPreviewSettingsContainerMessageObject
    {
        #region Public Properties

        /// <summary>
        /// Gets the container.
        /// </summary>
        public LantavoAreaPreviewSettingsContainer Container { get; private set; }

        /// <summary>
        /// Gets the job type.
        /// This information is required for the receiver to check, if the answer is for himself.
        /// </summary>
        public LantavoJobTypes JobType { get; private set; }

        #endregion
        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoAreaPreviewSettingsContainerMessageObject"/> class.
        /// </summary>
        /// <param name="container">
        /// The container.
        /// </param>
        /// <param name="jobType">
        /// The job type.
        /// </param>
        public LantavoAreaPreviewSettingsContainerMessageObject(LantavoAreaPreviewSettingsContainer container, LantavoJobTypes jobType)
        {
            // The container is stored by reference. Setting its properties on the receiving side
            // raises the events that the owning view model listens to.
            Container = container;
            // This is the sender's JobType, which receivers use to filter answers.
            JobType = jobType;
        }

        #endregion
    }

    /// <summary>
    /// Represents the request message, to request the area preview container from the area preview view model.
    /// </summary>
    public class LantavoRequestAreaPreviewSettingsContainerMessageObject
    {
        /// <summary>
        /// Gets the jobType for which the area preview settings container is requested.
        /// This information is required for the receiver to check, if the answer is for himself.
        /// </summary>
        public LantavoJobTypes JobType { get; private set; }

        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoRequestAreaPreviewSettingsContainerMessageObject"/> class.
        /// </summary>
        /// <param name="jobType">
        /// The job type.
        /// </param>
        public LantavoRequestAreaPreviewSettingsContainerMessageObject(LantavoJobTypes jobType)
        {
            // The receiving view model compares this against its own JobType with HasAny. A value
            // with several flags can therefore be answered by more than one view model.
            JobType = jobType;
        }

        #endregion
    }
}
