// Stand-in for Accord.NET namespaces of Accord.Statistics that the program's files name only in using lines.
namespace Accord.Statistics.Filters { internal static class NamespaceMarker { } }
namespace Accord.Statistics.Models.Regression { internal static class NamespaceMarker { } }
namespace Accord.Statistics.Models.Regression.Fitting { internal static class NamespaceMarker { } }
namespace Accord.Statistics.Models.Regression.Multinomial { internal static class NamespaceMarker { } }
namespace Accord.Statistics.Models.Regression.PartialLeastSquares { internal static class NamespaceMarker { } }
namespace Accord.Statistics.Models.Fields { internal static class NamespaceMarker { } }
namespace Accord.Statistics.Models.Fields.Functions { internal static class NamespaceMarker { } }
namespace Accord.Statistics.Distributions { internal static class NamespaceMarker { } }
namespace Accord.Statistics.Distributions.DensityKernels { internal static class NamespaceMarker { } }
namespace Accord.Statistics.Distributions.Fitting { internal static class NamespaceMarker { } }
namespace Accord.Statistics.Distributions.Multivariate { internal static class NamespaceMarker { } }
namespace Accord.Statistics.Links { internal static class NamespaceMarker { } }
namespace Accord.Statistics.Analysis.Base { internal static class NamespaceMarker { } }
