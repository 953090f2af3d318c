namespace FileWatcher.Properties
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.Reflection;
    using System.Resources;

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0"), DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    ResourceManager temp = new ResourceManager("FileWatcher.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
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

        internal static string CompanyName => ResourceManager.GetString("CompanyName", resourceCulture);

        internal static string CompanyVerificationKey => ResourceManager.GetString("CompanyVerificationKey", resourceCulture);

        internal static Bitmap edv_dradalio_logo => (Bitmap)ResourceManager.GetObject("edv-dradalio_logo", resourceCulture);

        internal static string EnsureProductRuntime_EvaluationExpired_Message => ResourceManager.GetString("EnsureProductRuntime_EvaluationExpired_Message", resourceCulture);

        internal static string LicenseInvalidMessage => ResourceManager.GetString("LicenseInvalidMessage", resourceCulture);

        internal static string LicenseReachedMaxUserCount => ResourceManager.GetString("LicenseReachedMaxUserCount", resourceCulture);

        internal static string MultiLicenseUsage => ResourceManager.GetString("MultiLicenseUsage", resourceCulture);

        internal static string VerificationPublicKey => ResourceManager.GetString("VerificationPublicKey", resourceCulture);
    }
}
