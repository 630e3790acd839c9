using System;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Implements a minimal <see cref="ILantavoBasicJobData"/>.
    /// </summary>
    public sealed class LantavoBasicJobData : ILantavoBasicJobData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoBasicJobData"/> class.
        /// </summary>
        private LantavoBasicJobData()
        {
        }

        /// <inheritdoc/>
        public Int64 Id
        {
            // Values are set only through Create, since the constructor is private.
            get;
            private set;
        }

        /// <inheritdoc/>
        public String JobOwner
        {
            get;
            private set;
        }

        /// <inheritdoc/>
        public String UserSid
        {
            get;
            private set;
        }

        /// <inheritdoc/>
        public String AccountingProject
        {
            get;
            private set;
        }

        /// <inheritdoc/>
        public String AccountingDepartment
        {
            get;
            private set;
        }

        /// <summary>
        /// Creates a <see cref="LantavoBasicJobData"/> for the <paramref name="jobItem"/>.
        /// </summary>
        /// <param name="jobItem">The job item for which to create the basic job data.</param>
        /// <returns>The <see cref="LantavoBasicJobData"/>.</returns>
        public static LantavoBasicJobData Create(LantavoJobItem jobItem)
        {
            // Both Create overloads return null for null input instead of throwing.
            LantavoBasicJobData basicJobData = null;

            if (jobItem != null)
            {
                basicJobData = new LantavoBasicJobData()
                {
                    Id = jobItem.Id,
                    JobOwner = jobItem.JobOwner
                };

                // The subset overload copies the accounting fields directly, while this one reads
                // them from the job's accounting setting.
                basicJobData.SetAccountingData(jobItem.AccountingSetting);
            }

            return basicJobData;
        }

        /// <summary>
        /// Creates a <see cref="LantavoBasicJobData"/> for the <paramref name="jobItemSubset"/>.
        /// </summary>
        /// <param name="jobItemSubset">The job item subset for which to create the basic job data.</param>
        /// <returns>The <see cref="LantavoBasicJobData"/>.</returns>
        public static LantavoBasicJobData Create(LantavoJobItemSubset jobItemSubset)
        {
            LantavoBasicJobData basicJobData = null;
            if (jobItemSubset != null)
            {
                basicJobData = new LantavoBasicJobData
                {
                    Id = jobItemSubset.Id,
                    JobOwner = jobItemSubset.JobOwner,
                    UserSid = jobItemSubset.UserSid,
                    AccountingProject = jobItemSubset.AccountingProject,
                    AccountingDepartment = jobItemSubset.AccountingDepartment
                };
            }

            return basicJobData;
        }

        /// <summary>
        /// Sets the fields for the accounting data.
        /// </summary>
        /// <param name="accountingSetting">The accounting setting.</param>
        private void SetAccountingData(LantavoAccountingSetting accountingSetting)
        {
            // accountingSetting is dereferenced without a null check, so Create(LantavoJobItem)
            // needs a job item with an accounting setting.
            this.UserSid = accountingSetting.UserSid;

            // Both default to empty instead of null, so a job with no matching tags still gives
            // strings to the placeholders.
            this.AccountingProject = string.Empty;
            this.AccountingDepartment = string.Empty;
            // Tag 1 fills the project and tag 2 the department; any other tag is ignored, and when
            // a tag appears more than once the last value wins.
            foreach (var accountingValue in accountingSetting.AccountingValues)
            {
                switch (accountingValue.TagId)
                {
                    case 1:
                        this.AccountingProject = accountingValue.Value;
                        break;
                    case 2:
                        this.AccountingDepartment = accountingValue.Value;
                        break;
                }
            }
        }
    }
}
