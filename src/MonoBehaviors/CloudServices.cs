/*
 * Wraps the App42 cloud SDK behind one lazily created shared instance that static helpers reach.
 * Callers must first run startCloudServices to initialize App42API, then the matching start method
 * for each service, which builds that service and stores it on the shared instance. Every request
 * helper reads that stored field, so calling one before its start method dereferences a null field
 * and throws. Each request takes a fresh CloudCallback from nextCallback, attaches the caller's
 * completion action, and hands it to the SDK, so results arrive asynchronously. All storage calls
 * share the databaseName set by startStorageService.
 */
using System;
using UnityEngine;
using com.shephertz.app42.paas.sdk.csharp;
using com.shephertz.app42.paas.sdk.csharp.user;
using com.shephertz.app42.paas.sdk.csharp.storage;
using com.shephertz.app42.paas.sdk.csharp.log;
using SimpleJSON;
using com.shephertz.app42.paas.sdk.csharp.social;
using com.shephertz.app42.paas.sdk.csharp.upload;
using com.shephertz.app42.paas.sdk.csharp.customcode;

public class CloudServices {	
	private StorageService storageService;
	private UserService userService;
	private LogService logService;
	private SocialService socialService;
	private UploadService uploadService;
	private CustomCodeService customCodeService;
	/// <summary>
	/// Database name for every storage helper; it is set only by startStorageService.
	/// </summary>
	public string databaseName; 
	public string facebookAppSecret;
	public string facebookAppID;
	public User user;
	public JSONClass facebookUserData;
	/// <summary>
	/// Stays false until startLogginService runs, and logEvent checks it before touching
	/// logService, which is null until then.
	/// </summary>
	private bool loggingServiceActive;
	
	/// <summary>
	/// Builds the instance on the first read and returns that same object on every later read; the
	/// null check takes no lock.
	/// </summary>
	public static CloudServices instance {
		get {
			if (sharedInstance == null) {
				sharedInstance = new CloudServices();
			}
			
			return sharedInstance;
		}
	}
	
	private static CloudServices sharedInstance;
	
    public void startup(string apiKey, string secretKey)  {
		App42API.Initialize (apiKey, secretKey);	
	}
	
	/// <summary>
	/// Must run before any start method, because those call the App42API Build methods. It also
	/// turns on the SDK's crash event handler.
	/// </summary>
	public static void startCloudServices(string apiKey, string secretKey) {
		CloudServices.instance.startup(apiKey, secretKey);
		App42API.EnableCrashEventHandler(true);
	}
	
	public static void startLogginService() {
		Debug.Log("starting log service...");
		CloudServices.instance.logService = App42API.BuildLogService();
		CloudServices.instance.loggingServiceActive = true;
	}
	
	/// <summary>
	/// Does nothing when logging has not been started. Errors are only written to the Unity
	/// console, so callers never learn whether the event was sent.
	/// </summary>
	public static void logEvent(string moduleName, string eventName) {
		
		if (!CloudServices.instance.loggingServiceActive) {
			return;	
		}
		
		CloudCallback cloudCallback = CloudCallback.nextCallback();
		cloudCallback.completionAction = delegate(CloudCallback theCallback) {
			if (theCallback.responseException != null) {
				Debug.Log("Log Event:" + moduleName+","+eventName + " returned error "+theCallback.responseException);
			}
		};
		
		// The event name goes in the first argument and the module name in the second.
		CloudServices.instance.logService.Info(eventName, moduleName, cloudCallback);
	}
	
	public static void startSocialService() {
		Debug.Log("starting socail service...");
		CloudServices.instance.socialService = App42API.BuildSocialService();
	}
	
	public static void startUserService() {
		Debug.Log("starting user service...");
		CloudServices.instance.userService = App42API.BuildUserService();
	}
	
	/// <summary>
	/// Requires startUserService; the caller's completion receives the callback, with any failure
	/// in responseException.
	/// </summary>
	public static void createNewUser(string userID, string password, string emailID, Action<CloudCallback> completion) {

		CloudCallback cloudCallback = CloudCallback.nextCallback();
		cloudCallback.completionAction = completion;
		
		CloudServices.instance.userService.CreateUser(userID, password, emailID, cloudCallback);
	}
	
