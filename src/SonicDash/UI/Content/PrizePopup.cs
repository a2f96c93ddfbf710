/*
 * Shows one prize in a popup. All three displays are hidden, the one matching the prize type is
 * enabled, and its count text is set for ring prizes. The animator found in that display's
 * children then plays Awards_anim.
 */
using SonicDash.Gameplay;
using SonicDash.Inventory;
using UnityEngine;

namespace SonicDash.UI.Content
{
    public class PrizePopup : MonoSingleton<PrizePopup>
    {	
		[SerializeField]
		private PropertyReference m_ringCount = null;

		[SerializeField] 
		private PropertyReference m_redRingCount = null;

        [SerializeField]
        private GameObject m_ringDisplay = null;

        [SerializeField]
        private GameObject m_redRingDisplay = null;

        [SerializeField]
        private GameObject m_SpritePackDisplay = null;
           		
		public void SetPrize(PrizeManager.Type prizeType, int prizeValue)
		{
            // Hiding every display first means a popup reused for a different prize type never
            // shows two displays at once.
            m_ringDisplay.SetActive(false);
            m_redRingDisplay.SetActive(false);
            m_SpritePackDisplay.SetActive(false);

            Animator anim = null;

            switch(prizeType)
            {
                case PrizeManager.Type.Ring:
                {
                    m_ringDisplay.SetActive(true);
                    m_ringCount.Set(prizeValue.ToString());
                    anim = m_ringDisplay.GetComponentInChildren<Animator>();
                }
                break;
				
                case PrizeManager.Type.RedRing:
                {
                    m_redRingDisplay.SetActive(true);
                    m_redRingCount.Set(prizeValue.ToString());
                    anim = m_redRingDisplay.GetComponentInChildren<Animator>();
                }
                break;

                // Sprite prizes show the pack display without using prizeValue. Any other type
                // leaves every display hidden and anim null, so no animation plays.
                case PrizeManager.Type.Sprite:
                {
                    m_SpritePackDisplay.SetActive(true);
                    anim = m_SpritePackDisplay.GetComponentInChildren<Animator>();
                }
                break;
            }

            if(anim != null)
            {
                anim.Play("Awards_anim");
            }
        }
    }
}
