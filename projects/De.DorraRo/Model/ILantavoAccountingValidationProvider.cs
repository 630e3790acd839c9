namespace De.DorraRo.Model
{
    using System.Collections.Generic;

    /// <summary>
    /// Checks accounting values against the restrictions of their accounting fields.
    /// </summary>
    public interface ILantavoAccountingValidationProvider
    {
        IEnumerable<LantavoAccountingTag> Tags { get; }

        /// <summary>
        /// Returns whether <paramref name="value"/> is allowed for the field with the given tag id.
        /// </summary>
        bool AccountingValueValid(string value, int tagId);
    }
}
