using Lorsalio.Localisation;
using NUnit.Framework;
using SonicDash.Sprites;
using UnityEngine;

/// <summary>
/// Asset bundles and localisation: the boot scene's loaders reading Assets/ (the resource
/// list, the local catalog, the English string table and sprite database bundles), in the game
/// booted through the host's scenes.
/// </summary>
public class LocalisationTests : GameTest
{
    [Test]
    public void Boot_LoadsStringTableAndSpriteDatabase()
    {
        Boot();

        Assert.IsTrue(AssetBundleManager.IsReady && HLLanguageStrings.IsLoaded && SpriteDatabase.Instance.IsLoaded);
        Assert.AreEqual("km", HLLanguage.Strings.GetString(LanguageStringIdentifier.DISTANCE_UNIT_KM));
        Assert.IsNull(HLLanguage.Strings.GetString(LanguageStringIdentifier.COUNTDOWN));
        Assert.AreEqual(2, SpriteDatabase.Instance.GetAllEnabledDurableSprites().Length);
        Assert.AreEqual("Consumable01", SpriteDatabase.Instance.GetCosumeableFTUESprite().Name);
    }

    [Test]
    public void FormatNumber_GroupsWithTheTablesSeparators()
    {
        Boot();

        Assert.AreEqual("1,234,567", HLLanguage.Utilities.FormatNumber(1234567));
        Assert.AreEqual("1,234.50", HLLanguage.Utilities.FormatNumber(1234.5, 2));
    }

    [Test]
    public void LoadAsset_NotInCatalog_NeverBecomesReady()
    {
        Boot();

        AssetHandle handle = AssetManager.LoadAsset("Missing", "Assets/Dash Assets/Prefabs/Missing.prefab", typeof(GameObject));
        Engine.Step(30);

        Assert.IsNull(AssetBundleManager.LoadAssetBundleForAsset("Missing"));
        Assert.IsFalse(handle.IsReady);
        Assert.IsNull(handle.Asset);
    }

    // A bundle whose packaged file can't be read is not taken as ready (nor its version saved).
    [Test]
    public void Load_PackagedFileMissing_LeavesTheBundleNotReady()
    {
        Boot();

        AssetBundleManager.AssetBundleRef missing = new AssetBundleManager.AssetBundleRef("Missing") { m_loadSource = AssetBundleManager.AssetBundleRef.LoadSource.Package };
        AssetBundleManager.Instance.StartCoroutine(AssetBundleManager.Load(missing));
        Engine.Step(30);

        Assert.IsFalse(missing.IsLoaded);
        Assert.IsFalse(missing.IsReady);
    }
}
