/// <summary>
/// Component that marks an object with one flag, leftSide, which is false unless set.
/// </summary>
public class Cannon : UnityEngine.MonoBehaviour {

    public bool leftSide = false;
}
