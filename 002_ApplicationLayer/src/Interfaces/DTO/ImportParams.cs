/*
 * Period bounds and flags of an import file; each is nullable, so an unset value differs from
 * false or a date.
 */
using System;

namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    /// <summary>
    /// Parametry pliku importu CSV
    /// </summary>
    public class ImportParams
    {
        public DateTime? PeriodFrom { get; set; }

        public DateTime? PeriodTo { get; set; }

        public bool? InThousands { get; set; }

        public bool? WithBuffer { get; set; }
    }
}
