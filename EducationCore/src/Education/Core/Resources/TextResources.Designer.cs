namespace Education.Core.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class TextResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal TextResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Education.Core.Resources.TextResources", typeof(TextResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string FehlerBeiDerVersionsüberprüfung {
            get {
                return ResourceManager.GetString("FehlerBeiDerVersionsüberprüfung", resourceCulture);
            }
        }
        
        internal static string HinweisEsConfigException {
            get {
                return ResourceManager.GetString("HinweisEsConfigException", resourceCulture);
            }
        }
        
        internal static string HinweisRefreshAuthTokenException {
            get {
                return ResourceManager.GetString("HinweisRefreshAuthTokenException", resourceCulture);
            }
        }
        
        internal static string MeldungEsUserAusCache {
            get {
                return ResourceManager.GetString("MeldungEsUserAusCache", resourceCulture);
            }
        }
        
        internal static string MeldungGetAuthTokenAsyncEsServerNotFoundException {
            get {
                return ResourceManager.GetString("MeldungGetAuthTokenAsyncEsServerNotFoundException", resourceCulture);
            }
        }
        
        internal static string MeldungGetAuthTokenAsyncEsWsCallException {
            get {
                return ResourceManager.GetString("MeldungGetAuthTokenAsyncEsWsCallException", resourceCulture);
            }
        }
        
        internal static string MeldungGetAuthTokenAsyncEsWsRespponseException {
            get {
                return ResourceManager.GetString("MeldungGetAuthTokenAsyncEsWsRespponseException", resourceCulture);
            }
        }
        
        internal static string MeldungGetAuthUserAsyncEsConfigException {
            get {
                return ResourceManager.GetString("MeldungGetAuthUserAsyncEsConfigException", resourceCulture);
            }
        }
        
        internal static string MeldungGetAuthUserAsyncEsUnauthorizedAccessException {
            get {
                return ResourceManager.GetString("MeldungGetAuthUserAsyncEsUnauthorizedAccessException", resourceCulture);
            }
        }
        
        internal static string MeldungGetAuthUserAsyncEsUnauthorizedAccessException2 {
            get {
                return ResourceManager.GetString("MeldungGetAuthUserAsyncEsUnauthorizedAccessException2", resourceCulture);
            }
        }
        
        internal static string MeldungGetAuthUserAsyncGetRefreshToken {
            get {
                return ResourceManager.GetString("MeldungGetAuthUserAsyncGetRefreshToken", resourceCulture);
            }
        }
        
        internal static string MeldungGetUserAsyncEsServerNotFoundException {
            get {
                return ResourceManager.GetString("MeldungGetUserAsyncEsServerNotFoundException", resourceCulture);
            }
        }
        
        internal static string MeldungGetUserAsyncEsWsCallException {
            get {
                return ResourceManager.GetString("MeldungGetUserAsyncEsWsCallException", resourceCulture);
            }
        }
        
        internal static string MeldungGetUserAsyncEsWsResponseException {
            get {
                return ResourceManager.GetString("MeldungGetUserAsyncEsWsResponseException", resourceCulture);
            }
        }
        
        internal static string MeldungGetUserAsyncEsWsUnauthorizedException {
            get {
                return ResourceManager.GetString("MeldungGetUserAsyncEsWsUnauthorizedException", resourceCulture);
            }
        }
        
        internal static string MeldungReadKompatibilitaetInfoServerNotFound {
            get {
                return ResourceManager.GetString("MeldungReadKompatibilitaetInfoServerNotFound", resourceCulture);
            }
        }
        
        internal static string MeldungRefreshAuthTokenAsyncEsWsCallException {
            get {
                return ResourceManager.GetString("MeldungRefreshAuthTokenAsyncEsWsCallException", resourceCulture);
            }
        }
        
        internal static string MeldungRefreshAuthTokenAsyncEsWsRespponseException {
            get {
                return ResourceManager.GetString("MeldungRefreshAuthTokenAsyncEsWsRespponseException", resourceCulture);
            }
        }
        
        internal static string PrüfungNichtMöglichInternetVerbindungPrüfen {
            get {
                return ResourceManager.GetString("PrüfungNichtMöglichInternetVerbindungPrüfen", resourceCulture);
            }
        }
    }
}
