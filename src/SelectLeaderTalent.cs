/*
 * Forwards a click on a talent button to the scene's LeaderTalents object, passing this button's
 * category and talent. Disabled buttons are ignored, as are empty (NONE) talents in an active or
 * passive group.
 */
using UnityEngine;

public class SelectLeaderTalent : MonoBehaviour
{
	public LeaderTalents.LeaderTalentGroup talentCategory;
	public TalentTypes talent = TalentTypes.NONE;
	public bool disabled = false;

	private Transform m_CachedTransform;
	private GameObject m_CachedGameObject;
	private LeaderTalents m_LeaderTalents;

	public Transform cachedTransform { get { if (!m_CachedTransform) m_CachedTransform = transform; return m_CachedTransform; } }
	public GameObject cachedGameObject { get { if (!m_CachedGameObject) m_CachedGameObject = gameObject; return m_CachedGameObject; } }

	private void Awake()
	{
		// The LeaderTalents lookup runs once here, so a LeaderTalents object must already exist in
		// the scene before this button receives clicks.
		m_LeaderTalents = FindObjectOfType(typeof(LeaderTalents)) as LeaderTalents;
	}

	private void OnClick()
	{
		// A NONE talent is dropped only in ACTIVE1, ACTIVE2, PASSIVE1 or PASSIVE2; NONE in any
		// other category still reaches SelectTalent.
		if (talent == TalentTypes.NONE && (talentCategory == LeaderTalents.LeaderTalentGroup.ACTIVE1 || talentCategory == LeaderTalents.LeaderTalentGroup.ACTIVE2 || talentCategory == LeaderTalents.LeaderTalentGroup.PASSIVE1 || talentCategory == LeaderTalents.LeaderTalentGroup.PASSIVE2))
			return;

		if (disabled)
			return;

		m_LeaderTalents.SelectTalent(talentCategory, talent);
	}
}
