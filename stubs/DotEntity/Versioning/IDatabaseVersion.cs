// Replacement of the DotEntity API that TelroTor calls (stubs/DotEntity): not DotEntity itself.
namespace DotEntity.Versioning
{
    /// <summary>
    /// One step of a database schema history, applied by <see cref="DotEntityDb.UpdateDatabaseToLatestVersion"/>
    /// and undone by <see cref="DotEntityDb.UpdateDatabaseToVersion"/>.
    /// </summary>
    public interface IDatabaseVersion
    {
        /// <summary>Gets the key recorded once this version is applied; unique within a context.</summary>
        string VersionKey { get; }

        /// <summary>Applies this version inside the given transaction.</summary>
        void Upgrade(IDotEntityTransaction transaction);

        /// <summary>Undoes this version inside the given transaction.</summary>
        void Downgrade(IDotEntityTransaction transaction);
    }
}
