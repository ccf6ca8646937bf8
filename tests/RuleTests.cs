/*
 * Covers edge cases of the patches and helpers: text conversion around rich-text tags and an empty
 * suffix, cards and change requests that lack parts, drawer setups that don't match the expected
 * layout, the generated coin and bill meshes, and the texture loader's failure paths. Each class
 * derives from PluginTest, so the drawer setup is reset before every test and the suffix and
 * compartment settings are restored after it. That lets the tests below change those settings
 * freely.
 */
using System.Linq;
using CurrencyChanger2;
using CurrencyChanger2.Patches;
using Example;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests;

public class ConvertRules : PluginTest
{
    [Fact]
    public void TagsStayAndOnlyTheFirstPeriodOutsideThemChanges()
    {
        // The period inside the tag attribute (7.5) is left alone; outside the tags the dollar is
        // dropped, only the first period (1.2) becomes a comma, the later .3 stays, and the suffix
        // is added at the end.
        Assert.Equal("<size=7.5>1,2</size>.3 €", Extensions_ToMoneyText_Patch.Convert("<size=7.5>$1.2</size>.3"));
        // Without a dollar sign the text comes back unchanged, period included.
        Assert.Equal("12.50", Extensions_ToMoneyText_Patch.Convert("12.50"));
    }

    [Fact]
    public void OpenSizeTagsAreClosedOnlyBeforeASuffix()
    {
        Plugin.CurrencySuffix.Value = "";
        // With an empty suffix the open size tag is left unclosed, because nothing has to follow
        // it.
        Assert.Equal("12,<size=70%>50", Extensions_ToMoneyText_Patch.Convert("$12.<size=70%>50"));
    }
}

public class CardAndChangeRules : PluginTest
{
    [Fact]
    public void CardWithOneSideIsLeftAlone()
    {
        var shop = new Shop();
        Transform card = shop.Generator.m_CustomerCreditCard!.transform;
        // With the back side destroyed the card has only one child, so the spawn patch leaves the
        // front on the atlas.
        Object.Destroy(card.GetChild(1).gameObject);
        shop.Generator.SpawnCreditCard();
        Assert.Equal("CardAtlas", card.GetChild(0).GetComponent<MeshRenderer>()!.sharedMaterial!.mainTexture!.name);
    }

    [Fact]
    public void ChangeWithoutPackKeepsTheGameFlag()
    {
        var shop = new Shop();
        // A null pack gives the patch no value to check, so the flag that was passed in is kept.
        shop.ChangeManager.SpawnMoney(null!, true);
        Assert.True(shop.ChangeManager.LastSpawned.isCoin);
    }
}

public class DrawerRules : PluginTest
{
    /// <summary>
    /// Reads m_Value from either Money prefabs or MoneyPack slots, so all three lists can be
    /// checked against one expected array.
    /// </summary>
    private static float[] Values(System.Collections.Generic.IEnumerable<Component> money) =>
        money.Select(m => m is Money prefab ? prefab.m_Value : ((MoneyPack)m).m_Value).ToArray();

    private static string[] Labels(Shop shop) => shop.Drawer.m_BanknoteCanvas!.GetComponentsInChildren<TMP_Text>().Select(t => t.text).ToArray();

    private static string? MeshName(Component money) => money.GetComponentInChildren<MeshFilter>()!.sharedMesh!.name;

    [Fact]
    public void WithoutExtraCompartmentsEverySlotKeepsItsPlace()
    {
        // With the extra compartments off, slots, packs and prefabs all keep the original order,
        // the 1 slot stays at its height of 0.02, and no 2 € label is added.
        Plugin.EnableAdditionalCoinCompartments.Value = false;
        var shop = new Shop();
        shop.Drawer.Awake();
        float[] expected = { 0.01f, 0.05f, 0.1f, 0.2f, 0.5f, 1f, 5f, 10f, 20f, 50f };
        Assert.Equal(expected, Values(shop.Drawer.MoneySlots!));
        Assert.Equal(expected, Values(shop.ChangeManager.m_MoneyPacks!));
        Assert.Equal(expected, Values(shop.Generator.m_MoneyPrefabs!));
        Assert.Equal(0.02f, shop.Drawer.MoneySlots![5].transform.localPosition.y);
        Assert.Equal(new[] { "1 €", "5 €", "10 €", "20 €", "50 €", "0,01 €", "0,05 €", "0,10 €", "0,20 €", "0,50 €" }, Labels(shop));
    }

