/*
 * Reshapes the game's CardUI for modded cards and puts it back afterwards. Initialize records the
 * layout values that ApplyModdedCardSpecs overwrites and builds a mask for foil effects.
 * ApplyModdedCardSpecs hides the stock text and icons, sets new frame offsets, installs the card's
 * mask sprite and moves foil objects under the foil mask. RestoreDefaults reverses this from the
 * recorded values. Initialize must run first, since the other two use cardUI unchecked.
 */
#nullable enable

using EnhancedPrefabLoader.API.Extensions;
using EnhancedPrefabLoader.API.Models;
using UnityEngine;
using UnityEngine.UI;

namespace EnhancedPrefabLoader.Core.Components;

public class ModdedCardUI : MonoBehaviour
{
    private bool isInitialized;
    private CardUI cardUI;
    private GameObject? foilMask;
    private Transform foilGrpParent;

    /// <summary>
    /// Original layout of the center frame and its mask, captured once so RestoreDefaults can
    /// return to it.
    /// </summary>
    private Vector2 centerFrameImageAnchorPos;
    private Vector2 centerFrameImageOffsetMin;
    private Vector2 centerFrameImageOffsetMax;

    private Vector2 centerFrameMaskOffsetMin;
    private Vector2 centerFrameMaskOffsetMax;

    /// <summary>
    /// When true, the next ApplyModdedCardSpecs first restores the stock layout. It is only cleared
    /// in this class.
    /// </summary>
    public bool IsDirty { get; set; } = false;

    public void Initialize(CardUI cardUI)
    {
        // The guard stops a second call from recapturing values that ApplyModdedCardSpecs has
        // already overwritten, and from building a second foil mask.
        if (!isInitialized)
        {
            this.cardUI = cardUI;

            var centerFrameImageRect = cardUI.m_CenterFrameImage.transform as RectTransform;
            centerFrameImageAnchorPos = centerFrameImageRect.anchoredPosition;
            centerFrameImageOffsetMin = centerFrameImageRect.offsetMin;
            centerFrameImageOffsetMax = centerFrameImageRect.offsetMax;

            var centerFrameMaskRect = cardUI.m_CenterFrameMaskGrp.transform as RectTransform;
            centerFrameMaskOffsetMin = centerFrameMaskRect.offsetMin;
            centerFrameMaskOffsetMax = centerFrameMaskRect.offsetMax;

            // Recorded because ApplyModdedCardSpecs moves the foil group. The glitter's parent is
            // not recorded; RestoreDefaults returns it to the center-frame mask group.
            foilGrpParent = cardUI.m_FoilGrp.transform.parent;

            CreateFoilMask();
            isInitialized = true;
        }
    }

    public void ApplyModdedCardSpecs(Sprite cardMask, StreamingAsset<Sprite>? cardFoilMask)
    {
        if (IsDirty)
        {
            // Uses the card that cardUI currently holds to decide which stock elements come back
            // before the modded layout is applied.
            RestoreDefaults(cardUI.GetCardData());
            IsDirty = false;
        }

        // Skipped when CreateFoilMask found no Image to copy and foilMask is null.
        foilMask?.GetComponent<Image>().SetSpriteAsync(cardFoilMask);

        // Foil objects go under the foil mask so that its sprite clips them; without one they
        // stay where they are.
        if (foilMask != null)
        {
            cardUI.m_CenterFoilGlitter.transform.SetParent(foilMask.transform, false);
            cardUI.m_FoilGrp.transform.SetParent(foilMask.transform, false);
        }

        cardUI.m_EvoAndArtistNameGrp.SetActive(false);
        cardUI.m_StatGrp.SetActive(false);
        cardUI.m_RarityImage.gameObject.SetActive(false);
        cardUI.m_FirstEditionText.gameObject.SetActive(false);
        cardUI.m_NumberText.gameObject.SetActive(false);
        cardUI.m_MonsterNameText.gameObject.SetActive(false);

        var centerFrameImageRect = cardUI.m_CenterFrameImage.transform as RectTransform;
        centerFrameImageRect?.anchoredPosition = Vector2.zero;
        centerFrameImageRect?.offsetMax = new Vector2(-22f, 206f);
        centerFrameImageRect?.offsetMin = new Vector2(14f, -206f);

        var centerFrameMaskRect = cardUI.m_CenterFrameMaskGrp.transform as RectTransform;
        centerFrameMaskRect?.offsetMax = new Vector2(0.25f, 0.1f);
        centerFrameMaskRect?.offsetMin = new Vector2(0f, 0.95f);

        // These offsets are not captured; RestoreDefaults sets them back to zero.
        var centerCardBorderRect = cardUI.m_CardBGImage.transform.parent as RectTransform;
        centerCardBorderRect?.offsetMax = new Vector2(-10f, -10f);
        centerCardBorderRect?.offsetMin = new Vector2(10f, 10f);

        cardUI.m_CenterFrameMaskImage.sprite = cardMask;
        cardUI.m_CenterFoilGlitter.SetActive(EplRuntimeData.Config.SparkleFoilEnabled);
    }

