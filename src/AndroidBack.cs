using UnityEngine;

/// <summary>
/// Routes the back button to this object's OnClick through the GUIManager event that
/// androidBackState picks.
/// </summary>
public class AndroidBack : MonoBehaviour
{
	public AndroidBackType androidBackState;
	public BoxCollider boxCollider;

	/// <summary>
	/// Shared by every instance: the kind of the last non-SCREEN instance that subscribed (NONE once
	/// UnlockBackDelegate clears it). A later instance subscribes only when it ranks above it (a
	/// dialog over a window's tab over the window), so the back key reaches the view on top.
	/// </summary>
	static AndroidBackType isTouchBlock;

	private void OnEnable()
	{
		if (boxCollider == null)
		{
			boxCollider = GetComponent<BoxCollider>();
		}

		// A SCREEN clears the flag first, so it always subscribes.
		if (androidBackState == AndroidBackType.SCREEN)
		{
			UnlockBackDelegate();
		}

		// 이미 등록하지 않았다면 등록하기
		if (isTouchBlock == AndroidBackType.NONE || androidBackState < isTouchBlock)
		{
			switch (androidBackState)
			{
				case AndroidBackType.DIALOG:
					GUIManager.onBackTopMost +=Close;
					break;
				case AndroidBackType.TAB:
					GUIManager.onBackPopup +=Close;
					break;
				case AndroidBackType.WINDOW:
					GUIManager.onBackWindow +=Close;
					break;
				case AndroidBackType.SCREEN:
					GUIManager.onBackDefault +=Close;
					break;
			}

			// Screen은 UnlockBackDelegate() 할 때마다 들고 있어야 하기 때문에 체크 하지 않는다
			if (androidBackState != AndroidBackType.SCREEN)
			{
				isTouchBlock = androidBackState;
			}
		}
	}

	private void OnDisable()
	{
		switch (androidBackState)
		{
		case AndroidBackType.DIALOG:
			GUIManager.onBackTopMost -=Close;
			break;
		case AndroidBackType.TAB:
			GUIManager.onBackPopup -=Close;
			break;
		case AndroidBackType.WINDOW:
			GUIManager.onBackWindow -=Close;
			break;
		case AndroidBackType.SCREEN:
			GUIManager.onBackDefault -=Close;
			break;
		}

		UnlockBackDelegate();
	}

	void Close()
	{
		UnlockBackDelegate();

		// With a disabled collider, the back press is used up without a click.
		if (boxCollider == null || boxCollider.enabled)
		{
			SendMessage("OnClick");
		}
	}

	public static void UnlockBackDelegate()
	{
		isTouchBlock = AndroidBackType.NONE;
	}
}
