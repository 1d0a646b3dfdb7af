/*
 * Carries the period, the Recent flag and the report type used to pick a schema template. The
 * two-argument constructor leaves JpkType at its default value.
 */
using PrilaDex.JPK.ApplicationLayer.Domain;
using System;

namespace PrilaDex.JPK.ApplicationLayer.Serializers.Models
{
    public class JpkSchemaParams
    {
        public DateTime Period { get; set; }
        public bool Recent { get; set; }
        public ReportType JpkType { get; set; }

        public JpkSchemaParams(DateTime period, bool recent, ReportType jpkType)
        {
            Period = period;
            Recent = recent;
            JpkType = jpkType;
        }

        public JpkSchemaParams(DateTime period, bool recent)
        {
            Period = period;
            Recent = recent;
        }

    }
}
