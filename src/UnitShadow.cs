/*
 * When Metal is supported, spawns a shadow copy of the unit's prefab under this object and picks
 * the skinned renderer that matches TargetSMR by name. It then rebinds that renderer's bones to
 * the live skeleton so the copy follows the unit's animation, and gives it a shared shadow-caster
 * material. Setup runs once in Start; nothing is updated afterward.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitShadow : MonoBehaviour {
	
	public UnitTypes UnitType = UnitTypes.NONE;
	
	[Tooltip("Special string that gets appended to the prefab")]
	public string special = string.Empty;
	public int ArmorLevel = -1;
	public Animation anim;
	
	public SkinnedMeshRenderer TargetSMR;
	public static Material ShadowMat;
	
	public GameObject shadowObj;
	public SkinnedMeshRenderer skinnedMeshRenderer;
	
	void Start () {
		if(TargetSMR == null){return;}
		// Both ArmorLevel and UnitType must be set in the inspector; their defaults of -1 and NONE
		// mark them as unset.
		if(ArmorLevel == -1 || UnitType == UnitTypes.NONE){
			Debug.LogError("Unit Shadow Error!");
			return;
		}
		
		if(QualitySetter.Instance && QualitySetter.Instance.MetalSupported){
			Object prefab = UnitManager.Instance ? UnitManager.Instance.GetPrefabForUnitType(UnitType, ArmorLevel, true, special) : null;
			if(prefab == null) return;
			
			shadowObj = Instantiate(prefab) as GameObject;
			
			if(shadowObj == null){
				return;
			}
			Transform t = shadowObj.transform;
			t.parent = transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			
			SkinnedMeshRenderer[] skinnedMeshRenderers = shadowObj.GetComponentsInChildren<SkinnedMeshRenderer>();
			if(skinnedMeshRenderers == null || skinnedMeshRenderers.Length == 0){
				return;
			}
			
			skinnedMeshRenderer = skinnedMeshRenderers[0];
			// With several renderers, the first whose name equals TargetSMR's wins; otherwise
			// index 0 stays.
			if(skinnedMeshRenderers.Length > 1){
				for(int i = 0; i < skinnedMeshRenderers.Length; i++){
					if(skinnedMeshRenderers[i].name == TargetSMR.name){
						skinnedMeshRenderer = skinnedMeshRenderers[i];
						break;
					}
				}
			}
			
			if(anim == null){
				anim = GetComponent<Animation>();
			}
			if(anim == null){
				anim = GetComponentInChildren<Animation>();
			}
			
			if(anim){
				//map to bones
				Transform targetSkelParent = TargetSMR.transform.parent;

				Dictionary<string, Transform> nameMap = new Dictionary<string, Transform>();
				// Bones are matched by GameObject name, so with duplicate names the last one is
				// kept.
				foreach(Transform tt in TargetSMR.bones){
					nameMap[tt.gameObject.name] = tt;
				}
				
				Transform[] shadowSkel = new Transform[skinnedMeshRenderer.bones.Length];
				for(int i = 0; i < skinnedMeshRenderer.bones.Length; i++){
					GameObject boneObj = skinnedMeshRenderer.bones[i].gameObject;
					if(!nameMap.TryGetValue(boneObj.name, out shadowSkel[i]))
					{
						// For bones not in TargetSMR.bones, falls back to a direct child of the
						// target renderer's parent with the same name.
						if(targetSkelParent){
							Transform target = targetSkelParent.FindChild(boneObj.name);
							if(target){
								shadowSkel[i] = target;
								continue;
							}
						}
						
						Debug.LogError("Unable to map bone \"" + boneObj.name + "\" to target skeleton.", boneObj);
					}
				}
				skinnedMeshRenderer.bones = shadowSkel;
			} else {
				Debug.LogError("Animation Component Missing! Unit Shadows will not work correctly!");
			}
			
			// Static, so the material is loaded and copied once and shared by all shadows.
			if(ShadowMat == null){
				ShadowMat = Instantiate(Resources.Load("Materials/ShadowCaster")) as Material;
			}
			skinnedMeshRenderer.sharedMaterial = ShadowMat;
		}
	}
}
