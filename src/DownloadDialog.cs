/*
 * Shows a download dialog that starts loading a set of asset bundle requests, displays their
 * combined progress, and closes through OK, Cancel, or at once if progress is already complete.
 * Requests come in through AddRequest. Start calls StartDownload, which calls LoadBundleAsync on
 * each request and runs the Updater coroutine. Updater polls once per frame until every request is
 * cached, then destroys the requests, swaps the button tints, and shows 100%. Close clears the
 * GUIManager flag, raises OnClose, clears the static instance, and destroys the dialog's object.
 */
using System;
using System.Collections;
using UnityEngine;

public class DownloadDialog : MonoBehaviour
{
	#region Members

	public static DownloadDialog instance;
	public UISprite okButtonSprite;
	public UISprite cancelButtonSprite;
	public UISprite progressBar;
	public UILabel progressLabel;
	public UILabel descriptionLabel;

	/// <summary>
	/// Kept free of duplicates by AddRequest's Contains check. Null entries are skipped by every
	/// loop.
	/// </summary>
	private System.Collections.Generic.List<AssetBundleRequest> m_requests = new System.Collections.Generic.List<AssetBundleRequest>();
	private float m_startTime;
	private event Action<DownloadDialog> m_onClose;

	#endregion Members

	#region Properties

	public void AddRequest(AssetBundleRequest a) { if (!m_requests.Contains(a)) m_requests.Add(a); }
	public event Action<DownloadDialog> OnClose{ add { m_onClose += value; } remove { m_onClose -= value; } }
	public float totalProgress { get; private set; }
	private void totalProgress_set(float value) { totalProgress = value; }
	public bool isDone { get; private set; }
	private void isDone_set(bool value) { isDone = value; }

	#endregion Properties

	#region Methods

	void Awake()
	{
		instance = this;
		totalProgress_set(0f);
		isDone_set(false);
	}

	void Start()
	{
		// A white tint marks the active button and grey the dimmed one, so only Cancel looks
		// usable while loading.
		if (cancelButtonSprite) cancelButtonSprite.color = new Color(1f, 1f, 1f, 1f);
		if (okButtonSprite) okButtonSprite.color = new Color(0.25f, 0.25f, 0.25f, 1f);

		if (progressLabel != null)
			progressLabel.text = "0%";

		if (progressBar != null)
			progressBar.fillAmount = 0;

		StartDownload();
	}

	IEnumerator Updater()
	{
		while (!isDone)
		{
			// Assume done; any request that is not yet cached resets this, which keeps the loop
			// running another frame.
			isDone_set(true);
			float t = 0f;
			int count = 0;

			for (int i = 0; i < m_requests.Count; ++i)
			{
				AssetBundleRequest req = m_requests[i];
				if (req == null) continue;

				if (!req.IsCached())
				{
					isDone_set(false);
					t += req.GetProgress();
				}
				else
				{
					// A cached request counts as fully loaded. For example, one cached request
					// plus one at 0.5 gives 1.5 / 2 = 0.75, shown as "74%".
					t += 1;
				}

				count++;
			}

			if (count > 0)
			{
				t = t / count;
				totalProgress_set(t);
			}
			else
			{
				// With no non-null requests, isDone stays true, so the loop ends after this frame.
				totalProgress_set(1f);
			}

			// Scaled by 99 so the display stops at 99% until the completion block writes 100%.
			if (progressLabel != null)
				progressLabel.text = ((int)(totalProgress * 99)) + "%";

			if (progressBar != null)
				progressBar.fillAmount = totalProgress * .99f;

			yield return null;
		}

		for (int i = 0; i < m_requests.Count; ++i)
		{
			AssetBundleRequest r = m_requests[i];
			if (r == null) continue;
			UnityEngine.Object.Destroy(r);
		}
		m_requests.Clear();

		float elapsedTime = Time.realtimeSinceStartup - m_startTime;

		if (cancelButtonSprite) cancelButtonSprite.color = new Color(.25f, .25f, .25f, 1f);
		if (okButtonSprite) okButtonSprite.color = new Color(1f, 1f, 1f, 1f);

		if (progressLabel != null)
			progressLabel.text = "100%";

		if (progressBar != null)
			progressBar.fillAmount = 1;

		if (descriptionLabel)
			descriptionLabel.text = Language.Get("CDN_COMPLETED", "Text");

		yield return null;
	}

	public void OkClicked()
	{
		if (isDone) Close();
	}

	public void StartDownload()
	{
		// Progress is 0 from Awake on the first call. With no requests, no coroutine starts,
		// isDone stays false, and only Cancel can close the dialog.
		if (totalProgress == 1f)
		{
			Close();
		}
		else
		{
			m_startTime = Time.realtimeSinceStartup;

			if (m_requests.Count > 0)
			{
				for (int i = 0; i < m_requests.Count; ++i)
				{
					AssetBundleRequest req = m_requests[i];
					if (req == null) continue;
					req.LoadBundleAsync();
				}

				StartCoroutine(Updater());
			}
		}
	}

	public void CancelClicked()
	{
		// Once loading is complete, only OK closes the dialog.
		if (isDone) return;

		for (int i = 0; i < m_requests.Count; ++i)
		{
			AssetBundleRequest r = m_requests[i];
			if (r == null) continue;
			r.CancelDownload();
		}

		Close();
	}

	public void Close()
	{
		GUIManager.Instance.downloadDialogOpen = false;

		// Subscribers run before instance is cleared and the object is destroyed, so they can
		// still read the dialog.
		if (m_onClose != null) m_onClose(this);
		if (instance == this) instance = null;
		GameObject.Destroy(gameObject);
	}

	#endregion Methods
}