	public static void startUploadService() {
		Debug.Log("starting upload service...");
		CloudServices.instance.uploadService = App42API.BuildUploadService();
	}
	
	public static void uploadImage(string destinationFileName, string localFilepath, string description, Action<CloudCallback> completion) {
		CloudCallback cloudCallback = CloudCallback.nextCallback();
		cloudCallback.completionAction = completion;
		
		// Sends every file with the BINARY upload type, whatever its content.
		CloudServices.instance.uploadService.UploadFile(destinationFileName, localFilepath, UploadFileType.BINARY, description, cloudCallback);
	}
	
	public static void startStorageService(string dbName) {	
		Debug.Log("starting storage service...");
		CloudServices.instance.databaseName = dbName;
		CloudServices.instance.storageService = App42API.BuildStorageService();
	}
	
	/// <summary>
	/// This overload sends a parsed JSONClass; the overload below sends the same insert from a raw
	/// JSON string.
	/// </summary>
	public static void putJSON(JSONClass jsonClass, string collectionName, System.Action<CloudCallback> completion) {
		CloudCallback cloudCallback = CloudCallback.nextCallback();
		cloudCallback.completionAction = completion;
		CloudServices.instance.storageService.InsertJSONDocument(CloudServices.instance.databaseName, collectionName, jsonClass, cloudCallback);
	}
	
	public static void putJSON(string rawJSON, string collectionName, System.Action<CloudCallback> completion) {
		CloudCallback cloudCallback = CloudCallback.nextCallback();
		cloudCallback.completionAction = completion;
		CloudServices.instance.storageService.InsertJSONDocument(CloudServices.instance.databaseName, collectionName, rawJSON, cloudCallback);
	}
	
	public static void getJSON(string key, string value, string collectionName, System.Action<CloudCallback> completion) {
		CloudCallback cloudCallback = CloudCallback.nextCallback();
		cloudCallback.completionAction = completion;
		// Looks up documents in the collection whose field key equals value.
		CloudServices.instance.storageService.FindDocumentByKeyValue(CloudServices.instance.databaseName, collectionName, key, value, cloudCallback);
	}

	public static void getAllJSON(string collectionName, System.Action<CloudCallback> completion) {
		CloudCallback cloudCallback = CloudCallback.nextCallback();
		cloudCallback.completionAction = completion;
		// Fetches every document in the collection, with no filter.
		CloudServices.instance.storageService.FindAllDocuments(CloudServices.instance.databaseName, collectionName, cloudCallback);
	}
	
	public static void updateJSON(string docId, string collectionName, string rawJSON, System.Action<CloudCallback> completion) {
		CloudCallback cloudCallback = CloudCallback.nextCallback();
		cloudCallback.completionAction = completion;
		// Targets the document with the given id, using the raw JSON string as the update.
		CloudServices.instance.storageService.UpdateDocumentByDocId(CloudServices.instance.databaseName, collectionName, docId, rawJSON, cloudCallback);
	}
	
	public static void startCustomCodeService() {
		Debug.Log("starting custom code service...");
		CloudServices.instance.customCodeService = App42API.BuildCustomCodeService();
	}
	
	/// <summary>
	/// Every command calls the same server method, "MyCustomCode". The method tells them apart by
	/// the codeCommand field, for example {"codeCommand": "x"} for commandID "x". Each call also
	/// switches on SDK debug logging.
	/// </summary>
	public static void callCloudCode(string commandID, Action<CloudCallback> completion) {
		
		string methodName = "MyCustomCode"; 
		JSONClass JsonDoc = new JSONClass(); 
		JsonDoc["codeCommand"] = commandID; 
		
		App42Log.SetDebug(true); 
		
		CloudCallback cloudCallback = CloudCallback.nextCallback();
		cloudCallback.completionAction = completion;
		
		// Requires startCustomCodeService to have built customCodeService; the completion receives
		// the result through the callback.
		instance.customCodeService.RunJavaCode(methodName, JsonDoc, cloudCallback);
		
	}
}
