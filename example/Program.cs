using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

// The host's part of Program, as Unity's player would do it: load the scene, run frames, show the screen, pass
// on the player's input. Options: --data DIR (persistentDataPath; default example/data), --offline,
// --scene NAME (the scene to load: "portraits", the default, or "illustrated").
// Input lines: empty or "tap" = a tap on the screen; "key NAME" = a key (Space, Escape, Return, UpArrow...);
// "touch NAME" = a touch on the screen where the object of that name is (e.g. a hotspot of a scene);
// "drag NAME to NAME" = a drag from one object to another; "quit"; anything else = a click on the active button
// whose label or name contains it.
public static class Program
{
	public static int Main(string[] args)
	{
		string repo = RepoFolder();
		string data = Path.Combine(repo, "example", "data");
		string scene = null;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
			if (args[i] == "--offline") EngineHost.internetReachability = NetworkReachability.NotReachable;
			if (args[i] == "--scene" && i + 1 < args.Length) scene = args[++i];
		}
		EngineHost.SetPaths(data, Path.Combine(repo, "src"));

		using BookServer server = new BookServer(Path.Combine(repo, "src", "books"));
		EngineHost.hostMap["www.google.com"] = server.address;
		Scene.Build(server.bookURL, scene);

		ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
		bool inputEnded = false;
		new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null) lines.Enqueue(line.Trim());
			inputEnded = true;
		}) { IsBackground = true }.Start();

		List<string> shown = new List<string>(), last = new List<string>();
		float quietTime = 0, steadyTime = 0;
		while (!EngineHost.quitRequested)
		{
			EngineHost.Step();
			Thread.Sleep((int)(EngineHost.frameTime * 1000));
			// the screen once it has settled (typing done, fades over)
			List<string> screen = EngineHost.VisibleTexts();
			steadyTime = string.Join("\n", screen) == string.Join("\n", last) ? steadyTime + EngineHost.frameTime : 0;
			last = screen;
			if (steadyTime >= 0.4f && string.Join("\n", screen) != string.Join("\n", shown))
			{
				Console.WriteLine("--- screen ---");
				foreach (string text in screen) Console.WriteLine("  " + text.Replace("\n", "\n  "));
				shown = screen;
			}
			quietTime += EngineHost.frameTime;
			if (lines.TryDequeue(out string input))
			{
				quietTime = 0;
				Console.WriteLine("> " + input);
				Perform(input);
			}
			else if (inputEnded && quietTime > 3f)
			{
				Perform("quit");
			}
		}
		return 0;
	}

	static void Perform(string input)
	{
		if (input == "" || input == "tap")
		{
			// a tap on the screen lands on the topmost tap catcher (the story's, behind the content, or an overlay's)
			TapInput[] tapAreas = UnityEngine.Object.FindObjectsOfType<TapInput>();
			if (tapAreas.Length > 0) EngineHost.Click(tapAreas[tapAreas.Length - 1].gameObject);
		}
		else if (input == "quit")
		{
			EngineHost.Quit();
		}
		else if (input.StartsWith("touch "))
		{
			GameObject target = GameObject.Find(input.Substring(6).Trim());
			if (target == null) Console.WriteLine("nothing named " + input.Substring(6).Trim());
			else if (!EngineHost.Touch(target)) Console.WriteLine("(nothing there responds now)");
		}
		else if (input.StartsWith("drag ") && input.Contains(" to "))
		{
			string[] ends = input.Substring(5).Split(new[] { " to " }, 2, StringSplitOptions.None);
			GameObject from = GameObject.Find(ends[0].Trim()), to = GameObject.Find(ends[1].Trim());
			if (from == null || to == null) Console.WriteLine("nothing named " + (from == null ? ends[0] : ends[1]).Trim());
			else if (!EngineHost.Drag(from, to)) Console.WriteLine("(that does not drag now)");
		}
		else if (input.StartsWith("key "))
		{
			KeyCode key;
			if (Enum.TryParse(input.Substring(4), true, out key)) EngineHost.PressKey(key);
			else Console.WriteLine("no such key: " + input.Substring(4));
		}
		else
		{
			foreach (Button button in UnityEngine.Object.FindObjectsOfType<Button>())
			{
				Text label = button.GetComponentInChildren<Text>();
				if (button.name.IndexOf(input, StringComparison.OrdinalIgnoreCase) >= 0
					|| (label != null && label.text.IndexOf(input, StringComparison.OrdinalIgnoreCase) >= 0))
				{
					if (!EngineHost.Click(button.gameObject)) Console.WriteLine("(that button does not respond now)");
					return;
				}
			}
			Console.WriteLine("no button like: " + input);
		}
	}

	// The checkout: the folder that holds src/Assembly-CSharp.csproj, above this program.
	public static string RepoFolder()
	{
		for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
		{
			if (File.Exists(Path.Combine(dir.FullName, "src", "Assembly-CSharp.csproj"))) return dir.FullName;
		}
		return Directory.GetCurrentDirectory();
	}
}
