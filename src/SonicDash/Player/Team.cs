using UnityEngine;
using System.Collections.Generic;
using SonicDash.FTUE;
using SonicDash.Constants;
using SonicDash.Player;
using SonicDash.Track;
using SonicDash.UI;
using SonicDash.Vip;
using System.Collections;
using System;


#if UNITY_EDITOR
using SonicDash.Debugging;
#endif

namespace SonicDash.Player
{

    public class Team : MonoSingleton<Team>
    {
        public enum SwapState
        {
            None,
            Starting,
            Selecting,
            Ending,
        }

        private struct CharacterData
        {
            public CharacterDefines.Type m_type;
            public Character m_character;
        }

        private const int UnselectedIndex = -1;
        private CharacterData[] m_characters = new CharacterData[3];
        // transform used as a offset for the camera
        [SerializeField]
        private Transform m_cameraDummy;
        private int m_selectedIndex = UnselectedIndex;
        // The minimum amount of time the freeze frame occurs for
        [SerializeField]
        private float m_freezeFrameMinimumDuration = 1.0f;
        public event Action m_transitionOnAnimationFinished = delegate {};
        SwapState m_swapState = SwapState.None;
        bool m_waitingForFreeze = false;

        public Character CurrentCharacter
        {
            get { return m_characters[(int)TrackPiece.Lane.Middle].m_character; }
        }
        public CharacterDefines.Type CurrentCharacterType
        {
            get { return m_characters[(int)TrackPiece.Lane.Middle].m_type; }
        }
        public CharacterDefines.Type GetCharacterType(int lane)
        {
            return m_characters[lane].m_type;
        }
        public Character GetCharacter(int lane)
        {
            return m_characters[lane].m_character;
        }

        public SwapState TeamSwapState
        {
            get { return m_swapState; }
        }

        public void InitialiseCharacters(GameObject[] characters, CharacterDefines.Type[] charTypes)
        {
            for (int i = 0; i < 3; i++)
            {
                if(characters[i] != null)
                {
                    characters[i].transform.parent = transform;
                    CharacterData data = new CharacterData();
                    data.m_character = characters[i].GetComponentInChildren<Character>();
                    data.m_type = charTypes[i];

                    m_characters[i] = data;
                    m_characters[i].m_character.SetCharType(charTypes[i]);
                }
            }

            m_cameraDummy.parent = CurrentCharacter.transform;
            m_cameraDummy.localPosition = Vector3.zero;
            
            SonicDash.Cameras.CameraStateMachine.Instance.SetState(SonicDash.Cameras.CameraStates.Following);

            m_characters[1].m_character.EnableInput = true;
            m_cameraDummy.parent = CurrentCharacter.transform;
            m_cameraDummy.localPosition = Vector3.zero;
        }

        public void FreezeGame()
        {
            m_waitingForFreeze = false;
        }

        public void FinishedTransitionAnim()
        {

        }

        public void retrieveCameraDummy()
        {
            m_cameraDummy.transform.parent = transform;
        }

        public TrackPiece.Lane getStartLane(Character character)
        {
            for(int i = 0; i < m_characters.Length; i++)
            {
                if( (m_characters[i].m_character == character) )
                {
                    return (TrackPiece.Lane)i;
                }
            }
            return TrackPiece.Lane.Any;
        }

        private System.Collections.IEnumerator PerformTeamMateLeaving(float waitTime)
        {
            yield return new WaitForSeconds(waitTime);
            
            if(m_characters[(int)TrackPiece.Lane.Left].m_character)
            {
                m_characters[(int)TrackPiece.Lane.Left].m_character.SwapController.StartLeaving();
            }
            if(m_characters[(int)TrackPiece.Lane.Right].m_character)
            {
                m_characters[(int)TrackPiece.Lane.Right].m_character.SwapController.StartLeaving();
            }
            
            m_characters[(int)TrackPiece.Lane.Middle].m_character.EnableInput = true;
            m_cameraDummy.parent = CurrentCharacter.transform;
            m_cameraDummy.localPosition = Vector3.zero;
        }

        public void StartTeamSwap()
        {
            StartCoroutine(PerformTeamSwap());
        }

