/*
 * Applies the currency to price tags. The empty-price placeholder becomes prefix, dash and suffix,
 * and set prices pass through the shared Convert from the money text patch.
 */
using HarmonyLib;
using System;
using UnityEngine;
using TMPro;

namespace CurrencyChanger2.Patches
{
    [HarmonyPatch(typeof(PriceTag), "EnableTag")]
    public static class PriceTag_EnableTag_Patch
    {
        public static void Postfix(PriceTag __instance)
        {
            if (__instance.m_PriceText != null && __instance.m_PriceText.text == "$-")
                __instance.m_PriceText.text = Plugin.CurrencyPrefix.Value + "-" + Plugin.CurrencySuffix.Value;
        }
    }

    [HarmonyPatch(typeof(PriceTag), "SetPrice")]
    public static class PriceTag_SetPrice_Patch
    {
        public static void Postfix(PriceTag __instance)
        {
            if (__instance == null || __instance.m_PriceText == null) return;
            string text = __instance.m_PriceText.text;
            // The text that SetPrice has already written is converted only if it still contains a
            // $.
            if (Extensions_ToMoneyText_Patch.IsGameFormat(text))
                __instance.m_PriceText.text = Extensions_ToMoneyText_Patch.Convert(text);
        }
    }
}
