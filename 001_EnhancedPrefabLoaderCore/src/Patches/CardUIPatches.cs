using System.Collections.Generic;
using System.Reflection.Emit;
using EnhancedPrefabLoader.API.Extensions;
using EnhancedPrefabLoader.Core.Assets;
using EnhancedPrefabLoader.Core.Extensions;
using HarmonyLib;

namespace EnhancedPrefabLoader.Core.Patches
{
    /// <summary>
    /// Patches CardUI to read monster data from the EPL library
    /// </summary>
    [HarmonyPatch(typeof(CardUI))]
    class CardUIPatches
    {
        /// <summary>
        /// Rewrites the monster lookup performed by CardUI.SetCardUI so it resolves through the
        /// EPL card expansion library instead of InventoryBase.GetMonsterData
        /// </summary>
        [HarmonyPatch("SetCardUI")]
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, ILGenerator il)
        {
            System.Reflection.MethodInfo inventoryGetMonsterData = AccessTools.Method(typeof(InventoryBase), nameof(InventoryBase.GetMonsterData));
            System.Reflection.FieldInfo monsterTypeField = AccessTools.Field(typeof(CardData), nameof(CardData.monsterType));
            System.Reflection.MethodInfo eplAssetsGetter = AccessTools.PropertyGetter(typeof(EplRuntimeData), nameof(EplRuntimeData.Assets));
            System.Reflection.MethodInfo cardExpansionLibraryGetter = AccessTools.PropertyGetter(typeof(EplAssets), nameof(EplAssets.CardExpansionLibrary));
            System.Reflection.MethodInfo getMonsterDataMethod = AccessTools.Method(typeof(CardExpansionLibrary), nameof(CardExpansionLibrary.GetMonsterData), new[] { typeof(CardData) });
            // Holds the CardData while the library instance is pushed beneath it, because
            // GetMonsterData is an instance call.
            LocalBuilder localCardData = il.DeclareLocal(typeof(CardData));

            CodeMatcher matcher = new CodeMatcher(instructions)
                .MatchForward(false,
                    new CodeMatch(OpCodes.Ldarg_1),
                    new CodeMatch(OpCodes.Ldfld, monsterTypeField),
                    new CodeMatch(OpCodes.Call, inventoryGetMonsterData));

            if (matcher.IsValid)
            {
                // Advance(1) lands on ldfld monsterType. Removing it leaves the CardData itself on
                // the stack for the library lookup.
                matcher.Advance(1)
                       .RemoveInstruction() //cardData: matches the object on top of the stack
                       .InsertAndAdvance(
                           new CodeInstruction(OpCodes.Stloc_S, localCardData),
                           new CodeInstruction(OpCodes.Call, eplAssetsGetter),
                           new CodeInstruction(OpCodes.Callvirt, cardExpansionLibraryGetter),
                           new CodeInstruction(OpCodes.Ldloc_S, localCardData),
                           new CodeInstruction(OpCodes.Callvirt, getMonsterDataMethod))
                       .RemoveInstruction(); //Call InventoryBase.GetMonsterData
            }

            return matcher.InstructionEnumeration();
        }

        /// <summary>
        /// Restores the original card UI for vanilla cards, EPL cards get the full art border
        /// before the vanilla method runs
        /// </summary>
        [HarmonyPatch("SetCardUI")]
        [HarmonyPriority(Priority.First)]
        [HarmonyPrefix]
        static void SetCardUIPrefix(CardUI __instance, CardData cardData)
        {
            // Vanilla cards get the original layout back before the vanilla method draws them.
            if (!EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.ContainsKey(cardData.expansionType))
            {
                EplRuntimeData.Services.CardUIService.RestoreOriginalCardUI(__instance, cardData);
                return;
            }

            // This changes the passed CardData object itself, so the full art border remains on it
            // after SetCardUI returns.
            cardData.borderType = ECardBorderType.FullArt;
        }

        /// <summary>
        /// Non-vanilla cards Get their assigned frame and assign the expansion icon
        /// </summary>
        [HarmonyPatch("SetCardUI")]
        [HarmonyPriority(Priority.First)]
        [HarmonyPostfix]
        static void SetCardUIPostfix(CardUI __instance, CardData cardData)
        {
            // Vanilla cards keep whatever the vanilla method drew.
            if (!EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.TryGetValue(cardData.expansionType, out EnhancedPrefabLoader.Core.Models.Runtime.ModCardExpansionData expansionData))
            {
                return;
            }

            //Center icon
            __instance.m_CenterFrameImage.SetSpriteAsync(expansionData.Cards[cardData.monsterType].Icon);

            //EPL frame and layout
            EplRuntimeData.Services.CardUIService.ApplyEplCardUI(__instance, cardData);
        }
    }
}
