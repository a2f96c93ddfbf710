/*
 * GUI page drawn on one of four overlay layers, three of which map to a camera tag. Changing
 * Target moves the whole hierarchy to the matching layer, and Close goes through OverlaySystem
 * rather than the base page.
 */
using UnityEngine;

namespace SonicDash.UI
{
	public class OverlayPage : GuiPage 
	{
		public enum OverlayTarget
		{
			Background,
			Menu,
			Dialog,
			Debug
		};
		
		[SerializeField]
		protected OverlayTarget m_overlayTarget = OverlayTarget.Background;
		
		/// <summary>
		/// Indexed by the OverlayTarget value, so its order must match the order of the enum.
		/// </summary>
		public static readonly string[] LayersForTargets = { "Background UI", "Menu UI", "Dialog UI", "Debug UI" };
		
		public OverlayTarget Target
		{
			get 
			{
				return this.m_overlayTarget;
			}
			set
			{
				if( value != this.m_overlayTarget )
				{
					this.m_overlayTarget = value;
					Utilities.SetLayerRecursively( this.gameObject, LayersForTargets[(int) this.m_overlayTarget] );
					
					if( Application.isPlaying )
					{
						// Outside play mode only the layer changes; in play mode the canvas camera
						// lookup coroutine is also started.
						StartCoroutine( FindUICameraForCanvas() );
					}
				}
			}
		}
		
		[HideInInspector]
		public override void Hide()
		{
			base.Hide();
		}
		
		public override void Close()
		{
			OverlaySystem.Instance.HidePage( this );
		}
		
		#region openlayer handlers
		
		[HideInInspector]
		protected override void ShowComplete()
		{
			base.ShowComplete();
		}
		
		#endregion
		
		protected override string CameraTagForCanvas()
		{
			switch( this.Target )
			{
			case OverlayTarget.Background:
			{
				return "Background Camera";
			}
			case OverlayTarget.Menu:
			{
				return "Menu Camera";
			}
			case OverlayTarget.Dialog:
			{
				return "Dialog Camera";
			}
			}
			
			// Reached for Debug, which no camera's tag names, and for a value outside the enum.
			return null;
		}
		
		/// <summary>
		/// Opening a dialog makes this page non-interactive, and closing it restores interaction.
		/// </summary>
		private void DialogSystemOpenedHandler()
		{
			this.SetInteractable( false );
		}
		
		private void DialogSystemClosedHandler()
		{
			this.SetInteractable( true );
		}
	}
}
