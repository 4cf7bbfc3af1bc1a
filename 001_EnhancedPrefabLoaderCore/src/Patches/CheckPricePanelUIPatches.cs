/*
 * Rewrites CheckPricePanelUI's IL in two places. InitCard builds the checked card with
 * CardDataFactory from the method's arguments and takes its monster data from the EPL card
 * expansion library. InitItem sets the item image through an EPL-aware SetSprite. Each transpiler
 * leaves its method as it is when its anchors are not found.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using EnhancedPrefabLoader.Core.Assets;
using EnhancedPrefabLoader.Core.Cards;
using EnhancedPrefabLoader.Core.Extensions;
using HarmonyLib;
using UnityEngine.UI;

namespace EnhancedPrefabLoader.Core.Patches
{
    /// <summary>
    /// CheckPricePanelUI patches
    /// </summary>
    [HarmonyPatch(typeof(CheckPricePanelUI))]
    class CheckPricePanelUIPatches
    {
        /// <summary>
        /// Replaces the 'new CardData()' construction at the start of InitCard, up to the expansionType assignment,
        /// with CardDataFactory.Create, and routes the monster data lookups of that card through the EPL card
        /// expansion library.
        /// </summary>
        [HarmonyPatch("InitCard")]
        [HarmonyTranspiler]
        static IEnumerable<CodeInstruction> InitCardTranspiler(IEnumerable<CodeInstruction> instructions, ILGenerator il)
        {
            System.Reflection.ConstructorInfo cardDataCtor = AccessTools.Constructor(typeof(CardData));
            System.Reflection.FieldInfo expansionTypeField = AccessTools.Field(typeof(CardData), nameof(CardData.expansionType));
            System.Reflection.MethodInfo inventoryGetMonsterDataMethod = AccessTools.Method(typeof(InventoryBase), nameof(InventoryBase.GetMonsterData));
            System.Reflection.FieldInfo monsterTypeField = AccessTools.Field(typeof(CardData), nameof(CardData.monsterType));
            System.Reflection.MethodInfo eplAssetsGetter = AccessTools.PropertyGetter(typeof(EplRuntimeData), nameof(EplRuntimeData.Assets));
            System.Reflection.MethodInfo cardExpansionLibraryGetter = AccessTools.PropertyGetter(typeof(EplAssets), nameof(EplAssets.CardExpansionLibrary));
            System.Reflection.MethodInfo getMonsterDataMethod = AccessTools.Method(typeof(CardExpansionLibrary), nameof(CardExpansionLibrary.GetMonsterData), new[] { typeof(CardData) });
            System.Reflection.MethodInfo createMethod = AccessTools.Method(typeof(CardDataFactory), nameof(CardDataFactory.Create));
            // Temporary that holds the card while the library is pushed beneath it, since an
            // instance call needs its target below its argument on the stack.
            LocalBuilder localCardData = il.DeclareLocal(typeof(CardData));

            CodeMatcher matcher = new CodeMatcher(instructions)
                .MatchForward(false,
                    new CodeMatch(OpCodes.Newobj, cardDataCtor));

            // If the constructor or the later expansionType store is missing, nothing is
            // rewritten. This includes the monster data lookups, which are only redirected once
            // the factory builds the card.
            if (matcher.IsValid)
            {
                int ctorPos = matcher.Pos;

                matcher.MatchForward(false,
                    new CodeMatch(OpCodes.Stfld, expansionTypeField));

                if (matcher.IsValid)
                {
                    int end = matcher.Pos;

                    // The newobj through the expansionType store is removed, end - ctorPos + 1
                    // instructions; a ctor at 10 and a store at 18 removes 9. Arguments 2 to 5 go
                    // to Create in order, and the result is stored in local 0, which the lookups
                    // below read as the card.
                    matcher.Start()
                           .Advance(ctorPos)
                           .RemoveInstructions(end - ctorPos + 1)
                           .InsertAndAdvance(
                               new CodeInstruction(OpCodes.Ldarg_2),
                               new CodeInstruction(OpCodes.Ldarg_3),
                               new CodeInstruction(OpCodes.Ldarg, 4),
                               new CodeInstruction(OpCodes.Ldarg, 5),
                               new CodeInstruction(OpCodes.Call, createMethod),
                               new CodeInstruction(OpCodes.Stloc_0));

                    // Every GetMonsterData call fed from local 0's monsterType is rewritten, not
                    // only the first.
                    matcher.Start()
                           .MatchForward(false,
                               new CodeMatch(OpCodes.Ldloc_0),
                               new CodeMatch(OpCodes.Ldfld, monsterTypeField),
                               new CodeMatch(OpCodes.Call, inventoryGetMonsterDataMethod))
                           .Repeat(repeatMatcher =>
                           {
                               // Advance(1) steps past ldloc.0, which stays and still pushes the
                               // card. The monsterType read and the InventoryBase call are
                               // removed. The card is then stashed, the library pushed and the
                               // card reloaded, so GetMonsterData(CardData) receives the whole
                               // card instead of only its monster type.
                               repeatMatcher.Advance(1)
                                      .RemoveInstructions(2)
                                      .InsertAndAdvance(
                                          new CodeInstruction(OpCodes.Stloc_S, localCardData),
                                          new CodeInstruction(OpCodes.Call, eplAssetsGetter),
                                          new CodeInstruction(OpCodes.Callvirt, cardExpansionLibraryGetter),
                                          new CodeInstruction(OpCodes.Ldloc_S, localCardData),
                                          new CodeInstruction(OpCodes.Callvirt, getMonsterDataMethod));
                           });
                }
            }

            return matcher.InstructionEnumeration();
        }

        /// <summary>Replacing the ItemData call in InitItem with an EPL aware SetSprite</summary>
        [HarmonyPatch("InitItem")]
        [HarmonyTranspiler]
        static IEnumerable<CodeInstruction> InitItemTranspiler(IEnumerable<CodeInstruction> codeInstructions)
        {
            System.Reflection.FieldInfo itemImageField = AccessTools.Field(typeof(CheckPricePanelUI), nameof(CheckPricePanelUI.m_ItemImage));
            System.Reflection.MethodInfo setSpriteMethod = AccessTools.Method(typeof(Image), "set_sprite");
            System.Reflection.FieldInfo itemTypeField = AccessTools.Field(typeof(CheckPricePanelUI), nameof(CheckPricePanelUI.m_ItemType));
            System.Reflection.MethodInfo eplSetSprite = AccessTools.Method(typeof(ImageExtensions), nameof(ImageExtensions.SetSprite), new[] { typeof(Image), typeof(ItemData), typeof(EItemType) });

            // The field read from local 0 is matched without naming a field, so any field load
            // between local 0 and the sprite setter fits.
            CodeMatcher matcher = new CodeMatcher(codeInstructions)
            .MatchForward(false,
                new CodeMatch(OpCodes.Ldfld, itemImageField),
                new CodeMatch(OpCodes.Ldloc_0),
                new CodeMatch(OpCodes.Ldfld),
                new CodeMatch(OpCodes.Callvirt, setSpriteMethod));

            if (matcher.IsValid)
            {
                // Advance(2) stops on that field read, and it and the set_sprite call are removed.
                // Local 0 itself is then passed as the ItemData, together with this.m_ItemType, to
                // the three-parameter SetSprite. Only the first match is rewritten.
                matcher.Advance(2)
                       .RemoveInstructions(2)
                       .InsertAndAdvance(
                            new CodeInstruction(OpCodes.Ldarg_0),
                            new CodeInstruction(OpCodes.Ldfld, itemTypeField),
                            new CodeInstruction(OpCodes.Call, eplSetSprite));
            }

            return matcher.InstructionEnumeration();
        }
    }
}