    [Fact]
    public void UnknownSlotIsLeftUnchanged()
    {
        var shop = new Shop();
        MoneyPack odd = shop.Drawer.MoneySlots![2];
        // A value that matches no known amount leaves this slot's value and mesh untouched, while
        // the slots after it are still mapped.
        odd.m_Value = 2f;
        shop.Drawer.Awake();
        Assert.Equal(2f, odd.m_Value);
        Assert.Equal("SM_Coin_10", MeshName(odd));
        Assert.Equal(0.2f, shop.Drawer.MoneySlots[3].m_Value);
    }

    [Fact]
    public void FewerThanTenLabelsAreLeftUnchanged()
    {
        var shop = new Shop();
        // With only nine labels the labels aren't rewritten, yet the extra compartments are still
        // appended to the packs.
        Object.Destroy(shop.Drawer.m_BanknoteCanvas!.transform.GetChild(9).GetComponent<TMP_Text>()!);
        shop.Drawer.Awake();
        Assert.Equal(Shop.LabelTexts.Take(9), Labels(shop));
        Assert.Equal(2f, shop.ChangeManager.m_MoneyPacks![^1].m_Value);
    }

    [Fact]
    public void WithoutADollarSlotNoCompartmentsAreAdded()
    {
        var shop = new Shop();
        // Without a slot of value 1 there is nowhere to add compartments, so packs and prefabs
        // stay at ten while the other slots are still converted.
        shop.Drawer.MoneySlots = shop.Drawer.MoneySlots!.Where(s => s.m_Value != 1f).ToArray();
        shop.Drawer.Awake();
        Assert.Equal(10, shop.ChangeManager.m_MoneyPacks!.Length);
        Assert.Equal(10, shop.Generator.m_MoneyPrefabs!.Length);
        Assert.Equal(0.2f, shop.Drawer.MoneySlots[3].m_Value);
    }

    [Fact]
    public void PrefabsAndCoinClonesWaitForTheGeneratorAndAreAddedOnALaterSetup()
    {
        var shop = new Shop();
        var prefabs = shop.Generator.m_MoneyPrefabs!;
        // With no prefabs the first Awake skips them but still converts slots and labels; once
        // they are back, the next Awake applies them and appends the coin clones.
        shop.Generator.m_MoneyPrefabs = null;
        shop.Drawer.Awake();
        Assert.Equal(0.25f, prefabs[3].m_Value);
        Assert.Equal(0.2f, shop.Drawer.MoneySlots![3].m_Value);
        Assert.Equal("0,20 €", Labels(shop)[8]);
        shop.Generator.m_MoneyPrefabs = prefabs;
        shop.Drawer.Awake();
        Assert.Equal(0.2f, prefabs[3].m_Value);
        Assert.Equal(2f, shop.Generator.m_MoneyPrefabs[^1].m_Value);
    }

    [Fact]
    public void PrefabsAreAppliedOnceUntilResetAndMappedByTheirFirstValue()
    {
        Plugin.EnableAdditionalCoinCompartments.Value = false;
        var shop = new Shop();
        shop.Drawer.Awake();
        Money quarter = shop.Generator.m_MoneyPrefabs![3];
        // The 7 survives the second Awake because prefabs are applied only once; after Reset they
        // are mapped again by the first value they had, which gives 0.2 again.
        quarter.m_Value = 7f;
        shop.Drawer.Awake();
        Assert.Equal(7f, quarter.m_Value);
        CheckoutDrawerSetup.Reset();
        shop.Drawer.Awake();
        Assert.Equal(0.2f, quarter.m_Value);
    }

    [Fact]
    public void TextureThatFailedToLoadLeavesTheLook()
    {
        var shop = new Shop();
        Money fifty = shop.Generator.m_MoneyPrefabs![9];
        // Bill5's CUSTOM file is absent, so the value is still applied but mesh and look stay;
        // Bill4's file exists and its texture replaces the look.
        Plugin.Bill5.ApplyTo(fifty);
        Assert.Equal(50f, fifty.m_Value);
        Assert.Equal("SM_50_Dollar", MeshName(fifty));
        Plugin.Bill4.ApplyTo(fifty);
        Assert.Equal("CurrencyChanger_CUSTOM", fifty.GetComponentInChildren<MeshRenderer>()!.sharedMaterial!.mainTexture!.name);
    }
}

