using EnhancedPrefabLoader.Core.Models.Runtime;
using System.Collections.Generic;
using System.Linq;

namespace EnhancedPrefabLoader.Core.Assets
{
    internal class LookupLibrary
    {
        /// <summary>
        /// Pack generation data per mod pack item.
        /// </summary>
        internal Dictionary<EItemType, CardGenerationData> GenerationDataLookup { get; set; } = [];
        internal Dictionary<ECollectionPackType, ECardExpansionType> ExpansionLookup { get; set; } = [];
        /// <summary>
        /// The pack items of each expansion.
        /// </summary>
        internal Dictionary<ECardExpansionType, List<EItemType>> ExpansionItemLookup { get; set; } = [];
        /// <summary>
        /// Every restock entry built for an item type, one per box size.
        /// </summary>
        internal Dictionary<EItemType, List<RestockData>> RestockDataLookup { get; set; } = [];
        /// <summary>
        /// The pack item each card box opens into.
        /// </summary>
        internal Dictionary<EItemType, EItemType> SpawnPackLookup { get; set; } = [];

        /// <summary>
        /// The pack items of GenerationDataLookup in ascending order. Rebuilt on read when the
        /// lookup has been replaced or its count has changed since the last build.
        /// </summary>
        internal IReadOnlyList<EItemType> SortedPackTypes
        {
            get
            {
                if (sortedPackTypes == null || sortedPackTypesSource != GenerationDataLookup || sortedPackTypes.Count != GenerationDataLookup.Count)
                {
                    sortedPackTypes = [.. GenerationDataLookup.Keys.OrderBy(itemType => itemType)];
                    sortedPackTypesSource = GenerationDataLookup;
                }
                return sortedPackTypes;
            }
        }

        private List<EItemType> sortedPackTypes;
        private Dictionary<EItemType, CardGenerationData> sortedPackTypesSource;
    }
}
