/*
 * Holds the settings a statement is created with and fills them from the options tree. Clone
 * builds its copy through the protected constructor, so the copy gets its own period object and
 * its own choice, skipped-element and threshold lists, and edits to a clone leave the source
 * untouched. InjectChoices, InjectChoiceByType and InjectElementThresholds read SchemaUIElement
 * lists and update Choices, DoNotProcessElements and ElementsThresholds in place. ClearChoices
 * empties Choices, which InjectChoices only appends to.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    /// <summary>
    /// Parametry utworzenia sprawozdania, zapisywane w pliku ustawień sprawozdania
    /// </summary>
    public class JPK_SF_CreationParameters
    {
        public JPK_SF_CreationParameters()
        {
        }

        /// <summary>
        /// Strings, flags and the enum are assigned directly. AccountingPeriod is rebuilt from its
        /// four copied properties, and a null period stays null. Each ElementChoice and
        /// MultipleElement is recreated. The source's three lists must be non-null, since Select
        /// and ToList throw on null.
        /// </summary>
        protected JPK_SF_CreationParameters(JPK_SF_CreationParameters source)
        {
            XMLFilePath = source.XMLFilePath;
            XSDFilePath = source.XSDFilePath;
            CompanyKind = source.CompanyKind;
            AmountStatus = source.AmountStatus;
            AccountingPeriod = source.AccountingPeriod == null ? null : new AccountingPeriod
            {
                FinancialYearId = source.AccountingPeriod.FinancialYearId,
                Name = source.AccountingPeriod.Name,
                StartDate = source.AccountingPeriod.StartDate,
                EndDate = source.AccountingPeriod.EndDate
            };
            BilansSchema = source.BilansSchema;
            RZiSSchema = source.RZiSSchema;
            WithBuffer = source.WithBuffer;
            UseCompanyData = source.UseCompanyData;
            UseStandardFormulas = source.UseStandardFormulas;
            OptionalKwotaB1Remove = source.OptionalKwotaB1Remove;
            Restored = source.Restored;
            Signed = source.Signed;
            Choices = source.Choices.Select(c => new ElementChoice(c.Parent, c.Group, c.Choice, c.SchemaParent)).ToList();
            DoNotProcessElements = source.DoNotProcessElements.ToList();
            ElementsThresholds = source.ElementsThresholds.Select(e => new MultipleElement(e.ElementName, e.Threshold)).ToList();
        }

        public string XMLFilePath { get; set; }

        public string XSDFilePath { get; set; }

        public string CompanyKind { get; set; }

        public AmountPresentationStatus AmountStatus { get; set; }

        public AccountingPeriod AccountingPeriod { get; set; }

        public string BilansSchema { get; set; }

        public string RZiSSchema { get; set; }

        public bool WithBuffer { get; set; }

        public bool UseCompanyData { get; set; }

        /// <summary>
        /// This flag starts as true, while the other flags default to false.
        /// </summary>
        public bool UseStandardFormulas { get; set; } = true;

        public bool OptionalKwotaB1Remove { get; set; }

        public bool Restored { get; set; }

        public bool Signed { get; set; }

        public List<ElementChoice> Choices { get; set; } = new List<ElementChoice>();

        /// <summary>
        /// Nazwy elementów opcjonalnych pominiętych w sprawozdaniu
        /// </summary>
        public List<string> DoNotProcessElements { get; set; } = new List<string>();

        public List<MultipleElement> ElementsThresholds { get; set; } = new List<MultipleElement>();

        public JPK_SF_CreationParameters Clone()
        {
            return new JPK_SF_CreationParameters(this);
        }

        public void ClearChoices()
        {
            Choices.Clear();
        }

        /// <summary>
        /// Przenosi wybory drzewa opcji; niezaznaczone elementy opcjonalne trafiają do elementów pomijanych
        /// </summary>
        public void InjectChoices(IEnumerable<SchemaUIElement> elements)
        {
            if (elements == null)
                return;

            foreach (var element in elements)
            {
                // An unchecked optional element goes into DoNotProcessElements once, and its
                // choices are skipped. A checked or mandatory element is taken off that list, so
                // unchecking and then rechecking an element restores it.
                if (element.Optional && !element.Checked)
                {
                    if (!DoNotProcessElements.Contains(element.Name))
                        DoNotProcessElements.Add(element.Name);
                    continue;
                }
                DoNotProcessElements.Remove(element.Name);

                // wybór w elemencie; wybór podrzędny (ParentChoice) - w elemencie-pozycji wyboru nadrzędnego (Group)
                foreach (var choice in element.Choices.Where(c => c.SelectedItem != null))
                {
                    // A top-level choice keeps the element as SchemaParent, and a nested one takes
                    // its Group. For example, element Bilans with nested group G2 and selected
                    // item X gives (Bilans, G2, X, G2). Existing entries for the element are kept.
                    Choices.Add(new ElementChoice(element.Name, choice.Group, choice.SelectedItem.Name, choice.ParentChoice == null ? element.Name : choice.Group));
                }
            }
        }

        /// <summary>
        /// Przenosi wybory elementów danego typu schematu (Item1 - nazwa typu)
        /// </summary>
        public void InjectChoiceByType(Tuple<string, IEnumerable<SchemaUIElement>> elementsOfType)
        {
            if (elementsOfType?.Item2 == null)
                return;

            // Earlier choices recorded under this type name are dropped first, so repeated calls
            // replace them rather than pile up.
            Choices.RemoveAll(c => c.Parent == elementsOfType.Item1);
            foreach (var choice in elementsOfType.Item2.SelectMany(e => e.Choices))
            {
                // Without a selection the code takes the first Default item, then the first item.
                // Null or empty Items add nothing.
                var item = choice.SelectedItem ?? choice.Items?.FirstOrDefault(i => i.Default) ?? choice.Items?.FirstOrDefault();
                if (item != null)
                {
                    Choices.Add(new ElementChoice(elementsOfType.Item1, choice.Group, item.Name, elementsOfType.Item1));
                }
            }
        }

        public void InjectElementThresholds(IEnumerable<SchemaUIElement> elements)
        {
            if (elements == null)
                return;

            // Only unbounded elements that are mandatory or checked get a threshold. An earlier
            // entry with the same name is removed first, so each such name ends with one entry.
            // Thresholds of unchecked optional elements stay as they were.
            foreach (var element in elements.Where(e => e.IsUnbounded && (!e.Optional || e.Checked)))
            {
                ElementsThresholds.RemoveAll(et => et.ElementName == element.Name);
                ElementsThresholds.Add(new MultipleElement(element.Name, element.UnboundedOccurence));
            }
        }
    }
}
