/*
 * Loops a squash-and-fade effect: after a random pause the object narrows to targetSize of its
 * width while fading in and drifting with WindDirection, then widens back while fading out, snaps
 * to its start position and waits again. OnEnable hides it, starts the coroutine chain and records
 * the start scale and position, which OnDisable restores after stopping the chain.
 */
using UnityEngine;
using System.Collections;

public class Squash : MonoBehaviour
{
	float _oldX;
	float _oldY;
	float _oldArea;
	GameObject _target;
	
	public float time = 3.0f;
	public float timeMax = 3.0f;
	public float targetSize = 0.7f;
	public Vector2 WindDirection = Vector2.zero;
	
	Vector3 _oldScale = Vector3.one;
	Vector3 _oldPosition = Vector3.one;
	
	public float MaxTransparency = 1.0f;
	
	void OnEnable()
	{
		UISprite uiSprite = gameObject.GetComponent<UISprite>();
		
		if(uiSprite!=null){
			uiSprite.alpha = 0.0f;			
		}else{
		 	gameObject.GetComponent<Renderer>().material.SetFloat("_Transparency",0.0f);
		}
		
		StartSquash(gameObject,targetSize);
		// These are read before any scaling, because StartSquashStuff yields on its wait before
		// touching the transform.
		_oldScale = gameObject.transform.localScale;
		_oldPosition = gameObject.transform.localPosition;
	}
	
	void OnDisable()
	{
		StopAllCoroutines();
		 _target.transform.localScale = _oldScale;
		_target.transform.localPosition = _oldPosition;
	}
	
	void StartSquash(GameObject go,float targetScale){
		_target = go;
		targetSize = targetScale;
		StartCoroutine(StartSquashStuff());
	}
	
	IEnumerator StartSquashStuff(){
		// The pause is random between time/2 and timeMax+2 seconds, e.g. 1.5 to 5 s with the
		// defaults.
		yield return new WaitForSeconds(Random.Range(time/2,timeMax+2));
		StartCoroutine(DelaySquashStuff());
	}
	
	IEnumerator DelaySquashStuff(){
	
		UISprite uiSprite = gameObject.GetComponent<UISprite>();
		// The Renderer material is only needed when there is no UISprite.
		Material thisMaterial = uiSprite == null ? gameObject.GetComponent<Renderer>().material : null;
		
		Vector3 targetScale = _target.transform.localScale;
		
		Vector3 oldPosition = targetScale;
		
		_oldX = targetScale.x;
		_oldY = targetScale.y;
		_oldArea = _oldX * _oldY;
		
		Vector3 pos = _oldPosition;

		float destX = targetSize*oldPosition.x;
		
		float scaleTime = Random.Range(time,timeMax);
		
		for(int j =0;j<2;j++){
		var value = 1.0f;
		bool loop = true;
			while(loop){
				// Steps come every 0.05 s, so value falls from 1 to 0 in about scaleTime seconds,
				// e.g. about 60 steps for 3 s.
				value -= 0.05f/scaleTime;
				
				targetScale.x = Mathf.Lerp(destX,oldPosition.x,value);
				// Height is area divided by width, so their product stays fixed: 1×1 squashed to
				// width 0.7 gives height about 1.43.
				targetScale.y = _oldArea/targetScale.x;
				_target.transform.localScale = targetScale;
				
				pos.x += WindDirection.x*0.05f;
				pos.y += WindDirection.y*0.05f;
				transform.localPosition = pos;
				
				if(uiSprite == null){
					float alphaValue =0.0f;
					if(j==1){
						alphaValue = value;
					}else{
						alphaValue = (1-value);
					}
					thisMaterial.SetFloat("_Transparency",alphaValue* MaxTransparency);
				}else{
					if(j==1){
						uiSprite.alpha=value;
					}else{
						uiSprite.alpha=(1-value);
					}
					uiSprite.alpha*= MaxTransparency;
				}
				
				if(value<=0.0f){
					loop = false;
				}
				yield return new WaitForSeconds(0.05f);
			}
			
			// The second pass runs from the squashed width back to the original one and fades out
			// instead of in; pos keeps drifting across both passes.
			destX = oldPosition.x;
			oldPosition.x = targetScale.x;
			
		}
		transform.localPosition = _oldPosition;
		StartCoroutine(StartSquashStuff());
	}
}
