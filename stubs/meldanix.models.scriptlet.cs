// Stand-in for the host application's scriptlet model (meldanix.models.scriptlet): the error a
// property lookup raises when the machine does not report the property.
using System;

namespace meldanix.models.scriptlet
{
	public class PropertyNotAvailableException : Exception
	{
		public PropertyNotAvailableException(string property)
			: base("The property " + property + " is not available.")
		{
		}
	}
}
