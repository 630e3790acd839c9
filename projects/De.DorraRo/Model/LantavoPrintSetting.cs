namespace De.DorraRo.Model
{
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// Job-wide print options: how print objects are nested and the longest print (mm) the nester may build.
    /// </summary>
    [DataContract]
    public class LantavoPrintSetting : INotifyPropertyChanged
    {
        private LantavoNestMode _nestingMode;
        private double _maximumHeight;

        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember]
        public LantavoNestMode NestingMode
        {
            get { return _nestingMode; }
            set
            {
                if (_nestingMode == value) return;
                _nestingMode = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.NestingMode)));
            }
        }

        [DataMember]
        public double MaximumHeight
        {
            get { return _maximumHeight; }
            set
            {
                if (_maximumHeight == value) return;
                _maximumHeight = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.MaximumHeight)));
            }
        }

        public LantavoPrintSetting DeepClone()
        {
            return LantavoDataContractCloner.Clone(this);
        }
    }
}
