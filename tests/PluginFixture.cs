using System;
using System.IO;
using BepInEx;
using CurrencyChanger2;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>
/// Starts the plug-in once per run, as BepInEx does, on a config file a user has edited: Bill4 takes
/// a CUSTOM texture that exists, Bill5 one that is missing.
/// </summary>
public sealed class PluginFixture
{
    public static readonly string ConfigFolder = Path.Combine(Path.GetTempPath(), "CurrencyChanger2Tests-" + Guid.NewGuid());

    public PluginFixture()
    {
        string custom = Path.Combine(ConfigFolder, "CurrencyChanger2");
        Directory.CreateDirectory(custom);
        File.WriteAllText(Path.Combine(ConfigFolder, Plugin.Guid + ".cfg"), "[Bill4]\nTexture = CUSTOM\n\n[Bill5]\nTexture = CUSTOM\n");
        using (Stream png = typeof(Plugin).Assembly.GetManifestResourceStream("Bill")!)
        using (FileStream file = File.Create(Path.Combine(custom, "Bill4.png")))
            png.CopyTo(file);
        File.WriteAllText(Path.Combine(custom, "Broken.png"), "no image");
        Paths.ConfigPath = ConfigFolder;
        new Plugin().Load();
    }
}

[CollectionDefinition("Plugin")]
public sealed class PluginCollection : ICollectionFixture<PluginFixture> { }

/// <summary>
/// Each test gets a drawer setup that applies the prefabs again and the default settings back.
/// </summary>
[Collection("Plugin")]
public abstract class PluginTest : IDisposable
{
    protected PluginTest() => CheckoutDrawerSetup.Reset();

    public void Dispose()
    {
        Plugin.EnableAdditionalCoinCompartments.Value = true;
        Plugin.CurrencySuffix.Value = " €";
    }
}
