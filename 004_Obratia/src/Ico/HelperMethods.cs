/*
 * Static helpers that walk the WPF visual tree: upward to the nearest ancestor of a given type,
 * upward to the topmost element, and downward depth-first to the first descendant of a given type.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Media;
using Obratia.Outrun.Utilities.Logging;
using Obratia.Ico.DataModel;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;

namespace Obratia.Ico
{
  public static class HelperMethods
  {
    public static T FindAnchestor<T>(DependencyObject current) where T : DependencyObject
    {
      do
      {
        if (current is T)
        {
          return (T)current;
        }
        // The walk stops at the first object that is not a Visual and returns null instead of
        // asking it for a parent.
        if (current is Visual)
        {
          current = VisualTreeHelper.GetParent(current);
        }
        else
        {
          return default(T);
        }
      } while (current != null);
      return default(T);
    }

    public static T GetLayoutRoot<T>(DependencyObject current) where T : DependencyObject
    {
      while (VisualTreeHelper.GetParent(current) != null)
      {
        current = VisualTreeHelper.GetParent(current);
      }
      // The cast throws if the topmost element is not a T.
      return (T)current;
    }
    public static T GetVisualChild<T>(Visual parent) where T : Visual
    {
      T child = default(T);

      int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
      for (int i = 0; i < numVisuals; i++)
      {
        Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
        child = v as T;
        if (child == null)
        {
          // Depth-first: child i's whole subtree is searched before child i+1, so the first match
          // in that order wins.
          child = GetVisualChild<T>(v);
        }
        if (child != null)
        {
          break;
        }
      }
      return child;
    }
  }
}
