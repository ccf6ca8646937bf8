/*
 * Plain stand-in for the supermarket game's own classes that the plug-in patches or reads. The
 * methods do the dollar formatting and bookkeeping that the patches build on; they are kept from
 * being inlined, as the game's native methods are, so that Harmony can patch them.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using TMPro;
using UnityEngine;

public static class Extensions
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ToMoneyText(this float money) => "$" + money.ToString("0.00", CultureInfo.InvariantCulture);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ToMoneyText(this float money, TMP_Text text) => text.text = "$" + money.ToString("0.00", CultureInfo.InvariantCulture);
}

public class PriceTag : MonoBehaviour
{
    public TMP_Text? m_PriceText;

    public PriceTag(IntPtr ptr) : base(ptr) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EnableTag() => m_PriceText!.text = "$-";

    /// <summary>
    /// Writes the price with smaller cents, for example $12.<size=70%>50.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetPrice(float price)
    {
        string text = price.ToString("0.00", CultureInfo.InvariantCulture);
        m_PriceText!.text = "$" + text[..^3] + ".<size=70%>" + text[^2..];
    }
}

public class PosTerminal : MonoBehaviour
{
    public PosTerminal(IntPtr ptr) : base(ptr) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() { }
}

public class Money : MonoBehaviour
{
    public float m_Value;

    public Money(IntPtr ptr) : base(ptr) { }
}

public class MoneyPack : MonoBehaviour
{
    public float m_Value;

    public MoneyPack(IntPtr ptr) : base(ptr) { }
}

public class MoneyGenerator : MyBox.Singleton<MoneyGenerator>
{
    public Il2CppReferenceArray<Money>? m_MoneyPrefabs;
    public GameObject? m_CustomerCreditCard;

    public MoneyGenerator(IntPtr ptr) : base(ptr) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnCreditCard() => m_CustomerCreditCard!.SetActive(true);
}

public class CheckoutChangeManager : MonoBehaviour
{
    public Il2CppReferenceArray<MoneyPack>? m_MoneyPacks;
    /// <summary>
    /// What the last SpawnMoney and DespawnMoney calls were given.
    /// </summary>
    public (MoneyPack moneyPack, bool isCoin) LastSpawned, LastDespawned;

    public CheckoutChangeManager(IntPtr ptr) : base(ptr) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnMoney(MoneyPack moneyPack, bool isCoin) => LastSpawned = (moneyPack, isCoin);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DespawnMoney(MoneyPack moneyPack, bool isCoin) => LastDespawned = (moneyPack, isCoin);
}

public class CheckoutDrawer : MonoBehaviour
{
    public Il2CppReferenceArray<MoneyPack>? MoneySlots;
    public GameObject? m_BanknoteCanvas;

    public CheckoutDrawer(IntPtr ptr) : base(ptr) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() { }
}
