/*
 * Forwards the trigger to the DefensiveBuilding on Parent's transform parent, passing the
 * argument's SquadMemberAI, or null when absent.
 */
using System;
using UnityEngine;

public class EventActivateTrap : ObjectEventBase {

	public override void Do(UnityEngine.Object a) { 

		if ( Parent == null || Parent.transform.parent == null ) {
			return;
		}

		DefensiveBuilding dfb = Parent.transform.parent.GetComponent<DefensiveBuilding> ();
		if (!dfb) {
			return;
		}

		GameObject ga = a as GameObject;
		SquadMemberAI a2 = (ga != null) ? ga.GetComponent<SquadMemberAI>() : null;
		dfb.EventTrigger( a2 );
	}

}
