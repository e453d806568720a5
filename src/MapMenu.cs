/*
 * Drives the map selection menu: LoadMap opens the first registered Map whose tileType matches,
 * hides the menu's children and starts a coroutine that enlarges the menu and fades its material
 * out, deactivating the menu at the end. CloseMap undoes this, hiding the open map, restoring
 * scale, transparency and children, and setting m_close so a running fade stops without
 * deactivating the menu. Start must run before either call, since it fills the map list and caches
 * the material, scale and step time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MapMenu : MonoBehaviour
{
	public List<GameObject> Maps;

	public GameObject BackButton;

	public float fadeTime = 0.5f;

	public int renderQueu = 14;

	private Map m_currentMap;

	private List<Map> m_mapList = new List<Map>();

	private bool m_fadeOut;

	private Material m_material;

	private float m_FadeDuration;

	private bool m_close;

	private Vector3 m_itemSize;

	private void Start()
	{
		foreach (GameObject gameObject in this.Maps)
		{
			Map component = gameObject.GetComponent<Map>();
			if (component != null)
			{
				this.m_mapList.Add(component);
			}
		}
		this.m_material = base.gameObject.GetComponent<Renderer>().material;
		// Serves both as seconds per fade step and as the base of the per-step decrement: with
		// fadeTime 0.5 it is 1/50 = 0.02, so each step removes 0.02 × 2 = 0.04 transparency, and
		// about 25 steps of 0.02 s take roughly the 0.5 s of fadeTime, with scale growing by 1.15
		// per step.
		this.m_FadeDuration = 1f / (this.fadeTime * 100f);
		this.m_itemSize = base.gameObject.transform.localScale;
		NGUITools.SetActive(this.BackButton, false);
		base.gameObject.GetComponent<Renderer>().material.renderQueue += this.renderQueu;
	}

	private void Update()
	{
	}

	private void ActivateMenu()
	{
		if (this.m_currentMap != null)
		{
			this.CloseMap();
		}
	}

	public void CloseMap()
	{
		this.m_close = true;
		this.m_fadeOut = false;
		if (this.m_currentMap != null)
		{
			this.m_currentMap.gameObject.SetActive(false);
			this.m_currentMap = null;
			NGUITools.SetActive(this.BackButton, false);
		}
		this.m_material.SetFloat("_Transparency", 1f);
		base.gameObject.transform.localScale = this.m_itemSize;
		foreach (object obj in base.transform)
		{
			Transform transform = (Transform)obj;
			NGUITools.SetActive(transform.gameObject, true);
		}
	}

	private IEnumerator TransparencyTimer()
	{
		float transparency = 1f;
		this.m_fadeOut = true;
		this.m_close = false;
		while (this.m_fadeOut)
		{
			transparency -= this.m_FadeDuration * (1f / this.fadeTime);
			Vector3 scale = base.gameObject.transform.localScale;
			scale *= 1.15f;
			base.gameObject.transform.localScale = scale;
			this.m_material.SetFloat("_Transparency", transparency);
			if (transparency <= 0f)
			{
				this.m_fadeOut = false;
			}
			yield return new WaitForSeconds(this.m_FadeDuration);
		}
		// Skipped when CloseMap has set m_close, so closing a map leaves the menu visible.
		if (!this.m_close)
		{
			NGUITools.SetActive(base.gameObject, false);
		}
		this.m_close = false;
	}

	public void LoadMap(MAP_TYPE a)
	{
		for (int i = 0; i < this.m_mapList.Count; i++)
		{
			if (this.m_mapList[i].tileType == a)
			{
				this.m_currentMap = this.m_mapList[i];
				this.m_mapList[i].Populate();
				base.StartCoroutine(this.TransparencyTimer());
				foreach (object obj in base.transform)
				{
					Transform transform = (Transform)obj;
					NGUITools.SetActive(transform.gameObject, false);
				}
				NGUITools.SetActive(this.BackButton, true);
				return;
			}
		}
	}
}
