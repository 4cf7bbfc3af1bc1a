using System;
using EnhancedPrefabLoader.API.Services;
using EnhancedPrefabLoader.Core.Models.Runtime;

namespace EnhancedPrefabLoader.Core.Services;

/// <summary>
/// Writes directly into a registered furniture object's base purchase data. Unregistered objects
/// throw ArgumentException, and level and price are not range-checked.
/// </summary>
internal class FurnitureService : IFurnitureService
{
	public void SetLevelRequirement(EObjectType objectType, int level)
	{
		if (!EplRuntimeData.Assets.FurnitureLibrary.FurnitureData.TryGetValue(objectType, out ModFurniturePurchaseData furnitureData))
		{
			throw new ArgumentException($"{objectType} is not a registered furniture object.");
		}
		furnitureData.BaseFurniturePurchaseData.levelRequirement = level;
	}

	public void SetPrice(EObjectType objectType, float price)
	{
		if (!EplRuntimeData.Assets.FurnitureLibrary.FurnitureData.TryGetValue(objectType, out ModFurniturePurchaseData furnitureData))
		{
			throw new ArgumentException($"{objectType} is not a registered furniture object.");
		}
		furnitureData.BaseFurniturePurchaseData.price = price;
	}
}
