using EnhancedPrefabLoader.API.Assets;
using EnhancedPrefabLoader.API.Behaviors;
using EnhancedPrefabLoader.Core.Models.Runtime;
using System.Collections.Generic;

namespace EnhancedPrefabLoader.Core.Assets
{
    internal class ItemLibrary : IItemLibrary
    {
        internal Dictionary<EItemType, ModItemData> ItemData { get; set; } = [];
        internal Dictionary<EItemType, ItemMeshData> ItemMeshData { get; set; } = [];
        /// <summary>
        /// In registration order. Entry i stands at game restock index (base restock count + i),
        /// so entries are only ever appended.
        /// </summary>
        internal List<ModRestockData> RestockEntries { get; set; } = [];
        /// <summary>
        /// Bulk boxes per expansion with the value a bulk lot must exceed, in registration order.
        /// </summary>
        internal Dictionary<ECardExpansionType, List<(int MinValue, EItemType ItemType)>> BulkBoxes { get; set; } = [];
        /// <summary>
        /// Item price generators set through the API, keyed by bundle id.
        /// </summary>
        internal Dictionary<string, IItemPriceGenerator> ItemPriceGenerators { get; set; } = [];
        internal List<EItemType> SprayCanList { get; set; } = [];
    }
}
