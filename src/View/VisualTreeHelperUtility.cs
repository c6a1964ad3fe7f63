/*
 * Collects every visual descendant of type T below a WPF element, depth first, with each child
 * placed before its own descendants. The root itself is not included, and a null root gives null.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace PelviMex.View
{
	public class VisualTreeHelperUtility
	{
		public static List<T> GetElementsInTemplate<T>(DependencyObject dependencyObject) where T: class
		{
			if (dependencyObject == null)
				return null;
			var retList = new List<T>();

			int childrenCount = VisualTreeHelper.GetChildrenCount(dependencyObject);
			for (int i = 0; i < childrenCount; i++) {
				var child = VisualTreeHelper.GetChild(dependencyObject, i);
				var t = child as T;
				if (t != null)
					retList.Add(t);
				retList.AddRange(GetElementsInTemplate<T>(child));
			}
			return retList;
		}
	}
}
