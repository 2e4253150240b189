// Stand-in for NGUI's TweenScale: brings its object's localScale to a target over a duration in Update,
// then calls the callback given to SetOnFinished once.
using System;
using UnityEngine;

public class TweenScale : MonoBehaviour
{
    Vector3 from, to;
    float duration, elapsed;
    Action onFinished;

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        var tween = go.GetComponent<TweenScale>() ?? go.AddComponent<TweenScale>();
        tween.from = go.transform.localScale;
        tween.to = scale;
        tween.duration = duration;
        tween.elapsed = 0f;
        tween.enabled = true;
        return tween;
    }

    public void SetOnFinished(Action callback)
    {
        onFinished = callback;
    }

    void Update()
    {
        elapsed += Time.deltaTime;
        float part = Math.Min(1f, elapsed / duration);
        transform.localScale = from + (to - from) * part;
        if (part < 1f) return;
        enabled = false;
        var finished = onFinished;
        onFinished = null;
        finished?.Invoke();
    }
}
