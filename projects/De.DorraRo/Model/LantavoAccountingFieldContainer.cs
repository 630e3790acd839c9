namespace De.DorraRo.Model
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using De.DorraRo;

    /// <summary>
    /// An accounting field as the clients show it: its tag, its restriction and its items.
    /// </summary>
    [DataContract]
    public class LantavoAccountingFieldContainer : INotifyPropertyChanged
    {
        public LantavoAccountingFieldContainer(LantavoAccountingTag tag)
        {
            if (tag == null)
            {
                throw new ArgumentNullException(nameof(tag));
            }

            this.TagId = tag.Id;
            this.DisplayName = tag.DisplayName;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember]
        public int TagId { get; private set; }

        [DataMember]
        public string DisplayName { get; private set; }

        [DataMember]
        public LantavoAccountingFieldRestriction Restriction { get; set; }

        [DataMember]
        public ObservableCollection<LantavoAccountingItem> Items { get; private set; } = new ObservableCollection<LantavoAccountingItem>();

        /// <summary>
        /// Gets the items that are active and not deleted.
        /// </summary>
        public ObservableCollection<LantavoAccountingItem> ActiveItems
        {
            get { return new ObservableCollection<LantavoAccountingItem>(this.Items.Where(x => x.IsActive && !x.IsDeleted)); }
        }

        public void AddItem(LantavoAccountingItem item)
        {
            this.Items.Add(item);
        }

        /// <summary>
        /// Takes over name, restriction and items of <paramref name="other"/> (same tag); items are
        /// matched by id and updated in place.
        /// </summary>
        public LantavoAccountingFieldContainerMergeResult Merge(LantavoAccountingFieldContainer other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            var result = new LantavoAccountingFieldContainerMergeResult();
            var activeBefore = this.ActiveItems.Select(x => x.Id).ToList();
            if (this.DisplayName != other.DisplayName || this.Restriction != other.Restriction)
            {
                this.DisplayName = other.DisplayName;
                this.Restriction = other.Restriction;
                result.ContainerUpdated = true;
            }

            foreach (var item in this.Items.Where(x => other.Items.All(y => y.Id != x.Id)).ToList())
            {
                this.Items.Remove(item);
                result.ItemsUpdated = true;
            }

            for (var index = 0; index < other.Items.Count; index++)
            {
                var newItem = other.Items[index];
                var item = this.Items.FirstOrDefault(x => x.Id == newItem.Id);
                if (item == null)
                {
                    this.Items.Insert(Math.Min(index, this.Items.Count), newItem);
                    result.ItemsUpdated = true;
                }
                else
                {
                    result.ItemsUpdated |= item.CopyContentFrom(newItem);
                    if (this.Items.IndexOf(item) != index && index < this.Items.Count)
                    {
                        this.Items.Move(this.Items.IndexOf(item), index);
                        result.ItemsUpdated = true;
                    }
                }
            }

            result.ActiveItemsUpdated = !activeBefore.SequenceEqual(this.ActiveItems.Select(x => x.Id));
            return result;
        }

        /// <summary>
        /// Tells listeners that <see cref="Items"/> has been updated.
        /// </summary>
        public void OnItemsUpdatedSuccessfully()
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Items)));
        }

        /// <summary>
        /// Tells listeners that <see cref="ActiveItems"/> has been updated.
        /// </summary>
        public void OnActiveItemsUpdatedSuccessfully()
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ActiveItems)));
        }
    }
}