public class MoneyMeshRules : PluginTest
{
    [Fact]
    public void CoinsBecomeCylindersAndBillsBoxesOfTheirBounds()
    {
        var shop = new Shop();
        MeshRenderer coin = shop.Generator.m_MoneyPrefabs![4].GetComponentInChildren<MeshRenderer>()!;
        MeshRenderer bill = shop.Generator.m_MoneyPrefabs[8].GetComponentInChildren<MeshRenderer>()!;
        // Both money renderers are replaced: the coin gets a cylinder with half-sizes 0.012 by
        // 0.001, the bill a box of 0.078 by 0.001 by 0.033.
        Assert.True(MoneyMeshes.ReplaceMesh(coin));
        Assert.True(MoneyMeshes.ReplaceMesh(bill));
        Bounds coinBounds = coin.GetComponent<MeshFilter>()!.sharedMesh!.bounds;
        Bounds billBounds = bill.GetComponent<MeshFilter>()!.sharedMesh!.bounds;
        AssertExtents(coinBounds, 0.012f, 0.001f, 0.012f);
        AssertExtents(billBounds, 0.078f, 0.001f, 0.033f);
        Assert.True(MoneyMeshes.IsCoinMesh(coin));
        Assert.False(MoneyMeshes.IsCoinMesh(bill));

        // Coin materials get a metallic value of 0.75 and bill materials 0.
        MoneyMeshes.PrepareMaterial(coin.material, true);
        MoneyMeshes.PrepareMaterial(bill.material, false);
        Assert.Equal(0.75f, coin.sharedMaterial!.GetFloat("_Metallic"));
        Assert.Equal(0f, bill.sharedMaterial!.GetFloat("_Metallic"));
    }

    [Fact]
    public void MeshesAreCachedByNameKeptWhenGeneratedAndOthersLeftAlone()
    {
        var shop = new Shop();
        MeshFilter prefab = shop.Generator.m_MoneyPrefabs![7].GetComponentInChildren<MeshFilter>()!;
        MeshFilter slot = shop.Drawer.MoneySlots![7].GetComponentInChildren<MeshFilter>()!;
        MoneyMeshes.ReplaceMesh(prefab.GetComponent<MeshRenderer>()!);
        MoneyMeshes.ReplaceMesh(slot.GetComponent<MeshRenderer>()!);
        // The same mesh instance on two objects shows the cache keyed by name.
        Assert.Same(prefab.sharedMesh, slot.sharedMesh);
        // Replacing an already generated mesh still reports true and keeps that mesh.
        Assert.True(MoneyMeshes.ReplaceMesh(slot.GetComponent<MeshRenderer>()!));
        Assert.Same(prefab.sharedMesh, slot.sharedMesh);

        Mesh generated = prefab.sharedMesh!;
        // Once the cached mesh is destroyed, the next replacement builds a new one instead of
        // returning the destroyed one.
        Object.Destroy(generated);
        MeshFilter other = new Shop().Generator.m_MoneyPrefabs![7].GetComponentInChildren<MeshFilter>()!;
        MoneyMeshes.ReplaceMesh(other.GetComponent<MeshRenderer>()!);
        Assert.NotSame(generated, other.sharedMesh);

        MeshRenderer wall = shop.Drawer.transform.GetChild(0).GetComponent<MeshRenderer>()!;
        // A mesh that is not money is left as it is, and the call returns false.
        Assert.False(MoneyMeshes.ReplaceMesh(wall));
        Assert.Equal("SM_Drawer", wall.GetComponent<MeshFilter>()!.sharedMesh!.name);
    }

    private static void AssertExtents(Bounds bounds, float x, float y, float z)
    {
        // Five decimal places allow for float rounding in the generated vertices.
        Assert.Equal(x, bounds.extents.x, 5);
        Assert.Equal(y, bounds.extents.y, 5);
        Assert.Equal(z, bounds.extents.z, 5);
    }
}

public class TextureLoaderRules : PluginTest
{
    [Fact]
    public void MissingOrBrokenImagesGiveNull()
    {
        // An unknown texture name, a missing custom file and a file that is not an image each give
        // null.
        Assert.Null(TextureLoader.Load("NoSuchTexture", "Coin1"));
        Assert.Null(TextureLoader.Load("CUSTOM", "Missing"));
        Assert.Null(TextureLoader.Load("CUSTOM", "Broken"));
    }
}
