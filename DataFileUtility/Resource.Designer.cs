namespace DataFileUtility {
    /// <summary>
    ///   The tool's texts (Resource.resx); each key's text is the key itself. Public, as the
    ///   XAML reads it through x:Static.
    /// </summary>
    public class Resource {

        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("DataFileUtility.Resource", typeof(Resource).Assembly);
                }
                return resourceMan;
            }
        }

        public static string IDS_AuthActive {
            get {
                return ResourceManager.GetString("IDS_AuthActive");
            }
        }

        public static string IDS_Cancel {
            get {
                return ResourceManager.GetString("IDS_Cancel");
            }
        }

        public static string IDS_Close {
            get {
                return ResourceManager.GetString("IDS_Close");
            }
        }

        public static string IDS_CreateTime {
            get {
                return ResourceManager.GetString("IDS_CreateTime");
            }
        }

        public static string IDS_DownloadFile {
            get {
                return ResourceManager.GetString("IDS_DownloadFile");
            }
        }

        public static string IDS_FILE {
            get {
                return ResourceManager.GetString("IDS_FILE");
            }
        }

        public static string IDS_FileConvert {
            get {
                return ResourceManager.GetString("IDS_FileConvert");
            }
        }

        public static string IDS_FileName {
            get {
                return ResourceManager.GetString("IDS_FileName");
            }
        }

        public static string IDS_FileSize {
            get {
                return ResourceManager.GetString("IDS_FileSize");
            }
        }

        public static string IDS_Folder {
            get {
                return ResourceManager.GetString("IDS_Folder");
            }
        }

        public static string IDS_NotDL950WDFFile {
            get {
                return ResourceManager.GetString("IDS_NotDL950WDFFile");
            }
        }

        public static string IDS_Ok {
            get {
                return ResourceManager.GetString("IDS_Ok");
            }
        }

        public static string IDS_Recording {
            get {
                return ResourceManager.GetString("IDS_Recording");
            }
        }

        public static string IDS_Type {
            get {
                return ResourceManager.GetString("IDS_Type");
            }
        }
    }
}
