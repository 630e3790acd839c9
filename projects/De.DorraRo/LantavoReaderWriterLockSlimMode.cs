namespace De.DorraRo
{
    /// <summary>
    /// The modes of a <see cref="LantavoReaderWriterLockSlimHolder"/>.
    /// </summary>
    public enum LantavoReaderWriterLockSlimMode
    {
        Read,
        UpgradeableRead,
        Write,
    }
}
