/*
 * Reworks restock price setup and card market price generation. The Init transpiler swaps the
 * game's item cost and market price calculations for ItemService.GenerateItemCost and
 * GenerateItemMarketPrice. The Init postfix generates market prices for library expansions that
 * have save data, and the GenerateCardMarketPrice prefix fills unset prices for those expansions.
 * After Awake, the loader's restock manager event is fired.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace EnhancedPrefabLoader.Core.Patches
{
    [HarmonyPatch(typeof(RestockManager))]
    internal class RestockManagerPatches
    {
        #region Methods

        [HarmonyPatch(nameof(RestockManager.Init))]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> InitTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            var getServicesInstance = AccessTools.PropertyGetter(typeof(EplRuntimeData), nameof(EplRuntimeData.Services));
            var getItemService = AccessTools.PropertyGetter(typeof(Services.EplServices), nameof(Services.EplServices.ItemService));

            var generateItemCost = AccessTools.Method(typeof(Services.ItemService), nameof(Services.ItemService.GenerateItemCost), [typeof(int)]);
            var generateItemMarketPrice = AccessTools.Method(typeof(Services.ItemService), nameof(Services.ItemService.GenerateItemMarketPrice), [typeof(int), typeof(float)]);

            var baseCostField = AccessTools.Field(typeof(ItemData), nameof(ItemData.baseCost));

            List<CodeInstruction> originalInstructions = [.. instructions];

            // The float accessor and the cost list field are located in the original IL by name,
            // and both are reused in the new instructions.
            var getItemBoostMethod = originalInstructions.FirstOrDefault(c =>
                c.opcode == OpCodes.Call
                && c.operand is MethodInfo method
                && method.Name == "InvokeGet_Item"
                && method.ReturnType == typeof(float))?.operand as MethodInfo;
            var costPriceListField = originalInstructions.FirstOrDefault(c =>
                c.opcode == OpCodes.Ldsfld
                && c.operand is FieldInfo fieldInfo
                && fieldInfo.Name == "m_GeneratedCostPriceList")?.operand as FieldInfo;

            // Every anchor is checked before any edit, so on any failure Init keeps its original
            // IL and nothing is partly rewritten.
            if(getItemBoostMethod is null || costPriceListField is null)
            {
                ModLogger.Error("[RestockManagerPatches.InitTranspiler]: Failed to find weaved accessor anchors, leaving Init unpatched");
                return originalInstructions;
            }

            var matcher = new CodeMatcher(originalInstructions);

            matcher.MatchForward(false, new CodeMatch(OpCodes.Ldfld, baseCostField));

            if (!matcher.IsValid)
            {
                ModLogger.Error("[RestockManagerPatches.InitTranspiler]: Failed to find baseCost anchor");
                return originalInstructions;
            }

            // The cost block is taken to start six instructions before the baseCost read. For
            // example, a read at index 40 puts the start at 34.
            var costPriceBlockStart = matcher.Pos - 6;

            matcher.MatchForward(false, new CodeMatch(OpCodes.Ldstr, "CPlayerData.m_GeneratedCostPriceList"));

            if (!matcher.IsValid)
            {
                ModLogger.Error("[RestockManagerPatches.InitTranspiler]: Failed to find cost Ldstr anchor");
                return originalInstructions;
            }

            var costPriceKeyPos = matcher.Pos;
            // The cost key load and the instruction after it are kept, and the later removal
            // starts just past them.
            var costPriceConditionEnd = costPriceKeyPos + 2;

            matcher.MatchForward(false,
                new CodeMatch(c =>
                    c.opcode == OpCodes.Ldsfld
                    && c.operand is FieldInfo fieldInfo
                    && fieldInfo.Name == "m_GeneratedMarketPriceList"),
                new CodeMatch(OpCodes.Ldloc_1),
                new CodeMatch(c =>
                    c.opcode == OpCodes.Ldsfld
                    && c.operand is FieldInfo fieldInfo
                    && fieldInfo.Name == "m_GeneratedCostPriceList"));

            if (!matcher.IsValid)
            {
                ModLogger.Error("[RestockManagerPatches.InitTranspiler]: Failed to find default market frame anchor");
                return originalInstructions;
            }

            var marketPriceBlockStart = matcher.Pos;
            // The market list load and ldloc.1 stay as target and index. Replacement starts at the
            // cost list load two instructions later.
            var marketPriceFrameStart = marketPriceBlockStart + 2;

            matcher.MatchForward(false, new CodeMatch(OpCodes.Ldstr, "CPlayerData.m_GeneratedMarketPriceList"));

            if (!matcher.IsValid)
            {
                ModLogger.Error("[RestockManagerPatches.InitTranspiler]: Failed to find market Ldstr anchor");
                return originalInstructions;
            }

            var marketPriceKeyPos = matcher.Pos;

            // Edits run from the last position to the first: market, then the gap, then cost. Each
            // removal or insertion shifts every later index, so this order keeps the saved
            // positions valid. The market value becomes GenerateItemMarketPrice with local 1 and a
            // float that the located accessor reads from the cost list, local 1 and the cost list
            // key string. The market key load and everything after it are kept.
            matcher.Start().Advance(marketPriceFrameStart)
                .RemoveInstructions(marketPriceKeyPos - marketPriceFrameStart)
                .InsertAndAdvance(
                    new CodeInstruction(OpCodes.Call, getServicesInstance),
                    new CodeInstruction(OpCodes.Callvirt, getItemService),
                    new CodeInstruction(OpCodes.Ldloc_1),
                    new CodeInstruction(OpCodes.Ldsfld, costPriceListField),
                    new CodeInstruction(OpCodes.Ldloc_1),
                    new CodeInstruction(OpCodes.Ldstr, "CPlayerData.m_GeneratedCostPriceList"),
                    new CodeInstruction(OpCodes.Call, getItemBoostMethod),
                    new CodeInstruction(OpCodes.Callvirt, generateItemMarketPrice)
                );

            // Removes the instructions between the retained cost key pair and the market block.
            matcher.Start().Advance(costPriceConditionEnd)
                .RemoveInstructions(marketPriceBlockStart - costPriceConditionEnd);

            // The cost value becomes ItemService.GenerateItemCost(local 1), followed by the
            // retained cost key load.
            matcher.Start().Advance(costPriceBlockStart)
                .RemoveInstructions(costPriceKeyPos - costPriceBlockStart)
                .InsertAndAdvance(
                    new CodeInstruction(OpCodes.Call, getServicesInstance),
                    new CodeInstruction(OpCodes.Callvirt, getItemService),
                    new CodeInstruction(OpCodes.Ldloc_1),
                    new CodeInstruction(OpCodes.Callvirt, generateItemCost)
                );

            return matcher.InstructionEnumeration();
        }

        [HarmonyPatch(nameof(RestockManager.Init))]
        [HarmonyPostfix]
        private static void InitPostfix(RestockManager __instance)
        {
            foreach (var expansion in EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.Keys)
            {
                // Expansions without stored save data get no generated prices here.
                if (EplRuntimeData.Services.SaveDataManager.TryGetSaveData<ECardExpansionType, Models.SaveData.CardExpansionSaveData>(expansion, out var _))
                {
                    __instance.GenerateCardMarketPrice(expansion);
                }
            }
        }

        [HarmonyPatch(nameof(RestockManager.Awake))]
        [HarmonyPostfix]
        private static void AwakePostfix()
        {
            EplRuntimeData.Events.FireOnRestockManagerAwake();
        }

        [HarmonyPatch(nameof(RestockManager.GenerateCardMarketPrice))]
        [HarmonyPrefix]
        private static bool GenerateCardMarketPricePrefix(ECardExpansionType expansionType)
        {
            if (!EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.TryGetValue(expansionType, out var expansionData))
            {
                return true;
            }

            // Cards are ordered by MonsterType, and a card's position in that order gives its save
            // index.
            var cards = expansionData.Cards.Values.OrderBy(data => data.MonsterData.MonsterType).ToList();

            for (var i = 0; i < cards.Count; i++)
            {
                // With random foils each card takes two slots. For example, the third card (i = 2)
                // uses 4 for its normal price and 5 for its foil price.
                var saveIndex = expansionData.HasRandomFoils ? i * 2 : i;

                // A price of zero is treated as unset, so existing prices are never regenerated.
                if (CPlayerData.GetCardMarketPrice(saveIndex, expansionType) == 0)
                {
                    var marketPrice = EplRuntimeData.Services.CardExpansionService.GenerateCardMarketPrice(expansionType, cards[i].MonsterData.MonsterType, cards[i].IsFoil);
                    CPlayerData.SetCardGeneratedMarketPrice(saveIndex, expansionType, false, marketPrice);
                }

                if (expansionData.HasRandomFoils)
                {
                    if (CPlayerData.GetCardMarketPrice(saveIndex + 1, expansionType) == 0)
                    {
                        // The odd slot always gets a foil price, regardless of the card's IsFoil
                        // flag.
                        var marketPrice = EplRuntimeData.Services.CardExpansionService.GenerateCardMarketPrice(expansionType, cards[i].MonsterData.MonsterType, true);
                        CPlayerData.SetCardGeneratedMarketPrice(saveIndex + 1, expansionType, false, marketPrice);
                    }
                }
            }

            // Library expansions skip the game's own generation.
            return false;
        }

        #endregion Methods
    }
}
