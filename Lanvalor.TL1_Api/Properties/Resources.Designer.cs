namespace Lanvalor.TL1_Api.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("Lanvalor.TL1_Api.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string About_Copyright
        {
            get
            {
                return ResourceManager.GetString("About_Copyright", resourceCulture);
            }
        }

        public static string About_LicenseInfo
        {
            get
            {
                return ResourceManager.GetString("About_LicenseInfo", resourceCulture);
            }
        }

        public static string About_LicenseLink
        {
            get
            {
                return ResourceManager.GetString("About_LicenseLink", resourceCulture);
            }
        }

        public static string App_HelpLink
        {
            get
            {
                return ResourceManager.GetString("App_HelpLink", resourceCulture);
            }
        }

        public static string Dialog_Cancel
        {
            get
            {
                return ResourceManager.GetString("Dialog_Cancel", resourceCulture);
            }
        }

        public static string Dialog_OK
        {
            get
            {
                return ResourceManager.GetString("Dialog_OK", resourceCulture);
            }
        }
    }
}