        private System.Collections.IEnumerator PerformTeamSwap()
        {
            if (m_swapState != SwapState.None)
                yield break;
            OverlaySystem overlaySystem = OverlaySystem.Instance;
            overlaySystem.HidePage(OverlayPageIdentifier.ingameHUD);

            CurrentCharacter.EnableInput = false;
            while (CurrentCharacter.MainTrackMovementController.TrackRunner.ChangingLanes)
                yield return null;
            CurrentCharacter.AnimationController.Reset();

            m_swapState = SwapState.Starting;

            for (int i = 0; i < m_characters.Length; i++)
            {
                if (m_characters[i].m_character != null)
                {
                    m_characters[i].m_character.StartTeamSwap((TrackPiece.Lane)i);
                }
            }

            yield return new WaitForSeconds(2.0f); // Wait for switching animation to be over
            
            m_selectedIndex = UnselectedIndex;
            m_swapState = SwapState.Selecting;
            overlaySystem.ShowPage(OverlayPageIdentifier.ingame_switch);

            yield return new WaitForSeconds(0.1f); // Wait after ui is visible
            
            for (int i = 0; i < m_characters.Length; i++)
            {
                if (m_characters[i].m_character != null)
                {
                    m_characters[i].m_character.MainTrackMovementController.TrackerPaused = true;
                }
            }

            SonicDash.Cameras.CameraController.Instance.CameraEnabled = false;
            m_waitingForFreeze = true;
            while (m_selectedIndex == UnselectedIndex)
                yield return null;
			if (m_selectedIndex != UnselectedIndex)
            {
                // wait for the freeze to have been caught
                while (m_waitingForFreeze)
                    yield return null;

                TimeScaler.FreezeGame();
                HLEventDispatch.GenerateEvent("ChangeZone");

                // Wait for duration of freeze frame (ensuring it's real seconds)
                yield return StartCoroutine(Utilities.WaitForRealSeconds(m_freezeFrameMinimumDuration));

                // Wait for the loading to have finished
                while (TracksManager.Instance.IsLoading)
                    yield return null;

                TimeScaler.UnfreezeGame();

				
                // This is an debug feature for testing to make the game easier
                if(TracksManager.Instance.m_debugAutoRunResetDiffAndAutoSelectChar)
                {
                    m_selectedIndex = UnityEngine.Random.Range(0, 3);
                    while(MonoSingleton<Team>.Instance.GetCharacterType(m_selectedIndex) == CharacterDefines.Type.None)
                        m_selectedIndex = UnityEngine.Random.Range(0, 3);
                }


                // Generate the tunnel exit when we've selected a character
                bool useKnucklesTutorial = m_characters[m_selectedIndex].m_type == CharacterDefines.Type.Knuckles && !FTUEManager.Instance.KnucklesTutorialComplete();
                TracksManager.Instance.GenerateTunnelExit(CurrentCharacter.TrackRunner.GetCurrentSegment(), useKnucklesTutorial);

                SonicDash.Cameras.CameraController.Instance.CameraEnabled = true;
                m_swapState = SwapState.Ending;

                yield return null; // Wait a frame before you switch characters so the tunnel prefab is created and prefab characters don't break

                // Swap all active characters at once
                if(MonoSingleton<Team>.Instance.GetCharacterType((int)TrackPiece.Lane.Left) != CharacterDefines.Type.None)
                m_characters[(int)TrackPiece.Lane.Left].m_character.SetActive(m_selectedIndex == (int)TrackPiece.Lane.Left);

                m_characters[(int)TrackPiece.Lane.Middle].m_character.SetActive(m_selectedIndex ==(int)TrackPiece.Lane.Middle);

                if(MonoSingleton<Team>.Instance.GetCharacterType((int)TrackPiece.Lane.Right) != CharacterDefines.Type.None)
                m_characters[(int)TrackPiece.Lane.Right].m_character.SetActive(m_selectedIndex == (int)TrackPiece.Lane.Right );

                if (m_selectedIndex == (int)TrackPiece.Lane.Left)
                    SwapCharacterSlots(TrackPiece.Lane.Left, TrackPiece.Lane.Middle);
                else if (m_selectedIndex == (int)TrackPiece.Lane.Right)
                    SwapCharacterSlots(TrackPiece.Lane.Right, TrackPiece.Lane.Middle);
                
                for (int i = 0; i < m_characters.Length; i++)
                {
                    if (m_characters[i].m_character != null)
                    {
                        m_characters[i].m_character.MainTrackMovementController.TrackerPaused = false;
                    }
                }

                // notify the camera that switch animate has finished
                m_transitionOnAnimationFinished();
            }

            // notify the camera that we've swapped characters
            yield return null;
            HLEventDispatch.GenerateEvent("TeamSwapCharacterSelected");

            yield return new WaitForSeconds(1.0f);
            m_swapState = SwapState.None;
            HLEventDispatch.GenerateEvent("EndTeamSwap");
        }

