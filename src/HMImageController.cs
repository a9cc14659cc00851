using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A house ad on screen: an image loaded from a file, full screen or at a corner. Closing it
/// destroys its object and calls imageClosedCallback once, with whether it was clicked.
/// </summary>
public class HMImageController : MonoBehaviour
{
    const float kCornerAnimationTime = 0.5f;

    public Dictionary<string, string> imageData;
    public string placeId;
    public Action<HMImageController, bool> imageClosedCallback;

    private bool _closed;

    public static HMImageController ShowImage(string filePath)
    {
        HMImageController controller = Create(filePath);
        if (controller != null)
        {
            controller.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
        }
        return controller;
    }

    /// <summary>
    /// Shows the image at its own size at a screen corner (0 top left, 1 top right, 2 bottom left,
    /// 3 bottom right) shifted by offset. A non-zero animation slides it in from beyond the screen's
    /// edge; hideTime > 0 closes it, not clicked, after that many seconds.
    /// </summary>
    public static HMImageController ShowCorner(string filePath, int position, int animation, Vector2 offset, float hideTime)
    {
        HMImageController controller = Create(filePath);
        if (controller == null)
        {
            return null;
        }

        RectTransform rt = controller.GetComponent<RectTransform>();
        Texture2D texture = controller.GetComponent<Image>().sprite.texture;
        rt.sizeDelta = new Vector2(texture.width, texture.height);
        float x = (Screen.width - texture.width) / 2f;
        float y = (Screen.height - texture.height) / 2f;
        Vector3 target = new Vector3(position % 2 == 0 ? -x : x, position < 2 ? y : -y, 0) + (Vector3)offset;
        if (animation != 0)
        {
            rt.anchoredPosition3D = target + new Vector3(0, position < 2 ? texture.height : -texture.height, 0);
            controller.gameObject.AddComponent<Animator2d>().MoveTo(target, kCornerAnimationTime, new Easing { ease = EaseAnimator2D.EaseOut, rate = 2 });
        }
        else
        {
            rt.anchoredPosition3D = target;
        }

        if (hideTime > 0)
        {
            controller.Invoke("BtnClosePressed", hideTime);
        }
        return controller;
    }

    static HMImageController Create(string filePath)
    {
        if (!File.Exists(filePath))
        {
            return null;
        }
        Texture2D texture = new Texture2D(2, 2);
        if (!texture.LoadImage(File.ReadAllBytes(filePath)))
        {
            return null;
        }

        GameObject go = new GameObject("HMImage " + Path.GetFileName(filePath));
        go.AddComponent<RectTransform>();
        go.AddComponent<Image>().sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        return go.AddComponent<HMImageController>();
    }

    public void BtnClosePressed()
    {
        Close(false);
    }

    public void BtnImagePressed()
    {
        Close(true);
    }

    void Close(bool clicked)
    {
        if (_closed)
        {
            return;
        }
        _closed = true;
        Destroy(gameObject);
        if (imageClosedCallback != null)
        {
            imageClosedCallback(this, clicked);
        }
    }
}
