/*
 * The game's part of the example host: the checkout with its cash drawer and change manager, the
 * money generator with its prefabs and credit card, a card terminal and a price tag, built from the
 * stand-in types the way the game lays them out.
 */
using System.Linq;
using TMPro;
using UnityEngine;

namespace Example;

/// <summary>
/// Holds the built scene: a checkout root that carries the change manager, with the drawer as its
/// child, plus a separate money generator, terminal and price tag, each a root object.
/// </summary>
public sealed class Shop
{
    /// <summary>
    /// Denominations in ascending order; the first five are below 1 and become coins, the rest
    /// become bills, and the slot layout below relies on that split falling at index 5.
    /// </summary>
    public static readonly float[] Values = { 0.01f, 0.05f, 0.1f, 0.25f, 0.5f, 1f, 5f, 10f, 20f, 50f };
    /// <summary>
    /// Only used as label text and not matched to Values by index, so listing bills first is
    /// harmless.
    /// </summary>
    public static readonly string[] LabelTexts = { "$1", "$5", "$10", "$20", "$50", "1c", "5c", "10c", "25c", "50c" };

    /// <summary>
    /// One material shared by every money model; a renderer's material property hands out a copy,
    /// so changing one model's look leaves this object alone.
    /// </summary>
    public readonly Material MoneyMaterial = new(Shader.Find("Standard")) { name = "Money" };
    public readonly CheckoutChangeManager ChangeManager;
    public readonly CheckoutDrawer Drawer;
    public readonly MoneyGenerator Generator;
    public readonly PosTerminal Terminal;
    public readonly PriceTag PriceTag;

    public Shop()
    {
        // The game's money material has an atlas, a normal map and gloss settings.
        MoneyMaterial.mainTexture = new Texture2D(2, 2) { name = "MoneyAtlas" };
        MoneyMaterial.SetTexture("_BumpMap", new Texture2D(2, 2) { name = "MoneyNormals" });
        MoneyMaterial.EnableKeyword("_NORMALMAP");
        MoneyMaterial.SetFloat("_Metallic", 0.3f);

        ChangeManager = new GameObject("Checkout").AddComponent<CheckoutChangeManager>();
        ChangeManager.transform.localPosition = new Vector3(2f, 0.8f, 1f);
        ChangeManager.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
        Drawer = Child(ChangeManager.gameObject, "Drawer").AddComponent<CheckoutDrawer>();
        Drawer.transform.localPosition = new Vector3(0f, 0.1f, 0.3f);
        AddModel(Child(Drawer.gameObject, "Drawer Wall"), "SM_Drawer", new Vector3(0.4f, 0.05f, 0.3f));

        GameObject canvas = Child(Drawer.gameObject, "Banknote Canvas");
        Drawer.m_BanknoteCanvas = canvas;
        // Every label gets the same local position under the canvas.
        foreach (string text in LabelTexts)
        {
            GameObject label = Child(canvas, "Label " + text);
            label.transform.localPosition = new Vector3(0.02f, 0.05f, 0.04f);
            label.AddComponent<TMP_Text>().text = text;
        }

        Drawer.MoneySlots = Values.Select((value, i) =>
        {
            MoneyPack slot = MakeMoney<MoneyPack>(Drawer.gameObject, value);
            slot.m_Value = value;
            // Coins fill the front row and bills the back: index 0 (0.01) lands at x -0.14 and
            // index 4 (0.5) at 0.14, while index 5 (1) restarts at -0.14 with z 0.06 and index 9
            // (50) ends at 0.14.
            slot.transform.localPosition = value < 1f ? new Vector3(i * 0.07f - 0.14f, 0.02f, -0.06f) : new Vector3((i - 5) * 0.07f - 0.14f, 0.02f, 0.06f);
            return slot;
        }).ToArray();
        // The change manager gets a new array holding the same MoneyPack objects, so replacing an
        // element in one array does not change the other.
        ChangeManager.m_MoneyPacks = Drawer.MoneySlots.ToArray();

        Generator = new GameObject("Money Generator").AddComponent<MoneyGenerator>();
        Generator.m_MoneyPrefabs = Values.Select(value =>
        {
            Money prefab = MakeMoney<Money>(Generator.gameObject, value);
            prefab.m_Value = value;
            return prefab;
        }).ToArray();
        // Front is added before Back, so they are children 0 and 1; the card starts inactive until
        // SpawnCreditCard activates it.
        GameObject card = Child(Generator.gameObject, "Credit Card");
        var cardMaterial = new Material(Shader.Find("Standard")) { mainTexture = new Texture2D(2, 2) { name = "CardAtlas" } };
        AddModel(Child(card, "Front"), "SM_CreditCard_Front", new Vector3(0.085f, 0.001f, 0.054f)).sharedMaterial = cardMaterial;
        AddModel(Child(card, "Back"), "SM_CreditCard_Back", new Vector3(0.085f, 0.001f, 0.054f)).sharedMaterial = cardMaterial;
        card.SetActive(false);
        Generator.m_CustomerCreditCard = card;

        Terminal = new GameObject("Pos Terminal").AddComponent<PosTerminal>();
        Child(Terminal.gameObject, "Currency Symbol").AddComponent<TMP_Text>().text = "$";

        PriceTag = new GameObject("Price Tag").AddComponent<PriceTag>();
        PriceTag.m_PriceText = PriceTag.gameObject.AddComponent<TMP_Text>();
    }

    public static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        // Passing false keeps the new child's zero local pose instead of recomputing it from the
        // world pose.
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    /// <summary>
    /// A money object named like the game's, with its model as a child: SM_Coin_25 for a quarter,
    /// SM_5_Dollar for a five dollar bill.
    /// </summary>
    private T MakeMoney<T>(GameObject parent, float value) where T : Component
    {
        bool coin = value < 1f;
        // Coins are named by cents, so 0.25 gives SM_Coin_25, and Max keeps that number at least
        // 1; bills use the value's own text, so 5 gives SM_5_Dollar.
        string mesh = coin ? "SM_Coin_" + Mathf.Max(1f, value * 100f).ToString("0") : "SM_" + value + "_Dollar";
        GameObject money = Child(parent, (coin ? "Coin " : "Bill ") + value);
        AddModel(Child(money, "Model"), mesh, coin ? new Vector3(0.024f, 0.002f, 0.024f) : new Vector3(0.156f, 0.002f, 0.066f)).sharedMaterial = MoneyMaterial;
        return money.AddComponent<T>();
    }

    private static MeshRenderer AddModel(GameObject go, string mesh, Vector3 size)
    {
        go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = mesh, bounds = new Bounds(Vector3.zero, size) };
        var renderer = go.AddComponent<MeshRenderer>();
        // Each model starts with its own material named Drawer; the money and card callers then
        // swap in their shared material.
        renderer.sharedMaterial = new Material(Shader.Find("Standard")) { name = "Drawer" };
        return renderer;
    }
}
