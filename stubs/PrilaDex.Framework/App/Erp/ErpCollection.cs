// Stand-in for a collection object of the ERP host program's COM factory (see ErpFactory):
// Count() and a 1-based Item(i), as the host's COM collections have.
using System.Collections.Generic;

namespace PrilaDex.App.Erp
{
    public class ErpCollection
    {
        private readonly List<object> items = new List<object>();

        public void Add(object record)
        {
            items.Add(record);
        }

        public int Count()
        {
            return items.Count;
        }

        public object Item(long index)
        {
            return items[(int)index - 1];
        }
    }
}
