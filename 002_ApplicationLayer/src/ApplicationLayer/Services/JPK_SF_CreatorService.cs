/*
 * Generates a new JPK_SF XML file from an XSD and can rebuild the creation parameters of an
 * existing file. CreateNewXML takes generator settings from the schema's config, or from built-in
 * defaults. It adds proposed values, choices, skip patterns and thresholds from the creation
 * parameters, writes the indented XML and then saves the document context beside the file.
 * RestoreCreationParametersFromXml goes the other way. It reads the company kind, the schema, the
 * header period and the financial year, and finds which optional elements, choice items and repeat
 * counts appear in the file, then supplements the parameters and flags a signature.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Linq;
using PrilaDex.JPK_SF.ApplicationLayer.XMLGenerator;
using PrilaDex.JPK_SF.Interfaces.DTO;
using PrilaDex.JPK_SF.Interfaces.Services;
using PrilaDex.JPK_SF.Interfaces.Repositories;
using PrilaDex.JPK_SF.ApplicationLayer.Extensions;


namespace PrilaDex.JPK_SF.ApplicationLayer.Services
{
    public class JPK_SF_CreatorService : IJPK_SF_CreatorService
    {
        IXmlConfigRepositoryCache configRepositoryCache;
        IJPK_SF_DocumentContext docContext;
        ISchemaSetSource schemaSetSource;
        IJPK_SFSchemaUseService schemaUseService;
        IJPK_SFAccountingService accountingService;
        IXmlConfigRedirectionService xmlConfigRedirectionService;

        /// <summary>
        /// Company kinds for which a restored period is matched to a financial year; CompanyKind is
        /// tested by substring, so any kind containing one of these words qualifies.
        /// </summary>
        string[] _PeriodableCompanyKinds = new[]
        {
            "Inna",
            "Mikro",
            "Mala"
        };

        public JPK_SF_CreatorService(
            IXmlConfigRepositoryCache configRepositoryCache, 
            IJPK_SF_DocumentContext docContext, 
            ISchemaSetSource schemaSetSource, 
            IJPK_SFSchemaUseService schemaUseService,
            IJPK_SFAccountingService accountingService,
            IXmlConfigRedirectionService xmlConfigRedirectionService)
        {
            this.configRepositoryCache = configRepositoryCache;
            this.docContext = docContext;
            this.schemaSetSource = schemaSetSource;
            this.schemaUseService = schemaUseService;
            this.accountingService = accountingService;
            this.xmlConfigRedirectionService = xmlConfigRedirectionService;
        }

        /// <summary>
        /// Builds the generator settings in a fixed order: config or defaults, then proposed
        /// values, choices, skip patterns and thresholds. It applies them, writes the file and then
        /// stores the context, which may reread the file it just wrote.
        /// </summary>
        public void CreateNewXML(JPK_SF_CreationParameters cp)
        {
            // The using block disposes the generator once the file has been written and the
            // context saved.
            using (XMLGenerator.XmlGenerator generator = new XMLGenerator.XmlGenerator(schemaSetSource.GetSchemaSet(cp.XSDFilePath), XmlQualifiedName.Empty))
            {
                XmlGeneratorParams generatorParams = null;

                // The generator config is found by a name derived from the XSD path, not from the
                // target XML path.
                var path = JPK_SF_FileNameService.GetSchemaConfigName(cp.XSDFilePath);

                string redirectedElementQName = String.Empty;

                XElement xeCfg = null;
                // Any failure while getting the config, resolving its redirection or reading the
                // element is swallowed, which leaves xeCfg null so the defaults below are used.
                try
                {
                    var configRepo = configRepositoryCache.Get(path);

                    // The redirection may replace configRepo with another repository before the
                    // XmlGeneratorParams element is read from it.
                    xmlConfigRedirectionService.GetRedirection(String.Empty, ref configRepo, ref redirectedElementQName);

                    xeCfg = configRepo.GetElement("/XmlGeneratorParams");
                }
                catch
                {
                }

                if (xeCfg == null)
                {
                    // Default settings are used when there is no usable config: a fixed proposed
                    // value for NIP and two name patterns to skip.
                    generatorParams = new XmlGeneratorParams();

                    generatorParams.ElementsProposedValues.Add(new ProposedValue()
                    {
                        Name = "NIP",
                        Value = "1111111111"
                    });

                    // Matches PozycjaUszczegolawiajaca alone or with a suffix of underscore and
                    // one or two digits; for example _7 and _12 match, while _123 and _05 do not.
                    generatorParams.DoNotProcessElements.Add("^PozycjaUszczegolawiajaca(_[1-9]?[0-9]){0,1}$");
                    // Has no end anchor, so every element name starting with Podpozycja is
                    // skipped.
                    generatorParams.DoNotProcessElements.Add("^Podpozycja");
                }
                else
                {
                    generatorParams = xeCfg.FromXElement<XmlGeneratorParams>();
                }

                // Added after either branch, so the creation date is always proposed;
                // ToShortDateString formats it in the current culture.
                generatorParams.ElementsProposedValues.Add(new ProposedValue()
                {
                    Name = "Naglowek/DataSporzadzenia",
                    Value = DateTime.Now.ToShortDateString()
                });

                // Period values are proposed only when a period was supplied; otherwise these
                // elements get no proposed value from here.
                if (cp.AccountingPeriod != null)
                {
                    var okresOD = cp.AccountingPeriod.StartDate.ToShortDateString();
                    var okresDO = cp.AccountingPeriod.EndDate.ToShortDateString();

                    generatorParams.ElementsProposedValues.Add(new ProposedValue()
                    {
                        Name = "Naglowek/OkresOd",
                        Value = okresOD
                    });
                    generatorParams.ElementsProposedValues.Add(new ProposedValue()
                    {
                        Name = "Naglowek/OkresDo",
                        Value = okresDO
                    });

                    // Only for the Optional company kind is the payment date proposed, and it uses
                    // the fixed yyyy-MM-dd format rather than the culture format used for the
                    // other dates.
                    if (cp.CompanyKind != null && cp.CompanyKind == CompanyKinds.Optional) 
                    {
                        generatorParams.ElementsProposedValues.Add(new ProposedValue()
                        {
                            Name = "TerminPlatnosci",
                            Value = cp.AccountingPeriod.EndDate.ToString("yyyy-MM-dd")
                        });
                    }



                    // The same start and end dates are proposed for the P_3 and P_2A date ranges
                    // as for the header period.
                    generatorParams.ElementsProposedValues.Add(new ProposedValue()
                    {
                        Name = "P_3/DataOd",
                        Value = okresOD
                    });
                    generatorParams.ElementsProposedValues.Add(new ProposedValue()
                    {
                        Name = "P_3/DataDo",
                        Value = okresDO
                    });
                    generatorParams.ElementsProposedValues.Add(new ProposedValue()
                    {
                        Name = "P_2A/DataOd",
                        Value = okresOD
                    });
                    generatorParams.ElementsProposedValues.Add(new ProposedValue()
                    {
                        Name = "P_2A/DataDo",
                        Value = okresDO
                    });
                }


                // Jeśli użytikownik wybrał dla wyboru elementu inną nazwę niż domyślna,
                // to przypisujemy tę nazwę i zastępujemy (względem domyślnych) ścieżkę do parenta;
                // pattern konstruujemy tak, aby było albo równa albo różna z nazwą ścieżką rejestrowaną w XSD
                foreach (var choice in cp.Choices.Where(c => { return !string.IsNullOrEmpty(c.Choice); }))
                {
                    // The chosen name is wrapped as ^name\z, so it must match the whole element
                    // name; \z also rejects a trailing newline that $ would allow.
                    generatorParams.ChoiceElements.Add(
                        new ElementChoice(
                            choice.Parent, 
                            choice.Group,
                            $"^{choice.Choice}\\z",
                            choice.SchemaParent)
                        );
                }

                foreach (var pattern in cp.DoNotProcessElements)
                {
                    // User-supplied skip patterns are anchored to whole names, unlike the
                    // unanchored default patterns above.
                    generatorParams.DoNotProcessElements.Add($"^{pattern}\\z");
                }

                //// 2021.02.08 - Poproszono o włączenie cp.ElementsThresholds.FirstOrDefault().Threshold do wszystkich elementów progowych.

                if (cp.ElementsThresholds.Any())
                {
                    // Only the first supplied threshold's value is used. It fills every config
                    // threshold still at 0; for example, config thresholds 0 and 5 with a first
                    // supplied value of 20 become 20 and 5.
                    var threshold = cp.ElementsThresholds.FirstOrDefault().Threshold;

                    foreach (var et in generatorParams.ElementThresholds)
                    {
                        if (et.Threshold.Equals(0))
                        {
                            et.Threshold = threshold;
                        }
                    }
                }

                // Supplied thresholds are appended after the config entries, so config entries
                // come first in the list.
                generatorParams.ElementThresholds.AddRange(cp.ElementsThresholds);
                // The settings must be applied before WriteXml, since the generator writes
                // according to them.
                generator.ApplyParams(generatorParams);
                // The writer is disposed before SaveContext runs, so the file is complete and
                // closed when SaveContext loads it to create the report config.
                using (XmlTextWriter w = new XmlTextWriter(cp.XMLFilePath, null))
                {
                    w.Formatting = Formatting.Indented;
                    generator.WriteXml(w);
                }

                // Passes no print options and no XSD path, so a new report config is built from
                // the file as loaded, without namespace conversion.
                docContext.SaveContext(cp.XMLFilePath, cp.Clone(), null);
            }
        }

        /// <summary>
        /// Rebuilds creation parameters by inspecting an existing XML file and its schema. It
        /// returns null when the schema offers no UI elements. The result is marked Restored, with
        /// standard formulas off.
        /// </summary>
        public JPK_SF_CreationParameters RestoreCreationParametersFromXml(string xmlFilePath)
        {
            var cp = new JPK_SF_CreationParameters()
            {
                Restored = true,
                UseStandardFormulas = false
            };

            // Używamy schematu i zwracamy info o typie

            var companyKind = schemaUseService.GetJPKCompanyKind4Xml(xmlFilePath);
            // A missing kind becomes an empty string, so the substring test on the company kind
            // below does not throw and matches no periodable kind.
            cp.CompanyKind = companyKind == null ? String.Empty : companyKind.Kind;

            cp.XMLFilePath = xmlFilePath;
            // The XSD path must be set before the amount status is read, because that status comes
            // from the schema.
            cp.XSDFilePath = schemaUseService.GetXmlSchemaPath(xmlFilePath);
            
            cp.AmountStatus = schemaUseService.GetJPKAmountStatusFromSchema(cp.XSDFilePath);

            var sel = schemaUseService.GetSchemaUIElementsForXml(xmlFilePath);

            if (sel == null)
            {
                return null;
            }

            XDocument xDoc = XDocument.Load(xmlFilePath);

            XElement xeNaglowek = xDoc.Descendants().FirstOrDefault(e => e.Name.LocalName == @"Naglowek");

            // A period object is always created; the dates are filled from the file only when a
            // Naglowek element exists.
            cp.AccountingPeriod = new AccountingPeriod();

            if (xeNaglowek != null)
            {
                       
                XElement xeOkresOd = xeNaglowek.Elements().FirstOrDefault(e => e.Name.LocalName == @"OkresOd");
                XElement xeOkresDo = xeNaglowek.Elements().FirstOrDefault(e => e.Name.LocalName == @"OkresDo");

                // Each date falls back to the current time when its element is missing or
                // DateTime.TryParse fails in the current culture.
                cp.AccountingPeriod.StartDate = DateTime.Now;
                cp.AccountingPeriod.EndDate = DateTime.Now;

                if (xeOkresOd != null && DateTime.TryParse(xeOkresOd.Value, out DateTime dateOd))
                {
                    cp.AccountingPeriod.StartDate = dateOd;
                }

                if (xeOkresDo != null && DateTime.TryParse(xeOkresDo.Value, out DateTime dateDo))
                {
                    cp.AccountingPeriod.EndDate = dateDo;
                }


                if (_PeriodableCompanyKinds.Any(s => cp.CompanyKind.Contains(s)))
                {
                    var financialYears = accountingService.GetFinancialYears();

                    if (financialYears != null && financialYears.Any())
                    {
                        // The first financial year that contains both period dates wins. A period
                        // that runs past the year's end, or starts before its beginning, matches
                        // no year, and FinancialYearId and Name are left unset.
                        var matchingYear = financialYears.FirstOrDefault
                        (fy =>
                            fy.StartDate.Date <= cp.AccountingPeriod.StartDate &&
                            fy.StartDate.Date <= cp.AccountingPeriod.EndDate &&
                            fy.EndDate.Date >= cp.AccountingPeriod.StartDate &&
                            fy.EndDate.Date >= cp.AccountingPeriod.EndDate
                        );

                        if (matchingYear != null)
                        {
                            cp.AccountingPeriod.FinancialYearId = matchingYear.Id;
                            cp.AccountingPeriod.Name = matchingYear.Name;
                        }
                    }
                }
            }

            // Najpierw przechodzimy po wszystkich opcjonalnych elementach interface'u 
            // i sprawdzamy, czy są w załadowanym dokumencie

            foreach (var sue in sel.Where(s => s.Optional))
            {
                // Optional elements are found by exact local name at any depth and in any
                // namespace; when absent, Checked is left as it was.
                var xeSueName = xDoc.Descendants().FirstOrDefault(e => e.Name.LocalName == sue.Name);

                if (xeSueName != null)
                {
                    sue.Checked = true;

                    if (sue.Choices == null)
                    {
                        continue;
                    }

                    // For each choice group, the first item whose name appears below the element
                    // becomes selected; the break leaves only the item loop, so every group gets
                    // its own selection.
                    foreach (var suec in sue.Choices)
                    {
                        foreach (var i in suec.Items)
                        {
                            if (xeSueName.Descendants().Any(e => e.Name.LocalName == i.Name))
                            {
                                suec.SelectedItem = i;
                                break;
                            }
                        }
                    }
                }

                if (sue.IsUnbounded)
                {
                    // Counts every element whose name contains sue.Name as a substring, except
                    // names containing Opis. For a name X, elements X, X_1 and XY count but XOpis
                    // does not, and the count is 0 when none exist.
                    var count = xDoc.Descendants().Count(e => e.Name.LocalName.Contains(sue.Name) && !e.Name.LocalName.Contains("Opis"));

                    cp.ElementsThresholds.Add(
                        new MultipleElement(sue.Name, count)
                        );
                }
            }

            // Teraz sytuacja odwrotna, przechodzimy po wszystkich elementach nieopcjonalnych
            foreach (var sue in sel.Where(s => !s.Optional))
            {
                // Required elements are located by substring match on the local name, unlike the
                // exact match used for optional ones, and the first hit is used.
                var xeSueName = xDoc.Descendants().FirstOrDefault(e => e.Name.LocalName.Contains(sue.Name));
                
                // Choices must be non-null for required elements, as it is iterated here without a
                // check.
                foreach (var suec in sue.Choices)
                {
                    foreach (var i in suec.Items)
                    {
                        // A top-level choice item matches when the found element itself has the
                        // item's name or has a descendant with it; a nested choice item matches
                        // only through a descendant.
                        if (suec.ParentChoice == null)
                        {
                            if (xeSueName == null || (xeSueName.Name.LocalName != i.Name && xeSueName.Descendants().FirstOrDefault(e => e.Name.LocalName == i.Name) == null))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (xeSueName == null || xeSueName.Descendants().FirstOrDefault(e => e.Name.LocalName == i.Name) == null)
                            {
                                continue;
                            }
                        }

                        if (xeSueName != null)
                        {
                            suec.SelectedItem = i;
                            break;
                        }
                    }
                }

                if (sue.IsUnbounded)
                {
                    var count = xDoc.Descendants().Count(e => e.Name.LocalName.Contains(sue.Name) && !e.Name.LocalName.Contains("Opis"));


                    cp.ElementsThresholds.Add(
                        new MultipleElement(sue.Name, count)
                        );
                }
            }



            // sel is passed in only after every Checked flag and selected item has been set on it.
            cp.InjectChoices( sel);

            // Runs after the choices are injected, because it adds TIdentyfikatorPodmiotu choices
            // based on the current Choices and the XSD path.
            SupplementMissingParameters(cp);

            if(IsXMLSigned(xDoc))
            {
                cp.Signed = true;
            }

            return cp;
        }

        /// <summary>
        /// True when no choice has TIdentyfikatorPodmiotu as parent. It reads the passed context,
        /// not the injected field, and needs its CreationParameters to be non-null.
        /// </summary>
        public bool HasMissingParameters(IJPK_SF_DocumentContext docContext)
        {
            if (!docContext.CreationParameters.Choices.Any(ch => ch.Parent == @"TIdentyfikatorPodmiotu"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Requires cp.XMLFilePath to point to a loadable file, since XDocument.Load throws
        /// otherwise. It then asks the schema for the elements of type TIdentyfikatorPodmiotu,
        /// given the current choices, and injects them into cp by type.
        /// </summary>
        public void SupplementMissingParameters(JPK_SF_CreationParameters cp)
        {
            var xDoc = XDocument.Load(cp.XMLFilePath);

            #region Uzupełnianie Subelementów na płytkie.

            cp.InjectChoiceByType(
                schemaUseService.FindElementsByTypeName(
                    cp.XSDFilePath,
                    @"TIdentyfikatorPodmiotu",
                    cp.Choices
                )
            );

            #endregion

        }

        /// <summary>
        /// Looks for an element with local name Signature at any depth below the root, in any
        /// namespace; the document must have a root.
        /// </summary>
        public bool IsXMLSigned(XDocument doc)
        {
            return doc.Root.Descendants().Any(e => e.Name.LocalName == "Signature");
        }
    }

}
