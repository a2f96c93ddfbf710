namespace SonicDash.Utils
{
    /// <summary>
    /// This class binds the known layer names to Unity.
    /// 
    /// When a new layer is created add it to the bottom
    /// of the list with the unity editor assigned name.
    /// 
    /// These will be used instead of using static integer
    /// values for layer indexes.
    /// </summary>
    public class LayerNames
    {
        /// <summary>
        /// Each value must match the layer name in Unity's layer settings exactly, spaces included.
        /// LayerMask.NameToLayer returns -1 for an unknown name.
        /// </summary>
        public const string Default = "Default";
        public const string TransparentFX = "TransparentFX";
        public const string IgnoreRaycast = "Ignore Raycast";
        public const string Water = "Water";
        public const string UI = "UI";
        public const string Track = "Track";
        public const string DebugUI = "Debug UI";
        public const string MenuUI = "Menu UI";
        public const string Player = "Player";
        public const string BackgroundUI = "Background UI";
        public const string ParticlesUI = "Particles UI";
        public const string DialogUI = "Dialog UI";
        public const string Boot = "Boot";
        public const string Character = "Character";


    } // end of public class LayerNames
} // end of namespace SonicDash.Utils
