/*
 * Fills a fake ERP factory with warehouse records under "BMg" and tax office records under "BUr",
 * then checks what HmXService reads back from it. The records are ExpandoObjects, so the service's
 * reads by field name find whatever the test sets. The test expects only warehouses with both
 * aktywny and jpk set to 1 to come back, as (id, kod) pairs in the order they were added. It also
 * expects tax offices with an empty code to be left out.
 */
using System;
using System.Dynamic;
using System.Linq;
using PrilaDex.App.Erp;
using PrilaDex.JPK.ApplicationLayer.XService;
using Xunit;

namespace PrilaDex.JPK.ApplicationLayer.Tests
{
    public class ErpLookupTests
    {
        /// <summary>
        /// Builds one ExpandoObject and lets the lambda set its fields through dynamic, so each
        /// record carries exactly the members the test names.
        /// </summary>
        static object Record(Action<dynamic> set)
        {
            dynamic record = new ExpandoObject();
            set(record);
            return record;
        }

        [Fact]
        public void HmXService_ReadsActiveJpkInventoriesAndTaxOfficesWithCode()
        {
            var factory = new ErpFactory();
            // Of these four warehouses, MAG2 fails on aktywny and MAG3 fails on jpk, so the
            // expected result is ids 1 and 4.
            factory.GetObject("BMg").Add(Record(r => { r.id = 1; r.kod = "MAG1"; r.aktywny = 1; r.jpk = 1; }));
            factory.GetObject("BMg").Add(Record(r => { r.id = 2; r.kod = "MAG2"; r.aktywny = 0; r.jpk = 1; }));
            factory.GetObject("BMg").Add(Record(r => { r.id = 3; r.kod = "MAG3"; r.aktywny = 1; r.jpk = 0; }));
            factory.GetObject("BMg").Add(Record(r => { r.id = 4; r.kod = "MAG4"; r.aktywny = 1; r.jpk = 1; }));
            factory.GetObject("BUr").Add(Record(r => { r.kodUrzeduSkarbowego = "1471"; r.nazwa = "Urząd Skarbowy Warszawa-Mokotów"; }));
            // This office has an empty kodUrzeduSkarbowego and is expected to be missing from
            // GetTaxOffices.
            factory.GetObject("BUr").Add(Record(r => { r.kodUrzeduSkarbowego = ""; r.nazwa = "Bez kodu"; }));

            var service = new HmXService(factory);

            Assert.Equal(new[] { Tuple.Create(1, "MAG1"), Tuple.Create(4, "MAG4") }, service.GetInventories().ToArray());
            Assert.Equal(new[] { Tuple.Create("1471", "Urząd Skarbowy Warszawa-Mokotów") }, service.GetTaxOffices().ToArray());
        }
    }
}
