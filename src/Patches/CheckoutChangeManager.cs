/*
 * Before the game spawns or despawns change, both prefixes reset the isCoin flag from the pack
 * value: anything below Plugin.LowestBill is a coin. With LowestBill set to 5, a value of 2 is a
 * coin and 5 is a bill.
 */
using HarmonyLib;
using UnityEngine;

namespace CurrencyChanger2.Patches
{
    [HarmonyPatch(typeof(CheckoutChangeManager), "SpawnMoney")]
    public static class CheckoutChangeManager_SpawnMoney_Patch
    {
        public static void Prefix(MoneyPack moneyPack, ref bool isCoin)
        {
            if (moneyPack != null) isCoin = moneyPack.m_Value < Plugin.LowestBill.Value;
        }
    }

    [HarmonyPatch(typeof(CheckoutChangeManager), "DespawnMoney")]
    public static class CheckoutChangeManager_DespawnMoney_Patch
    {
        public static void Prefix(MoneyPack moneyPack, ref bool isCoin)
        {
            if (moneyPack != null) isCoin = moneyPack.m_Value < Plugin.LowestBill.Value;
        }
    }
}
