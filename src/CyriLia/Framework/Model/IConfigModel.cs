/*
 * Describes a config entry typed by ConfigType; it stores its value as a string and offers
 * read-only bool and int views of it.
 */
using CyriLia.Framework.Config;
using CyriLia.Framework.Repository;

namespace CyriLia.Framework.Model
{
    public interface IConfigModel : IModel
    {
        int Id { get; set; }

        ConfigType ConfigType { get; set; }

        string Value { get; set; }

        bool ValueAsBool { get; }
        int ValueAsInt { get; }
    }
}
