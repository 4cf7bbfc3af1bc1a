/*
 * Groups one instance of each asset library with the bundle registry and exposes the libraries to
 * the API through interface properties.
 */
using EnhancedPrefabLoader.API.Assets;
using EnhancedPrefabLoader.Core.Registry;

namespace EnhancedPrefabLoader.Core.Assets
{
    internal class EplAssets : IEplAssets
    {
        /// <summary>
        /// Every library starts empty, and only the bundle registry is supplied by the caller.
        /// </summary>
        public EplAssets(BundleRegistry bundleRegistry)
        {
            CardExpansionLibrary = new();
            DecoLibrary = new DecoLibrary();
            FurnitureLibrary = new();
            ItemLibrary = new();
            ShopLibrary = new();
            LookupLibrary = new();
            BundleRegistry = bundleRegistry;
        }
        internal CardExpansionLibrary CardExpansionLibrary { get; set; }
        internal DecoLibrary DecoLibrary { get; set; }
        internal FurnitureLibrary FurnitureLibrary { get; set; }
        internal ItemLibrary ItemLibrary { get; set; }
        internal ShopLibrary ShopLibrary { get; set; }
        internal LookupLibrary LookupLibrary { get; set; }
        internal BundleRegistry BundleRegistry { get; set; }
        /// <summary>
        /// The public interface properties return the same instances as the internal properties, so
        /// anything added through the internal ones is visible through the API.
        /// </summary>
        public ICardExpansionLibrary CardExpansions => CardExpansionLibrary;
        public IFurnitureLibrary Furniture => FurnitureLibrary;
        public IItemLibrary Items => ItemLibrary;
        public IDecoLibrary Deco => DecoLibrary;
        public IShopLibrary Shops => ShopLibrary;
    }
}
