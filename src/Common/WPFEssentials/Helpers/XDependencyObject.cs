using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Alreto.Common.WPFEssentials.Helpers;
internal static class XDependencyObject
{
    //Used to find the child of DependecyObject of parent with specific type
    public static T? FindChildOfType<T>(this DependencyObject? depObj) where T : DependencyObject
    {
        if (depObj == null) return null;

        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
        {
            var child = VisualTreeHelper.GetChild(depObj, i);
            var result = child as T ?? FindChildOfType<T>(child);

            if (result != null) return result;
        }
        return null;
    }

    //Used to find the immediate parent of a DependencyObject with a specific type when we know specifically of what type it inherits from
    public static T? FindParentOfType<T>(this DependencyObject? depObj) where T : DependencyObject
    {
        if (depObj == null) return null;

        DependencyObject? parentObject = VisualTreeHelper.GetParent(depObj);

        // Matches the exact type only; subclasses of T are passed by.
        while (parentObject != null && parentObject.GetType() != typeof(T))
        {
            parentObject = VisualTreeHelper.GetParent(parentObject);
        }

        return (T?)parentObject;
    }

    //Used to find the immediate parent of a DependencyObject with a specific type when we "don't know specifically" of what type it inherits from
    public static T? FindParentThatInheritsType<T>(this DependencyObject? depObj) where T : DependencyObject
    {
        if (depObj == null) return null;

        DependencyObject? parentObject = VisualTreeHelper.GetParent(depObj);

        // IsSubclassOf excludes T itself, so an exact T parent is passed by.
        while (parentObject != null && !parentObject.GetType().IsSubclassOf(typeof(T)))
        {
            parentObject = VisualTreeHelper.GetParent(parentObject);
        }

        return (T?)parentObject;
    }

    //Used to find a dependency object of a specific type by traversing down the tree hierarchy, knowning its exact name
    public static T? FindVisualChildByName<T>(this DependencyObject parent, string name) where T : DependencyObject
    {
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            // The first element whose name matches is returned even when it is not a T, in which
            // case the result is null and the search stops.
            if (child.GetValue(FrameworkElement.NameProperty) as string == name) return child as T;

            var foundChild = FindVisualChildByName<T>(child, name);
            if (foundChild != null) return foundChild;
        }
        return null;
    }
}
