/*
 * Contract for authorization data: a tax identifier with its type, a person's names and birth
 * date, an amount, a flag for data taken from a declaration, and a Validate step.
 */
using System;

namespace PrilaDex.JPK.ApplicationLayer.Interface
{
    /// <summary>
    /// Dane autoryzujące wysyłkę JPK bez podpisu kwalifikowanego.
    /// </summary>
    public interface IAuthorizationData
    {
        TaxIdentifierType IdentifierType { get; set; }
        string Identifier { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        DateTime DateOfBirth { get; set; }
        decimal Amount { get; set; }
        bool HasDataFromDeclaration { get; set; }

        void Validate();
    }
}
