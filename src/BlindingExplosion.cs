/*
 * Shows a full-screen flash when Explode is called. Start builds an overlay canvas with a
 * stretched, fully transparent image. Explode runs a coroutine that makes the image opaque, holds
 * it for holdTime seconds, then fades its alpha to zero over fadeDuration. Explode needs Start to
 * have run first, since the image only exists after that.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class BlindingExplosion : MonoBehaviour
{
    [Header("Explosion Settings")]
    public float holdTime = 1f;
    public float fadeDuration = 2f;
    public Color flashColor = Color.white;

    private Canvas canvas;
    private Image flashImage;

    void Start()
    {
        GameObject canvasObj = new GameObject("ExplosionCanvas");
        canvas = canvasObj.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // The high sorting order draws the flash above overlay canvases with a lower order.
        canvas.sortingOrder = 999;
        canvasObj.AddComponent<CanvasScaler>();

        GameObject imageObj = new GameObject("FlashImage");
        imageObj.transform.SetParent(canvas.transform, false);
        flashImage = imageObj.AddComponent<Image>();
        flashImage.color = new Color(flashColor.r, flashColor.g, flashColor.b, 0f);
        RectTransform rect = flashImage.rectTransform;
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
    }

    public void Explode()
    {
        StartCoroutine(DoFlash());
    }

    private IEnumerator DoFlash()
    {
        flashImage.color = new Color(flashColor.r, flashColor.g, flashColor.b, 1f);

        yield return new WaitForSeconds(holdTime);

        float t = 0f;
        while (t < fadeDuration)
        {
            t += Time.deltaTime;
            float alpha = Mathf.Lerp(1f, 0f, t / fadeDuration);
            flashImage.color = new Color(flashColor.r, flashColor.g, flashColor.b, alpha);
            yield return null;
        }

        // The last frame step can overshoot the end, so this leaves the flash fully clear.
        flashImage.color = new Color(flashColor.r, flashColor.g, flashColor.b, 0f);
    }
}
