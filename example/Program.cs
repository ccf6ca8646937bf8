/*
 * The example host: does BepInEx's part (config folder, create the plug-in, Load) and the game's
 * part (build the shop and wake it), then prints what the plug-in made of it.
 * Usage: dotnet run --project example -- [config folder] [amounts...]
 */
using System;
using System.Globalization;
using System.Linq;
using BepInEx;
using CurrencyChanger2;
using Example;
using TMPro;
using UnityEngine;

// Runs the plug-in and a built shop in one process and prints how the money text, price tag,
// terminal symbol, meshes and textures came out. The config folder has to be set first, because
// the plug-in's base constructor opens its .cfg under Paths.ConfigPath. Load has to come before
// the shop is built, because it registers the injected component types and applies the Harmony
// patches that the shop's method calls then go through.
if (args.Length > 0) Paths.ConfigPath = args[0];
new Plugin().Load();
Console.WriteLine("Config: " + System.IO.Path.GetFullPath(Paths.ConfigPath));

var shop = new Shop();
shop.Drawer.Awake();
shop.Terminal.Start();
shop.PriceTag.EnableTag();
// Read before SetPrice, which overwrites the same text.
string emptyTag = shop.PriceTag.m_PriceText!.text;
shop.PriceTag.SetPrice(12.5f);
shop.Generator.SpawnCreditCard();

// Amounts are parsed with the invariant culture, so 1234.99 is read with a period whatever the
// machine's locale; with no amounts given, the three defaults are used.
float[] amounts = args.Length > 1 ? args.Skip(1).Select(a => float.Parse(a, CultureInfo.InvariantCulture)).ToArray() : new[] { 0.5f, 12.5f, 1234.99f };
foreach (float amount in amounts) Console.WriteLine($"Money text {amount.ToString(CultureInfo.InvariantCulture)}: {amount.ToMoneyText()}");
Console.WriteLine($"Price tag: {emptyTag} then {shop.PriceTag.m_PriceText.text}");
Console.WriteLine("Terminal symbol: " + shop.Terminal.GetComponentInChildren<TMP_Text>()!.text);
Transform card = shop.Generator.m_CustomerCreditCard!.transform;
Console.WriteLine($"Credit card: front {Texture(card.GetChild(0))}, back {Texture(card.GetChild(1))}");
foreach (MoneyPack slot in shop.ChangeManager.m_MoneyPacks!)
{
    shop.ChangeManager.SpawnMoney(slot, false);
    Console.WriteLine($"Slot {slot.name} at {slot.transform.localPosition}: value {slot.m_Value}, mesh {Mesh(slot)}, texture {Texture(slot.transform.GetChild(0))}, change isCoin {shop.ChangeManager.LastSpawned.isCoin}");
}
Console.WriteLine("Labels: " + string.Join(", ", shop.Drawer.m_BanknoteCanvas!.GetComponentsInChildren<TMP_Text>(true).Select(t => t.text)));
Console.WriteLine("Generator prefabs: " + string.Join(", ", shop.Generator.m_MoneyPrefabs!.Select(p => $"{p.m_Value} ({Mesh(p)})")));

static string? Mesh(Component money) => money.GetComponentInChildren<MeshFilter>()?.sharedMesh?.name;
static string? Texture(Transform part) => part.GetComponent<MeshRenderer>()?.sharedMaterial?.mainTexture?.name;
