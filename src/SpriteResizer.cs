/*
 * Once at Start, shrinks a UISprite widget so the atlas sprite's aspect ratio fits within the
 * widget's starting width and height.
 */
using UnityEngine;

public class SpriteResizer : MonoBehaviour
{
    public UISprite _SpritePlaceHolder;

    UISpriteData mData;
    int mWidth = 1;
    int mHeight = 1;

    void Start()
    {
        if (!_SpritePlaceHolder)
            _SpritePlaceHolder = GetComponent<UISprite>();

        if (!_SpritePlaceHolder)
            return;

        mWidth = _SpritePlaceHolder.width;
        mHeight = _SpritePlaceHolder.height;

        mData = _SpritePlaceHolder.GetAtlasSprite();

        float sWidthToHeight = (float)mData.width / (float)mData.height;
        float pWidthToHeight = (float)mWidth / (float)mHeight;

        // A 100x100 widget showing a 200x100 sprite has ratio 2 against 1, so it stays 100 wide
        // and becomes 50 tall; the int cast truncates.
        if (sWidthToHeight > pWidthToHeight)
        {
            //Sprite is "wider"
            _SpritePlaceHolder.width = mWidth;
            _SpritePlaceHolder.height = (int)(_SpritePlaceHolder.width / sWidthToHeight);
        }
        else
        {
            //Sprite is "taller"
            _SpritePlaceHolder.height = mHeight;
            _SpritePlaceHolder.width = (int)(_SpritePlaceHolder.height * sWidthToHeight);
        }
    }
}
