/*
 * Overlay page where the player picks a team character by lane, with a countdown that fires
 * timeout events if nothing is picked. Show clears the selection flag, fires the 2- or 3-slot
 * event based on the pending team size and starts AutoSelectAfterTimeout. SelectCharacterInLane
 * sets m_selectionMade, which ends that countdown. Awake hooks Close to Team's transition-finished
 * callback once Team exists, and OnDestroy removes it again.
 */
using System.Collections;
using SonicDash.Constants;
using SonicDash.FTUE;
using SonicDash.Player;
using UnityEngine.Events;
using UnityEngine;

namespace SonicDash.UI.Content
{
    /// <summary>
    /// Content adapter for the character switch
    /// </summary>
    public class CharacterSwitchPage : OverlayPage
    {

        [SerializeField]
        protected CharacterSpecificContent[] m_freezeFrameCharacterContent = null;

        [SerializeField]
        protected UnityEvent m_onCharacterSelected = new UnityEvent();

        [SerializeField]
        protected UnityEvent m_on2SlotSelection = new UnityEvent();

        [SerializeField]
        protected UnityEvent m_on3SlotSelection = new UnityEvent();

        [SerializeField]
        protected UnityEvent m_onFTUESelectionTimeOut = new UnityEvent();

        [SerializeField]
        protected UnityEvent m_on2SlotSelectionTimeOut = new UnityEvent();

        [SerializeField]
        protected UnityEvent m_on3SlotSelectionTimeOut = new UnityEvent();

        /// <summary>
        /// Seconds counted with scaled Time.deltaTime, so a time scale of 0 halts the countdown.
        /// </summary>
        [SerializeField]
        protected float m_autoSelectTime = 10.0f;

        /// <summary>
        /// True once a lane was picked since the last Show; it stops the timeout and limits the
        /// swap stat to the first pick.
        /// </summary>
        bool m_selectionMade = false;

        /// <summary>
        /// Sets the character selected in a lane. If Sonic is in lane 0, lane 2 is used instead.
        /// </summary>
        /// <param name="lane">Lane.</param>
        public void SelectCharacterInLane(int lane)
        {
            // Log the usertune that this character was selected.
            TeamSwapInformation.SelectedSlot(lane);
            CharacterDefines.Type previousCharacterType = MonoSingleton<Team>.Instance.CurrentCharacter.GetCharacterType();
            
            int newLane = lane;
            if (lane == 0)
            {
                if (MonoSingleton<Team>.Instance.GetCharacterType(0) == CharacterDefines.Type.Sonic)
                {
                    // lane zero since this is an early ftue case 
                    // (There will never be a situation where you switched lane 0 to Sonic because Sonic should always be in middle)
                    newLane = 2;
                }
            }
            
            CharacterDefines.Type selectedCharacterType = MonoSingleton<Team>.Instance.GetCharacterType(newLane);
            // The swap stat counts only the first pick after Show, and only if it changes the
            // character type; a second pick in the same showing never counts.
            if (selectedCharacterType != previousCharacterType && !m_selectionMade)
            {
                MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.SwappedCharacters, 1);
            }

            Team.SwitchCharacter(newLane);  
            m_onCharacterSelected.Invoke();

            // Setting this ends AutoSelectAfterTimeout on its next frame without firing any
            // timeout event.
            m_selectionMade = true;
        }

        public override void Hide()
        {
            base.Hide();
            FTUEManager.Instance.TutorialCompletedThisRun();
        }

        /// <summary>
        /// Displays the page using the menu systems transition.
        /// </summary>
        public override void Show()
        {
            base.Show();

            m_selectionMade = false;
            
            // Any pending size other than 2 takes the 3-slot path.
            if (CharacterLoader.Instance.PendingTeamSize() == 2)
            {
                m_on2SlotSelection.Invoke();
            }
            else
            {
                m_on3SlotSelection.Invoke();
            }

            StartCoroutine(AutoSelectAfterTimeout());
        }

        /// <summary>
        /// Registers for the team transition finished callback.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            StartCoroutine(RegisterDelegates());
        }

        IEnumerator RegisterDelegates()
        {
            // Subscribing waits until Team has an instance; Close then runs when the team
            // transition animation finishes.
            yield return StartCoroutine(Team.WaitOnInstance());

            Team.Instance.m_transitionOnAnimationFinished += Close;
        }

        protected virtual void OnDestroy()
        {
            // Reads Team.Instance directly to remove the handler added in RegisterDelegates.
            Team.Instance.m_transitionOnAnimationFinished -= Close;
        }

        IEnumerator AutoSelectAfterTimeout()
        {
            float timeElapsed = 0.0f;
            // Accumulates frame deltas and stops early on a pick; for example, 10 s at 60 fps is
            // about 600 frames.
            while (timeElapsed < m_autoSelectTime && !m_selectionMade)
            {
                timeElapsed += Time.deltaTime;
                yield return null;
            }

            // Rechecked because the loop also exits on a pick, so only an expired timer fires an
            // event. Team size is read again here, and with 2 slots the FTUE event wins while the
            // junction tutorial is incomplete.
            if (!m_selectionMade)
            {
                if (CharacterLoader.Instance.PendingTeamSize() == 2)
                {
                    if (!FTUEManager.Instance.JunctionTutorialComplete())
                    {                        
                        m_onFTUESelectionTimeOut.Invoke();
                    }
                    else
                    {
                        m_on2SlotSelectionTimeOut.Invoke();
                    }
                }
                else
                {
                    m_on3SlotSelectionTimeOut.Invoke();
                }
            }
        }



    } // class
}
