namespace ProTESTApp {
    /// <summary>
    ///   Texts of the client (Resource.resx; each key's text is the key itself).
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resource {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resource() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("ProTESTApp.Resource", typeof(Resource).Assembly);
                }
                return resourceMan;
            }
        }

        public static string IDS_ChineseReport {
            get {
                return ResourceManager.GetString("IDS_ChineseReport", resourceCulture);
            }
        }

        public static string IDS_EnglishReport {
            get {
                return ResourceManager.GetString("IDS_EnglishReport", resourceCulture);
            }
        }

        public static string IDS_LoginDlgTitle {
            get {
                return ResourceManager.GetString("IDS_LoginDlgTitle", resourceCulture);
            }
        }
    }
}
