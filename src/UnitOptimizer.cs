/*
 * Adds a MeshMerger at start and checks every 0.1 seconds until every child Attachment reports
 * attached, then merges the child meshes once and ends.
 */
using UnityEngine;
using System.Collections;

public class UnitOptimizer : MonoBehaviour {
	
	void Start () {
		StartCoroutine(OptimizeUnit());
	}
	
	IEnumerator OptimizeUnit(){
		MeshMerger mm = gameObject.AddComponent<MeshMerger>();
        // Collected once, so attachments added later are not waited on.
        Attachment[] attachments = GetComponentsInChildren<Attachment>();
		bool didOpt = false;
		bool attachReady = true;
		WaitForSeconds wait = new WaitForSeconds(0.1f);
		while(!didOpt){
			attachReady = true;
			foreach(Attachment att in attachments){
				if(!att.IsAttached()){ attachReady = false; }
			}
			if(attachReady){ 
				mm.OptimizeChildren(true); //Merge meshes
				didOpt = true;
			}
			yield return wait;
		}
	}
}
