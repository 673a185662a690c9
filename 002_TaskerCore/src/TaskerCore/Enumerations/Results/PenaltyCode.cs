/*
 * Implicit numbering, so SectorError is 0 and IncompleteOrInvalidDeclaration is 1.
 */
namespace TaskerCore.Enumerations.Results
{
    public enum PenaltyCode
    {
        SectorError,
        IncompleteOrInvalidDeclaration
    }
}
