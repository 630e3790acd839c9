namespace De.DorraRo.Model
{
    /// <summary>
    /// Makes a deep copy of an entity and its children; the copy is not linked to the entity's parent.
    /// </summary>
    public interface ILantavoDeepCloneWithoutParent<out T>
    {
        T DeepCloneWithoutParent();
    }
}
