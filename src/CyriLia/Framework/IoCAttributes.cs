using System;

namespace CyriLia.Framework
{
    /// <summary>
    /// App.LoadInstance registers the class as a lazy singleton under its interfaces (or only under
    /// SpecificType), and dynamically under its own type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class LazySingletonIoCAttribute : Attribute
    {
        public Type SpecificType { get; set; }
    }

    /// <summary>
    /// App.LoadInstance registers the class dynamically (a new instance each resolve) under its
    /// interfaces, or only under SpecificType.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class InstanceIoCAttribute : Attribute
    {
        public Type SpecificType { get; set; }
    }
}
