// Replacement of the DotEntity API that TelroTor calls (stubs/DotEntity): not DotEntity itself.
using System;
using System.Data.Common;
using DotEntity.Providers;

namespace DotEntity
{
    /// <summary>
    /// An open connection with a running transaction, handed to database versions.
    /// </summary>
    public interface IDotEntityTransaction : IDisposable
    {
        /// <summary>Gets the open connection.</summary>
        DbConnection Connection { get; }

        /// <summary>Gets the running transaction on <see cref="Connection"/>.</summary>
        DbTransaction Transaction { get; }

        /// <summary>Gets the provider that made the connection.</summary>
        IDatabaseProvider Provider { get; }
    }

    /// <summary>
    /// Owns a connection and its transaction; disposing rolls back what was not committed.
    /// </summary>
    internal sealed class DotEntityTransaction : IDotEntityTransaction
    {
        public DotEntityTransaction(IDatabaseProvider provider, DbConnection connection)
        {
            this.Provider = provider;
            this.Connection = connection;
            this.Transaction = connection.BeginTransaction();
        }

        public DbConnection Connection { get; }

        public DbTransaction Transaction { get; }

        public IDatabaseProvider Provider { get; }

        public void Commit()
        {
            this.Transaction.Commit();
        }

        public void Dispose()
        {
            this.Transaction.Dispose();
            this.Connection.Dispose();
        }
    }
}
