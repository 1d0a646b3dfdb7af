/*
 * Event data pairing export parameters with a data container. Both references are fixed at
 * construction, but handlers can change the objects they point to.
 */
using System;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class LoadDataEventArgs : EventArgs
    {
        public JpkExportParams Parameters { get; }
        public ExportDataContainer Container { get; }

        public LoadDataEventArgs(JpkExportParams parameters, ExportDataContainer container)
        {
            Parameters = parameters;
            Container = container;
        }
    }
}
