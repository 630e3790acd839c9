// Stand-in for EFTracingProvider (a tracing wrapper around an ADO.NET connection), written from its callers in this repository.
namespace EFTracingProvider
{
    using System;
    using System.Data;
    using System.Data.Common;

    /// <summary>
    /// A connection that passes everything to the connection it wraps and raises an event before
    /// each command runs, after it finished and when it failed.
    /// </summary>
    public class EFTracingConnection : DbConnection
    {
        public EFTracingConnection(DbConnection wrappedConnection)
        {
            this.WrappedConnection = wrappedConnection ?? throw new ArgumentNullException(nameof(wrappedConnection));
        }

        public event EventHandler<CommandExecutionEventArgs> CommandExecuting;

        public event EventHandler<CommandExecutionEventArgs> CommandFinished;

        public event EventHandler<CommandExecutionEventArgs> CommandFailed;

        public DbConnection WrappedConnection { get; }

        public override string ConnectionString
        {
            get { return this.WrappedConnection.ConnectionString; }
            set { this.WrappedConnection.ConnectionString = value; }
        }

        public override int ConnectionTimeout => this.WrappedConnection.ConnectionTimeout;

        public override string Database => this.WrappedConnection.Database;

        public override string DataSource => this.WrappedConnection.DataSource;

        public override string ServerVersion => this.WrappedConnection.ServerVersion;

        public override ConnectionState State => this.WrappedConnection.State;

        public override void ChangeDatabase(string databaseName)
        {
            this.WrappedConnection.ChangeDatabase(databaseName);
        }

        public override void Open()
        {
            this.WrappedConnection.Open();
        }

        public override void Close()
        {
            this.WrappedConnection.Close();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return this.WrappedConnection.BeginTransaction(isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new EFTracingCommand(this, this.WrappedConnection.CreateCommand());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.WrappedConnection.Dispose();
            }

            base.Dispose(disposing);
        }

        internal void RaiseExecuting(CommandExecutionEventArgs e)
        {
            this.CommandExecuting?.Invoke(this, e);
        }

        internal void RaiseFinished(CommandExecutionEventArgs e)
        {
            this.CommandFinished?.Invoke(this, e);
        }

        internal void RaiseFailed(CommandExecutionEventArgs e)
        {
            this.CommandFailed?.Invoke(this, e);
        }
    }
}
