/*
 * Exercises the game's scripts under xUnit on top of the UnityEngine and BG Curve classes in
 * stubs. Each test builds a scene through the Scene helpers and runs frames through Host. It
 * drives the ad SDK objects by hand, for example with WatchToEnd, Close or failure callbacks, and
 * asserts on positions, ad states, ambient sound and sent analytics events. Expected positions
 * come from the track's own distance math, so a placement is checked as a curve distance plus a
 * sideways offset rather than fixed coordinates. Parallel runs are disabled because the host,
 * time, ads and patterns keep their state in statics.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using BansheeGz.BGSpline.Curve;
using GameAnalyticsSDK;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    /// <summary>
    /// xUnit builds a new GameTests for every test, so this puts every static back to a fresh
    /// start. That covers host objects, pending invokes, tweens, time, the rewarded SDK singleton,
    /// sent events, registered buttons, NoAds and Pattern's chaining fields.
    /// </summary>
    public GameTests()
    {
        Host.Clear();
        MonetizationManager.rewardedButtons.Clear();
        UserConfig.NoAds = false;
        Pattern.lastCurveEnd = Vector3.zero;
        Pattern.spawnState = true;
        Pattern.sameState = 0;
    }

    /// <summary>
    /// Compares by distance, not by component: it passes when the vectors lie within 1e-3 of each
    /// other, and it prints both on failure.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, expected + " != " + actual);
    /// <summary>
    /// Gives the ground-plane right of a forward direction, ignoring height: forward (0, 0, 1)
    /// gives (1, 0, 0), and forward (1, 0, 0) gives (0, 0, -1).
    /// </summary>
    static Vector3 RightOf(Vector3 forward) => new Vector3(forward.z, 0, -forward.x).normalized;
    /// <summary>
    /// The first entry of the static rewardedButtons list, which the constructor empties before
    /// each test.
    /// </summary>
    static RewardedButton RewardButton => MonetizationManager.rewardedButtons[0];
    static bool SoundPlaying => SoundManager.Instance.AmbiantSound.isPlaying;

    [Fact]
    public void AdManagerStartLoadsTestAdsAndCountsLaterCopies()
    {
        var ads = Scene.MakeAds();
        // Other tests turn TEST_MODE off so that empty ids fail to load. Here it is left as
        // MakeAds sets it, and both ads must still reach READY after one frame.
        ads.AdMobInterstitialIdAndroid = ads.AdMobRewardedIdAndroid = "";
        Scene.Frames(1);
        Assert.Same(ads, MonetizationManager.Instance);
        Assert.Equal(AdState.READY, ads.InterstitialAdState);
        Assert.Equal(AdState.READY, ads.RewardedAdState);
        Assert.True(RewardButton.gameObject.activeSelf);

        // A second manager must remove itself, so its component compares equal to null through
        // Object's destroyed flag. CurrentSession must read 1 and Instance must still be the first
        // manager.
        var copy = Scene.Make<MonetizationManager>("Copy");
        Assert.True(copy == null);
        Assert.Equal(1, MonetizationManager.CurrentSession);
        Assert.Same(ads, MonetizationManager.Instance);
    }

    [Fact]
    public void WithAdsOffNothingLoadsAndButtonsAreHidden()
    {
        Scene.MakeAds().ActivateAds = false;
        Scene.Frames(1);
        Assert.Equal(AdState.NOT_READY, MonetizationManager.Instance.InterstitialAdState);
        Assert.False(RewardButton.gameObject.activeSelf);
        MonetizationManager.Instance.ShowInterstitial();
        Assert.Empty(GameAnalytics.SentEvents);
    }

    [Fact]
    public void InterstitialShowsAfterCooldownPausesSoundAndReloadsOnClose()
    {
        var ads = Scene.MakeAds();
        Scene.Frames(1);
        // At 20 s the interstitial is still refused. After 10.5 s more it shows, and the ambient
        // sound pauses.
        Scene.Frames(1, 20);
        ads.ShowInterstitial();
        Assert.Equal(AdState.READY, ads.InterstitialAdState);

        Scene.Frames(1, 10.5f);
        ads.ShowInterstitial();
        Assert.Equal(AdState.SHOWING, ads.InterstitialAdState);
        Assert.False(SoundPlaying);

        // Closing must replace the InterstitialAd with a new object that is READY two frames
        // later. A show right after that is refused, so the wait applies again after each showing.
        InterstitialAd shown = ads.AdmobInterstitial;
        shown.Close();
        Scene.Frames(2);
        Assert.True(SoundPlaying);
        Assert.NotSame(shown, ads.AdmobInterstitial);
        Assert.Equal(AdState.READY, ads.InterstitialAdState);
        ads.ShowInterstitial();
        Assert.Equal(AdState.READY, ads.InterstitialAdState);
    }

    [Theory]
    [InlineData(true, "interstitial-id")]
    [InlineData(false, "")]
    public void InterstitialIsNotShownWithNoAdsOrNothingLoaded(bool noAds, string unitId)
    {
        var ads = Scene.MakeAds();
        ads.TEST_MODE = false;
        ads.AdMobInterstitialIdAndroid = unitId;
        Scene.Frames(1);
        UserConfig.NoAds = noAds;
        Scene.Frames(1, 40);
        ads.ShowInterstitial();
        Assert.DoesNotContain("Interstitial:Displayed", GameAnalytics.SentEvents);
        Assert.True(SoundPlaying);
    }

    [Fact]
    public void FailedInterstitialRetriesAfterTenThenTwentySeconds()
    {
        var ads = Scene.MakeAds();
        ads.TEST_MODE = false;
        ads.AdMobInterstitialIdAndroid = "";
        Scene.Frames(1);
        InterstitialAd first = ads.AdmobInterstitial;
        // Retry timing after failed loads. After 9.9 s the same ad object stays, and 0.2 s more
        // brings a new one. After 19.9 s the second is still in place, and 0.2 s more brings a
        // third, which gives waits of 10 s and then 20 s.
        Scene.Frames(1, 9.9f);
        Assert.Same(first, ads.AdmobInterstitial);
        Scene.Frames(1, 0.2f);
        InterstitialAd second = ads.AdmobInterstitial;
        Assert.NotSame(first, second);
        Scene.Frames(1, 19.9f);
        Assert.Same(second, ads.AdmobInterstitial);
        Scene.Frames(1, 0.2f);
        InterstitialAd third = ads.AdmobInterstitial;
        Assert.NotSame(second, third);

        // LongRunning gives the callback its own thread, where Host throws on Invoke or
        // CancelInvoke. Wait rethrows any exception, so the callback must complete there, and no
        // new ad may appear within 39.9 s afterwards.
        Task.Factory.StartNew(() => ads.InterstitialCallback_FailedToLoad(null, null), TaskCreationOptions.LongRunning).Wait();
        Scene.Frames(1);
        Scene.Frames(1, 39.9f);
        Assert.Same(third, ads.AdmobInterstitial);
    }

    [Fact]
    public void RewardedPaysOnlyWhenWatchedToTheEnd()
    {
        var ads = Scene.MakeAds();
        // The first viewing is watched to the end and the second is closed early, so the counts go
        // (1, 0) and then (1, 1).
        int paid = 0, closed = 0;
        RewardButton.OnReward.AddListener(() => paid++);
        RewardButton.OnClosedWithoutReward.AddListener(() => closed++);
        Scene.Frames(1);
        Scene.Frames(1, 40);
        Assert.True(RewardButton.gameObject.activeSelf);

        RewardButton.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(AdState.SHOWING, ads.RewardedAdState);
        Assert.False(RewardButton.gameObject.activeSelf);
        Assert.False(SoundPlaying);
        RewardBasedVideoAd.Instance.WatchToEnd();
        RewardBasedVideoAd.Instance.Close();
        Scene.Frames(4);
        Assert.Equal((1, 0), (paid, closed));
        Assert.Contains("Rewarded:Watched:Coins", GameAnalytics.SentEvents);
        Assert.True(SoundPlaying);
        Assert.True(RewardButton.gameObject.activeSelf);
        // An interstitial right after a rewarded ad must be refused, even 40 s into the session.
        ads.ShowInterstitial();
        Assert.Equal(AdState.READY, ads.InterstitialAdState);

        RewardButton.GetComponent<Button>().onClick.Invoke();
        RewardBasedVideoAd.Instance.Close();
        Scene.Frames(3);
        Assert.Equal((1, 1), (paid, closed));
        Assert.Contains("Rewarded:Closed:Coins", GameAnalytics.SentEvents);
    }

    [Fact]
    public void RewardedWithNothingLoadedHidesButtonsAndLoadsAgain()
    {
        var ads = Scene.MakeAds();
        Scene.Frames(1);
        // Only one frame has run, so both clicks come before any further frame. The test expects a
        // single analytics event for the two clicks.
        RewardButton.GetComponent<Button>().onClick.Invoke();
        RewardButton.GetComponent<Button>().onClick.Invoke();
        Assert.False(RewardButton.gameObject.activeSelf);
        Assert.Equal(AdState.READY, ads.RewardedAdState);
        Assert.Single(GameAnalytics.SentEvents);
    }

    [Theory]
    [InlineData(false, 55)]
    [InlineData(true, 0)]
    public void BannerLiftsTheUiUnlessNoAdsAndRemoveAdsDropsIt(bool noAds, float offset)
    {
        UserConfig.NoAds = noAds;
        var ads = Scene.MakeAds();
        UIController.Instance.ScreenPanel.offsetMin = new Vector2(0, 1);
        Scene.Frames(2);
        Assert.Equal(noAds ? 1 : offset, UIController.Instance.ScreenPanel.offsetMin.y);

        ads.RemoveAds();
        Assert.Equal(0, UIController.Instance.ScreenPanel.offsetMin.y);
        // FindObjectOfType only looks at active objects, so the buy button passes this check
        // whether it is hidden or destroyed.
        Assert.Null(UnityEngine.Object.FindObjectOfType<BuyNoAdsButton>());
    }

    [Fact]
    public void MoveObjectWaitsForLaunchThenGoesOutAndBackPausingAtTheEnds()
    {
        Scene.MakeTrack();
        var mover = Scene.Make<MoveObject>("Mover", null, new Vector3(1, 0, 0));
        mover.activateOnStart = mover.moveX = true;
        mover.xTargetPosition = 2;
        mover.xSpeed = 1;
        mover.PauseBetweenLoops = 0.5f;
        // Frames are 0.25 s, so four frames make 1 s and two make 0.5 s, the PauseBetweenLoops.
        // The mover stays at x 1 before launch and for 0.5 s after it. It reaches x 5 one second
        // later and holds for 0.5 s, then returns to x 1 after another second and holds again.
        Scene.Frames(4, 0.25f);
        Near(new Vector3(1, 0, 0), mover.transform.position);

        Player.Instance.launchingPhase = true;
        Scene.Frames(2, 0.25f);
        Near(new Vector3(1, 0, 0), mover.transform.position);
        Scene.Frames(4, 0.25f);
        Near(new Vector3(5, 0, 0), mover.transform.position);
        Scene.Frames(2, 0.25f);
        Near(new Vector3(5, 0, 0), mover.transform.position);
        Scene.Frames(4, 0.25f);
        Near(new Vector3(1, 0, 0), mover.transform.position);
        Scene.Frames(2, 0.25f);
        Near(new Vector3(1, 0, 0), mover.transform.position);

        // A mover under a parent at (0, 2, 10), moving on y and z, must end at (0, 4, 11) after 3
        // s. launchingPhase is still set from the steps above.
        var both = Scene.Make<MoveObject>("Both", Scene.Make<Transform>("Parent", null, new Vector3(0, 2, 10)));
        both.activateOnStart = both.moveY = both.moveZ = true;
        both.yTargetPosition = both.zTargetPosition = both.ySpeed = 1;
        both.zSpeed = 2;
        Scene.Frames(12, 0.25f);
        Near(new Vector3(0, 4, 11), both.transform.position);
    }

    [Fact]
    public void BlockLandsOnTheTrackOnceAndExplodes()
    {
        CurveManager track = Scene.MakeTrack();
        // The block at (2, 5, 110) is expected at track distance 110, 2 units right of the
        // tangent, with its height of 5 dropped and its forward along the tangent. A second
        // AdaptToCurve must not move it again.
        var block = Scene.MakeBlock(null, new Vector3(2, 5, 110));
        block.AdaptToCurve();
        Vector3 tangent = track.CalcTangentByDistance(110);
        Vector3 placed = track.CalcPositionByDistance(110) + RightOf(tangent) * 2;
        Near(placed, block.transform.position);
        Near(tangent, block.transform.forward);
        block.AdaptToCurve();
        Near(placed, block.transform.position);

        block.Explode();
        ParticleSystem particles = FeedbackManager.Instance.ObstacleDestroyedParticles;
        Assert.True(particles.isPlaying);
        Near(placed, particles.transform.position);
        Assert.Same(block.BlockModelGO.GetComponent<MeshRenderer>().material, particles.GetComponent<Renderer>().material);
        Assert.False(block.BlockModelGO.activeSelf);
        Assert.True(block.ExplosionParticles.isPlaying);
    }

    [Fact]
    public void GroupPlacesItsBlocksAndExplodesThemOnce()
    {
        CurveManager track = Scene.MakeTrack();
        // The group at z 130 holds a block at local (1, 0, 0). After AdaptGroup and AdaptToCurve,
        // that block must sit one unit right of the track at distance 130.
        var group = Scene.Make<ObstacleBlockGroup>("Group", null, new Vector3(0, 0, 130));
        var block = Scene.MakeBlock(group.transform, new Vector3(1, 0, 0));
        group.AdaptGroup();
        block.AdaptToCurve();
        Near(track.CalcPositionByDistance(130) + RightOf(track.CalcTangentByDistance(130)), block.transform.position);

        group.ExplodeGroup();
        Assert.False(block.BlockModelGO.activeSelf);
        // The model is shown again by hand, and a second ExplodeGroup must leave it shown, so a
        // group explodes only once.
        block.BlockModelGO.SetActive(true);
        group.ExplodeGroup();
        Assert.True(block.BlockModelGO.activeSelf);
    }

    [Fact]
    public void SetThemeDressesEveryPin()
    {
        var pattern = Scene.MakePattern();
        // The count of 2 below means the pattern from Scene.MakePattern brings one pin of its own
        // besides this one.
        Scene.MakePin(pattern.transform, Vector3.zero);
        var theme = new LevelTheme { PinColor = new Texture(), PinStripeColor = new Texture() };
        pattern.SetTheme(theme);
        Assert.Equal(2, pattern.pins.Count);
        foreach (Pin pin in pattern.pins)
        {
            Assert.Same(theme.PinColor, pin.PinBodyRenderer.material.mainTexture);
            Assert.Same(theme.PinStripeColor, pin.PinBorderRenderer.material.mainTexture);
        }
    }

    [Fact]
    public void GeneratedCurveSpawnsPinsAndPlacesThePatternOnTheTrack()
    {
        CurveManager track = Scene.MakeTrack();
        Scene.MakeSpawnManager(100).PinsPerCurve = 4;
        var pattern = Scene.MakePattern();
        var pin = Scene.MakePin(pattern.transform, new Vector3(1, 0, 120));
        // The trigger at z 150 and the pin at (1, 0, 120) are expected on the track at distances
        // 150 and 120, with the pin 1 unit to the right: z maps to distance and x to sideways
        // offset.
        pattern.trigger.transform.position = new Vector3(0, 0, 150);
        pattern.ApplyPatternToGeneratedCurve();

        Near(track.CalcPositionByDistance(150), pattern.trigger.transform.position);
        Assert.Single(pattern.GetComponentsInChildren<PinGroup>());
        Pin[] pins = pattern.GetComponentsInChildren<Pin>();
        Assert.Equal(2 + 2 + 2, pins.Length);
        var pinMath = new BGCurveBaseMath(pattern.PinCurve, new BGCurveBaseMath.Config(BGCurveBaseMath.Fields.PositionAndTangent));
        // pins[3] must sit a quarter of the way along the generated PinCurve, measured with a
        // fresh BGCurveBaseMath over that curve.
        Near(pinMath.CalcPositionByDistance(pinMath.GetDistance(-1) / 4), pins[3].transform.position);
        Near(track.CalcPositionByDistance(120) + RightOf(track.CalcTangentByDistance(120)), pin.transform.position);
        Near(track.CalcPositionByDistance(40), pattern.GetComponentInChildren<BonusPickable>().transform.position);
        var group = pattern.GetComponentInChildren<ObstacleBlockGroup>();
        Near(track.CalcPositionByDistance(130), group.transform.position);
        Near(group.transform.position + group.transform.right, group.GetComponentsInChildren<ObstacleBlock>()[1].transform.position);
        Vector3 end = pattern.PinCurve.Points[1].PositionWorld;

        // The second pattern's pin curve must begin 5 units forward of the first curve's last
        // point.
        var next = Scene.MakePattern();
        next.SpawnPinsOnCurve();
        Near(end + Vector3.forward * 5, next.PinCurve.Points[0].PositionWorld);
    }

    [Fact]
    public void GivenCurveTakesPinsAndBlocksAndLeavesThoseBeyondIt()
    {
        // A straight curve from the origin to (50, 0, 50). With no point transforms the handles
        // lie on the chord, so its length is about 70.71.
        var curve = Scene.Make<BGCurve>("Curve");
        curve.AddPoint(Vector3.zero);
        curve.AddPoint(new Vector3(50, 0, 50));
        var math = new BGCurveBaseMath(curve, new BGCurveBaseMath.Config(BGCurveBaseMath.Fields.PositionAndTangent));
        var pattern = Scene.Make<Pattern>("Pattern");
        // The pin at z 20 lies within that length and must land at distance 20, 1 unit right, with
        // gravity off. The block at z 200 lies beyond it, must stay put, and a "too far : 200"
        // line must be logged.
        var pin = Scene.MakePin(pattern.transform, new Vector3(1, 0, 20));
        var block = Scene.MakeBlock(pattern.transform, new Vector3(0, 0, 200));
        // Debug.Log writes to Console here, so swapping Console.Out captures the log.
        TextWriter output = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        pattern.ApplyPatternToCurve(curve);
        Console.SetOut(output);

        Assert.False(pin.GetComponent<Rigidbody>().useGravity);
        Near(math.CalcPositionByDistance(20) + RightOf(math.CalcTangentByDistance(20)), pin.transform.position);
        Near(new Vector3(0, 0, 200), block.transform.position);
        Assert.Contains("too far : 200", log.ToString());
    }
}
