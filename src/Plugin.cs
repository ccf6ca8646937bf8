/*
 * The plug-in that BepInEx loads. Load binds the currency settings and the per-denomination money
 * configs from the .cfg file, registers the injected components, and applies every Harmony patch
 * of the assembly. The money configs give slots, prefabs and labels their value and look.
 */
using System;
using System.Globalization;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using CurrencyChanger2.Patches;
using HarmonyLib;
using Il2CppInterop.Runtime.Injection;
using TMPro;
using UnityEngine;

namespace CurrencyChanger2;

/// <summary>
/// Guid also names the .cfg file that the base class opens and the Harmony instance that applies
/// the patches.
/// </summary>
[BepInPlugin(Guid, "CurrencyChanger2", "1.0.0")]
public class Plugin : BasePlugin
{
    public const string Guid = "CurrencyChanger2";

    /// <summary>
    /// These statics stay null until Load assigns them, so anything that reads them must run after
    /// Load.
    /// </summary>
    public static ManualLogSource StaticLogger = null!;
    public static ConfigEntry<string> CurrencyPrefix = null!;
    public static ConfigEntry<string> CurrencySuffix = null!;
    public static ConfigEntry<string> CurrencyDecimalSeperator = null!;
    public static ConfigEntry<string> TerminalSymbol = null!;
    public static ConfigEntry<float> LowestBill = null!;
    public static ConfigEntry<bool> EnableAdditionalCoinCompartments = null!;
    /// <summary>
    /// Empty until Load points it at a CurrencyChanger2 folder inside the config folder.
    /// </summary>
    public static string CustomImagePath = "";

    public static IMoneyConfig Coin1 = null!, Coin2 = null!, Coin3 = null!, Coin4 = null!, Coin5 = null!, Coin6 = null!, Coin7 = null!;
    public static IMoneyConfig Bill1 = null!, Bill2 = null!, Bill3 = null!, Bill4 = null!, Bill5 = null!;

    /// <summary>
    /// Created in Load; the texture is loaded on first access with the config value of that moment,
    /// and kept afterwards even if the entry changes.
    /// </summary>
    private static Lazy<Texture2D?> creditCardFront = null!;
    private static Lazy<Texture2D?> creditCardBack = null!;

    /// <summary>
    /// Calling these before Load fails, because the Lazy fields are still null.
    /// </summary>
    public static Texture2D? GetCreditCardFrontTexture() => creditCardFront.Value;
    public static Texture2D? GetCreditCardBackTexture() => creditCardBack.Value;

