/*
 * Predicates that classify elements of a layout XML. They check the element name (page,
 * dynamicAds, sub, tap) and the exact, case-sensitive text of its orientation, type, asset and
 * color attributes. Sub-asset checks require both a "sub" element and a matching type value, so a
 * non-sub element with type="Image" is not an image. Most checks call element.Attribute directly
 * and need a non-null element. IsScroll, IsSub, IsTapEvent and GetColorAttribute accept null and
 * give false or 0.
 */
using System.Security.Cryptography;
using System.Xml.Linq;
using Android.Content.Res;
using PCLStorage;
using CyriLia.Framework.Config;
using CyriLia.Framework.IO;

namespace CyriLia.Framework.Extensions
{
    public static class RichPackXmlExtensions
    {
        public static bool IsPage(this XElement element)
        {
            return element.Name == "page";
        }

        public static bool IsDynamicAd(this XElement element)
        {
            return element.Name == "dynamicAds";
        }
        
        /// <summary>
        /// Reads only the orientation attribute, and gives "" rather than null when it is absent.
        /// </summary>
        public static string GetAttribute(this XElement element)
        {
            var attribute = element.Attribute("orientation");
            if (attribute != null)
            {
                return attribute.Value;
            }
            return "";
        }

        public static bool IsPortraitPage(this XElement element)
        {
            var attribute = element.Attribute("orientation");
            // Equals is ordinal and case-sensitive, so "Portrait" or " portrait" does not match.
            return (attribute != null && attribute.Value.Equals("portrait"));
        }

        public static bool IsLandscapePage(this XElement element)
        {
            var attribute = element.Attribute("orientation");
            return (attribute != null && attribute.Value.Equals("landscape"));
        }

        public static bool IsDynamicPortraitPage(this XElement element)
        {
            var attribute = element.Attribute("orientation");
            return (attribute != null && attribute.Value.Equals("dynamicPortrait"));
        }


        public static bool IsDynamicLandscapePage(this XElement element)
        {
            var attribute = element.Attribute("orientation");
            return (attribute != null && attribute.Value.Equals("dynamicLandscape"));
        }

        // Métodos para recuperar o tipo de sub-asset
        public static bool IsView(this XElement element)
        {
            var attribute = element.Attribute("type");
            // Both conditions must hold: an element named "sub" with type exactly "View".
            return IsSub(element) && (attribute != null && attribute.Value.Equals("View"));
        }

        public static bool IsPDF(this XElement element)
        {
            var attribute = element.Attribute("type");
            return IsSub(element) && (attribute != null && attribute.Value.Equals("PDF"));
        }

        // asset pdf que usamos como layout e não como assets destacado no layout
        public static bool IsPDFAsset(this XElement element)
        {
            var attribute = element.Attribute("type");
            // "PDFX" and "PDF" are compared exactly, so one element never satisfies both IsPDF and
            // IsPDFAsset.
            return IsSub(element) && (attribute != null && attribute.Value.Equals("PDFX"));
        }
        
        public static bool IsFragment(this XElement element)
        {
            var attribute = element.Attribute("type");
            return IsSub(element) && (attribute != null && attribute.Value.Equals("FragmentedImage"));
        }

        public static bool IsImage(this XElement element)
        {
            var attribute = element.Attribute("type");
            return IsSub(element) && (attribute != null && attribute.Value.Equals("Image"));
        }

        public static bool IsWebView(this XElement element)
        {
            // A WebView sub with no asset attribute matches here, and one with an asset attribute
            // matches IsWebViewUsingAsset. Each WebView sub therefore matches exactly one of the
            // two.
            if (element.Name == "sub")
            {
                var attribute = element.Attribute("type");
                // asset na pasta .webView usado para html
                var attributeAsset = element.Attribute("asset");
                return IsSub(element) && (attribute != null && attribute.Value.Equals("WebView") && attributeAsset == null);
            }
            return false;
        }

        // asset para layout que é o html
        public static bool IsWebViewUsingAsset(this XElement element)
        {
            if (element.Name == "sub")
            {
                var attribute = element.Attribute("type");
                // asset na pasta .webView usado para html
                var attributeAsset = element.Attribute("asset");
                return IsSub(element) && (attribute != null && attribute.Value.Equals("WebView") && attributeAsset != null);
            }
            return false;
        }

        public static bool IsVideo(this XElement element)
        {
            var attribute = element.Attribute("type");
            return IsSub(element) && (attribute != null && attribute.Value.Equals("Video"));
        }

        public static bool Is360(this XElement element)
        {
            var attribute = element.Attribute("type");
            // "360" is compared as text, the same way as the other type names.
            return IsSub(element) && (attribute != null && attribute.Value.Equals("360"));
        }

        public static bool IsDynamic(this XElement element)
        {
            var attribute = element.Attribute("type");
            return IsSub(element) && (attribute != null && attribute.Value.Equals("Dynamic"));
        }

        public static bool IsStateContainer(this XElement element)
        {
            var attribute = element.Attribute("type");
            return IsSub(element) && (attribute != null && attribute.Value.Equals("StateContainer"));
        }


        public static bool IsText(this XElement element)
        {
            var attribute = element.Attribute("type");
            return IsSub(element) && (attribute != null && attribute.Value.Equals("Text"));
        }

        public static bool IsScroll(this XElement element)
        {
            // The null-conditional operators make a null element give false instead of throwing.
            var attribute = element?.Attribute("type");
            return IsSub(element) && attribute?.Value == "Scroll";
        }

        public static bool IsSub(this XElement element)
        {
            // For a null element the left side is null, which is not equal to "sub", so the result
            // is false.
            return element?.Name == "sub";
        }

        public static bool IsTapEvent(this XElement element)
        {
            return element?.Name == "tap";
        }

        public static uint GetColorAttribute(this XElement element)
        {
            var attribute = element?.Attribute("color");
            if (attribute != null)
            {
                // Parsed as base-16 text; "FF0000FF" gives 4278190335. A missing attribute gives
                // 0. Non-hex text throws FormatException, and more than eight hex digits overflow.
                return System.Convert.ToUInt32(attribute.Value, 16);
            }
            return 0;
        }
    }
}
