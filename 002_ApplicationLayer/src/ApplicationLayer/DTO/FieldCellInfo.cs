/*
 * Cell wrapping a Field. The base cell gets the field's name, no data row, a string type and the
 * FieldOperationsElement template, and it is read-only unless the field has an editor or is an
 * attachment. Attachment reads the Field, and the Add and Clear methods write to it, so any other
 * holder of the same Field sees the changes.
 */
using System;
using PrilaDex.JPK_SF.Interfaces.DTO;

namespace PrilaDex.JPK_SF.ApplicationLayer.DTO
{
    /// <summary>
    /// Komórka arkusza prezentująca pole (Field) z przyciskami dodaj / pokaż / usuń
    /// </summary>
    public class FieldCellInfo : CellInfo
    {
        /// <summary>
        /// Field.Name is set only by Field.SetValue, so before that call the column name is null.
        /// </summary>
        public FieldCellInfo(Field field)
            : base(field.Name, null, !field.HasEditor(), typeof(string), null, TemplateType.FieldOperationsElement)
        {
            Field = field;
        }

        public Field Field { get; }

        public bool IsAttachment
        {
            get { return Field.IsAttachment; }
        }

        /// <summary>
        /// Załącznik zapisany w polu (null gdy pole puste)
        /// </summary>
        public JPK_SF_Attachment Attachment
        {
            get
            {
                // Non-attachment fields, and fields with neither value nor content, give null;
                // each read builds a new object.
                if (!IsAttachment || Field.IsEmpty)
                    return null;
                return new JPK_SF_Attachment { Name = Field.Value, Content = Field.Content };
            }
        }

        public void Add(JPK_SF_Attachment attachment)
        {
            // A null attachment leaves the field unchanged.
            if (attachment == null)
                return;
            Field.Value = attachment.Name;
            Field.Content = attachment.Content;
        }

        public void Add()
        {
            // Turns a null Value into an empty string and keeps any existing value.
            Field.Value = Field.Value ?? string.Empty;
        }

        public void Clear()
        {
            Field.Clear();
        }
    }
}
