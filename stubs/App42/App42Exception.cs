// Stand-in for App42 Cloud API (ShepHertz App42 cloud SDK): the exceptions a service call answers with (HTTP and App42 error codes). Not the real library; see README.
using System;

namespace com.shephertz.app42.paas.sdk.csharp
{
	public class App42Exception : Exception
	{
		int httpErrorCode;
		int appErrorCode;

		public App42Exception(string message, int httpErrorCode, int appErrorCode) : base(message)
		{
			this.httpErrorCode = httpErrorCode;
			this.appErrorCode = appErrorCode;
		}

		public int GetHttpErrorCode() { return httpErrorCode; }
		public int GetAppErrorCode() { return appErrorCode; }

		public override string ToString()
		{
			return GetType().Name + " (http " + httpErrorCode + ", app " + appErrorCode + "): " + Message;
		}
	}

	public class App42NotFoundException : App42Exception
	{
		public App42NotFoundException(string message, int appErrorCode) : base(message, 404, appErrorCode) { }
	}
}
