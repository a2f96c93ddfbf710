/*
 * Plays the intro cutscene. The camera and Eggman animators start together, and the camera
 * switches to one randomly chosen proxy. A coroutine waits out the length, then hands the camera
 * back to following mode and raises CutsceneFinished. The object follows the current character and
 * destroys itself on completion, or as soon as the run ends.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using SonicDash;
using SonicDash.Cameras;
using SonicDash.Player;

public class Cutscene : MonoBehaviour {
    [SerializeField]
    private         CameraProxy[]     m_cameraProxies;
    [SerializeField]
    private Animator[]                m_cameraAnimators;
    [SerializeField]
    private Animator                  m_eggmanAnimator;
    [SerializeField]
    private float   m_duration = 3;
    [SerializeField]
    private float   m_initialShotDuration = 2;

    public  CameraProxy[]           CameraProxies    { get { return m_cameraProxies; } }
    public  float                   Duration         { get { return m_duration; } }

    public  void                    Play(bool shortVersion) {

        // Normalized start time for the animators; with the defaults 2 and 3, the short version
        // starts at 2/3 ≈ 0.67 of each clip, which skips the initial shot.
        float fromShotDuration          = 0;
        if (shortVersion) fromShotDuration    = m_initialShotDuration / m_duration;


        for(int nACount = 0; nACount < m_cameraAnimators.Length; ++nACount){
            m_cameraAnimators[nACount].Play("Take 001", -1, fromShotDuration);
        }

        m_eggmanAnimator.Play("Eggman_Intro", -1, fromShotDuration);

        float duration                   = m_duration;
        // The wait is trimmed to match, e.g. 3 − 2 = 1 second for the short version.
        if (shortVersion) duration       -= m_initialShotDuration;

        Team.Instance.CurrentCharacter.MainTrackMovementController.TriggerIntro(shortVersion);
        StartCoroutine(this.DoPlay(duration));
    }

    private IEnumerator             DoPlay(float duration){

        float   elapsedTime = 0;
        // The int overload excludes the upper bound, so any index from 0 to Length − 1 can be
        // picked.
        int     proxyToUse  = Random.Range(0, m_cameraProxies.Length);


        HLEventDispatch.RegisterInterest("EndRunning", this);

        CameraStateMachine.Instance.SetIntroCutsceneState(m_cameraProxies[proxyToUse]);
        // The position is set in world space before parenting, so the cutscene sits at the
        // character's z and then travels with it.
        transform.position = new Vector3(0, 0, Team.Instance.CurrentCharacter.transform.position.z);
        transform.parent   = Team.Instance.CurrentCharacter.transform;

        while (elapsedTime < duration) {
            elapsedTime     += Time.deltaTime;
            yield return null;
        }

        CameraStateMachine.Instance.SetState(CameraStates.Following);
        KillCutscene();
        HLEventDispatch.GenerateEvent("CutsceneFinished");

    }

    /// <summary>
    /// Ends the cutscene early on EndRunning; this path skips the camera reset and the
    /// CutsceneFinished event that the timed path performs.
    /// </summary>
    void                            Event_EndRunning(PlayerStateWriter writer, string reason) {
        KillCutscene();
    }

    /// <summary>
    /// Drops the EndRunning interest registered in DoPlay before the object is destroyed; Unity
    /// stops the DoPlay coroutine along with the object.
    /// </summary>
    private void                    KillCutscene() {
        HLEventDispatch.UnregisterInterest("EndRunning", this);
        Destroy        (gameObject);
    }

}
