using System;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// A roll size as an item of the roll size list box.
    /// </summary>
    public class LantavoCheckableRollSizeInfoHelper
    {
        public LantavoCheckableRollSizeInfoHelper(LantavoRollSizeInfoHelper rollSizeInfo)
        {
            if (rollSizeInfo == null)
                throw new ArgumentNullException(nameof(rollSizeInfo));
            this.RollSizeInfo = rollSizeInfo;
        }

        public LantavoRollSizeInfoHelper RollSizeInfo { get; private set; }
    }
}
