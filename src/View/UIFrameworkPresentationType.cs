/*
 * Shared marker object whose id, through the type-identity adapter, is its type's full name.
 */
namespace PelviMex.View
{
	public class UIFrameworkPresentationType : IUIFrameworkType, ITypeIsIdentity
	{
		public static readonly IUIFrameworkType Instance = new UIFrameworkPresentationType();
	}
}
