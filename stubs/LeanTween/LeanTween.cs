// Stand-in for the LeanTween tweening package (value tweens and delayed calls), advanced once per frame by the Engine. Not the real package.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType
{
    notUsed,
    linear
}

/// <summary>
/// One running tween. The setters return the tween so calls can be chained; they may also be called
/// later on a kept reference (e.g. setTime to shorten a running tween).
/// </summary>
public class LTDescr
{
    internal GameObject gameObject;
    internal float from;
    internal float to;
    internal float time;
    internal float delay;
    internal float passed;
    internal bool useEstimatedTime;
    internal LeanTweenType easeType = LeanTweenType.linear;
    internal Action<float> onUpdate;
    internal Action onComplete;

    public LTDescr setOnUpdate(Action<float> onUpdate)
    {
        this.onUpdate = onUpdate;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }

    public LTDescr setEase(LeanTweenType easeType)
    {
        this.easeType = easeType;
        return this;
    }

    /// <summary>True: advance by unscaled time (ignores Time.timeScale).</summary>
    public LTDescr setUseEstimatedTime(bool useEstimatedTime)
    {
        this.useEstimatedTime = useEstimatedTime;
        return this;
    }

    /// <summary>Changes the duration; time already passed counts toward it.</summary>
    public LTDescr setTime(float time)
    {
        this.time = time;
        return this;
    }

    /// <summary>Seconds to wait before the tween starts.</summary>
    public LTDescr setDelay(float delay)
    {
        this.delay = delay;
        return this;
    }
}

/// <summary>
/// Tween engine. Each frame (after Update) every tween advances by Time.deltaTime, or
/// Time.unscaledDeltaTime with setUseEstimatedTime(true): first its delay runs out, then onUpdate gets
/// the eased value, and on the frame it reaches its end it gets the end value followed by onComplete.
/// A tween whose GameObject was destroyed is dropped without callbacks.
/// </summary>
public class LeanTween
{
    private static readonly List<LTDescr> s_Tweens = new List<LTDescr>();

    /// <summary>Tweens a float from..to over time seconds, reported through setOnUpdate.</summary>
    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        var tween = new LTDescr { gameObject = gameObject, from = from, to = to, time = time };
        s_Tweens.Add(tween);
        return tween;
    }

    /// <summary>Calls callback after delayTime seconds.</summary>
    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
    {
        var tween = new LTDescr { gameObject = gameObject, from = 0f, to = 1f, time = delayTime, onComplete = callback };
        s_Tweens.Add(tween);
        return tween;
    }

    /// <summary>Advances every tween by one frame; called by the Engine after Update.</summary>
    internal static void Update()
    {
        // Tweens started from callbacks begin on the next frame.
        LTDescr[] tweens = s_Tweens.ToArray();
        foreach (LTDescr tween in tweens)
        {
            if (!s_Tweens.Contains(tween))
            {
                continue;
            }
            if (tween.gameObject == null)
            {
                s_Tweens.Remove(tween);
                continue;
            }
            float dt = tween.useEstimatedTime ? Time.unscaledDeltaTime : Time.deltaTime;
            if (tween.delay > 0f)
            {
                tween.delay -= dt;
                if (tween.delay > 0f)
                {
                    continue;
                }
                dt = -tween.delay;
                tween.delay = 0f;
            }
            tween.passed += dt;
            bool done = tween.passed >= tween.time;
            float ratio = done || tween.time <= 0f ? 1f : tween.passed / tween.time;
            if (tween.onUpdate != null)
            {
                // Only linear easing is used by the game.
                tween.onUpdate(tween.from + (tween.to - tween.from) * ratio);
            }
            if (done)
            {
                s_Tweens.Remove(tween);
                if (tween.onComplete != null)
                {
                    tween.onComplete();
                }
            }
        }
    }

    /// <summary>Drops every tween; called by Engine.Reset.</summary>
    internal static void Reset()
    {
        s_Tweens.Clear();
    }
}
