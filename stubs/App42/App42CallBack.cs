// Stand-in for App42 Cloud API (ShepHertz App42 cloud SDK): the callback interface every service call answers through. Not the real library; see README.
using System;

namespace com.shephertz.app42.paas.sdk.csharp
{
	public interface App42CallBack
	{
		void OnSuccess(object response);
		void OnException(Exception e);
	}
}
