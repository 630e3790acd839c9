// Stand-in for EFTracingProvider (a tracing wrapper around an ADO.NET connection), written from its callers in this repository.
namespace EFTracingProvider
{
    using System;
    using System.Data.Common;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// A traced command: its text and parameters, and once it ended its result (the value or the
    /// data reader on <see cref="CommandExecutionStatus.Finished"/>, the exception on
    /// <see cref="CommandExecutionStatus.Failed"/>) and how long it took.
    /// </summary>
    public class CommandExecutionEventArgs : EventArgs
    {
        public CommandExecutionEventArgs(DbCommand command, string method)
        {
            this.Command = command ?? throw new ArgumentNullException(nameof(command));
            this.Method = method;
            this.StartTime = DateTime.Now;
            this.Status = CommandExecutionStatus.Executing;
        }

        public DbCommand Command { get; }

        /// <summary>
        /// The execution method: ExecuteNonQuery, ExecuteScalar or ExecuteReader.
        /// </summary>
        public string Method { get; }

        public CommandExecutionStatus Status { get; internal set; }

        public object Result { get; internal set; }

        public DateTime StartTime { get; }

        public DateTime? EndTime { get; internal set; }

        public TimeSpan Duration
        {
            get { return (this.EndTime ?? DateTime.Now) - this.StartTime; }
        }

        /// <summary>
        /// The command text followed by one line per parameter.
        /// </summary>
        public string ToTraceString()
        {
            var sb = new StringBuilder();
            sb.Append(this.Command.CommandText);
            foreach (DbParameter parameter in this.Command.Parameters)
            {
                sb.AppendLine();
                sb.AppendFormat(CultureInfo.InvariantCulture, "-- {0} ({1} {2}) = {3}", parameter.ParameterName, parameter.Direction, parameter.DbType, parameter.Value == null || parameter.Value == DBNull.Value ? "null" : Convert.ToString(parameter.Value, CultureInfo.InvariantCulture));
            }

            return sb.ToString();
        }
    }
}
