/*
 * Checks each job of the plug-in end to end by calling the patched game methods on a fresh Shop
 * and asserting on the texts, values, meshes and textures that result. Each test inherits
 * PluginTest, so the plug-in has already loaded once from the edited config that PluginFixture
 * writes. The drawer setup is reset before each test, and the suffix and compartment settings are
 * put back after it. Tests run one at a time because they share the plug-in's static settings and
 * Harmony patches.
 */
using System.IO;
using System.Linq;
using CurrencyChanger2;
using CurrencyChanger2.GoofyAhhCustomComponents;
using Example;
using HarmonyLib;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests;

/// <summary>
/// One test per job of shared/JOBS.md, through the patched game methods.
/// </summary>
public class JobTests : PluginTest
{
    [Fact]
    public void LoadWritesTheSettingsRegistersComponentsAndPatchesTheGame()
    {
        // The config file is read back after load: the separator line was not in the file the
        // fixture wrote, so load saved it, and the user's Bill4 section with its CUSTOM texture is
        // kept beside it.
        string config = File.ReadAllText(Path.Combine(PluginFixture.ConfigFolder, Plugin.Guid + ".cfg"));
        Assert.Contains("CurrencyDecimalSeperator = ,", config);
        Assert.Contains("[Bill4]", config);
        Assert.Contains("Texture = CUSTOM", config);
        // The names of every method Harmony patched, sorted, so the comparison doesn't depend on
        // patch order; ToMoneyText appears twice because two patched methods share that name.
        Assert.Equal(
            new[] { "Awake", "DespawnMoney", "EnableTag", "SetPrice", "SpawnCreditCard", "SpawnMoney", "Start", "ToMoneyText", "ToMoneyText" },
            Harmony.GetAllPatchedMethods().Select(m => m.Name).OrderBy(n => n));
        // Adding both plug-in components to a plain GameObject must not throw; the test name
        // counts this as the registration check.
        var go = new GameObject();
        go.AddComponent<Activator>();
        go.AddComponent<TransformDefiner>();
    }

    [Fact]
    public void MoneyTextIsConvertedInTheResultAndInTheTextArgument()
    {
        var text = new GameObject().AddComponent<TMP_Text>();
        // 12.5 is formatted with a comma as the decimal separator and gets the " € " suffix that
        // Dispose restores after every test.
        Assert.Equal("12,50 €", 12.5f.ToMoneyText());
        // When a text component is passed, the converted string is both returned and written into
        // it.
        Assert.Equal("3,00 €", 3f.ToMoneyText(text));
        Assert.Equal("3,00 €", text.text);
    }

    [Fact]
    public void PriceTagShowsTheCurrency()
    {
        var shop = new Shop();
        shop.PriceTag.EnableTag();
        // Before any price is set, the tag shows only a dash followed by the suffix.
        Assert.Equal("- €", shop.PriceTag.m_PriceText!.text);
        shop.PriceTag.SetPrice(12.5f);
        // After SetPrice(12.5) the period becomes a comma, the cents keep their size tag, and the
        // suffix follows the closed tag.
        Assert.Equal("12,<size=70%>50</size> €", shop.PriceTag.m_PriceText.text);
    }

    [Fact]
    public void TerminalSymbolReplacesALoneDollarActiveOrNot()
    {
        var shop = new Shop();
        TMP_Text symbol = shop.Terminal.GetComponentInChildren<TMP_Text>()!;
        TMP_Text hidden = Shop.Child(shop.Terminal.gameObject, "Hidden").AddComponent<TMP_Text>();
        // A dollar padded with spaces still counts as lone; making the object inactive checks that
        // inactive children are searched too.
        hidden.text = " $ ";
        hidden.gameObject.SetActive(false);
        TMP_Text amount = Shop.Child(shop.Terminal.gameObject, "Amount").AddComponent<TMP_Text>();
        // A dollar followed by digits is not lone, so it must stay as it is.
        amount.text = "$5";
        shop.Terminal.Start();
        Assert.Equal("€", symbol.text);
        // The replaced symbol is also switched to no wrapping.
        Assert.Equal(TextWrappingModes.NoWrap, symbol.textWrappingMode);
        Assert.Equal("€", hidden.text);
        Assert.Equal("$5", amount.text);
    }

