namespace De.DorraRo
{
    /// <summary>
    /// A unit system (metric or imperial) with the units lengths and areas are shown in.
    /// </summary>
    public class LantavoUnitsInfo
    {
        public LantavoUnitsInfo(bool isImperial, LantavoUnitInfo length, LantavoUnitInfo area)
        {
            this.IsImperial = isImperial;
            this.Length = length;
            this.Area = area;
        }

        public bool IsImperial { get; private set; }

        public LantavoUnitInfo Length { get; private set; }

        public LantavoUnitInfo Area { get; private set; }
    }
}
