/*
 * Keeps a pending team and a loaded team of three slots each, and PerformCharacterLoading
 * reconciles them. It destroys loaded characters no longer wanted anywhere in the team, reuses
 * ones still wanted even if they moved slot, and instantiates only the missing ones from
 * Resources. Callers set slots with SetCharacterToLoad and then run the coroutine. The finished
 * team is handed to Team after CharacterLoadingComplete is raised.
 */
using System.Collections;
using UnityEngine;
using System;
using SonicDash.Constants;

namespace SonicDash.Player
{
    public class CharacterLoader : MonoSingleton<CharacterLoader>
    {
        /// <summary>
        /// Slots are indexed 0 to 2. SetCharacterToLoad and GetCharacterToLoad do not range-check,
        /// so any other index throws IndexOutOfRangeException.
        /// </summary>
        private CharacterDefines.Type[] m_pendingCharacters = new CharacterDefines.Type[3];

        private struct LoadedCharacterData
        {
            public CharacterDefines.Type m_character;
            public GameObject m_gameObject;
        }
        
        private LoadedCharacterData[] m_currentCharacters = new LoadedCharacterData[3];

        /// <summary>
        /// Fills the FTUE team only when no slot holds a character, so a team chosen earlier is
        /// kept.
        /// </summary>
        public void SetupDefault()
        {
            if (PendingTeamSize() == 0)
            {
                SetupFTUETeam();
            }
        }

        /// <summary>
        /// Puts Sonic in the middle slot and leaves both outer slots empty.
        /// </summary>
        public void SetupFTUETeam()
        {
            SetCharacterToLoad(CharacterDefines.Type.None, 0);
            SetCharacterToLoad(CharacterDefines.Type.Sonic, 1);
            SetCharacterToLoad(CharacterDefines.Type.None, 2);
        }

        public void SetCharacterToLoad(CharacterDefines.Type character, int index)
        {
            m_pendingCharacters[index] = character;
        }

        public CharacterDefines.Type GetCharacterToLoad(int index)
        {
            return m_pendingCharacters[index];
        }

        public int PendingTeamSize()
        {
            int size = 0;
            for (int i  = 0; i < m_pendingCharacters.Length; ++i)
            {
                if (m_pendingCharacters[i] != CharacterDefines.Type.None)
                {
                    ++size;
                }
            }
            
            return size;
        }

        public IEnumerator PerformCharacterLoading()
        {
            MonoSingleton<Team>.Instance.retrieveCameraDummy();
            
            // Unload any characters we don't need any more
            for (int ii = 0; ii < 3; ++ii)
            {
                CharacterDefines.Type currentCharacter = m_currentCharacters[ii].m_character;

                if (currentCharacter != CharacterDefines.Type.None)
                {
                    // Matching is by type across all pending slots, so a character that only
                    // changed slot survives.
                    bool requiresUnload = !Array.Exists(m_pendingCharacters, c => c.Equals(currentCharacter));

                    if (requiresUnload)
                    {
                        UnityEngine.Object.Destroy(m_currentCharacters[ii].m_gameObject);
                        m_currentCharacters[ii].m_character = CharacterDefines.Type.None;
                    }
                }
            }

            // Now load any characters we need
            LoadedCharacterData[] currentCharacters = new LoadedCharacterData[3];
            // The copy is taken after unloading and before slots are reassigned, so lookups below
            // see the old layout while m_currentCharacters is rewritten. Example: loaded [None,
            // Sonic, None] and pending [Sonic, None, None] move Sonic's entry to slot 0 and copy
            // empty entries into slots 1 and 2, without loading anything.
            Array.Copy(m_currentCharacters, currentCharacters, 3);

            for (int ii = 0; ii < 3; ++ii)
            {
                CharacterDefines.Type pendingCharacter = m_pendingCharacters[ii];

                // A pending None is matched by any empty loaded entry, so empty slots normally
                // need no load.
                bool requiresLoad = !Array.Exists(currentCharacters, c => c.m_character.Equals (pendingCharacter));

                if (!requiresLoad)
                {
                    // Reassign because the team might have changed order 
                    m_currentCharacters[ii] = Array.Find(currentCharacters, c => c.m_character.Equals(pendingCharacter));
                }

                if (requiresLoad)
                {
                    yield return StartCoroutine(LoadCharacter(pendingCharacter, ii));
                }
            }

            // Now create the team and fire off the event
            GameObject[] characterObjects = new GameObject[3];
            CharacterDefines.Type[] characterTypes = new CharacterDefines.Type[3];

            for (int ii = 0; ii < 3; ++ii)
            {
                characterObjects[ii] = m_currentCharacters[ii].m_gameObject;
                characterTypes[ii] = m_currentCharacters[ii].m_character;
            }

            HLEventDispatch.GenerateEvent("CharacterLoadingComplete");
            MonoSingleton<Team>.Instance.InitialiseCharacters(characterObjects, characterTypes);
        }

        private IEnumerator LoadCharacter(CharacterDefines.Type character, int index)
        {
            string characterSceneName = CharacterDefines.GetSceneName(character);

            GameObject loadedObject = Resources.Load("Characters/" + characterSceneName, typeof(GameObject)) as GameObject;

            if (loadedObject != null)
            {
                GameObject instance = UnityEngine.Object.Instantiate(loadedObject) as GameObject;

                // Waits one frame after instantiating before recording the slot. If the prefab is
                // not found, the slot keeps its previous entry.
                yield return null;

                m_currentCharacters[index].m_character = character;
                m_currentCharacters[index].m_gameObject = instance;
            }
            
            yield break;
        }

       
    }
}
