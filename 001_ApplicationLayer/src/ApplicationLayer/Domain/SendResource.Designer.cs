namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly-typed access to SendResource.resx (JPK gateway addresses and their encryption certificates, kept as Base64 text).
    /// </summary>
    internal class SendResource
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("PrilaDex.JPK.ApplicationLayer.Domain.SendResource", typeof(SendResource).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string MFUrlService => ResourceManager.GetString("MFUrlService", Culture);

        internal static string TestUrlService => ResourceManager.GetString("TestUrlService", Culture);

        internal static byte[] e_dokumenty_mf_gov_pl_20270707 => System.Convert.FromBase64String(ResourceManager.GetString("e_dokumenty_mf_gov_pl_20270707", Culture));

        internal static byte[] test_e_dokumenty_mf_gov_pl_20270707 => System.Convert.FromBase64String(ResourceManager.GetString("test_e_dokumenty_mf_gov_pl_20270707", Culture));
    }
}