    [Fact]
    public void CreditCardSidesGetTheirOwnTextures()
    {
        var shop = new Shop();
        Transform card = shop.Generator.m_CustomerCreditCard!.transform;
        // This material is shared by both sides before the spawn; it still shows the atlas
        // afterwards, so each side must now have a material of its own.
        Material shared = card.GetChild(0).GetComponent<MeshRenderer>()!.sharedMaterial!;
        shop.Generator.SpawnCreditCard();
        Assert.Equal("CurrencyChanger_CardFront", card.GetChild(0).GetComponent<MeshRenderer>()!.sharedMaterial!.mainTexture!.name);
        Assert.Equal("CurrencyChanger_CardBack", card.GetChild(1).GetComponent<MeshRenderer>()!.sharedMaterial!.mainTexture!.name);
        Assert.Equal("CardAtlas", shared.mainTexture!.name);
    }

    [Fact]
    public void ChangeIsCoinBelowTheLowestBill()
    {
        var shop = new Shop();
        MoneyPack[] packs = shop.ChangeManager.m_MoneyPacks!.ToArray();
        // The flag passed in is overridden by the pack's value: the first call asks for a bill and
        // gets a coin, the second asks for a coin and gets a bill.
        shop.ChangeManager.SpawnMoney(packs[5], false);
        Assert.True(shop.ChangeManager.LastSpawned.isCoin);
        shop.ChangeManager.DespawnMoney(packs[6], true);
        Assert.False(shop.ChangeManager.LastDespawned.isCoin);
    }

    [Fact]
    public void DrawerGetsSlotsLabelsPrefabsAndTheExtraCoinCompartments()
    {
        var shop = new Shop();
        MoneyPack[] slots = shop.Drawer.MoneySlots!.ToArray();
        shop.Drawer.Awake();

        // The slots keep their order but carry euro values, ten in all, with 1 at index 5.
        Assert.Equal(new[] { 0.01f, 0.05f, 0.1f, 0.2f, 0.5f, 1f, 5f, 10f, 20f, 50f }, slots.Select(s => s.m_Value));
        // With extra compartments enabled, the slot holding 1 is moved to a local y of -10.
        Assert.Equal(-10f, slots[5].transform.localPosition.y);
        // Single also proves the divider child was added exactly once.
        Transform divider = Enumerable.Range(0, shop.Drawer.transform.childCount).Select(shop.Drawer.transform.GetChild).Single(t => t.name == "CurrencyChanger Divider");
        Assert.Null(divider.GetComponent<Collider>());
        Assert.Equal(0f, divider.GetComponent<MeshRenderer>()!.sharedMaterial!.color.r);

        MoneyPack[] packs = shop.ChangeManager.m_MoneyPacks!.ToArray();
        // Among the change packs, 1 leaves index 5 and is appended together with a new 2, which
        // form the two extra coin compartments.
        Assert.Equal(new[] { 0.01f, 0.05f, 0.1f, 0.2f, 0.5f, 5f, 10f, 20f, 50f, 1f, 2f }, packs.Select(p => p.m_Value));
        Assert.NotNull(packs[^1].GetComponent<Activator>());
        // The generator prefabs follow the same order as the packs, so index i in both lists
        // refers to the same value.
        Assert.Equal(new[] { 0.01f, 0.05f, 0.1f, 0.2f, 0.5f, 5f, 10f, 20f, 50f, 1f, 2f }, shop.Generator.m_MoneyPrefabs!.Select(p => p.m_Value));

        TMP_Text[] labels = shop.Drawer.m_BanknoteCanvas!.GetComponentsInChildren<TMP_Text>();
        // The ten original labels show euro values in canvas order, bills first, and one appended
        // label shows 2 €.
        Assert.Equal(new[] { "1 €", "5 €", "10 €", "20 €", "50 €", "0,01 €", "0,05 €", "0,10 €", "0,20 €", "0,50 €", "2 €" }, labels.Select(t => t.text));
        Assert.NotNull(labels[0].GetComponent<TransformDefiner>());
        Assert.NotNull(labels[^1].GetComponent<TransformDefiner>());
        // The second label stands level with the divider along the line between the new slots.
        Vector3 direction = (packs[^1].transform.position - packs[^2].transform.position).normalized;
        // The dot product with the unit direction is the signed distance along that line; zero to
        // four decimals means the label's projection meets the divider's.
        Assert.Equal(0f, Vector3.Dot(labels[^1].transform.position - divider.position, direction), 4);
    }

