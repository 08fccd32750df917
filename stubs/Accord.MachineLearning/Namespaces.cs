// Stand-in for Accord.NET namespaces of Accord.MachineLearning that the program's files name only in using lines.
namespace Accord.MachineLearning.DecisionTrees { internal static class NamespaceMarker { } }
namespace Accord.MachineLearning.DecisionTrees.Learning { internal static class NamespaceMarker { } }
namespace Accord.MachineLearning.DecisionTrees.Rules { internal static class NamespaceMarker { } }
namespace Accord.MachineLearning.Bayes { internal static class NamespaceMarker { } }
namespace Accord.MachineLearning.Performance { internal static class NamespaceMarker { } }
namespace Accord.MachineLearning.Rules { internal static class NamespaceMarker { } }
namespace Accord.MachineLearning.Boosting.Learners { internal static class NamespaceMarker { } }
