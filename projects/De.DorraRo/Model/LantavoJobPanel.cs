namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// A piece of a job area that is printed as one sheet or roll section; its objects are the printed copies.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoJobPanel : LantavoJobDefinitionEntityBase, ILantavoEntityId, ILantavoEntityId<long>, ILantavoJobDefinitionEntity<LantavoJobPanel>, ILantavoDeepCloneWithoutParent<LantavoJobPanel>
    {
        private LantavoChildCollection<LantavoJobObject> _jobObjects;

        public LantavoJobPanel()
        {
            this.Id = LantavoIdGenerator.NewId64();
            this.Copies = 1;
            this.Rectangle = new LantavoRelativeRectangle(0, 0, 1, 1);
        }

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public virtual LantavoJobArea JobArea { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public int DisplayNumber { get; set; }

        [DataMember]
        public int Copies { get; set; }

        /// <summary>
        /// The part of the area this panel covers, in fractions of the area (0..1).
        /// </summary>
        [DataMember]
        public LantavoRelativeRectangle Rectangle { get; set; }

        /// <summary>
        /// The panel in mm on the scaled page (the area's effective rectangle cut by <see cref="Rectangle"/>).
        /// </summary>
        public LantavoMillimeterRectangle ScaledAbsoluteRectangle
        {
            get
            {
                var area = this.JobArea?.EffectiveAbsoluteRectangle ?? new LantavoMillimeterRectangle();
                return new LantavoMillimeterRectangle(
                    area.Left + this.Rectangle.Position.Left * area.Size.Width,
                    area.Top + this.Rectangle.Position.Top * area.Size.Height,
                    this.Rectangle.Size.Width * area.Size.Width,
                    this.Rectangle.Size.Height * area.Size.Height);
            }
        }

        /// <summary>
        /// <see cref="ScaledAbsoluteRectangle"/> as it leaves the printer: width and height swap under a quarter turn.
        /// </summary>
        public LantavoMillimeterRectangle ScaledAbsoluteOutputRectangle
        {
            get
            {
                var rectangle = this.ScaledAbsoluteRectangle;
                var rotation = this.JobArea?.EffectiveScalingPlacement?.OutputRotation ?? LantavoRotation.None;
                if (rotation == LantavoRotation.Rotate90 || rotation == LantavoRotation.Rotate270)
                {
                    rectangle.Size = new LantavoMillimeterSize(rectangle.Size.Height, rectangle.Size.Width);
                }

                return rectangle;
            }
        }

        /// <summary>
        /// False when the host printer setting leaves the panel unprinted: its output length exceeds the maximum image
        /// length and the setting skips such prints or disables them by the job status.
        /// </summary>
        public bool IsPrintable(LantavoHostPrinterSetting hostPrinterSetting)
        {
            if (hostPrinterSetting == null || hostPrinterSetting.MaximumImageLength <= 0
                || (hostPrinterSetting.MaximumImageLengthBehavior != LantavoMaximumImageLengthBehavior.SkipPrint
                    && hostPrinterSetting.MaximumImageLengthBehavior != LantavoMaximumImageLengthBehavior.DisableByJobStatus))
            {
                return true;
            }

            return this.ScaledAbsoluteOutputRectangle.Size.Height <= hostPrinterSetting.MaximumImageLength;
        }

        /// <summary>
        /// Makes one job object per set and copy (set count x panel copies) without adding them to the panel, e.g. to
        /// preview the print.
        /// </summary>
        public IReadOnlyList<LantavoJobObject> CreateJobObjects(int setCount)
        {
            var result = new List<LantavoJobObject>();
            for (int set = 0; set < Math.Max(1, setCount); set++)
            {
                for (int copy = 0; copy < Math.Max(1, this.Copies); copy++)
                {
                    result.Add(new LantavoJobObject { SetNumber = set, CopyNumber = copy, Status = LantavoProcessingStatuses.Open });
                }
            }
            return result;
        }

        [DataMember]
        public virtual Collection<LantavoJobObject> JobObjects
        {
            get { return _jobObjects ?? (_jobObjects = new LantavoChildCollection<LantavoJobObject>((x, add) => x.JobPanel = add ? this : null)); }
            set
            {
                if (ReferenceEquals(this.JobObjects, value)) return;
                var items = value?.ToList() ?? new List<LantavoJobObject>();
                this.JobObjects.Clear();
                items.ForEach(this.JobObjects.Add);
            }
        }

        public override IEnumerable<string> NonParentNavigationPropertyNamesWithoutFileDetail
        {
            get { return new[] { nameof(this.JobObjects) }; }
        }

        protected override IEnumerable<string> ParentNavigationPropertyNames
        {
            get { return new[] { nameof(this.JobArea) }; }
        }

        public LantavoJobPanel DeepCloneWithoutParent()
        {
            return this.DeepCloneWithoutParent<LantavoJobPanel>();
        }
    }
}
