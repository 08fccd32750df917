// Stand-in for Accord.NET namespaces that the program's files name only in using lines.
namespace Accord.Collections { internal static class NamespaceMarker { } }
namespace Accord.Controls { internal static class NamespaceMarker { } }
namespace Accord.Diagnostics { internal static class NamespaceMarker { } }
