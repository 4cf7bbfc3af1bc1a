/*
 * Keeps a randomly chosen set of card materials for each play table, taken from a custom expansion
 * or the vanilla cards, and applies that set to card fans and table item sets so each table's
 * cards match. CacheFanAssets must run first to collect the vanilla play-card materials and
 * single-card meshes; until then, card flipping only restores the recorded originals.
 * GetOrRollPickFor rolls picks on first use, and they last until ClearTableGame or Reset. Original
 * materials, meshes and rotations are recorded the first time each renderer or filter is touched.
 */
using EnhancedPrefabLoader.Core.Assets;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Services.Internal;

internal class PlayTableService
{
    /// <summary>
    /// Each value is a custom expansion with its materials, or (null, empty list) for vanilla
    /// cards. A table with no entry has not been rolled yet.
    /// </summary>
    private readonly Dictionary<InteractablePlayTable, (ECardExpansionType?, List<Material>)> tablePicks = [];
    private readonly Dictionary<MeshRenderer, Material> originalTableCardMaterials = [];
    private readonly Dictionary<MeshFilter, (Mesh mesh, Quaternion rotation)> originalTableCardMeshes = [];
    private readonly List<Mesh> singleCardMeshes = [];
    private readonly List<Material> vanillaPlayCardMaterials = [];

    /// <summary>
    /// Each list is filled from the first fan seen while that list is empty. Filters without a mesh
    /// are skipped.
    /// </summary>
    internal void CacheFanAssets(CardFanRandomizer fan)
    {
        if (vanillaPlayCardMaterials.Count == 0)
        {
            vanillaPlayCardMaterials.AddRange(fan.m_PlayCardMatList);
        }

        if (singleCardMeshes.Count == 0)
        {
            foreach (var group in fan.m_CardFanGrpList)
            {
                foreach (var filter in group.GetComponentsInChildren<MeshFilter>(true))
                {
                    if (filter.sharedMesh)
                    {
                        singleCardMeshes.Add(filter.sharedMesh);
                    }
                }
            }
        }
    }

    internal void RollExpansionFor(InteractablePlayTable table)
    {
        var sets = EplRuntimeData.Assets.CardExpansionLibrary.PlayCardMaterialSets;
        if (sets.Count == 0)
        {
            // With no custom sets nothing is stored, so callers get a (null, null) pick.
            return;
        }

        bool includeVanilla = !EplRuntimeData.Config.DisableBaseGamePlayCards;
        // With 3 custom sets and vanilla allowed, Range(0, 4) gives 0 to 3: values 0 to 2 pick a
        // set and 3 picks vanilla. With vanilla disabled only a custom set can be chosen.
        int choice = UnityEngine.Random.Range(0, sets.Count + (includeVanilla ? 1 : 0));
        tablePicks[table] = choice < sets.Count
            ? (sets[choice].Item1, sets[choice].Item2)
            : (null, []);
    }

    internal List<Material> ResolvePlayCardMaterials(CardFanRandomizer fan)
    {
        var customer = fan.GetComponentInParent<Customer>();
        var table = customer
            ? customer.m_CurrentPlayTable
            : fan.GetComponentInParent<InteractablePlayTable>();

        if (table)
        {
            var materials = GetOrRollPickFor(table).materials;

            // A vanilla pick (empty list) or no pick (null) falls back to the fan's own materials.
            return materials?.Count > 0
                ? materials
                : fan.m_PlayCardMatList;
        }

        var sets = EplRuntimeData.Assets.CardExpansionLibrary.PlayCardMaterialSets;
        // Without a table the choice is rolled on every call. With no custom sets vanilla is
        // forced in, so Range(0, 1) gives 0 and the fan's list is returned.
        bool includeVanilla = sets.Count == 0 || !EplRuntimeData.Config.DisableBaseGamePlayCards;
        int choice = UnityEngine.Random.Range(0, sets.Count + (includeVanilla ? 1 : 0));

        return choice < sets.Count
            ? sets[choice].Item2
            : fan.m_PlayCardMatList;
    }

    internal void ApplyTableCardMaterials(TableGameItemSet itemSet)
    {
        var table = itemSet.GetComponentInParent<InteractablePlayTable>();
        if (!table)
        {
            return;
        }

        var materials = GetOrRollPickFor(table).materials;
        // Null means no custom sets exist, so the cards are left as they are.
        if (materials == null)
        {
            return;
        }

        foreach (var renderer in itemSet.GetComponentsInChildren<MeshRenderer>(true))
        {
            if (!IsTableCardMesh(renderer.name))
            {
                continue;
            }

            // The material is recorded only the first time, so the stored one stays the original
            // across repeated rolls.
            if (!originalTableCardMaterials.TryGetValue(renderer, out var original))
            {
                original = renderer.sharedMaterial;
                originalTableCardMaterials[renderer] = original;
            }

            // An empty list (a vanilla pick) puts the recorded original back. Otherwise each card
            // gets a random material from the pick.
            renderer.sharedMaterial = materials.Count > 0
                ? materials[UnityEngine.Random.Range(0, materials.Count)]
                : original;
        }
    }

