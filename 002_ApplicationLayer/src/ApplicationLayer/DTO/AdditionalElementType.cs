/*
 * Kinds of additional element; each carries a Description text, which for Basic, User and Other
 * differs from the member name.
 */
using System.ComponentModel;

namespace PrilaDex.JPK_SF.ApplicationLayer.DTO
{
    public enum AdditionalElementType
    {
        [Description("None")]
        None,
        [Description("PozycjaUszczegolawiajaca")]
        Basic,
        [Description("PozycjaUzytkownika")]
        User,
        [Description("Pozostale")]
        Other,
        [Description("Occur")]
        Occur
    }
}
