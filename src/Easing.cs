/// <summary>
/// These are the setting types for Animator2d moves. An Easing combines an ease direction from
/// EaseAnimator2D, a rate and a curve from Graph. Size pairs a width and a height: + and - work on
/// each part, and * scales both, so Size(4, 2) * 0.5f gives Size(2, 1).
/// </summary>
public enum EaseAnimator2D
{
    Linear,
    EaseIn,
    EaseOut,
    EaseInOut
}

public enum Graph
{
    Pow,
    Sqrt,
    Circle
}

/// <summary>
/// How an Animator2d animation runs over its time; the default value is linear.
/// </summary>
public struct Easing
{
    public EaseAnimator2D ease;
    public float rate;
    public Graph graph;
}

public struct Size
{
    public float width;
    public float height;

    public Size(float width, float height)
    {
        this.width = width;
        this.height = height;
    }

    public static Size operator +(Size a, Size b)
    {
        return new Size(a.width + b.width, a.height + b.height);
    }

    public static Size operator -(Size a, Size b)
    {
        return new Size(a.width - b.width, a.height - b.height);
    }

    public static Size operator *(Size a, float factor)
    {
        return new Size(a.width * factor, a.height * factor);
    }
}
