/*
 * Keeps the navigation links each add-on registers, one per location type, and lets callers run a
 * callback as soon as the links for a given add-on and location exist. Add stores the links and
 * then hands them to every observer queued for that pair. ExecuteOrSubscribeToAddition either
 * calls back at once or queues the callback. The two dictionaries have separate locks, and
 * callbacks always run outside both.
 */
using System.Collections.Generic;
using PelviMex.AddOn;
using PelviMex.View;

namespace PelviMex
{
	internal sealed class NavigationLinksRegistry : INavigationLinksRegistry
	{
		//By ID, then type
		private readonly Dictionary<string, Dictionary<IViewNavigationLinksLocationType, IViewNavigationLinks>>
			linksByIdThenType =
				new Dictionary
					<string, Dictionary<IViewNavigationLinksLocationType, IViewNavigationLinks>>();

		//By ID, then type
		private readonly Dictionary<string, Dictionary<IViewNavigationLinksLocationType, List<ViewNavigationLinksDelegate>>>
			additionObservers =
				new Dictionary
					<string, Dictionary<IViewNavigationLinksLocationType, List<ViewNavigationLinksDelegate>>>();
		
		IViewNavigationLinks INavigationLinksRegistry.FindByTypeAndAddonId(IProcessUniqueIdentification addOnId, IViewNavigationLinksLocationType viewNavigationLinksLocationType)
		{
			lock (linksByIdThenType) {
				Dictionary<IViewNavigationLinksLocationType, IViewNavigationLinks> linksByType;
				if (!linksByIdThenType.TryGetValue(addOnId.Id, out linksByType)) {
					return null;
				}
				IViewNavigationLinks links;
				return linksByType.TryGetValue(viewNavigationLinksLocationType, out links) ? links : null;
			}
		}

		void INavigationLinksRegistry.Add(IViewNavigationLinks viewNavigationLinks)
		{
			var id = viewNavigationLinks.AddOn.ProvideType<IProcessUniqueIdentification>().Id;
			lock (linksByIdThenType) {
				if (!linksByIdThenType.ContainsKey(id)) {
					linksByIdThenType[id] = new Dictionary
						<IViewNavigationLinksLocationType, IViewNavigationLinks>();
				}
				// A second Add for the same add-on and location type replaces the earlier links.
				linksByIdThenType[id][viewNavigationLinks.LocationType] = viewNavigationLinks;
			}
			// Runs after the store lock is released and takes the observer lock on its own, so the
			// locks are never held together here and an observer may call back into the registry.
			RunAdditionObservers(id, viewNavigationLinks);
		}
		void INavigationLinksRegistry.ExecuteOrSubscribeToAddition(IProcessUniqueIdentification addOnId, IViewNavigationLinksLocationType viewNavigationLinksLocationType, ViewNavigationLinksDelegate onAdded)
		{
			IViewNavigationLinks links;
			// Holding this lock across both the lookup and the queuing closes the gap with Add. If
			// the lookup misses, Add's observer run must wait for this lock and will then see the
			// new observer. If Add has already run its observers, the lookup finds the links.
			lock (additionObservers) {
				links = ((INavigationLinksRegistry)this).FindByTypeAndAddonId(
					addOnId, viewNavigationLinksLocationType);
				if (links == null) {
					if(!additionObservers.ContainsKey(addOnId.Id)) {
						additionObservers.Add(addOnId.Id, new Dictionary<IViewNavigationLinksLocationType, List<ViewNavigationLinksDelegate>>());
					}
					if (!additionObservers[addOnId.Id].ContainsKey(viewNavigationLinksLocationType)) {
						additionObservers[addOnId.Id].Add(viewNavigationLinksLocationType, new List<ViewNavigationLinksDelegate>());
					}
					additionObservers[addOnId.Id][viewNavigationLinksLocationType].Add(onAdded);
					return;
				}
			}
			onAdded(links);
		}

		private void RunAdditionObservers(string id, IViewNavigationLinks viewNavigationLinks)
		{
			var viewNavigationLinksLocationType = viewNavigationLinks.LocationType;
			List<ViewNavigationLinksDelegate> observers;
			lock (additionObservers) {
				if (additionObservers.ContainsKey(id) && additionObservers[id].ContainsKey(viewNavigationLinksLocationType)) {
					observers = additionObservers[id][viewNavigationLinksLocationType];
					// Swapping in an empty list makes each queued observer run only once.
					// Observers for other location types stay queued.
					additionObservers[id][viewNavigationLinksLocationType] = new List<ViewNavigationLinksDelegate>();
				} else {
					return; //None to run.
				}
			}
			observers.ForEach((f) => {f(viewNavigationLinks);});
		}
	}
}
