using UnityEngine;

public class UIController : MonoBehaviour
{
    public static UIController Instance;

    public RectTransform ScreenPanel;        //Panel that holds the whole UI

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Lifts the bottom edge of the UI by that many pixels, so a banner does not cover it.
    /// </summary>
    public void SetScreenBottomOffset(float offset){
        ScreenPanel.offsetMin = new Vector2(ScreenPanel.offsetMin.x, offset);
    }
}
