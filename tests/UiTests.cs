/*
 * Checks the timed alpha curves of two overlay effects: CosmicText fades its text group in, holds
 * it and fades it out, while BlindingExplosion jumps its full-screen image to opaque on Explode,
 * holds, then fades.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UiTests : SceneTest
{
    [Fact]
    public void The_cosmic_text_fades_in_holds_and_fades_out()
    {
        var cosmic = Spawn<CosmicText>("Cosmic Text");
        Host.Frame(0.1f);
        var text = Object.FindObjectOfType<TextMeshProUGUI>();
        var group = text.GetComponent<CanvasGroup>();
        Assert.Equal(cosmic.cosmicMessage, text.text);
        Assert.Equal(cosmic.topColor, text.colorGradient.topLeft);
        Assert.Equal(cosmic.bottomColor, text.colorGradient.bottomRight);
        Assert.Equal(cosmic.outlineColor, text.outlineColor);
        Assert.Equal(RenderMode.ScreenSpaceOverlay, text.transform.parent.GetComponent<Canvas>().renderMode);
        // Alpha is 0.1 after one 0.1 s frame and 0.5 after 0.5 s in total, so the fade-in is
        // expected to rise one unit per second.
        Assert.Equal(0.1f, group.alpha, 3);

        Host.Run(0.4f, 0.1f);
        Assert.Equal(0.5f, group.alpha, 3);
        Host.Run(3f, 0.1f);
        Assert.Equal(1f, group.alpha);
        Host.Run(1f, 0.1f);
        // At 4.5 s in total the text is mid fade-out, and by 5.7 s it is fully transparent.
        Assert.InRange(group.alpha, 0.3f, 0.7f);
        Host.Run(1.2f, 0.1f);
        Assert.Equal(0f, group.alpha);
    }

    [Fact]
    public void The_flash_covers_the_screen_opaque_holds_then_fades_to_transparent()
    {
        var flash = Spawn<BlindingExplosion>("Flash");
        Host.Frame(0.1f);
        var image = Object.FindObjectOfType<Image>();
        Assert.Equal(0f, image.color.a);
        Assert.Equal(Vector2.one, image.rectTransform.anchorMax);
        Assert.Equal(999, Object.FindObjectOfType<Canvas>().sortingOrder);

        flash.Explode();
        // Explode sets alpha to 1 before any frame runs. It stays 1 through 0.9 s, is near half at
        // 2 s and is zero by 3.2 s.
        Assert.Equal(1f, image.color.a);
        Host.Run(0.9f, 0.1f);
        Assert.Equal(1f, image.color.a);
        Host.Run(1.1f, 0.1f);
        Assert.InRange(image.color.a, 0.4f, 0.6f);
        Host.Run(1.2f, 0.1f);
        Assert.Equal(0f, image.color.a);
    }
}
