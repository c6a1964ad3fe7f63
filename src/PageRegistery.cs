/*
 * Keeps a name-to-provider map of registered pages. Register looks a page up among the loaded
 * add-ons and stores it under the name its identification reports. The find methods look pages up
 * by the Name of the id they are given, and FindAndShowById also has the main controller show the
 * found page's UI element.
 */
using PelviMex.View;
using System;
using PelviMex.Loader;
using System.Collections.Generic;
using meldanix.controllers;

namespace PelviMex
{
	class PageRegistery : IPageRegistry
	{
		Dictionary<string, ITypeProvider> pagesByName = new Dictionary<string, ITypeProvider>();

		ITypeProvider GetPageByName(string name)
		{
			ITypeProvider page;
			pagesByName.TryGetValue(name, out page);
			return page;
		}

		public void Register (IContextUniqueIdentification pageId)
		{
			ITypeProvider tp = AddOnLoader.Instance.GetLoadedAddOnById(pageId);
			if (null == tp)
			{
				throw new Exception("AddOnLoader does not have an instance for the id: " + pageId.Id 
				                    + ".  This may be because IPageRegistery.Register was called in an addon method previous to OnAfterLoaded.");
			}
			string name = tp.ProvideType<IContextUniqueIdentification>().Name;
			
			// Dictionary.Add throws ArgumentException when a page with the same name is already
			// registered.
			pagesByName.Add(name, tp);
		}

		public ITypeProvider FindAndShowById (IContextUniqueIdentification pageId)
		{
			ITypeProvider adapter = GetPageByName(pageId.Name);
			if (null != adapter)
			{
				PelviMex.AddOn.IViewPage page = adapter.ProvideType<PelviMex.AddOn.IViewPage>();
				MainController.Instance.SetPage(page.UIElement);
			}
			return adapter;
		}

		public ITypeProvider FindById (IContextUniqueIdentification pageId)
		{
			return GetPageByName(pageId.Name);
		}
	}
}
