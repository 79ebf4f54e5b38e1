using System.Xml.Linq;

namespace CyriLia.Framework.Extensions
{
    public static class XmlExtensions
    {
        /// <summary>
        /// A null element or missing attribute gives null. Values are trimmed.
        /// </summary>
        public static string GetAttributeValue(this XElement element, string attributeName)
        {
            var value = element?.Attribute(attributeName);
            return value?.Value.Trim();
        }

        public static string GetElementValue(this XContainer element, string name)
        {
            var value = element.GetElement(name);
            return value?.Value.Trim();
        }

        /// <summary>
        /// Returns the first child with that name, or null when the container is null.
        /// </summary>
        public static XElement GetElement(this XContainer element, string name)
        {
            return element?.Element(name);
        }
    }
}
