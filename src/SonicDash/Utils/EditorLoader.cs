/*
 * Editor-scene coroutine that turns the TemplateSections placed in a scene into ordered gameplay
 * for the tracks. It splits the sections into rail, enerbeam and main lists, sorts each list by
 * object name and hides them all. It then loads the game scene, unless m_falseEditor is set, and
 * "s_tracks" additively. Each list goes to the TracksManager found after loading. The main list is
 * padded with m_amountToFill copies of m_fillSection, and the rail and enerbeam lists are passed
 * only when they are not empty.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using UnityEngine;

using SonicDash.Templates;
using SonicDash.Track;

namespace SonicDash.Utils
{
    public class EditorLoader : MonoBehaviour
    {
        public const string EditorSceneNameStart = "s_editor";

        /// <summary>
        /// When true, the game scene is not loaded and GlobalBendShader is left enabled.
        /// </summary>
        public bool m_falseEditor = false;

        [SerializeField]
        private string m_gameSceneName = String.Empty;

        [SerializeField]
        private TemplateSection m_fillSection;

        [SerializeField]
        private int m_amountToFill;

        public IEnumerator LoadScene()
        {
            List<TemplateSection> tSections = new List<TemplateSection>(FindObjectsOfType<TemplateSection>());
            List<TemplateSection> tRailSections = new List<TemplateSection>();
            List<TemplateSection> tEnerbeamSections = new List<TemplateSection>();

            // Walks backwards so that RemoveAt does not shift entries that have not been visited
            // yet.
            for (int i = tSections.Count; i > 0; i--)
            {
                if (tSections[i - 1].m_type == Track.Track.Type.Rails)
                {
                    tRailSections.Add(tSections[i - 1]);
                    tSections.RemoveAt(i - 1);
                }
                else if (tSections[i - 1].m_type == Track.Track.Type.Enerbeam)
                {
                    tEnerbeamSections.Add(tSections[i - 1]);
                    tSections.RemoveAt(i - 1);
                }
            }

            //Sort sections by ID to ensure the order is correct
            tSections.Sort((TemplateSection x, TemplateSection y) => { return String.Compare(x.name, y.name); });
            // String.Compare(string, string) compares culture-sensitively character by character,
            // so "Section10" sorts before "Section2".
            tRailSections.Sort((TemplateSection x, TemplateSection y) => { return String.Compare(x.name, y.name); });
            tEnerbeamSections.Sort((TemplateSection x, TemplateSection y) => { return String.Compare(x.name, y.name); });

            //Hide all sections
            for (int i = 0; i < tSections.Count; i++)
            {
                tSections[i].gameObject.SetActive(false);
            }

            for (int i = 0; i < tRailSections.Count; i++)
            {
                tRailSections[i].gameObject.SetActive(false);
            }

            for (int i = 0; i < tEnerbeamSections.Count; i++)
            {
                tEnerbeamSections[i].gameObject.SetActive(false);
            }

            if (!m_falseEditor)
            {
                //Load the game scene
                Application.LoadLevelAdditive(m_gameSceneName);
                // Waits a frame so that objects from the additively loaded scene exist before they
                // are searched for.
                yield return null;
            }

            Application.LoadLevelAdditive("s_tracks");
            yield return null;

            // FindObjectOfType returns null when no TracksManager was loaded, and the call below
            // then throws NullReferenceException.
            TracksManager tManager = FindObjectOfType<TracksManager>();
            // For example, 4 placed main sections and m_amountToFill 3 give 7 entries, and the
            // last 3 are all m_fillSection.
            TemplateSection[] newSections = new TemplateSection[tSections.Count + m_amountToFill];
            tSections.CopyTo(newSections, 0);
            for (int i = 0; i < m_amountToFill; i++)
            {
                newSections[i + tSections.Count] = m_fillSection;
            }
            tManager.SetOrderedGameplayForTrack(Track.Track.Type.Main, newSections, true, true);

            if (tRailSections.Count > 0)
            {
                TemplateSection[] newRailSections = new TemplateSection[tRailSections.Count];
                tRailSections.CopyTo(newRailSections);
                tManager.SetOrderedGameplayForTrack(Track.Track.Type.Rails, newRailSections, true, true);
            }

            if (tEnerbeamSections.Count > 0)
            {
                TemplateSection[] newEnerbeamSections = new TemplateSection[tEnerbeamSections.Count];
                tEnerbeamSections.CopyTo(newEnerbeamSections);
                tManager.SetOrderedGameplayForTrack(Track.Track.Type.Enerbeam, newEnerbeamSections, true, true);
            }

            if (!m_falseEditor)
            {
                // GetComponent returns null when no GlobalBendShader is on this object, and
                // setting enabled then throws.
                GetComponent<GlobalBendShader>().enabled = false;
            }
        }
    }
}
