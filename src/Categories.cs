/*
 * Keeps a locked registry of categories keyed by a string id, and pairs each category with two
 * one-shot callbacks: one for when loading begins and one for when it finishes. Add stores an
 * entry under the id it derives from the category and replaces any earlier entry with that id. The
 * lookup and loading methods find entries by the Id string of the identification they receive.
 * Each loading method takes its callback and clears it under the lock, then runs it outside the
 * lock, so each callback runs at most once per Add.
 */
using System.Collections.Generic;

namespace PelviMex
{
	/// <summary>
	/// Holds one registered category and its pending callbacks; a null callback means there is
	/// nothing left to run.
	/// </summary>
	sealed class CategoriesInfo<T> where T : class
	{
		public T Category { get; private set; }
		public CategoryGoalOnComplete LoadingGoalOnComplete { get; set; }
		public CategoryGoalOnComplete LoadedGoalOnComplete { get; set; }

		public CategoriesInfo(T category, CategoryGoalOnComplete loadingCategoryGoalOnComplete, CategoryGoalOnComplete loadedCategoryGoalOnComplete)
		{
			Category = category;
			LoadingGoalOnComplete = loadingCategoryGoalOnComplete;
			LoadedGoalOnComplete = loadedCategoryGoalOnComplete;
		}
	}


	sealed class Categories<T> : ICategories<T> where T : class
	{
		private readonly Dictionary<string, CategoriesInfo<T>> categoriesById = new Dictionary<string, CategoriesInfo<T>>();

		void ICategories<T>.Add(T category, CategoryGoalOnComplete loadingCategoryGoalOnComplete, CategoryGoalOnComplete loadedCategoryGoalOnComplete)
		{
			// The category is cast with as to ICategory, so a T that is not an ICategory is passed
			// on as null.
			var id = MissingInterfaceHandler2.GetProcessUniqueId((ITypeIsIdentity)(category as ICategory));

			lock (this)
			{
				categoriesById[id] = new CategoriesInfo<T>(category, loadingCategoryGoalOnComplete, loadedCategoryGoalOnComplete);
			}
		}

        T ICategories<T>.FindById(IProcessUniqueIdentification id)
		{
			CategoriesInfo<T> info;

			lock (this)
			{
                if (!categoriesById.TryGetValue(id.Id, out info))
				{
					// An unknown id yields null instead of throwing.
					return default(T);
				}
			}

			return info.Category;
		}

        T ICategories<T>.BeginLoading(IProcessUniqueIdentification categoryId)
		{
			CategoriesInfo<T> objectInfo;
			CategoryGoalOnComplete goal;

			lock (this)
			{
                if (!categoriesById.TryGetValue(categoryId.Id, out objectInfo))
				{
					return default(T);
				}

				goal = objectInfo.LoadingGoalOnComplete;

				// With no callback left, either never given or already run, the category is
				// returned without running anything.
				if (goal == null)
				{
					return objectInfo.Category;
				}

				// Clearing the callback under the lock means a racing second caller finds null and
				// skips it.
				objectInfo.LoadingGoalOnComplete = null;
			}

			// The callback runs after the lock is released, so other callers are not held up while
			// it executes.
			goal();

			return objectInfo.Category;
		}

		Dictionary<string, T> ICategories<T>.Get()
		{
			var dictionary = new Dictionary<string, T>();

			lock (this)
			{
				foreach (var pair in categoriesById)
				{
					// Copies into a new dictionary, so callers can enumerate the snapshot without
					// holding the lock.
					dictionary.Add(pair.Key, pair.Value.Category);
				}
			}

			return dictionary;
		}

        public void FinishLoading(IProcessUniqueIdentification categoryId)
		{
			CategoriesInfo<T> objectInfo;
			CategoryGoalOnComplete goal;

			lock (this)
			{
                if (!categoriesById.TryGetValue(categoryId.Id, out objectInfo))
				{
					return;
				}

				goal = objectInfo.LoadedGoalOnComplete;

				if (goal == null)
				{
					return;
				}

				objectInfo.LoadedGoalOnComplete = null;
			}

			goal();
		}

		/// <summary>
		/// Resolves the identification from the category and delegates to the id-based overload;
		/// the returned category is discarded.
		/// </summary>
		void ICategories<T>.BeginLoading(T category)
		{
			((ICategories<T>) this).BeginLoading(MissingInterfaceHandler2.Get<IProcessUniqueIdentification>((ITypeIsIdentity)(category as ICategory)));
		}
	}
}
