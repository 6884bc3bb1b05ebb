/*
 * Holds one language's font settings: country and culture codes, flags for capitalization, case
 * sensitivity and underlines, and the TextMeshPro font assets that replace each base font.
 * LocalizedFontManager loads one such asset per language through Addressables.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "LocalizedFontSettings", menuName = "Localization/LocalizedFontSettings")]
public class LocalizedFontSettings : ScriptableObject
{
    public string CountryCode;
    public string CultureCode;
    public bool IgnoreCapitalizationStyling;
    public bool CaseSensitiveLanguage;
    public bool NoUnderline;
    public TMPro.TMP_FontAsset UIFontAsset;
    public TMPro.TMP_FontAsset DropShadowFontAsset;
    public TMPro.TMP_FontAsset OutlineFontAsset;
    public TMPro.TMP_FontAsset RockSaltReplacementAsset;
    public TMPro.TMP_FontAsset AddressFontAsset;
    public TMPro.TMP_FontAsset VerdanaReplacement;
    public TMPro.TMP_FontAsset LiberationSansReplacement;
    public TMPro.TMP_FontAsset SignPaintHouseScriptReplacement;
    public TMPro.TMP_FontAsset RobotoReplacement;
    public TMPro.TMP_FontAsset AlbertusReplacement;

    public bool Equals(string countryCode) => countryCode == CountryCode;
}
