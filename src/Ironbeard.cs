public class Ironbeard : TalentEffectBase {
    [System.NonSerialized]
    private int leaderDamage;
    [System.NonSerialized]
    private float leaderSpeedUp;
    [System.NonSerialized]
    private float leaderRange;
    [System.NonSerialized]
    private int leaderHitpoints;
    /// <summary>
    /// Static, so it is shared by every Ironbeard and loaded from Resources only once, on the first
    /// activation.
    /// </summary>
    private static UnityEngine.GameObject particlePrefab;
    [System.NonSerialized]
    private bool isTransformed;
    [System.NonSerialized]
    private SquadMemberAI originalLeader;
    [System.NonSerialized]
    private SquadMemberAI constructLeader;
    static Ironbeard() {
    }
    public override void ActualAction(UnityEngine.GameObject a, UnityEngine.Vector3 b, LeaderTalentValues d) {
        if (particlePrefab == null) {
            particlePrefab = UnityEngine.Resources.Load("Particles/Maxwell/IronbeardParticleLeader") as UnityEngine.GameObject;
        }
        leaderObject = a;
        leaderDamage = (int)d.baseDamage;
        leaderSpeedUp = d.speedUp;
        leaderRange = d.range;
        leaderHitpoints = d.hitpoints;
        // If the leader check fails, the special attack is stopped and no coroutine starts, so
        // nothing transforms.
        if (!IsLeaderValid()) {
            if (leaderSquadMember) {
                leaderSquadMember.StopSpecialAttack();
            }
            return;
        }
        StartCoroutine(ActivationRoutine(d.duration));
    }
    /// <summary>
    /// Transforms, waits waitDuration seconds of scaled game time, then reverts.
    /// </summary>
    private System.Collections.IEnumerator ActivationRoutine(float waitDuration) {
        TransformIntoConstruct();
        yield return new UnityEngine.WaitForSeconds(waitDuration);
        RevertToLeader();
    }
    private void TransformIntoConstruct() {
        if (isTransformed) {
            return;
        }
        // The construct replaces whoever SquadManager reports as leader, not the object passed to
        // ActualAction.
        originalLeader = SquadManager.Instance.GetLeader();
        if (!originalLeader) {
            return;
        }
        Squad squad = originalLeader.GetSquad();
        if (!squad) {
            return;
        }
        originalLeader.UnStun();
        // Set only after the leader and squad checks pass. If no construct is created below, it
        // stays true, and RevertToLeader stops at its constructLeader null check.
        isTransformed = true;
        UnityEngine.Vector3 position = originalLeader.cachedTransform.position;
        UnityEngine.Quaternion rotation = originalLeader.cachedTransform.rotation;
        bool reused = false;
        // A reused construct skips LoadLeaderStats, so it keeps the damage, speed and hitpoints
        // from the activation that created it. Only AttackRange is refreshed.
        if (constructLeader != null) {
            reused = true;
        } else {
            int hitpointsLevel = LeaderManager.Instance.Leader_Points_Hitpoints;
            UnityEngine.Object prefab = UnitManager.Instance.GetPrefabForUnitType(originalLeader.unitType, hitpointsLevel, false, "_Construct");
            if (prefab) {
                UnityEngine.GameObject instance = UnityEngine.Object.Instantiate(prefab, position, rotation) as UnityEngine.GameObject;
                constructLeader = instance.GetComponent<SquadMemberAI>();
                if (constructLeader != null) {
                    constructLeader.LoadLeaderStats(leaderDamage, leaderSpeedUp, leaderHitpoints);
                }
            }
        }
        if (constructLeader != null) {
            if (particlePrefab) {
                ObjectPoolManager.CreatePooledParticle(particlePrefab, position, rotation, 1f);
            }
            AudioManager.sharedInstance.playSfx("SFX/maxwell_ironbeard", SoundInterruptType.DontInterrupt);
            constructLeader.AttackRange = leaderRange;
            LeaderManager.Instance.SwitchLeader(constructLeader);
        }
        // A reused construct is unstunned and revived only after it becomes leader again.
        if (reused) {
            constructLeader.UnStun();
            constructLeader.Revive();
        }
    }
    private void RevertToLeader() {
        if (!isTransformed) {
            return;
        }
        if (originalLeader == null) {
            return;
        }
        if (constructLeader == null) {
            return;
        }
        Squad squad = constructLeader.GetSquad();
        // Without a squad, the leader is not switched back, but isTransformed is still cleared.
        if (squad) {
            constructLeader.UnStun();
            UnityEngine.Vector3 position = constructLeader.cachedTransform.position;
            UnityEngine.Quaternion rotation = constructLeader.cachedTransform.rotation;
            if (particlePrefab) {
                ObjectPoolManager.CreatePooledParticle(particlePrefab, position, rotation, 1f);
            }
            AudioManager.sharedInstance.playSfx("SFX/maxwell_ironbeard", SoundInterruptType.DontInterrupt);
            // The original leader's special attack stops before it becomes leader again; it is
            // then unstunned and revived.
            originalLeader.StopSpecialAttack();
            LeaderManager.Instance.SwitchLeader(originalLeader);
            originalLeader.UnStun();
            originalLeader.Revive();
        }
        isTransformed = false;
    }
}
