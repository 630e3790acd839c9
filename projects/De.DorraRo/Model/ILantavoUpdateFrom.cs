namespace De.DorraRo.Model
{
    /// <summary>
    /// Takes over the values of another object.
    /// </summary>
    public interface ILantavoUpdateFrom<in T>
    {
        void UpdateFrom(T other);
    }
}
