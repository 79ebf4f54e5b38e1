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

        /// <summary>
        /// GetAttributeValue under the name the edition parsers use.
        /// </summary>
        public static string SafeAttributeValue(this XElement element, string attributeName)
        {
            return element.GetAttributeValue(attributeName);
        }

        /// <summary>
        /// GetElementValue that also accepts a null element (null result).
        /// </summary>
        public static string SafeElementValue(this XElement element, string name)
        {
            return element?.GetElementValue(name);
        }

        /// <summary>
        /// The child's text read as "true"/"false" (any case); missing or other text gives defaultValue.
        /// </summary>
        public static bool SafeBooleanElementValue(this XElement element, string name, bool defaultValue)
        {
            return bool.TryParse(element.SafeElementValue(name), out bool value) ? value : defaultValue;
        }
    }
}
