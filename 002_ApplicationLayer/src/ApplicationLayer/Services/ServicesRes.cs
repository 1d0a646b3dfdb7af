namespace PrilaDex.JPK_SF.ApplicationLayer.Services {
    /// <summary>
    ///   Klasa zasobu ciągu znaków z określonym typem itp.
    /// </summary>
    // Wygenerowane automatycznie za pomocą klasy StronglyTypedResourceBuilder
    // przez narzędzie takie jak ResGen lub Visual Studio.
    // Aby dodać lub usunąć członka, należy zedytować plik ResX, a następnie
    // ponownie uruchomić element ResGen z opcją /str lub przebudować projekt programu VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ServicesRes {
        
        /// <summary>
        /// This is created on first use. Concurrent first calls may each create an instance, and
        /// each one reads the same embedded resources.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// While this is null, lookups use the calling thread's CurrentUICulture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// All members are static, so the class is never instantiated. The attribute marks this
        /// constructor as intentionally uncalled.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ServicesRes() {
        }
        
        /// <summary>
        ///   Zwraca buforowane wystąpienie klasy ResourceManager używane przez tę klasę.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must equal the namespace plus the class name of the embedded
                    // .resx. Renaming either one without regenerating makes every lookup throw
                    // MissingManifestResourceException.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PrilaDex.JPK_SF.ApplicationLayer.Services.ServicesRes", typeof(ServicesRes).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Przesłania bieżącą właściwość CurrentUICulture wątku bieżącego dla wszystkich
        ///   przypadków przeszukiwania zasobów, używając tej silnie typizowanej klasy zasobów.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            // The field is static, so setting it changes the culture for every property of this
            // class across the process, not just for one caller.
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Udane zakończenie importu. Dane aktualnego podmiotu zostały zaimportowane..
        /// </summary>
        internal static string CompanyDataImported {
            get {
                // Each key is the property name and must match an entry in the .resx. GetString
                // returns null when the key is found in no culture, including the neutral one.
                return ResourceManager.GetString("CompanyDataImported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Nieudane zakończenie importu. Dane aktualnego podmiotu nie zostały zaimportowane. Szczegóły w pliku logów..
        /// </summary>
        internal static string CompanyDataNotImported {
            get {
                return ResourceManager.GetString("CompanyDataNotImported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Nie wybrano pliku csv.....
        /// </summary>
        internal static string EmptyCsvFilePath {
            get {
                return ResourceManager.GetString("EmptyCsvFilePath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Czy na pewno zaimportować dane dla bieżącego podmiotu z pliku?.
        /// </summary>
        internal static string ImportAreYouSure {
            get {
                return ResourceManager.GetString("ImportAreYouSure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Okres dla bieżącej aktualizacji (często będący: miesiącem, kwartałem, rokiem) nie zgadza się z tym zawartym w pliku z danymi..
        /// </summary>
        internal static string ImportDifferentPeriod {
            get {
                return ResourceManager.GetString("ImportDifferentPeriod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Dane w pliku zostały przygotowane z inną precyzją zaokrąglania. Ma to wpływ na prezentację danych księgowych jednostki w systemie..
        /// </summary>
        internal static string ImportDifferentRoundAmount {
            get {
                return ResourceManager.GetString("ImportDifferentRoundAmount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Zakończony import dla bieżącego okresu..
        /// </summary>
        internal static string ImportFinished {
            get {
                return ResourceManager.GetString("ImportFinished", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Nie zaimportowano danych. Sprawdź poprawność systemową wybranego pliku..
        /// </summary>
        internal static string NoDataImported {
            get {
                return ResourceManager.GetString("NoDataImported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Dane pozycji formularza zostały zaimportowane..
        /// </summary>
        internal static string StatementPositionsImported {
            get {
                return ResourceManager.GetString("StatementPositionsImported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Część danych nie została zaimportowana. Sprawdź plik logów..
        /// </summary>
        internal static string StatementPositionsNotImportedWarning {
            get {
                return ResourceManager.GetString("StatementPositionsNotImportedWarning", resourceCulture);
            }
        }
    }
}
