/*
 * Lets packs whose collection type is registered with EPL open through the vanilla
 * CardOpeningSequence. ReadyingCardPack swaps the pack mesh material to the mod item's material.
 * OpenScreen is replaced for EPL packs by filling the sequence's card lists directly. The per-card
 * EXP expression in Update is rewritten to call ProcessCardExp. m_ManualOpenCardDataList,
 * m_CardValueList and m_IsNewlList each get one entry per card in the same order, so index n in
 * each refers to the card whose data was set on UI slot n.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using EnhancedPrefabLoader.Core.Assets;
using EnhancedPrefabLoader.Core.Extensions;
using HarmonyLib;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Patches
{
    /// <summary>
    /// Patches CardOpeningSequence to support EPL collection packs
    /// </summary>
    [HarmonyPatch(typeof(CardOpeningSequence))]
    class CardOpeningSequencePatches
    {
        /// <summary>
        /// Material the pack mesh had before any swap. It is captured on the first readied pack and
        /// used to put vanilla packs back after a mod pack changed the shared material.
        /// </summary>
        private static Material vanillaPackMaterial;

        /// <summary>
        /// Swaps the pack material
        /// </summary>
        [HarmonyPatch("ReadyingCardPack")]
        [HarmonyPostfix]
        static void ReadyingCardPackPostfix(CardOpeningSequence __instance, Item item)
        {
            SkinnedMeshRenderer packMesh = __instance.m_CardPackMesh;
            // Unity objects test as false when null or destroyed, so nothing changes without both
            // a pack mesh and an item.
            if (!packMesh || !item)
            {
                return;
            }

            // The capture runs before the assignment below, so the original material is stored
            // even when the first pack readied is a mod pack.
            if (!vanillaPackMaterial)
            {
                vanillaPackMaterial = packMesh.sharedMaterial;
            }

            // A mod pack needs registered mesh data for its item type and a mesh on the item
            // itself. If either is missing the cached vanilla material is put back, so a material
            // left by an earlier mod pack does not carry over.
            bool useModPack = EplRuntimeData.Assets.ItemLibrary.ItemMeshData.ContainsKey(item.GetItemType()) && item.m_Mesh;
            packMesh.sharedMaterial = useModPack ? item.m_Mesh.sharedMaterial : vanillaPackMaterial;
        }

        /// <summary>
        /// Replaces OpenScreen for EPL packs: populates m_ManualOpenCardDataList and m_CardValueList
        /// so that CardOpeningSequence.Update can create and stock the cards, then lets the vanilla
        /// method run the rest of the opening sequence against the EPL cards
        /// </summary>
        [HarmonyPatch("OpenScreen")]
        [HarmonyPrefix]
        static bool OpenScreenPrefix(CardOpeningSequence __instance, ECollectionPackType collectionPackType, bool isMultiPack, bool isPremiumPack)
        {
            // Pack types unknown to EPL return true, so Harmony runs the original OpenScreen
            // unchanged.
            if (!EplRuntimeData.Assets.LookupLibrary.ExpansionLookup.ContainsKey(collectionPackType))
            {
                return true;
            }

            // An EPL pack type whose current item is missing or has no generation data cannot be
            // generated here, so it is logged and handed to the original.
            if (!__instance.m_CurrentItem || !EplRuntimeData.Assets.LookupLibrary.GenerationDataLookup.ContainsKey(__instance.m_CurrentItem.GetItemType()))
            {
                ModLogger.Error($"[CardOpeningSequencePatches.OpenScreenPrefix]: {collectionPackType} is an EPL pack type but the current item has no registered generation data, falling back to the base game");
                return true;
            }

            // Resets the per-opening state so totals, the foil flag and the lists from a previous
            // pack do not leak into this one.
            __instance.m_IsScreenActive = true;
            __instance.m_CollectionPackType = collectionPackType;
            __instance.m_IsNewlList.Clear();
            __instance.m_TotalExpGained = 0;
            __instance.m_TotalCardValue = 0;
            __instance.m_HasFoilCard = false;
            __instance.m_StateIndex = 0;
            __instance.m_ManualOpenCardDataList.Clear();
            __instance.m_CardValueList.Clear();
            __instance.m_CurrentOpenedCardIndex = 0;

            // Every card slot starts hidden; only the slots filled below receive card data.
            foreach (Card3dUIGroup card3dUI in __instance.m_Card3dUIList)
            {
                card3dUI.gameObject.SetActive(false);
            }

            EItemType itemType = __instance.m_CurrentItem.GetItemType();
            int cardSlotCount = __instance.m_Card3dUIList.Count;
            int cardCount = 0;

            // Cards are taken in the order the generator yields them. With 7 slots and 9 generated
            // cards, cards 0 to 6 are listed and added to the collection, and the loop breaks on
            // the eighth, so the last two are neither listed nor added.
            foreach (CardData cardData in EplRuntimeData.Services.ItemService.GeneratePackContent(itemType))
            {
                if (cardCount >= cardSlotCount)
                {
                    ModLogger.Error($"[CardOpeningSequencePatches.OpenScreenPrefix]: Pack {itemType} generated more cards than the {cardSlotCount} available card slots, skipping the remaining cards");
                    break;
                }

                // The foil flag is sticky: once any card in the pack is foil it stays true.
                __instance.m_HasFoilCard = __instance.m_HasFoilCard || cardData.isFoil;
                __instance.m_ManualOpenCardDataList.Add(cardData);
                __instance.m_CardValueList.Add(CPlayerData.GetCardMarketPrice(cardData));
                __instance.m_Card3dUIList[cardCount].m_CardUI.SetCardUI(cardData);
                // A card is marked new only when the game's show-new-card option is on and the
                // generated card is flagged new.
                __instance.m_IsNewlList.Add(CSingleton<CGameManager>.Instance.m_OpenPackShowNewCard && cardData.isNew);

                // Each listed card is added to the player's collection with a count of 1 as soon
                // as it is listed.
                CPlayerData.AddCard(cardData, 1);
                cardCount++;
            }

            CSingleton<InteractionPlayerController>.Instance.m_CollectionBinderFlipAnimCtrl.SetCanUpdateSort(true);

            // Returning false skips the original OpenScreen, so all state it would prepare has to
            // be set above.
            return false;
        }

        /// <summary>
        /// Replaces the 'm_TotalExpGained += Mathf.CeilToInt((float)cardDataList[...].borderType/2f) * ...'
        /// formula with ProcessCardExp
        /// </summary>
        [HarmonyPatch("Update")]
        [HarmonyTranspiler]
        static IEnumerable<CodeInstruction> UpdateTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            // Every failed match below returns this list as it is, so Update keeps the vanilla
            // formula and only an error is logged.
            List<CodeInstruction> instructionList = instructions.ToList();

            System.Reflection.FieldInfo cardListField = AccessTools.Field(typeof(CardOpeningSequence), nameof(CardOpeningSequence.m_ManualOpenCardDataList));
            System.Reflection.FieldInfo expGainedField = AccessTools.Field(typeof(CardOpeningSequence), nameof(CardOpeningSequence.m_TotalExpGained));
            System.Reflection.MethodInfo listItemGetter = AccessTools.Method(typeof(List<CardData>), "get_Item");
            System.Reflection.MethodInfo processCardExp = AccessTools.Method(typeof(CardOpeningSequencePatches), nameof(ProcessCardExp));

            //Anchor on 'm_ManualOpenCardDataList[...]' then find the following 'm_TotalExpGained'
            CodeMatcher expMatcher = new CodeMatcher(instructionList)
                .MatchForward(true,
                    new CodeMatch(OpCodes.Ldfld, cardListField),
                    new CodeMatch(OpCodes.Ldloc_S),
                    new CodeMatch(OpCodes.Callvirt, listItemGetter));

            if (!expMatcher.IsValid)
            {
                ModLogger.Error("[CardOpeningSequencePatches.UpdateTranspiler]: Failed to find card list anchor, leaving Update unpatched");
                return instructionList;
            }

            // With useEnd true the matcher sits on the get_Item call, so removal starts right
            // after the CardData is pushed; that value stays on the stack as ProcessCardExp's
            // argument.
            int expressionStart = expMatcher.Pos + 1;

            expMatcher.MatchForward(false,
                new CodeMatch(OpCodes.Ldarg_0),
                new CodeMatch(OpCodes.Ldarg_0),
                new CodeMatch(OpCodes.Ldfld, expGainedField));

            if (!expMatcher.IsValid)
            {
                ModLogger.Error("[CardOpeningSequencePatches.UpdateTranspiler]: Failed to find m_TotalExpGained anchor, leaving Update unpatched");
                return instructionList;
            }

            // The range stops just before the first ldarg.0 of the m_TotalExpGained accumulation,
            // so the accumulation itself is kept.
            int expressionEnd = expMatcher.Pos;

            //Preserve the local variable the original expression stored its result into
            CodeInstruction expLocalStore = null;

            // The first stloc.s between the anchors is taken as the store of the EXP result. Its
            // operand is reused so the code after it reads ProcessCardExp's value from the same
            // local.
            for (int i = expressionStart; i < expressionEnd; i++)
            {
                if (instructionList[i].opcode == OpCodes.Stloc_S)
                {
                    expLocalStore = new CodeInstruction(OpCodes.Stloc_S, instructionList[i].operand);
                    break;
                }
            }

            if (expLocalStore == null)
            {
                ModLogger.Error("[CardOpeningSequencePatches.UpdateTranspiler]: Failed to find exp local between anchors, leaving Update unpatched");
                return instructionList;
            }

            // For example, if start is 40 and end is 52, instructions 40 to 51 are replaced by the
            // call, which consumes the card and pushes an int, and by the store into the same
            // local.
            expMatcher
                .Start()
                .Advance(expressionStart)
                .RemoveInstructions(expressionEnd - expressionStart)
                .InsertAndAdvance(
                    new CodeInstruction(OpCodes.Call, processCardExp),
                    expLocalStore);

            return expMatcher.InstructionEnumeration();
        }

        /// <summary>
        /// EXP for a generated card. EPL expansion cards use their expansion's generator, other cards
        /// use the custom EXP generator when enabled, otherwise the base game formula
        /// </summary>
        internal static int ProcessCardExp(CardData cardData)
        {
            // EPL expansion cards are checked first, so they use their expansion's generator even
            // when custom base EXP is enabled.
            if (EplRuntimeData.Assets.CardExpansionLibrary.CardExpansionData.ContainsKey(cardData.expansionType))
            {
                return (int)EplRuntimeData.Services.CardExpansionService.GenerateCardExp(cardData);
            }

            if (EplRuntimeData.Config.UseCustomExpForBase)
            {
                return (int)new EnhancedPrefabLoader.Core.Cards.ExpGenerators.CardExpGenerator().CalculateExp(cardData);
            }

            // Traced: a border value of 2 gives rank 3 and ceil(3/2) = 2, so 3 * 2 = 6 EXP, or 48
            // for a foil card; a value of 0 gives 1.
            int borderRank = (int)cardData.GetCardBorderType() + 1;
            return borderRank * Mathf.CeilToInt((float)borderRank / 2) * (cardData.isFoil ? 8 : 1);
        }
    }
}