    public override void Load()
    {
        StaticLogger = Log;
        // Set before textureHelp is built, which quotes this path in every texture description.
        CustomImagePath = Path.Combine(Paths.ConfigPath, "CurrencyChanger2");

        // The defaults give a euro layout: no prefix, a suffix of a space and €, and a comma as
        // the decimal separator.
        CurrencyPrefix = Config.Bind("Currency", "CurrencyPrefix", "", "Text that replaces the $ in front of an amount.");
        CurrencySuffix = Config.Bind("Currency", "CurrencySuffix", " €", "Text written after an amount.");
        CurrencyDecimalSeperator = Config.Bind("Currency", "CurrencyDecimalSeperator", ",", "Text that replaces the decimal period.");
        TerminalSymbol = Config.Bind("Currency", "TerminalSymbol", "€", "Symbol shown on the card terminal instead of $.");
        LowestBill = Config.Bind("Currency", "LowestBill", 5f, "The lowest value given as a bill in change; lower values are coins.");
        EnableAdditionalCoinCompartments = Config.Bind("Currency", "EnableAdditionalCoinCompartments", true,
            "Replaces the drawer's $1 bill slot with the two coin compartments Coin6 and Coin7.");

        string textureHelp = "Embedded texture name (Coin, Bill, CardFront, CardBack), or CUSTOM to load <name>.png from " + CustomImagePath;
        ConfigEntry<string> front = Config.Bind("CreditCard", "FrontTexture", "CardFront", textureHelp + ", named CreditCardFront.");
        ConfigEntry<string> back = Config.Bind("CreditCard", "BackTexture", "CardBack", textureHelp + ", named CreditCardBack.");
        creditCardFront = new Lazy<Texture2D?>(() => TextureLoader.Load(front.Value, "CreditCardFront"));
        creditCardBack = new Lazy<Texture2D?>(() => TextureLoader.Load(back.Value, "CreditCardBack"));

        // These numbers are only defaults: a Value already stored in the .cfg under the same
        // section wins.
        Coin1 = new MoneyConfig(Config, "Coin1", 0.01f, "Coin", textureHelp);
        Coin2 = new MoneyConfig(Config, "Coin2", 0.05f, "Coin", textureHelp);
        Coin3 = new MoneyConfig(Config, "Coin3", 0.1f, "Coin", textureHelp);
        Coin4 = new MoneyConfig(Config, "Coin4", 0.2f, "Coin", textureHelp);
        Coin5 = new MoneyConfig(Config, "Coin5", 0.5f, "Coin", textureHelp);
        Coin6 = new MoneyConfig(Config, "Coin6", 1f, "Coin", textureHelp);
        Coin7 = new MoneyConfig(Config, "Coin7", 2f, "Coin", textureHelp);
        Bill1 = new MoneyConfig(Config, "Bill1", 1f, "Bill", textureHelp);
        Bill2 = new MoneyConfig(Config, "Bill2", 5f, "Bill", textureHelp);
        Bill3 = new MoneyConfig(Config, "Bill3", 10f, "Bill", textureHelp);
        Bill4 = new MoneyConfig(Config, "Bill4", 20f, "Bill", textureHelp);
        Bill5 = new MoneyConfig(Config, "Bill5", 50f, "Bill", textureHelp);

        // Registration comes before any AddComponent of these types, which fails for plug-in types
        // that were not registered.
        ClassInjector.RegisterTypeInIl2Cpp<GoofyAhhCustomComponents.Activator>();
        ClassInjector.RegisterTypeInIl2Cpp<GoofyAhhCustomComponents.TransformDefiner>();
        // Patching runs last, after every static field above has been assigned.
        new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);
        StaticLogger.LogInfo("CurrencyChanger2 loaded.");
    }

    // One denomination as the drawer setup applies it to slots, prefabs and labels.
    public interface IMoneyConfig
    {
        void ApplyTo(MoneyPack moneyPack);
        void ApplyTo(TMP_Text text);
        void ApplyTo(Money money);
    }

    /// <summary>
    /// Binds a Value and a Texture entry in its own section; the value is read on each ApplyTo
    /// call, the texture only once.
    /// </summary>
    private sealed class MoneyConfig : IMoneyConfig
    {
        private readonly ConfigEntry<float> value;
        private readonly Lazy<Texture2D?> texture;

        // The custom texture file is named after the section, for example Coin1.png.
        public MoneyConfig(ConfigFile config, string section, float value, string texture, string textureHelp)
        {
            this.value = config.Bind(section, "Value", value, "The value of this coin or bill.");
            ConfigEntry<string> textureName = config.Bind(section, "Texture", texture, textureHelp + ", named " + section + ".");
            // One texture per denomination, loaded at most once and then shared by every slot and
            // prefab that this config is applied to.
            this.texture = new Lazy<Texture2D?>(() => TextureLoader.Load(textureName.Value, section));
        }

        public void ApplyTo(MoneyPack moneyPack)
        {
            moneyPack.m_Value = value.Value;
            ApplyLook(moneyPack.gameObject);
        }

        public void ApplyTo(Money money)
        {
            money.m_Value = value.Value;
            ApplyLook(money.gameObject);
        }

        public void ApplyTo(TMP_Text text)
        {
            float amount = value.Value;
            // Whole amounts drop the cents, so 5 gives $5 and 0.5 gives $0.50, before the text
            // goes through Convert.
            text.text = Extensions_ToMoneyText_Patch.Convert("$" + amount.ToString(amount % 1f == 0f ? "0" : "0.00", CultureInfo.InvariantCulture));
        }

        // Swaps the dollar meshes for generated ones that carry this denomination's texture. A
        // texture that failed to load leaves the look unchanged.
        private void ApplyLook(GameObject money)
        {
            Texture2D? look = texture.Value;
            // With no texture the slot or prefab still takes its value but keeps its look.
            if (look == null) return;
            foreach (MeshRenderer renderer in money.GetComponentsInChildren<MeshRenderer>(true))
            {
                // Renderers for which ReplaceMesh returns false keep their material as it is.
                if (!MoneyMeshes.ReplaceMesh(renderer)) continue;
                // The material property gives this renderer its own copy, so the money material
                // shared with other denominations is not retextured.
                Material material = renderer.material;
                MoneyMeshes.PrepareMaterial(material, MoneyMeshes.IsCoinMesh(renderer));
                material.mainTexture = look;
            }
        }
    }
}
