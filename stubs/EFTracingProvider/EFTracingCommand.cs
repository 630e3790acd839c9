// Stand-in for EFTracingProvider (a tracing wrapper around an ADO.NET connection), written from its callers in this repository.
namespace EFTracingProvider
{
    using System;
    using System.Data;
    using System.Data.Common;

    /// <summary>
    /// A command of an <see cref="EFTracingConnection"/>: runs the wrapped command and reports it
    /// to the connection's events.
    /// </summary>
    public class EFTracingCommand : DbCommand
    {
        private EFTracingConnection _connection;

        public EFTracingCommand(EFTracingConnection connection, DbCommand wrappedCommand)
        {
            this._connection = connection;
            this.WrappedCommand = wrappedCommand ?? throw new ArgumentNullException(nameof(wrappedCommand));
        }

        public DbCommand WrappedCommand { get; }

        public override string CommandText
        {
            get { return this.WrappedCommand.CommandText; }
            set { this.WrappedCommand.CommandText = value; }
        }

        public override int CommandTimeout
        {
            get { return this.WrappedCommand.CommandTimeout; }
            set { this.WrappedCommand.CommandTimeout = value; }
        }

        public override CommandType CommandType
        {
            get { return this.WrappedCommand.CommandType; }
            set { this.WrappedCommand.CommandType = value; }
        }

        public override bool DesignTimeVisible
        {
            get { return this.WrappedCommand.DesignTimeVisible; }
            set { this.WrappedCommand.DesignTimeVisible = value; }
        }

        public override UpdateRowSource UpdatedRowSource
        {
            get { return this.WrappedCommand.UpdatedRowSource; }
            set { this.WrappedCommand.UpdatedRowSource = value; }
        }

        protected override DbConnection DbConnection
        {
            get
            {
                return this._connection;
            }

            set
            {
                this._connection = value as EFTracingConnection;
                this.WrappedCommand.Connection = this._connection == null ? value : this._connection.WrappedConnection;
            }
        }

        protected override DbParameterCollection DbParameterCollection => this.WrappedCommand.Parameters;

        protected override DbTransaction DbTransaction
        {
            get { return this.WrappedCommand.Transaction; }
            set { this.WrappedCommand.Transaction = value; }
        }

        public override void Cancel()
        {
            this.WrappedCommand.Cancel();
        }

        public override void Prepare()
        {
            this.WrappedCommand.Prepare();
        }

        protected override DbParameter CreateDbParameter()
        {
            return this.WrappedCommand.CreateParameter();
        }

        public override int ExecuteNonQuery()
        {
            return this.Run(nameof(this.ExecuteNonQuery), () => this.WrappedCommand.ExecuteNonQuery());
        }

        public override object ExecuteScalar()
        {
            return this.Run(nameof(this.ExecuteScalar), () => this.WrappedCommand.ExecuteScalar());
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return this.Run(nameof(this.ExecuteReader), () => this.WrappedCommand.ExecuteReader(behavior));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.WrappedCommand.Dispose();
            }

            base.Dispose(disposing);
        }

        private T Run<T>(string method, Func<T> execute)
        {
            var e = new CommandExecutionEventArgs(this, method);
            this._connection?.RaiseExecuting(e);
            try
            {
                T result = execute();
                e.EndTime = DateTime.Now;
                e.Result = result;
                e.Status = CommandExecutionStatus.Finished;
                this._connection?.RaiseFinished(e);
                return result;
            }
            catch (Exception ex)
            {
                e.EndTime = DateTime.Now;
                e.Result = ex;
                e.Status = CommandExecutionStatus.Failed;
                this._connection?.RaiseFailed(e);
                throw;
            }
        }
    }
}
