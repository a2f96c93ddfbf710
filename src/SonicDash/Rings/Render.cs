/*
 * Draws queued rings as camera-facing billboards that share one flip-book texture. Rings are
 * queued through AddSequence or AddRing. RenderSequences, run from Update in batched mode,
 * advances a frame counter per ring type, writes that frame's UVs into the type's own copy of the
 * ring mesh, draws every active ring and then empties the queue. All state is static, so every
 * Render component shares one queue, one material and one mesh set. SetMaterialAndMesh, called
 * from Start, must run before anything can be drawn.
 */
namespace SonicDash.Rings
{
    using SonicDash.Cameras;

    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class Render : MonoBehaviour
    {
        #region Types
        /// <summary>
        /// Batched queues draws with Graphics.DrawMesh for Unity's cameras to render later;
        /// Immediate draws at once with DrawMeshNow, aimed at Camera.current.
        /// </summary>
        public enum Mode
        {
            Batched,
            Immediate,
        }
        #endregion // Types

        #region Constants
        /// <summary>
        /// The sheet is an 8 by 8 grid, each frame 1/8 of the texture wide and high; each ring type
        /// takes two rows, so its 16 frames fill 2 × 8 cells.
        /// </summary>
        private const int AnimationSheetDimensions  = 8;
        private const int AnimationSheetRingRows    = 2;
        private const float AnimationSheetFrameSize = 1.0f / AnimationSheetDimensions;
        private const int AnimationSheetFrames      = 16;
        #endregion // Constants

        #region Fields
        // Editor fields
        [SerializeField]
        private Mesh m_ringMesh;

        [SerializeField]
        private Material m_ringMaterial;

        // Static data
        private static readonly Quaternion RingOrientation       = Quaternion.Euler(90, 0, 0);
        private static Camera               s_activeCamera       = null;
        /// <summary>
        /// Per-type animation state, indexed by (int)Ring.Type and sized by the static constructor;
        /// s_animationUvs holds the four UV corners last written for each type.
        /// </summary>
        private static int[]                s_animationFrame     = null;
        private static float[]              s_animationTime      = null;
        private static Vector2[][]          s_animationUvs       = null;
        /// <summary>
        /// One mesh per ring type, so each type can carry its own UVs; every entry stays null until
        /// SetMaterialAndMesh runs.
        /// </summary>
        private static Mesh[]               s_ringMeshes         = null;
        private static Material             s_ringMaterial       = null;
        private static List<Ring>           s_ringSequence       = null;
        #endregion // Fields

        #region Methods
        /// <summary>
        /// Builds a separate Mesh for each ring type by copying every channel of ringMesh, because
        /// SetMeshTextureFrames overwrites the UVs type by type.
        /// </summary>
        public static void SetMaterialAndMesh(Material ringMaterial, Mesh ringMesh)
        {
            s_ringMaterial = ringMaterial;

            for (int a_index =0; a_index < Ring.TypeLength; ++a_index)
            {
                s_ringMeshes[a_index] = new Mesh();
                s_ringMeshes[a_index].vertices = ringMesh.vertices;
                s_ringMeshes[a_index].triangles = ringMesh.triangles;
                s_ringMeshes[a_index].uv = ringMesh.uv;
                s_ringMeshes[a_index].normals = ringMesh.normals;
                s_ringMeshes[a_index].colors = ringMesh.colors;
                s_ringMeshes[a_index].tangents = ringMesh.tangents;
            }
        }

        public static void AddSequence(Ring[] ringSequence)
        {
            s_ringSequence.AddRange(ringSequence);
        }

        public static void AddRing(Ring ring)
        {
            s_ringSequence.Add(ring);
        }

        public static void RenderSequences(Mode renderMode)
        {
            UpdateCurrentCamera();
            // Batched drawing needs the cached camera to aim billboards; immediate mode aims at
            // Camera.current instead, so it may go on without one.
            if (s_activeCamera == null && renderMode == Mode.Batched)
            {
                return; // No camera at the moment, no use to render them
            }
            // s_ringMeshes[0] is set only by SetMaterialAndMesh. These early returns do not clear
            // the queue, so rings added this frame stay queued for the next call.
            if (s_ringMaterial == null || s_ringMeshes[0] == null)
            {
                return; // Failed to initialize resources, no use to try and render it
            }

            // Frame counters advance for every type, even types with no rings queued, so all types
            // keep time.
            for (int type = 0; type < Ring.TypeLength; type++)
            {
                UpdateTextureFrame((Ring.Type)type, renderMode);
            }

            Vector3[] ringScale  = Settings.Scale;
            Ring.Type? lastType = null;
            Camera cameraForRender = ((CameraController.Instance != null) ? CameraController.Instance.MainCamera : null);
            // Walks the queue from the end and rewrites UVs only when a ring's type differs from
            // the ring drawn before it, so a queue grouped by type changes each mesh's UVs once.
            for (int a_index = s_ringSequence.Count - 1; a_index >= 0; --a_index)
            {
                if (s_ringSequence[a_index].Active == false)
                {
                    continue; // Don't add this to the list, it was collected
                }
                if (s_ringSequence[a_index].RingType != lastType)
                {
                    // In case of a I-O-O-I separator pattern
                    // Can only change UVs AS the type changes due to memory leaks
                    // At the worst case, there will be 4 Uv changes per frame, and for several thousands of rings that's not scalable
                    SetMeshTextureFrames(s_ringSequence[a_index].RingType);
                    lastType = s_ringSequence[a_index].RingType;
                }

                int type            = (int)s_ringSequence[a_index].RingType;
                int ringsLayer      = LayerMask.NameToLayer("Powerup");

                // The rotation aims the mesh's forward axis at the camera with world up, then
                // RingOrientation tips it 90 degrees about X.
                if ( renderMode == Mode.Batched )
                {
                    // Draw rings like billboard while facing camera         
                    Vector3 mesh2Cam    = s_activeCamera.transform.position - s_ringSequence[a_index].Position;
                    Quaternion rot      = Quaternion.LookRotation(mesh2Cam, Vector3.up);
                    rot                 *= RingOrientation;

                    // With a CameraController main camera, rings go to that camera only, on the
                    // Powerup layer; otherwise they are drawn on layer 0 for every camera.
                    if (cameraForRender != null)
                    {
                        Graphics.DrawMesh(s_ringMeshes[type], Matrix4x4.TRS(s_ringSequence[a_index].Position, rot, ringScale[type]), s_ringMaterial, ringsLayer, cameraForRender);
                    }
                    else
                    {
                        Graphics.DrawMesh(s_ringMeshes[type], Matrix4x4.TRS(s_ringSequence[a_index].Position, rot, ringScale[type]), s_ringMaterial, 0);
                    }
                }
                else if ( Camera.current != null )
                {
                    Vector3 mesh2Cam    = Camera.current.transform.position - s_ringSequence[a_index].Position;
                    Quaternion rot      = Quaternion.LookRotation(mesh2Cam, Vector3.up);
                    rot                 *= RingOrientation;
                    // SetPass activates the material's first pass, which DrawMeshNow needs; rings
                    // are skipped while Camera.current is null.
                    s_ringMaterial.SetPass(0);
                    Graphics.DrawMeshNow(s_ringMeshes[type], Matrix4x4.TRS(s_ringSequence[a_index].Position, rot, ringScale[type]));
                }
            }
            // Because the queue is emptied here, callers must queue rings again before every call.
            s_ringSequence.Clear();
        }
        public static void ClearSequence()
        {
            s_ringSequence.Clear();
        }
        #endregion // Methods

        #region Lifetime
        /// <summary>
        /// Allocates the queue, with room for 100 rings, and the per-type arrays before any static
        /// member is used.
        /// </summary>
        static Render()
        {
            s_ringSequence = new List<Ring>(100);

            s_animationFrame   = new int[Ring.TypeLength];
            s_animationTime    = new float[Ring.TypeLength];
            s_animationUvs     = new Vector2[Ring.TypeLength][];
            s_ringMeshes       = new Mesh[Ring.TypeLength];
            for (int a_index = 0; a_index < Ring.TypeLength; ++a_index)
            {
                s_animationUvs[a_index] = new Vector2[4];
            }
        }
        #endregion // Lifetime

        #region Unity engine
        private void Start()
        {
            SetMaterialAndMesh( m_ringMaterial, m_ringMesh );
        }
        /// <summary>
        /// The first Update to run in a frame draws and empties the shared queue.
        /// </summary>
        private void Update()
        {
            if (!Application.isPlaying)
            {
                return;
            }
            RenderSequences(Mode.Batched);            
        }
        #endregion // Unity engine

        #region Helpers
        /// <summary>
        /// Searches for the MainCamera-tagged object only while no camera is cached; Unity's ==
        /// null also holds for a destroyed camera, so a new one is found after the old one is gone.
        /// </summary>
        private static void UpdateCurrentCamera()
        {
            if (s_activeCamera != null)
            {
                return;
            }
            GameObject cameraGameObject = GameObject.FindGameObjectWithTag("MainCamera");
            if (cameraGameObject != null)
            {
                s_activeCamera = cameraGameObject.GetComponent<Camera>();
            }
        }
        /// <summary>
        /// In batched mode, steps a type's frame at most once per call and carries the leftover
        /// time. Example: AnimationSpeed 25 gives a 0.04 s frame; after 0.05 s the frame steps once
        /// and 0.01 s carries over. A speed of 0 gives an infinite frame time, so that frame never
        /// changes.
        /// </summary>
        private static void UpdateTextureFrame(Ring.Type type, Mode renderMode)
        {
            int t_type 			    = (int)type;
            float animTime 		    = (1.0f / Settings.AnimationSpeed[t_type]);
            if (renderMode == Mode.Batched)
            {
                s_animationTime[t_type] += Time.deltaTime;
                if (s_animationTime[t_type] >= animTime)
                {
                    s_animationFrame[t_type]++;
                    if (s_animationFrame[t_type] >= AnimationSheetFrames)
                    {
                        s_animationFrame[t_type] = 0;
                    }
                    s_animationTime[t_type] -= animTime;
                }
            }
        }
        /// <summary>
        /// Example: type 1 at frame 11 gives x = 0.125 × (11 % 8) = 0.375 and y = 0.125 × (11 / 8 =
        /// 1) + 1 × 0.25 = 0.375. The four corners map onto the mesh's vertices by index.
        /// </summary>
        private static void SetMeshTextureFrames(Ring.Type type)
        {
            int t_type                  = (int)type;
            int frame 				    = s_animationFrame[(int)type];
            float xOffset               = (AnimationSheetFrameSize * (frame % AnimationSheetDimensions));
            float yOffset 			    = AnimationSheetFrameSize * Mathf.Floor(frame / AnimationSheetDimensions);
            yOffset 			        += ((int)type * (AnimationSheetFrameSize * AnimationSheetRingRows) );
            s_animationUvs[t_type][0].x	= xOffset;
            s_animationUvs[t_type][0].y = yOffset;
            s_animationUvs[t_type][1].x = xOffset + AnimationSheetFrameSize;
            s_animationUvs[t_type][1].y = yOffset;
            s_animationUvs[t_type][2].x = xOffset;
            s_animationUvs[t_type][2].y = yOffset + AnimationSheetFrameSize;
            s_animationUvs[t_type][3].x = xOffset + AnimationSheetFrameSize;
            s_animationUvs[t_type][3].y = yOffset + AnimationSheetFrameSize;
            s_ringMeshes[t_type].uv     = s_animationUvs[t_type];
        }
        #endregion // Helpers
    }
}
