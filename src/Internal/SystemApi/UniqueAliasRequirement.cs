/*
 * Whether aliases must be unique: 0 allows duplicates, 1 requires uniqueness, -1 is unknown.
 */
namespace NationalInstruments.Internal.SystemApi
{
    public enum UniqueAliasRequirement : int
    {
        Unknown = -1,
        DuplicationAllowed = 0,
        RequireUniqueness = 1
    }
}