        private void SwapCharacterSlots(TrackPiece.Lane first, TrackPiece.Lane second)
        {
            CharacterData temp = m_characters[(int)first];
            m_characters[(int)first] = m_characters[(int)second];
            m_characters[(int)second] = temp;
        }

        public static void SwitchCharacter(TrackPiece.Lane lane)
        {
            SwitchCharacter((int)lane);
        }

        public static void SwitchCharacter(int lane)
        {
            if(MonoSingleton<Team>.Instance.m_swapState == SwapState.Selecting)
            {
                MonoSingleton<Team>.Instance.m_selectedIndex = lane;
            }
        }

        void Event_StartTeamSwap()
        {
            StartTeamSwap();
        }

        void Start()
        {
            HLEventDispatch.RegisterInterest( "StartTeamSwap", this );
        }
        
        void Update()
        {
#if UNITY_EDITOR
            if (DebugFeatures.Instance.IsFeatureEnabled(DebugKeyBinding.ActionType.CharacterLeft) ||
                Input.GetKeyDown(KeyCode.Alpha1))
            {
                SwitchCharacter(0);
            }
            else if (DebugFeatures.Instance.IsFeatureEnabled(DebugKeyBinding.ActionType.CharacterMiddle) ||
                Input.GetKeyDown(KeyCode.Alpha2))
            {
                SwitchCharacter(1);
            }
            else if (DebugFeatures.Instance.IsFeatureEnabled(DebugKeyBinding.ActionType.CharacterRight) ||
                Input.GetKeyDown(KeyCode.Alpha3))
            {
                SwitchCharacter(2);
            }
#endif
        }
        public bool CanRevive(bool advert)
        {
            if (advert)
            {
                return Vendor.Instance.CanPurchaseWithIncentivisedAd()
                && (PlayerStats.Instance.GetStat(PlayerStats.Stat.FreeVideoRevive_Run) < CurrentCharacter.MaxNumAdRevives)
                && !(PlayerStats.Instance.GetStat(PlayerStats.Stat.PaidRevive_Run) > 0); // redundant but left for extra safety
            }
            else
            {
                return (PlayerStats.Instance.GetStat(PlayerStats.Stat.PaidRevive_Run) < CurrentCharacter.MaxNumRevives);
            }
        }

        public bool CanVipRevive()
        {            
            return (PlayerStats.Instance.GetStat(PlayerStats.Stat.FreeVIPRevive_Run) < VipManager.Instance.CurrentVipFreeRevives);
        }

        public void CompletePaidRevive(VendorProduct.ProductCost.Type type, int cost)
        {
            CurrentCharacter.MainTrackMovementController.ResurrectNoDialog();
            PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.UsedRevive, 1);
            PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.PaidRevive, 1);
            if (type == VendorProduct.ProductCost.Type.RedStarRings)
                PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.RSRSpentReviving, cost);
            Analytics.Telemetry.A24_RunRevive("Paid", "Red Star Rings", cost);
        }

        public void Revive(bool advert, VendorProduct.ProductCost.Type? type, int cost)
        {
            if (advert)
            {
                CurrentCharacter.MainTrackMovementController.Resurrect();
                PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.FreeVideoRevive, 1);
                PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.UsedRevive, 1);
                Analytics.Telemetry.A24_RunRevive("Free", "Incentivised Video", 0);
            }
            else
            {
                if (CanVipRevive())
                {
                    PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.FreeVIPRevive, 1);
                    FreeRevive("VIP Mode");
                }
                else
                {
                    CompletePaidRevive(type.GetValueOrDefault(), cost);
                }
            }
        }

        public void FreeRevive(string reason)
        {
            CurrentCharacter.MainTrackMovementController.ResurrectNoDialog();
            PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.UsedRevive, 1);
            Analytics.Telemetry.A24_RunRevive("Free", reason, 0);
        }
    }
}
