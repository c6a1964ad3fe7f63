using System;

namespace PelviMex
{
	/// <summary>
	/// Marks an add-on class that the loader creates once.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class SingletonAttribute : Attribute
	{
	}

	/// <summary>
	/// The add-on's version string (ToString() gives it), compared as a string when add-ons share
	/// an id.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class SingletonVersionAttribute : Attribute
	{
		private readonly string version;

		public SingletonVersionAttribute(string version)
		{
			this.version = version;
		}

		public override string ToString()
		{
			return version;
		}
	}

	/// <summary>
	/// Goals that must be complete before the add-on is created, or before the method is called.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
	public sealed class DependenciesAttribute : Attribute
	{
		public DependenciesAttribute(params Type[] dependencies)
		{
			Dependencies = dependencies;
		}

		public Type[] Dependencies { get; private set; }
	}

	/// <summary>
	/// Whether the add-on is handed out behind a proxy; without the attribute it is.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class ProxyRequirementsAttribute : Attribute
	{
		public ProxyRequirementsAttribute(bool proxyRequired)
		{
			ProxyRequired = proxyRequired;
		}

		public bool ProxyRequired { get; private set; }
	}

	/// <summary>
	/// Marks a logical category type (one with a nested Loading goal type).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class LogicalCategoryAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a view category type (one with a nested Loading goal type).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class ViewCategoryAttribute : Attribute
	{
	}

	/// <summary>
	/// The add-on's constructor must run on the UI thread.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class CreateOnUIThreadAttribute : Attribute
	{
	}
}
