using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Every test starts with a fresh engine: nothing alive, time 0, persistentDataPath a new temp folder, dataPath = src/.
public abstract class EngineTest : IDisposable
{
	public static readonly string repo = FindRepo();
	protected readonly string docs;

	protected EngineTest()
	{
		docs = Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N"));
		EngineHost.SetPaths(docs, Path.Combine(repo, "src"));
		EngineHost.Reset();
	}

	public virtual void Dispose()
	{
		EngineHost.Reset();
		try { Directory.Delete(docs, true); } catch (IOException) { }
	}

	static string FindRepo()
	{
		for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
		{
			if (File.Exists(Path.Combine(dir.FullName, "src", "Assembly-CSharp.csproj"))) return dir.FullName;
		}
		throw new InvalidOperationException("no repo above " + AppContext.BaseDirectory);
	}

	// JSON written with ' for " (books and chunks in the tests)
	public static string J(string text) { return text.Replace('\'', '"'); }

	// A component on a new active object (its Awake/OnEnable run now).
	public static T Make<T>(string name = null) where T : Component
	{
		return new GameObject(name ?? typeof(T).Name).AddComponent<T>();
	}

	// The sample book's file as the old protocol leaves it (<docs>/sample_external.data, the book's JSON).
	protected void WriteBook(string sectionsJson, string extra = "")
	{
		File.WriteAllText(Path.Combine(docs, Scene.bookID + "_external.data"), J("{'version':'7','sections':{" + sectionsJson + "}" + extra + "}"));
	}

	// One book server for the whole run over a folder that each test fills (emptied here).
	static BookServer server;
	static readonly string served = Path.Combine(Path.GetTempPath(), "program-tests-served-" + Guid.NewGuid().ToString("N"));

	protected static BookServer Server(out string folder)
	{
		if (Directory.Exists(served)) Directory.Delete(served, true);
		Directory.CreateDirectory(served);
		if (server == null)
		{
			server = new BookServer(served);
			AppDomain.CurrentDomain.ProcessExit += (sender, args) => { try { Directory.Delete(served, true); } catch (IOException) { } };
		}
		folder = served;
		return server;
	}

	// A new scene on the same persistentDataPath (a restart of the program).
	protected void NewScene()
	{
		EngineHost.Reset();
		EngineHost.SetPaths(docs, Path.Combine(repo, "src"));
	}

	// The game's scene as the example builds it, offline unless a server is given; the title shows.
	protected static GameObject StartScene(BookServer server = null)
	{
		if (server == null) EngineHost.internetReachability = NetworkReachability.NotReachable;
		else EngineHost.hostMap["www.google.com"] = server.address;
		return Scene.Build(server == null ? "http://127.0.0.1:9/books/" : server.bookURL);
	}

	protected void BuildScene(BookServer server = null)
	{
		StartScene(server);
		Assert.True(EngineHost.RunUntil(() => GameObject.Find("PlayButton") != null && BBMasterLayout.instance.inputResponder.actionOne != null, 5));
	}

	// The player picks the book on the title: the game starts and lays section 1 (or the saved one) out.
	protected void ClickBook()
	{
		Assert.True(EngineHost.Click(GameObject.Find("PlayButton")));
		Assert.True(EngineHost.RunUntil(() => BBGameController.instance.character != null && BBBookController.instance.currentSection != null, 10));
		EngineHost.Step(3);
	}

	protected static BBMasterLayout Layout { get { return BBMasterLayout.instance; } }
	protected static BBCharacter Character { get { return BBGameController.instance.character; } }

	// a tap on the screen as TapInput reports it (NotifyTap), after the text areas have unlocked taps (UnlockTap,
	// posted by OptionsArea/MenuArea once their text is shown; none of them is in the build yet)
	protected static void Tap()
	{
		BBNotificationServer.instance.postNotification("UnlockTap");
		BBNotificationServer.instance.postNotification("NotifyTap");
		EngineHost.Step(3);
	}
}

// Observer of the chunks the layout dispatches: one MercuryMouseActions component handling the given types.
// Stops a runaway layout (a chunk loop) by throwing after 300 chunks.
public class Recorder : MercuryMouseActions
{
	public string[] types = new string[0];
	public List<string> seen = new List<string>();
	public List<Dictionary<string, object>> chunks = new List<Dictionary<string, object>>();

	public static Recorder Watch(params string[] types)
	{
		GameObject go = new GameObject("Recorder");
		go.SetActive(false);
		Recorder recorder = go.AddComponent<Recorder>();
		recorder.types = types;
		go.SetActive(true);
		return recorder;
	}

	void Awake()
	{
		foreach (string type in types)
		{
			string name = type;
			extraCommands[name] = chunk =>
			{
				if (seen.Count > 300) throw new InvalidOperationException("runaway layout");
				chunks.Add(chunk);
				object value = chunk == null || !chunk.ContainsKey("value") ? null : chunk["value"];
				seen.Add(value as string ?? name);
			};
		}
	}
}

// Observer of notifications: logs each one it is registered for (by name) in the order heard.
public class Listener : MonoBehaviour
{
	public List<string> heard = new List<string>();
	public object lastArgument;

	public static Listener Hear(params string[] names)
	{
		Listener listener = new GameObject("Listener").AddComponent<Listener>();
		foreach (string name in names) BBNotificationServer.instance.addObserver(listener.gameObject, name);
		return listener;
	}

	public int Count(string name) { return heard.FindAll(n => n == name).Count; }

	void Ping() { heard.Add("Ping"); }
	void Pong(object argument) { heard.Add("Pong"); lastArgument = argument; }
	void BBConfigDidUpdate() { heard.Add("BBConfigDidUpdate"); }
	void BBCloudControllerDidLoad() { heard.Add("BBCloudControllerDidLoad"); }
	void BBBootstrapDidFinish() { heard.Add("BBBootstrapDidFinish"); }
	void GameAboutToStart() { heard.Add("GameAboutToStart"); }
	void BBSectionWillChange() { heard.Add("BBSectionWillChange"); }
	void BBSectionDidChange() { heard.Add("BBSectionDidChange config k=" + BBConfigManager.instance.stringForKey("k")); }
	void BBCurrentSectionDidChangeInBook() { heard.Add("BBCurrentSectionDidChangeInBook"); }
	void ReachedLastLockLevel() { heard.Add("ReachedLastLockLevel"); }
	void BBAdjustToNewResolution() { heard.Add("BBAdjustToNewResolution"); }
}
