/*
 * Tracks which gamebook is active and caches loaded BBBook objects by name, reached through a
 * scene singleton found on first use. bootstrap empties the cache, then loadMainBook asks the
 * cloud downloader for the main book's name and resolves it through bookWithName. bookWithName
 * adds the saved language as a prefix, loads the book or reuses a cached one, and overwrites the
 * controller's bookName and language as it goes. changeSection and bookDidChange then key off that
 * bookName, so the last name resolved decides which book they act on.
 */
using UnityEngine;
using System.Collections.Generic;

public class BBBookController : MonoBehaviour {
	public string bookName;
	public bool nonGameBook;
	public BBBook book;
	public int currentSectionID;
	public BBSection currentSection;
	
	public Dictionary<string,BBBook> books = new Dictionary<string,BBBook>();
	
	public string language = "en";
	public BBCloudDownload cloudDownloader;

	static BBBookController sharedInstance = null;

	/// <summary>
	/// Looks up the first BBBookController in the scene on first access and keeps it. If there is
	/// none, it logs and returns null, and the static helpers below would then fail on member
	/// access.
	/// </summary>
	public static BBBookController instance {
		get {
			if(BBBookController.sharedInstance == null){
				BBBookController.sharedInstance = UnityEngine.Object.FindObjectOfType(typeof(BBBookController)) as BBBookController;
				if(BBBookController.sharedInstance == null){
					Debug.Log ("Could not locate a BBBookController object. You have to have exactly one BBBookController in the scene.");
				}
			}
			return BBBookController.sharedInstance;
		}
	}
	
	public void bootstrap() {
		BBBookController.clearCache ();
		BBBookController.loadMainBook ();
	}
	
	public static void clearCache(){
		BBBookController bookController = BBBookController.instance;
		bookController.books.Clear ();
	}
	
	public static string mainBookName(){
		BBBookController bookController = BBBookController.instance;
		return bookController.bookName;
	}

	public static void reloadMainBook(){
		Debug.Log ("RELOAD MAIN BOOK");
		BBBookController bookController = BBBookController.instance;
		// The language comes from PlayerPrefs and defaults to "en". For example, "fr" gives
		// "fr_mainBook". Any cached entry is always replaced with a freshly built BBBook.
		string language = PlayerPrefs.GetString("au.com.privivel.language","en");
		if(!language.Equals("en")){
			bookController.bookName = language + "_mainBook";
		}
		else{
			bookController.bookName = "mainBook";
		}
		bookController.language = language;
		BBBook newBook = new BBBook(bookController.bookName);
		bookController.books [bookController.bookName] = newBook;
	}

	/// <summary>
	/// Sets the controller's bookName and language as a side effect. For example, language "de"
	/// with "intro" gives the key "de_intro", and a cached book under that key is returned without
	/// reloading.
	/// </summary>
	public static BBBook bookWithName(string bookName){
		BBBookController bookController = BBBookController.instance;
		string language = PlayerPrefs.GetString("au.com.privivel.language","en");
		if(!language.Equals("en")){
			bookController.bookName = language + "_" + bookName;
		}
		else{
			bookController.bookName = bookName;
		}
		bookController.language = language;
		if(!bookController.books.ContainsKey(bookController.bookName)){
			Debug.Log ("Cannot find book in cache. Loading new book from disk:" + bookController.bookName);
			BBBook newBook = new BBBook(bookController.bookName);
			Debug.Log("cacheing book as "  + bookController.bookName);
			bookController.books[bookController.bookName] = newBook;
		}
		else{
			Debug.Log("Book is cached. Returning cached book: "  + bookController.bookName);
		}
		return bookController.books[bookController.bookName];
	}
	
	public static void loadMainBook(){
		// cloudDownloader must be assigned in the scene before this runs.
		string nextBookName = BBBookController.instance.cloudDownloader.mainBookMMID ();
		BBBook nextBook = BBBookController.bookWithName (nextBookName);
		BBBookController.instance.book = nextBook;
		BBBookController.instance.nonGameBook = false;
	}
	
	public void changeSection(int sectionID){
		// Observers are told before the section changes and again after, so they can read both the
		// old and the new currentSection.
		BBNotificationServer.instance.postNotification ("BBCurrentSectionWillChangeInBook");
		// The key joins bookName and language. For non-English books the prefix shows up twice, as
		// in "fr_mainBook_fr_currentSection".
		PlayerPrefs.SetInt (bookName + "_" + language + "_currentSection",sectionID);
		currentSectionID = sectionID;
		currentSection = book.sectionWithID (sectionID);
		BBNotificationServer.instance.postNotification ("BBCurrentSectionDidChangeInBook");
	}

	
	public void bookDidChange(string changedBookName){
		// Only a change to the current book's name rebuilds the cache entry and the active book.
		if(changedBookName != bookName){
			return; //we don't care
		}
		BBBook newBook = new BBBook(bookName);
		books[bookName] = newBook;
		BBBookController.instance.book = newBook;
	}
	
	public void resetToSection1(){
		changeSection(1);
	}
	
	public bool isBookLoaded(){
		// Returns false until a book has been assigned, for example before loadMainBook has run.
		if (book == null) {
			return false;
		}
		return book.isBookLoaded ();
	}
}
