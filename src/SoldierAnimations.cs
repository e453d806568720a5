using UnityEngine;

/// <summary>
/// Plays a soldier's legacy animations by role and drives the AnimEvents below it, so their
/// actions (damage, projectiles, particles, sounds) fire at their frame of the playing clip.
/// </summary>
public class SoldierAnimations : MonoBehaviour
{
	public string IdleAnimation = "Idle";
	public string WalkAnimation = "Walk";
	public string AttackAnimation = "Attack";
	public string SpecialAttackAnimation = "Special_Attack";
	public string SpecialAttack2Animation = "Special_Attack2";
	public string CheerAnimation = "Cheer";
	public float CrossFadeTime = 0.1f;

	private Animation m_Animation;
	private AnimEvent[] m_AnimEvents;
	private float m_AttackSpeed = 1f;

	/// <summary>
	/// Playback speed of the attack clip; 2 plays it twice as fast. The AnimEvents of the attack
	/// clip get the same speed.
	/// </summary>
	public float AttackSpeed
	{
		get
		{
			return m_AttackSpeed;
		}
		set
		{
			m_AttackSpeed = value;
			Animation anim = GetAnimation();
			if (anim)
			{
				AnimationState state = anim[AttackAnimation];
				if (state)
				{
					state.speed = value;
				}
			}
			AnimEvent[] events = GetAnimEvents();
			for (int i = 0; i < events.Length; i++)
			{
				if (events[i])
				{
					events[i].SetAnimSpeed(AttackAnimation, value);
				}
			}
		}
	}

	private void Awake()
	{
		GetAnimation();
		GetAnimEvents();
	}

	private Animation GetAnimation()
	{
		if (!m_Animation)
		{
			m_Animation = GetComponent<Animation>();
			if (!m_Animation)
			{
				m_Animation = GetComponentInChildren<Animation>();
			}
		}
		return m_Animation;
	}

	private AnimEvent[] GetAnimEvents()
	{
		if (m_AnimEvents == null)
		{
			m_AnimEvents = GetComponentsInChildren<AnimEvent>(true);
		}
		return m_AnimEvents;
	}

	private void Update()
	{
		AnimEvent[] events = GetAnimEvents();
		for (int i = 0; i < events.Length; i++)
		{
			if (events[i])
			{
				events[i].DoAction();
			}
		}
	}

	private void Play(string animName, WrapMode wrapMode)
	{
		Animation anim = GetAnimation();
		if (!anim || string.IsNullOrEmpty(animName))
		{
			return;
		}
		AnimationState state = anim[animName];
		if (!state)
		{
			return;
		}
		state.wrapMode = wrapMode;
		if (animName == AttackAnimation)
		{
			state.speed = m_AttackSpeed;
		}
		// Restarts a clip that is already playing, so each attack or special starts from its first
		// frame.
		if (anim.IsPlaying(animName) && wrapMode != WrapMode.Loop)
		{
			state.time = 0f;
		}
		anim.CrossFade(animName, CrossFadeTime);
	}

	private bool IsPlaying(string animName)
	{
		Animation anim = GetAnimation();
		return anim && !string.IsNullOrEmpty(animName) && anim.IsPlaying(animName);
	}

	public void PlayIdle()
	{
		Play(IdleAnimation, WrapMode.Loop);
	}

	public void PlayWalk()
	{
		Play(WalkAnimation, WrapMode.Loop);
	}

	public void PlayAttack()
	{
		// The attack clip loops at AttackSpeed, one cycle per attack of the AI's attack loop.
		Play(AttackAnimation, WrapMode.Loop);
	}

	public void PlaySpecialAttack()
	{
		Play(SpecialAttackAnimation, WrapMode.Once);
	}

	public void PlaySpecialAttack2()
	{
		Play(SpecialAttack2Animation, WrapMode.Once);
	}

	public void PlayCheer()
	{
		Play(CheerAnimation, WrapMode.Loop);
	}

	public bool IsIdle()
	{
		return IsPlaying(IdleAnimation);
	}

	public bool IsWalk()
	{
		return IsPlaying(WalkAnimation);
	}

	public bool IsAttack()
	{
		return IsPlaying(AttackAnimation);
	}

	public bool IsSpecialAttack()
	{
		return IsPlaying(SpecialAttackAnimation) || IsPlaying(SpecialAttack2Animation);
	}
}
