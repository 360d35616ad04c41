// The start: builds the scene Unity would load, runs frames through the host loop and plays the
// level flow's part (theme, track, launch, ads), printing what the scripts did.
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
    /// <summary>
    /// Runs one scripted session. It builds the scene and lets the first frames run Awake and
    /// Start. It then drives launch, a rewarded ad, a block explosion and an interstitial by hand,
    /// logging the state after each step.
    /// </summary>
    static void Main()
    {
        // A fixed seed makes the random pin layout, and any other Random.Range draw, repeat from
        // run to run.
        Random.InitState(3);
        Scene.MakeTrack();
        var ads = Scene.MakeAds();
        var sound = SoundManager.Instance.AmbiantSound;
        var button = Object.FindObjectOfType<RewardedButton>();
        // The listener is added before any frame runs, so it is in place when the rewarded ad pays
        // out below.
        button.OnReward.AddListener(() => Debug.Log("Reward paid: 100 coins"));
        Scene.MakeSpawnManager(40);
        var pattern = Scene.MakePattern();
        var mover = Scene.Make<MoveObject>("Mover", null, new Vector3(0, 1, 50));
        // These values are set before the first frame, so Start sees them. The tests show such a
        // mover staying put until launchingPhase is set.
        mover.activateOnStart = mover.moveX = true;
        mover.xTargetPosition = 1;
        mover.xSpeed = 0.5f;
        mover.PauseBetweenLoops = 0.2f;

        // Three frames let Awake, Start and the first Updates run, so both ads can load before
        // their states are logged.
        Scene.Frames(3);
        Debug.Log("Ads: interstitial " + ads.InterstitialAdState + ", rewarded " + ads.RewardedAdState + ", reward button shown " + button.gameObject.activeSelf);

        pattern.ApplyPatternToGeneratedCurve();
        pattern.SetTheme(new LevelTheme { PinColor = new Texture { name = "Red" }, PinStripeColor = new Texture { name = "White" } });
        Debug.Log("Pins on the pattern: " + pattern.pins.Count + " (" + pattern.GetComponentsInChildren<PinGroup>().Length + " groups), last pin's texture " + pattern.pins[pattern.pins.Count - 1].PinBodyRenderer.material.mainTexture.name);
        Debug.Log("Placed on the track: trigger " + pattern.trigger.transform.position + ", bonus " + pattern.GetComponentInChildren<BonusPickable>().transform.position + ", block group " + pattern.GetComponentInChildren<ObstacleBlockGroup>().transform.position);
        foreach (Pin pin in pattern.pins) Debug.Log("  pin at " + pin.transform.position);

        Player.Instance.launchingPhase = true;
        Scene.Frames(8);
        Debug.Log("Mover after launch: " + mover.transform.position);

        button.GetComponent<Button>().onClick.Invoke();
        Debug.Log("Rewarded: " + ads.RewardedAdState + ", sound playing " + sound.isPlaying);
        // WatchToEnd and then Close play the ad SDK's part for a fully watched video. The frames
        // that follow let the manager pay and resume the sound.
        RewardBasedVideoAd.Instance.WatchToEnd();
        RewardBasedVideoAd.Instance.Close();
        Scene.Frames(4);
        Debug.Log("After the rewarded ad: sound playing " + sound.isPlaying + ", rewarded " + ads.RewardedAdState);

        var block = pattern.GetComponentInChildren<ObstacleBlock>();
        block.Explode();
        Debug.Log("Block at " + block.transform.position + " exploded: particles at " + FeedbackManager.Instance.ObstacleDestroyedParticles.transform.position + ", playing " + FeedbackManager.Instance.ObstacleDestroyedParticles.isPlaying);

        // A single 30-second frame moves game time past the wait the interstitial needs before it
        // shows.
        Scene.Frames(1, 30);
        ads.ShowInterstitial();
        Debug.Log("Interstitial: " + ads.InterstitialAdState + ", sound playing " + sound.isPlaying);
        ads.AdmobInterstitial.Close();
        Scene.Frames(3);
        Debug.Log("After the interstitial: " + ads.InterstitialAdState + ", sound playing " + sound.isPlaying + ", UI bottom offset " + UIController.Instance.ScreenPanel.offsetMin.y);
    }
}
