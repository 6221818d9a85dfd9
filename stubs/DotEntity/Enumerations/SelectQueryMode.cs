// Replacement of the DotEntity API that TelroTor calls (stubs/DotEntity): not DotEntity itself.
namespace DotEntity.Enumerations
{
    /// <summary>
    /// How related data would be queried. This replacement only stores the value.
    /// </summary>
    public enum SelectQueryMode
    {
        JoinedQuery,
        MultipleQuery
    }
}
