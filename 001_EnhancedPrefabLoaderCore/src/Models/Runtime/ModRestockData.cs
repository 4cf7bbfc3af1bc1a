using EnhancedPrefabLoader.Shared.Enums;

namespace EnhancedPrefabLoader.Core.Models.Runtime;

/// <summary>
/// One restock entry (one box size of a mod item), with the shop lists it joins and the phone shop
/// it is sold in. An empty PhoneAppId means the base shop.
/// </summary>
internal class ModRestockData
{
    internal ItemFlags ItemFlags { get; set; }
    internal string PhoneAppId { get; set; }
    internal RestockData RestockData { get; set; }
}
