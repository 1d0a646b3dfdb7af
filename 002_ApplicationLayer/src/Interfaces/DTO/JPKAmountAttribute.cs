using System;

namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    /// <summary>
    /// Przyrostek nazwy rodzaju jednostki w schemacie (np. "WZlotych"), odpowiadający statusowi prezentacji kwot
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class JPKAmountAttribute : Attribute
    {
        public JPKAmountAttribute(string nameTag)
        {
            NameTag = nameTag;
        }

        public string NameTag { get; }
    }
}
