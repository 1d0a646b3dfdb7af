namespace PrilaDex.JPK.ApplicationLayer.Serializers
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly-typed access to SerializerResource.resx (XML header, namespaces, templates and schema texts of the serializers).
    /// </summary>
    internal class SerializerResource
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("PrilaDex.JPK.ApplicationLayer.Serializers.SerializerResource", typeof(SerializerResource).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string JPK_versionXmlHeader => ResourceManager.GetString("JPK_versionXmlHeader", Culture);

        internal static string JPK_w3orgNamespace => ResourceManager.GetString("JPK_w3orgNamespace", Culture);
    }
}
