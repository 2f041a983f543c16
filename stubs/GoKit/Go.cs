// Stand-in for GoKit (tween library): Go, the tweens and the hidden driver that advances them each frame.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class AbstractGoTween
{
    public float delay { get; protected set; }
    public float duration { get; protected set; }
    public int iterations { get; protected set; }
    public GoLoopType loopType { get; protected set; }
    public GoEaseType easeType { get; protected set; }
    public GoUpdateType updateType { get; protected set; }
    public GoTweenState state { get; internal set; }
    public float totalElapsedTime { get; protected set; }
    public bool autoRemoveOnComplete { get; set; }
    protected Action<AbstractGoTween> onCompleteHandler;

    public void setOnCompleteHandler(Action<AbstractGoTween> handler) { onCompleteHandler = handler; }

    public void pause() { if (state == GoTweenState.Running) state = GoTweenState.Paused; }

    public void play() { if (state == GoTweenState.Paused) state = GoTweenState.Running; }

    public void destroy() { Go.removeTween(this); }

    // Yielded inside a coroutine: waits until the tween has completed or was removed.
    public IEnumerator waitForCompletion()
    {
        while (state == GoTweenState.Running || state == GoTweenState.Paused)
        {
            yield return null;
        }
    }

    protected abstract void Evaluate(float time);

    // Advances by dt seconds (delay included); returns true when the tween has just completed.
    internal bool Tick(float dt)
    {
        if (state != GoTweenState.Running) return false;
        totalElapsedTime += dt;
        float time = totalElapsedTime - delay;
        if (time < 0f) return false;
        bool done = iterations > 0 && time >= duration * iterations;
        Evaluate(done ? duration * iterations : time);
        if (!done) return false;
        state = GoTweenState.Complete;
        if (onCompleteHandler != null) onCompleteHandler(this);
        return true;
    }

    // Eased progress 0..1 at a time since the start, with iterations and ping-pong applied.
    protected float Progress(float time)
    {
        if (duration <= 0f) return GoEasing.Evaluate(easeType, 1f);
        int iteration = (int)(time / duration);
        float local = time - iteration * duration;
        if (iterations > 0 && iteration >= iterations)
        {
            iteration = iterations - 1;
            local = duration;
        }
        float p = Mathf.Clamp01(local / duration);
        if (loopType == GoLoopType.PingPong && iteration % 2 == 1) p = 1f - p;
        return GoEasing.Evaluate(easeType, p);
    }
}

public class GoTween : AbstractGoTween
{
    public object target { get; private set; }
    readonly List<GoTweenProperty> properties = new List<GoTweenProperty>();
    readonly bool isFrom;
    bool prepared;

    public GoTween(object target, float duration, GoTweenConfig config, bool isFrom = false)
    {
        this.target = target;
        this.duration = duration;
        this.isFrom = isFrom;
        delay = config.delay;
        iterations = config.iterations;
        loopType = config.loopType;
        easeType = config.easeType;
        updateType = config.updateType;
        onCompleteHandler = config.onCompleteHandler;
        autoRemoveOnComplete = true;
        foreach (var p in config.properties)
        {
            var bound = p.Bind(target);
            if (bound != null) properties.Add(bound);
        }
        if (isFrom) Evaluate(0f);
    }

    protected override void Evaluate(float time)
    {
        if (!prepared)
        {
            prepared = true;
            foreach (var p in properties) p.Prepare(isFrom);
        }
        float eased = Progress(time);
        foreach (var p in properties) p.Apply(eased);
    }

    internal bool TargetDestroyed
    {
        get
        {
            var unityObject = target as UnityEngine.Object;
            return target == null || (!ReferenceEquals(unityObject, null) && unityObject == null);
        }
    }
}

public class Go : MonoBehaviour
{
    static readonly List<AbstractGoTween> tweens = new List<AbstractGoTween>();
    static Go driver;

    public static GoTween to(object target, float duration, GoTweenConfig config)
    {
        var tween = new GoTween(target, duration, config);
        addTween(tween);
        return tween;
    }

    public static GoTween from(object target, float duration, GoTweenConfig config)
    {
        var tween = new GoTween(target, duration, config, true);
        addTween(tween);
        return tween;
    }

    public static void addTween(AbstractGoTween tween)
    {
        if (driver == null)
        {
            var holder = new GameObject("GoKit");
            holder.hideFlags = HideFlags.HideInHierarchy;
            DontDestroyOnLoad(holder);
            driver = holder.AddComponent<Go>();
        }
        if (!tweens.Contains(tween)) tweens.Add(tween);
    }

    public static bool removeTween(AbstractGoTween tween)
    {
        if (tween == null) return false;
        if (tween.state != GoTweenState.Complete) tween.state = GoTweenState.Destroyed;
        return tweens.Remove(tween);
    }

    /// <summary>
    /// traverseCollections is ignored in this stub. In GoKit, passing true also finds matching
    /// tweens inside tween chains and flows, so killAllTweensWithTarget here reaches only top-level
    /// tweens.
    /// </summary>
    public static List<GoTween> tweensWithTarget(object target, bool traverseCollections = false)
    {
        var result = new List<GoTween>();
        foreach (var t in tweens)
        {
            var tween = t as GoTween;
            if (tween != null && ReferenceEquals(tween.target, target) && tween.state != GoTweenState.Destroyed) result.Add(tween);
        }
        return result;
    }

    public static void killAllTweensWithTarget(object target)
    {
        foreach (var tween in tweensWithTarget(target, true)) removeTween(tween);
    }

    void Update()
    {
        foreach (var tween in tweens.ToArray())
        {
            var goTween = tween as GoTween;
            if (goTween != null && goTween.TargetDestroyed)
            {
                removeTween(tween);
                continue;
            }
            float dt = tween.updateType == GoUpdateType.Update ? Time.deltaTime : Time.unscaledDeltaTime;
            if (tween.Tick(dt) && tween.autoRemoveOnComplete) tweens.Remove(tween);
        }
    }
}
