/*
 * Immutable pairing of a string value with an integer tag id, both set only through the
 * constructor.
 */
namespace De.Lantavo.Client.Common
{
    public class LantavoAccountingInfo
    {
        public string Value { get; private set; }
        public int TagId { get; private set; }

        public LantavoAccountingInfo(string value, int tagId)
        {
            Value = value;
            TagId = tagId;
        }
    }
}
