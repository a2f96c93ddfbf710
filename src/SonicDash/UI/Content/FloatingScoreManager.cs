/*
 * Shows floating score labels on a UI canvas at a point that follows the current character.
 * LateUpdate projects the character's world position through the main camera's viewport into the
 * canvas camera's world space. The result is cached as m_sourceOrigin. ShowScore acts only on
 * enemy scores. It adds to the last label when that label has the same criteria, is still active,
 * and the character is in the same lane. Otherwise it advances round-robin to the next label and
 * starts it at the cached origin.
 */
using System.Collections.Generic;
using UnityEngine;

using SonicDash;
using SonicDash.Player;
using SonicDash.Track;
using SonicDash.Cameras;
using SonicDash.Gameplay;
using static SonicDash.Gameplay.Scoring;

namespace SonicDash.UI.Content
{
    public class FloatingScoreManager : MonoSingleton<FloatingScoreManager>
    {
        /// <summary>
        /// Its worldCamera is required for projection. Without it, the cached origin is kept.
        /// </summary>
        [SerializeField]
        Canvas m_canvas;
        [SerializeField]
        Color m_ringColor = Color.black;
        [SerializeField]
        Color m_orbColor = Color.black;
        [SerializeField]
        Color m_enemyColor = Color.black;
        /// <summary>
        /// Used as a ring buffer of reusable labels.
        /// </summary>
        [SerializeField]
        FloatingScoreLabel[] m_floatingScoreLabels;

        /// <summary>
        /// Index of the label most recently started.
        /// </summary>
        int m_lastLabelScoreUsedIndex;
        /// <summary>
        /// Lane the character was in when the last label was started.
        /// </summary>
        TrackPiece.Lane m_laneLastLabelShown;

        GameObject m_ingameOrigin;
        /// <summary>
        /// Last computed canvas position, reused whenever it cannot be recomputed.
        /// </summary>
        Vector3 m_sourceOrigin;

        /// <summary>
        /// Any criteria other than EnemiesDestroyed returns without showing anything.
        /// </summary>
        public void ShowScore(int score, ScoreCriteria criteria)
        {

            if (criteria == ScoreCriteria.EnemiesDestroyed)
            {
                // A null lane becomes the enum's default value.
                TrackPiece.Lane currentLane = Team.Instance.CurrentCharacter.CurrentLane.GetValueOrDefault();


                FloatingScoreLabel currentLabel = m_floatingScoreLabels[m_lastLabelScoreUsedIndex];
                bool sameLaneAsLastLabel = m_laneLastLabelShown == currentLane;

                // Consecutive kills in the same lane accumulate on one visible label instead of
                // spawning new ones.
                if (currentLabel.Criteria == criteria && currentLabel.isActiveAndEnabled && sameLaneAsLastLabel)
                {
                    currentLabel.UpdateScoreLabel(score);
                }
                else
                {

                    // This branch is entered only for EnemiesDestroyed, so the switch selects
                    // m_enemyColor.
                    Color labelColour = m_ringColor;
                    switch (criteria)
                    {
                        case (ScoreCriteria.RingsCollected):
                            labelColour = m_ringColor;
                            break;

                        case (ScoreCriteria.OrbsCollected):
                            labelColour = m_orbColor;
                            break;

                        case (ScoreCriteria.EnemiesDestroyed):
                            labelColour = m_enemyColor;
                            break;
                    }

                    // Advances and wraps: with four labels, index 3 moves to 0.
                    m_lastLabelScoreUsedIndex = (++m_lastLabelScoreUsedIndex) % m_floatingScoreLabels.Length;
                    m_laneLastLabelShown = currentLane;

                    // The label's parent is placed at the cached origin before the new score
                    // starts.
                    m_floatingScoreLabels[m_lastLabelScoreUsedIndex].transform.parent.position = m_sourceOrigin;
                    m_floatingScoreLabels[m_lastLabelScoreUsedIndex].NewScoreLabel(score, criteria, labelColour);
                }
            }
        }

        void Start()
        {
            HLEventDispatch.RegisterInterest("StartRunning", this);
            HLEventDispatch.RegisterInterest("ExitTunnel", this);
        }

        void Update()
        {
            // Picks up the current character when no origin object is set yet.
            if (m_ingameOrigin == null)
            {
                m_ingameOrigin = Team.Instance.CurrentCharacter.gameObject;
            }
        }

        void Event_StartRunning()
        {
            // Re-reads the current character's object when a run starts.
            m_ingameOrigin = Team.Instance.CurrentCharacter.gameObject;
        }

        void Event_ExitTunnel()
        {
            // Re-reads the current character's object on leaving a tunnel.
            m_ingameOrigin = Team.Instance.CurrentCharacter.gameObject;
        }

        /// <summary>
        /// Running in LateUpdate uses positions after this frame's Update movement.
        /// </summary>
        public void LateUpdate()
        {
            m_sourceOrigin = FindFloatingScoreSource(m_ingameOrigin, 0f);
        }

        Vector3 FindFloatingScoreSource(GameObject sourceObject, float sourceOffset)
        {

            // Without a source object or canvas camera, the previous origin is returned unchanged.
            if (sourceObject == null || m_canvas.worldCamera == null)
            {
                return m_sourceOrigin;
            }

            Vector3 objPos = sourceObject.transform.position;
            Vector3 viewportPoint = Vector3.zero;
            Vector3 sourceWorldPoint = m_sourceOrigin;


            Camera gameCamera = CameraController.Instance.MainCamera;
            // Viewport coordinates run from 0 to 1, so a character at screen centre maps to (0.5,
            // 0.5) and then to the centre of the canvas camera's view.
            viewportPoint = gameCamera.WorldToViewportPoint(objPos);
            sourceWorldPoint = m_canvas.worldCamera.ViewportToWorldPoint(viewportPoint);
            // The point is flattened onto the canvas plane, then lifted by the offset.
            sourceWorldPoint.z = 0;
            sourceWorldPoint.y += sourceOffset;

            return sourceWorldPoint;


        }


    }

}
