// Builds in code the objects that Unity would load from the scene; used by the start and the tests.
using BansheeGz.BGSpline.Curve;
using UnityEngine;
using UnityEngine.UI;

public static class Scene
{
    public static T Make<T>(string name, Transform parent = null, Vector3 localPosition = default) where T : Component, new()
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent);
        go.transform.localPosition = localPosition;
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    public static Pin MakePin(Transform parent, Vector3 localPosition)
    {
        var pin = Make<Pin>("Pin", parent, localPosition);
        pin.gameObject.AddComponent<Rigidbody>();
        pin.PinBodyRenderer = Make<MeshRenderer>("Body", pin.transform);
        pin.PinBorderRenderer = Make<MeshRenderer>("Border", pin.transform);
        return pin;
    }

    public static ObstacleBlock MakeBlock(Transform parent, Vector3 localPosition)
    {
        var block = Make<ObstacleBlock>("Block", parent, localPosition);
        block.BlockModelGO = Make<MeshRenderer>("Model", block.transform).gameObject;
        block.ExplosionParticles = Make<ParticleSystem>("Explosion", block.transform);
        return block;
    }

    public static void Frames(int count, float deltaTime = 0.1f)
    {
        for (int i = 0; i < count; i++) Host.Frame(deltaTime);
    }

    /// <summary>The track, straight for 100 units, then bending right, with the feedback particles and the player.</summary>
    public static CurveManager MakeTrack()
    {
        var track = Make<BGCurve>("Track");
        track.AddPoint(Vector3.zero);
        track.AddPoint(new Vector3(0, 0, 100));
        track.AddPoint(new Vector3(60, 0, 180));
        var feedback = Make<FeedbackManager>("FeedbackManager");
        feedback.ObstacleDestroyedParticles = Make<ParticleSystem>("Particles", feedback.transform);
        feedback.ObstacleDestroyedParticles.gameObject.AddComponent<Renderer>();
        Make<Player>("Player");
        var curveManager = track.gameObject.AddComponent<CurveManager>();
        curveManager.Curve = track;
        return curveManager;
    }

    /// <summary>The ad manager, ads and banner on, in test mode, with the sound, UI and buttons it drives.</summary>
    public static MonetizationManager MakeAds()
    {
        var sound = Make<SoundManager>("SoundManager");
        sound.AmbiantSound = sound.gameObject.AddComponent<AudioSource>();
        sound.AmbiantSound.Play();
        var ui = Make<UIController>("UI");
        ui.ScreenPanel = ui.gameObject.AddComponent<RectTransform>();
        var ads = Make<MonetizationManager>("MonetizationManager");
        ads.ActivateAds = ads.ActivateBanner = ads.TEST_MODE = true;
        ads.AdMobInterstitialIdAndroid = "interstitial-id";
        ads.AdMobRewardedIdAndroid = "rewarded-id";
        ads.bannerUnitId = "banner-id";
        Make<Button>("RewardButton").gameObject.AddComponent<RewardedButton>().RewardType = "Coins";
        Make<BuyNoAdsButton>("BuyNoAdsButton");
        return ads;
    }

    /// <summary>The spawn manager with its inactive templates: a pin, and a group of two pins.</summary>
    public static SpawnManager MakeSpawnManager(int pinGroupPercentage)
    {
        var spawn = Make<SpawnManager>("SpawnManager");
        spawn.PinGroupPercentage = pinGroupPercentage;
        spawn.PinModelGO = MakePin(spawn.transform, Vector3.zero);
        spawn.PinGroupGO = Make<PinGroup>("PinGroup", spawn.transform);
        MakePin(spawn.PinGroupGO.transform, new Vector3(-1, 0, 0));
        MakePin(spawn.PinGroupGO.transform, new Vector3(1, 0, 0));
        spawn.PinModelGO.gameObject.SetActive(false);
        spawn.PinGroupGO.gameObject.SetActive(false);
        return spawn;
    }

    /// <summary>A pattern authored straight along z: trigger, pin curve, a pin, a bonus, a block and a group of two blocks.</summary>
    public static Pattern MakePattern()
    {
        var pattern = Make<Pattern>("Pattern");
        pattern.trigger = Make<Transform>("Trigger", pattern.transform, new Vector3(0, 0, 5)).gameObject;
        pattern.PinCurve = Make<BGCurve>("PinCurve", pattern.transform);
        pattern.PinCurve.AddPoint(new Vector3(0, 0, 10));
        pattern.PinCurve.AddPoint(Vector3.zero, Make<Transform>("PinCurveEnd", pattern.PinCurve.transform, new Vector3(0, 0, 60)));
        MakePin(pattern.transform, new Vector3(1, 0, 8));
        Make<BonusPickable>("Bonus", pattern.transform, new Vector3(0, 0, 40));
        MakeBlock(pattern.transform, new Vector3(2, 0, 110));
        var group = Make<ObstacleBlockGroup>("BlockGroup", pattern.transform, new Vector3(0, 0, 130));
        MakeBlock(group.transform, new Vector3(-1, 0, 0));
        MakeBlock(group.transform, new Vector3(1, 0, 0));
        return pattern;
    }
}
