using UnityEngine;
using System;
using com.shephertz.app42.paas.sdk.csharp;

// The App42 callback handed to every CloudServices call: keeps the answer and runs the completion action.
public class CloudCallback : App42CallBack {
	public Action<CloudCallback> completionAction;
	public object responseObject;
	public Exception responseException;

	public static CloudCallback nextCallback() {
		return new CloudCallback();
	}

	public void OnSuccess(object response) {
		responseObject = response;
		responseException = null;
		completionAction(this);
	}

	public void OnException(Exception e) {
		responseObject = null;
		responseException = e;
		completionAction(this);
	}
}
