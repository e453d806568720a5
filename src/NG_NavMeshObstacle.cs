/*
 * Sets up the NavMeshObstacle on the same object once the scene is ready, optionally sizes it from
 * the building's collider, and switches it off on listed level types. Start runs a coroutine that
 * finds the obstacle, turns on carving when an OffMeshLink is present, subscribes to the
 * visit-to-attack event, waits for the building model, copies the collider's shape, then waits for
 * the current level before masking. Afterwards, the event and the public methods turn the obstacle
 * on or off, and OnDestroy removes the subscription.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NG_NavMeshObstacle : MonoBehaviour
{
    [Tooltip("Disable obstacles on these levels")]
    public List<LevelType> ObstacleMasking;

    NavMeshObstacle navMeshObstacle;

    [Tooltip("Calculate obstace scale from the collider")]
    public bool ScaleFromCollider = true;

    void Start()
    {
        // A coroutine is used because the sizing and masking steps wait across frames for the
        // building model and the game manager.
        StartCoroutine(WaitForLoad());
    }

    IEnumerator WaitForLoad()
    {
        if (!navMeshObstacle)
        {
            navMeshObstacle = GetComponent<NavMeshObstacle>();
        }

        if (!navMeshObstacle)
        {
            // Without an obstacle nothing is subscribed or sized, and EnableObstacle and
            // DisableObstacle do nothing.
            yield break;
        }

        OffMeshLink offMeshLink = GetComponent<OffMeshLink>();
        if (offMeshLink)
        {
            navMeshObstacle.carving = true;
        }

        GameManager.onChangedFromVisitToAttack += onChangedFromVisitToAttack;

        if (ScaleFromCollider)
        {
            Building building = GetComponent<Building>();
            if (!building)
            {
                // Returning here also skips the level masking below, so a scaled object without a
                // Building stays enabled on every level.
                yield break;
            }

            // Mermaid brawl buildings are sized at once, without waiting for their level model to
            // load.
            if (building.buildingType != eBuildingType.BRAWL_MERMAID)
            {
                while (!building.LevelModelLoaded)
                {
                    yield return null;
                }
            }

            Collider collider = building.AiCollider;
            Collider cachedCollider = building.cachedCollider;
            if (collider)
            {
                Vector3 scale = collider.transform.localScale;
                // Extents are half sizes, so this is half the smaller horizontal footprint less
                // 0.5.
                var boundsSize = Mathf.Min(cachedCollider.bounds.extents.x, cachedCollider.bounds.extents.z) - 0.5f;
                CapsuleCollider capsuleCollider = collider as CapsuleCollider;
                if (capsuleCollider)
                {
                    navMeshObstacle.shape = NavMeshObstacleShape.Capsule;

                    navMeshObstacle.height = capsuleCollider.height * scale.y;
                    if (building.buildingType == eBuildingType.WALL_CORNER)
                    {
                        navMeshObstacle.radius = boundsSize;
                    }
                    else
                    {
                        // The radius is the scaled capsule radius less 0.6, capped at 80% of
                        // boundsSize and never below 0.25; e.g. radius 2, scale (1,1,1.5), extents
                        // 2: min(3 - 0.6, 1.5 * 0.8) = 1.2.
                        navMeshObstacle.radius = Mathf.Max(Mathf.Min(capsuleCollider.radius * Mathf.Max(scale.x,
                            scale.z) - 0.6f, boundsSize * 0.8f), 0.25f);
                    }
                    navMeshObstacle.center = Vector3.Scale(capsuleCollider.center, scale);
                }
                else
                {
                    BoxCollider boxCollider = collider as BoxCollider;
                    if (boxCollider)
                    {
                        navMeshObstacle.shape = NavMeshObstacleShape.Box;
                        navMeshObstacle.center = Vector3.Scale(boxCollider.center, scale);
                        navMeshObstacle.size = Vector3.Scale(boxCollider.size, scale);
                    }
                }
            }
        }

        //see if this obstacle should be disabled
        while (GameManager.Instance==null || GameManager.Instance.CurrentLevel==null)
        {
            yield return null;
        }

        if (ObstacleMasking!=null && ObstacleMasking.Contains(GameManager.Instance.CurrentLevel.LevelType))
        {
            // A later switch from visit to attack turns the obstacle back on through the event
            // handler, even on a masked level.
            navMeshObstacle.enabled = false;
        }
    }

    void OnDestroy()
    {
        GameManager.onChangedFromVisitToAttack -= onChangedFromVisitToAttack;
    }

    void onChangedFromVisitToAttack()
    {
        EnableObstacle();
    }

    public void EnableObstacle()
    {
        if (navMeshObstacle)
        {
            navMeshObstacle.enabled = true;
        }
    }

    public void DisableObstacle()
    {
        if (navMeshObstacle)
        {
            navMeshObstacle.enabled = false;
        }
    }
}
