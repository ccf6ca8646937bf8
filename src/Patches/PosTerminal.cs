/*
 * Reskins the customer's credit card with the configured front and back textures before it spawns,
 * and replaces the lone $ symbol on the card terminal with Plugin.TerminalSymbol.
 */
using HarmonyLib;
using UnityEngine;
using TMPro;

namespace CurrencyChanger2.Patches
{
    [HarmonyPatch(typeof(MoneyGenerator), "SpawnCreditCard")]
    public static class MoneyGenerator_SpawnCreditCard_Patch
    {
        public static void Prefix(MoneyGenerator __instance)
        {
            GameObject card = __instance.m_CustomerCreditCard;
            // Child 0 is treated as the front and child 1 as the back, so both must exist.
            if (card == null || card.transform.childCount < 2) return;

            Texture2D? front = Plugin.GetCreditCardFrontTexture();
            Texture2D? back = Plugin.GetCreditCardBackTexture();
            if (front != null) SetTexture(card.transform.GetChild(0), front);
            if (back != null) SetTexture(card.transform.GetChild(1), back);
        }

        private static void SetTexture(Transform side, Texture2D texture)
        {
            MeshRenderer renderer = side.GetComponent<MeshRenderer>();
            // Renderer.material gives this renderer its own material instance, so other users of
            // the shared material keep their texture.
            if (renderer != null) renderer.material.mainTexture = texture;
        }
    }

    [HarmonyPatch(typeof(PosTerminal), "Start")]
    public static class PosTerminal_Start_Patch
    {
        public static void Postfix(PosTerminal __instance)
        {
            foreach (TMP_Text text in __instance.GetComponentsInChildren<TMP_Text>(true))
            {
                // The search includes inactive children. Turning off wrapping keeps a symbol
                // longer than one character on a single line.
                if (text.text != null && text.text.Trim() == "$")
                {
                    text.text = Plugin.TerminalSymbol.Value;
                    text.textWrappingMode = TextWrappingModes.NoWrap;
                }
            }
        }
    }
}
