/*
 * Runs a list of AnimAction components when an animation on the parent object passes a chosen
 * frame. Initialize reads the clip from the parent's Animation, turns FireFrame into a
 * normalized-time threshold and collects actions from direct children. AddAction creates more
 * action children at run time. On each call, DoAction compares the state's normalizedTime with the
 * threshold and runs every action's Do once it is reached.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Do does nothing here. AnimEvent calls it on every listed action when the fire frame is reached.
/// </summary>
public class AnimAction : MonoBehaviour
{
    public GameObject Parent;
    public bool BoundToParent;
    // Components made by AddComponent come through here; Parent is set afterwards.
    public AnimAction()
    {
    }

    public AnimAction(GameObject obj, bool boundToParent = true)
    {
        Parent = obj;
        BoundToParent = boundToParent;
    }

    public virtual void Do()
    {
    }
}

public class AnimEvent : MonoBehaviour
{
    public List<AnimAction> AnimActionList;
    /// <summary>
    /// Fire threshold in normalized time. Its integer part counts passed loops and its fraction is
    /// FireFrame / FrameCount.
    /// </summary>
    float curFireFrame;
    AnimationState animState;
    Animation animation;
    public float FrameCount;
    public float FrameRate;
    public int FireFrame;
    public string animName;

    void Start()
    {
        GameObject parentGameObj = transform.parent.gameObject;
        animation = parentGameObj.GetComponent<Animation>();
    }

    public void Initialize(int fireFrame, string _animName = "", bool forAddAction = true)
    {
        AnimActionList = new List<AnimAction>();
        GameObject parentGameObj = transform.parent.gameObject;
        animation = parentGameObj.GetComponent<Animation>();

        // An empty name keeps the animName already set on the component.
        if (_animName != string.Empty)
        {
            animName = _animName;
        }
        FireFrame = fireFrame;
        animState = animation[animName];
        AnimationClip animClip = animation.GetClip(animName);
        FrameRate = animClip.frameRate;
        FrameCount = animClip.length * animClip.frameRate;
        // Example: a 2 s clip at 30 fps gives FrameCount 60, so FireFrame 15 gives 15 / 60 = 0.25,
        // times animSpeed. FrameCount is a float, so the division is not truncated.
        curFireFrame = (float)(FireFrame / FrameCount) * animSpeed;

        AnimActionList.Clear();
        AnimAction action = null;
        // Only direct children are searched, with one AnimAction taken per child.
        foreach (Transform child in transform)
        {
            action = child.GetComponent(typeof(AnimAction)) as AnimAction;
            if (action != null)
            {
                AnimActionList.Add(action);
            }
        }
    }

    float animSpeed = 1.0f;
    /// <summary>
    /// Has effect only at the next Initialize, the one place animSpeed enters curFireFrame, and
    /// only when the name matches.
    /// </summary>
    public void SetAnimSpeed(string _animName, float speed = 1.0f)
    {
        if (animName == _animName)
        {
            animSpeed = speed;
        }
    }

    public void AddAction(int actionType, string filepath, UnityEngine.Object obj)
    {
        GameObject anAction;
        switch (actionType)
        {
            case (int)GlobalDefinition.FireActionType.FireParticle:
                anAction = new GameObject("ActionSpawnParticle");
                anAction.transform.parent = transform;
                ActionSpawnParticle actionParticle = anAction.AddComponent<ActionSpawnParticle>();
                // Particle actions get this object as Parent. Sound and projectile actions get
                // this object's parent, the one carrying the Animation.
                actionParticle.Parent = gameObject;
                actionParticle.ParticleFilePathName = filepath;
                AnimActionList.Add(actionParticle);
                break;
            case (int)GlobalDefinition.FireActionType.FireSound:
                anAction = new GameObject("ActionSpawnSound");
                anAction.transform.parent = transform;
                ActionSpawnSound actionSound = anAction.AddComponent<ActionSpawnSound>();
                actionSound.Parent = gameObject.transform.parent.gameObject;
                AnimActionList.Add(actionSound);
                break;
            // FireMessage adds no action.
            case (int)GlobalDefinition.FireActionType.FireMessage:
                break;
            case (int)GlobalDefinition.FireActionType.FireProjectile:
                anAction = new GameObject("ActionFireProjectile");
                anAction.transform.parent = transform;
                ActionFireProjectile projectileAction = anAction.AddComponent<ActionFireProjectile>();
                projectileAction.Parent = gameObject.transform.parent.gameObject;
                if (obj)
                {
                    projectileAction.projectile = obj as GameObject;
                }
                AnimActionList.Add(projectileAction);
                break;
        }
    }

    public AnimAction GetAction(int index = 0)
    {
        return AnimActionList[index];
    }

    public void RemoveAction(AnimAction aAction)
    {
        if (AnimActionList.Contains(aAction))
        {
            AnimActionList.Remove(aAction);
        }
        else
        {
            // If the exact instance is absent, every entry of the same runtime type is removed.
            // i-- rechecks the index that the next entry moved into.
            for (int i = 0; i < AnimActionList.Count; i++)
            {
                if (aAction.GetType() == AnimActionList[i].GetType())
                {
                    AnimActionList.RemoveAt(i);
                    i--;
                }
            }
        }
    }

    public void DoAction()
    {
        if (animState == null)
        {
            if (animation == null || animation[animName] == null)
            {
                return;
            }

            animState = animation[animName];
            // This lazy path sets the threshold without animSpeed.
            curFireFrame = (float)(FireFrame / FrameCount);
        }

        if (animation == null)
        {
            return;
        }

        if (!animState.enabled)
        {
            // While the state is stopped the loop count is dropped, so 2.25 becomes 0.25 and the
            // next play fires at the same point again.
            curFireFrame -= Mathf.FloorToInt(curFireFrame);

            return;
        }

        if (animState.normalizedTime >= curFireFrame)
        {
            // Moving the threshold a whole unit makes a looping clip, whose normalizedTime keeps
            // rising past 1, fire once per loop.
            curFireFrame++;
            for (int i = 0, count = AnimActionList.Count; i < count; ++i)
            {
                AnimAction anAction = AnimActionList[i];
                if (anAction)
                {
                    anAction.Do();
                }
            }
        }
    }
}
