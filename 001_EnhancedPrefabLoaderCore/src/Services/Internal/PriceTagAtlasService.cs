/*
 * Extends the price tag sprite atlas with extra cells for item and furniture types that carry an
 * icon in the EPL libraries. The first EnsureIcon call for a tag builds a larger copy of the
 * material's atlas texture. It remaps the tag's PriceTagAtlasMap indices onto the wider grid,
 * hands out free cells to the icon types, and points the shared material at the new texture. Icons
 * then load asynchronously, and each is blitted, with its mip levels, into its cell once per built
 * atlas. A different map or material triggers a rebuild, which clears all cell assignments; loads
 * begun for an older atlas are dropped when they finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EnhancedPrefabLoader.API.Models;
using EnhancedPrefabLoader.Core.Models.Runtime;
using UnityEngine;
using UnityEngine.Experimental.Rendering;

namespace EnhancedPrefabLoader.Core.Services.Internal
{
    /// <summary>
    /// Gives modded items and furniture their own cells on the price tag sprite atlas.
    /// </summary>
    internal class PriceTagAtlasService
    {
        /// <summary>
        /// Cell per item type for the current build; a type is absent if it has no icon or the free
        /// cells ran out.
        /// </summary>
        private readonly Dictionary<EItemType, int> itemCells = new Dictionary<EItemType, int>();
        private readonly Dictionary<EObjectType, int> objectCells = new Dictionary<EObjectType, int>();
        /// <summary>
        /// Cells already drawn into the current atlas, and cells whose icon load is still in
        /// flight; together they stop duplicate loads and blits.
        /// </summary>
        private readonly HashSet<int> filledCells = new HashSet<int>();
        private readonly HashSet<int> pendingCells = new HashSet<int>();
        /// <summary>
        /// Snapshots keyed by map instance, so a map that comes back after another one was used
        /// still remaps from its own first layout.
        /// </summary>
        private readonly Dictionary<PriceTagAtlasMap, AtlasMapSnapshot> pristineMaps = new Dictionary<PriceTagAtlasMap, AtlasMapSnapshot>();

        private Texture2D atlas;
        private Texture2D sourceAtlas;
        private PriceTagAtlasMap map;
        private Material material;
        private AtlasMapSnapshot pristine;
        /// <summary>
        /// sourceGridSize is cells per side in the material's original atlas, gridSize the grown
        /// count, and cellSize the pixel width of one cell, which is the same in both.
        /// </summary>
        private int sourceGridSize;
        private int gridSize;
        private int cellSize;
        /// <summary>
        /// Set on the first shortfall, so the capacity warning is logged once per service instance,
        /// not on every rebuild.
        /// </summary>
        private bool capacityWarned;
        /// <summary>
        /// Doubling stops here, so a grid that starts at 8 can only grow to 16 or 32.
        /// </summary>
        private const int MaxGridSize = 32;
        private const int ModEnumBase = 200000;

        internal void EnsureIcon(UI_PriceTag priceTag, EItemType itemType)
        {
            // Types missing from the library, or without an icon, are left to whatever the map
            // already holds for them.
            if (!EplRuntimeData.Assets.ItemLibrary.ItemData.TryGetValue(itemType, out var data) || data.Icon == null)
                return;
            // A type with an icon can still lack a cell when the grid capped out; its tag then
            // gets no mod icon.
            if (!EnsureBuilt(priceTag) || !itemCells.TryGetValue(itemType, out var cell))
                return;
            RequestFill(cell, data.Icon);
        }

        internal void EnsureIcon(UI_PriceTag priceTag, EObjectType objectType)
        {
            if (!EplRuntimeData.Assets.FurnitureLibrary.FurnitureData.TryGetValue(objectType, out var data) || data.Icon == null)
                return;
            if (!EnsureBuilt(priceTag) || !objectCells.TryGetValue(objectType, out var cell))
                return;
            RequestFill(cell, data.Icon);
        }

        private bool EnsureBuilt(UI_PriceTag priceTag)
        {
            var tagMap = priceTag.m_AtlasMap;
            // Unity's object bool check is used, so a destroyed renderer or material counts as
            // missing.
            var tagMaterial = priceTag.m_InstancedRenderer ? priceTag.m_InstancedRenderer.sharedMaterial : null;
            if (!tagMap || !tagMaterial)
                return false;
            // A destroyed atlas also tests false here, which forces a rebuild.
            if (atlas && map == tagMap && material == tagMaterial)
                return true;
            return Build(tagMap, tagMaterial);
        }

        private bool Build(PriceTagAtlasMap tagMap, Material tagMaterial)
        {
            // The map is rewritten in place by ApplyMap, so each map is captured only the first
            // time it arrives; every rebuild then remaps from that first layout.
            if (!pristineMaps.TryGetValue(tagMap, out pristine))
                pristineMaps[tagMap] = pristine = AtlasMapSnapshot.Capture(tagMap);
            // The source is re-read only for a new material, because after a build the same
            // material's _MainTex already holds the extended atlas.
            if (material != tagMaterial || !sourceAtlas)
            {
                sourceAtlas = tagMaterial.GetTexture("_MainTex") as Texture2D;
                sourceGridSize = Mathf.RoundToInt(tagMaterial.GetFloat("_AtlasGridSize"));
            }
            if (!sourceAtlas || sourceGridSize <= 0)
            {
                ModLogger.Error("Price tag atlas or grid size unavailable; EPL price tag icons disabled.");
                return false;
            }
            map = tagMap;
            material = tagMaterial;
            // Integer division, e.g. a 1024 px atlas on an 8 grid gives 128 px cells.
            cellSize = sourceAtlas.width / sourceGridSize;

            var usedCells = pristine.UsedCells();
            // Ordering by enum value makes cell assignment repeatable across rebuilds.
            var itemTypes = EplRuntimeData.Assets.ItemLibrary.ItemData.Where(kvp => kvp.Value.Icon != null).Select(kvp => kvp.Key).OrderBy(x => (int)x).ToList();
            var objectTypes = EplRuntimeData.Assets.FurnitureLibrary.FurnitureData.Where(kvp => kvp.Value.Icon != null).Select(kvp => kvp.Key).OrderBy(x => (int)x).ToList();
            var needed = itemTypes.Count + objectTypes.Count;

            gridSize = sourceGridSize;
            // E.g. a source grid of 8 with 60 used cells and 10 needed: 64 − 60 = 4 is too few, so
            // it doubles to 16, where 256 − 60 = 196 is enough.
            while (gridSize * gridSize - usedCells.Count < needed && gridSize < MaxGridSize)
                gridSize *= 2;
            var freeCells = CollectFreeCells(usedCells);
            // Still short only when the grid hit MaxGridSize.
            if (freeCells.Count < needed && !capacityWarned)
            {
                capacityWarned = true;
                ModLogger.Warning($"Price tag atlas has room for {freeCells.Count} mod icons but {needed} are registered; the remainder will show no icon.");
            }

            if (!CreateAtlasTexture())
                return false;

            // The old atlas was destroyed in CreateAtlasTexture, so all fills and assignments
            // restart on the new one.
            itemCells.Clear();
            objectCells.Clear();
            filledCells.Clear();
            pendingCells.Clear();
            var next = 0;
            // Items claim cells before furniture, so furniture is the first to lose out when space
            // runs short.
            foreach (var itemType in itemTypes)
            {
                if (next >= freeCells.Count)
                    break;
                itemCells[itemType] = freeCells[next++];
            }
            foreach (var objectType in objectTypes)
            {
                if (next >= freeCells.Count)
                    break;
                objectCells[objectType] = freeCells[next++];
            }

            // The map is rewritten before the material switches to the new texture and grid size,
            // so both reflect the same layout.
            ApplyMap();
            material.SetTexture("_MainTex", atlas);
            material.SetFloat("_AtlasGridSize", gridSize);
            ModLogger.Info($"Price tag atlas extended to a {gridSize}x{gridSize} grid with {itemCells.Count} item and {objectCells.Count} furniture icon cells.");
            return true;
        }

        /// <summary>Free cells outside the remapped original layout: columns added by grid growth, or cells past the last used one.</summary>
        private List<int> CollectFreeCells(HashSet<int> usedCells)
        {
            // Inside the original columns, cells up to the last used one are skipped even when
            // unused. E.g. source grid 4, grid 8, highest used 10 → 18. Cell 17 (column 1) is
            // skipped, while cells 5 (column 5) and 19 (past 18) are free.
            var taken = new HashSet<int>(usedCells.Select(Remap));
            var lastUsed = usedCells.Count > 0 ? Remap(usedCells.Max()) : -1;
            var total = gridSize * gridSize;
            var freeCells = new List<int>();
            for (var i = 0; i < total; i++)
            {
                if (taken.Contains(i))
                    continue;
                if (i <= lastUsed && i % gridSize < sourceGridSize)
                    continue;
                freeCells.Add(i);
            }
            return freeCells;
        }

        private bool CreateAtlasTexture()
        {
            if (atlas)
                UnityEngine.Object.Destroy(atlas);
            // Square texture, e.g. a 16 grid of 128 px cells gives 2048 px.
            var texSize = gridSize * cellSize;
            atlas = new Texture2D(texSize, texSize, TextureFormat.RGBA32, true)
            {
                name = "EPL_PriceTagAtlas",
                filterMode = sourceAtlas.filterMode,
                wrapMode = sourceAtlas.wrapMode,
                anisoLevel = sourceAtlas.anisoLevel
            };
            // Uploads once and drops the CPU copy; every later write is a GPU CopyTexture.
            atlas.Apply(updateMipmaps: false, makeNoLongerReadable: true);
            var width = sourceAtlas.width;
            // Each mip level of the source is made by blitting into a temporary of that size. It
            // is copied to the top-left of the matching atlas mip, since texture y starts at the
            // bottom. E.g. texSize 2048, source 1024, mip 1 → 512 px placed at y = 1024 − 512 =
            // 512.
            for (var mip = 0; mip < atlas.mipmapCount; mip++)
            {
                var mipSize = width >> mip;
                // The atlas has more mips than the source has pixels for; those last levels are
                // left uncopied.
                if (mipSize <= 0)
                    break;
                var temp = GetTemporary(mipSize, mipSize);
                Graphics.Blit(sourceAtlas, temp);
                Graphics.CopyTexture(temp, 0, 0, 0, 0, mipSize, mipSize, atlas, 0, mip, 0, (texSize >> mip) - mipSize);
                RenderTexture.ReleaseTemporary(temp);
            }
            return true;
        }

        private void ApplyMap()
        {
            var snapshot = pristine;
            // RemapOrNone keeps negative entries, which mark absent glyphs, as they are.
            map.digitIndex = snapshot.DigitIndex.Select(RemapOrNone).ToArray();
            map.periodIndex = RemapOrNone(snapshot.PeriodIndex);
            map.commaIndex = RemapOrNone(snapshot.CommaIndex);
            map.minusIndex = RemapOrNone(snapshot.MinusIndex);
            map.spaceIndex = RemapOrNone(snapshot.SpaceIndex);
            map.dollarIndex = RemapOrNone(snapshot.DollarIndex);
            map.euroIndex = RemapOrNone(snapshot.EuroIndex);
            map.yenIndex = RemapOrNone(snapshot.YenIndex);
            map.poundIndex = RemapOrNone(snapshot.PoundIndex);
            map.centIndex = RemapOrNone(snapshot.CentIndex);
            map.pIndex = RemapOrNone(snapshot.PIndex);
            map.rIndex = RemapOrNone(snapshot.RIndex);
            map.mIndex = RemapOrNone(snapshot.MIndex);
            map.sIndex = RemapOrNone(snapshot.SIndex);
            map.eIndex = RemapOrNone(snapshot.EIndex);
            map.nIndex = RemapOrNone(snapshot.NIndex);
            map.barcodeIndex = RemapOrNone(snapshot.BarcodeIndex);
            map.priceZeroIndex = RemapOrNone(snapshot.PriceZeroIndex);

            // New cells default to an advance of 1; original advances move to their remapped
            // cells.
            var cellAdvance = Enumerable.Repeat(1f, gridSize * gridSize).ToArray();
            for (var i = 0; i < snapshot.CellAdvance.Length; i++)
            {
                var cell = Remap(i);
                if (cell < cellAdvance.Length)
                    cellAdvance[cell] = snapshot.CellAdvance[i];
            }
            map.cellAdvance = cellAdvance;
            // Mod types are appended after the original entries, whose cells are remapped, so the
            // type and cell arrays stay index-aligned.
            map.itemTypeValues = snapshot.ItemTypeValues.Concat(itemCells.Keys.Select(x => (int)x)).ToArray();
            map.itemCellIndices = snapshot.ItemCellIndices.Select(RemapOrNone).Concat(itemCells.Values).ToArray();
            map.objectTypeValues = snapshot.ObjectTypeValues.Concat(objectCells.Keys.Select(x => (int)x)).ToArray();
            map.objectCellIndices = snapshot.ObjectCellIndices.Select(RemapOrNone).Concat(objectCells.Values).ToArray();
            // The caches are reset along with the arrays that were just replaced.
            map.m_ItemCache = null;
            map.m_ObjectCache = null;
        }

        private void RequestFill(int cell, StreamingAsset<Sprite> icon)
        {
            // Either already drawn or already loading: nothing to do.
            if (filledCells.Contains(cell) || !pendingCells.Add(cell))
                return;
            // The atlas is captured so that a load finishing after a rebuild is discarded, because
            // its cell number belongs to the old layout.
            var targetAtlas = atlas;
            icon.GetAsync(obj =>
            {
                // Pending is cleared even on failure, so a later EnsureIcon can retry the load.
                pendingCells.Remove(cell);
                if (!(obj is Sprite sprite) || !sprite || !targetAtlas || targetAtlas != atlas)
                    return;
                BlitIntoCell(sprite, cell);
                filledCells.Add(cell);
            });
        }

        private void BlitIntoCell(Sprite sprite, int cell)
        {
            var source = sprite.texture;
            var rect = sprite.textureRect;
            if (!source || rect.width <= 0 || rect.height <= 0)
                return;
            // Scale and offset pick the sprite's rect out of a shared texture in UV space.
            var scaleUv = new Vector2(rect.width / source.width, rect.height / source.height);
            var offsetUv = new Vector2(rect.x / source.width, rect.y / source.height);
            // Fit with aspect kept, e.g. a 200×100 rect in 128 px cells → 128×64.
            var fitWidth = rect.width >= rect.height ? cellSize : Mathf.Max(1, Mathf.RoundToInt(cellSize * rect.width / rect.height));
            var fitHeight = rect.height >= rect.width ? cellSize : Mathf.Max(1, Mathf.RoundToInt(cellSize * rect.height / rect.width));
            var fitted = GetTemporary(fitWidth, fitHeight);
            Graphics.Blit(source, fitted, scaleUv, offsetUv);
            // Cleared to transparent, then the fitted icon is centred, e.g. 128×64 lands at (0,
            // 32).
            var marked = GetTemporary(cellSize, cellSize);
            // The active target is restored so GL.Clear does not disturb other rendering.
            var previousTarget = RenderTexture.active;
            RenderTexture.active = marked;
            GL.Clear(true, true, Color.clear);
            RenderTexture.active = previousTarget;
            Graphics.CopyTexture(fitted, 0, 0, 0, 0, fitWidth, fitHeight, marked, 0, 0, (cellSize - fitWidth) / 2, (cellSize - fitHeight) / 2);
            RenderTexture.ReleaseTemporary(fitted);
            var texSize = gridSize * cellSize;
            // Cells count from the top row, e.g. cell 9, grid 8, 128 px in 1024: x = 128, y = 1024
            // − 2·128 = 768.
            var x = (cell % gridSize) * cellSize;
            var y = texSize - (cell / gridSize + 1) * cellSize;
            var level = marked;
            // Each level halves the previous one by blit; the position is shifted by the mip too.
            for (var mip = 0; mip < atlas.mipmapCount; mip++)
            {
                var mipSize = cellSize >> mip;
                if (mipSize <= 0)
                    break;
                if (mip > 0)
                {
                    var next = GetTemporary(mipSize, mipSize);
                    Graphics.Blit(level, next);
                    RenderTexture.ReleaseTemporary(level);
                    level = next;
                }
                Graphics.CopyTexture(level, 0, 0, 0, 0, mipSize, mipSize, atlas, 0, mip, x >> mip, y >> mip);
            }
            // Releases the last level, which is either marked or the last downsampled temporary.
            RenderTexture.ReleaseTemporary(level);
        }

        private RenderTexture GetTemporary(int width, int height)
        {
            // Temporaries share the atlas format and sRGB flag, as CopyTexture into the atlas
            // requires compatible formats.
            var temporary = RenderTexture.GetTemporary(new RenderTextureDescriptor(width, height, atlas.graphicsFormat, 0)
            {
                useMipMap = false,
                sRGB = GraphicsFormatUtility.IsSRGBFormat(atlas.graphicsFormat)
            });
            // Bilinear filtering is set so the downscaling blits filter instead of point-sampling.
            temporary.filterMode = FilterMode.Bilinear;
            return temporary;
        }

        /// <summary>
        /// Keeps row and column on the wider grid, e.g. source 8, grid 16: index 10 (row 1, column
        /// 2) → 1·16 + 2 = 18.
        /// </summary>
        private int Remap(int index) => index / sourceGridSize * gridSize + index % sourceGridSize;

        private int RemapOrNone(int index) => index < 0 ? index : Remap(index);

        /// <summary>Original map, captured once, so repeated growth restarts from the shipped layout instead of compounding.</summary>
        private class AtlasMapSnapshot
        {
            /// <summary>
            /// Arrays are cloned in Capture, so the snapshot does not share arrays with the map.
            /// </summary>
            public int[] DigitIndex = Array.Empty<int>();
            public int PeriodIndex, CommaIndex, MinusIndex, SpaceIndex;
            public int DollarIndex, EuroIndex, YenIndex, PoundIndex, CentIndex;
            public int PIndex, RIndex, MIndex, SIndex, EIndex, NIndex;
            public int BarcodeIndex, PriceZeroIndex;
            public float[] CellAdvance = Array.Empty<float>();
            public int[] ItemTypeValues = Array.Empty<int>();
            public int[] ItemCellIndices = Array.Empty<int>();
            public int[] ObjectTypeValues = Array.Empty<int>();
            public int[] ObjectCellIndices = Array.Empty<int>();

            /// <summary>
            /// Null map arrays are stored as empty, so ApplyMap and UsedCells need no null checks.
            /// </summary>
            public static AtlasMapSnapshot Capture(PriceTagAtlasMap map)
            {
                return new AtlasMapSnapshot
                {
                    DigitIndex = (int[])(map.digitIndex ?? Array.Empty<int>()).Clone(),
                    PeriodIndex = map.periodIndex,
                    CommaIndex = map.commaIndex,
                    MinusIndex = map.minusIndex,
                    SpaceIndex = map.spaceIndex,
                    DollarIndex = map.dollarIndex,
                    EuroIndex = map.euroIndex,
                    YenIndex = map.yenIndex,
                    PoundIndex = map.poundIndex,
                    CentIndex = map.centIndex,
                    PIndex = map.pIndex,
                    RIndex = map.rIndex,
                    MIndex = map.mIndex,
                    SIndex = map.sIndex,
                    EIndex = map.eIndex,
                    NIndex = map.nIndex,
                    BarcodeIndex = map.barcodeIndex,
                    PriceZeroIndex = map.priceZeroIndex,
                    CellAdvance = (float[])(map.cellAdvance ?? Array.Empty<float>()).Clone(),
                    ItemTypeValues = (int[])(map.itemTypeValues ?? Array.Empty<int>()).Clone(),
                    ItemCellIndices = (int[])(map.itemCellIndices ?? Array.Empty<int>()).Clone(),
                    ObjectTypeValues = (int[])(map.objectTypeValues ?? Array.Empty<int>()).Clone(),
                    ObjectCellIndices = (int[])(map.objectCellIndices ?? Array.Empty<int>()).Clone()
                };
            }

            /// <summary>
            /// Counts glyph and icon cells; negative entries mean none and are dropped. CellAdvance
            /// entries do not mark a cell as used.
            /// </summary>
            public HashSet<int> UsedCells()
            {
                IEnumerable<int> fixedCells = new[]
                {
                    PeriodIndex, CommaIndex, MinusIndex, SpaceIndex, DollarIndex, EuroIndex, YenIndex, PoundIndex, CentIndex,
                    PIndex, RIndex, MIndex, SIndex, EIndex, NIndex, BarcodeIndex, PriceZeroIndex
                };
                return new HashSet<int>(DigitIndex.Concat(fixedCells).Concat(ItemCellIndices).Concat(ObjectCellIndices).Where(x => x >= 0));
            }
        }
    }
}
