using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// The store through the game's scene: the episode select's purchase (CheckPurchase) and the wardrobe's outfits for sale.
// The store answers unpaid; only the test's own hook (IAPButton.payNextPurchase) makes a purchase go through.
public class PurchaseTests : DetectiveTest
{
	/// <summary>
	/// payNextPurchase is static. Clearing it here keeps one test's paid purchase from carrying
	/// into the next.
	/// </summary>
	public override void Dispose()
	{
		IAPButton.payNextPurchase = false;
		base.Dispose();
	}

	static GameObject EpisodeLock { get { return GameObject.Find("Episode2").transform.Find("Lock").gameObject; } }

	/// <summary>
	/// The path from the title to the episode list. The 0.6 s lets the list appear before anything
	/// is pressed.
	/// </summary>
	void Episodes()
	{
		BuildScene();
		Press("RegularButton");
		Press("OkayButton");
		Press("EpisodesButton");
		EngineHost.RunFor(0.6f);
	}

	[Fact]
	public void AnEpisodePurchaseFailsUnpaidAndTheLockStays()
	{
		Episodes();
		Assert.Contains("Locked", Shown);
		Press("BuyEpisode2");
		EngineHost.RunFor(0.5f);
		Assert.Contains("Contacting the store...", Shown);
		// By two seconds in all, the store has answered unpaid. The message is gone and nothing is
		// written under "iap".
		EngineHost.RunFor(1.5f);
		Assert.DoesNotContain("Contacting the store...", Shown);
		Assert.True(EpisodeLock.activeSelf);
		Assert.NotNull(GameObject.Find("BuyEpisode2"));
		Assert.Equal("", PlayerPrefs.GetString("iap"));
	}

	// a paid purchase unlocks the episode on this device, also after a restart
	[Fact]
	public void APaidEpisodeIsUnlockedAndStaysSo()
	{
		Episodes();
		IAPButton.payNextPurchase = true;
		Press("BuyEpisode2");
		EngineHost.RunFor(2);
		Assert.False(EpisodeLock.activeSelf);
		Assert.Null(GameObject.Find("BuyEpisode2"));
		// The "iap" record holds this device's ID beside each unlocked product.
		Dictionary<string, object> iap = CloudSave.Deserialize(PlayerPrefs.GetString("iap")) as Dictionary<string, object>;
		Assert.Equal(SystemInfo.deviceUniqueIdentifier, iap["DeviceID"]);
		Assert.Equal(true, iap["episode2"]);

		// A new scene reads the unlock back from the saved record alone.
		NewScene();
		BuildScene();
		EngineHost.RunFor(0.5f);
		Assert.False(EpisodeLock.activeSelf);
	}

	// a purchase recorded for another device does not unlock this one
	[Fact]
	public void APurchaseOfAnotherDeviceDoesNotCount()
	{
		// A record whose DeviceID is not this device's has every product in it ignored.
		PlayerPrefs.SetString("iap", CloudSave.Serialize(new Dictionary<string, object> { { "DeviceID", "another-device" }, { "episode2", true }, { "gown", true } }));
		Episodes();
		Assert.True(EpisodeLock.activeSelf);
	}

	// an outfit for sale, once paid, is unlocked at once and recorded as bought
	[Fact]
	public void AnOutfitBoughtInTheWardrobeIsUnlocked()
	{
		Play(Wardrobe(""));
		EngineHost.RunFor(1);
		IAPButton.payNextPurchase = true;
		// The first click on an outfit for sale buys it. The click after the purchase selects it.
		Assert.True(EngineHost.Click(Choice("Evening gown").gameObject));
		EngineHost.RunFor(2);
		// Once bought, the outfit no longer shows its price.
		Assert.DoesNotContain("$0.99", Shown);
		Assert.Equal(true, (CloudSave.Deserialize(PlayerPrefs.GetString("iap")) as Dictionary<string, object>)["gown"]);
		Assert.True(EngineHost.Click(Choice("Evening gown").gameObject));
		EngineHost.RunFor(0.5f);
		Assert.Contains("For the theatre.", Shown);
	}
}
