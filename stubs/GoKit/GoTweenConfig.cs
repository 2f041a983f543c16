// Stand-in for GoKit (tween library): tween settings, property descriptions, enums and easing curves.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoKit { }
namespace GoEase { }

public enum GoEaseType
{
    /// <summary>
    /// Only some of GoKit's ease types are listed. GoKit also has others, such as SineOut and
    /// CubicIn, which do not exist here.
    /// </summary>
    Linear, QuadIn, QuadOut, QuadInOut, SineIn, BackIn, BackOut, CircOut, ElasticOut, Punch, ElasticPunch, PunchIn
}

public enum GoLoopType
{
    RestartFromBeginning, PingPong
}

public enum GoUpdateType
{
    /// <summary>
    /// Only two of GoKit's update types are defined. GoKit also has LateUpdate and FixedUpdate.
    /// </summary>
    Update, TimeScaleIndependentUpdate
}

public enum GoTweenState
{
    Running, Paused, Complete, Destroyed
}

public class GoTweenConfig
{
    internal readonly List<GoTweenProperty> properties = new List<GoTweenProperty>();
    internal float delay;
    internal int iterations = 1;
    internal GoLoopType loopType = GoLoopType.RestartFromBeginning;
    internal GoEaseType easeType = GoEaseType.Linear;
    internal GoUpdateType updateType = GoUpdateType.Update;
    internal Action<AbstractGoTween> onCompleteHandler;

    GoTweenConfig Add(string member, object value, bool isRelative, bool isEuler = false, string materialProperty = null)
    {
        properties.Add(new GoTweenProperty { member = member, value = value, isRelative = isRelative, isEuler = isEuler, materialProperty = materialProperty });
        return this;
    }

    public GoTweenConfig position(Vector3 endValue, bool isRelative = false) { return Add("position", endValue, isRelative); }
    public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false) { return Add("localPosition", endValue, isRelative); }
    public GoTweenConfig scale(Vector3 endValue, bool isRelative = false) { return Add("localScale", endValue, isRelative); }
    public GoTweenConfig scale(float endValue, bool isRelative = false) { return Add("localScale", new Vector3(endValue, endValue, endValue), isRelative); }
    public GoTweenConfig localRotation(Vector3 endValue, bool isRelative = false) { return Add("localEulerAngles", endValue, isRelative, true); }
    public GoTweenConfig localEulerAngles(Vector3 endValue, bool isRelative = false) { return Add("localEulerAngles", endValue, isRelative, true); }
    public GoTweenConfig colorProp(string propertyName, Color endValue, bool isRelative = false) { return Add(propertyName, endValue, isRelative); }
    public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false) { return Add(propertyName, endValue, isRelative); }
    public GoTweenConfig vector2Prop(string propertyName, Vector2 endValue, bool isRelative = false) { return Add(propertyName, endValue, isRelative); }
    public GoTweenConfig materialColor(Color endValue, string colorName = "_Color", bool isRelative = false) { return Add(null, endValue, isRelative, false, colorName); }

    public GoTweenConfig setDelay(float seconds) { delay = seconds; return this; }
    public GoTweenConfig setIterations(int count) { iterations = count; return this; }
    public GoTweenConfig setIterations(int count, GoLoopType type) { iterations = count; loopType = type; return this; }
    public GoTweenConfig setEaseType(GoEaseType type) { easeType = type; return this; }
    public GoTweenConfig setUpdateType(GoUpdateType type) { updateType = type; return this; }
    public GoTweenConfig onComplete(Action<AbstractGoTween> handler) { onCompleteHandler = handler; return this; }
}

// One tweened member: a property or field found by name on the target, or a colour of a Material.
internal class GoTweenProperty
{
    public string member;
    public string materialProperty;
    public object value;
    public bool isRelative;
    public bool isEuler;
    object start, end;
    Func<object> getter;
    Action<object> setter;

