using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using SonicDash.Sprites;

namespace SonicDash.UI
{
	/// <summary>
	/// Displays the sprites available to the user.
	/// </summary>
	public class SpriteCarousel : Carousel
	{
		public enum SpriteCarouselFilter
		{
			AllSprites,
			DurableSprites,
			ConsumeableSprites
		}

		[SerializeField] private Transform SpriteButtonPrefab;


		/// <summary>
		/// Durable is the starting filter and is reapplied on every enable.
		/// </summary>
		private SpriteCarouselFilter m_currentFilter = SpriteCarouselFilter.DurableSprites;

		public void OnEnable()
		{
			RefreshSpriteCarousel();
		}

		/// <summary>
		/// Refreshs the sprite carousel.
		/// </summary>
		public void RefreshSpriteCarousel()
		{
			//Make sure we can actually use it
			if (SpriteButtonPrefab != null)
			{
				//First clear the pool of children
				for (int i = 0; i < CarouselElements.Length; i++)
				{
					// Destroy is deferred to the end of the frame, so old elements still exist
					// while the new ones are created.
					GameObject.Destroy(CarouselElements[i]);
				}

				//Now fill it with every button
				SpriteDefinition[] sprites = null;

				switch(m_currentFilter)
				{
					case SpriteCarouselFilter.AllSprites : break;
					case SpriteCarouselFilter.ConsumeableSprites : break;
					case SpriteCarouselFilter.DurableSprites : break;
					default : return;
				}

				CarouselElements = new GameObject[sprites.Length];

				for (int i = 0; i < sprites.Length; i++)
				{
					Vector3 pos = transform.position;
					// Spawned at the carousel's world position. SetParent keeps that world
					// position by default.
					Transform newButton = Instantiate(SpriteButtonPrefab, new Vector3(pos.x, pos.y, pos.z), Quaternion.identity) as Transform;
					newButton.SetParent(transform);
					// Set after parenting, so 0.8 is relative to the carousel's own scale.
					newButton.localScale = new Vector3(.8f, .8f, .8f);
					SpriteSelectionButton spriteButton = newButton.GetComponentInChildren<SpriteSelectionButton>();
					spriteButton.m_sprite = sprites[i]; 
					CarouselElements[i] = newButton.gameObject; 
					elementspositioned = false;
				}
			}
		}

		/// <summary>
		/// Refills the carousel with all sprites.
		/// </summary>
		public void FillCarouselWithAllSprites()
		{
			m_currentFilter = SpriteCarouselFilter.AllSprites;
			RefreshSpriteCarousel();
		}

		/// <summary>
		/// Refills the carousel with durable sprites.
		/// </summary>
		public void FillCarouselWithDurableSprites()
		{
			m_currentFilter = SpriteCarouselFilter.DurableSprites;
			RefreshSpriteCarousel();
		}

		/// <summary>
		/// Refills the carousel with consumeable sprites.
		/// </summary>
		public void FillCarouselWithConsumeableSprites()
		{
			m_currentFilter = SpriteCarouselFilter.ConsumeableSprites;
			RefreshSpriteCarousel();
		}

		public override void UpdatePurchaseStatus()
		{
		}

        /// <summary>
        /// Selects every element whose sprite Equals the given one. Each element needs a
        /// SpriteSelectionButton child with m_sprite set.
        /// </summary>
        public void OnSpriteSlotChanged(SonicDash.Sprites.SpriteDefinition sprite)
        {
			//Iterate through each button and select the one that corresponds with our new item
            for (int i = 0; i < CarouselElements.Length; i++)
            {
				SpriteSelectionButton spriteButton = CarouselElements[i].GetComponentInChildren<SpriteSelectionButton>();
                if (spriteButton.m_sprite.Equals(sprite))
                {
                    SetCarouselElementSelected(CarouselElements[i]);
                }
            }
        }
	}
}
