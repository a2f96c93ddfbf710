/*
 * Drives one event banner. Setup stores the event, fills in the icons, prize, progress and event
 * image, and shows the banner, or hides it when given null. Update calls Refresh every frame, in
 * the editor too through ExecuteInEditMode, to keep the title, time left, ranking, progress and
 * prize current and to restyle the banner. ApplyShaders picks one of four looks from the event's
 * state (finished, not started, final hour or normal) and sets the materials and colours of the
 * images, the fill bar and the time label to match. ShowEventInfo opens the event's info page, or
 * a no-internet dialog when offline.
 */
using System;

using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

using SonicDash.Events;
using SonicDash.Inventory;
using SonicDash.Player;
using Lorsalio.Localisation;
using Lorsalio.UI;

using Event = SonicDash.Events.Event;
using Gradient = Lorsalio.UI.Gradient;

namespace SonicDash.UI.Content
{
	[ExecuteInEditMode]
	public class EventBanner : MonoBehaviour 
	{
		// Event Info
		[SerializeField] private Image m_eventImage;

		[SerializeField] private Image m_prizeImage;
		/// <summary>
		/// Shown only when the top prize quantity is greater than one; its child Text gets the
		/// localised multiplier text.
		/// </summary>
		[SerializeField] private GameObject m_boxTag;

		[SerializeField] private Image m_bannerImage;

		/// <summary>
		/// Its colour is captured once into m_originalInsertColour and then tinted to match the
		/// event's state.
		/// </summary>
		[SerializeField] private Image m_insertImage;
		[SerializeField] private GameObject m_title;
		[SerializeField] private GameObject m_eventLabel;
		/// <summary>
		/// Gets TimeLeft() on every refresh; ApplyShaders recolours it, and in the final hour fades
		/// its alpha.
		/// </summary>
		[SerializeField] private GameObject m_timeLabel;

		// Running Events
		[SerializeField] private GameObject m_progress;
		/// <summary>
		/// Fill amount is PercentageComplete / 100, e.g. 45 percent gives 0.45; its Gradient is
		/// switched off while the event is finished.
		/// </summary>
		[SerializeField] private Image m_fill;
		[SerializeField] private GameObject m_progressLabel;
		
		// Ranking Events
		[SerializeField] private GameObject m_ranking;
		[SerializeField] private GameObject m_rank;
		[SerializeField] private GameObject m_total;
		
		// Left Bar Specific Problem 
		// PropertyReferences used to update these in multiple controls.
		[SerializeField] private PropertyReference m_prizeText;
		/// <summary>
		/// Each icon flag is set true only for its own classification, so at most one of the four
		/// is on.
		/// </summary>
		[SerializeField] private PropertyReference m_dailyIcon;
		[SerializeField] private PropertyReference m_globalIcon;
		[SerializeField] private PropertyReference m_progressIcon;
		[SerializeField] private PropertyReference m_rankingIcon;
		

		// Event Shaders
		[SerializeField] private Color m_finishedEventColour = Color.red;
		/// <summary>
		/// Tints the banner while the event has not started, and is multiplied into the insert
		/// image's original colour.
		/// </summary>
		[SerializeField] private Color m_startingSoonEventColour = Color.red;
		/// <summary>
		/// Finished look, applied to the event, prize, banner and fill images together with
		/// m_finishedEventColour.
		/// </summary>
		[SerializeField] private Material m_finishedEventMaterial;

		[SerializeField] private Color m_startingSoonEventTextColour = Color.yellow;
		[SerializeField] private Material m_startingSoonEventMaterial;

		/// <summary>
		/// Sampled at m_flashTime to set the time label's alpha during the final hour.
		/// </summary>
		[SerializeField] private AnimationCurve m_finishingSoonCurve;

		/// <summary>
		/// Event shown by the banner; while it is null, Refresh only applies the default look.
		/// </summary>
		private Event m_myEvent;
		
		/// <summary>
		/// Black means the insert colour has not been captured yet; ApplyShaders replaces it with
		/// the insert image's colour.
		/// </summary>
		private Color m_originalInsertColour = Color.black;

