/*
 * Fetches message and proxy-description URLs through AjaxRequest and passes the results to caller
 * callbacks; message requests are cached, while proxy requests go uncached through
 * Http.GetRequest.
 */
using meldanix.models.scriptlet.actions;
using System.Net;

namespace PelviMex.Internet
{
    class Downloader : IDownloader
    {
		public void GetMessage(string url, HttpResponseDelegate onSuccess, HttpResponseDelegate onFailure, string messageName)
        {
			AjaxRequest request = new AjaxRequest(url, true);
			request.SetResponses(new AjaxRequest.AjaxResponseDelegate((response, status) => { 
					ProcessMessageResponse(onSuccess, request, request.ResponseCacheLocation, messageName); }),
				new AjaxRequest.AjaxResponseDelegate((response, status) =>
					{ 
						if(onFailure!=null) onFailure(response, status); 
					}));

			request.Run();
        }

		/// <summary>
		/// Reports the request's stored Response with HttpStatusCode.OK rather than the status the
		/// success delegate received; a null onSuccess is skipped.
		/// </summary>
		private void ProcessMessageResponse(HttpResponseDelegate onSuccess, AjaxRequest request, string cacheLocation, string messageName)
		{
			if(onSuccess!=null) onSuccess(request.Response, HttpStatusCode.OK);
		}

        public void GetProxyDescription(string url, HttpResponseDelegate onSuccess, HttpResponseDelegate onFailure)
        {
			Http.GetRequest(url, onSuccess, onFailure, false);
        }
    }
}
