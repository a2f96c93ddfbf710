/*
 * Plays an instance of the cutscene prefab on every StartRunning event, the full version the first
 * time and the short version afterwards.
 */
using System;
using UnityEngine;

public class IntroCutscene : MonoSingleton<IntroCutscene>
{
    protected override void Awake()
    {
        base.Awake();
        HLEventDispatch.RegisterInterest("StartRunning", this);
    }

    private void Event_StartRunning()
    {
        GameObject cutsceneObject = (UnityEngine.Object.Instantiate(this.m_cutscenePrefab.gameObject) as GameObject);
        Cutscene cutscene = cutsceneObject.GetComponent<Cutscene>();
        cutscene.Play(this.m_shortVersion);

        // This is set only after Play, so the first run gets the full version.
        this.m_shortVersion = true;
    }

    [SerializeField]
    private Cutscene m_cutscenePrefab;

    private bool m_shortVersion;
}
