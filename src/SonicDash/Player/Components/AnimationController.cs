/*
 * Drives one or more Unity Animators for a character by writing each parameter to all of them in
 * step. Initialise chooses the parameter set: a per-character override found among the character's
 * children, or the shared defaults. It then binds the character and resets the animators. After
 * that, Update feeds lane-change lean, track type and gradient-scaled speed from the character's
 * TrackRunner on each call. Gameplay code calls the public Enter/Exit, Trigger and Collect/Expire
 * methods, each mapped to a parameter hash computed once per instance. Until Initialise runs,
 * Update does nothing, because Enabled is false and no character is bound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SonicDash.Player.Components
{
    /// <summary>
    /// Serializable so the animator list can be set in the inspector of the component that holds
    /// it. As a plain class rather than a MonoBehaviour, its Update runs only when that owner calls
    /// it.
    /// </summary>
    [Serializable]
    public class AnimationController 
    {
        /// <summary>
        /// Which surface the character is on. SetTrackType keeps the EnableTrack, EnableRails and
        /// EnableBeam animator bools in step with it.
        /// </summary>
        private enum TrackType
        {
            Main,
            Rails,
            Enerbeam
        }

        public AnimationController()
        {
        }

        /// <summary>
        /// False until Initialise. While false, Update does nothing, but the public setters still
        /// write to the animators.
        /// </summary>
        public bool Enabled
        {
            get;
            set;
        }

        public float ReviveFromGapAnimDuration
        {
            get
            {
                return m_parameters.m_reviveFromGapAnimationLength;
            }
        }

        public float ReviveFromGroundAnimDuration
        {
            get
            {
                return m_parameters.m_reviveFromGroundAnimationLength;
            }
        }

        public void Initialise(Character character)
        {
            AnimationControllerParametersOverride animationControllerParametersOverride = character.GetComponentInChildren<AnimationControllerParametersOverride>();
            // The override component wins when present. Unity's overloaded equality makes a
            // destroyed override count as missing, just like an absent one.
            m_parameters = (null == animationControllerParametersOverride) ? MonoSingleton<CharacterDefaultParameters>.Instance.m_animationControllerParameters : animationControllerParametersOverride.m_animationParameters;
            m_character = character;
            Enabled = true;

            // Warnings are silenced on each animator, since every parameter is sent to all
            // animators alike whether or not their controllers define it.
            for (int i = 0; i < m_animator.Count; i++)
            {
                m_animator[i].logWarnings = false;
            }

            Reset();
        }

        public void Update()
        {
            if (!Enabled)
            {
                return;
            }
            // Also returns when the character has no TrackRunner, so the animator parameters keep
            // their last values.
            if ((null == m_character) || (m_character.TrackRunner == null))
            {
                return;
            }
            // Lean is applied only while changing lanes off rails and when a curve is set. The
            // curve maps lane-change progress to lean, negated for a left change. For example, if
            // the curve gives 0.8 at progress 0.5, a left change sends Direction_Value -0.8. Every
            // other frame sends 0.
            if (!m_character.isOnRails() && m_character.TrackRunner.ChangingLanes && (m_parameters.m_leanCurve != null))
            {
                float progress = m_character.TrackRunner.ChangingLaneProgress;
                float leanAmount = m_parameters.m_leanCurve.Evaluate(progress);
                if (m_character.TrackRunner.ChangingLanesDirection == CharacterChangeLane.ChangeLaneDirection.Left)
                {
                    leanAmount = -leanAmount;
                }
                SetDirection(leanAmount);
            }
            else
            {
                SetDirection(0);
            }
            // Enerbeam is checked before rails, so it wins if both report true.
            if (m_character.isOnEnerbeam())
            {
                SetTrackType(TrackType.Enerbeam);
            }
            else if (m_character.isOnRails())
            {
                SetTrackType(TrackType.Rails);
            }
            else
            {
                SetTrackType(TrackType.Main);
            }
            // Speed is scaled by a curve over the pitch angle. eulerAngles.x is in the range 0 to
            // 360, so a pitch of -10 degrees reads as 350. For example, a speed of 1 with a curve
            // value of 1.2 at that angle sends Speed_Value 1.2.
            float speedPercentage = m_character.TrackRunner.CurrentSpeed;
            float angle = m_character.TrackRunner.Orientation.eulerAngles.x;
            speedPercentage *= m_parameters.m_gradientAnimationMultiplier.Evaluate(angle);
            SetSpeedProgress(speedPercentage);
        }

        /// <summary>
        /// Writes the three bools only when the type changes, not every frame. The stored type
        /// starts at Main, so the bools are first written on the first switch away from Main.
        /// </summary>
        private void SetTrackType(TrackType trackType)
        {
            if (m_currentTrackType != trackType)
            {
                SetBool(m_enableBeam, (trackType == TrackType.Enerbeam));
                SetBool(m_enableRails, (trackType == TrackType.Rails));
                SetBool(m_enableTrack, (trackType == TrackType.Main));

                m_currentTrackType = trackType;
            }
        }

        /// <summary>
        /// Zeroes lean, clears the jump, roll, dash, grind, rail jump, transition and rewind bools,
        /// and sets On_Disable_Enerbeam. It fires the exit-dashing and exit-tunnel triggers, then
        /// On_Reset last. Powerup, spring and bonus ability bools, speed, fall and the stored track
        /// type are left as they are.
        /// </summary>
        public void Reset()
        {
            SetDirection(0);
            ExitJump();
            ExitRoll();
            TriggerExitDashing();
            ExitRailGlide();
            ExitRailJump();
            LeaveEnerbeam();
            DisableTransitionRun();
            ExitRewind();
            ExitTunnel();
            SetTrigger(m_reset);
        }

        public void TriggerLanding()
        {
            // Landing also ends the jump state.
            ExitJump();
            SetTrigger(m_landHash);
        }

        public void TriggerRailsHop()
        {
            SetTrigger(m_railsHop);
        }

        public void TriggerSlam()
        {
            SetTrigger(m_slamHash);
        }

        public void TriggerSlamEnd()
        {
            SetTrigger(m_slamEndHash);
        }

        public void TriggerSmashModeKill()
        {
            SetTrigger(m_smashMode);
        }

        public void TriggerKillMotoBug()
        {
            SetTrigger(m_killMotoBug);
        }

        public void TriggerKillCrab()
        {
            SetTrigger(m_killCrab);
        }

        public void TriggerKillBee()
        {
            SetTrigger(m_killBee);
        }

        public void TriggerKillBeeAttack()
        {
            SetTrigger(m_killBeeAttack);
        }

        public void TriggerKillMine()
        {
            SetTrigger(m_killMine);
        }

        public void EnterRoll()
        {
            // Sets the roll bool and fires three triggers in one call. ExitRoll clears only the
            // bool, so any trigger the animator has not consumed stays set.
            SetBool(m_rollHash, true);
            SetTrigger(m_rollTriggerHash);
            SetTrigger(m_rollStartHash);
            SetTrigger(m_rollPFXHash);
        }

        public void ExitRoll()
        {
            SetBool(m_rollHash, false);
        }

        public void TriggerRollPFX()
        {
            SetTrigger(m_rollPFXHash);
        }

        public void EnterJump()
        {
            SetBool(m_jumpHash, true);
        }

        public void ExitJump()
        {
            SetBool(m_jumpHash, false);
        }

        public void EnterRailJump()
        {
            SetBool(m_railJump, true);
        }

        public void ExitRailJump()
        {
            SetBool(m_railJump, false);
        }

        public void EnterRailGlide()
        {
            SetBool(m_railGlide, true);
        }

        public void ExitRailGlide()
        {
            SetBool(m_railGlide, false);
        }

        public void TriggerReboundDeath()
        {
            SetTrigger(m_deathRebound);
        }

        public void TriggerTripDeath()
        {
            SetTrigger(m_deathTrip);
        }

        public void TriggerDeathFinish()
        {
            SetTrigger(m_deathFinish);
        }

        public void TriggerCelebration()
        {
            SetTrigger(m_celebrate);
        }

        public void TriggerStumble()
        {
            SetTrigger(m_stumble);
        }

        public void SetSpringToGround(bool springToGorund)
        {
            SetBool(m_springToGround, springToGorund);
        }

        public void SetSpeedProgress(float speedProgress)
        {
            SetFloat(m_speedHash, speedProgress);
        }

        public void SetFall(float fallProgress)
        {
            SetFloat(m_falling, fallProgress);
        }

        private void SetDirection(float dir)
        {
            SetFloat(m_directionHash, dir);
        }

        public void EnterRewind()
        {
            SetBool(m_rewind, true);
        }

        public void ExitRewind()
        {
            SetBool(m_rewind, false);
        }

        public void TriggerEnterDashing()
        {
            // A dash uses a trigger for the transition and a bool for the sustained state. Exiting
            // also clears the ending bool that EndingDashing sets.
            SetTrigger(m_enterDashing);
            SetBool(m_dashing, true);
        }

        public void TriggerExitDashing()
        {
            SetTrigger(m_exitDashing);
            SetBool(m_dashing, false);
            SetBool(m_dashingEnding, false);
        }

        public void EndingDashing()
        {
            // Marks the last phase of a dash. Enable_Dashing stays true until TriggerExitDashing.
            SetBool(m_dashingEnding, true);
        }

        public void ProtectedCombo()
        {
            SetTrigger(m_protectedCombo);
        }

        public void SetSpringJumpValue(float value)
        {
            SetFloat(m_springJump, value);
        }

        public void TriggerIntro(bool shortVersion)
        {
            SetTrigger(shortVersion ? m_introShort : m_intro);
        }

        public void TriggerFallIntoGap()
        {
            SetTrigger(m_onRunIntoGap);
        }

        public void EnableTransitionRun()
        {
            SetBool(m_transitionRun, true);
        }

        public void DisableTransitionRun()
        {
            SetBool(m_transitionRun, false);
        }

        public void JumpOnEnerbeam()
        {
            // The enable and disable enerbeam bools are kept opposite. Both entering and leaving
            // recentre the direction to 0.
            SetBool(m_onEnableEnerbeam, true);
            SetBool(m_onDisableEnerbeam, false);
            SetFloat(m_enerbeamDirection, 0);
        }

        public void SetEnerbeamDirection(float direction)
        {
            SetFloat(m_enerbeamDirection, direction);
        }

        public void LeaveEnerbeam()
        {
            SetBool(m_onEnableEnerbeam, false);
            SetBool(m_onDisableEnerbeam, true);
            SetFloat(m_enerbeamDirection, 0);
        }

        public void MagnetCollect()
        {
            // Each powerup (magnet, shield, smash, score doubler) uses two opposite bools. Reset
            // does not touch them, so the last collect or expire stays set across resets.
            SetBool(m_onMagnetCollect, true);
            SetBool(m_onMagnetExpire, false);
        }

        public void MagnetExpire()
        {
            SetBool(m_onMagnetCollect, false);
            SetBool(m_onMagnetExpire, true);
        }

        public void ShieldCollect()
        {
            SetBool(m_onShieldCollect, true);
            SetBool(m_onShieldExpire, false);
        }

        public void ShieldExpire()
        {
            SetBool(m_onShieldCollect, false);
            SetBool(m_onShieldExpire, true);
        }

        public void SmashCollect()
        {
            SetBool(m_onSmashCollect, true);
            SetBool(m_onSmashExpire, false);
        }

        public void SmashExpire()
        {
            SetBool(m_onSmashCollect, false);
            SetBool(m_onSmashExpire, true);
        }

        public void ScoreDoublerCollect()
        {
            SetBool(m_onScoreDoublerCollect, true);
            SetBool(m_onScoreDoublerExpire, false);
        }

        public void ScoreDoublerExpire()
        {
            SetBool(m_onScoreDoublerCollect, false);
            SetBool(m_onScoreDoublerExpire, true);
        }

        public void RingCollected()
        {
            SetTrigger(m_onRingCollect);
        }

        public void OrbCollected()
        {
            SetTrigger(m_onOrbCollect);
        }

        public void LargeRingsCollect()
        {
            SetTrigger(m_onLargeRingsCollect);
        }

        public void SmallRingsCollect()
        {
            SetTrigger(m_onSmallRingsCollect);
        }

        public void RSRCollect()
        {
            SetTrigger(m_onRSRCollect);
        }

        public void BankRings(int ringsBanking)
        {
            // The ring count is sent as a float parameter alongside the trigger. For example,
            // banking 250 rings sends 250.0.
            SetFloat(m_amountBankRings, ringsBanking);
            SetTrigger(m_onBankRings);
        }

        public void OnBonusAbility1Unlocked()
        {
            // Only ever set true. Nothing in this class sets the bonus ability bools back to
            // false.
            SetBool(m_onBonusAbility1Unlocked, true);
        }

        public void OnBonusAbility2Unlocked()
        {
            SetBool(m_onBonusAbility2Unlocked, true);
        }

        public void UpgradableAbilityLevel(float f)
        {
            // Writes only when the level changes. m_abilityLevel starts at 0, so an initial level
            // of 0 is never sent to the animators.
            if (f != m_abilityLevel)
            {
                SetFloat(m_upgradableAbilityLevel, f);
                m_abilityLevel = f;
            }
        }

        public void Hooped()
        {
            SetTrigger(m_onHooped);
        }

        public void Revive()
        {
            SetTrigger(m_onRevive);
        }

        public void GoingToRails()
        {
            SetTrigger(m_onGoingToRails);
        }

        public void PassedMotoBug()
        {
            SetTrigger(m_passedMotoBug);
        }

        public void EnterTunnel()
        {
            SetTrigger(m_onEnterTunnel);
        }

        public void ExitTunnel()
        {
            SetTrigger(m_onExitTunnel);
        }

        public void SetTailsReviveTrigger()
        {
            SetTrigger(m_tailsReviveAbilityTrigger);
        }

        private void SetFloat(int hash, float val)
        {
            // The three helpers are the only path to the animators. Each writes the same value to
            // every animator in list order, and an empty list turns every call into a no-op.
            for (int i = 0; i < m_animator.Count; i++)
            {
                m_animator[i].SetFloat(hash, val);
            }
        }

        private void SetBool(int hash, bool val)
        {
            for (int i = 0; i < m_animator.Count; i++)
            {
                m_animator[i].SetBool(hash, val);
            }
        }

        private void SetTrigger(int hash)
        {
            for (int i = 0; i < m_animator.Count; i++)
            {
                m_animator[i].SetTrigger(hash);
            }
        }

        /// <summary>
        /// The last track type written by SetTrackType.
        /// </summary>
        private TrackType m_currentTrackType = TrackType.Main;

        private Character m_character;

        private AnimationControllerParameters m_parameters;

        /// <summary>
        /// Parameter IDs are hashed by name once per instance through Animator.StringToHash. The
        /// names must exactly match the parameter names in the animator controllers, or the writes
        /// reach nothing.
        /// </summary>
        private int m_reset = Animator.StringToHash("On_Reset");

        private int m_jumpHash = Animator.StringToHash("Enable_Jump");
      
        private int m_speedHash = Animator.StringToHash("Speed_Value");

        private int m_rollHash = Animator.StringToHash("Enable_Roll");
      
        private int m_rollTriggerHash = Animator.StringToHash("On_Roll");

        private int m_rollPFXHash = Animator.StringToHash("On_Roll_PFX");

        private int m_rollStartHash = Animator.StringToHash("On_RollStart_PFX");

        private int m_directionHash = Animator.StringToHash("Direction_Value");

        private int m_landHash = Animator.StringToHash("On_Land");

        private int m_slamHash = Animator.StringToHash("On_Slam");
      
        private int m_slamEndHash = Animator.StringToHash("On_SlamEnd");
    
        private int m_deathRebound = Animator.StringToHash("On_Death_Rebound");

        private int m_deathFinish = Animator.StringToHash("On_Death");

        private int m_onRevive = Animator.StringToHash("On_Revive");

        private int m_deathTrip = Animator.StringToHash("On_Death_Trip");

        private int m_railGlide = Animator.StringToHash("Enable_Grind");
      
        private int m_celebrate = Animator.StringToHash("On_Celebrate");

        private int m_falling = Animator.StringToHash("Falling_Value");
      
        private int m_onGoingToRails = Animator.StringToHash("On_GoingToRails");

        private int m_railsHop = Animator.StringToHash("On_Rail_Hop");

        private int m_smashMode = Animator.StringToHash("On_Smash");

        private int m_rewind = Animator.StringToHash("Rewind");

        private int m_railJump = Animator.StringToHash("Enable_Rail_Jump");
      
        private int m_stumble = Animator.StringToHash("On_Stumble");

        private int m_springJump = Animator.StringToHash("Spring_Jump_Value");

        private int m_springToGround = Animator.StringToHash("Enable_Spring_To_Ground");

        private int m_onRunIntoGap = Animator.StringToHash("On_Run_Into_Gap");

        private int m_intro = Animator.StringToHash("On_Intro");

        private int m_introShort = Animator.StringToHash("On_Intro_Short");

        private int m_enterDashing = Animator.StringToHash("On_EnterDashing");

        private int m_exitDashing = Animator.StringToHash("On_ExitDashing");

        private int m_dashing = Animator.StringToHash("Enable_Dashing");

        private int m_dashingEnding = Animator.StringToHash("Enable_DashingEnding");

        private int m_protectedCombo = Animator.StringToHash("On_Protected_Combo");

        private int m_transitionRun = Animator.StringToHash("Enable_Transition_Run");
      
        private int m_killMotoBug = Animator.StringToHash("On_Kill_MotoBug");
      
        private int m_killCrab = Animator.StringToHash("On_Kill_Crab");

        private int m_killBee = Animator.StringToHash("On_Kill_Bee");
      
        private int m_killBeeAttack = Animator.StringToHash("On_Kill_BeeAttack");

        private int m_killMine = Animator.StringToHash("On_Kill_Mine");
      
        private int m_onEnableEnerbeam = Animator.StringToHash("On_Enable_Enerbeam");

        private int m_onDisableEnerbeam = Animator.StringToHash("On_Disable_Enerbeam");

        private int m_enerbeamDirection = Animator.StringToHash("Enerbeam_Direction_Value");
      
        private int m_onRingCollect = Animator.StringToHash("On_Ring_Collect");

        private int m_onOrbCollect = Animator.StringToHash("On_Orb_Collect");
      
        private int m_onMagnetCollect = Animator.StringToHash("On_Magnet_Collect");

        private int m_onMagnetExpire = Animator.StringToHash("On_Magnet_Expire");

        private int m_onShieldCollect = Animator.StringToHash("On_Shield_Collect");

        private int m_onShieldExpire = Animator.StringToHash("On_Shield_Expire");

        private int m_onSmashCollect = Animator.StringToHash("On_Smash_Collect");

        private int m_onSmashExpire = Animator.StringToHash("On_Smash_Expire");
      
        private int m_onScoreDoublerCollect = Animator.StringToHash("On_ScoreDoubler_Collect");

        private int m_onScoreDoublerExpire = Animator.StringToHash("On_ScoreDoubler_Expire");

        private int m_onLargeRingsCollect = Animator.StringToHash("On_Large_Rings_Collect");

        private int m_onSmallRingsCollect = Animator.StringToHash("On_Small_Rings_Collect");

        private int m_onRSRCollect = Animator.StringToHash("On_RSR_Collect");

        private int m_onHooped = Animator.StringToHash("On_Hooped");

        private int m_onBonusAbility1Unlocked = Animator.StringToHash("On_Bonus_Ability_1_Unlocked");

        private int m_onBonusAbility2Unlocked = Animator.StringToHash("On_Bonus_Ability_2_Unlocked");

        private int m_upgradableAbilityLevel = Animator.StringToHash("Upgradable_Ability_Level");

        private int m_onBankRings = Animator.StringToHash("On_Bank_Rings");

        private int m_amountBankRings = Animator.StringToHash("Amount_Bank_Rings");

        private int m_passedMotoBug = Animator.StringToHash("On_PassedMotoBug");

        private int m_onEnterTunnel = Animator.StringToHash("On_EnterTunnel");

        private int m_onExitTunnel = Animator.StringToHash("On_ExitTunnel");

        private int m_enableTrack = Animator.StringToHash("EnableTrack");

        private int m_enableRails = Animator.StringToHash("EnableRails");

        private int m_enableBeam = Animator.StringToHash("EnableBeam");

        private int m_tailsReviveAbilityTrigger = Animator.StringToHash("On_Tails_Ability");

        /// <summary>
        /// The last level sent by UpgradableAbilityLevel, used to skip repeat writes.
        /// </summary>
        private float m_abilityLevel;
    
        /// <summary>
        /// Assigned in the inspector. Every animator here receives every parameter write.
        /// </summary>
        [SerializeField]
        private List<Animator> m_animator;
    }
}
