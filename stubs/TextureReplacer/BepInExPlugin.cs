// Stand-in for the TextureReplacer mod (outside code that can't be had here), written from the loader's
// compatibility patches: the plugin class under its GUID with the nested patch classes whose postfixes the
// loader resolves by name. Each postfix stands for the mod re-texturing a card view and logs what it did.
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace TextureReplacer
{
    [BepInPlugin("jdoe.TextureReplacer", "TextureReplacer", "1.0.0")]
    public class BepInExPlugin : BaseUnityPlugin
    {
        private static ManualLogSource log;

        private void Awake()
        {
            log = Logger;
            var harmony = new Harmony("jdoe.TextureReplacer");
            harmony.Patch(AccessTools.Method(typeof(CardUI), nameof(CardUI.SetCardUI)), postfix: new HarmonyMethod(typeof(CardUI_Patch), nameof(CardUI_Patch.Postfix_SetCardUI)));
            harmony.Patch(AccessTools.Method(typeof(CPlayerData), nameof(CPlayerData.GetFullCardTypeName)), postfix: new HarmonyMethod(typeof(Patch_GetFullCardTypeName), nameof(Patch_GetFullCardTypeName.Postfix)));
            harmony.Patch(AccessTools.Method(typeof(SetItemPriceScreen), nameof(SetItemPriceScreen.OpenSetCardPriceScreen)), postfix: new HarmonyMethod(typeof(Patch_SetItemPriceScreen_OpenSetCardPriceScreen), nameof(Patch_SetItemPriceScreen_OpenSetCardPriceScreen.Postfix)));
            harmony.Patch(AccessTools.Method(typeof(ItemPriceGraphScreen), nameof(ItemPriceGraphScreen.ShowCardPriceChart)), postfix: new HarmonyMethod(typeof(Patch_ItemPriceGraphScreen_ShowCardPriceChart), nameof(Patch_ItemPriceGraphScreen_ShowCardPriceChart.Postfix)));
        }

        public class CardUI_Patch
        {
            public static void Postfix_SetCardUI(CardUI __instance, CardData cardData) => log.LogInfo($"Retextured card UI for {cardData.expansionType}");
        }

        public class Patch_GetFullCardTypeName
        {
            public static void Postfix(CardData cardData) => log.LogInfo($"Retextured card type name for {cardData.expansionType}");
        }

        public class Patch_SetItemPriceScreen_OpenSetCardPriceScreen
        {
            public static void Postfix(CardData cardData) => log.LogInfo($"Retextured set card price screen for {cardData?.expansionType}");
        }

        public class Patch_ItemPriceGraphScreen_ShowCardPriceChart
        {
            public static void Postfix(ECardExpansionType expansionType) => log.LogInfo($"Retextured card price chart for {expansionType}");
        }
    }
}
