/*
 * Read-only cell in the row-actions column; its value type is the RowActionsTypes enum, its
 * template is RowActionsElement, and its button kind is fixed at construction.
 */
using System.Data;

namespace PrilaDex.JPK_SF.ApplicationLayer.DTO
{
    /// <summary>
    /// Komórka kolumny przycisków akcji wiersza
    /// </summary>
    public class RowActionsCellInfo : CellInfo
    {
        /// <summary>
        /// The same values are used by configuration to pick which add button a view or an
        /// additional element gets.
        /// </summary>
        public enum RowActionsTypes
        {
            None,
            ButtonTemplateAddOccur,
            ButtonTemplateDelete,
            ButtonTemplateAddBasic,
            ButtonTemplateAddUser,
            ButtonTemplateAddOther
        }

        public RowActionsCellInfo(string column, DataRow dataRow, RowActionsTypes rowActionsType)
            : base(column, dataRow, true, typeof(RowActionsTypes), null, TemplateType.RowActionsElement)
        {
            RowActionsType = rowActionsType;
        }

        public RowActionsTypes RowActionsType { get; }
    }
}
