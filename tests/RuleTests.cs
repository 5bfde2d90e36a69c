/*
 * Exercises the engine's building blocks one at a time, without building a book scene: each test
 * makes only the components it needs with Make and calls them directly. Several pieces look each
 * other up at run time, so BBNotificationServer, and often BBConfigManager, are made first.
 * Filters also read BBGameController's character and PlayerPrefs. Frame-driven parts such as the
 * idle queue, timers and downloads are advanced with EngineHost.Step, RunFor or RunUntil. Books
 * and zips are written under docs before they are read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using Xunit;

// The rules the jobs rest on: notifications, config layers, JSON, filter expressions, dice, zips, timers, chunk dispatch, books.
public class RuleTests : EngineTest
{
	[Fact]
	public void NotificationsGoByNameWithTheirArgumentOnceToLiveObservers()
	{
		BBNotificationServer server = Make<BBNotificationServer>();
		// b is never added with addObserver yet hears Pong, so Hear registers its own listener. a
		// is then added for Ping a second time below.
		Listener a = Listener.Hear("Ping", "Pong");
		Listener b = Listener.Hear("Pong");
		server.addObserver(a.gameObject, "Ping");

		server.postNotification("Ping");
		server.postNotification("Pong", 42);
		// Ping arrives only once although a was registered for it twice, so a repeated
		// registration of the same object and name is expected not to double delivery.
		Assert.Equal(new[] { "Ping", "Pong" }, a.heard);
		Assert.Equal(new[] { "Pong" }, b.heard);
		// The argument passed with postNotification reaches the observer unchanged.
		Assert.Equal(42, b.lastArgument);

		server.removeObserver(b.gameObject, "Pong");
		server.postNotification("Pong", 1);
		// After removeObserver, b keeps only its one earlier Pong.
		Assert.Single(b.heard);

		UnityEngine.Object.Destroy(a.gameObject);
		// Destroy takes effect at the end of a frame, so one step is needed before the destroyed
		// observer is posted to.
		EngineHost.Step();
		server.postNotification("Ping");
		// Posting to a destroyed observer is expected to drop it without an exception, leaving no
		// Ping observer at all.
		Assert.False(server.hasObserver("Ping"));
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void TempConfigWinsOverGameConfigUntilReset()
	{
		Make<BBNotificationServer>();
		GameObject go = new GameObject("Config");
		// The object is kept inactive while the component is added, so initialConfig is set before
		// Awake runs on activation.
		go.SetActive(false);
		BBConfigManager config = go.AddComponent<BBConfigManager>();
		// Only the bracketed line is an entry; the blank line and the bare line must be skipped.
		// Keys are stored lower-cased, so [Mood] is read back as mood.
		config.initialConfig = new[] { "[Mood] night", "  ", "not a line" };
		go.SetActive(true);

		Assert.Equal("night", config.stringForKey("mood"));
		// The argument order is value, then key. The key MOOD still matches mood, so keys are
		// case-insensitive.
		config.addTempConfigValueForKey("day", "MOOD", false);
		config.addGameConfigEntryForKey("storm", "mood", false);
		Assert.Equal("day", config.stringForKey("mood"));
		config.resetTempConfig(false);
		// Resetting drops the temp layer, and the game entry storm shows through instead of the
		// initial night.
		Assert.Equal("storm", config.stringForKey("mood"));

		config.addTempConfigEntries(new Dictionary<string, string> { { "luck", "2" } }, false);
		Assert.Equal(2, config.intForKey("luck"));
		config.removeTempConfigEntry("luck", false);
		// Removing the only entry for a key leaves no value at all, so objectForKey gives null.
		Assert.Null(config.objectForKey("luck"));
	}

	[Fact]
	public void ConfigDidUpdateIsPostedOnlyWhenAskedAndSomethingChanged()
	{
		Make<BBNotificationServer>();
		BBConfigManager config = Make<BBConfigManager>();
		Listener listener = Listener.Hear("BBConfigDidUpdate");

		// The last argument asks for a BBConfigDidUpdate post. With false, only the value changes.
		config.addTempConfigValueForKey("a", "x", false);
		Assert.Equal(0, listener.Count("BBConfigDidUpdate"));
		config.addGameConfigEntryForKey("b", "y", true);      // announces both changes
		Assert.Equal(1, listener.Count("BBConfigDidUpdate"));
		config.addGameConfigEntryForKey("b", "y", true);      // nothing changed
		config.resetTempConfig(false);                        // changed, not announced yet
		Assert.Equal(1, listener.Count("BBConfigDidUpdate"));
		config.resetTempConfig(true);                         // the pending change is announced
		Assert.Equal(2, listener.Count("BBConfigDidUpdate"));
	}

	[Fact]
	public void JsonKeepsStringsAsStringsAndRoundTrips()
	{
		// The record covers each JSON kind: a quoted number, a whole and a fractional number, a
		// bool, a null, a mixed list and nested objects, one with an empty list.
		string text = J("{'s':'12','n':12,'f':2.5,'b':true,'z':null,'l':[1,'x',{'k':'v'}],'d':{'e':[]}}");
		Dictionary<string, object> data = BBJSONParser.JsonDecode(text) as Dictionary<string, object>;
		Assert.Equal("12", data["s"]);
		// Every JSON number decodes as a double, whole or not, while the quoted 12 stays a string.
		Assert.Equal(12.0, data["n"]);
		Assert.Equal(2.5, data["f"]);
		Assert.Equal(true, data["b"]);
		// A null value is kept as a present key holding null, not dropped.
		Assert.True(data.ContainsKey("z") && data["z"] == null);
		List<object> list = Assert.IsType<List<object>>(data["l"]);
		Assert.Equal(new object[] { 1.0, "x" }, list.GetRange(0, 2));
		Assert.Equal("v", (list[2] as Dictionary<string, object>)["k"]);
		Assert.Empty((data["d"] as Dictionary<string, object>)["e"] as List<object>);

		string again = BBJSONParser.JsonEncode(data);
		// Encoding settles the text: decoding and encoding it again gives the same string.
		Assert.Equal(again, BBJSONParser.JsonEncode(BBJSONParser.JsonDecode(again)));
		Dictionary<string, object> numbers = BBJSONParser.JsonDecode(BBJSONParser.JsonEncode(new Dictionary<string, object> { { "i", 3 }, { "f", 0.5f }, { "t", "3" } })) as Dictionary<string, object>;
		// An encoded int and float come back as doubles, so 3 becomes 3.0 and 0.5 stays exact. The
		// string "3" stays a string. The check reads Values in insertion order.
		Assert.Equal(new object[] { 3.0, 0.5, "3" }, new List<object>(numbers.Values));

		// success starts as true, so a false can only come from the decoder.
		bool success = true;
		Assert.Null(BBJSONParser.JsonDecode(J("{'a':"), ref success));
		Assert.False(success);
		// A complete value followed by more text is rejected as a whole rather than read as [1].
		Assert.Null(BBJSONParser.JsonDecode("[1] 2", ref success));
		Assert.False(success);
	}

	[Fact]
	public void FilterExpressionsReadInventoryConfigAndPrefs()
	{
		Make<BBNotificationServer>();
		BBConfigManager config = Make<BBConfigManager>();
		// The value comes first and the key second, as in the config tests.
		config.addGameConfigEntryForKey("2", "luck", false);
		config.addGameConfigEntryForKey("YES", "metcaptain", false);
		BBGameController game = Make<BBGameController>();
		game.character = new BBCharacter();
		// gold 3 in the inventory and Badges 4 in PlayerPrefs are the other two sources a bare
		// name can be read from.
		game.character.setItem("gold", 3);
		PlayerPrefs.SetInt("Badges", 4);

		Assert.Equal(3, BBFilter.evaluateString("gold"));                 // inventory
		Assert.Equal(2, BBFilter.evaluateString("Luck"));                 // config, looked up lower-cased
		Assert.Equal(1, BBFilter.evaluateString("metcaptain"));           // config YES
		Assert.Equal(4, BBFilter.evaluateString("Badges"));               // PlayerPrefs
		// A name found in no source counts as 0.
		Assert.Equal(0, BBFilter.evaluateString("missing"));
		// 3 + 5 = 8, and 8 >= 8 gives 1; comparisons yield 1 or 0.
		Assert.Equal(1, BBFilter.evaluateString("(gold + 5) >= 8"));
		// With precedence the result is 2 + 12 - 5 = 9. Reading strictly left to right would give
		// 5.
		Assert.Equal(9, BBFilter.evaluateString("2 + 3 * 4 - 10 / 2"));
		Assert.Equal(1, BBFilter.evaluateString("1 or 0 and 0"));         // and binds tighter
		// not missing is not 0, which is 1, and 3 and 1 is true, giving 1.
		Assert.Equal(1, BBFilter.evaluateString("gold and not missing"));
		// !3 is 0 and luck <> 2 is 0, so the result is 0. The symbol forms ! and || work like not
		// and or.
		Assert.Equal(0, BBFilter.evaluateString("!gold || luck <> 2"));
		Assert.Equal(0, BBFilter.evaluateString("gold / missing"));       // division by zero
		Assert.Equal(0, BBFilter.evaluateString("(gold"));                // malformed
		Assert.Equal(0, BBFilter.evaluateString("gold $ 1"));

		// checkFilter passes when its expression comes out 0. gold > 2 is 1 and fails, missing is
		// 0 and passes, and None fails.
		Assert.False(BBFilter.checkFilter(new Dictionary<string, object> { { "value", "None" } }));
		Assert.False(BBFilter.checkFilter(new Dictionary<string, object> { { "value", "gold > 2" } }));
		Assert.True(BBFilter.checkFilter(new Dictionary<string, object> { { "value", "missing" } }));
	}

	[Fact]
	public void DiceRollWithinTheirRangeAndBadNotationGivesZero()
	{
		int min = int.MaxValue, max = int.MinValue;
		// 500 rolls of 2d6+1 should reach both ends of 2..12 plus 1, that is 3 and 13, and never
		// go beyond them.
		for (int i = 0; i < 500; i++)
		{
			int roll = BBRandomRoller.rollWithDice("2d6+1");
			min = Math.Min(min, roll);
			max = Math.Max(max, roll);
		}
		Assert.Equal(3, min);
		Assert.Equal(13, max);
		// Case and spaces are ignored: one one-sided die plus 2 gives 3.
		Assert.Equal(3, BBRandomRoller.rollWithDice(" 1D1 + 2 "));
		// The die count may be left out and then reads as one: -3 + 1 = -2.
		Assert.Equal(-2, BBRandomRoller.rollWithDice("-3+d1"));
		Assert.Equal(4, BBRandomRoller.rollWithDice("4"));
		// A plain number is a constant. Anything that is not dice notation gives 0.
		Assert.Equal(0, BBRandomRoller.rollWithDice("2x6"));
	}

	/// <summary>
	/// Builds a zip in memory from alternating name and text arguments; an odd count throws on the
	/// missing text. Setting Password encrypts the entries written after it.
	/// </summary>
	static byte[] Zip(string password, params string[] namesAndTexts)
	{
		MemoryStream bytes = new MemoryStream();
		// Disposing the zip stream writes the archive's closing records, so ToArray is called only
		// after the using block. A MemoryStream still returns its bytes after being closed.
		using (ZipOutputStream zip = new ZipOutputStream(bytes))
		{
			if (password != null) zip.Password = password;
			for (int i = 0; i < namesAndTexts.Length; i += 2)
			{
				zip.PutNextEntry(new ZipEntry(namesAndTexts[i]));
				byte[] text = System.Text.Encoding.UTF8.GetBytes(namesAndTexts[i + 1]);
				zip.Write(text, 0, text.Length);
			}
		}
		return bytes.ToArray();
	}

	[Fact]
	public void ZipsExtractIntoTheirFolderOnly()
	{
		string folder = Path.Combine(docs, "book_external.patch");
		// The entry starting with ../ must not be written outside folder, and the returned list
		// holds only the two files written.
		List<string> files = BBSystemHelper.extractZipFileFromBytes(Zip(null, "book.json", "{}", "img/a.txt", "A", "../escape.txt", "bad"), null, folder);
		Assert.Equal(2, files.Count);
		Assert.Equal("{}", File.ReadAllText(Path.Combine(folder, "book.json")));
		Assert.Equal("A", File.ReadAllText(Path.Combine(folder, "img", "a.txt")));
		Assert.False(File.Exists(Path.Combine(docs, "escape.txt")));

		string archive = Path.Combine(docs, "book.zip");
		File.WriteAllBytes(archive, Zip(null, "first.json", "one", "second.json", "two"));
		// Reading an archive to a string returns its first entry only.
		Assert.Equal("one", BBSystemHelper.extractZipFileToString(archive, null));
		// The password given to Zip and the one given to extractBytesToString must match for the
		// text to come back.
		Assert.Equal("secret", BBSystemHelper.extractBytesToString(Zip("pw", "s.txt", "secret"), "pw"));
	}

	// the system version: only whole numbers count (e.g. "Linux 6.8 64bit": 6, not 64bit)
	[Fact]
	public void TheSystemVersionIsTheNumberInTheSystemName()
	{
		// Any current system is expected to report a number above 1 and below 1000.
		Assert.True(BBSystemHelper.systemIsHigherThan(1));
		Assert.False(BBSystemHelper.systemIsHigherThan(1000));
	}

	[Fact]
	public void IdleWorkRunsOneActionAFrameAndTimersFireOnTime()
	{
		List<string> log = new List<string>();
		Make<IdleWorkQueue>();
		// Queued actions run one per frame, in the order they were added.
		IdleWorkQueue.addAction(() => log.Add("a"));
		IdleWorkQueue.addAction(() => log.Add("b"));
		EngineHost.Step();
		Assert.Equal(new[] { "a" }, log);
		// While halted, steps run nothing. Even the first step after resume runs nothing, so b
		// waits one step more.
		IdleWorkQueue.halt();
		EngineHost.Step(3);
		IdleWorkQueue.resume();
		EngineHost.Step();
		Assert.Equal(new[] { "a" }, log);
		EngineHost.Step();
		Assert.Equal(new[] { "a", "b" }, log);
		IdleWorkQueue.addAction(() => { log.Add("c"); IdleWorkQueue.addActionToFrontOfQueue(() => log.Add("urgent")); });
		IdleWorkQueue.addAction(() => log.Add("d"));
		EngineHost.Step(3);
		Assert.Equal(new[] { "a", "b", "c", "urgent", "d" }, log);   // an action put first while one runs goes next

		BBAnimationHelper helper = Make<BBAnimationHelper>();
		// Both curves are made linear so that the lerp values are predictable.
		helper.linear = helper.easeInEaseOut = AnimationCurve.Linear(0, 0, 1, 1);
		BBAnimationHelper.playAfterDelay(helper, 0.5f, () => log.Add("late"));
		// A zero delay runs the action at once, inside the call and before any step, while the
		// next-frame action has not run yet.
		BBAnimationHelper.playAfterDelay(helper, 0f, () => log.Add("now"));
		BBAnimationHelper.playOnNextFrame(helper, () => log.Add("next"));
		Assert.Equal("now", log[log.Count - 1]);
		EngineHost.Step();
		Assert.Equal("next", log[log.Count - 1]);
		// With a 0.5 s delay, the action has not run by 0.4 s and has run by 0.6 s.
		EngineHost.RunFor(0.4f);
		Assert.DoesNotContain("late", log);
		EngineHost.RunFor(0.2f);
		Assert.Contains("late", log);

		List<float> values = new List<float>();
		bool done = false;
		// lerpMe over 1 s is not done at 0.5 s and is done by 1.2 s. Its values go from 0 to 1 and
		// never fall.
		BBAnimationHelper.lerpMe(helper, 1f, v => values.Add(v), () => done = true);
		EngineHost.RunFor(0.5f);
		Assert.False(done);
		EngineHost.RunFor(0.7f);
		Assert.True(done);
		Assert.Equal(0f, values[0], 2);
		Assert.Equal(1f, values[values.Count - 1], 2);
		for (int i = 1; i < values.Count; i++) Assert.True(values[i] >= values[i - 1]);

		BBAnimationHelper.playOnNextInputEvent(() => log.Add("key"));
		// Frames without input must not fire the action. After the space key it fires within two
		// steps, leaving no notifier on the helper's object.
		EngineHost.Step(2);
		Assert.DoesNotContain("key", log);
		EngineHost.PressKey(KeyCode.Space);
		EngineHost.Step(2);
		Assert.Contains("key", log);
		Assert.Null(helper.GetComponent<BBInputEventNotifier>());
	}

	// A component with a command, an extra command and a queued command (the queued one waits for next()).
	class Handler : MercuryMouseActions
	{
		/// <summary>
		/// Records each command this handler runs, in order.
		/// </summary>
		public List<string> log = new List<string>();
		/// <summary>
		/// Makes the say command disable the handler, to check dispatch when a handler turns itself
		/// off during delivery.
		/// </summary>
		public bool leaveOnSay;
		void Awake()
		{
			// Registers the main command, one extra command and one queued command; the queued one
			// also receives the inline flag.
			commandName = "say";
			extraCommands["extra"] = chunk => log.Add("extra");
			queuedCommands["queued"] = (chunk, inline) => log.Add((chunk["value"] as string) + (inline ? " inline" : ""));
		}
		public override void executeCommand(Dictionary<string, object> chunk) { log.Add("say " + chunk["value"]); enabled = !leaveOnSay; }
	}

	/// <summary>
	/// Builds a chunk with a type and a value. The inline key is added only when true, so a chunk
	/// without it is the normal, non-inline case.
	/// </summary>
	static Dictionary<string, object> Chunk(string type, string value, bool inline = false)
	{
		Dictionary<string, object> chunk = new Dictionary<string, object> { { "type", type }, { "value", value } };
		if (inline) chunk["inline"] = true;
		return chunk;
	}

	[Fact]
	public void ChunksReachEveryHandlerAndQueuedOnesRunInTurn()
	{
		Make<BBNotificationServer>();
		Make<BBConfigManager>();
		Handler one = Make<Handler>();
		Handler two = Make<Handler>();

		// doChunk returns true when some handler took the type, and every enabled handler gets the
		// chunk.
		Assert.True(MercuryMouseActions.doChunk("say", Chunk("say", "hi")));
		MercuryMouseActions.doChunk("extra", Chunk("extra", null));
		Assert.Equal(new[] { "say hi", "extra" }, one.log);
		Assert.Equal(new[] { "say hi", "extra" }, two.log);
		Assert.False(MercuryMouseActions.doChunk("nobodyHandlesThis", Chunk("x", null)));

		// With two disabled, only one sees the queued chunks, and two's log stays as it was.
		two.enabled = false;
		one.log.Clear();
		MercuryMouseActions.doChunk("queued", Chunk("queued", "q1"));
		MercuryMouseActions.doChunk("queued", Chunk("queued", "q2"));
		MercuryMouseActions.doChunk("queued", Chunk("queued", "q3", true));
		// q1 runs at once and q2 waits for next(). q3 is inline, so it runs at once even while q2
		// waits.
		Assert.Equal(new[] { "q1", "q3 inline" }, one.log);
		one.next();
		Assert.Equal(new[] { "q1", "q3 inline", "q2" }, one.log);
		// A next() with nothing queued leaves the handler free, so q4 runs as soon as it arrives.
		one.next();
		MercuryMouseActions.doChunk("queued", Chunk("queued", "q4"));
		Assert.Equal("q4", one.log[one.log.Count - 1]);
		Assert.Equal(new[] { "say hi", "extra" }, two.log);

		Handler three = Make<Handler>();
		one.leaveOnSay = true;                               // one's command disables it: the others still get the chunk
		MercuryMouseActions.doChunk("say", Chunk("say", "bye"));
		// three is made after one's log was cleared, so it logs only this chunk.
		Assert.Equal(new[] { "say bye" }, three.log);
		Assert.False(one.enabled);
	}

	[Theory]
	[InlineData("patch", true)]
	[InlineData("zip", true)]
	[InlineData("flat", true)]
	[InlineData("short keys", true)]
	[InlineData("broken", false)]
	public void BooksAreReadFromWhatTheDownloadLeaves(string form, bool readable)
	{
		Make<BBNotificationServer>();
		BBConfigManager config = Make<BBConfigManager>();
		// The short keys t and v take the place of type and value, and are read only when the
		// flat-file config flag below is set.
		string chunk = form == "short keys" ? "{'t':'text','v':'Hello'}" : "{'type':'text','value':'Hello'}";
		string book = J("{'version':'4','sections':{'2':[" + chunk + "]},'gameObjects':[{'gameID':'shortcut_a','name':'A','type':'hidden'}],'temporaryItems':['torch']}");
		// Every form except patch writes docs/sample_external.data; patch writes a folder holding
		// book.json instead.
		string data = Path.Combine(docs, "sample_external.data");
		if (form == "patch")
		{
			Directory.CreateDirectory(Path.Combine(docs, "sample_external.patch"));
			File.WriteAllText(Path.Combine(docs, "sample_external.patch", "book.json"), book);
		}
		if (form == "zip") File.WriteAllBytes(data, Zip(null, "book.json", book));
		if (form == "flat" || form == "short keys") File.WriteAllText(data, book);
		if (form == "short keys") config.addGameConfigEntryForKey("YES", "mercury mouse flat file format", false);
		// Cut-off JSON must leave the book unloaded, not throw.
		if (form == "broken") File.WriteAllText(data, "{'sections'");

		BBBook loaded = new BBBook("sample");
		Assert.Equal(readable, loaded.isBookLoaded());
		if (!readable) return;
		Dictionary<string, object> first = loaded.sectionWithID(2).contentChunks[0] as Dictionary<string, object>;
		Assert.Equal("text", first["type"]);
		Assert.Equal("Hello", first["value"]);
		// A section that is not in the book gives null.
		Assert.Null(loaded.sectionWithID(3));
		Assert.Equal("4", loaded.version);
		Assert.Equal("A", loaded.gameObjectWithID("shortcut_a")["name"]);
		// gameObjectsOfType matches the type field, and isTemporaryID checks the temporaryItems
		// list.
		Assert.Single(loaded.gameObjectsOfType("hidden"));
		Assert.True(loaded.isTemporaryID("torch"));
	}

	[Fact]
	public void BooksLoadPerLanguageAreCachedAndTrackTheSection()
	{
		Make<BBNotificationServer>();
		Make<BBConfigManager>();
		BBCloudDownload download = Make<BBCloudDownload>();
		// The only config set names the book sample, which is the book bootstrap loads.
		download.bookConfigSets = new[] { new CloudConfigSet { bookID = "sample" } };
		BBBookController books = Make<BBBookController>();
		books.cloudDownloader = download;
		Listener listener = Listener.Hear("BBCurrentSectionDidChangeInBook");
		// The language pref makes bootstrap pick the fr_-prefixed file over the plain one.
		PlayerPrefs.SetString("au.com.privivel.language", "fr");
		File.WriteAllText(Path.Combine(docs, "sample_external.data"), J("{'sections':{'1':[{'type':'text','value':'Hello'}]}}"));
		File.WriteAllText(Path.Combine(docs, "fr_sample_external.data"), J("{'sections':{'1':[{'type':'text','value':'Bonjour'}],'2':[]}}"));

		books.bootstrap();
		Assert.Equal("fr_sample", books.bookName);
		Assert.Equal("Bonjour", (books.book.sectionWithID(1).contentChunks[0] as Dictionary<string, object>)["value"]);
		// bookWithName takes the plain name and returns the cached instance until clearCache is
		// called.
		Assert.Same(books.book, BBBookController.bookWithName("sample"));
		BBBookController.clearCache();
		Assert.NotSame(books.book, BBBookController.bookWithName("sample"));

		books.changeSection(2);
		Assert.Equal(2, books.currentSection.sectionID);
		// The section is stored per book and language: the book name, then _fr_currentSection.
		Assert.Equal(2, PlayerPrefs.GetInt("fr_sample_fr_currentSection"));
		// The section change is announced exactly once.
		Assert.Equal(new[] { "BBCurrentSectionDidChangeInBook" }, listener.heard);

		File.WriteAllText(Path.Combine(docs, "fr_sample_external.data"), J("{'sections':{'1':[{'type':'text','value':'Salut'}]}}"));
		books.bookDidChange("fr_sample");                    // the current book changed on disk: read again
		Assert.Equal("Salut", (books.book.sectionWithID(1).contentChunks[0] as Dictionary<string, object>)["value"]);
		PlayerPrefs.SetString("au.com.privivel.language", "en");
		// Back in English, the plain book is current again, and reloading it works the same way.
		books.bootstrap();
		File.WriteAllText(Path.Combine(docs, "sample_external.data"), J("{'sections':{'1':[{'type':'text','value':'Hi'}]}}"));
		books.bookDidChange("sample");
		Assert.Equal("Hi", (books.book.sectionWithID(1).contentChunks[0] as Dictionary<string, object>)["value"]);
	}

	[Fact]
	public void DownloadsAndTheInternetCheckReportSuccessOrError()
	{
		// Files written to the returned folder are served under bookURL.
		BookServer server = Server(out string folder);
		File.WriteAllText(Path.Combine(folder, "hello.txt"), "hello");
		BBNotificationServer host = Make<BBNotificationServer>();
		List<string> log = new List<string>();

		// The three downloads run at the same time. Each callback gets the id passed last, so the
		// log can be sorted into a fixed order.
		BBDownloader.download(host, server.bookURL + "hello.txt", (id, www) => log.Add(id + " ok " + www.text), (id, error) => log.Add(id + " error"), "one");
		BBDownloader.download(host, server.bookURL + "missing.txt", (id, www) => log.Add(id + " ok"), (id, error) => log.Add(id + " error " + error.Contains("404")), "two");
		// A host the test does not map is expected to end in the error callback.
		BBDownloader.download(host, "http://books.example/x", (id, www) => log.Add(id + " ok"), (id, error) => log.Add(id + " error"), "three");
		Assert.True(EngineHost.RunUntil(() => log.Count == 3, 5));
		log.Sort();
		Assert.Equal(new[] { "one ok hello", "three error", "two error True" }, log);

		log.Clear();
		BBDownloader.checkInternetConnection(host, () => log.Add("online"), () => log.Add("offline"));
		// While the checked host is unmapped, the check reports offline. Once it is mapped to the
		// local server, the check reports online.
		Assert.True(EngineHost.RunUntil(() => log.Count == 1, 5));
		EngineHost.hostMap["www.google.com"] = server.address;
		BBDownloader.checkInternetConnection(host, () => log.Add("online"), () => log.Add("offline"));
		Assert.True(EngineHost.RunUntil(() => log.Count == 2, 5));
		Assert.Equal(new[] { "offline", "online" }, log);
	}

	// a server that takes the request and never answers; the frames go on, and the game's own timeout ends it
	// once 30 s of game time pass without a byte (the game runs 30 times faster: a frame is 1 s of game time)
	[Fact]
	public void ADownloadWithNoAnswerBailsAfterThirtySecondsWithoutAByte()
	{
		// Port 0 lets the system pick a free port. The listener never accepts, so no byte is ever
		// sent back.
		TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
		silent.Start();
		try
		{
			string url = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/book.flat";
			List<string> log = new List<string>();
			// Nothing may arrive within 29.5 of the run, and the error must arrive within the next
			// 1.5, around the 30 s mark.
			Time.timeScale = 30;
			BBDownloader.download(Make<BBNotificationServer>(), url, (id, www) => log.Add(id + " ok"), (id, error) => log.Add(id + " " + error), "book");
			Assert.False(EngineHost.RunUntil(() => log.Count > 0, 29.5f));
			Assert.True(EngineHost.RunUntil(() => log.Count > 0, 1.5f));
			// The error text holds the URL and a fixed message, and the ok callback is never
			// called.
			Assert.Equal(new[] { "book URL Load:" + url + "  -->taking too long.. bailed" }, log);
		}
		finally { silent.Stop(); }
	}
}
