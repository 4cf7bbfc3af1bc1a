/*
 * Model of a bundle's JSON descriptor, read with Newtonsoft.Json. Each list setter turns a null,
 * such as an explicit JSON null, into an empty list, so callers can enumerate without null checks.
 * Furniture, Deco and MeshNames are rebuilt from Prefabs and Items on every read and return new
 * collections, so changing them does not change the descriptor.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace EnhancedPrefabLoader.Shared.Models
{
    public class BundleDescriptor
    {
        private List<string> assemblies = new();
        private List<CustomShopInfo> customShops = new();
        private List<ItemInfo> items = new();
        private List<PrefabInfo> prefabs = new();
        private List<CardExpansionInfo> cardExpansions = new();
        public string BundleId { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public bool ItemPricesSuppliedByApi { get; set; } = false;
        public List<string> Assemblies
        {
            get => assemblies;
            set => assemblies = value ?? new List<string>();
        }
        public List<CustomShopInfo> CustomShops
        {
            get => customShops;
            set => customShops = value ?? new List<CustomShopInfo>();
        }
        public List<ItemInfo> Items
        {
            get => items;
            set => items = value ?? new List<ItemInfo>();
        }
        public List<PrefabInfo> Prefabs
        {
            get => prefabs;
            set => prefabs = value ?? new List<PrefabInfo>();
        }
        public List<CardExpansionInfo> CardExpansions
        {
            get => cardExpansions;
            set => cardExpansions = value ?? new List<CardExpansionInfo>();
        }

        public List<PrefabInfo> Furniture => Prefabs.Where(p => p.AddItemToFurnitureShop).ToList();
        /// <summary>
        /// A prefab appears once even if it sets several deco flags.
        /// </summary>
        public List<PrefabInfo> Deco => Prefabs.Where(p => p.IsDecoObject || p.IsDecoFloorTexture || p.IsDecoCeilingTexture || p.IsDecoWallTexture).ToList();
        /// <summary>
        /// Blank mesh names are skipped and duplicates collapse: Mesh values "a", "a" and "" give
        /// {"a"}.
        /// </summary>
        public HashSet<string> MeshNames => Items.Where(i => !string.IsNullOrWhiteSpace(i.Mesh)).Select(i => i.Mesh).ToHashSet();
    }
}
