/*
 * Holds an HTTP status code fixed at construction, plus an optional service status and untyped
 * content that callers set afterwards.
 */
using System.Net;
using MelvaDex.CommonCode.Models;

namespace MelvaDex.VelvaRex.DataServices
{
	public class DataServiceResponseMessage
	{
		public DataServiceResponseMessage(HttpStatusCode statusCode)
		{
			this.StatusCode = statusCode;
		}

		public HttpStatusCode StatusCode { get; private set; }

		public ServiceStatus ServiceStatus { get; set; }
		public object Content { get; set; }
	}
}
