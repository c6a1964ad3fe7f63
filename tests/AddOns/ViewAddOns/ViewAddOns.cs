/*
 * Goals, categories and view add-ons for testing how the loader schedules creation and view calls.
 * Gate<D> is the initializer of TestGoal<D>: constructing it stores it in Current, and
 * TestGoal<D>.Open completes that gate by running its subscribers, so a test decides when such a
 * goal finishes. CategoryBase<C> gives each category a nested Loading goal tied to the category's
 * single instance It. ViewBase records the host, the thread that created it and the thread of
 * OnAfterLoaded, and lists in Seen each header and body added. Its subclasses vary dependencies,
 * layout omission, UI-thread creation and page registration.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using PelviMex;
using PelviMex.AddOn;
using PelviMex.SystemInformation;

namespace ViewAddOns
{
	/// <summary>
	/// Initializer of a goal the tests complete themselves (Open).
	/// </summary>
	public class Gate<D> : IGoalInitializer
	{
		/// <summary>
		/// The last Gate constructed for this D; Open completes only this one.
		/// </summary>
		public static Gate<D> Current;
		/// <summary>
		/// Starts as an empty delegate, so Complete can call it with no subscribers and no null
		/// check.
		/// </summary>
		private OnCompleteEventHandler done = () => { };

		public Gate()
		{
			Current = this;
		}

		public bool IsAlreadyCompleted { get; private set; }

		public void Subscribe(OnCompleteEventHandler onComplete)
		{
			done += onComplete;
		}

		/// <summary>
		/// The flag is set before subscribers run, so each of them sees the goal as complete. A
		/// second call runs the subscribers again.
		/// </summary>
		public void Complete()
		{
			IsAlreadyCompleted = true;
			done();
		}
	}

	public class TestGoal<D> : GoalBase<D, Gate<D>> where D : IGoal, new()
	{
		public static void Open()
		{
			// Does nothing while the goal's Instance is null.
			if (Instance != null) Gate<D>.Current.Complete();
		}
	}

	public class ViewBodyGoal : TestGoal<ViewBodyGoal> { }

	public class CategoryLaterGoal : TestGoal<CategoryLaterGoal> { }

	/// <summary>
	/// A category whose Loading goal is declared on its generic base, closed with the category type.
	/// </summary>
	public class CategoryBase<C> : ILogicalCategory, IViewCategory, ICategory, ITypeIsIdentity where C : new()
	{
		/// <summary>
		/// One instance per closed type C, made during static initialization of
		/// CategoryBase&lt;C&gt;; Loading.Category returns it.
		/// </summary>
		public static readonly C It = new C();
		/// <summary>
		/// Static fields are per closed generic type, so each category has its own flag, set when
		/// that category's Loading is constructed.
		/// </summary>
		public static bool LoadingResolved;

		/// <summary>
		/// Nested in a generic class, Loading is a separate type for each C; for example,
		/// CategoryBase&lt;CategoryGroup&gt;.Loading is distinct from
		/// CategoryBase&lt;CategoryFirst&gt;.Loading.
		/// </summary>
		public class Loading : TestGoal<Loading>, ICategoryGoal
		{
			public Loading()
			{
				LoadingResolved = true;
			}

			public ICategory Category
			{
				// The cast is needed because It is typed C; every C shown here derives from
				// CategoryBase<C>, which implements ICategory.
				get { return (ICategory) It; }
			}
		}
	}

	[LogicalCategory] public class CategoryGroup : CategoryBase<CategoryGroup> { }

	[LogicalCategory] public class CategoryEmpty : CategoryBase<CategoryEmpty> { }

	[ViewCategory] public class ViewCategoryTabs : CategoryBase<ViewCategoryTabs> { }

	[LogicalCategory] public class CategoryFirst : CategoryBase<CategoryFirst> { }

	[LogicalCategory] public class CategorySecond : CategoryBase<CategorySecond> { }

	[LogicalCategory] public class CategoryThird : CategoryBase<CategoryThird> { }

	/// <summary>
	/// Marked as a category but not built on CategoryBase, so it has no Loading goal.
	/// </summary>
	[LogicalCategory] public class CategoryWithoutLoading { }

	public abstract class ViewBase : ISingleton, ITypeIsIdentity
	{
		public IHost Host;
		/// <summary>
		/// The field initializer runs in the constructor, so this is the creating thread.
		/// </summary>
		public readonly Thread Made = Thread.CurrentThread;
		public Thread AfterLoadedOn;
		/// <summary>
		/// Locked on each add, since view calls may arrive from other threads.
		/// </summary>
		public readonly List<string> Seen = new List<string>();

		public bool SetHost(IHost host)
		{
			Host = host;
			return true;
		}

		public bool ObservationMode
		{
			get { return false; }
		}

		public virtual void OnAfterLoaded()
		{
			AfterLoadedOn = Thread.CurrentThread;
		}

		public void Dispose()
		{
		}

		public virtual bool OmitFromLayout
		{
			get { return false; }
		}

		public void AddHeaderToContainer(IViewContainer viewContainer)
		{
			lock (Seen) Seen.Add("header " + viewContainer);
		}

		public virtual void AddBodyToContainer(IViewContainer viewContainer)
		{
			lock (Seen) Seen.Add("body " + viewContainer);
		}

		public void OnViewableChanged(IViewContainer viewContainer, bool isViewable)
		{
		}
	}

	[Singleton]
	public class ViewDeferredAddOn : ViewBase, IView
	{
		/// <summary>
		/// The attribute ties only the body call to ViewBodyGoal; the class and its header carry no
		/// such dependency.
		/// </summary>
		[Dependencies(typeof(ViewBodyGoal))]
		public override void AddBodyToContainer(IViewContainer viewContainer)
		{
			base.AddBodyToContainer(viewContainer);
		}
	}

	[Singleton]
	public class ViewDeviceAddOn : ViewDeferredAddOn, IDeviceActionItem
	{
		/// <summary>
		/// No device is attached; the property is always null.
		/// </summary>
		public IDevice Device
		{
			get { return null; }
		}
	}

	[Singleton]
	public class ViewOmittedAddOn : ViewBase, IView
	{
		public override bool OmitFromLayout
		{
			get { return true; }
		}
	}

	/// <summary>
	/// The only add-on here with CreateOnUIThread; Made shows which thread created it.
	/// </summary>
	[Singleton, CreateOnUIThread, Dependencies(typeof(ApplicationInitialized))]
	public class ViewUIThreadAddOn : ViewBase
	{
	}

	[Singleton, Dependencies(typeof(CategoryGroup))]
	public class CategoryMemberAddOn : ViewBase
	{
	}

	/// <summary>
	/// Besides the category, it needs a test goal that only TestGoal.Open completes.
	/// </summary>
	[Singleton, Dependencies(typeof(CategoryGroup), typeof(CategoryLaterGoal))]
	public class CategoryLateMemberAddOn : ViewBase
	{
	}

	/// <summary>
	/// Three category dependencies, compared with two in the next class, to show how several
	/// categories combine.
	/// </summary>
	[Singleton, Dependencies(typeof(CategoryFirst), typeof(CategorySecond), typeof(CategoryThird))]
	public class CategoryAnyOfThreeAddOn : ViewBase
	{
	}

	[Singleton, Dependencies(typeof(CategoryFirst), typeof(CategorySecond))]
	public class CategoryBothOfTwoAddOn : ViewBase
	{
	}

	/// <summary>
	/// A page: registers itself too early (in its constructor) and once loaded.
	/// </summary>
	[Singleton, Dependencies(typeof(ApplicationInitialized))]
	public class ViewPageAddOn : ViewBase, IViewPage
	{
		/// <summary>
		/// Each field holds an exception message, or a success marker: null for EarlyRegister,
		/// "yes" for Registered.
		/// </summary>
		public string EarlyRegister, Registered;

		public ViewPageAddOn()
		{
			// Runs before loading has finished, so a failure is kept as its message instead of
			// failing the constructor.
			EarlyRegister = Register();
		}

		public object UIElement
		{
			get { return "ViewPage element"; }
		}

		public override void OnAfterLoaded()
		{
			// A null from Register means success and becomes "yes". Base is not called, so
			// AfterLoadedOn stays null.
			Registered = Register() ?? "yes";
		}

		private string Register()
		{
			try
			{
				// Registers the page by the IContextUniqueIdentification obtained for this object.
				Core.Instance.PageRegistry.Register(MissingInterfaceHandler2.Get<IContextUniqueIdentification>(this));
				return null;
			}
			catch (Exception e)
			{
				// Any exception becomes its message; nothing escapes Register.
				return e.Message;
			}
		}
	}
}
