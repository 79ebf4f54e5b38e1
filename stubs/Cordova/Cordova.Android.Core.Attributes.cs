// Stand-in for the Cordova binding's plugin attribute (Cordova.Android.Core.Attributes): it names, for the binding's
// config, the class a plugin service name stands for. Here plugins are registered by the web view's owner (PluginEntry).
using System;

namespace Cordova.Android.Core.Attributes
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class PluginAttribute : Attribute
    {
        public PluginAttribute(string name, Type type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }
        public Type Type { get; }
    }
}
