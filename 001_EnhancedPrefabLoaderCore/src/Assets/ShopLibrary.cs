using EnhancedPrefabLoader.API.Assets;
using EnhancedPrefabLoader.Core.Models.Runtime;
using System.Collections.Generic;

namespace EnhancedPrefabLoader.Core.Assets
{
    internal class ShopLibrary : IShopLibrary
    {
        /// <summary>
        /// Keyed by phone app id.
        /// </summary>
        internal Dictionary<string, CustomShopData> CustomShops { get; set; } = [];
        /// <summary>
        /// The shop each item type was first linked to.
        /// </summary>
        internal Dictionary<EItemType, CustomShopData> ItemShopLookup { get; set; } = [];
    }
}
