/*
 * Works out once at startup which configurable features the current device supports and sets
 * Unity's quality level to match. Each serialized feature carries a bitmask of device types; after
 * SupportedDevices is ready, the bit for the current device type becomes that feature's entry in a
 * lookup dictionary. Until that coroutine finishes, IsFeatureSupported returns false for every
 * feature.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SonicDash;
using SonicDash.Utils;

namespace SonicDash
{
/// <summary>
/// Use this in combination with SupportedDevices to determine what features are supported on the current device.
/// 
///  Example:
/// 
///    SupportedFeatures.IsFeatureSupported(SupportedFeatures.FeatureType.HiResTextures)
///         will return true if the current device supports hi res textures.
/// 
/// </summary>
[RequireComponent(typeof(SupportedDevices))]
public class SupportedFeatures : MonoSingleton<SupportedFeatures>
{
    public enum FeatureType
    {
        HiResTextures, 
        Target60FPS,
        ProjectorShadows,
        DenseScenics,
        AmbientLighting,
        LowEndParticles,
        HighEndParticles,
        TrackBendShader,
        MediumQualitySetting,
        HighQualitySetting,
        Ads,
        SkyboxEnabled
    }

    /// <summary>
    /// Pairs a feature with the device types it is enabled on; the mask is indexed by each
    /// SupportedDevices.Type value and starts with every type selected.
    /// </summary>
    [Serializable]
    class Feature
    {
        [SerializeField] public FeatureType m_featureType = FeatureType.LowEndParticles;
		[SerializeField][BitMaskNonFlags(typeof(SupportedDevices.Type))] public BitFlags32 m_supportedDevices = BitFlags32.AllSelectedNonFlags<SupportedDevices.Type>();
    }

    [SerializeField] private List<Feature> m_features;
    private Dictionary<FeatureType, bool> m_supportedFeatures = new Dictionary<FeatureType, bool>();

    public static bool IsFeatureSupported(FeatureType type)
    {
        bool isSupported;
        // False when there is no instance, when startup has not finished, or when the feature is
        // not listed in m_features.
        if(Instance != null && Instance.m_supportedFeatures.TryGetValue(type, out isSupported))
        {
            return isSupported;
        }

        return false;
    }

    protected override void Awake()
    {
        base.Awake();
        StartCoroutine(StartUp());
    }
	
    IEnumerator StartUp()
    {
        yield return StartCoroutine(SupportedDevices.WaitOnInstance());
        for (int ii=0; ii<m_features.Count; ii++)
        {
            bool isSupported = m_features[ii].m_supportedDevices.isIndexSet((int)SupportedDevices.getCurrentDeviceType());
            // Each feature type may appear only once in m_features, because Dictionary.Add throws
            // on a repeated key.
            m_supportedFeatures.Add(m_features[ii].m_featureType, isSupported);
        }

        // The high setting takes precedence over medium, and a device with neither gets the low
        // level; levels are looked up by name in the project's quality list.
        if(IsFeatureSupported(FeatureType.HighQualitySetting))
        {
            QualitySettings.SetQualityLevel(Array.IndexOf(QualitySettings.names, "MobileHi"));
        }
        else if (IsFeatureSupported(FeatureType.MediumQualitySetting))
        {
            QualitySettings.SetQualityLevel(Array.IndexOf(QualitySettings.names, "MobileMed"));
        }
        else
        {
            QualitySettings.SetQualityLevel(Array.IndexOf(QualitySettings.names, "MobileLo"));
        }
    }
}
}
