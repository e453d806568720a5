/*
 * Pages through help images shown in one UITexture, wrapping at both ends, and retitles the label
 * after each step; curPage is the state every method reads.
 */
using UnityEngine;

public class HalpScreen : MonoBehaviour
{
	public UILabel Title;

	public UITexture currentPage;

	public Texture[] pages;

	int curPage = 0;

	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start()
	{
		curPage = 0;
		if(pages.Length > 0)
			currentPage.mainTexture = pages[curPage];
		updateTitle();
	}

	public void NextPage ()
	{
		curPage++;
		// Wraps around: with three pages, moving past 2 returns to 0, and PrevPage from 0 lands on
		// 2.
		if(curPage >= pages.Length)
		{
			curPage = 0;
		}
		if(curPage < pages.Length)
			currentPage.mainTexture = pages[curPage];

		updateTitle();
	}

	public void PrevPage ()
	{
		curPage--;
		if(curPage < 0)
			curPage = pages.Length-1;
		
		if(curPage >= 0)
			currentPage.mainTexture = pages[curPage];
		updateTitle();
	}

	private void updateTitle()
	{
		if(Title != null)
		{
			// Only pages 0 to 2 have titles; later pages keep the previous label.
			switch(curPage)
			{
				case 0:{ Title.text = Language.Get("HELPSCREEN_TITLE_UNITS", "Buildings"); }break;
				case 1:{ Title.text = Language.Get("HELPSCREEN_TITLE_TOWERS", "Buildings"); }break;
				case 2:{ Title.text = Language.Get("HELPSCREEN_TITLE_BUILDINGS", "Buildings"); }break;
			}
		}
	}
}
