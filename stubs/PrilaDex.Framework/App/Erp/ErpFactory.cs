// Stand-in for the ERP host program's COM object factory, which XService/HmXService call late-bound:
// GetObject(name) answers the host's collection under that name ("BMg" warehouses, "BUr" tax offices, ...)
// holding the records the caller has put in (e.g. ExpandoObject with the host's field names).
using System.Collections.Generic;

namespace PrilaDex.App.Erp
{
    public class ErpFactory
    {
        private readonly Dictionary<string, ErpCollection> objects = new Dictionary<string, ErpCollection>();

        public ErpCollection GetObject(string name)
        {
            if (!objects.ContainsKey(name))
                objects[name] = new ErpCollection();
            return objects[name];
        }
    }
}
