/*
 * Pushes fog and track-bend values into global shader state every frame. It enables or disables
 * the TRACKBEND_ON keyword according to device support. While a track and character exist, it
 * plays random clips from the attached Animation. These clips are filtered to those whose names
 * end in the current difficulty suffix. Clip speed follows the character's track speed multiplier.
 * After a ResetRunning event, the first clip of the next run starts halfway through.
 */
using UnityEngine;
using System.Collections.Generic;
using SonicDash;
using SonicDash.Player;
using SonicDash.Track;

/// <summary>
/// Start and Update also run in the editor. Update still sets the shader globals there and returns
/// before the animation logic when no track or team exists.
/// </summary>
[ExecuteInEditMode]
public class GlobalBendShader : MonoBehaviour {

    /// <summary>
    /// Set in Start. ZoneLighting drives the fog properties through this reference.
    /// </summary>
    public static GlobalBendShader Instance;
    public float HorizontalOffset;
    public float VerticalOffset;
	/// <summary>
	/// The shader receives the reciprocal, e.g. 10 becomes 0.1 in the _Bend vector.
	/// </summary>
	public float DistanceOffset = 10.0f;
   
    /// <summary>
    /// Multiplied with the character's track speed multiplier to give the clip playback speed.
    /// </summary>
    public float SpeedMultiplier = 1.0f;

    /// <summary>
    /// Every clip name on the Animation, gathered once in Start.
    /// </summary>
    List<string> m_allAnimationNames = new List<string>();
    /// <summary>
    /// Subset of the names ending in "_" plus the current difficulty.
    /// </summary>
    List<string> m_currentDifficultyAnimationNames = new List<string>();

    Animation m_anim;
    /// <summary>
    /// Starts at 0 while Start builds the difficulty-1 list, so the first Update with a track
    /// rebuilds the list unless the reported difficulty is 0.
    /// </summary>
    int m_currentDiff;

    /// <summary>
    /// False until the first clip of a run has been started, and reset by ResetRunning.
    /// </summary>
    bool m_firstAnimInRunStarted = false;

    bool m_trackBendSupportedOnDevice = true;

    public float FogStartDistance
    {
        get;
        set;
    }

    public float FogFadeDistance
    {
        get;
        set;
    }

    public Color FogColour
    {
        get;
        set;
    }

    // Use this for initialization
    void Start () 
	{
        Instance = this;

        // Registered at the highest priority for ResetRunning.
        HLEventDispatch.RegisterInterest("ResetRunning", this, HLEventDispatch.Priority.Highest);

        m_anim = GetComponent<Animation>();
        GenerateClipsNames();
        // Start from easy and work upwards
        GenerateClipsForDifficulty(1);

        m_trackBendSupportedOnDevice = SupportedFeatures.IsFeatureSupported(SupportedFeatures.FeatureType.TrackBendShader);

        // Starting fog values, which ZoneLighting lerps away from.
        FogStartDistance = 60.0f;
        FogFadeDistance = 140.0f;
	}
	
	void Update () 
	{
        // Set the fog
        
        
        // Fog Start Distance, 1.0f / Fog Fade Distance
        Shader.SetGlobalVector("_FogParameters", new Vector4(FogStartDistance, 1.0f / FogFadeDistance, 0, 0));
        // FogColour is the default all-zero colour until something assigns it.
        Shader.SetGlobalColor("_FogColor", FogColour);

        // Check all this and disable trackbend if necessary
        if (m_trackBendSupportedOnDevice)
        {
            Shader.EnableKeyword("TRACKBEND_ON");

            // The z component carries 1/DistanceOffset rather than the distance itself.
            Shader.SetGlobalVector("_Bend", new Vector4(HorizontalOffset, VerticalOffset, 1.0f / DistanceOffset, 0));
        }
        else
        {
            Shader.DisableKeyword("TRACKBEND_ON");
        }

        // The difficulty and speed logic below needs both the track manager and a current
        // character.
        if (TracksManager.Instance == null || Team.Instance == null || Team.Instance.CurrentCharacter == null)
        {
            return;
        }

        // Update the current difficulty
        int difficultyAtPoint = TracksManager.Instance.GetDifficultyAtCharacterPoint();
        // The candidate clip list is rebuilt only when the difficulty changes.
        if (difficultyAtPoint != m_currentDiff)
        {
            m_currentDiff = difficultyAtPoint;
            GenerateClipsForDifficulty(m_currentDiff);
        }

        float totalSpeed = SpeedMultiplier * Team.Instance.CurrentCharacter.MainTrackMovementController.SpeedMultiplier;
        // Applied to the currently assigned clip every frame. A speed of zero freezes it.
        m_anim[m_anim.clip.name].speed = totalSpeed; 

        // A new clip is chosen only after the previous one finished and while the character is
        // moving.
        if (!m_anim.isPlaying && totalSpeed != 0.0f)
        {
            // Set a new random animation to play
            m_anim.Rewind();
            // The integer Random.Range excludes its upper bound, so three names give indices 0 to
            // 2.
            int clipIndex = Random.Range(0, m_currentDifficultyAnimationNames.Count);
            m_anim.clip = m_anim.GetClip(m_currentDifficultyAnimationNames[clipIndex]);

            // If this is the first anim in a run, set it exatcly half way through
            if (m_firstAnimInRunStarted == false)
            {
                // An 8-second clip starts at 4 seconds.
                m_anim[m_anim.clip.name].time = m_anim[m_anim.clip.name].length * 0.5f;
                m_firstAnimInRunStarted = true;
            }
            
            m_anim.Play();
        }
	}

    void GenerateClipsNames()
    {
        // Get all the names of all the animations in the scene
        foreach (AnimationState state in m_anim)
        {
            m_allAnimationNames.Add(state.name);
        }
    }
    
    /// <summary>
    /// Difficulty 2 keeps names ending in "_2", such as "Bend_2", and drops "Bend_12" because that
    /// ends in "12".
    /// </summary>
    void GenerateClipsForDifficulty(int difficulty)
    {
        // Difficulties start from 1
        string difficultyAppend = "_" + difficulty.ToString();

        m_currentDifficultyAnimationNames.Clear();

        for (int i = 0; i < m_allAnimationNames.Count; ++i)
        {
            if (m_allAnimationNames[i].EndsWith(difficultyAppend))
            {
                m_currentDifficultyAnimationNames.Add(m_allAnimationNames[i]);
            }
        }
    }

    /// <summary>
    /// Stops the current clip so Update picks a fresh one, which starts halfway.
    /// </summary>
    void Event_ResetRunning()
    {
        m_anim.Stop();
        m_firstAnimInRunStarted = false;
    }
}
