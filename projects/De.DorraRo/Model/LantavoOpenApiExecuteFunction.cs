namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Functions that can be executed on an OpenApi printer.
    /// </summary>
    [DataContract]
    public enum LantavoOpenApiExecuteFunction
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        CancelSleep = 1,

        [EnumMember]
        ColdSleep = 2,

        [EnumMember]
        EndStandBy = 3,

        [EnumMember]
        Power = 4,

        [EnumMember]
        Preheat = 5,

        [EnumMember]
        Pulldown = 6,

        [EnumMember]
        Reserve = 7,

        [EnumMember]
        SimpleStartUp = 8,

        [EnumMember]
        StandBy = 9,

        [EnumMember]
        WakeUp = 10,

        [EnumMember]
        WarmSleep = 11
    }
}