		/// <summary>
		/// Seconds into the current one-second flash cycle.
		/// </summary>
		private float m_flashTime = 0.0f;
		
		public void Setup( Event theEvent )
		{
			m_myEvent = theEvent;
			// Refresh runs before the one-time steps so the title, ranking, progress and prize are
			// filled in at once, not on the next Update.
			Refresh();
			if( theEvent != null )
			{
				DoIcons( theEvent );
				DoRightBar( theEvent );
				DoProgress( theEvent );
				DoLeftBar( theEvent );
				ApplyShaders( theEvent );
				gameObject.SetActive( true );
			}
			else
			{
				gameObject.SetActive( false );
			}
		}

		void Update()
		{
			Refresh();
		}

		public void Refresh()
		{
			// Subtracting one instead of resetting to zero keeps the overshoot, e.g. 0.98 + 0.05 =
			// 1.03 wraps to 0.03, so the flash rate stays steady.
			m_flashTime += Time.deltaTime;
			if( m_flashTime > 1.0f )
			{
				m_flashTime--;
			}
			if( m_myEvent != null )
			{	
				DoTitle( m_myEvent );
				DoRanking( m_myEvent );
				DoProgress( m_myEvent );
				DoRightBar( m_myEvent );
			}
			// Runs even with no event, so the banner falls back to the default look.
			ApplyShaders( m_myEvent );
		}

		public void ShowEventInfo()
		{
			// Show Event Info
			if ( !ServerDispatch.IsConnectedToInternet() )
			{
				// Offline: a one-button dialog using the no-internet strings, with the negative
				// and close buttons disabled.
				DialogGeneralInformation.DisplayProperties generalInformationProperties = new DialogGeneralInformation.DisplayProperties();
				generalInformationProperties.m_titleID = LanguageStringIdentifier.NO_INTERNET_TITLE;
				generalInformationProperties.m_informationLabelID = LanguageStringIdentifier.NO_INTERNET_BODY;
				generalInformationProperties.m_confirmationLabelID = LanguageStringIdentifier.None;
				generalInformationProperties.m_negativeButtonLabelID = LanguageStringIdentifier.ACTION_OK;
				generalInformationProperties.m_positiveButtonLabelID = LanguageStringIdentifier.ACTION_OK;
				generalInformationProperties.m_negativeButtonEnabled = false;
				generalInformationProperties.m_closeButtonEnabled = false;
				
				DialogGeneralInformationHelper.OpenDialogGeneralInformation( generalInformationProperties, false );
			}
			else
			{
				// Build the info screen content for this event
				EventInfo.Instance.SetEvent(m_myEvent);

				// Needs an event from Setup, since its EventId is read here.
				EventsController.Instance.DelayedRefreshEventData(m_myEvent.EventId, 0, false);
				// This will open page Events_Info
				MenuSystem.Instance.MoveToPage(MenuPageIdentifier.Events_Info);
			}
		}

		private void DoRightBar( Event theEvent )
		{
			if( m_prizeImage != null )
			{
				int quantity = 0;
				// TopPrize fills productID as an out argument, so this default is always replaced
				// before it is used.
				string productID = "GoldRing"; // Default Gold Ring
				theEvent.TopPrize( out productID, out quantity );
				m_prizeImage.sprite = PrizeManager.Instance.ProductIdToPrizeImage( productID );
				if( m_prizeText != null )
				{
					m_prizeText.Set( PrizeManager.Instance.ProductIdToPrizeText(productID) );
				}

				if( m_boxTag != null )
				{
					m_boxTag.SetActive( quantity > 1 );
					Text tmp = m_boxTag.GetComponentInChildren<Text>();
					if( tmp != null )
					{
						// The localised multiplier string is used as a format string, with the
						// quantity as its argument.
						tmp.text = string.Format( Lorsalio.Localisation.HLLanguage.Strings.GetString(Lorsalio.Localisation.LanguageStringIdentifier.LABEL_PRIZE_MULTIPLIER), quantity );
					}
				}
			}
		}

