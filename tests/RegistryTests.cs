/*
 * Tests the core's navigation-links registry and its provider list against the ViewOmittedAddOn
 * view add-on, which CategoryAndViewTests.ViewAddOn loads. The small Links, Location and Wrapped
 * classes let each test choose the add-on, the location instance and the identity type it
 * registers.
 */
using System;
using System.Collections.Generic;
using PelviMex.AddOn;
using PelviMex.View;
using Xunit;

namespace PelviMex.Tests
{
	/// <summary>
	/// The navigation links registry and the providers, on the started host's core.
	/// </summary>
	[Collection("host")]
	public class RegistryTests
	{
		private readonly ICore core;

		public RegistryTests(HostFixture fixture)
		{
			core = fixture.Core;
		}

		/// <summary>
		/// A registry entry is looked up by the id of its AddOn together with its LocationType.
		/// </summary>
		private class Links : IViewNavigationLinks
		{
			public ITypeProvider AddOn { get; set; }
			public IViewNavigationLinksLocationType LocationType { get; set; }
		}

		/// <summary>
		/// top and side are two instances of this class, and lookups tell them apart, so a location
		/// is matched by instance and not by type.
		/// </summary>
		private class Location : IViewNavigationLinksLocationType
		{
		}

		[Fact]
		public void NavigationLinksAreFoundByAddOnAndLocationAndToldToThoseWaiting()
		{
			var id = new StringToIProcessUniqueIdentification("ViewAddOns.ViewOmittedAddOn");
			CategoryAndViewTests.ViewAddOn(core, "ViewOmittedAddOn");
			var addOn = core.AddOnLoader.GetLoadedAddOnById(id);
			var registry = core.NavigationLinksRegistry;
			Location top = new Location(), side = new Location();
			var told = new List<IViewNavigationLinks>();

			// Both subscriptions wait because no links exist yet. Adding links for top tells only
			// the top subscriber, once. After the second Add, the lookup returns later, but told
			// only gains later through the new call, so a subscription is used up by its first
			// addition and a call made when links already exist runs at once: told becomes links,
			// later.
			registry.ExecuteOrSubscribeToAddition(id, top, told.Add);
			registry.ExecuteOrSubscribeToAddition(id, side, told.Add);
			Assert.Empty(told);
			var links = new Links {AddOn = addOn, LocationType = top};
			registry.Add(links);
			Assert.Equal(new[] {links}, told);
			Assert.Same(links, registry.FindByTypeAndAddonId(id, top));
			Assert.Null(registry.FindByTypeAndAddonId(id, side));
			Assert.Null(registry.FindByTypeAndAddonId(new StringToIProcessUniqueIdentification("ViewAddOns.None"), top));

			var later = new Links {AddOn = addOn, LocationType = top};
			registry.Add(later);
			Assert.Same(later, registry.FindByTypeAndAddonId(id, top));
			registry.ExecuteOrSubscribeToAddition(id, top, told.Add);
			Assert.Equal(new[] {links, later}, told);
		}

		[Fact]
		public void ProvidersRefuseKnownIdsFallBackToAddOnsAndWrapOnceAnId()
		{
			var id = new StringToIProcessUniqueIdentification("ViewAddOns.ViewOmittedAddOn");
			var instance = CategoryAndViewTests.ViewAddOn(core, "ViewOmittedAddOn");
			var addOn = core.AddOnLoader.GetLoadedAddOnById(id);
			var providers = core.Providers;
			// Adding a second provider for an id that is already known throws a plain Exception
			// naming that id.
			Assert.Same(addOn, providers.FindById(id));
			Assert.Null(providers.FindById(new StringToIProcessUniqueIdentification("ViewAddOns.None")));
			var x = Assert.Throws<Exception>(() => providers.Add(TypeIsIdentityAdapterFactory.GetAdapter(instance)));
			Assert.Equal("Provider already known for process unique identifier: ViewAddOns.ViewOmittedAddOn", x.Message);

			// The proxy provider refuses IView but gives an instance wrapper. The wrapper maps an
			// add-on's instance back to its existing provider and wraps an unknown ITypeIsIdentity
			// object under its type's full name. Once that provider is added, a fresh Wrapped
			// instance maps to the same provider.
			var coreProxy = providers.FindById(new StringToIProcessUniqueIdentification("PelviMex.Provider.Proxy"));
			Assert.Throws<Exception>(() => coreProxy.ProvideType<IView>());
			var wrapper = coreProxy.ProvideType<IInstanceWrapper<object, ITypeProvider>>();
			Assert.Same(addOn, wrapper.WrapInstance(instance));
			var wrapped = wrapper.WrapInstance(new Wrapped());
			Assert.Equal(typeof(Wrapped).FullName, wrapped.ProvideType<IProcessUniqueIdentification>().Id);
			providers.Add(wrapped);
			Assert.Same(wrapped, providers.FindById(new StringToIProcessUniqueIdentification(typeof(Wrapped).FullName)));
			Assert.Same(wrapped, wrapper.WrapInstance(new Wrapped()));
			Assert.Throws<Exception>(() => providers.Add(wrapped));
		}

		/// <summary>
		/// Its identity is its type, so every instance shares one id.
		/// </summary>
		private class Wrapped : ITypeIsIdentity
		{
		}
	}
}
