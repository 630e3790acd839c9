namespace De.DorraRo.Model
{
    /// <summary>
    /// A target jobs are sent to (an installed printer).
    /// </summary>
    public interface ILantavoTarget
    {
        long Id { get; set; }

        string DisplayName { get; set; }

        bool IsAvailable { get; set; }

        /// <summary>
        /// Takes over the properties of <paramref name="other"/>, keeping this object.
        /// </summary>
        void CopyPropertiesFrom(ILantavoTarget other);
    }
}
