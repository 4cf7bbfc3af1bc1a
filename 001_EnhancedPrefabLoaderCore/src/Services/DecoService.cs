/*
 * Lets callers change the level requirement and price of decoration objects registered in the
 * shared runtime library. Each setter looks the object up by type, throws ArgumentException if it
 * is not registered, and writes the value straight into its base purchase data.
 */
using System;
using EnhancedPrefabLoader.API.Services;
using EnhancedPrefabLoader.Core.Models.Runtime;

namespace EnhancedPrefabLoader.Core.Services;

internal class DecoService : IDecoService
{
	public void SetLevelRequirement(EDecoObject decoObject, int level)
	{
		if (!EplRuntimeData.Assets.DecoLibrary.DecoObjectData.TryGetValue(decoObject, out ModDecoData decoData))
		{
			throw new ArgumentException($"{decoObject} is not a registered decoration object.");
		}
		decoData.BasePurchaseData.levelRequirement = level;
	}

	public void SetPrice(EDecoObject decoObject, float price)
	{
		if (!EplRuntimeData.Assets.DecoLibrary.DecoObjectData.TryGetValue(decoObject, out ModDecoData decoData))
		{
			throw new ArgumentException($"{decoObject} is not a registered decoration object.");
		}
		decoData.BasePurchaseData.price = price;
	}
}
