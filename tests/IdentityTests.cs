/*
 * Checks how ids and names are derived for types, objects and adapters, and how the id that a
 * loaded add-on's proxy provides compares with plain ids. Own supplies its own id and name, while
 * Typed supplies neither, so its values come from its type. The last test builds the internal
 * SingletonAutomaticAdapter by reflection to compare the older path, used with
 * MissingInterfaceHandler, against the newer one.
 */
using System;
using PelviMex.AddOn;
using PelviMex.AddOn.Adapater;
using Xunit;

namespace PelviMex.Tests
{
	/// <summary>
	/// Ids and names of types and objects, old and new adapters, and the proxied id's equality.
	/// </summary>
	[Collection("host")]
	public class IdentityTests
	{
		private readonly ICore core;

		public IdentityTests(HostFixture fixture)
		{
			core = fixture.Core;
		}

		private class Own : ITypeIsIdentity, IContextUniqueIdentification
		{
			public string Id
			{
				get { return "own.id"; }
			}

			public string Name
			{
				get { return "Own"; }
			}
		}

		private class Typed : ITypeIsIdentity
		{
		}

		[Fact]
		public void IdsAndNamesComeFromTheTypeUnlessTheObjectHasItsOwn()
		{
			var typed = new Typed();
			var own = new Own();
			// A nested type's id is its full name, with a + between the outer and nested names.
			const string id = "PelviMex.Tests.IdentityTests+Typed";
			Assert.Equal(id, MissingInterfaceHandler2.GetProcessUniqueId(typeof(Typed)));
			Assert.Equal(id, MissingInterfaceHandler2.GetProcessUniqueId(typed));
			// The name turns each dot into an underscore and adds a leading underscore:
			// PelviMex.Tests.IdentityTests+Typed becomes _PelviMex_Tests_IdentityTests+Typed.
			Assert.Equal("_PelviMex_Tests_IdentityTests+Typed", MissingInterfaceHandler2.GetContextUniqueName(typed));
			Assert.Equal("own.id", MissingInterfaceHandler2.GetProcessUniqueId(own));
			Assert.Equal("Own", MissingInterfaceHandler2.GetContextUniqueName(own));
			// An object that already implements the requested interface is returned as itself.
			Assert.Same(own, MissingInterfaceHandler2.Get<IProcessUniqueIdentification>(own));
			// A plain object, with neither its own id nor ITypeIsIdentity, throws.
			Assert.Throws<NotImplementedException>(() => MissingInterfaceHandler2.GetProcessUniqueId(new object()));

			var adapter = TypeIsIdentityAdapterFactory.GetAdapter((object) typed);
			// The same object gets the same adapter, one object provides both identity interfaces,
			// and an adapter passed back in is returned unchanged.
			Assert.Same(adapter, TypeIsIdentityAdapterFactory.GetAdapter(typed));
			Assert.Same(adapter.ProvideType<IProcessUniqueIdentification>(), adapter.ProvideType<IContextUniqueIdentification>());
			Assert.Same(adapter, TypeIsIdentityAdapterFactory.GetAdapter((object) adapter));
			// A string is not ITypeIsIdentity, so no adapter is made and the call throws.
			Assert.Throws<NotImplementedException>(() => TypeIsIdentityAdapterFactory.GetAdapter((object) "text"));

			IContextUniqueIdentification named = new StringsToIContextUniqueIdentification("a.b", null);
			// A null name is derived from the id in the same way, so a.b gives _a_b; a name that
			// is given is kept.
			Assert.Equal("_a_b", named.Name);
			Assert.Equal("n", ((IContextUniqueIdentification) new StringsToIContextUniqueIdentification("a.b", "n")).Name);
			Assert.Equal("a.b", named.Id);
		}

		[Fact]
		public void AProxiedIdEqualsAnyIdOfTheSameString()
		{
			const string id = "ViewAddOns.ViewOmittedAddOn";
			CategoryAndViewTests.ViewAddOn(core, "ViewOmittedAddOn");
			var proxied = core.AddOnLoader.GetLoadedAddOnById(new StringToIProcessUniqueIdentification(id)).ProvideType<IProcessUniqueIdentification>();
			// The proxy's id equals any id with the same string and hashes like that string.
			Assert.True(proxied.Equals(new StringToIProcessUniqueIdentification(id)));
			Assert.False(proxied.Equals(new StringToIProcessUniqueIdentification("other")));
			Assert.Equal(id.GetHashCode(), proxied.GetHashCode());
			// op_Equality is looked up with the proxy's own type and the interface as its
			// parameters; comparing with null gives false.
			var equals = proxied.GetType().GetMethod("op_Equality", new[] {proxied.GetType(), typeof(IProcessUniqueIdentification)});
			Assert.True((bool) equals.Invoke(null, new object[] {proxied, new StringToIProcessUniqueIdentification(id)}));
			Assert.False((bool) equals.Invoke(null, new object[] {proxied, null}));
		}

		[Fact]
		public void TheOlderAdapterTakesIdAndNameFromTheSingletonsType()
		{
			const string id = "ViewAddOns.ViewOmittedAddOn";
			var singleton = (ISingleton) CategoryAndViewTests.ViewAddOn(core, "ViewOmittedAddOn");
			var adapter = (ITypeProvider) Activator.CreateInstance(typeof(Core).Assembly.GetType("PelviMex.AddOn.Adapater.SingletonAutomaticAdapter"), singleton);

			// The older adapter caches its id object, so two calls return the same one.
			var old = adapter.ProvideType<IProcessUniqueIdentification>();
			Assert.Equal(id, old.Id);
			Assert.Same(old, adapter.ProvideType<IProcessUniqueIdentification>());
			// Unlike MissingInterfaceHandler2, this name has no leading underscore:
			// ViewAddOns_ViewOmittedAddOn.
			Assert.Equal("ViewAddOns_ViewOmittedAddOn", adapter.ProvideType<IContextUniqueIdentification>().Name);
			Assert.Same(singleton, adapter.ProvideType<ISingleton>());
			// An interface the singleton does not implement comes back as null.
			Assert.Null(adapter.ProvideType<ILabeled>());

			// The older handler takes the id from the type's full name, or from the object's own
			// id when it has one.
			Assert.Equal(id, MissingInterfaceHandler.GetIdFromType(singleton.GetType()));
			Assert.Equal(id, MissingInterfaceHandler.GetIdFromIProcessUniqueIdentification(singleton));
			Assert.Equal("own.id", MissingInterfaceHandler.GetIdFromIProcessUniqueIdentification(new Own()));
		}
	}
}
