/*
 * Drives Animator2d through fixed 0.25-second frames and checks the values it writes to position,
 * scale, UI size and image alpha. Make steps one frame before adding the component, so a tween's
 * first step, run when it starts, already advances 0.25 s. One Frames(1) later a 1-second tween is
 * half done, and after Frames(3) it has ended. The tests also check that zero duration applies at
 * once, that stopped tweens freeze and that ids keep counting. They also check how the static
 * ProgressFactorWithTime maps a time factor through each ease and graph.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using E = EaseAnimator2D;

public class Animator2dTests : EngineTest
{
    // A frame sets deltaTime; StartCoroutine runs one step of it at once, as in Unity.
    static Animator2d Make(bool ui)
    {
        var go = new GameObject();
        if (ui) { go.AddComponent<RectTransform>(); go.AddComponent<Image>(); }
        Frames(1, .25f);
        return go.AddComponent<Animator2d>();
    }

    /// <summary>
    /// Completion coroutine: its first step runs act and then ends, so the test can tell when the
    /// animator starts it.
    /// </summary>
    static IEnumerator Run(Action act) { act(); yield break; }

    [Theory, InlineData(true), InlineData(false)]
    public void MovesToAndBy(bool ui)
    {
        var a = Make(ui);
        var rt = a.GetComponent<RectTransform>();
        // UI objects move through anchoredPosition3D and plain ones through localPosition; the
        // last assertion shows the UI case leaves localPosition at zero.
        Func<Vector3> pos = () => ui ? rt.anchoredPosition3D : a.transform.localPosition;
        bool done = false;
        a.MoveTo(new Vector3(4, 8, 0), 1, new Easing { ease = E.EaseIn, rate = 2 }, Run(() => done = true));
        Frames(1, .25f);
        // Elapsed time is 0.5 of the 1-second move, and the asserted point is a quarter of (4, 8,
        // 0), so this easing yields 0.25 at half time.
        Assert.Equal(new Vector3(1, 2, 0), pos());
        Frames(2, .25f);
        Assert.Equal(new Vector3(4, 8, 0), pos());
        // The end value is reached on the fourth step, but the completion coroutine only runs on
        // the following frame.
        Assert.False(done);
        Frames(1, .25f);
        Assert.True(done);
        a.MoveBy(new Vector3(-4, 2, 1), 1);
        Frames(3, .25f);
        Assert.Equal(new Vector3(0, 10, 1), pos());
        a.MoveTo(new Vector3(5, 5, 5), 0);
        Assert.Equal(new Vector3(5, 5, 5), pos());
        if (ui) Assert.Equal(Vector3.zero, a.transform.localPosition);
    }

    [Fact]
    public void ScalesToAndBy()
    {
        var a = Make(false);
        a.ScaleTo(3, 1);
        Frames(1, .25f);
        Assert.Equal(new Vector3(2, 2, 2), a.transform.localScale);
        Frames(2, .25f);
        Assert.Equal(new Vector3(3, 3, 3), a.transform.localScale);
        a.ScaleTo(new Vector3(1, 2, 3), 0);
        Assert.Equal(new Vector3(1, 2, 3), a.transform.localScale);
        a.ScaleBy(Vector3.one, .5f);
        Frames(1, .25f);
        // 0.5 s is the start step plus one frame, so ScaleBy's target (1, 2, 3) + (1, 1, 1) = (2,
        // 3, 4) is already reached.
        Assert.Equal(new Vector3(2, 3, 4), a.transform.localScale);
    }

    [Fact]
    public void ResizesUiOnly()
    {
        var a = Make(true);
        var rt = a.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(20, 10);
        a.ResizeTo(new Size(100, 50), 1);
        Frames(1, .25f);
        Assert.Equal(new Vector2(60, 30), rt.sizeDelta);
        Frames(2, .25f);
        Assert.Equal(new Vector2(100, 50), rt.sizeDelta);
        a.ResizeBy(new Size(-40, 10), 0);
        Assert.Equal(new Vector2(60, 60), rt.sizeDelta);
        // Without a RectTransform, ResizeBy returns -1 instead of an id and logs the red message.
        Assert.Equal(-1, Make(false).ResizeBy(new Size(1, 1), 1));
        Assert.Contains("<color=red>ResizeBy is usable for UI objects only</color>", logs);
    }

    [Fact]
    public void FadesAlphaOnly()
    {
        var a = Make(true);
        var image = a.GetComponent<Image>();
        image.color = new Color(.2f, .4f, .6f, 1);
        a.FadeTo(0, 1);
        Frames(1, .25f);
        Assert.Equal(new Color(.2f, .4f, .6f, .5f), image.color);
        Frames(2, .25f);
        Assert.Equal(new Color(.2f, .4f, .6f, 0), image.color);
        a.FadeTo(.8f, 0);
        Assert.Equal(.8f, image.color.a);
    }

    [Fact]
    public void StopsOneOrAllWithNewIds()
    {
        var a = Make(true);
        var rt = a.GetComponent<RectTransform>();
        int[] ids = { a.MoveTo(new Vector3(4, 0, 0), 1), a.ScaleTo(3, 1), a.FadeTo(0, 1), 0 };
        a.StopAnimation(ids[0]);
        Frames(1, .25f);
        // Stopped right after its start step, the move keeps the quarter of (4, 0, 0) that step
        // applied, while the scale goes on to its halfway value 2.
        Assert.Equal(new Vector3(1, 0, 0), rt.anchoredPosition3D);
        Assert.Equal(new Vector3(2, 2, 2), a.transform.localScale);
        a.StopAllAnimations();
        Frames(3, .25f);
        Assert.Equal(new Vector3(2, 2, 2), a.transform.localScale);
        Assert.Equal(.5f, a.GetComponent<Image>().color.a);
        ids[3] = a.MoveBy(Vector3.one, 1);
        Assert.Equal(new[] { 1, 2, 3, 4 }, ids);
    }

    [Theory]
    [InlineData(E.Linear, Graph.Pow, 0, .3f, .3)]
    [InlineData(E.EaseIn, Graph.Pow, 2, .5f, .75)]
    [InlineData(E.EaseIn, Graph.Sqrt, 2, .25f, .5)]
    [InlineData(E.EaseIn, Graph.Circle, 2, .5f, .8660254)]
    [InlineData(E.EaseOut, Graph.Pow, 3, .5f, .125)]
    [InlineData(E.EaseOut, Graph.Sqrt, 2, .75f, .5)]
    [InlineData(E.EaseOut, Graph.Circle, 2, .5f, .1339746)]
    [InlineData(E.EaseInOut, Graph.Pow, 2, .25f, .125)]
    [InlineData(E.EaseInOut, Graph.Pow, 2, .75f, .875)]
    [InlineData(E.EaseInOut, Graph.Circle, 2, .25f, .0669873)]
    public void ProgressFactorFollowsEase(E ease, Graph graph, float rate, float factor, double expected)
    {
        // EaseOut Pow rate 3 at 0.5 gives 0.5³ = 0.125; EaseInOut Pow rate 2 gives 0.125 at 0.25
        // and 0.875 at 0.75, mirrored about the middle.
        Assert.Equal(expected, Animator2d.ProgressFactorWithTime(factor, new Easing { ease = ease, graph = graph, rate = rate }), 5);
    }
}
