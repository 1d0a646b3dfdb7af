namespace PrilaDex.JPK_SF.ApplicationLayer.Conversions._1_2 {
    /// <summary>
    ///   Klasa zasobu o jednoznacznie określonych typach do wyszukiwania zlokalizowanych ciągów,
    ///   znaczników itp. dotyczących zasobu.
    /// </summary>
    // Ta klasa została wygenerowana automatycznie za pomocą klasy StronglyTypedResourceBuilder
    // przez narzędzie takie jak ResGen lub Visual Studio.
    // Aby dodać lub usunąć członka, edytuj plik .ResX, a następnie ponownie uruchom narzędzie ResGen
    // z opcją /str lub ponownie utwórz projekt programu VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Conversion {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Conversion() {
        }
        
        /// <summary>
        ///   Zwraca buforowane wystąpienie klasy ResourceManager używanej przez tę klasę.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PrilaDex.JPK_SF.ApplicationLayer.Conversions._1_2.Conversion", typeof(Conversion).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Zastępuje bieżącą właściwość CurrentUICulture wątku bieżącego dla
        ///   wszystkich przypadków przeszukiwania zasobów za pomocą tej klasy zasobu wpisanego silnie.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do SprFinASIWTysiacach.
        /// </summary>
        internal static string SprFinASIWTysiacach {
            get {
                return ResourceManager.GetString("SprFinASIWTysiacach", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do SprFinASIWZlotych.
        /// </summary>
        internal static string SprFinASIWZlotych {
            get {
                return ResourceManager.GetString("SprFinASIWZlotych", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do SprFinBankWTysiacach.
        /// </summary>
        internal static string SprFinBankWTysiacach {
            get {
                return ResourceManager.GetString("SprFinBankWTysiacach", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do SprFinBankWZlotych.
        /// </summary>
        internal static string SprFinBankWZlotych {
            get {
                return ResourceManager.GetString("SprFinBankWZlotych", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do SprFinDomMaklerskiWTysiacach.
        /// </summary>
        internal static string SprFinDomMaklerskiWTysiacach {
            get {
                return ResourceManager.GetString("SprFinDomMaklerskiWTysiacach", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do SprFinDomMaklerskiWZlotych.
        /// </summary>
        internal static string SprFinDomMaklerskiWZlotych {
            get {
                return ResourceManager.GetString("SprFinDomMaklerskiWZlotych", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do SprFinJednostkaInnaWTysiacach.
        /// </summary>
        internal static string SprFinJednostkaInnaWTysiacach {
            get {
                return ResourceManager.GetString("SprFinJednostkaInnaWTysiacach", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do SprFinJednostkaInnaWZlotych.
        /// </summary>
        internal static string SprFinJednostkaInnaWZlotych {
            get {
                return ResourceManager.GetString("SprFinJednostkaInnaWZlotych", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do SprFinJednostkaMalaWTysiacach.
        /// </summary>
        internal static string SprFinJednostkaMalaWTysiacach {
            get {
                return ResourceManager.GetString("SprFinJednostkaMalaWTysiacach", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do SprFinJednostkaMalaWZlotych.
        /// </summary>
        internal static string SprFinJednostkaMalaWZlotych {
            get {
                return ResourceManager.GetString("SprFinJednostkaMalaWZlotych", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do SprFinJednostkaMikroWTysiacach.
        /// </summary>
        internal static string SprFinJednostkaMikroWTysiacach {
            get {
                return ResourceManager.GetString("SprFinJednostkaMikroWTysiacach", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do SprFinJednostkaMikroWZlotych.
        /// </summary>
        internal static string SprFinJednostkaMikroWZlotych {
            get {
                return ResourceManager.GetString("SprFinJednostkaMikroWZlotych", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do SprFinMSKOKWTysiacach.
        /// </summary>
        internal static string SprFinMSKOKWTysiacach {
            get {
                return ResourceManager.GetString("SprFinMSKOKWTysiacach", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do SprFinMSKOKWZlotych.
        /// </summary>
        internal static string SprFinMSKOKWZlotych {
            get {
                return ResourceManager.GetString("SprFinMSKOKWZlotych", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do SprFinOpWTysiacach.
        /// </summary>
        internal static string SprFinOpWTysiacach {
            get {
                return ResourceManager.GetString("SprFinOpWTysiacach", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do SprFinOpWZlotych.
        /// </summary>
        internal static string SprFinOpWZlotych {
            get {
                return ResourceManager.GetString("SprFinOpWZlotych", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do SprFinSKOKWTysiacach.
        /// </summary>
        internal static string SprFinSKOKWTysiacach {
            get {
                return ResourceManager.GetString("SprFinSKOKWTysiacach", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do SprFinSKOKWZlotych.
        /// </summary>
        internal static string SprFinSKOKWZlotych {
            get {
                return ResourceManager.GetString("SprFinSKOKWZlotych", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do SprFinSkonsolidowanaJednostkaInnaWTysiacach.
        /// </summary>
        internal static string SprFinSkonsolidowanaJednostkaInnaWTysiacach {
            get {
                return ResourceManager.GetString("SprFinSkonsolidowanaJednostkaInnaWTysiacach", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do SprFinSkonsolidowanaJednostkaInnaWZlotych.
        /// </summary>
        internal static string SprFinSkonsolidowanaJednostkaInnaWZlotych {
            get {
                return ResourceManager.GetString("SprFinSkonsolidowanaJednostkaInnaWZlotych", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do SprFinSkonsolidowanyDomMaklerskiWTysiacach.
        /// </summary>
        internal static string SprFinSkonsolidowanyDomMaklerskiWTysiacach {
            get {
                return ResourceManager.GetString("SprFinSkonsolidowanyDomMaklerskiWTysiacach", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do SprFinSkonsolidowanyDomMaklerskiWZlotych.
        /// </summary>
        internal static string SprFinSkonsolidowanyDomMaklerskiWZlotych {
            get {
                return ResourceManager.GetString("SprFinSkonsolidowanyDomMaklerskiWZlotych", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do SprFinSkonsolidowanyZakladUbezpieczenWTysiacach.
        /// </summary>
        internal static string SprFinSkonsolidowanyZakladUbezpieczenWTysiacach {
            get {
                return ResourceManager.GetString("SprFinSkonsolidowanyZakladUbezpieczenWTysiacach", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do SprFinSkonsolidowanyZakladUbezpieczenWZlotych.
        /// </summary>
        internal static string SprFinSkonsolidowanyZakladUbezpieczenWZlotych {
            get {
                return ResourceManager.GetString("SprFinSkonsolidowanyZakladUbezpieczenWZlotych", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do SprFinZakladUbezpieczenWTysiacach.
        /// </summary>
        internal static string SprFinZakladUbezpieczenWTysiacach {
            get {
                return ResourceManager.GetString("SprFinZakladUbezpieczenWTysiacach", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do SprFinZakladUbezpieczenWZlotych.
        /// </summary>
        internal static string SprFinZakladUbezpieczenWZlotych {
            get {
                return ResourceManager.GetString("SprFinZakladUbezpieczenWZlotych", resourceCulture);
            }
        }
    }
}