    internal void ApplyDecorationMaterials(TableGameItemSet itemSet)
    {
        ApplyDecorationMaterial(itemSet.m_PlayMatMesh, itemSet.m_TableGameItemSetData.playMatType);
        ApplyDecorationMaterial(itemSet.m_DeckBoxMesh, itemSet.m_TableGameItemSetData.deckBoxType);
        ApplyDecorationMaterial(itemSet.m_ComicBookMesh, itemSet.m_TableGameItemSetData.comicBookType);
    }

    internal void ApplyCardFlipping(TableGameItemSet itemSet)
    {
        // Flipping needs the meshes cached by CacheFanAssets. Without them the cards go back to
        // their recorded mesh and rotation.
        bool flipEnabled = EplRuntimeData.Config.FlipTableCards && singleCardMeshes.Count > 0;

        var table = itemSet.GetComponentInParent<InteractablePlayTable>();
        var materials = table ? GetOrRollPickFor(table).materials : null;
        // Tables whose pick has no custom materials give flipped cards vanilla play-card
        // materials.
        bool useVanilla = (materials == null || materials.Count == 0) && vanillaPlayCardMaterials.Count > 0;

        foreach (var filter in itemSet.GetComponentsInChildren<MeshFilter>(true))
        {
            if (!filter.name.StartsWith("CardSingle", StringComparison.Ordinal))
            {
                continue;
            }

            if (!originalTableCardMeshes.TryGetValue(filter, out var original))
            {
                original = (filter.sharedMesh, filter.transform.localRotation);
                originalTableCardMeshes[filter] = original;
            }

            if (!flipEnabled)
            {
                filter.sharedMesh = original.mesh;
                filter.transform.localRotation = original.rotation;
                continue;
            }

            var newMesh = singleCardMeshes[UnityEngine.Random.Range(0, singleCardMeshes.Count)];
            filter.sharedMesh = newMesh;

            // Resetting to identity stops rotations from stacking across calls. The normalization
            // turn, the optional 180° face-down turn about Y and the optional tapped tilt about Z
            // then follow in that order.
            filter.transform.localRotation = Quaternion.identity;
            filter.transform.Rotate(GetFanNormalizationAngles(newMesh.name), Space.Self);

            // Range(0, 100) gives 0 to 99, so a chance of 25 is true for 25 of the 100 values.
            if (UnityEngine.Random.Range(0, 100) < EplRuntimeData.Config.FacedownCardChance)
            {
                filter.transform.Rotate(0f, 180f, 0f, Space.Self);
            }

            if (UnityEngine.Random.Range(0, 100) < EplRuntimeData.Config.TappedCardChance)
            {
                filter.transform.Rotate(0f, 0f, -EplRuntimeData.Config.TappedCardAngle, Space.Self);
            }

            if (useVanilla && filter.TryGetComponent<MeshRenderer>(out var renderer))
            {
                renderer.sharedMaterial = vanillaPlayCardMaterials[UnityEngine.Random.Range(0, vanillaPlayCardMaterials.Count)];
            }
        }
    }

    internal void ClearTableGame(InteractablePlayTable table)
    {
        tablePicks.Remove(table);
    }

    internal void Reset()
    {
        tablePicks.Clear();
        originalTableCardMaterials.Clear();
        originalTableCardMeshes.Clear();
        singleCardMeshes.Clear();
        vanillaPlayCardMaterials.Clear();
    }

    /// <summary>
    /// The second lookup still misses when there are no custom sets, and then the method returns
    /// (null, null).
    /// </summary>
    private (ECardExpansionType? expansion, List<Material> materials) GetOrRollPickFor(InteractablePlayTable table)
    {
        if (tablePicks.TryGetValue(table, out var stored))
        {
            return stored;
        }

        RollExpansionFor(table);
        return tablePicks.TryGetValue(table, out var rolled) ? rolled : (null, null);
    }

    private static void ApplyDecorationMaterial(MeshRenderer meshRenderer, EItemType itemType)
    {
        if (itemType == EItemType.None || !meshRenderer)
        {
            return;
        }

        // Only item types with a tracked bundle id get a new material; all others keep theirs.
        if (EplRuntimeData.BundleAssetTracker.GetBundleIdFor(itemType) == null)
        {
            return;
        }

        var materials = InventoryBase.GetItemMeshData(itemType)?.materialList;
        if (materials is { Count: > 0 })
        {
            meshRenderer.sharedMaterial = materials[UnityEngine.Random.Range(0, materials.Count)];
        }
    }

    /// <summary>
    /// Prefixes are checked from Card5 down. Names that match none get only the 90° turn about X.
    /// </summary>
    private static Vector3 GetFanNormalizationAngles(string meshName)
    {
        if (meshName.StartsWith("Card5", StringComparison.Ordinal)) return new Vector3(90f, 0f, 22f);
        if (meshName.StartsWith("Card4", StringComparison.Ordinal)) return new Vector3(90f, 0f, 10f);
        if (meshName.StartsWith("Card3", StringComparison.Ordinal)) return new Vector3(90f, 0f, -22f);
        if (meshName.StartsWith("Card2", StringComparison.Ordinal)) return new Vector3(90f, 0f, -10f);
        return new Vector3(90f, 0f, 0f);
    }

    private static bool IsTableCardMesh(string meshName)
    {
        return meshName.StartsWith("CardSingle", StringComparison.Ordinal)
            || meshName.StartsWith("CardDeck", StringComparison.Ordinal);
    }
}
