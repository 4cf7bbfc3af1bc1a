/*
 * Swaps a game card's visuals to those defined by a registered expansion, and back again.
 * ApplyEplCardUI validates the expansion, then attaches a ModdedCardUI component once per CardUI
 * and tracks it in a weak table. It then sets the card-back material and applies the card mask and
 * foil mask. Card-back materials are cached in shared caches under an expansion- or card-specific
 * key. The first card-back material seen is saved so that RestoreOriginalCardUI can put it back.
 * The mask sprite is built once in the constructor from an embedded resource.
 */
using System;
using System.Runtime.CompilerServices;
using EnhancedPrefabLoader.API.Services;
using EnhancedPrefabLoader.API.Models;
using EnhancedPrefabLoader.API.Extensions;
using EnhancedPrefabLoader.Core.Components;
using EnhancedPrefabLoader.Core.Models.Runtime;
using EnhancedPrefabLoader.Shared.Extensions;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Services;

internal class CardUIService : ICardUIService
{
    private const string CardMaskTextureName = "CardMask";
    private readonly Sprite cardMask;
    /// <summary>
    /// Each entry lives only as long as its CardUI key is reachable. Together with SetModdedCardUI,
    /// the table keeps at most one ModdedCardUI per CardUI.
    /// </summary>
    private readonly ConditionalWeakTable<CardUI, ModdedCardUI> moddedCardUIs = new();

    internal CardUIService()
    {
        byte[] cardMaskBytes = Properties.Resources.CardMask;
        // When the resource is missing or empty, cardMask stays null, and null is what
        // ApplyModdedCardSpecs later receives.
        if (cardMaskBytes == null || cardMaskBytes.Length == 0)
        {
            return;
        }
        // The 2x2 size is only a starting size, because LoadImage resizes the texture to the
        // decoded image.
        Texture2D tex = new Texture2D(2, 2);
        ImageConversion.LoadImage(tex, cardMaskBytes);
        tex.name = CardMaskTextureName;
        // Making the texture unreadable releases its CPU-side copy, so its pixels cannot be read
        // back afterwards.
        tex.Apply(updateMipmaps: false, makeNoLongerReadable: true);
        // The sprite covers the whole texture, pivots at its centre and uses 100 pixels per unit.
        cardMask = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
    }

    internal void SetDirty(CardUI cardUI)
    {
        // Cards that never received a ModdedCardUI are ignored.
        if (moddedCardUIs.TryGetValue(cardUI, out var moddedCardUI))
        {
            moddedCardUI.IsDirty = true;
        }
    }

    internal void SetModdedCardUI(CardUI cardUI)
    {
        // The component is added only the first time a given CardUI is seen, so repeated calls are
        // harmless.
        if (!moddedCardUIs.TryGetValue(cardUI, out var moddedCardUI))
        {
            moddedCardUI = cardUI.gameObject.AddComponent<ModdedCardUI>();
            moddedCardUI.Initialize(cardUI);
            moddedCardUIs.Add(cardUI, moddedCardUI);
        }
    }

    internal void ApplyCardUIChanges(CardUI cardUI, CardData cardData, ModCardExpansionData expansion)
    {
        // The card back is always swapped, but mask changes need SetModdedCardUI to have run for
        // this CardUI.
        SetCardBack(cardUI, cardData, expansion);
        if (moddedCardUIs.TryGetValue(cardUI, out var moddedCardUI))
        {
            // A card's own foil mask overrides the expansion's mask. The indexer throws if the
            // monster type is not in the expansion.
            StreamingAsset<Sprite> foilMask = expansion.Cards[cardData.monsterType].FoilMask ?? expansion.FoilMask;
            moddedCardUI.ApplyModdedCardSpecs(cardMask, foilMask);
            // Turning the object off and on again re-runs the OnDisable and OnEnable callbacks of
            // its components after the new specs are set.
            moddedCardUI.gameObject.SetActive(value: false);
            moddedCardUI.gameObject.SetActive(value: true);
        }
    }

    internal void RestoreOriginalState(CardUI cardUI, CardData cardData)
    {
        RestoreCardBack(cardUI);
        if (moddedCardUIs.TryGetValue(cardUI, out var moddedCardUI))
        {
            moddedCardUI.RestoreDefaults(cardData);
        }
    }

    public void ApplyEplCardUI(CardUI cardUI, CardData cardData)
    {
        // An unregistered expansion throws before any component or material is touched.
        if (!EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.TryGetValue(cardData.expansionType, out var expansion))
        {
            throw new ArgumentException($"{cardData.expansionType} is not a registered EPL expansion.");
        }
        SetModdedCardUI(cardUI);
        ApplyCardUIChanges(cardUI, cardData, expansion);
    }

    public void RestoreOriginalCardUI(CardUI cardUI, CardData cardData)
    {
        RestoreOriginalState(cardUI, cardData);
    }

    private void SetCardBack(CardUI cardUI, CardData cardData, ModCardExpansionData expansion)
    {
        Renderer renderer = cardUI.m_Card3dUIGroup?.m_CardBackMesh?.GetComponent<Renderer>();
        // A card without a card-back mesh renderer is left unchanged.
        if (renderer == null)
        {
            return;
        }
        EplCaches caches = EplRuntimeData.Caches;
        // Only the first renderer that reaches this line supplies the original material, and it is
        // saved before anything is replaced.
        Material originalMaterial = caches.OriginalCardBackMaterial ?? (caches.OriginalCardBackMaterial = renderer.sharedMaterial);
        ModCardData modCardData = expansion.Cards[cardData.monsterType];
        StreamingAsset<Texture> cardback = modCardData.Cardback ?? expansion.CardBack;
        // If expansion "Foo" has no per-card back, every card shares the key "Foo". A card with
        // its own back gets "Foo_" followed by its monster type.
        string key = modCardData.Cardback == null ? expansion.Name : $"{expansion.Name}_{modCardData.MonsterData.MonsterType}";
        // The material is cloned from the original and given its texture only once per key; later
        // cards reuse the cached material.
        Material cardBackMaterial = EplRuntimeData.Caches.CardBackMaterials.GetOrAdd(key, _ =>
        {
            Material newMaterial = new Material(originalMaterial);
            newMaterial.SetTextureAsync("_BaseMap", cardback);
            newMaterial.SetTextureAsync("_EmissionMap", cardback);
            return newMaterial;
        });
        renderer.material = cardBackMaterial;
    }

    private void RestoreCardBack(CardUI cardUI)
    {
        Renderer renderer = cardUI.m_Card3dUIGroup?.m_CardBackMesh?.GetComponent<Renderer>();
        // Nothing is restored until SetCardBack has captured an original material.
        if (renderer != null && EplRuntimeData.Caches.OriginalCardBackMaterial != null)
        {
            renderer.material = EplRuntimeData.Caches.OriginalCardBackMaterial;
        }
    }
}
