using UnityEngine;

/// <summary>
/// The textures a level's pins wear.
/// </summary>
[System.Serializable]
public class LevelTheme
{
    public Texture PinColor;
    public Texture PinStripeColor;
}
