// Replacement for the LeanTween tweening library: straight-line moves stepped by Host.Frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LeanTween
{
    internal static List<LTDescr> tweens = new List<LTDescr>();

    public static LTDescr move(GameObject gameObject, Vector3 to, float time) =>
        Add(time, () => gameObject.transform.position, p => gameObject.transform.position = p, from => to);

    /// <summary>Moves the world y alone; the other axes stay free for other tweens.</summary>
    public static LTDescr moveY(GameObject gameObject, float to, float time) =>
        Add(time, () => gameObject.transform.position, p => { Transform t = gameObject.transform; t.position = new Vector3(t.position.x, p.y, t.position.z); }, from => new Vector3(from.x, to, from.z));

    public static LTDescr moveZ(GameObject gameObject, float to, float time) =>
        Add(time, () => gameObject.transform.position, p => { Transform t = gameObject.transform; t.position = new Vector3(t.position.x, t.position.y, p.z); }, from => new Vector3(from.x, from.y, to));

    static LTDescr Add(float time, Func<Vector3> get, Action<Vector3> set, Func<Vector3, Vector3> target)
    {
        var tween = new LTDescr { time = time, get = get, set = set, target = target };
        tweens.Add(tween);
        return tween;
    }

    internal static void Step(float deltaTime)
    {
        foreach (var tween in tweens.ToArray())
            if (tween.Step(deltaTime)) tweens.Remove(tween);
    }
}

public class LTDescr
{
    internal float time, delay;
    internal Func<Vector3> get;
    internal Action<Vector3> set;
    internal Func<Vector3, Vector3> target;
    Vector3 from, to;
    bool begun;
    Action<object> onComplete;

    public LTDescr setDelay(float delay) { this.delay = delay; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = o => onComplete(); return this; }
    public LTDescr setOnComplete(Action<object> onComplete) { this.onComplete = onComplete; return this; }

    /// <summary>
    /// Waits out the delay, then moves from where the object is then; true once done. The delay
    /// keeps counting down past zero, so minus the delay is the time spent moving.
    /// </summary>
    internal bool Step(float deltaTime)
    {
        delay -= deltaTime;
        if (delay > 0) return false;
        if (!begun) { begun = true; from = get(); to = target(from); }
        float k = time <= 0 ? 1 : Math.Min(1, -delay / time);
        set(from + (to - from) * k);
        if (k < 1) return false;
        onComplete?.Invoke(null);
        return true;
    }
}
