// Stand-in for Accord.NET namespaces of Accord.Neuro that the program's files name only in using lines.
namespace Accord.Neuro.Networks { internal static class NamespaceMarker { } }
namespace Accord.Neuro.ActivationFunctions { internal static class NamespaceMarker { } }
namespace Accord.Neuro.Neurons { internal static class NamespaceMarker { } }
