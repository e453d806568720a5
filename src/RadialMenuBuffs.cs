/*
 * Fills the stronghold buff slots with the stronghold buffs that are active, and hides the whole
 * object when that buff shop is unavailable or the slot lists are missing or differ in size.
 * Active buffs are packed into the first slots through a shared cursor, and every slot after the
 * last filled one is hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RadialMenuBuffs : MonoBehaviour
{
	public UISprite _sprite1;

	public List<UISprite> _sprites;

	public List<UILabel> _labels;

	private int _index;

	private BuffID[] _buffIds = new BuffID[]
	{
		BuffID.BOLSTER_LOCKS,
		BuffID.FORTIFY_WALLS,
		BuffID.ADJUST_SIGHTS,
		BuffID.HIDDEN_STASH
	};

	private void OnEnable()
	{
		if (BuffManager.Instance && BuffManager.Instance.IsAvaliableBuffShop(BuffCategory.BUFF_SHOP_STRONGHOLD) && this._sprites != null && this._labels != null && BuffManager.Instance && this._sprites.Count == this._labels.Count)
		{
			this._index = 0;
			for (int j = 0; j < this._sprites.Count; j++)
			{
				ActiveBuff activeBuff = BuffManager.Instance.GetActiveBuff(false, this._buffIds[j]);
				// A NONE id means that buff is not active. For example, with four slots and two
				// active buffs, slots 0 and 1 are filled and slots 2 and 3 are hidden below.
				if (activeBuff.buff.buffId != BuffID.NONE)
				{
					this._fillFunc(activeBuff.buff);
				}
			}
			while (this._index < this._sprites.Count)
			{
				if (this._sprites[this._index] != null && this._sprites[this._index].cachedTransform != null)
				{
					NGUITools.SetActive(this._sprites[this._index].cachedTransform.parent.gameObject, false);
				}
				this._index++;
			}
		}
		else
		{
			NGUITools.SetActive(base.gameObject, false);
		}
	}

	private void _fillFunc(StaticBuff a)
	{
		string text = string.Empty;
		UISprite uisprite = this._sprites[this._index];
		if (this._sprites[this._index] != null && this._labels[this._index] != null)
		{
			NGUITools.SetActive(uisprite.cachedTransform.parent.gameObject, true);
			BuffManager.Instance.SetActiveBuffIcon(a.yieldType, uisprite, true);
			// Mathf.Sign returns 1 for zero, so zero and positive yields get a '+', as in '+10%'.
			// A negative yield already gets its minus sign from ToString.
			if (Mathf.Sign((float)a.buffYield) != -1f)
			{
				text = "+";
			}
			this._labels[this._index].text = Language.Get(a.buffNameLocalizationId + "_DESC", "Text").Replace("{X}", string.Concat(new string[]
			{
				text,
				a.buffYield.ToString(),
				"%"
			}));
			this._index++;
		}
	}
}
