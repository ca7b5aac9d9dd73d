/*
 * Shows a message as TextMeshPro text near the bottom of the screen, then fades it in, holds it
 * and fades it out. Start reuses a Canvas already in the scene if it finds one, or else builds an
 * overlay canvas. It then creates the text, styles it with a colour gradient and outline, and
 * starts the fade. FadeSequence waits on each nested fade coroutine in turn, and each fade drives
 * the alpha of one CanvasGroup.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class CosmicText : MonoBehaviour
{
    [TextArea(3,10)]
    public string cosmicMessage = "We are made of starstuff,\nchildren of the cosmos,\nwhispers of infinity.";
    public TMP_FontAsset cosmicFont;

    [Header("Cosmic Colors")]
    public Color topColor = new Color(0.7f, 0.8f, 1f, 1f);    // pale blue shimmer
    public Color bottomColor = new Color(0.4f, 0.1f, 0.6f, 1f); // deep space purple
    public Color outlineColor = new Color(0.1f, 0f, 0.2f, 1f); // dark violet glow

    [Header("Fade Settings")]
    public float fadeInDuration = 1f;
    public float fadeOutDuration = 1f;
    public float displayTime = 3f;

    private TextMeshProUGUI textUI;
    private CanvasGroup canvasGroup;

    void Start()
    {
        Canvas canvas = FindObjectOfType<Canvas>();
        if (canvas == null)
        {
            GameObject canvasObj = new GameObject("CosmicCanvas");
            canvas = canvasObj.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvasObj.AddComponent<CanvasScaler>();
            canvasObj.AddComponent<GraphicRaycaster>();
        }

        // Create Text
        GameObject textObj = new GameObject("CosmicText");
        textObj.transform.SetParent(canvas.transform, false);
        textUI = textObj.AddComponent<TextMeshProUGUI>();
        textUI.text = cosmicMessage;
        textUI.alignment = TextAlignmentOptions.Center;
        textUI.enableWordWrapping = true;
        textUI.fontSize = 36;
        if (cosmicFont != null) textUI.font = cosmicFont;

        // Position text
        RectTransform rt = textUI.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(0.5f, 0f);
        rt.anchorMax = new Vector2(0.5f, 0f);
        rt.pivot = new Vector2(0.5f, 0f);
        // Anchor and pivot are both at bottom centre, so the text box sits 50 units above the
        // canvas's bottom edge.
        rt.anchoredPosition = new Vector2(0, 50);
        // Width is read from the screen width only once, at startup, and height is fixed at 200.
        rt.sizeDelta = new Vector2(Screen.width * 0.9f, 200);

        // Layer shimmer via gradient
        VertexGradient gradient = new VertexGradient(
            topColor, topColor,
            bottomColor, bottomColor
        );
        // Top corners take topColor and bottom corners take bottomColor, blending the text from
        // top to bottom.
        textUI.colorGradient = gradient;
        textUI.enableVertexGradient = true;

        // Outline
        textUI.outlineWidth = 0.2f;
        textUI.outlineColor = outlineColor;

        // Fade in/out
        canvasGroup = textObj.AddComponent<CanvasGroup>();
        // Alpha starts at zero so the text stays hidden until the fade-in runs.
        canvasGroup.alpha = 0f;

        StartCoroutine(FadeSequence());
    }

    IEnumerator FadeSequence()
    {
        // Fade in
        yield return StartCoroutine(FadeCanvasGroup(canvasGroup, 0f, 1f, fadeInDuration));

        // Hold
        yield return new WaitForSeconds(displayTime);

        // Fade out
        yield return StartCoroutine(FadeCanvasGroup(canvasGroup, 1f, 0f, fadeOutDuration));
    }

    IEnumerator FadeCanvasGroup(CanvasGroup cg, float start, float end, float duration)
    {
        float t = 0f;
        while (t < duration)
        {
            t += Time.deltaTime;
            // The clamp stops the last frame from overshooting. A duration of zero or less skips
            // the loop, and the end alpha is set at once.
            float lerp = Mathf.Clamp01(t / duration);
            cg.alpha = Mathf.Lerp(start, end, lerp);
            yield return null;
        }
        cg.alpha = end;
    }
}
