/*
 * A floating collect notice. Awake hides its labels and sprites and schedules the object's
 * destruction after DisplayTime. Callers then set the title, amount, icon and a screen or world
 * position. Update fades the notice in over FadeTime, holds it, fades it out over the last
 * FadeTime and drifts it upward. The drift raises _offset and routes through SetOffset, which
 * re-places the notice either from its stored world position or from its previous screen position.
 */
using UnityEngine;

// Сообщение о том, что игрок собрал ресурсы, используется для ресов из вложенных объектов
public class CollectMessage : MonoBehaviour
{
	public float DisplayTime = 4.0f;
	public float FadeTime = 0.15f;

	public UILabel textLabel;
	public UILabel titleLabel;
	public UISprite spriteNormal; 
	public UISprite spriteSpecial;

	private Vector3 _offset = Vector3.zero;

	private Vector3 _titleOffset = new Vector3(-10.0f, 0.0f, 0.0f);
	private Vector3 _tierOffset = new Vector3(-50.0f, 60.0f, 0.0f);

	private Vector3 _worldPos = Vector3.zero;


	private static UIAtlas altMiscAtlas = null;

	void Awake()
	{
		self = transform;

		if (titleLabel != null)
		{
			titleLabel.alpha = 0;
		}
		if (textLabel != null)
		{
			textLabel.alpha = 0;
		}
		// Both sprites are used without a null check, so each must be assigned.
		spriteNormal.alpha = 0;
		spriteSpecial.alpha = 0;

		_currentTime = 0.0f;

		// Destruction is scheduled here regardless of what callers set later.
		Destroy(gameObject, DisplayTime);
	}
	
	private Transform self;

	/// <summary>
	/// Установить заголовок ("Вам выпал памятный подарок.")
	/// </summary>
	/// <param name="title"></param>
	public void SetTitle(string title)
	{
		if (titleLabel != null)
		{
			titleLabel.text = title;
		}
	}

	/// <summary>
	/// Устанавливает собранное количество ресурса.
	/// </summary>
	/// <param name="amount">Количество.</param>
	public void SetCollectedAmount(int amount)
	{
		if (textLabel != null)
		{
			textLabel.text = "+" + amount.ToString();
		}
	}

	/// <summary>
	/// Задает иконку собранного ресурса
	/// </summary>
	/// <param name="sprName">Имя файла иконки.</param>
	/// <param name="normal">True - обычная иконка, false - специальная</param>
	public void SetCollectedIcon(string sprName, bool normal = true)
	{
		if (normal)
		{
			// iconSprite stays null until this method runs, and until then Update neither fades
			// nor moves the notice.
			iconSprite = spriteNormal;
			NGUITools.SetActive(spriteNormal.gameObject, true);
			NGUITools.SetActive(spriteSpecial.gameObject, false);
		}
		else
		{
			iconSprite = spriteSpecial;
			NGUITools.SetActive(spriteSpecial.gameObject, true);
			NGUITools.SetActive(spriteNormal.gameObject, false);
		}

		if (iconSprite != null)
		{
			// Icons whose name contains "Pearl" take their atlas from Atlas/MiscAtlas. It is
			// loaded once and cached in a static field shared by every notice.
			if (sprName.Contains("Pearl"))
			{
				if (altMiscAtlas == null)
				{
					GameObject go = Resources.Load("Atlas/MiscAtlas") as GameObject;
					if (go != null)
					{
						altMiscAtlas = go.GetComponent<UIAtlas>();
					}
				}
				if (altMiscAtlas != null)
				{
					iconSprite.atlas = altMiscAtlas;
				}
			}

			iconSprite.spriteName = sprName;
		}
	}

	/// <summary>
	/// Устанавливает экранную позицию сообщения о сборе
	/// </summary>
	public void SetScreenPosition(Vector3 vec)
	{
		// Drops z and adds the current offset to the given screen position.
		self.localPosition = new Vector3(vec.x, vec.y, 0.0f) + _offset;
		
		if (textLabel)
		{
			textLabel.cachedTransform.localPosition = Vector3.zero;
		}

		if (titleLabel)
		{
			titleLabel.cachedTransform.localPosition = _tierOffset;
		}
		
		if (iconSprite)
		{
			iconSprite.cachedTransform.localPosition = _titleOffset;
		}
	}

	/// <summary>
	/// Устанавливает мировую позицию сообщения о сборе
	/// </summary>
	public void SetWorldPosition(Vector3 vec)
	{
		_worldPos = vec;
		Vector3 vec1 = ToolKit.GetPositionOnScreen(_worldPos);
		SetScreenPosition(vec1);
	}

	/// <summary>
	/// Устанавливает позицию сообщения о сборе
	/// </summary>
	public void SetOffset(Vector3 posGUI)
	{
		// если смещение не поменялось - ничего не делаем
		if (VectorExtensions.Compare(_offset, posGUI))
		{
			return;
		}
		
		Vector3 old_offset = _offset;
		_offset = posGUI;
		
		// A zero world position means the notice was placed in screen space. Subtracting the old
		// offset recovers the base position, which is then re-added with the new one. For example,
		// position (100,200), old offset (0,10) and new offset (0,12) give base (100,190) and
		// result (100,202).
		if (VectorExtensions.Compare(_worldPos, Vector3.zero))
		{
			Vector3 oldPosGui = self.localPosition - old_offset;
			SetScreenPosition(oldPosGui);
		}
		else
		{
			// World-placed notices are re-projected on every offset change, so they keep following
			// their world point as the view moves.
			SetWorldPosition(_worldPos);
		}
	}

	void Update()
	{
		_currentTime += Time.deltaTime;
		if (textLabel != null)
		{
			if (iconSprite != null)
			{
				if (_currentTime < FadeTime)
				{
					// With FadeTime 0.15, at 0.075 seconds the alpha is 0.5.
					float a = _currentTime / FadeTime;
					if (a <= 1)
					{
						if (titleLabel && titleLabel.text != string.Empty) titleLabel.alpha = a;
						textLabel.alpha = a;
						iconSprite.alpha = a;
					}
				}
				else if (_currentTime >= FadeTime && _currentTime <= DisplayTime - FadeTime)
				{
					if (textLabel.alpha != 1.0f || iconSprite.alpha != 1.0f)
					{
						if (titleLabel && titleLabel.text != string.Empty) titleLabel.alpha = 1.0f;
						textLabel.alpha = 1.0f;
						iconSprite.alpha = 1.0f;
					}
				}
				else
				if (_currentTime > DisplayTime - FadeTime)
				{
					// With DisplayTime 4 and FadeTime 0.15, at 3.9 seconds the alpha is about
					// 0.67.
					float a = (DisplayTime - _currentTime) / FadeTime;
					if (a <= 1)
					{
						if (titleLabel && titleLabel.text != string.Empty) titleLabel.alpha = a;
						textLabel.alpha = a;
						iconSprite.alpha = a;
					}
				}

				// Плывет вверх
				Vector3 newOffset = _offset;
				// Rises 50 units per unscaled second, while the fade timer above advances with
				// scaled Time.deltaTime.
				newOffset.y = newOffset.y + Time.unscaledDeltaTime * 50.0f;
		        SetOffset(newOffset);
			}
		}
	}

	private UISprite iconSprite;
	private float _currentTime;
}