    [Fact]
    public void MoneyConfigGivesValueMeshTextureAndLabel()
    {
        var shop = new Shop();
        Money quarter = shop.Generator.m_MoneyPrefabs![3];
        Plugin.Coin4.ApplyTo(quarter);
        MeshRenderer renderer = quarter.GetComponentInChildren<MeshRenderer>()!;
        Material material = renderer.sharedMaterial!;
        // Applying the setting gives the value 0.2, a mesh from the plug-in and its own texture,
        // and removes the normal map and its keyword.
        Assert.Equal(0.2f, quarter.m_Value);
        Assert.Equal("CurrencyChanger_SM_Coin_25", renderer.GetComponent<MeshFilter>()!.sharedMesh!.name);
        Assert.Equal("CurrencyChanger_Coin", material.mainTexture!.name);
        Assert.Null(material.GetTexture("_BumpMap"));
        Assert.False(material.IsKeywordEnabled("_NORMALMAP"));
        // The shop's shared money material keeps its atlas, so the change went into a separate
        // material.
        Assert.Equal("MoneyAtlas", shop.MoneyMaterial.mainTexture!.name);

        TMP_Text label = new GameObject().AddComponent<TMP_Text>();
        // The same setting applied to a text writes the formatted value with comma and suffix.
        Plugin.Coin4.ApplyTo(label);
        Assert.Equal("0,20 €", label.text);
    }

    [Fact]
    public void TextureLoaderReadsEmbeddedAndCustomImages()
    {
        Texture2D embedded = TextureLoader.Load("Coin", "Coin1")!;
        // An embedded image gets the plug-in prefix in its name, is 2 pixels wide here and uses
        // clamp wrapping.
        Assert.Equal(("CurrencyChanger_Coin", 2, TextureWrapMode.Clamp), (embedded.name, embedded.width, embedded.wrapMode));
        // CUSTOM reads the Bill4.png that PluginFixture placed in the config folder; the texture
        // is named after the setting, not the file.
        Assert.Equal("CurrencyChanger_CUSTOM", TextureLoader.Load("CUSTOM", "Bill4")!.name);
    }

    [Fact]
    public void PinnedObjectsStayActiveAndInPlace()
    {
        var go = new GameObject();
        go.AddComponent<Activator>();
        // Activator undoes the deactivation, so activeSelf is still true.
        go.SetActive(false);
        Assert.True(go.activeSelf);

        go.transform.localPosition = new Vector3(1f, 2f, 3f);
        // The definer records the transform as it is at this point; LateUpdate then restores
        // position (1, 2, 3) and the default scale of one.
        TransformDefiner.AddToGameObject(go);
        TransformDefiner definer = go.GetComponent<TransformDefiner>()!;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = new Vector3(2f, 2f, 2f);
        definer.LateUpdate();
        Assert.Equal(new Vector3(1f, 2f, 3f), go.transform.localPosition);
        Assert.Equal(Vector3.one, go.transform.localScale);
    }
}
