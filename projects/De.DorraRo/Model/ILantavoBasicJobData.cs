namespace De.DorraRo.Model
{
    using System;

    /// <summary>
    /// The data of a job that stamps, labels and notifications name: its ID, owner and accounting.
    /// </summary>
    public interface ILantavoBasicJobData
    {
        Int64 Id { get; }

        String JobOwner { get; }

        String UserSid { get; }

        String AccountingProject { get; }

        String AccountingDepartment { get; }
    }
}
