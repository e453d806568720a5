/*
 * Groups squads under one color and a sequential index. `Awake` takes the next value of a static
 * counter and a color from `SquadManager`, and `OnDestroy` releases that color. `AddSquad` and
 * `RemoveSquad` keep `m_Squads` and each squad's `attackGroup` back-reference in step, with the
 * first squad as master. The group destroys itself once one or no squads remain.
 */
using UnityEngine;



public class AttackGroup : MonoBehaviour {

   /// <summary>
   /// Only ever incremented in this code, so each group gets a later index than the one before it.
   /// </summary>
   public static int groupIndex = 0;
   int index_;
   public int index { get { return index_; } }
   void SetIndex(int newIndex ) 
   {
      index_ = newIndex;
   }

   public int CompareTo(AttackGroup other)
   {
      // A null other sorts before this group.
      if (other == null)
         return 1;

      return index.CompareTo(other.index);
   }

   public static AttackGroup Create(Squad squad = null)
   {             
      var go = new GameObject("Attack Group");
      var group = go.AddComponent<AttackGroup>();

      // `AddComponent` runs `Awake` first, so the index and color are set before the squad joins.
      if ( squad)
         group.AddSquad(squad);

      return group;
   }

   void Awake()
   {
      var index = groupIndex++;
      SetIndex(index);
      groupColor = SquadManager.Instance.InitializeGroupColor(this);
      // Alpha is forced opaque whatever color the manager returns.
      groupColor.a = 1f;
   }

   void OnDestroy()
   {
      for (int i = 0; i < m_Squads.Count; ++i)
      {
         var squad = m_Squads[i];
         if (!squad)
            continue;

         squad.attackGroup = null;       
      }
      m_Squads.Clear();

      // The manager may be gone during teardown, so it is checked before the color is released.
      if(SquadManager.Instance)
         SquadManager.Instance.ReleaseGroupColor(this);
   }

   public void RemoveGroup()
   {
      Destroy(gameObject);
   }

   
   public Color groupColor = Color.magenta;

   public Squad masterSquad { get { return m_MasterSquad; } }   
      
   public System.Collections.Generic.List<Squad> m_Squads = new System.Collections.Generic.List<Squad>();


   void SetMasterSquad(Squad squad)
   {
      m_MasterSquad = squad;
   }
   Squad m_MasterSquad;

   public void AddSquad(Squad squad)
   {
      if (m_Squads.Contains(squad))
         return;

      m_Squads.Add(squad);
      squad.attackGroup = this;
      
      // assign master squad
      if (masterSquad == null)
         SetMasterSquad(m_Squads[0]);
   }

   public void RemoveSquad(Squad squad)
   {
      m_Squads.Remove(squad);
      
      // assign master squad
      if (masterSquad == squad)
         SetMasterSquad(m_Squads.Count > 0 ? m_Squads[0] : null);

      // Removing one of two squads leaves one, which destroys the group; `OnDestroy` then clears
      // the remaining squad's back-reference.
      if (m_Squads.Count <= 1)
         RemoveGroup();
   }

   public void SetSelected()
   {
      SquadManager.Instance.SelectSquads(m_Squads, true /* setAsActive */ );
   }
   
}
