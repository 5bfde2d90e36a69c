using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
		// A fresh folder per test, so no saved data leaks from one test into the next.
		docs = Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N"));
		EngineHost.SetPaths(docs, Path.Combine(repo, "src"));
		EngineHost.Reset();
		lastTap = -1;
	}

	// nothing a script ran threw (the engine logs and swallows such exceptions, as Unity does)
	public virtual void Dispose()
	{
		// The exceptions are copied before Reset, which starts a new engine. The assert comes last
		// so the engine is reset and the folder deleted even when it fails.
		List<Exception> thrown = new List<Exception>(EngineHost.exceptions);
		EngineHost.Reset();
		// An IOException during cleanup is ignored so that it cannot hide the test's own result.
		try { Directory.Delete(docs, true); } catch (IOException) { }
		Assert.Empty(thrown);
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
		// J runs over the whole text, so every ' in sectionsJson becomes ", including any inside
		// story text.
		File.WriteAllText(Path.Combine(docs, Scene.bookID + "_external.data"), J("{'version':'7','sections':{" + sectionsJson + "}" + extra + "}"));
	}

	// One book server for the whole run over a folder that each test fills (emptied here).
	static BookServer server;
	static readonly string served = Path.Combine(Path.GetTempPath(), "program-tests-served-" + Guid.NewGuid().ToString("N"));

	protected static BookServer Server(out string folder)
	{
		// The folder is emptied on every call while the server stays the same, so a test sees only
		// the files it writes itself.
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

	// The scene up to the title: the title menu has faded in and takes clicks (its CanvasGroup blocks raycasts again).
	protected void BuildScene(BookServer server = null)
	{
		StartScene(server);
		// Besides the title fading in, actionOne must be set before input gets through.
		Assert.True(EngineHost.RunUntil(() => TitleShown && BBMasterLayout.instance.inputResponder.actionOne != null, 5));
	}

	protected static bool TitleShown
	{
		get
		{
			GameObject title = GameObject.Find("TitleMenu");
			return title != null && title.GetComponent<CanvasGroup>().alpha == 1 && title.GetComponent<CanvasGroup>().blocksRaycasts;
		}
	}

	// The player picks the book on the title: the game starts and lays section 1 (or the saved one) out.
	// (settle: until the story waits for the player; else as soon as the section is there)
	protected void ClickBook(bool settle = true)
	{
		Assert.True(EngineHost.Click(GameObject.Find("PlayButton")));
		Assert.True(EngineHost.RunUntil(() => BBGameController.instance.character != null && BBBookController.instance.currentSection != null, 10));
		if (settle) Settle();
	}

	// the player answers the first-run font question and the offline note, picks the book; the check popup goes
	protected void Play(string sections, bool settle = true)
	{
		WriteBook(sections);
		BuildScene();
		Press("RegularButton");
		Press("OkayButton");
		ClickBook(settle);
		Assert.True(EngineHost.RunUntil(() => Alpha("NewBookCheck") == 0, 2));
	}

	// The story goes on until it waits for the player: no text has been typed for a few frames.
	protected static void Settle()
	{
		int quiet = 0;
		// quiet counts frames in a row without typing and drops to 0 whenever typing resumes, so
		// more than 3 means four quiet frames.
		Assert.True(EngineHost.RunUntil(() => (quiet = Typing ? 0 : quiet + 1) > 3, 60));
	}

	protected static bool Typing
	{
		get { return UnityEngine.Object.FindObjectsOfType<RichTextModifierTeletype>().Any(teletype => teletype.IsTyping); }
	}

	// what the screen shows (EngineHost.VisibleTexts: typed text so far, faded texts left out)
	protected static List<string> Shown { get { return EngineHost.VisibleTexts(); } }

	// a click on the button as soon as it takes clicks (its popup has faded in)
	protected static void Press(string button)
	{
		GameObject target = GameObject.Find(button);
		// Click returns false while the button doesn't take clicks, so it is retried each step
		// until the limit.
		Assert.True(EngineHost.RunUntil(() => EngineHost.Click(target), 2), button);
	}

	protected static float Alpha(string name) { return GameObject.Find(name).GetComponent<CanvasGroup>().alpha; }

	// the choice box whose label reads so
	protected static UnityEngine.UI.Button Choice(string label)
	{
		// Single fails when no button or more than one carries the label.
		return UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>().Single(b => b.GetComponentInChildren<UnityEngine.UI.Text>().text == label);
	}

	protected static BBMasterLayout Layout { get { return BBMasterLayout.instance; } }
	protected static BBCharacter Character { get { return BBGameController.instance.character; } }

	// a tap on the screen, as the example gives it: a click on the tap catcher (TapInput), which posts "Tapped" to the
	// stage; taps closer than TapInput's repeat delay are dropped, so a tap waits for that delay since the last one
	static float lastTap = -1;
	protected static void Tap(bool settle = true)
	{
		TapInput tapArea = UnityEngine.Object.FindObjectOfType<TapInput>();
		// No wait is made when the level time is below lastTap (a new scene restarted it). The
		// 0.01 keeps the tap strictly past the delay.
		if (lastTap >= 0 && Time.timeSinceLevelLoad >= lastTap) EngineHost.RunFor(lastTap + tapArea.tapRepeatDelay + 0.01f - Time.timeSinceLevelLoad);
		Assert.True(EngineHost.Click(tapArea.gameObject));
		lastTap = Time.timeSinceLevelLoad;
		if (settle) Settle();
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
		// The object stays inactive until types is set, because Awake runs on activation and reads
		// types.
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
				// More than 300 handled chunks are taken as a chunk loop.
				if (seen.Count > 300) throw new InvalidOperationException("runaway layout");
				chunks.Add(chunk);
				object value = chunk == null || !chunk.ContainsKey("value") ? null : chunk["value"];
				// A chunk with a string value is logged by that value, and any other chunk by its
				// type.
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
	void BBCloudDownloadDidComplete() { heard.Add("BBCloudDownloadDidComplete"); }
	void GameAboutToStart() { heard.Add("GameAboutToStart"); }
	void BBSectionWillChange() { heard.Add("BBSectionWillChange"); }
	/// <summary>
	/// This records the config value of k as it stood when the notification arrived.
	/// </summary>
	void BBSectionDidChange() { heard.Add("BBSectionDidChange config k=" + BBConfigManager.instance.stringForKey("k")); }
	void BBCurrentSectionDidChangeInBook() { heard.Add("BBCurrentSectionDidChangeInBook"); }
	void ReachedLastLockLevel() { heard.Add("ReachedLastLockLevel"); }
	void BBAdjustToNewResolution() { heard.Add("BBAdjustToNewResolution"); }
}
