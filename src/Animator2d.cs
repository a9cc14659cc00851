/*
 * Tweens a GameObject's position, scale, UI size and Image alpha over time, with one coroutine per
 * request. Each public starter bumps a shared counter, starts a coroutine and files it in a map
 * under that id, which StopAnimation uses to cancel it. Each coroutine captures its start value
 * once. Every frame it maps the remaining time through ProgressFactorWithTime and writes target
 * minus delta times that factor, so a factor of 1 means start and 0 means target. When the loop
 * ends, the optional finish routine is started on this same component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Animator2d : MonoBehaviour
{
	/// <summary>
	/// Null on objects without a RectTransform; the movers then fall back to
	/// transform.localPosition, while the resize routines read it directly and need it.
	/// </summary>
	RectTransform rTransform;
	/// <summary>
	/// Read by FadeToValue, so FadeTo needs an Image on this object.
	/// </summary>
	Image image;
	/// <summary>
	/// Incremented before each start, so the first id is 1 and each later start gets a new id.
	/// </summary>
	private int animationId;
	/// <summary>
	/// Maps each issued id to its coroutine so StopAnimation can find and cancel it.
	/// </summary>
	private Dictionary<int, Coroutine> coroutines = new Dictionary<int, Coroutine>();

	/// <summary>
	/// Components are cached in Awake, before any Start method runs, so animations requested from
	/// other objects' Start see them.
	/// </summary>
	void Awake()
	{
		rTransform = gameObject.GetComponent<RectTransform>();
		image = gameObject.GetComponent<Image>();
	}

	/// <summary>
	/// Takes the remaining-time fraction and returns the remaining-distance fraction. In the first
	/// half of the run (input at or above 0.5) it rescales the input to 0..1, applies EaseIn and
	/// maps the result to 0.5..1. Below 0.5 it applies EaseOut and maps to 0..0.5, so both halves
	/// meet at 0.5. With Pow and rate 2, an input of 0.75 gives EaseIn(0.5) = 0.75, then (0.75 + 1)
	/// / 2 = 0.875, i.e. 12.5% of the way moved.
	/// </summary>
	static float FactorEaseInOut(float factor, float rate, Graph graph)
	{
		if (factor < 0.5f)
		{
			factor *= 2;
			return FactorEaseOut(factor, rate, graph) / 2f;
		}
		factor = 2 * factor - 1;
		return (FactorEaseIn(factor, rate, graph) + 1) / 2f;
	}

	/// <summary>
	/// Pow with rate 2 and a remaining-time fraction of 0.5 gives 0.25, so three quarters of the
	/// distance is covered in the first half of the time. Graphs not listed return the input
	/// unchanged, giving linear motion.
	/// </summary>
	static float FactorEaseOut(float factor, float rate, Graph graph)
	{
		switch (graph)
		{
			case Graph.Pow:
				return Mathf.Pow(factor, rate);
			case Graph.Sqrt:
				return 1 - Mathf.Pow(1 - factor, 1 / rate);
			case Graph.Circle:
				return 1 - Mathf.Pow(1 - Mathf.Pow(factor, rate), 1 / rate);
		}
		return factor;
	}
	/// <summary>
	/// Pow with rate 2 and an input of 0.5 gives 1 - 0.25 = 0.75, so only a quarter of the distance
	/// is covered by mid-time. For a positive rate, every graph here and in FactorEaseOut maps 0 to
	/// 0 and 1 to 1, so motion starts and ends exactly on the endpoints.
	/// </summary>
	static float FactorEaseIn(float factor, float rate, Graph graph)
	{
		switch (graph)
		{
			case Graph.Pow:
				return 1 - Mathf.Pow(1 - factor, rate);
			case Graph.Sqrt:
				return (Mathf.Pow(factor, 1 / rate));
			case Graph.Circle:
				return (Mathf.Pow(1 - Mathf.Pow(1 - factor, rate), 1 / rate));
		}
		return factor;
	}
	
	/// <summary>
	/// Cubic Bezier in Bernstein form. t = 0 returns p0 and t = 1 returns p3, while p1 and p2 bend
	/// the curve without being passed through. At t = 0.5 the weights are 1/8, 3/8, 3/8 and 1/8.
	/// </summary>
	Vector3 CalculateBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
	{
		float u = 1 - t;
		float tt = t * t;
		float uu = u * u;
		float uuu = uu * u;
		float ttt = tt * t;
		
		Vector3 p = uuu * p0;
		p += 3 * uu * t * p1;
		p += 3 * u * tt * p2;
		p += ttt * p3;
				
		return p;
	}

	/// <summary>
	/// StopAllCoroutines also halts finish routines started by the animation coroutines, since they
	/// run on this component too.
	/// </summary>
	public void StopAllAnimations()
	{
		StopAllCoroutines();
		coroutines.Clear();
	}

	/// <summary>
	/// The id must still be in the map, because the Dictionary indexer throws for an id already
	/// stopped or never issued. A finish routine already started has no entry here and keeps
	/// running.
	/// </summary>
	public void StopAnimation(int animId)
	{
		StopCoroutine(coroutines[animId]);
		coroutines.Remove(animId);
	}

	/// <summary>
	/// Returns the id to pass to StopAnimation. The coroutine runs its first step inside
	/// StartCoroutine, so the start position is read during this call.
	/// </summary>
	public int MoveTo(Vector3 targetPosition, float animationTime, Easing easing = new Easing(), IEnumerator finishRoutine = null)
	{
		animationId++;
		Coroutine coroutine = StartCoroutine(MoveToPosition(targetPosition, animationTime, easing, finishRoutine));
		coroutines.Add(animationId, coroutine);
		
		return animationId;
	}

	public int MoveBy(Vector3 deltaPosition, float animationTime, Easing easing = new Easing(), IEnumerator finishRoutine = null)
	{
		animationId++;
		// The same start position is read again inside MoveToPosition in this call, so the delta
		// is applied to the current position.
		Vector3 position = (rTransform != null) ? rTransform.anchoredPosition3D : transform.localPosition;
		Coroutine coroutine = StartCoroutine(MoveToPosition(position + deltaPosition, animationTime, easing, finishRoutine));
		coroutines.Add(animationId, coroutine);

		return animationId;
	}

	public int ScaleTo(float targetScale, float animationTime, Easing easing = new Easing(), IEnumerator finishRoutine = null)
	{
		return ScaleTo(new Vector3(targetScale, targetScale, targetScale), animationTime, easing, finishRoutine);
	}
	
	public int ScaleTo(Vector3 targetScale, float animationTime, Easing easing = new Easing(), IEnumerator finishRoutine = null)
	{	
		animationId++;
		Coroutine coroutine = StartCoroutine(ScaleToValue(targetScale, animationTime, easing, finishRoutine));
		coroutines.Add(animationId, coroutine);

		return animationId;
	}

	public int ScaleBy(Vector3 deltaScale, float animationTime, Easing easing = new Easing(), IEnumerator finishRoutine = null)
	{
		animationId++;
		Coroutine coroutine = StartCoroutine(ScaleToValue(transform.localScale + deltaScale, animationTime, easing, finishRoutine));
		coroutines.Add(animationId, coroutine);

		return animationId;
	}

	public int ResizeTo(Size targetSize, float animationTime, Easing easing = new Easing(), IEnumerator finishRoutine = null)
	{
		animationId++;
		Coroutine coroutine = StartCoroutine(ResizeToValue(targetSize, animationTime, easing, finishRoutine));
		coroutines.Add(animationId, coroutine);

		return animationId;
	}

	public int ResizeBy(Size deltaSize, float animationTime, Easing easing = new Easing(), IEnumerator finishRoutine = null)
	{
		// Returns -1 as a not-started id, which has no entry in the map.
		if (rTransform == null)
		{
			MyDebug.LogRed("ResizeBy is usable for UI objects only");
			return -1;
		}

		animationId++;
		Size size = new Size(rTransform.rect.width, rTransform.rect.height);
		Coroutine coroutine = StartCoroutine(ResizeToValue(size + deltaSize, animationTime, easing, finishRoutine));
		coroutines.Add(animationId, coroutine);

		return animationId;
	}

	public int FadeTo(float targetAlpha, float animationTime, Easing easing = new Easing(), IEnumerator finishRoutine = null)
	{
		animationId++;
		Coroutine coroutine = StartCoroutine(FadeToValue(targetAlpha, animationTime, easing, finishRoutine));
		coroutines.Add(animationId, coroutine);

		return animationId;
	}

	/// <summary>
	/// Public so other code can use the same curves. Input is the remaining-time fraction (1 at
	/// start, 0 at end); ease values not listed return the input, i.e. linear motion.
	/// </summary>
	public static float ProgressFactorWithTime(float factor, Easing easing)
	{
		switch (easing.ease)
		{
			case EaseAnimator2D.EaseIn:
				return FactorEaseIn(factor, easing.rate, easing.graph);
			case EaseAnimator2D.EaseOut:
				return FactorEaseOut(factor, easing.rate, easing.graph);
			case EaseAnimator2D.EaseInOut:
				return FactorEaseInOut(factor, easing.rate, easing.graph);
		}
		return factor;
	}

	IEnumerator MoveToPosition(Vector3 targetValue, float animationTime, Easing easing, IEnumerator finishRoutine)
	{
		// Start value and delta are captured once, so any other change to the position during the
		// run is overwritten on the next frame.
		Vector3 position = rTransform != null ? rTransform.anchoredPosition3D : transform.localPosition;
		Vector3 deltaValue = targetValue - position;
		// Zero time jumps to the target, waits one frame, then runs the finish routine. A negative
		// time skips the loop, so nothing is written and only the finish routine starts.
		if (animationTime == 0f)
		{
			if (rTransform != null)
			{
				rTransform.anchoredPosition3D = targetValue;
			}
			else
			{
				transform.localPosition = targetValue;
			}
			yield return null;
		}
		else
		{
			float restTime = animationTime;
			while (restTime > 0)
			{
				restTime -= Time.deltaTime;
				// Clamping makes the last frame compute a factor of 0, so the object lands exactly
				// on the target.
				if (restTime < 0)
				{
					restTime = 0f;
				}
				float factor = ProgressFactorWithTime(restTime / animationTime, easing);
				if (rTransform != null)
				{
					// Factor 1 gives the start position and 0 the target; e.g. start 0, target 100
					// and factor 0.25 give 75.
					rTransform.anchoredPosition3D = targetValue - deltaValue * factor;
				}
				else
				{
					transform.localPosition = targetValue - deltaValue * factor;
				}
				yield return null;
			}
		}

		// The finish routine is started without an id, so StopAnimation cannot reach it.
		if (finishRoutine != null)
		{
			StartCoroutine(finishRoutine);
		}
	}
	
    IEnumerator ScaleToValue(Vector3 targetValue, float animationTime, Easing easing, IEnumerator finishRoutine)
	{
		Vector3 deltaValue = targetValue - transform.localScale;
		if (animationTime == 0f)
		{
			transform.localScale = targetValue;
			yield return null;
		}
		else
		{		
			float restTime = animationTime;
			while(restTime > 0)
			{
				restTime -= Time.deltaTime;
				if (restTime < 0)
				{
					restTime = 0f;
				}
				float factor = ProgressFactorWithTime(restTime / animationTime, easing);
				transform.localScale = targetValue - deltaValue * factor;
				yield return null;
			}
		}

		if (finishRoutine != null)
		{
			StartCoroutine(finishRoutine);
		}
	}

	IEnumerator ResizeToValue(Size targetValue, float animationTime, Easing easing, IEnumerator finishRoutine)
	{
		// The start size comes from rect while the writes go to sizeDelta; the two agree when the
		// anchors sit at one point.
		Size deltaValue = targetValue - new Size(rTransform.rect.width, rTransform.rect.height);
		if (animationTime == 0f)
		{
			rTransform.sizeDelta = new Vector2(targetValue.width, targetValue.height);
			yield return null;
		}
		else
		{
			float restTime = animationTime;
			while (restTime > 0)
			{
				restTime -= Time.deltaTime;
				if (restTime < 0)
				{
					restTime = 0f;
				}
				float factor = ProgressFactorWithTime(restTime / animationTime, easing);
				Size size = targetValue - deltaValue * factor;
				rTransform.sizeDelta = new Vector2(size.width, size.height);
				yield return null;
			}
		}
		if (finishRoutine != null)
		{
			StartCoroutine(finishRoutine);
		}
	}
    IEnumerator FadeToValue(float targetValue, float animationTime, Easing easing, IEnumerator finishRoutine)
	{
		// Color is a struct, so the copy is edited and written back each frame for the change to
		// show; the other channels keep their start values.
		Color mColor = image.color;
		float deltaValue = targetValue - mColor.a;
		if (animationTime == 0f)
		{
			mColor.a = targetValue;
			image.color = mColor;
			yield return null;
		}
		else
		{
			float restTime = animationTime;
			while (restTime > 0)
			{
				restTime -= Time.deltaTime;
				if (restTime < 0)
				{
					restTime = 0f;
				}
				float factor = ProgressFactorWithTime(restTime / animationTime, easing);
				mColor.a = targetValue - deltaValue * factor;
				image.color = mColor;
				yield return null;
			}
		}

		if (finishRoutine != null)
		{
			StartCoroutine(finishRoutine);
		}
	}

}
