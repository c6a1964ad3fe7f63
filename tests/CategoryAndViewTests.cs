/*
 * Checks logical categories, views placed into the host's containers, creation on the UI thread
 * and the page registry, using add-ons from the ViewAddOns assembly loaded into the shared host.
 * The tests reach that assembly only by reflection: AddOnType resolves a type through the loaded
 * ViewOmittedAddOn instance, Static reads a public static field such as It, and Open completes a
 * goal by calling its static Open. A category type is first swapped for the nested Loading goal it
 * owns. Placement, registration and OnAfterLoaded run on other threads, so the tests poll through
 * WaitUntil and read snapshots of each add-on's Seen list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using meldanix;
using meldanix.controllers;
using PelviMex.AddOn;
using PelviMex.Loader;
using Xunit;

namespace PelviMex.Tests
{
	/// <summary>
	/// Categories, views placed into the host's containers, the UI thread and the page registry,
	/// through the add-ons of tests/AddOns/ViewAddOns.
	/// </summary>
	[Collection("host")]
	public class CategoryAndViewTests
	{
		private readonly ICore core;

		public CategoryAndViewTests(HostFixture fixture)
		{
			core = fixture.Core;
		}

		/// <summary>
		/// The instance of the loaded add-on ViewAddOns.name.
		/// </summary>
		internal static object ViewAddOn(ICore core, string name)
		{
			return StartTests.LoadedAddOn(core, "ViewAddOns." + name);
		}

		internal static Type AddOnType(ICore core, string name)
		{
			// Every test type is looked up in the assembly of the loaded ViewOmittedAddOn
			// instance, so that add-on must already be loaded. A name that assembly lacks makes
			// Assembly.GetType return null.
			return ViewAddOn(core, "ViewOmittedAddOn").GetType().Assembly.GetType("ViewAddOns." + name);
		}

		internal static void WaitUntil(Func<bool> condition, string what)
		{
			// SpinUntil polls for up to 20000 ms and returns false on timeout, which fails the
			// assertion with the given message.
			Assert.True(SpinWait.SpinUntil(condition, 20000), what);
		}

		private static object Static(Type type, string name)
		{
			// FlattenHierarchy lets a public static field declared on a base type be read through
			// the derived type. The field must exist, because GetValue is called on whatever
			// GetField returns.
			return type.GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null);
		}

		/// <summary>
		/// Completes a goal of the test add-ons (a category type: its Loading goal).
		/// </summary>
		private static void Open(Type goal)
		{
			// A type marked LogicalCategory is not the goal itself. Its base type's nested
			// Loading, closed over the category type, is the goal; for example, CategoryGroup
			// becomes that Loading closed over CategoryGroup.
			if (goal.GetCustomAttributes(typeof(LogicalCategoryAttribute), false).Length != 0)
			{
				goal = goal.BaseType.GetNestedType("Loading").MakeGenericType(goal);
			}
			// Open is found as a public static method, inherited or not, and is invoked with no
			// arguments.
			goal.GetMethod("Open", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).Invoke(null, null);
		}

		private static List<string> Seen(object view)
		{
			var seen = StartTests.Field<List<string>>(view, "Seen");
			// The add-on can still append from another thread, so the copy is taken under the
			// list's own lock and callers read the copy without locking.
			lock (seen) return seen.ToList();
		}

		[Fact]
		public void AddOnsOfALogicalCategoryLoadWithItAndAreListedUnderIt()
		{
			var group = AddOnType(core, "CategoryGroup");
			var category = (ILogicalCategory) Static(group, "It");
			var id = new StringToIProcessUniqueIdentification(group.FullName);
			int loading = 0, loaded = 0;
			var told = new List<string>();
			AddOnLoadedEventHandler tell = addOn => told.Add(MissingInterfaceHandler2.GetProcessUniqueId(addOn));
			// The loading callback counts and then completes the category's Loading goal, which
			// lets its member add-ons load; the loaded callback only counts.
			core.LogicalCategories.Add(category, () => { loading++; Open(group); }, () => loaded++);

			// Before BeginLoading no member is loaded, so nothing is returned and tell is only
			// subscribed for members that load later.
			Assert.Empty(core.AddOnLoader.GetLoadedAndSubscribeToNotLoadedAddonsForLogicalCategoryIds(new[] {id}, tell));
			// BeginLoading runs the loading callback, so CategoryMemberAddOn loads and the first
			// subscription reports it.
			Assert.Same(category, core.LogicalCategories.BeginLoading(id));
			Assert.Equal(new[] {"ViewAddOns.CategoryMemberAddOn"}, told);
			var member = core.AddOnLoader.GetLoadedAddOnById(new StringToIProcessUniqueIdentification("ViewAddOns.CategoryMemberAddOn"));
			// Now the loaded member is returned, and this call adds a second subscription beside
			// the first.
			Assert.Equal(new[] {member}, core.AddOnLoader.GetLoadedAndSubscribeToNotLoadedAddonsForLogicalCategoryIds(new[] {id}, tell));
			Open(AddOnType(core, "CategoryLaterGoal"));
			// CategoryLateMemberAddOn is reported twice because both subscriptions are told of it;
			// the already loaded member is not told again.
			Assert.Equal(new[] {"ViewAddOns.CategoryMemberAddOn", "ViewAddOns.CategoryLateMemberAddOn", "ViewAddOns.CategoryLateMemberAddOn"}, told);

			// each callback runs once
			Assert.Same(category, core.LogicalCategories.BeginLoading(id));
			core.LogicalCategories.FinishLoading(id);
			Assert.Equal(new[] {1, 1}, new[] {loading, loaded});
			Assert.Same(category, core.LogicalCategories.FindById(id));
			// Get() is keyed by the category type's full name.
			Assert.Same(category, core.LogicalCategories.Get()[group.FullName]);
			var unknown = new StringToIProcessUniqueIdentification("ViewAddOns.NoCategory");
			Assert.Null(core.LogicalCategories.FindById(unknown));
			Assert.Null(core.LogicalCategories.BeginLoading(unknown));
		}

		[Fact]
		public void ACategoryNoAddOnDependsOnFinishesLoadingOnceEnsured()
		{
			var empty = AddOnType(core, "CategoryEmpty");
			var category = (ILogicalCategory) Static(empty, "It");
			var id = new StringToIProcessUniqueIdentification(empty.FullName);
			bool replaced = false, loaded = false;
			// The second Add for the same category replaces the first, so replaced stays false and
			// only the later callbacks run.
			core.LogicalCategories.Add(category, () => replaced = true, null);
			core.LogicalCategories.Add(category, () => Open(empty), () => loaded = true);

			// With no add-on depending on the category, BeginLoading's callback opens its Loading
			// goal, loading finishes straight away and loaded is set.
			core.AddOnLoader.EnsureLogicalCategoryInstanceForType(id, empty);
			core.LogicalCategories.BeginLoading(category);

			Assert.True(loaded);
			Assert.False(replaced);
			// string has no public Instance property on itself or its bases, so the call throws
			// with that message.
			var x = Assert.Throws<Exception>(() => core.AddOnLoader.EnsureLogicalCategoryInstanceForType(new StringToIProcessUniqueIdentification("ViewAddOns.NoGoal"), typeof(string)));
			Assert.StartsWith("Goal type and its base types lack public property Instance", x.Message);
			// This type gets past the Instance check but fails on the missing nested Loading type,
			// which has a message of its own.
			x = Assert.Throws<Exception>(() => core.AddOnLoader.EnsureLogicalCategoryInstanceForType(new StringToIProcessUniqueIdentification("ViewAddOns.CategoryWithoutLoading"), AddOnType(core, "CategoryWithoutLoading")));
			Assert.Equal("Category type and its base types lack public Loading nested type.", x.Message);
		}

		[Fact]
		public void AnAddOnInSeveralCategoriesLoadsWithOneWhileTwoOthersRemainAndIsListedOnce()
		{
			// Completing only CategoryFirst loads the add-on that needs any one of the three
			// categories, but not the one that needs both of two.
			Open(AddOnType(core, "CategoryFirst"));

			var any = core.AddOnLoader.GetLoadedAddOnById(new StringToIProcessUniqueIdentification("ViewAddOns.CategoryAnyOfThreeAddOn"));
			Assert.NotNull(any);
			Assert.Null(core.AddOnLoader.GetLoadedAddOnById(new StringToIProcessUniqueIdentification("ViewAddOns.CategoryBothOfTwoAddOn")));
			var ids = new[] {"First", "Second", "Third"}.Select(n => new StringToIProcessUniqueIdentification("ViewAddOns.Category" + n));
			// Querying all three ids lists CategoryAnyOfThreeAddOn just once.
			Assert.Equal(new[] {any}, core.AddOnLoader.GetLoadedAndSubscribeToNotLoadedAddonsForLogicalCategoryIds(ids, addOn => { }));
		}

		[Fact]
		public void AViewCategorysLoadingGoalIsFoundWhenItsAssemblyLoads()
		{
			Assert.True((bool) Static(AddOnType(core, "ViewCategoryTabs"), "LoadingResolved"));
		}

		[Fact]
		public void ViewsGetTheirHeaderAtOnceAndTheirBodyOnceItsGoalsComplete()
		{
			var deferred = ViewAddOn(core, "ViewDeferredAddOn");
			var device = ViewAddOn(core, "ViewDeviceAddOn");
			var omitted = ViewAddOn(core, "ViewOmittedAddOn");
			var ids = new[] {"ViewAddOns.ViewDeferredAddOn", "ViewAddOns.ViewDeviceAddOn", "ViewAddOns.ViewOmittedAddOn"};
			// Program.Containers is read inside UISynchronization.Invoke, so the check runs on the
			// UI thread.
			WaitUntil(() =>
			{
				var placed = false;
				core.UISynchronization.Invoke(() => placed = ids.All(Program.Containers.ContainsKey));
				return placed;
			}, "views placed");

			// The device view has its header and body at once; the deferred view has only its
			// header until ViewBodyGoal completes; the omitted view gets neither.
			Assert.Equal(new[] {"header ViewAddOns.ViewDeviceAddOn", "body ViewAddOns.ViewDeviceAddOn"}, Seen(device));
			Assert.Equal(new[] {"header ViewAddOns.ViewDeferredAddOn"}, Seen(deferred));
			Assert.Empty(Seen(omitted));
			Open(AddOnType(core, "ViewBodyGoal"));
			WaitUntil(() => Seen(deferred).Count == 2, "body added");
			Assert.Equal("body ViewAddOns.ViewDeferredAddOn", Seen(deferred)[1]);

			// Console output is captured to read the loader's logged error; the finally restores
			// the original writer even if the call throws.
			var log = new StringWriter();
			var console = Console.Out;
			Console.SetOut(log);
			try
			{
				var notView = core.AddOnLoader.GetLoadedAddOnById(new StringToIProcessUniqueIdentification("ViewAddOns.ViewPageAddOn"));
				// A provider without IView is logged rather than thrown.
				core.AddOnLoader.AddAddOnToContainer(notView, new ViewContainer("none"));
			}
			finally
			{
				Console.SetOut(console);
			}
			Assert.Contains("ERROR AddOnLoader: Typeprovider supplied to AddAddOnToContainer does not provide IView: ViewAddOns.ViewPageAddOn", log.ToString());
			// An adapter made directly around the add-on instance, rather than the provider the
			// loader holds, makes the call throw.
			var x = Assert.Throws<Exception>(() => core.AddOnLoader.AddAddOnToContainer(TypeIsIdentityAdapterFactory.GetAdapter(deferred), new ViewContainer("raw")));
			Assert.Contains("not actually for an addon instance", x.Message);
		}

		[Fact]
		public void OnlyCreateOnUIThreadAddOnsAreMadeOnTheUIThread()
		{
			Thread ui = null;
			// The UI thread is captured by running a lambda on it.
			core.UISynchronization.Invoke(() => ui = Thread.CurrentThread);
			var made = ViewAddOn(core, "ViewUIThreadAddOn");
			WaitUntil(() => StartTests.Field<Thread>(made, "AfterLoadedOn") != null, "OnAfterLoaded");

			// The UI-thread add-on is constructed on the UI thread while its OnAfterLoaded runs on
			// another thread; ViewPageAddOn is constructed off the UI thread.
			Assert.Same(ui, StartTests.Field<Thread>(made, "Made"));
			Assert.NotSame(ui, StartTests.Field<Thread>(made, "AfterLoadedOn"));
			Assert.NotSame(ui, StartTests.Field<Thread>(ViewAddOn(core, "ViewPageAddOn"), "Made"));
		}

		[Fact]
		public void APageRegisteredOnceLoadedIsFoundAndShown()
		{
			var page = ViewAddOn(core, "ViewPageAddOn");
			// Registered is set only after OnAfterLoaded, so it is polled.
			WaitUntil(() => StartTests.Field<string>(page, "Registered") != null, "page registered");
			Assert.Equal("yes", StartTests.Field<string>(page, "Registered"));
			// EarlyRegister holds the message from a Register call made before OnAfterLoaded.
			Assert.EndsWith("This may be because IPageRegistery.Register was called in an addon method previous to OnAfterLoaded.", StartTests.Field<string>(page, "EarlyRegister"));

			var pageId = new StringsToIContextUniqueIdentification("ViewAddOns.ViewPageAddOn", null);
			// Registering a page that is already registered throws.
			Assert.Throws<ArgumentException>(() => core.PageRegistry.Register(pageId));
			var provider = core.AddOnLoader.GetLoadedAddOnById(pageId);
			Assert.Same(provider, core.PageRegistry.FindById(pageId));
			Assert.Same(provider, core.PageRegistry.FindAndShowById(pageId));
			// FindAndShowById also shows the page, which sets the controller's current page.
			Assert.Equal("ViewPage element", MainController.Instance.CurrentPage);

			var unknown = new StringsToIContextUniqueIdentification("ViewAddOns.NoPage", null);
			Assert.Null(core.PageRegistry.FindById(unknown));
			Assert.Null(core.PageRegistry.FindAndShowById(unknown));
			// An unknown id returns null from both lookups and leaves the current page unchanged.
			Assert.Equal("ViewPage element", MainController.Instance.CurrentPage);
		}
	}
}
