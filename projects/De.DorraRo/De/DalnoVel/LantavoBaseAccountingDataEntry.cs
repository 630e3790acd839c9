using System;

namespace De.DalnoVel
{
    using De.DorraRo;
    using De.DorraRo.Model;

    /// <summary>
    /// Provides a abstract base class for filling an <see cref="LantavoAccountingDataEntry"/>
    /// </summary>
    public abstract class LantavoBaseAccountingDataEntry
    {

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        public String UserName
        {
            // Every member is a plain auto-property without validation; derived classes set and
            // read them.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the job number.
        /// </summary>
        /// <value>The job number.</value>
        public String JobNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public String Description
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the area.
        /// </summary>
        /// <value>The area.</value>
        public Double Area
        {
            // Area is a bare number; UnitSystem says which units to read it in.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the unit system.
        /// </summary>
        /// <value>The unit system.</value>
        public LantavoUnitSystem UnitSystem
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the started at.
        /// </summary>
        /// <value>The started at.</value>
        public DateTime StartedAt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the finished at.
        /// </summary>
        /// <value>The finished at.</value>
        public DateTime FinishedAt
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the type of the job.
        /// </summary>
        /// <value>The type of the job.</value>
        public LantavoJobTypes JobType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is color.
        /// </summary>
        /// <value><c>true</c> if this instance is color; otherwise, <c>false</c>.</value>
        public Boolean IsColor
        {
            // MonochromeColorant is the member that describes a color job printed with a single
            // colorant.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the monochrome colorant on a color job.
        /// </summary>
        /// <value>The monochrome colorant.</value>
        public LantavoColorantColor MonochromeColorant { get; set; }
    }
}
