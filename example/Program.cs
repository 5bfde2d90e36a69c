using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The host's part of Program, as Unity's player would do it: load the first scene (the loading screen, which loads
// the main scene "mainScene" by name), run frames, show the screen, pass on the player's input. Options: --data DIR
// (persistentDataPath; default example/data), --offline, --scene NAME (the main scene's stage: "portraits", the
// default, or "illustrated").
// Input lines: empty or "tap" = a tap on the screen; "key NAME" = a key (Space, Escape, Return, UpArrow...);
// "screen WIDTHxHEIGHT" = the window (the screen) resized; "type TEXT" = typing into the text field that has the focus (or the only one on screen); "slide NAME VALUE" = the
// slider of that name or caption moved to VALUE (0 to 1); "quit"; anything else = a click on the button whose label
// or name is it (else contains it), or on the text field of that name (it takes the focus).
// "touch NAME" = a touch on the screen where the object of that name is (e.g. a hotspot of a scene);
// "drag NAME to NAME" = a drag from one object to another.
// The screen is printed as texts, and sliders as [name value].
public static class Program
{
	public static int Main(string[] args)
	{
		// The repository root is the base for the default data folder, the src folder and the
		// books the server hands out.
		string repo = RepoFolder();
		string data = Path.Combine(repo, "example", "data");
		string scene = null;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
			// Set before anything starts, so the first reachability check already sees the machine
			// offline.
			if (args[i] == "--offline") EngineHost.internetReachability = NetworkReachability.NotReachable;
			if (args[i] == "--scene" && i + 1 < args.Length) scene = args[++i];
		}
		// The second path is the checkout's src folder; the data folder can come from --data.
		EngineHost.SetPaths(data, Path.Combine(repo, "src"));

		using BookServer server = new BookServer(Path.Combine(repo, "src", "books"));
		// Must come after the server exists, since its address carries the port it actually got.
		// The probe's host then resolves to this machine.
		EngineHost.hostMap["www.google.com"] = server.address;
		// Checked after the server is up; returning 1 here still closes the server through the
		// using declaration.
		if (scene != null && scene != "portraits" && scene != "illustrated")
		{
			Console.Error.WriteLine("no scene named " + scene + " (portraits, illustrated)");
			return 1;
		}
		// Registered, not built: the lambda runs only when the loading scene loads "mainScene" by
		// name.
		EngineHost.scenes["mainScene"] = () => Scene.Build(server.bookURL, scene);
		Scene.BuildLoading();

		ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
		bool inputEnded = false;
		// Standard input is read on its own background thread, so the frame loop never blocks on
		// it. Each line is trimmed before it is queued.
		new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null) lines.Enqueue(line.Trim());
			// Set only after the last line is queued, so no line is lost when the loop sees the
			// flag.
			inputEnded = true;
		}) { IsBackground = true }.Start();

		List<string> shown = new List<string>(), last = new List<string>();
		float quietTime = 0, steadyTime = 0;
		while (!EngineHost.quitRequested)
		{
			EngineHost.Step();
			// Frames run at real speed, one frame time of sleep per step.
			Thread.Sleep((int)(EngineHost.frameTime * 1000));
			// the screen once it has settled (typing done, fades over)
			List<string> screen = EngineHost.VisibleTexts();
			foreach (Slider slider in UnityEngine.Object.FindObjectsOfType<Slider>())
			{
				if (Visible(slider)) screen.Add("[" + slider.name + " " + slider.value.ToString("0.00", CultureInfo.InvariantCulture) + "]");
			}
			// The time the screen has stayed the same. For example, with a frame time of 0.02 s,
			// 20 unchanged frames reach the 0.4 s threshold.
			steadyTime = string.Join("\n", screen) == string.Join("\n", last) ? steadyTime + EngineHost.frameTime : 0;
			last = screen;
			// A screen is printed once when it settles, and only if it differs from the last one
			// printed.
			if (steadyTime >= 0.4f && string.Join("\n", screen) != string.Join("\n", shown))
			{
				Console.WriteLine("--- screen ---");
				foreach (string text in screen) Console.WriteLine("  " + text.Replace("\n", "\n  "));
				shown = screen;
			}
			// Seconds since the last input line. Once input has ended, 3 s of quiet ends the run,
			// so the last command's results still get printed.
			quietTime += EngineHost.frameTime;
			// At most one input per frame, so each command sees the frames its predecessor caused.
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
		// a touch on the screen (its middle): taps and clicks alike
		if (input != "quit" && !input.StartsWith("key ") && !input.StartsWith("type ") && !input.StartsWith("slide ") && !input.StartsWith("screen ")
			&& !input.StartsWith("push ") && !input.StartsWith("drag "))
		{
			// Every command not listed above, "touch" included, first puts a mouse tap at the
			// screen's middle.
			EngineHost.MouseTap(new Vector2(Screen.width / 2f, Screen.height / 2f));
		}
		if (input == "" || input == "tap")
		{
			// a tap on the screen lands on the topmost tap catcher (the story's, behind the content, or an overlay's)
			TapInput[] tapAreas = UnityEngine.Object.FindObjectsOfType<TapInput>();
			// Nothing happens when no tap catcher exists.
			if (tapAreas.Length > 0) EngineHost.Click(tapAreas[tapAreas.Length - 1].gameObject);
		}
		else if (input == "quit")
		{
			EngineHost.Quit();
		}
		else if (input.StartsWith("push "))
		{
			// "push BOOK": a push notification carrying that book, as the service delivers it, opened by the player
			// while the game was in the background
			Dictionary<string, object> data = new Dictionary<string, object> { { "book", input.Substring(5).Trim() } };
			// The third argument is false on every delivery made here.
			if (!OneSignal.DeliverNotification("A story is waiting for you.", data, false)) Console.WriteLine("(the game has not registered for push notifications)");
		}
		else if (input.StartsWith("screen ") && input.Substring(7).Split('x') is string[] size && size.Length == 2
			&& int.TryParse(size[0], out int width) && int.TryParse(size[1], out int height))
		{
			// For example, "screen 800x600". A size that does not parse falls through the later
			// branches to the click at the end, and gets no middle tap first.
			EngineHost.SetScreenSize(width, height);
		}
		else if (input.StartsWith("touch "))
		{
			GameObject target = GameObject.Find(input.Substring(6).Trim());
			if (target == null) Console.WriteLine("nothing named " + input.Substring(6).Trim());
			else if (!EngineHost.Touch(target)) Console.WriteLine("(nothing there responds now)");
		}
		else if (input.StartsWith("drag ") && input.Contains(" to "))
		{
			// Split at the first " to " only, so the second name may itself contain " to ".
			string[] ends = input.Substring(5).Split(new[] { " to " }, 2, StringSplitOptions.None);
			GameObject from = GameObject.Find(ends[0].Trim()), to = GameObject.Find(ends[1].Trim());
			if (from == null || to == null) Console.WriteLine("nothing named " + (from == null ? ends[0] : ends[1]).Trim());
			else if (!EngineHost.Drag(from, to)) Console.WriteLine("(that does not drag now)");
		}
		else if (input.StartsWith("key "))
		{
			KeyCode key;
			// Key names are case-insensitive ("key escape" works); Enum.TryParse also takes a
			// number.
			if (Enum.TryParse(input.Substring(4), true, out key)) EngineHost.PressKey(key);
			else Console.WriteLine("no such key: " + input.Substring(4));
		}
		else if (input.StartsWith("type "))
		{
			Type(input.Substring(5));
		}
		else if (input.StartsWith("slide "))
		{
			Slide(input.Substring(6));
		}
		else
		{
			Click(input);
		}
	}

	// the first button, whose label or name is the text (else contains it), that takes the click; else a text field of that name
	static void Click(string input)
	{
		Button[] buttons = UnityEngine.Object.FindObjectsOfType<Button>();
		bool found = false;
		// All buttons are tried by exact match first, then by containment. The first matching
		// button that takes the click ends the search. found records a match even when no button
		// took the click.
		foreach (bool exact in new bool[] { true, false })
		{
			foreach (Button button in buttons)
			{
				Text label = button.GetComponentInChildren<Text>();
				if (!Matches(button.name, input, exact) && !(label != null && Matches(label.text, input, exact))) continue;
				found = true;
				if (EngineHost.Click(button.gameObject)) return;
			}
		}
		// A text field matches only by containment, and only when visible.
		foreach (InputField field in UnityEngine.Object.FindObjectsOfType<InputField>())
		{
			if (Visible(field) && Matches(field.name, input, false))
			{
				EngineHost.Click(field.gameObject);
				// The field gets the focus, so a following "type" goes into it.
				if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(field.gameObject);
				return;
			}
		}
		Console.WriteLine(found ? "(that button does not respond now)" : "no button like: " + input);
	}

	static bool Matches(string text, string input, bool exact)
	{
		// Ordinal and case-insensitive. In the containment mode an empty input matches every text.
		return exact ? string.Equals(text, input, StringComparison.OrdinalIgnoreCase) : text.IndexOf(input, StringComparison.OrdinalIgnoreCase) >= 0;
	}

	// typing into the focused text field, or the only one on the screen
	static void Type(string text)
	{
		List<InputField> fields = new List<InputField>();
		foreach (InputField field in UnityEngine.Object.FindObjectsOfType<InputField>())
		{
			if (Visible(field) && field.IsInteractable()) fields.Add(field);
		}
		GameObject focused = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
		// The focused field wins; failing that, a lone visible interactable field; with several
		// and none focused, nothing is typed.
		InputField target = fields.Find(field => field.gameObject == focused) ?? (fields.Count == 1 ? fields[0] : null);
		if (target != null) target.text = text;
		else Console.WriteLine(fields.Count == 0 ? "no text field on the screen" : "several text fields: click the one to type in (by its name)");
	}

	// "NAME VALUE": the slider of that name (or caption) on the screen moved to the value
	static void Slide(string arguments)
	{
		// The value follows the last space, so a slider's name or caption may contain spaces. For
		// example, "Music 0.5" gives the name "Music" and the value 0.5.
		int cut = arguments.LastIndexOf(' ');
		float value;
		if (cut < 0 || !float.TryParse(arguments.Substring(cut + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
		{
			Console.WriteLine("slide NAME VALUE (a number from 0 to 1)");
			return;
		}
		string name = arguments.Substring(0, cut).Trim();
		foreach (Slider slider in UnityEngine.Object.FindObjectsOfType<Slider>())
		{
			Text caption = slider.GetComponentInChildren<Text>();
			if (Visible(slider) && slider.IsInteractable() && (Matches(slider.name, name, false) || (caption != null && Matches(caption.text, name, false))))
			{
				// The slider clamps the value to its own range.
				slider.value = value;
				return;
			}
		}
		Console.WriteLine("no slider like: " + name);
	}

	// on the screen: not faded out by a CanvasGroup above it
	static bool Visible(Component item)
	{
		// The walk goes from the item up to the root; the first enabled group that ignores its
		// parents ends it.
		for (Transform t = item.transform; t != null; t = t.parent)
		{
			foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
			{
				// An alpha of 0.01 or less counts as faded out.
				if (group.enabled && group.alpha <= 0.01f) return false;
				if (group.enabled && group.ignoreParentGroups) return true;
			}
		}
		return true;
	}

	// The checkout: the folder that holds src/Assembly-CSharp.csproj, above this program.
	public static string RepoFolder()
	{
		// The walk runs up from the program's own folder. Without a match the current directory is
		// used.
		for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
		{
			if (File.Exists(Path.Combine(dir.FullName, "src", "Assembly-CSharp.csproj"))) return dir.FullName;
		}
		return Directory.GetCurrentDirectory();
	}
}
