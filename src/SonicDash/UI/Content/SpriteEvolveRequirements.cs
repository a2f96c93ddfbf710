using UnityEngine;
using Lorsalio.Localisation;
using SonicDash.Sprites;
using UnityEngine.UI;
using System.Text;


namespace SonicDash.UI.Content
{
    /// <summary>
    /// 
    /// Content adapter for sprite evolve requirements
    /// 
    /// Shows what ingredients an evolution recipe needs
    /// (now that it needs more than one ingredient), and also what the player already has 
    /// placed in the evolution path to visually represent progress.
    /// 
    /// </summary>
    public class SpriteEvolveRequirements : MonoBehaviour
    {

        [SerializeField]
        PropertyReference[] m_evolveIngredients = new PropertyReference[3];
        [SerializeField]
        PropertyReference[] m_evolvePluses = new PropertyReference[2];
        [SerializeField]
        Text[] m_evolveText = new Text[3];
        [SerializeField]
        Image[] m_evolveImages = new Image[6];

        // Hints to the player about what sort of ingredient they need for the evolve recipe.
        LanguageStringIdentifier m_durableAnyString = LanguageStringIdentifier.SPRITE_EVOLVE_REQ_DURABLE_ANY;
        LanguageStringIdentifier m_consumableAnyString = LanguageStringIdentifier.SPRITE_EVOLVE_REQ_CONSUMABLE_ANY;
        LanguageStringIdentifier m_durableLevelString = LanguageStringIdentifier.SPRITE_EVOLVE_REQ_DURABLE_LEVEL;
        

        /// <summary>
        /// Refresh this instance.
        /// Goes through and determines what should be shown in evolve place holders
        /// </summary>
        public void Refresh(SpriteInstance spriteInstance)
        {
            int numToRdraw = 0;
            DurableSpriteInstance durable = null;	// needed in both paths
			System.Collections.Generic.List< SpriteEvolveIngredient > evolveRecipe = null;
			
			if (spriteInstance.Parent.Type == Constants.SpriteDefines.SpriteType.Durable)
			{
				durable = (DurableSpriteInstance)spriteInstance;
                evolveRecipe = durable.GetEvolveRecipe();
                if (evolveRecipe != null)
                {
                    // Consumable sprites leave numToRdraw at zero, so every slot is hidden for
                    // them.
                    numToRdraw = evolveRecipe.Count;

                }
            }

            // Three slots are always visited so that slots beyond the recipe length get hidden; a
            // recipe longer than three entries is never drawn past the third.
            for (int i = 0; i < 3; i++)
            {
                if (i < numToRdraw)
                {
                    // if not the first one, draw plus sign at least, if not also the icon
                    if (m_evolveIngredients[i] != null)
                    {
                        m_evolveIngredients[i].Set(true);
                    }

                    // Plus sign i-1 sits between ingredient i-1 and ingredient i, so two pluses
                    // cover three ingredients.
                    if (i > 0)
                    {
                        if (m_evolvePluses[i - 1] != null)
                        {
                            m_evolvePluses[i - 1].Set(true);
                        }
                    }



                    // Show the filled ingredient image, or a hint about what the slot requires.
                    if (durable != null)
                    {
                        // draw the images of the ingredients already placed
                        if (m_evolveImages[i] != null)
                        {
                            // The placed-ingredient sprite is read from the select page singleton
                            // by slot index, not from the recipe.
                            SpriteInstance filledSprite = SpriteSelectPage.Instance.GetEvolveIngredient(i);
                            Material imageMaterial = m_evolveImages[i].material;
                            // When the placeholder image has no material, neither image is toggled
                            // and the slot keeps its previous state.
                            if (imageMaterial != null)
                            {
                                if (filledSprite != null)
                                {
                                    m_evolveImages[i].gameObject.SetActive(false);
                                    // Images 0 to 2 are the empty placeholders and images 3 to 5
                                    // are the filled icons, so slot i pairs with i + 3.
                                    m_evolveImages[i + 3].gameObject.SetActive(true);
                                    m_evolveImages[i + 3].sprite = filledSprite.DisplayImage;
                                }
                                else
                                {
                                    m_evolveImages[i].gameObject.SetActive(true);
                                    m_evolveImages[i + 3].gameObject.SetActive(false);
                                }
                            }

                        }

                        if (m_evolveText[i] != null)
                        {
                            // if there is a ingredient filled slot here, don't display text
                            SpriteInstance filledSprite = SpriteSelectPage.Instance.GetEvolveIngredient(i);
                            if (filledSprite != null)
                            {
                                m_evolveText[i].gameObject.SetActive(false);
                            }
                            else
                            {

                                m_evolveText[i].gameObject.SetActive(true);
                                // Text is only written while the slot is empty, so a filled slot
                                // keeps its last hint hidden instead of cleared.
                                if (evolveRecipe[i].RequiredType == Constants.SpriteDefines.SpriteType.Durable)
                                {
                                    // A required level of zero means any durable will do, so the
                                    // generic hint is used.
                                    if (evolveRecipe[i].RequiredLevel > 0)
                                    {
                                        // RequiredLevel is zero-based while the shown level is
                                        // one-based; a RequiredLevel of 2 reads as level 3.
                                        m_evolveText[i].text = string.Format(HLLanguage.Strings.GetString(m_durableLevelString), evolveRecipe[i].RequiredLevel + 1);
                                    }
                                    else
                                    {
                                        m_evolveText[i].text = HLLanguage.Strings.GetString(m_durableAnyString);
                                    }
                                }
                                else
                                {
                                    m_evolveText[i].text = HLLanguage.Strings.GetString(m_consumableAnyString);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // this slot is not needed so hide it
                    if (m_evolveIngredients[i] != null)
                    {
                        m_evolveIngredients[i].Set(false);
                    }

                    if (i > 0)
                    {
                        if (m_evolvePluses[i - 1] != null)
                        {
                            m_evolvePluses[i - 1].Set(false);
                        }
                    }
                }
            }
        }
    } // class


} // namespace
