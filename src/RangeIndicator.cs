/*
 * Spawns a rigged plane prefab under a given transform as a ground range marker, keeps a reference
 * to its "Root" child, and shows or hides the marker by toggling that child and scaling it to the
 * range diameter. Init must run first; before it, or when the radius is under 0.1 or loading
 * fails, IsVisible reports false and ShowRangeIndicator does nothing.
 */
using UnityEngine;

public class RangeIndicator : MonoBehaviour
{
	protected GameObject baseRange;

	public void Init(float radius, Transform attachTransform)
	{
		if (radius < 0.1f)
		{
			return;
		}
		Object original = ResourceManager.Load("Misc/Plane_Rigged");
		if ((bool)original)
		{
			baseRange = (Object.Instantiate(original) as GameObject);
		}
		if (!baseRange)
		{
			return;
		}
		SkinnedMeshRenderer componentInChildren = baseRange.GetComponentInChildren<SkinnedMeshRenderer>();
		baseRange.name = "Base Range";
		Animation component = baseRange.GetComponent<Animation>();
		if ((bool)component)
		{
			component.enabled = false;
		}
		componentInChildren.sharedMaterial = (ResourceManager.Load("Materials/Tower_Range") as Material);
		baseRange.transform.parent = attachTransform;
		baseRange.transform.localPosition = Vector3.zero;
		// baseRange is switched from the instantiated prefab to its "Root" child, so later scaling
		// and activation only touch that child while the prefab itself stays parented and active.
		baseRange = baseRange.transform.FindChild("Root").gameObject;
		baseRange.transform.localScale = Vector3.zero;
		baseRange.transform.rotation = Quaternion.identity;
		baseRange.SetActive(false);
	}

	public bool IsVisible()
	{
		if (!baseRange)
		{
			return false;
		}
		return baseRange.activeSelf;
	}

	public void ShowRangeIndicator(bool show, float radius)
	{
		if (!baseRange)
		{
			return;
		}
		if (show)
		{
			if (!baseRange.activeSelf)
			{
				// The scale is the diameter: a radius of 3 gives a uniform scale of 6.
				float num = radius * 2f;
				baseRange.transform.localScale = new Vector3(num, num, num);
				baseRange.SetActive(true);
			}
		}
		else if (baseRange.activeSelf)
		{
			baseRange.transform.localScale = Vector3.zero;
			baseRange.SetActive(false);
		}
	}
}
