using System;
using System.Runtime.Serialization;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Base of the settings of the WPF clients: the client setting with what the WPF views keep.
    /// </summary>
    [DataContract]
    public abstract class LantavoWpfClientSettingBase : LantavoClientSetting
    {
    }
}
