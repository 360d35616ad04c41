/*
 * Keeps one persistent object that loads and shows AdMob interstitial, rewarded and banner ads and
 * reports their displays to GameAnalytics. SDK callbacks set the interstitial and rewarded state
 * fields at once, but any work that touches Unity objects is queued and run from Update on the
 * main thread. A closed or failed ad leads to a new request, and failed loads retry after a delay
 * that grows by 10 seconds with each failure. Rewarded results reach the game through the clicked
 * RewardedButton, and the buttons in the static list are shown or hidden to follow rewarded
 * availability. Banner load events push the banner height to the UI as a bottom offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GoogleMobileAds.Api;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.UI;

public class MonetizationManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later copies destroy themselves in Awake.
    /// </summary>
    public static MonetizationManager Instance;

    public bool ActivateAds;
    public bool ActivateBanner;

    public bool TEST_MODE;
    public string TestDeviceId;

    [Header("AdMob Android")]
    public string AdMobAppIdAndroid;
    public string AdMobInterstitialIdAndroid;
    public string AdMobRewardedIdAndroid;
    public string AdMobBannerIdAndroid;

    [Header("AdMob iOS")]
    public string AdMobAppIdIos;
    public string AdMobInterstitialIdIos;
    public string AdMobRewardedIdIos;
    public string AdMobBannerIdIos;

    private RewardBasedVideoAd AdmobRewarded;
    /// <summary>
    /// Set only by the OnAdRewarded callback and cleared before each show and after each close, so
    /// it tells TryReward whether the ad that just closed was watched through.
    /// </summary>
    private bool hasCompletedLastRewarded;

    [Header("Ad Settings")]
    public float AdShowingFrequency = 30;
    /// <summary>
    /// Time.time of the last interstitial shown, the last reward granted, or Start, set through
    /// ResetTime. AdShowingFrequency is the minimum gap in seconds from it: with the default 30 and
    /// a value of 100, ShowInterstitial refuses until Time.time reaches 130.
    /// </summary>
    private float lastTimeAnAdShowed;
    /// <summary>
    /// Counts duplicate copies destroyed in Awake; Start sets it back to 0 after ad setup.
    /// </summary>
    private static int sessionCount = 0;//The number of times the player has started the game

    /// <summary>
    /// Reward type passed to ShowRewarded, appended to the watched and closed analytics event
    /// names.
    /// </summary>
    private string lastRewardTypeShowing;

    AdState m_InterstitialAdState;
    AdState m_RewardedAdState;

    /// <summary>
    /// Shared across scenes; entries that compare equal to null are removed before each show or
    /// hide pass.
    /// </summary>
    public static List<RewardedButton> rewardedButtons = new List<RewardedButton>();

    public bool isRewardedAdAvailable { get { return RewardedAdState == AdState.READY; } }
    public bool isInterstitialAdAvailable { get { return InterstitialAdState == AdState.READY; } }

    public InterstitialAd AdmobInterstitial;
    private string interstitialUnitId = "";
    private string rewardedUnitId = "";
    public string bannerUnitId = "";

    /// <summary>
    /// Consecutive failed loads, multiplied by 10 to give the retry delay in seconds and reset to 0
    /// on a successful load.
    /// </summary>
    private int interstitialLoadTries = 0;
    private int rewardedLoadTries = 0;

    private string AdMobAppId = "";

    public static int CurrentSession{
        get{return sessionCount;}
    }

    public AdState InterstitialAdState{
        get{return m_InterstitialAdState;}
    }

    public AdState RewardedAdState{
        get{return m_RewardedAdState;}
    }

    /// <summary>
    /// Ad SDK callbacks may arrive off the main thread, so work that touches Unity objects is
    /// queued here, under a lock, and run from Update.
    /// </summary>
    private List<Action> callbacksToRun = new List<Action>();

    private void QueueCallback(Action action){
        lock(callbacksToRun) callbacksToRun.Add(action);
    }

    void Awake()
    {
        if(Instance == null)
        {
            Instance = this;
            GameAnalytics.Initialize();

            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // A copy that arrives while an instance already exists adds to sessionCount and
            // removes itself, so only the first instance stays loaded.
            sessionCount++;
            Destroy(gameObject);
        }
    }

    void Start()
    {
        // Starting the clock here keeps interstitials off for AdShowingFrequency seconds after
        // launch.
        ResetTime();

        InitializeAds();

        sessionCount = 0;

        // Registered buttons are initialized only after ad setup has set the rewarded state.
        foreach(RewardedButton rb in MonetizationManager.rewardedButtons){
            rb.Initialize();
        }
    }

    void Update()
    {
        // The front action is taken under the lock but run outside it, so SDK threads can keep
        // queueing while it runs; it is removed from the front only after it returns.
        for(int i = 0; i < callbacksToRun.Count; i++){
            Action action;
            lock(callbacksToRun) action = callbacksToRun[0];
            if(action != null){
                action();
            }
            lock(callbacksToRun) callbacksToRun.RemoveAt(0);
        }
    }

    /// <summary>
    /// Re-requests an interstitial when the state is a failure, a skip or a full watch, and a
    /// failure also adds to the retry count. Other states leave it untouched.
    /// </summary>
    void CheckInterstitialCallbackState()
    {
        switch(m_InterstitialAdState)
        {
            case AdState.FAILED_TO_LOAD:
            interstitialLoadTries ++;
            RequestAdMobInterstitial();
            break;
            case AdState.SKIPPED:
            case AdState.WATCHED_ENTIRELY:
            RequestAdMobInterstitial();
            break;
        }
    }

    void CheckRewardedCallbackState()
    {
        switch(m_RewardedAdState)
        {
            case AdState.FAILED_TO_LOAD:
            RequestRewardBasedVideo();
            break;
            case AdState.SKIPPED:
            case AdState.WATCHED_ENTIRELY:
            RequestRewardBasedVideo();
            break;
        }
    }

    public void ResetTime()
    {
        lastTimeAnAdShowed = Time.time;
    }

    //-----------------------------------
    //for Ads init
    //-----------------------------------
    void InitializeAds()
    {
        // Both states are reset before the ActivateAds check, so with ads off both availability
        // properties read false.
        m_InterstitialAdState = AdState.NOT_READY;
        m_RewardedAdState = AdState.NOT_READY;

        if (!ActivateAds){
            return;
        }

        if(TEST_MODE)Debug.LogError("Ad Test Mode enabled");

        // Only the Android ids are read here.
        interstitialUnitId = AdMobInterstitialIdAndroid;
        rewardedUnitId = AdMobRewardedIdAndroid;
        AdMobAppId = AdMobAppIdAndroid;

        // Test mode swaps the configured unit ids for fixed ones written in the code, and every
        // request then adds TestDeviceId.
        if(TEST_MODE){
            interstitialUnitId = "ca-app-pub-3940256099942544/8691691433";
            rewardedUnitId = "ca-app-pub-3940256099942544/5224354917";
        }

        AdMobAppId = AdMobAppIdAndroid;

        // InitRewardedVideo must run before RequestRewardBasedVideo, because it assigns
        // AdmobRewarded, the object the request loads into.
        InitRewardedVideo();
        RequestAdMobInterstitial();
        RequestRewardBasedVideo();

        if(ActivateBanner){
            ShowBanner();
        }
    }

    void RequestAdMobInterstitial()
    {
        // With NoAds set, no ad object is created and the state stays as it was.
        if(UserConfig.NoAds){
            return;
        }

        // Each request builds a fresh InterstitialAd, so the previous one is destroyed and the
        // four handlers are attached to the new object.
        if(AdmobInterstitial != null)AdmobInterstitial.Destroy();

        AdmobInterstitial = new GoogleMobileAds.Api.InterstitialAd(interstitialUnitId);
        m_InterstitialAdState = AdState.LOADING;
        // Called when an ad request has successfully loaded.
        AdmobInterstitial.OnAdLoaded += InterstitialCallback_Loaded;
        // Called when an ad is shown.
        AdmobInterstitial.OnAdOpening += InterstitialCallback_Opened;
        // Called when an ad request failed to load.
        AdmobInterstitial.OnAdFailedToLoad += InterstitialCallback_FailedToLoad;
        // Called when the ad is closed.
        AdmobInterstitial.OnAdClosed += InterstitialCallback_Closed;

        GoogleMobileAds.Api.AdRequest request;

        if(TEST_MODE){//test
            request = new AdRequest.Builder().AddTestDevice(TestDeviceId).Build();
        }else{
            request = new AdRequest.Builder().Build();
        }

        AdmobInterstitial.LoadAd(request);
    }

    public void ShowBanner()
    {
        // An existing banner is hidden, destroyed and its offset cleared before the NoAds check,
        // so a call with NoAds set only removes the banner.
        if(bannerView != null){
            bannerView.Hide();
            bannerView.Destroy();
            if(UIController.Instance != null){
                UIController.Instance.SetScreenBottomOffset(0);
            }
        }

        if(UserConfig.NoAds){
            return;
        }

        // A smart banner is anchored at the bottom; its load, fail and close events later set the
        // UI bottom offset on the main thread.
        bannerView = new GoogleMobileAds.Api.BannerView(bannerUnitId, AdSize.SmartBanner, AdPosition.Bottom);
        // Called when an ad request has successfully loaded.
        bannerView.OnAdLoaded += Banner_AdLoaded;
        // Called when an ad request failed to load.
        bannerView.OnAdFailedToLoad += Banner_AdFailedToLoad;
        // Called when an ad is clicked.
        bannerView.OnAdOpening += Banner_AdOpened;
        // Called when the user returned from the app after an ad click.
        bannerView.OnAdClosed += Banner_AdClosed;
        // Called when the ad click caused the user to leave the application.
        bannerView.OnAdLeavingApplication += Banner_AdLeavingApplication;

        AdRequest request = TEST_MODE ? new AdRequest.Builder().AddTestDevice(TestDeviceId).Build() : new AdRequest.Builder().Build();
        bannerView.LoadAd(request);
    }

    public void ShowInterstitial()
    {
        if(!ActivateAds){
            return;
        }

        if(UserConfig.NoAds){
            return;
        }

        // With AdShowingFrequency 30 and the last ad at 100, a call at 120 returns here, while one
        // at 131 goes on.
        if(Time.time - lastTimeAnAdShowed < AdShowingFrequency){//if not enought time passed since last ad
            return;
        }

        Debug.Log("Try to show an ad");

        // Checks the SDK's loaded flag, not InterstitialAdState. ResetTime restarts the gap, and
        // the ambient sound stays paused until the close callback resumes it.
        if(AdmobInterstitial.IsLoaded()){
            GameAnalytics.NewDesignEvent("Interstitial:Displayed");
            AdmobInterstitial.Show();
            ResetTime();
            PauseGame();
        }else{
            Debug.Log("No Interstitial to display");
        }
    }

    public void ShowRewarded(string type, RewardedButton buttonClicked){

        // Stored before the load check so the close and reward handlers know which type and button
        // the ad was for.
        lastRewardTypeShowing = type;
        lastRewardedButtonClicked = buttonClicked;

        if (AdmobRewarded.IsLoaded()){
            // The state drops to NOT_READY at once so isRewardedAdAvailable is false while the ad
            // plays, and the completion flag is cleared so only a reward event from this showing
            // counts.
            m_RewardedAdState = AdState.NOT_READY;
            GameAnalytics.NewDesignEvent("Rewarded:Displayed:" + type);
            hasCompletedLastRewarded = false;
            Debug.LogWarning("444 Displaying Reward");
            AdmobRewarded.Show();
            HideAllRewardedButtons();
            PauseGame();
        }else{
            Debug.LogWarning("444 NO Reward Available");
            Debug.LogWarning("No rewarded loaded to display");
            // With nothing loaded, the buttons are hidden and a new load starts; they reappear
            // when RewardedCallback_Loaded queues ShowAllRewardedButtons.
            HideAllRewardedButtons();
            RequestRewardBasedVideo();
        }
    }

    /// <summary>
    /// Runs on the main thread after a rewarded ad closes. The flag is true only if
    /// RewardedCallback_WatchedEntirely fired during that showing, and either branch notifies the
    /// clicked button and logs an analytics event.
    /// </summary>
    void TryReward(){
        if(hasCompletedLastRewarded){
            ValidateRewarded();
        }else{
            CloseRewardedBeforeValidation();
        }
        hasCompletedLastRewarded = false;
    }

    void ValidateRewarded(){
        if(lastRewardedButtonClicked != null){
            lastRewardedButtonClicked.CollectReward();
        }
        GameAnalytics.NewDesignEvent("Rewarded:Watched:" + lastRewardTypeShowing);
        // A granted reward also restarts the interstitial gap.
        ResetTime();
        hasCompletedLastRewarded = false;
    }

    void CloseRewardedBeforeValidation(){
        if(lastRewardedButtonClicked != null){
            lastRewardedButtonClicked.RewardedClosed();
        }
        GameAnalytics.NewDesignEvent("Rewarded:Closed:" + lastRewardTypeShowing);
    }

    /// <summary>
    /// Retries with a growing delay: 10 seconds after the first failure, 20 after the second, and
    /// so on. CancelInvoke stops retries from stacking up; both are queued for the main thread.
    /// </summary>
    public void InterstitialCallback_FailedToLoad (object sender, AdFailedToLoadEventArgs args)
    {
        // The state is written on the SDK callback thread, while the retry uses Invoke and so is
        // queued for Update.
        m_InterstitialAdState = AdState.FAILED_TO_LOAD;
        interstitialLoadTries ++;
        QueueCallback(() => {
            CancelInvoke("RequestAdMobInterstitial");
            Invoke("RequestAdMobInterstitial", (interstitialLoadTries * 10));
        });
    }

    public void InterstitialCallback_Loaded (object sender, EventArgs args)
    {
        m_InterstitialAdState = AdState.READY;
        interstitialLoadTries = 0;
    }

    public void InterstitialCallback_Opened (object sender, EventArgs args)
    {
        m_InterstitialAdState = AdState.SHOWING;
    }

    public void InterstitialCallback_Closed (object sender, EventArgs args)
    {
        // A close is recorded as SKIPPED, and the sound resume and the next request then run in
        // that order on the main thread.
        m_InterstitialAdState = AdState.SKIPPED;
        QueueCallback(ResumeGame);
        QueueCallback(RequestAdMobInterstitial);
    }

    public void InitRewardedVideo()
    {
        // The rewarded ad is one shared SDK instance reused for every load, so its handlers are
        // attached once here rather than on each request.
        AdmobRewarded = GoogleMobileAds.Api.RewardBasedVideoAd.Instance;

        // Called when an ad is shown.
        AdmobRewarded.OnAdOpening += RewardedCallback_Opened;
        // Called when the ad is closed.
        AdmobRewarded.OnAdClosed += RewardedCallback_Closed;
        // Called when the user should be rewarded for watching a video.
        AdmobRewarded.OnAdRewarded += RewardedCallback_WatchedEntirely;
        // Called when an ad request failed to load.
        AdmobRewarded.OnAdFailedToLoad += RewardedCallback_FailedToLoad;
        // Called when an ad request has successfully loaded.
        AdmobRewarded.OnAdLoaded += RewardedCallback_Loaded;
    }

    public void RequestRewardBasedVideo()
    {
        // Buttons stay hidden until RewardedCallback_Loaded shows them. Unlike the interstitial,
        // the same ad object loads again, with the unit id passed on each call.
        HideAllRewardedButtons();
        m_RewardedAdState = AdState.LOADING;
        GoogleMobileAds.Api.AdRequest request;
        if(TEST_MODE){//test
            request = new AdRequest.Builder().AddTestDevice(TestDeviceId).Build();
        }else{
            request = new AdRequest.Builder().Build();
        }
        AdmobRewarded.LoadAd(request, rewardedUnitId);
    }

    /// <summary>
    /// Sets every registered button's status from isRewardedAdAvailable.
    /// </summary>
    public void UpdateAllRewardedButtonStates(){
        if(isRewardedAdAvailable){
            ShowAllRewardedButtons();
        }else{
            HideAllRewardedButtons();
        }
    }

    public void HideAllRewardedButtons(){
        // Entries comparing equal to null are dropped first so the loop reaches only live buttons.
        MonetizationManager.rewardedButtons.RemoveAll(b => b == null);
        foreach(RewardedButton rb in MonetizationManager.rewardedButtons){
            rb.SetStatus(false);
        }
    }

    public void ShowAllRewardedButtons(){
        MonetizationManager.rewardedButtons.RemoveAll(b => b == null);
        foreach(RewardedButton rb in MonetizationManager.rewardedButtons){
            rb.SetStatus(true);
        }
    }

    public void RewardedCallback_FailedToLoad (object sender, AdFailedToLoadEventArgs args)
    {
        m_RewardedAdState = AdState.FAILED_TO_LOAD;
        // Both steps touch Unity objects or Invoke, so they run from Update.
        QueueCallback(HideAllRewardedButtons);
        QueueCallback(RetryRewardedLoading);
    }

    /// <summary>
    /// Unlike the interstitial, the count rises here on the main thread. The first failure waits 10
    /// seconds and the second 20, and CancelInvoke keeps only the newest pending retry.
    /// </summary>
    void RetryRewardedLoading(){
        rewardedLoadTries ++;
        CancelInvoke("RequestRewardBasedVideo");
        Invoke("RequestRewardBasedVideo", (rewardedLoadTries * 10));
    }

    public void RewardedCallback_Loaded (object sender, EventArgs args)
    {
        // Success resets the retry count, so the next failure waits 10 seconds again.
        m_RewardedAdState = AdState.READY;
        rewardedLoadTries = 0;
        QueueCallback(ShowAllRewardedButtons);
    }

    public void RewardedCallback_Opened (object sender, EventArgs args)
    {
        m_RewardedAdState = AdState.SHOWING;
    }

    public void RewardedCallback_Closed (object sender, EventArgs args)
    {
        // Queue order matters: TryReward reads the completion flag before RequestRewardBasedVideo
        // starts a new load, and ResumeGame undoes the sound pause from ShowRewarded.
        m_RewardedAdState = AdState.NOT_READY;
        QueueCallback(TryReward);
        QueueCallback(ResumeGame);
        QueueCallback(RequestRewardBasedVideo);
    }

    public void RewardedCallback_WatchedEntirely (object sender, Reward args)
    {
        // This can arrive before the close event; hasCompletedLastRewarded holds it until
        // TryReward reads it.
        m_RewardedAdState = AdState.WATCHED_ENTIRELY;
        hasCompletedLastRewarded = true;
    }

    //----------------
    //Banner Callbacks
    //----------------
    public RewardedButton lastRewardedButtonClicked;

    private BannerView bannerView;

    /// <summary>
    /// Banner height plus a 5-pixel margin, so a 150-pixel banner gives 155; the result is 0 when
    /// no banner exists.
    /// </summary>
    public float CurrentScreenOffsetNeeded{
        get{
            if(bannerView != null){
                return bannerView.GetHeightInPixels() + 5;
            }else{
                return 0;
            }
        }
    }

    /// <summary>
    /// Load, failure and close all recompute the offset on the main thread, while open and leave
    /// events need no UI change.
    /// </summary>
    public void Banner_AdLoaded(object sender, EventArgs args){
        QueueCallback(setBannerScreenOffset);
    }

    public void Banner_AdFailedToLoad(object sender, AdFailedToLoadEventArgs args){
        QueueCallback(setBannerScreenOffset);
    }

    public void Banner_AdOpened(object sender, EventArgs args){
    }

    public void Banner_AdClosed(object sender, EventArgs args){
        QueueCallback(setBannerScreenOffset);
    }

    public void Banner_AdLeavingApplication(object sender, EventArgs args){
    }

    /// <summary>
    /// Removes the banner, hides any BuyNoAdsButton in the scene and clears the bottom offset; it
    /// does not set UserConfig.NoAds itself.
    /// </summary>
    public void RemoveAds(){
        if(bannerView != null){
            bannerView.Hide();
            bannerView.Destroy();
        }
        BuyNoAdsButton bbn = FindObjectOfType<BuyNoAdsButton>();
        if(bbn != null){
            bbn.gameObject.SetActive(false);
        }
        UIController.Instance.SetScreenBottomOffset(0);
    }

    /// <summary>
    /// Only the ambient sound is paused, and game time keeps running. Both the sound manager and
    /// its source are checked for null first.
    /// </summary>
    private void PauseGame(){
        if(SoundManager.Instance != null && SoundManager.Instance.AmbiantSound != null){
            SoundManager.Instance.AmbiantSound.Pause();
        }
    }

    private void ResumeGame(){
        if(SoundManager.Instance != null && SoundManager.Instance.AmbiantSound != null){
            SoundManager.Instance.AmbiantSound.UnPause();
        }
    }

    /// <summary>
    /// NoAds forces a zero offset even while a banner object still exists.
    /// </summary>
    private void setBannerScreenOffset(){
        if(UIController.Instance != null){
            if(UserConfig.NoAds){
                UIController.Instance.SetScreenBottomOffset(0f);
            }else{
                UIController.Instance.SetScreenBottomOffset(CurrentScreenOffsetNeeded);
            }
        }
    }
}
