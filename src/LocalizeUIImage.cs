/*
 * Shows a locale-specific sprite on this object's Image: dedicated sprites for Japanese, Korean
 * and both Chinese variants, and a default for every other locale. It updates when enabled and on
 * each SelectedLocaleChanged event while enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization.Settings;

public class LocalizeUIImage : MonoBehaviour
{
    private Image uiImage;

    // Define sprites for each language
    public Sprite japaneseSprite;
    public Sprite koreanSprite;
    public Sprite simplifiedChineseSprite;
    public Sprite traditionalChineseSprite;

    // Default sprite for all other languages
    public Sprite defaultSprite;

    private void Awake()
    {
        uiImage = GetComponent<Image>();
    }

    private void OnEnable()
    {
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        // Applies the current locale at once, since a change made while disabled raised no
        // callback here.
        UpdateImageForCurrentLocale();
    }

    private void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

    private void OnLocaleChanged(UnityEngine.Localization.Locale newLocale)
    {
        UpdateImageForCurrentLocale();
    }

    private void UpdateImageForCurrentLocale()
    {
        // Codes must match exactly, so "ko" without a region or "zh-CN" gets the default sprite.
        switch (LocalizationSettings.SelectedLocale.Identifier.Code)
        {
            case "ja": // Japanese
                uiImage.sprite = japaneseSprite;
                break;
            case "ko-KR": // Korean
                uiImage.sprite = koreanSprite;
                break;
            case "zh": // Simplified Chinese
                uiImage.sprite = simplifiedChineseSprite;
                break;
            case "zh-TW": // Traditional Chinese
                uiImage.sprite = traditionalChineseSprite;
                break;
            default:
                uiImage.sprite = defaultSprite;
                break;
        }
    }
}
