namespace De.DorraRo.Model
{
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// The counters A to G and the total counter of an OpenApi printer.
    /// </summary>
    [DataContract]
    public class LantavoOpenApiCounters : INotifyPropertyChanged
    {
        private static readonly LantavoOpenApiCapableCounter[] _letters =
        {
            LantavoOpenApiCapableCounter.CounterA, LantavoOpenApiCapableCounter.CounterB, LantavoOpenApiCapableCounter.CounterC,
            LantavoOpenApiCapableCounter.CounterD, LantavoOpenApiCapableCounter.CounterE, LantavoOpenApiCapableCounter.CounterF,
            LantavoOpenApiCapableCounter.CounterG
        };

        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember]
        public LantavoOpenApiCapableCounter SupportedCounters { get; set; }

        [DataMember]
        public double TotalCounter { get; set; }

        [DataMember]
        public LantavoOpenApiCounter CounterA { get; set; }

        [DataMember]
        public LantavoOpenApiCounter CounterB { get; set; }

        [DataMember]
        public LantavoOpenApiCounter CounterC { get; set; }

        [DataMember]
        public LantavoOpenApiCounter CounterD { get; set; }

        [DataMember]
        public LantavoOpenApiCounter CounterE { get; set; }

        [DataMember]
        public LantavoOpenApiCounter CounterF { get; set; }

        [DataMember]
        public LantavoOpenApiCounter CounterG { get; set; }

        /// <summary>
        /// Letter of a counter: 'A' to 'G' for CounterA to CounterG (the monochrome, colour and
        /// other counters map to the same letters in this order), '?' otherwise.
        /// </summary>
        public static char CounterName(LantavoOpenApiCapableCounter counter)
        {
            int index = IndexOf(counter);
            return index < 0 ? '?' : (char)('A' + index);
        }

        /// <summary>
        /// The counter of the given letter, null for an unknown one.
        /// </summary>
        public LantavoOpenApiCounter CounterByName(LantavoOpenApiCapableCounter counter)
        {
            switch (IndexOf(counter))
            {
                case 0: return this.CounterA;
                case 1: return this.CounterB;
                case 2: return this.CounterC;
                case 3: return this.CounterD;
                case 4: return this.CounterE;
                case 5: return this.CounterF;
                case 6: return this.CounterG;
                default: return null;
            }
        }

        /// <summary>
        /// True when both hold the same supported counters and values.
        /// </summary>
        public bool ValueEquals(LantavoOpenApiCounters other)
        {
            if (other == null)
            {
                return false;
            }

            return this.SupportedCounters == other.SupportedCounters && this.TotalCounter.Equals(other.TotalCounter)
                   && SameCounter(this.CounterA, other.CounterA) && SameCounter(this.CounterB, other.CounterB)
                   && SameCounter(this.CounterC, other.CounterC) && SameCounter(this.CounterD, other.CounterD)
                   && SameCounter(this.CounterE, other.CounterE) && SameCounter(this.CounterF, other.CounterF)
                   && SameCounter(this.CounterG, other.CounterG);
        }

        /// <summary>
        /// Takes over the values of <paramref name="other"/>; raises PropertyChanged once when anything changed.
        /// </summary>
        public void Merge(LantavoOpenApiCounters other, LantavoUpdateMode updateMode)
        {
            if (other == null || this.ValueEquals(other))
            {
                return;
            }

            this.SupportedCounters = other.SupportedCounters;
            this.TotalCounter = other.TotalCounter;
            this.CounterA = Copy(other.CounterA);
            this.CounterB = Copy(other.CounterB);
            this.CounterC = Copy(other.CounterC);
            this.CounterD = Copy(other.CounterD);
            this.CounterE = Copy(other.CounterE);
            this.CounterF = Copy(other.CounterF);
            this.CounterG = Copy(other.CounterG);
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        /// <summary>
        /// A copy that shares no counter object with this one.
        /// </summary>
        public LantavoOpenApiCounters DeepClone()
        {
            var result = new LantavoOpenApiCounters();
            result.Merge(this, LantavoUpdateMode.AppendAndReplace);
            return result;
        }

        private static int IndexOf(LantavoOpenApiCapableCounter counter)
        {
            return Array.IndexOf(_letters, counter);
        }

        private static bool SameCounter(LantavoOpenApiCounter a, LantavoOpenApiCounter b)
        {
            return a == null ? b == null : b != null && a.Value.Equals(b.Value) && a.Unit == b.Unit;
        }

        private static LantavoOpenApiCounter Copy(LantavoOpenApiCounter counter)
        {
            return counter == null ? null : new LantavoOpenApiCounter { Value = counter.Value, Unit = counter.Unit };
        }
    }
}
