/*
 * A yes/no dialog. The Set*Text methods fill whichever labels are assigned and skip any left
 * empty. YesClicked and NoClicked report the choice through OnYesNoClicked, true for yes and false
 * for no, then destroy the dialog's GameObject.
 */
using UnityEngine;

public class TutorialFacebook : MonoBehaviour 
{
	public event System.Action<bool> OnYesNoClicked;

	public UILabel titleTextLabel;

	public UILabel textLabel;

	public UILabel yesLabel;

	public UILabel noLabel;

	public void SetTitleText( string text )
	{
		if( this.titleTextLabel )
		{
			this.titleTextLabel.text = text;
		}
	}

	public void SetText( string text )
	{
		if( this.textLabel )
		{
			this.textLabel.text = text;
		}
	}

	public void SetYesText( string text )
	{
		if( this.yesLabel )
		{
			this.yesLabel.text = text;
		}
	}

	public void SetNoText( string text )
	{
		if( this.noLabel )
		{
			this.noLabel.text = text;
		}
	}

	public void YesClicked()
	{
		if( this.OnYesNoClicked != null )
		{
			this.OnYesNoClicked( true );
		}

		// Destroy runs even when nothing is subscribed, so the dialog closes in every case.
		Object.Destroy( this.gameObject );
	}

	public void NoClicked()
	{
		if( this.OnYesNoClicked != null )
		{
			this.OnYesNoClicked( false );
		}

		Object.Destroy( this.gameObject );
	}
}
