/*
 * Keeps a pooled row of page bullets under an optional grid and moves a highlight transform onto
 * the current one; InitBullets grows the pool, hides the surplus and ends by calling SetPage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PageBullets : MonoBehaviour
{
    public Transform selected;
    public GameObject bulletPrefab;
    public UIGrid grid;

    private List<Tuple<Transform, GameObject, UIButton>> bullets = new List<Tuple<Transform, GameObject, UIButton>>();

    public int currentIndex = -1;

    public void InitBullets(int max, int index = 0)
    {
        if (bulletPrefab == null)
            return;

        // Starts at the pool size, so only missing bullets are built: a first call with max 5
        // creates 0–4, and a later call with max 3 creates none.
        for (int i = bullets.Count; i < max; i++)
        {
            GameObject go = Instantiate(bulletPrefab) as GameObject;
            go.name = i.ToString();
            Transform tr = go.transform;

            if (grid)
            {
                tr.parent = grid.transform;
                tr.ResetLocal();
            }

            UIButton btn = go.GetComponent<UIButton>();
            bullets.Add(new Tuple<Transform, GameObject, UIButton>(tr, go, btn));

            MonoBehaviour mono = null;

            if (BlacksmithScreen.instance != null)
                mono = BlacksmithScreen.instance;
            else if (SquadSelectionScreen.instance != null)
                mono = SquadSelectionScreen.instance;

            if (mono != null && btn != null)
            {
                // The click calls SelectPage with this bullet's index on BlacksmithScreen if it
                // exists, else on SquadSelectionScreen.
                EventDelegate clickEvent = new EventDelegate(mono, "SelectPage");
                clickEvent.parameters[0].value = i;
                EventDelegate.Add(btn.onClick, clickEvent);
            }
        }

        for (int i = 0; i < bullets.Count; i++)
        {
            // Surplus bullets are hidden, not destroyed: with 5 pooled and max 3, bullets 3 and 4
            // go inactive.
            NGUITools.SetActive(bullets[i].Item2, (i < max));
        }

        if (grid)
            grid.Reposition();

        SetPage(index);
    }

    public void SetPage(int index)
    {
        if (bullets.Count == 0)
            return;

        // Clamps over the whole pool, hidden bullets included.
        index = Mathf.Clamp(index, 0, bullets.Count - 1);
        currentIndex = index;

        if (selected)
        {
            Vector3 pos = bullets[currentIndex].Item1.position;
            if (selected.position.x != pos.x)
            {
                selected.position = pos;
            }
        }
    }
}
