/*
 * Reconfigures a cash register drawer when it wakes: a Harmony postfix on CheckoutDrawer.Awake
 * calls Setup, which matches each money slot to a bill or coin config by its value, maps the slot
 * labels by sibling order, and applies the configs to slots, labels and the money generator's
 * prefabs. With the extra compartments option on, the $1 bill slot is moved away and replaced by a
 * divider and two clones of the 50 cent slot, which are added to the change manager's packs, while
 * clones of the 50 cent prefab take the $1 prefab's place in the generator. Static state outlives
 * a single drawer: Reset clears the prefab flag and the two coin prefab clones, but not the cache
 * of original prefab values. Failures are logged instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;
using MyBox;
using TMPro;
using BepInEx.Logging;
using BepInEx.Core.Logging.Interpolation;
using HarmonyLib;
namespace CurrencyChanger2;
public static class CheckoutDrawerSetup
{
    /// <summary>
    /// Set only when ApplyToPrefabs found a ready generator, so prefabs are changed once; while it
    /// stays false, every Setup tries again.
    /// </summary>
    private static bool prefabsApplied;

    //Our own clones of the 50 cent prefab, registered with the game's money generator.
    private static Money coin6Prefab;
    private static Money coin7Prefab;

    /// <summary>
    /// The index of a value picks the config at the same index in ConfigForOriginalValue, so the
    /// order must match Coin1..Coin5 and Bill1..Bill5; for example 0.25 is index 3 and maps to
    /// Coin4.
    /// </summary>
    private static readonly float[] CoinValues = { 0.01f, 0.05f, 0.1f, 0.25f, 0.5f };
    private static readonly float[] BillValues = { 1f, 5f, 10f, 20f, 50f };

    //Remembers the original value of every prefab by native pointer.
    private static readonly Dictionary<IntPtr, float> originalPrefabValues = new();

    /// <summary>
    /// Reset does not clear this, so the label list is logged once per process.
    /// </summary>
    private static bool loggedLabels;

    /// <summary>
    /// Makes the next Setup apply the configs to the prefabs again and create new coin clones;
    /// originalPrefabValues is kept so already changed prefabs still map back to their original
    /// config.
    /// </summary>
    public static void Reset()
    {
        prefabsApplied = false;
        coin6Prefab = null;
        coin7Prefab = null;
    }

    /// <summary>
    /// Mathf.Approximately tolerates float rounding; coins are checked before bills, and a value in
    /// neither table, such as 2, gives null, which callers treat as unknown and leave unchanged.
    /// </summary>
    private static Plugin.IMoneyConfig ConfigForOriginalValue(float value)
    {
        for (int i = 0; i < CoinValues.Length; i++)
        {
            if (Mathf.Approximately(value, CoinValues[i])) return new Plugin.IMoneyConfig[] { Plugin.Coin1, Plugin.Coin2, Plugin.Coin3, Plugin.Coin4, Plugin.Coin5 }[i];
        }
        for (int i = 0; i < BillValues.Length; i++)
        {
            if (Mathf.Approximately(value, BillValues[i])) return new Plugin.IMoneyConfig[] { Plugin.Bill1, Plugin.Bill2, Plugin.Bill3, Plugin.Bill4, Plugin.Bill5 }[i];
        }
        return null;
    }

    //The value a prefab had the first time it was looked at, before we changed anything.
    private static float OriginalValue(Money prefab)
    {
        // The first read is cached for good, so it must happen before a config changes m_Value;
        // for example a prefab first seen at 0.25 still maps to Coin4 after its value was set to
        // 0.2.
        if (!originalPrefabValues.TryGetValue(prefab.Pointer, out var value))
        {
            value = prefab.m_Value;
            originalPrefabValues[prefab.Pointer] = value;
        }
        return value;
    }

    public static void Setup(CheckoutDrawer drawer)
    {
        if (drawer.MoneySlots is null || drawer.MoneySlots.Length == 0)
        {
            Plugin.StaticLogger.LogError("CheckoutDrawer has no money slots, the drawer is left unchanged.");
            return;
        }

        var slots = new List<(MoneyPack pack, Plugin.IMoneyConfig config)>();
        foreach (var slot in drawer.MoneySlots)
        {
            if (slot == null) continue;
            // Slots are matched by their current m_Value, not through the prefab cache.
            var config = ConfigForOriginalValue(slot.m_Value);
            if (config is null)
            {
                Plugin.StaticLogger.LogWarning($"Unknown money slot '{slot.gameObject.name}' with value {slot.m_Value}, it is left unchanged.");
                continue;
            }
            slots.Add((slot, config));
        }

        // Labels are collected before the extra compartments are built, so the $1 label can be
        // handed over to the new coin slots.
        var labels = FindLabels(drawer);

        if (!prefabsApplied)
        {
            prefabsApplied = ApplyToPrefabs();
        }

        // FirstOrDefault on the tuple list yields a default tuple when nothing matches, so a
        // missing slot shows up as a null pack.
        var bill1 = slots.FirstOrDefault(x => x.config == Plugin.Bill1).pack;
        var coin5 = slots.FirstOrDefault(x => x.config == Plugin.Coin5).pack;

        if (Plugin.EnableAdditionalCoinCompartments.Value)
        {
            if (bill1 == null || coin5 == null)
            {
                Plugin.StaticLogger.LogError("Could not find the $1 bill or 50 cent slot, additional coin compartments are disabled.");
            }
            else
            {
                // When the label lookup failed, bill1Label stays null and InitExtraCompartments
                // skips the labels.
                labels.TryGetValue(Plugin.Bill1, out var bill1Label);
                InitExtraCompartments(drawer, bill1, coin5, bill1Label);
                // Taking the $1 slot and its label out keeps the loop below from giving them the
                // Bill1 config, since that label now belongs to a new coin slot.
                slots.RemoveAll(x => x.config == Plugin.Bill1);
                labels.Remove(Plugin.Bill1);
            }
        }

        foreach (var (pack, cfg) in slots)
        {
            cfg.ApplyTo(pack);
            if (labels.TryGetValue(cfg, out var label)) cfg.ApplyTo(label);
        }
    }

    //Changes the Money prefabs of the game's money generator. Returns false if the money
    //generator is not set up yet.
    private static bool ApplyToPrefabs()
    {
        var generator = MyBox.Singleton<MoneyGenerator>.Instance;
        if (generator == null || generator.m_MoneyPrefabs is null)
        {
            Plugin.StaticLogger.LogWarning("MoneyGenerator not ready, money prefabs are left unchanged for now.");
            return false;
        }

        foreach (var prefab in generator.m_MoneyPrefabs)
        {
            if (prefab == null) continue;
            // The clones are given the Coin6 and Coin7 configs in InitExtraCompartments; matching
            // them by value would treat them as 50 cent coins.
            if (prefab == coin6Prefab || prefab == coin7Prefab) continue; //already set up with final values
            var config = ConfigForOriginalValue(OriginalValue(prefab));
            if (config is null)
            {
                Plugin.StaticLogger.LogWarning($"Unknown money prefab '{prefab.gameObject.name}' with value {prefab.m_Value}, it is left unchanged.");
                continue;
            }
            config.ApplyTo(prefab);
        }
        // True even when some prefabs were unknown, so only a missing generator causes a retry.
        return true;
    }

    /// <summary>
    /// Maps the text children of the drawer's banknote canvas, in their sibling order, to the
    /// bill and coin configs.
    /// </summary>
    private static Dictionary<Plugin.IMoneyConfig, TMP_Text> FindLabels(CheckoutDrawer drawer)
    {
        var dict = new Dictionary<Plugin.IMoneyConfig, TMP_Text>();
        var canvas = drawer.m_BanknoteCanvas;
        if (canvas == null)
        {
            Plugin.StaticLogger.LogWarning("CheckoutDrawer has no banknote canvas, the slot labels are left unchanged.");
            return dict;
        }

        var labels = new List<TMP_Text>();
        var parent = canvas.transform;
        // Only direct children are read, in sibling order; children without a TMP_Text are skipped
        // and do not take a place in the order.
        for (int i = 0; i < parent.childCount; i++)
        {
            var t = parent.GetChild(i).GetComponent<TMP_Text>();
            if (t != null) labels.Add(t);
        }

        //Log the labels found, only once.
        if (!loggedLabels)
        {
            loggedLabels = true;
            Plugin.StaticLogger.LogInfo("Drawer labels: " + string.Join(", ", labels.Select(t => $"'{t.text}'")));
        }

        var order = new[] { Plugin.Bill1, Plugin.Bill2, Plugin.Bill3, Plugin.Bill4, Plugin.Bill5, Plugin.Coin1, Plugin.Coin2, Plugin.Coin3, Plugin.Coin4, Plugin.Coin5 };
        // With fewer than ten labels the empty dictionary means no label is changed and the new
        // coin slots get no label.
        if (labels.Count < order.Length)
        {
            Plugin.StaticLogger.LogWarning($"Expected {order.Length} slot labels, found {labels.Count}. The slot labels are left unchanged.");
            return dict;
        }
        for (int i = 0; i < order.Length; i++)
        {
            //When there are more than expected, the first ones are used and the rest are left as-is.
            dict[order[i]] = labels[i];
        }
        return dict;
    }

    /// <summary>
    /// Copies the renderer's shared materials, so that recoloring one object doesn't recolor
    /// the others that share them.
    /// </summary>
    private static Material[] CopyMaterials(MeshRenderer renderer)
    {
        // Null entries stay null so the material slots keep their positions.
        return renderer.sharedMaterials.Select(m => m == null ? null : new Material(m)).ToArray();
    }

    private static void UseOwnMaterials(GameObject go)
    {
        // The true argument includes inactive children, so every renderer in the hierarchy gets
        // copies.
        foreach (var renderer in go.GetComponentsInChildren<MeshRenderer>(true))
        {
            renderer.sharedMaterials = CopyMaterials(renderer);
        }
    }

    /// <summary>
    /// Moves the $1 bill slot out of the drawer and puts a divider and two additional coin
    /// slots, cloned from the 50 cent slot, in its place.
    /// </summary>
    private static void InitExtraCompartments(CheckoutDrawer drawer, MoneyPack bill1, MoneyPack coin5, TMP_Text bill1Label)
    {
        var drawerTr = drawer.transform;

        // The divider and both new slots are laid out around this point: slots at z minus and plus
        // 0.035, divider between them.
        var coinOrigin = bill1.transform.localPosition;

        var divider = GameObject.CreatePrimitive(PrimitiveType.Cube);
        divider.name = "CurrencyChanger Divider";
        UnityEngine.Object.Destroy(divider.GetComponent<Collider>());
        divider.transform.localScale = new Vector3(0.072f, 0.03f, 0.01f);
        // SetParent keeps the world transform here, so the scale set above stays a world size,
        // while the position set after parenting is in drawer space.
        divider.transform.SetParent(drawerTr);
        divider.transform.localPosition = new Vector3(coinOrigin.x, 0.036f, coinOrigin.z);
        // Only the drawer's yaw is used, so the divider stays upright even if the drawer is
        // tilted.
        divider.transform.rotation = Quaternion.Euler(0f, drawerTr.eulerAngles.y, 0f);

        //Give the divider its own black material, based on the material of the drawer's
        //first child.
        var drawerWall = drawerTr.GetChild(0).GetComponentInChildren<MeshRenderer>();
        if (drawerWall != null)
        {
            var material = new Material(drawerWall.sharedMaterial);
            material.color = Color.black;
            divider.GetComponent<MeshRenderer>().sharedMaterial = material;
        }

        //Move the $1 bill slot out of the way.
        bill1.transform.localPosition = new Vector3(0f, -10f, 0f);

        // The true argument lets an inactive parent manager be found too.
        var manager = drawer.GetComponentInParent<CheckoutChangeManager>(true);
        var coin6Slot = CloneCoinSlot(coin5, drawerTr, new Vector3(coinOrigin.x, 0.04f, coinOrigin.z - 0.035f));
        var coin7Slot = CloneCoinSlot(coin5, drawerTr, new Vector3(coinOrigin.x, 0.04f, coinOrigin.z + 0.035f));

        //Replace the $1 bill slot with the new slots in the CheckoutChangeManager's money packs.
        if (manager != null)
        {
            // With no existing packs the list holds only the two new ones; otherwise null entries
            // and the $1 slot are dropped.
            var list = manager.m_MoneyPacks is null ? new List<MoneyPack>() : manager.m_MoneyPacks.Where(x => x != null && x != bill1).ToList();
            list.Add(coin6Slot.GetComponent<MoneyPack>());
            list.Add(coin7Slot.GetComponent<MoneyPack>());
            manager.m_MoneyPacks = list.ToArray();
        }
        else
        {
            Plugin.StaticLogger.LogWarning("No CheckoutChangeManager found for the drawer, the additional coins cannot be given as change.");
        }

        //Register our own clones of the 50 cent prefab as new money prefabs, once the money
        //generator is ready.
        var generator = MyBox.Singleton<MoneyGenerator>.Instance;
        if ((coin6Prefab == null || coin7Prefab == null) && generator != null && generator.m_MoneyPrefabs != null)
        {
            var prefabs = generator.m_MoneyPrefabs.Where(x => x != null).ToList();
            // Matching goes through the original value cache, so the 50 cent prefab is found even
            // after its value was changed.
            var coin5Prefab = prefabs.FirstOrDefault(x => ConfigForOriginalValue(OriginalValue(x)) == Plugin.Coin5);
            //The $1 bill prefab is taken out of the money generator.
            prefabs.RemoveAll(x => ConfigForOriginalValue(OriginalValue(x)) == Plugin.Bill1);
            if (coin5Prefab != null)
            {
                coin6Prefab = UnityEngine.Object.Instantiate(coin5Prefab.gameObject).GetComponent<Money>();
                coin7Prefab = UnityEngine.Object.Instantiate(coin5Prefab.gameObject).GetComponent<Money>();
                UseOwnMaterials(coin6Prefab.gameObject);
                UseOwnMaterials(coin7Prefab.gameObject);
                prefabs.Add(coin6Prefab);
                prefabs.Add(coin7Prefab);
            }
            else
            {
                Plugin.StaticLogger.LogError("Could not find the 50 cent money prefab, customers will not get the additional coins as change.");
            }
            generator.m_MoneyPrefabs = prefabs.ToArray();
        }
        // These run on every call, so the shared prefab clones, once they exist, take the current
        // Coin6 and Coin7 configs again for each drawer.
        Plugin.Coin6.ApplyTo(coin6Slot.GetComponent<MoneyPack>());
        Plugin.Coin7.ApplyTo(coin7Slot.GetComponent<MoneyPack>());
        if (coin6Prefab != null && coin7Prefab != null)
        {
            Plugin.Coin6.ApplyTo(coin6Prefab);
            Plugin.Coin7.ApplyTo(coin7Prefab);
        }

        //Reuse the $1 label for the first new slot and a clone of it, moved level with the
        //divider along the line between the new slots, for the second one, and pin both.
        if (bill1Label != null)
        {
            var label2 = UnityEngine.Object.Instantiate(bill1Label.gameObject, bill1Label.transform.parent).GetComponent<TMP_Text>();
            var direction = (coin7Slot.transform.position - coin6Slot.transform.position).normalized;
            // Only the part of the label to divider offset along the line between the slots is
            // used; for an offset of (0.02, 0, -0.03) and a direction of (0, 0, 1), separation is
            // -0.03, so the copy moves 0.03 back along z and keeps its sideways offset.
            float separation = Vector3.Dot(divider.transform.position - bill1Label.transform.position, direction);
            label2.transform.position = bill1Label.transform.position + direction * separation;

            PinTransform(bill1Label.gameObject);
            PinTransform(label2.gameObject);

            Plugin.Coin6.ApplyTo(bill1Label);
            Plugin.Coin7.ApplyTo(label2);
        }
    }

    /// <summary>
    /// Creates a copy of the 50 cent slot at a new local position in the drawer.
    /// </summary>
    private static GameObject CloneCoinSlot(MoneyPack coin5, Transform parent, Vector3 localPosition)
    {
        // The clone is parented afterwards and its local pose overwritten, so where the source
        // sits in the world does not matter.
        var go = UnityEngine.Object.Instantiate(coin5.gameObject);
        go.transform.SetParent(parent);
        go.transform.localPosition = localPosition;
        go.transform.localRotation = coin5.transform.localRotation;
        go.transform.localScale = coin5.transform.localScale;
        //Reset the local position of the first child's first child.
        if (go.transform.childCount > 0 && go.transform.GetChild(0).childCount > 0)
        {
            go.transform.GetChild(0).GetChild(0).localPosition = Vector3.zero;
        }
        // Activated explicitly so the clone is visible even if the source slot was inactive.
        go.SetActive(true);
        go.AddComponent<CurrencyChanger2.GoofyAhhCustomComponents.Activator>();
        UseOwnMaterials(go);
        return go;
    }

    private static void PinTransform(GameObject go) => GoofyAhhCustomComponents.TransformDefiner.AddToGameObject(go);
}

[HarmonyPatch(typeof(CheckoutDrawer), nameof(CheckoutDrawer.Awake))]
public static class CheckoutDrawer_Awake_Patch
{
    /// <summary>
    /// Runs after each CheckoutDrawer.Awake, so every drawer that wakes is set up.
    /// </summary>
    public static void Postfix(CheckoutDrawer __instance)
    {
        // Any exception from Setup is logged here instead of leaving Awake.
        try
        {
            CheckoutDrawerSetup.Setup(__instance);
        }
        catch (Exception ex)
        {
            Plugin.StaticLogger.LogError($"Could not set up the cash drawer: {ex}");
        }
    }
}
