namespace MelviRix.Test.Panel {
    /// <summary>
    ///   Texts of the panels (Resource.resx; each key's text is the key itself).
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
                    resourceMan = new global::System.Resources.ResourceManager("MelviRix.Test.Panel.Resource", typeof(Resource).Assembly);
                }
                return resourceMan;
            }
        }

        public static string IDS_Even {
            get {
                return ResourceManager.GetString("IDS_Even", resourceCulture);
            }
        }

        public static string IDS_Odd {
            get {
                return ResourceManager.GetString("IDS_Odd", resourceCulture);
            }
        }

        public static string IDS_PortNo {
            get {
                return ResourceManager.GetString("IDS_PortNo", resourceCulture);
            }
        }

        public static string IDS_SampleRate {
            get {
                return ResourceManager.GetString("IDS_SampleRate", resourceCulture);
            }
        }

        public static string IDS_Search {
            get {
                return ResourceManager.GetString("IDS_Search", resourceCulture);
            }
        }
    }
}
