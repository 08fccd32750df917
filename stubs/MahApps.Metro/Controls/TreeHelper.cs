// Stand-in for MahApps.Metro's TreeHelper: written from the program's callers, which walk the
// children of a panel (GetChildObjects().Count() / .ElementAt(k)).
using System.Collections.Generic;
using System.Windows;

namespace MahApps.Metro.Controls
{
    public static class TreeHelper
    {
        /// <summary>The logical children of parent that are dependency objects, in order.</summary>
        public static IEnumerable<DependencyObject> GetChildObjects(this DependencyObject parent)
        {
            if (parent == null) yield break;
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
                if (child is DependencyObject d) yield return d;
        }
    }
}
