namespace De.Lantavo.Client.Common.Controllers
{
    using System.Collections.Generic;
    using De.DorraRo;

    /// <summary>
    /// The executor to run for each server change a controller follows.
    /// </summary>
    public class ChangeDictionary : Dictionary<LantavoChanges, LantavoTaskExecutionHelper>
    {
    }
}
