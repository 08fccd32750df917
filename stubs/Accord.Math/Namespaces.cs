// Stand-in for Accord.NET namespaces of Accord.Math that the program's files name only in using lines.
namespace Accord.Math.Decompositions { internal static class NamespaceMarker { } }
namespace Accord.Math.Optimization { internal static class NamespaceMarker { } }
namespace Accord.Math.Distances { internal static class NamespaceMarker { } }
namespace Accord.Math.Comparers { internal static class NamespaceMarker { } }
namespace Accord.Math.Differentiation { internal static class NamespaceMarker { } }
namespace Accord.Math.Transforms { internal static class NamespaceMarker { } }