    public GoTweenProperty Bind(object target)
    {
        var copy = (GoTweenProperty)MemberwiseClone();
        if (materialProperty != null)
        {
            var material = target as Material;
            if (material == null) return null;
            copy.getter = () => material.GetColor(materialProperty);
            copy.setter = v => material.SetColor(materialProperty, (Color)v);
            return copy;
        }
        var type = target.GetType();
        var prop = type.GetProperty(member);
        if (prop != null && prop.CanRead && prop.CanWrite && prop.PropertyType == value.GetType())
        {
            copy.getter = () => prop.GetValue(target);
            copy.setter = v => prop.SetValue(target, v);
            return copy;
        }
        var field = type.GetField(member);
        if (field != null && field.FieldType == value.GetType())
        {
            copy.getter = () => field.GetValue(target);
            copy.setter = v => field.SetValue(target, v);
            return copy;
        }
        Debug.LogWarning("GoKit: " + type.Name + " has no " + value.GetType().Name + " member '" + member + "' to tween; the property is dropped");
        return null;
    }

    public void Prepare(bool isFrom)
    {
        start = getter();
        end = isRelative ? Add(start, value) : value;
        if (isEuler && !isRelative)
        {
            Vector3 s = (Vector3)start, e = (Vector3)end;
            start = new Vector3(e.x + DeltaAngle(e.x, s.x), e.y + DeltaAngle(e.y, s.y), e.z + DeltaAngle(e.z, s.z));
        }
        if (isFrom)
        {
            object t = start; start = end; end = t;
        }
    }

    public void Apply(float t) { setter(Interpolate(start, end, t)); }

    static float DeltaAngle(float from, float to)
    {
        return ((to - from) % 360f + 540f) % 360f - 180f;
    }

    static object Add(object a, object b)
    {
        if (a is float) return (float)a + (float)b;
        if (a is Vector2) return (Vector2)a + (Vector2)b;
        if (a is Vector3) return (Vector3)a + (Vector3)b;
        Color x = (Color)a, y = (Color)b;
        return new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);
    }

    static object Interpolate(object a, object b, float t)
    {
        if (a is float) return Mathf.LerpUnclamped((float)a, (float)b, t);
        if (a is Vector2) return Vector2.LerpUnclamped((Vector2)a, (Vector2)b, t);
        if (a is Vector3) return Vector3.LerpUnclamped((Vector3)a, (Vector3)b, t);
        Color x = (Color)a, y = (Color)b;
        return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
    }
}

// Easing curves: progress 0..1 in, eased fraction of the change out (punch curves start and end at 0).
internal static class GoEasing
{
    const float Back = 1.70158f;

    public static float Evaluate(GoEaseType type, float t)
    {
        switch (type)
        {
            case GoEaseType.QuadIn: return t * t;
            case GoEaseType.QuadOut: return t * (2f - t);
            case GoEaseType.QuadInOut: return t < 0.5f ? 2f * t * t : 1f - (2f - 2f * t) * (2f - 2f * t) / 2f;
            case GoEaseType.SineIn: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
            case GoEaseType.BackIn: return t * t * ((Back + 1f) * t - Back);
            case GoEaseType.BackOut: { float u = t - 1f; return 1f + u * u * ((Back + 1f) * u + Back); }
            case GoEaseType.CircOut: { float u = t - 1f; return Mathf.Sqrt(Mathf.Max(0f, 1f - u * u)); }
            case GoEaseType.ElasticOut:
                if (t <= 0f || t >= 1f) return Mathf.Clamp01(t);
                return Mathf.Pow(2f, -10f * t) * Mathf.Sin((10f * t - 0.75f) * (2f * Mathf.PI / 3f)) + 1f;
            case GoEaseType.Punch: return Punch(t);
            case GoEaseType.PunchIn: return Punch(1f - t);
            case GoEaseType.ElasticPunch:
                if (t <= 0f || t >= 1f) return 0f;
                return (1f - t) * Mathf.Sin(6f * Mathf.PI * t);
            default: return t;
        }
    }

    static float Punch(float t)
    {
        if (t <= 0f || t >= 1f) return 0f;
        return Mathf.Pow(2f, -10f * t) * Mathf.Sin(2f * Mathf.PI * t / 0.3f);
    }
}
