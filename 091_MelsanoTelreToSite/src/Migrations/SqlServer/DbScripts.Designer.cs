namespace Melsano.TelreTo.Site.Migrations.SQLServer {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class DbScripts {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal DbScripts() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Melsano.TelreTo.Site.Migrations.SQLServer.DbScripts", typeof(DbScripts).Assembly);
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
        
        internal static string AddStandardPolicies {
            get {
                return ResourceManager.GetString("AddStandardPolicies", resourceCulture);
            }
        }
        
        internal static string CleanClientSideSignatures {
            get {
                return ResourceManager.GetString("CleanClientSideSignatures", resourceCulture);
            }
        }
        
        internal static string Hangfire_1_6_12_down {
            get {
                return ResourceManager.GetString("Hangfire_1_6_12_down", resourceCulture);
            }
        }
        
        internal static string Hangfire_1_6_12_up {
            get {
                return ResourceManager.GetString("Hangfire_1_6_12_up", resourceCulture);
            }
        }
        
        internal static string Invoice_down {
            get {
                return ResourceManager.GetString("Invoice_down", resourceCulture);
            }
        }
        
        internal static string Invoice_up {
            get {
                return ResourceManager.GetString("Invoice_up", resourceCulture);
            }
        }
        
        internal static string TempFileToLocalBlob {
            get {
                return ResourceManager.GetString("TempFileToLocalBlob", resourceCulture);
            }
        }
    }
}
