using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using EnhancedPrefabLoader.Core.Cards;
using EnhancedPrefabLoader.Core.Extensions;
using HarmonyLib;
using UnityEngine.UI;

namespace EnhancedPrefabLoader.Core.Patches
{
    // Patches for the ItemPriceGraphScreen class to support EPL card item types
    [HarmonyPatch(typeof(ItemPriceGraphScreen))]
    internal class ItemPriceGraphScreenPatches
    {
        // iL hacks
        // Patch the ItemPriceGraphScreen show card price chart method to support generating cards from more collection pack types
        [HarmonyPatch(nameof(ItemPriceGraphScreen.ShowCardPriceChart))]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> ShowCardPriceChartTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            // Build MethodInfo and FieldInfo objects for patching the instructions we want to add or remove
            ConstructorInfo cardDataCtor = AccessTools.Constructor(typeof(CardData), Type.EmptyTypes);
            MethodInfo getMonsterData = AccessTools.Method(typeof(InventoryBase), nameof(InventoryBase.GetMonsterData));
            FieldInfo monsterTypeField = AccessTools.Field(typeof(CardData), nameof(CardData.monsterType));
            FieldInfo cardGradeField = AccessTools.Field(typeof(CardData), nameof(CardData.cardGrade));
            MethodInfo eplAssetsGetter = AccessTools.PropertyGetter(typeof(EplRuntimeData), nameof(EplRuntimeData.Assets));
            MethodInfo cardExpansionLibraryGetter = AccessTools.PropertyGetter(typeof(Assets.EplAssets), nameof(Assets.EplAssets.CardExpansionLibrary));
            MethodInfo getMonsterDataWithCardData = AccessTools.Method(typeof(Assets.CardExpansionLibrary), nameof(Assets.CardExpansionLibrary.GetMonsterData), new[] { typeof(CardData) });
            MethodInfo cardDataFactoryCreate = AccessTools.Method(typeof(CardDataFactory), nameof(CardDataFactory.Create));

            // Convert to a list instead of enumerable to allow indexing
            List<CodeInstruction> codeInstructions = instructions.ToList();
            // Anchors on the first parameterless CardData constructor. Everything from it through
            // the following cardGrade store is replaced.
            CodeMatcher codeMatcher = new CodeMatcher(codeInstructions).MatchForward(false, new CodeMatch(OpCodes.Newobj, cardDataCtor));
            if (!codeMatcher.IsValid)
            {
                ModLogger.Error("[ItemPriceGraphScreenPatches.ShowCardPriceChartTranspiler]: Failed to find CardData ctor anchor, leaving ShowCardPriceChart unpatched");
                return codeInstructions;
            }

            int cardCtorIndex = codeMatcher.Pos;
            codeMatcher.MatchForward(false, new CodeMatch(OpCodes.Stfld, cardGradeField));
            if (!codeMatcher.IsValid)
            {
                ModLogger.Error("[ItemPriceGraphScreenPatches.ShowCardPriceChartTranspiler]: Failed to find cardGrade anchor, leaving ShowCardPriceChart unpatched");
                return codeInstructions;
            }

            // The range is removed inclusively. Arguments 1-4 go to CardDataFactory.Create, and
            // the card lands in local 2, which the GetMonsterData match below relies on.
            int cardGradeIndex = codeMatcher.Pos;

            // Cut out instructions between the last two markers and insert replacement instructions
            codeMatcher.Start().Advance(cardCtorIndex).RemoveInstructions(cardGradeIndex - cardCtorIndex + 1).InsertAndAdvance(new CodeInstruction(OpCodes.Ldarg_1), new CodeInstruction(OpCodes.Ldarg_2), new CodeInstruction(OpCodes.Ldarg_3), new CodeInstruction(OpCodes.Ldarg, 4), new CodeInstruction(OpCodes.Call, cardDataFactoryCreate), new CodeInstruction(OpCodes.Stloc_2));

            // Find the new match location and replace the instructions to get the monster data with our own call
            codeMatcher.Start().MatchForward(false, new CodeMatch(OpCodes.Ldloc_2), new CodeMatch(OpCodes.Ldfld, monsterTypeField), new CodeMatch(OpCodes.Call, getMonsterData));
            // Matched after the rewrite, so it finds the local-2 load that follows the inserted
            // store.
            if (!codeMatcher.IsValid)
            {
                ModLogger.Error("[ItemPriceGraphScreenPatches.ShowCardPriceChartTranspiler]: Failed to find GetMonsterData anchor, leaving ShowCardPriceChart unpatched");
                return codeInstructions;
            }
            // Replaces the load, the monsterType read and the InventoryBase.GetMonsterData call
            // with EplRuntimeData.Assets.CardExpansionLibrary.GetMonsterData(card).
            codeMatcher.RemoveInstructions(3).InsertAndAdvance(new CodeInstruction(OpCodes.Call, eplAssetsGetter), new CodeInstruction(OpCodes.Callvirt, cardExpansionLibraryGetter), new CodeInstruction(OpCodes.Ldloc_2), new CodeInstruction(OpCodes.Callvirt, getMonsterDataWithCardData));

            return codeMatcher.InstructionEnumeration();
        }

        // iL hacks
        // Patch the ItemPriceGraphScreen show item price chart method to support loading item sprites with the ImageExtensions set sprite method
        [HarmonyPatch(nameof(ItemPriceGraphScreen.ShowItemPriceChart))]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> ShowItemPriceChartTranspiler(IEnumerable<CodeInstruction> codeInstructions)
        {
            // Build MethodInfo and FieldInfo objects for patching the instructions we want to replace
            FieldInfo itemImageField = AccessTools.Field(typeof(ItemPriceGraphScreen), "m_ItemImage");
            MethodInfo imageSetSprite = AccessTools.PropertySetter(typeof(Image), nameof(Image.sprite));
            MethodInfo imageExtensionsSetSprite = AccessTools.Method(typeof(ImageExtensions), nameof(ImageExtensions.SetSprite), new Type[] { typeof(Image), typeof(ItemData), typeof(EItemType) });

            // Advance(2) lands on the inner ldfld. That field read and the sprite setter are
            // removed, leaving the image and local 2 on the stack for SetSprite(image, itemData,
            // argument 1).
            CodeMatcher codeMatcher = new CodeMatcher(codeInstructions).MatchForward(false, new CodeMatch(OpCodes.Ldfld, itemImageField), new CodeMatch(OpCodes.Ldloc_2), new CodeMatch(OpCodes.Ldfld), new CodeMatch(OpCodes.Callvirt, imageSetSprite));
            if (codeMatcher.IsValid)
                codeMatcher.Advance(2).RemoveInstructions(2).InsertAndAdvance(new CodeInstruction(OpCodes.Ldarg_1), new CodeInstruction(OpCodes.Call, imageExtensionsSetSprite));
            else
                ModLogger.Error("[ItemPriceGraphScreenPatches.ShowItemPriceChartTranspiler]: Failed to find item image sprite anchor, EPL item sprites will not show on the price graph");

            // Without a match the sequence is returned unchanged.
            return codeMatcher.InstructionEnumeration();
        }
    }
}
