using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using De.DorraRo.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// A roll size the host printer offers for a feeder type, and whether it is available for
    /// the current media.
    /// </summary>
    public class LantavoRollSizeInfoHelper : INotifyPropertyChanged
    {
        private LantavoFeederType _feederType;
        private int _feederMediaSizeId;
        private bool _isSelected;
        private double _width;
        private double _height;
        private string _displayName;

        /// <summary>
        /// An entry without a size, e.g. the automatic choice of the roll.
        /// </summary>
        public LantavoRollSizeInfoHelper(LantavoFeederType feederType, string displayName)
            : this(feederType, -1, false, 0d, 0d, displayName)
        {
        }

        public LantavoRollSizeInfoHelper(LantavoFeederType feederType, int feederMediaSizeId, bool isSelected, double width, double height, string displayName)
        {
            this._feederType = feederType;
            this._feederMediaSizeId = feederMediaSizeId;
            this._isSelected = isSelected;
            this._width = width;
            this._height = height;
            this._displayName = displayName;
        }

        public LantavoFeederType FeederType
        {
            get { return this._feederType; }
            set { this.SetField(ref this._feederType, value); }
        }

        /// <summary>
        /// The id of the media size at the feeder; -1 for an entry without a size.
        /// </summary>
        public int FeederMediaSizeId
        {
            get { return this._feederMediaSizeId; }
            set { this.SetField(ref this._feederMediaSizeId, value); }
        }

        /// <summary>
        /// True when the size is available for the current media.
        /// </summary>
        public bool IsSelected
        {
            get { return this._isSelected; }
            set { this.SetField(ref this._isSelected, value); }
        }

        public double Width
        {
            get { return this._width; }
            set { this.SetField(ref this._width, value); }
        }

        public double Height
        {
            get { return this._height; }
            set { this.SetField(ref this._height, value); }
        }

        public string DisplayName
        {
            get { return this._displayName; }
            set { this.SetField(ref this._displayName, value); }
        }

        /// <summary>
        /// Takes over all values of the other entry.
        /// </summary>
        public void CopyContentFrom(LantavoRollSizeInfoHelper other)
        {
            if (other == null)
                return;
            this.FeederType = other.FeederType;
            this.FeederMediaSizeId = other.FeederMediaSizeId;
            this.IsSelected = other.IsSelected;
            this.Width = other.Width;
            this.Height = other.Height;
            this.DisplayName = other.DisplayName;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
