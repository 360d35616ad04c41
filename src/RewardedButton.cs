using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A button that shows a rewarded ad of its type, shown only while a rewarded ad is ready.
/// </summary>
public class RewardedButton : MonoBehaviour
{
    public string RewardType;
    public UnityEvent OnReward = new UnityEvent();
    public UnityEvent OnClosedWithoutReward = new UnityEvent();

    /// <summary>
    /// Registers before the MonetizationManager starts, so it is initialized with the others.
    /// </summary>
    void Awake()
    {
        MonetizationManager.rewardedButtons.Add(this);
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    void OnClick(){
        MonetizationManager.Instance.ShowRewarded(RewardType, this);
    }

    public void Initialize(){
        SetStatus(MonetizationManager.Instance.isRewardedAdAvailable);
    }

    public void SetStatus(bool available){
        gameObject.SetActive(available);
    }

    public void CollectReward(){
        OnReward.Invoke();
    }

    public void RewardedClosed(){
        OnClosedWithoutReward.Invoke();
    }
}
