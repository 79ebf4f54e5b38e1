// Stand-in for the Android host's namespaces that the app only imports (using directives) and never calls into.
namespace Android.Sax { internal sealed class NamespaceMarker { } }
namespace Android.Annotation { internal sealed class NamespaceMarker { } }
namespace Android.OS.Health { internal sealed class NamespaceMarker { } }
namespace Android.Support.V4.Media.Session { internal sealed class NamespaceMarker { } }