		private void DoIcons( Event theEvent )
		{
			if( m_dailyIcon != null )
			{
				m_dailyIcon.Set( theEvent.EventClassification == EventDefinition.Classification.Daily );
			}
			if( m_globalIcon != null )
			{
				m_globalIcon.Set( theEvent.EventClassification == EventDefinition.Classification.Global );
			}
			if( m_progressIcon != null )
			{
				m_progressIcon.Set( theEvent.EventClassification == EventDefinition.Classification.Progress );
			}
			if( m_rankingIcon != null )
			{
				m_rankingIcon.Set( theEvent.EventClassification == EventDefinition.Classification.Ranking );
			}
		}

		private void DoTitle( Event theEvent )
		{
			if( m_title != null )
			{
				SetText( m_title, theEvent.Title );
			}
			if( m_eventLabel )
			{
				SetText( m_eventLabel, theEvent.Info );
			}
			if( m_timeLabel )
			{
				SetText( m_timeLabel, theEvent.TimeLeft() );
			}
		}

		private void DoProgress( Event theEvent )
		{
			// Every classification except Ranking shows the progress bar; Ranking events show the
			// rank through DoRanking.
			bool inProgress = theEvent.EventClassification != EventDefinition.Classification.Ranking;

			if( m_progress != null )
			{
				m_progress.SetActive( inProgress );
			}
			if( inProgress == true )
			{
				if( m_fill != null )
				{
					m_fill.fillAmount = theEvent.PercentageComplete() / 100.0f;
				}
				if( m_progressLabel != null )
				{
					var localisedString = m_progressLabel.gameObject.GetComponent<HLLocalisedString>();
					// The label's HLLocalisedString gets the percentage cut to a whole number,
					// e.g. 67.9 is shown as 67.
					localisedString.FormatString(((int)theEvent.PercentageComplete()).ToString());
				}
			}
		}
		
		private void DoRanking( Event theEvent )
		{
			bool ranking = theEvent.EventClassification == EventDefinition.Classification.Ranking;
			
			if( m_ranking != null )
			{
				m_ranking.SetActive( ranking );
			}
			if( ranking == true )
			{
				int playerRank = 0;
				int numPlayers = 0;
				// Fills in the rank and the player count; a rank of zero or less is shown as "--".
				theEvent.LocalPlayerRanking( out playerRank, out numPlayers ); 
				if( m_rank != null )
				{
					if( playerRank > 0 )
					{
						this.SetText( m_rank, playerRank.ToString());
					}
					else
					{
						this.SetText( m_rank, "--");
					}
				}
				if( m_total != null )
				{
					// The leading slash makes the pair read as rank over total, e.g. "12" next to
					// "/340".
					this.SetText( m_total, "/" + numPlayers.ToString() );
				}
			}
		}
		
		
		private void DoLeftBar( Event theEvent )
		{
			// Image
			if( m_eventImage != null )
			{
				m_eventImage.sprite = theEvent.Image;
			}
		}

		private void SetText( GameObject obj, string theString )
		{
			var text = obj.GetComponent<Text>();
			if( text != null )
			{
				text.text = theString;
			}
		}

