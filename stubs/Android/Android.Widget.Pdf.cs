// Stand-in for the Android host's menu resources as PopupMenu.Inflate reads them (019 PDF selection options): the
// <item> entries of a menu file under the app's resources, with their ids and titles.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Android.Widget
{
    internal static class MenuFile
    {
        /// <summary>The items of the menu file of a resource id, in file order (none when there is no file).</summary>
        internal static IEnumerable<(int Id, string Title)> Items(int menuRes)
        {
            var file = Android.Content.Res.Resources.LayoutFile(menuRes);
            if (file == null)
                return Enumerable.Empty<(int, string)>();
            return XDocument.Load(file).Descendants("item").Select(item => (
                Android.Views.Xml.IdOf((string)item.Attribute(XName.Get("id", Android.Views.Xml.Android))),
                Android.Content.Res.Resources.Text((string)item.Attribute(XName.Get("title", Android.Views.Xml.Android)))))
                .ToList();
        }
    }
}
