/*
 * Three penalty kinds, each given a Hungarian display name through the DataAnnotations Display
 * attribute.
 */
using System.ComponentModel.DataAnnotations;

namespace IgcReadCore.Enums
{
    public enum PenaltyCode
    {
        [Display(Name = "Szektorhiba")]
        SectorError,
        [Display(Name = "Hiányos vagy érvénytelen deklaráció")]
        IncompleteOrInvalidDeclaration,
        [Display(Name = "Légtérsértés")]
        AirSpace
    }
}
