/*
 * Runs web requests through AjaxRequest, optionally caching the response, and passes each outcome
 * to the matching success or failure callback, skipping null callbacks.
 */
using System.Net;
using meldanix.models.scriptlet.actions;

namespace PelviMex.Internet
{
    class Http : IHttp
    {
		public void WebRequest(string url, HttpResponseDelegate onSuccess, HttpResponseDelegate onFailure, bool cacheResponse)
		{
			GetRequest(url, onSuccess, onFailure, cacheResponse);
		}

		/// <summary>
		/// Static, so Downloader shares it without an Http instance; both delegates are set before
		/// Run is called.
		/// </summary>
		internal static void GetRequest(string url, HttpResponseDelegate onSuccess, HttpResponseDelegate onFailure, bool cacheResponse)
		{
			AjaxRequest request = new AjaxRequest(url, cacheResponse);
			request.SetResponses(new AjaxRequest.AjaxResponseDelegate((response, status) =>
			{ 
				if (onSuccess != null) onSuccess(response, status); 
			}),
			new AjaxRequest.AjaxResponseDelegate((response, status) =>
				{ 
					if(onFailure!=null) onFailure(response, status); 
				}));
			request.Run();
		}
	}
}
