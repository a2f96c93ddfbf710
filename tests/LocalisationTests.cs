using System.Collections;
using System.Reflection;
using Lorsalio.Localisation;
using NUnit.Framework;
using SonicDash.Sprites;
using UnityEngine;

/// <summary>
/// J03 asset bundles and J04 localisation: the boot scene's loaders reading Assets/ (the resource
/// list, the local catalog, the English string table and sprite database bundles).
/// </summary>
public class LocalisationTests : GameTest
{
    /// <summary>
    /// The loaders keep their state in statics for the app's lifetime; each test is a fresh launch,
    /// and leaves none of its state to the next fixture.
    /// </summary>
    [SetUp, TearDown]
    public void FreshLaunch()
    {
        foreach (System.Type type in new[] { typeof(AssetBundleManager), typeof(AssetManager), typeof(HLLanguageStrings), typeof(HLLanguage) })
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
            {
                if (field.IsInitOnly || field.IsLiteral) { continue; }
                IDictionary dictionary = field.GetValue(null) as IDictionary;
                if (dictionary != null) { dictionary.Clear(); }
                else { field.SetValue(null, field.FieldType.IsValueType ? System.Activator.CreateInstance(field.FieldType) : null); }
            }
        }
    }

    private static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    /// <summary>The boot scene's loaders, with the fields its objects carry; steps until all have loaded.</summary>
    private static void Boot()
    {
        Engine.Batch(() =>
        {
            GameObject assets = new GameObject("AssetManager");
            assets.AddComponent<AssetBundleManager>();
            assets.AddComponent<AssetManager>();
            GameObject language = new GameObject("Language");
            language.AddComponent<HLLanguageState>();
            Set(language.AddComponent<HLLanguageStrings>(), "m_stringFile", "Strings");
            HLLanguageUtilities utilities = language.AddComponent<HLLanguageUtilities>();
            Set(utilities, "m_separatorStringID", "NUMBER_SEPARATOR");
            Set(utilities, "m_decimalSeparatorStringID", "DECIMAL_SEPARATOR");
            new GameObject("SpriteDatabase").AddComponent<SpriteDatabase>();
        });
        Assert.IsTrue(Engine.RunUntil(() => AssetBundleManager.IsReady && HLLanguageStrings.IsLoaded && SpriteDatabase.Instance.IsLoaded, 600));
    }

    [Test]
    public void Boot_LoadsStringTableAndSpriteDatabase()
    {
        Boot();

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
}
