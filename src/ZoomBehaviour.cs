/*
 * Turns two-finger pinches and the mouse wheel into one zoom amount per call, clamped to ±5.
 * HandlePinch reads Unity touch input, decides whether both fingers moved apart or together fast
 * enough, smooths that into zoomPerFrame, adds scaled wheel input and clamps the sum. zoomPerFrame
 * carries over between calls and halves on each one.
 */
using UnityEngine;

public class ZoomBehaviour
{
    private float zoomPerFrame = 0f;
    private float m_DistancevariantInFingers;
    private float m_FingerDownSpeed;
    private float m_SecondFingerDownSpeed;

    public float m_SpeedFactorAtMin = 0.3f;

    private Vector2 oldTouchPos = new Vector2(0f, 0f);
    private Vector2 newTouchPos = new Vector2(0f, 0f);

    public int ZoomSpeed = 300;
    public float varianceInDistances = 10f;

    public float minPinchSpeed = 12f;

    public float HandlePinch(float dt = 0.1f)
    {
        float deltaT = 0f;
        if (Input.touchCount == 2)
        {
            Touch firstTouch = Input.GetTouch(0);

            if (firstTouch.phase == TouchPhase.Moved)
            {
                Touch secondTouch = Input.GetTouch(1);

                if (secondTouch.phase == TouchPhase.Moved)
                {
                    // Current finger gap, and the previous gap rebuilt by subtracting each touch's
                    // deltaPosition.
                    newTouchPos = Input.GetTouch(0).position - Input.GetTouch(1).position;
                    oldTouchPos = Input.GetTouch(0).position - Input.GetTouch(0).deltaPosition - (Input.GetTouch(1).position - Input.GetTouch(1).deltaPosition);

                    m_DistancevariantInFingers = newTouchPos.magnitude - oldTouchPos.magnitude;

                    m_FingerDownSpeed = Input.GetTouch(0).deltaPosition.magnitude / Input.GetTouch(0).deltaTime;
                    m_SecondFingerDownSpeed = Input.GetTouch(1).deltaPosition.magnitude / Input.GetTouch(1).deltaTime;

                    // A pinch-in needs the gap to shrink by more than varianceInDistances (default
                    // 10) with both finger speeds above minPinchSpeed: a change of -15 gives -1,
                    // +15 gives +1, and anything within ±10 gives 0.
                    if (m_DistancevariantInFingers + varianceInDistances < 0 && m_FingerDownSpeed > minPinchSpeed && m_SecondFingerDownSpeed > minPinchSpeed)
                        deltaT = -1;

                    if (m_DistancevariantInFingers - varianceInDistances > 0 && m_FingerDownSpeed > minPinchSpeed && m_SecondFingerDownSpeed > minPinchSpeed)
                        deltaT = 1;

                }
            }
        }

        float multiplier = 0.07f;
        // Each call halves the old value and adds half of deltaT times 0.07: a steady spread gives
        // 0.035, then 0.0525, nearing 0.07; with no pinch it decays toward zero.
        zoomPerFrame = (zoomPerFrame + (deltaT * multiplier)) * 0.5f;

        // Wheel input 0.1 with default ZoomSpeed and dt gives 0.1*16*300*0.1 = 48, which the clamp
        // cuts to 5.
        float scrollZoomSpeed = Input.GetAxis("Mouse ScrollWheel") * 16.0f * ZoomSpeed * dt;
        // The pinch adds at most 0.07*10*0.1 = 0.07 at the default dt.
        scrollZoomSpeed += zoomPerFrame * 10.0f * dt;

        scrollZoomSpeed = Mathf.Clamp(scrollZoomSpeed, -5.0f, 5.0f);

        return scrollZoomSpeed;
    }
}
