/*
 * Shows a loading indicator under a given UI root, created from _loadingIndicator only when no
 * rudder exists yet. Init then moves it to a target local position and scales it. SetActive
 * toggles it and can also set its sprite depth.
 */
using System.Collections;
using UnityEngine;

public class DisplayRudder : MonoBehaviour
{
    public GameObject _loadingIndicator;
    public GameObject _rudder;

    private UISprite _loadIndSpr;
    private Vector3 _moveTo = Vector3.zero;

    public void Init(GameObject root)
    {
        Init(root, Vector3.zero, Vector3.one);
    }

    public void Init(GameObject root, Vector3 moveTo)
    {
        Init(root, moveTo, Vector3.one);
    }

    public void Init(GameObject root, Vector3 moveTo, Vector3 scale)
    {
        if (_rudder == null)
            _rudder = NGUITools.AddChild(root, _loadingIndicator);
        _moveTo = moveTo;
        _rudder.transform.localScale = scale;
        StartCoroutine(MoveRudderCoroutine());
    }

    IEnumerator MoveRudderCoroutine()
    {
        // Reapplies the target position each frame until a check finds it in place, so a move made
        // by something else before the next frame is undone.
        while (_rudder.transform.localPosition != _moveTo)
        {
            _rudder.transform.localPosition = _moveTo;
            yield return null;
        }
    }

    public void SetActive(bool active)
    {
        if (_rudder == null)
            return;

        NGUITools.SetActive(_rudder, active);
    }

    public void SetActive(bool active, int depth)
    {
        SetActive(active);
        if (_rudder)
        {
            if (!_loadIndSpr) _loadIndSpr = _rudder.GetComponent<UISprite>();
            if (_loadIndSpr) _loadIndSpr.depth = depth;
        }
    }
}
