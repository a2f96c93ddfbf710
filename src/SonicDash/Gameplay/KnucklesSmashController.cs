/*
 * When a ground slam happens while Knuckles is the current character, this kills enemies near the
 * character in an outward wave. Each enemy returned by the distance query gets a kill delay in
 * proportion to its distance. One coroutine per enemy waits out that delay. If the enemy is still
 * active, the coroutine spawns an explosion effect at the enemy and kills it.
 */
using SonicDash.Objects;
using SonicDash.Player;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SonicDash.Gameplay
{
    public class KnucklesSmashController : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_effectToSpawn;

        [SerializeField]
        private float m_affectDistance = 15;

        [SerializeField]
        private float m_affectWaveTime = 1;
      
        public void Start()
        {
            HLEventDispatch.RegisterInterest("OnGroundSlam", this);
        }
      
        private void Event_OnGroundSlam()
        {
            if (MonoSingleton<Team>.Instance.CurrentCharacterType != Constants.CharacterDefines.Type.Knuckles)
            {
                return;
            }
            List<Enemy> enemies = null;
            Objects.Enemy.GetEnemyWithinDistance(MonoSingleton<Team>.Instance.CurrentCharacter.CurrentPosition, m_affectDistance, out enemies);
            // This gives seconds per unit of distance. With the defaults it is 1/15, so an enemy
            // 7.5 units away dies after 0.5 seconds and one at the range edge after 1 second.
            float secondsPerUnit = m_affectWaveTime / m_affectDistance;
            for (int i = 0; i < enemies.Count; i++)
            {
                float distance = (enemies[i].transform.position - MonoSingleton<Team>.Instance.CurrentCharacter.CurrentPosition).magnitude;
                float timeToKill = distance * secondsPerUnit;
                StartCoroutine(KillEnemy(enemies[i], timeToKill, m_effectToSpawn));
            }
        }
      
        private IEnumerator KillEnemy(Objects.Enemy enemy, float time, GameObject prefab)
        {
            yield return new WaitForSeconds(time);
            // An enemy that was disabled during the wait is skipped, and no effect is spawned for
            // it.
            if (enemy.isActiveAndEnabled)
            {
                GameObject effect = Instantiate(prefab) as GameObject;
                effect.transform.position = enemy.GetExplosionPoint().transform.position;
                Destroy(effect, 3.0f);
                enemy.Kill();
            }
        }
    }
}