    /// <summary>
    /// Re-enables elements per card. Ghost expansion cards keep evolution/artist, rarity,
    /// first-edition and number hidden, full-art borders keep the name hidden, and the stat group
    /// always returns.
    /// </summary>
    public void RestoreDefaults(CardData cardData)
    {
        cardUI.m_FoilGrp.transform.SetParent(foilGrpParent, false);
        cardUI.m_CenterFoilGlitter.transform.SetParent(cardUI.m_CenterFrameMaskGrp.transform, false);

        var centerFrameMaskRect = cardUI.m_CenterFrameMaskGrp.transform as RectTransform;
        centerFrameMaskRect?.offsetMin = centerFrameMaskOffsetMin;
        centerFrameMaskRect?.offsetMax = centerFrameMaskOffsetMax;

        var centerFrameImageRect = cardUI.m_CenterFrameImage.transform as RectTransform;
        centerFrameImageRect?.anchoredPosition = centerFrameImageAnchorPos;
        centerFrameImageRect?.offsetMax = centerFrameImageOffsetMax;
        centerFrameImageRect?.offsetMin = centerFrameImageOffsetMin;

        var centerCardBorderRect = cardUI.m_CardBGImage.transform.parent as RectTransform;
        centerCardBorderRect?.offsetMax = Vector2.zero;
        centerCardBorderRect?.offsetMin = Vector2.zero;

        cardUI.m_EvoAndArtistNameGrp.SetActive(cardData.expansionType != ECardExpansionType.Ghost);
        cardUI.m_StatGrp.SetActive(true);
        cardUI.m_RarityImage.gameObject.SetActive(cardData.expansionType != ECardExpansionType.Ghost);
        cardUI.m_FirstEditionText.gameObject.SetActive(cardData.expansionType != ECardExpansionType.Ghost);
        cardUI.m_NumberText.gameObject.SetActive(cardData.expansionType != ECardExpansionType.Ghost);
        cardUI.m_MonsterNameText.gameObject.SetActive(cardData.borderType != ECardBorderType.FullArt);
    }

    /// <summary>
    /// Adds a child of the center-frame mask group that fills it through stretched anchors and zero
    /// size delta, and is drawn last. Its Mask hides its own graphic, so only the copied sprite's
    /// shape clips the foil objects placed under it.
    /// </summary>
    private void CreateFoilMask()
    {
        foilMask = new GameObject("FoilMask", typeof(RectTransform));
        var rect = foilMask.transform as RectTransform;
        rect?.SetParent(cardUI.m_CenterFrameMaskGrp.transform, false);
        rect?.SetAsLastSibling();

        var originalMaskRect = cardUI.m_CenterFrameMaskGrp.transform as RectTransform;
        if (originalMaskRect != null)
        {
            rect?.anchorMin = Vector2.zero;
            rect?.anchorMax = Vector2.one;
            rect?.anchoredPosition = Vector2.zero;
            rect?.sizeDelta = Vector2.zero;
            rect?.localRotation = Quaternion.identity;
            rect?.localScale = Vector3.one;
            rect?.pivot = originalMaskRect.pivot;
        }

        rect?.gameObject.AddComponent<Mask>()?.showMaskGraphic = false;

        // Copying the group's Image makes the clip shape match the stock frame mask. Without an
        // Image the object is destroyed and foilMask stays null, so ApplyModdedCardSpecs leaves
        // the foil objects where they are.
        var maskGrpImage = cardUI.m_CenterFrameMaskGrp.GetComponent<Image>();
        if (maskGrpImage != null)
        {
            var foilImg = rect?.gameObject.AddComponent<Image>();
            foilImg?.sprite = maskGrpImage.sprite;
            foilImg?.color = maskGrpImage.color;
            foilImg?.material = maskGrpImage.material;
            foilImg?.raycastTarget = false;
            foilImg?.type = maskGrpImage.type;
            foilImg?.fillMethod = maskGrpImage.fillMethod;
            foilImg?.fillAmount = maskGrpImage.fillAmount;
        }
        else
        {
            ModLogger.Error("CenterFrameMask has no mask component");
            Destroy(foilMask);
            foilMask = null;
        }
    }
}
