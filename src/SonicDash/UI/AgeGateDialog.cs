/*
 * Age gate dialog that asks either for the player's age, using only the month list, or for a full
 * date of birth, depending on the age-limit manager's setting. SetupReferences finds the child
 * lists and labels by name, hides the day and year boxes in age mode, then calls Setup to set list
 * ranges, titles and starting values. Update copies the lists' values each frame, recomputes the
 * age and enables the button only for an age above zero. Pressing the button stores the age in
 * player state and raises an event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using SonicDash.AgeLimit;

namespace SonicDash.UI
{
	public class AgeGateDialog : DialogPage
	{
		private ScrollList m_ScrollDay;
		private ScrollList m_ScrollMonth;
		private ScrollList m_ScrollYear;

		// script needs to keep a reference to the GO for enabling/disabling
		private GameObject m_dayBox;
		private GameObject m_yearBox;

		private UnityEngine.UI.Button m_Button;

		private Lorsalio.Localisation.HLLocalisedString m_Title;
		private Lorsalio.Localisation.HLLocalisedString m_monthTitle;

		/// <summary>
		/// Date shown until the player scrolls; on the first Setup it also sets the day list's
		/// range.
		/// </summary>
		private int m_day = 1;
		private int m_month = 1;
		private int m_year = 1980;

		private int m_age;

		private bool m_valid;
		private bool m_askAgeNotDOB;

		/// <summary>
		/// Returns 0 for any zero field or for a day beyond the month's length, so the button stays
		/// disabled. Otherwise the age is the year difference, minus one when this year's birthday
		/// has not come yet: born in June and checked in March 24 years later gives 23.
		/// </summary>
		public int Age 
		{
			get 
			{ 
				if(!ValidDates)
					return 0;

				if(m_askAgeNotDOB)
					return m_age;

				int monthMaxDays = System.DateTime.DaysInMonth( m_year, m_month );
				if(m_day > monthMaxDays)
					return 0;

				var birthday = new DateTime(m_year, m_month, m_day);
				var today = DateTime.Today;

				int age = today.Year - birthday.Year;
				if(birthday > today.AddYears(-age))
				{
					age--; 
				}

				return age;
			}
		}

		/// <summary>
		/// True when none of day, month or year is zero; the setter does nothing.
		/// </summary>
		public bool ValidDates { get { return !(m_day == 0 || m_month == 0 || m_year == 0); } set { } }

		public void SetupReferences()
		{
			m_askAgeNotDOB = MonoSingleton<AgeLimitManager>.Instance.AskForAgeNotDOB;

			GameObject namedObj = GetNamedReference( "Day" );
			if( namedObj != null )
			{
				m_dayBox = namedObj;
				m_ScrollDay = namedObj.GetComponentInChildren<ScrollList>();
			}

			namedObj = GetNamedReference( "Month" );
			if( namedObj != null )
				m_ScrollMonth = namedObj.GetComponentInChildren<ScrollList>();

			namedObj = GetNamedReference( "Year" );
			if( namedObj != null )
			{
				m_yearBox = namedObj;
				m_ScrollYear = namedObj.GetComponentInChildren<ScrollList>();
			}

			namedObj = GetNamedReference( "Button" );
			if( namedObj != null )
			{
				m_Button = namedObj.GetComponent<UnityEngine.UI.Button>();
				m_Button.onClick.AddListener( StoreCurrentAge );
			}

			namedObj = GetNamedReference( "Title" );
			if( namedObj != null )
			{
				m_Title = namedObj.GetComponent<Lorsalio.Localisation.HLLocalisedString>();
			}

			namedObj = GetNamedReference( "MonthTitle" );
			if( namedObj != null )
			{
				m_monthTitle = namedObj.GetComponent<Lorsalio.Localisation.HLLocalisedString>();
			}

			if( m_askAgeNotDOB )
			{
				if( m_dayBox )
					m_dayBox.SetActive(false);
				if( m_yearBox )
					m_yearBox.SetActive(false);

				// Update and Setup return early when a list they need is missing.
				m_valid = m_ScrollMonth != null;
			}
			else
			{
				if( m_dayBox )
					m_dayBox.SetActive(true);
				if( m_yearBox )
					m_yearBox.SetActive(true);

				m_valid = m_ScrollDay != null && m_ScrollMonth != null && m_ScrollYear != null;
			}

			Setup();
		}

		public override void Close ()
		{
			if( m_Button != null )
				m_Button.onClick.RemoveListener( StoreCurrentAge );
			
			base.Close ();
		}

		void Setup()
		{
			if( !m_valid )
				return;

			if( m_askAgeNotDOB )
			{
				// In age mode the month list is reused as an age picker from 1 to 120.
				m_ScrollMonth.SetDataLimits( 1, 120 );
			}
			else
			{
				int days = System.DateTime.DaysInMonth( m_year, m_month );
				m_ScrollDay.SetDataLimits( 1, days );
				m_ScrollMonth.SetDataLimits( 1, 12 );
				// The year list's top is the current year, but never earlier than 2010.
				int currentYear = Mathf.Max( 2010, HLTime.GetCurrentTime().CurrentTime.Year );
				m_ScrollYear.SetDataLimits( 1900, currentYear );
				m_ScrollDay.ClampValue();
			}

			if( m_Title != null )
				m_Title.StringID = m_askAgeNotDOB ? Lorsalio.Localisation.LanguageStringIdentifier.AgeGateScreen.AskPlayersAgeScreenTitle : Lorsalio.Localisation.LanguageStringIdentifier.AgeGateScreen.AskPlayersDateOfBirthScreenTitle;

			if( m_monthTitle != null )
				m_monthTitle.StringID = m_askAgeNotDOB ? Lorsalio.Localisation.LanguageStringIdentifier.AgeGateScreen.AskPlayersAgeScreenDefaultAge : Lorsalio.Localisation.LanguageStringIdentifier.AgeGateScreen.MonthString;

			// set the current age limit now, we dont generate an event as the UI calls this function on show and not when a date changes
			if( m_askAgeNotDOB )
			{
				if( MonoSingleton<AgeLimitManager>.Instance.AgeNotSet )
					m_ScrollMonth.CurrentValue = 1;
				else
					m_ScrollMonth.CurrentValue = PlayerState.Instance.PlayersAge;
			}
			else
			{
				m_ScrollDay.CurrentValue = m_day;
				m_ScrollMonth.CurrentValue = m_month;
				m_ScrollYear.CurrentValue = m_year;
			}
		}
		
		void Update() 
		{
			if( !m_valid )
				return;

			if( m_askAgeNotDOB )
			{
				if( m_ScrollMonth.ValueSet )
					m_age = m_ScrollMonth.CurrentValue;

				// The button is enabled only while the age is above zero.
				if( m_Button != null )
					m_Button.interactable = m_age > 0;
			}
			else
			{
				m_day = m_ScrollDay.CurrentValue;
				m_month = m_ScrollMonth.CurrentValue;
				m_year = m_ScrollYear.CurrentValue;
				
				if( ValidDates && m_ScrollDay.ValueSet && m_ScrollMonth.ValueSet && m_ScrollYear.ValueSet )
				{
					// Re-run so the day list's range follows the chosen month and year, with the
					// day clamped into it.
					Setup();
					
					m_age = Age;
					
					if( m_Button != null )
						m_Button.interactable = m_age > 0;
				}
			}
		}
		
		/// <summary>
		/// Wired to the button in SetupReferences; saves m_age, which Update keeps current, inside
		/// a player-state write and raises PlayersAgeSet with that writer.
		/// </summary>
		public void StoreCurrentAge()
		{
			using( var writer = new PlayerStateWriter( "setting players age") )
			{
				writer.PlayerState.SetPlayersAge( m_age );
				HLEventDispatch.GenerateEvent( "PlayersAgeSet", writer );
			}
		}
	}
}