		private void ApplyShaders( Event theEvent )
		{
			// Reads the insert image's colour before any tint is applied, so the later tints start
			// from its authored colour.
			if( m_originalInsertColour == Color.black && m_insertImage != null )
			{ // Grab the original colour before affecting with shaders!
				m_originalInsertColour = m_insertImage.color;
			}

			// Priority: finished beats not started, which beats less than 60 minutes left; with no
			// event, or in any other case, link stays 0 and the default look is used.
			int link = 0; // 0 = normal, 1 = finished, 2 = starting soon, 3 = running but flash
			if( theEvent != null )
			{
				if( theEvent.HasFinished() == true )
				{
					link = 1;
				}
				else if( theEvent.HasStarted() == false )
				{
					link = 2;
				}
				else if( theEvent.TimeRemaining.TotalMinutes < 60 ) // Last hour, you really had your chance!
				{
					link = 3;
				}
			}
			switch( link )
			{
			case 1: // Finished
				// Setup to the colours / materials.
				m_eventImage.material = m_finishedEventMaterial;
				m_eventImage.color = m_finishedEventColour;
				
				m_prizeImage.material = m_finishedEventMaterial;
				m_prizeImage.color = m_finishedEventColour;
				
				m_bannerImage.material = m_finishedEventMaterial;
				m_bannerImage.color = m_finishedEventColour;
				
				if( m_insertImage != null )
				{
					// Create a shader-esque controlled version of the desired colour based off the alpha channel at least.
					float average = 0.222f * m_originalInsertColour.r + 0.707f * m_originalInsertColour.g + 0.071f * m_originalInsertColour.b; // Greyscale version
					Color greyed = m_finishedEventColour * average;
					Color fader = Color.Lerp( m_originalInsertColour, greyed, m_finishedEventColour.a );
					m_insertImage.color = fader;
				}

				m_fill.material = m_finishedEventMaterial;
				m_fill.color = m_finishedEventColour;

				Gradient grad = m_fill.gameObject.GetComponent<Gradient>();
				if( grad != null )
				{
					// Turned off so the gradient does not replace the fill's flat finished colour
					// with its own vertex colours.
					grad.enabled = false;
				}

				Text time = m_timeLabel.GetComponent<Text>();
				if( time != null )
				{
					time.color = Color.white;
				}
				
				break;
			case 2: // Starting Soon
				// Setup to the colours / materials.
				m_eventImage.material = null;
				m_eventImage.color = Color.white;
				
				m_prizeImage.material = null;
				m_prizeImage.color = Color.white;
				
				// Only the banner gets the starting-soon material; the event, prize and fill
				// images go back to the plain look.
				m_bannerImage.material = m_startingSoonEventMaterial;
				m_bannerImage.color = m_startingSoonEventColour;
				
				if( m_insertImage != null )
				{
					m_insertImage.material = null;
					m_insertImage.color = m_originalInsertColour * m_startingSoonEventColour;
				}

				m_fill.material = null;
				m_fill.color = Color.white;
				
				Gradient grad2 = m_fill.gameObject.GetComponent<Gradient>();
				if( grad2 != null )
				{
					grad2.enabled = true;
				}
				
				Text time2 = m_timeLabel.GetComponent<Text>();
				if( time2 != null )
				{
					time2.color = m_startingSoonEventTextColour;
				}
				
				break;
			case 3: // Last Hour.
				// Only the time label's alpha changes here; every other material and colour is
				// left as the last state set it.
				if( m_finishingSoonCurve != null )
				{
					Text time3 = m_timeLabel.GetComponent<Text>();
					if( time3 != null )
					{
						Color col = time3.color;
						// Sampled at the point reached in the one-second cycle, so the curve's
						// span from 0 to 1 shapes one flash per second.
						float alpha = m_finishingSoonCurve.Evaluate(m_flashTime);
						col.a = alpha;// Fade
						time3.color = col;
					}
				}
				
				break;
			// Normal look: no materials, white images, the original insert colour, the gradient on
			// again and a white time label.
			default:
				
				// Setup to the colours / materials.
				m_eventImage.material = null;
				m_eventImage.color = Color.white;
				
				m_prizeImage.material = null;
				m_prizeImage.color = Color.white;
				
				m_bannerImage.material = null;
				m_bannerImage.color = Color.white;
				
				if( m_insertImage != null )
				{
					m_insertImage.material = null;
					m_insertImage.color = m_originalInsertColour;
				}

				m_fill.material = null;
				m_fill.color = Color.white;
				Gradient grad3 = m_fill.gameObject.GetComponent<Gradient>();
				if( grad3 != null )
				{
					grad3.enabled = true;
				}
				
				Text time4 = m_timeLabel.GetComponent<Text>();
				if( time4 != null )
				{
					time4.color = Color.white;
				}
				
				break;
			}
		}
	}
}
