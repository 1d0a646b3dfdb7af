/*
 * Reads two collections through the inherited dynamic factory and returns filtered lists of
 * tuples. Each method fetches a collection by key, walks it by index up to its Count and keeps
 * items passing a filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrilaDex.JPK.ApplicationLayer.XService
{
    public class HmXService:XService
    {
        public HmXService(object factory):base(factory)
        {

        }

        public IEnumerable<Tuple<int,string>> GetInventories()
        {
            var res = new List<Tuple<int, string>>();
            dynamic _hm = Factory.GetObject("BMg");
            long count = _hm.Count();
            // The collection is read as 1-based: a count of 3 reads items 1, 2 and 3, and a count
            // of 0 returns an empty list.
            for (long i = 1; i <= count; i++)
            {
                dynamic hm = _hm.Item(i);
                // Both flags must be non-zero for an item to be kept.
                if (hm.aktywny != 0 && hm.jpk != 0)
                {
                    res.Add(new Tuple<int, string>(
                        hm.id,
                        hm.kod));
                }
            }
            return res;
        }

        public IEnumerable<Tuple<string, string>> GetTaxOffices() 
        {
            var res = new List<Tuple<string, string>>();
            dynamic _offices = Factory.GetObject("BUr");
            long count = _offices.Count();
            for (long i = 1; i <= count; i++)
            {
                dynamic office = _offices.Item(i);
                string kod = office.kodUrzeduSkarbowego;

                // Offices with a null or empty code are skipped.
                if (!String.IsNullOrEmpty(kod))
                {
                    res.Add(new Tuple<string, string>(
                        kod,
                        office.nazwa));
                }
            }

            return res;
        }
    }
}
