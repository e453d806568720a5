/*
 * Plays fire particle effects on a building and keeps a rough count of lit fires. On Start it
 * registers itself with the Building found among its parents and turns every fire off.
 */
using UnityEngine;

public class BuildingFires : MonoBehaviour
{
		public ParticleSystem[] buildingFireParticles;

		private Building m_Building;

		public int activeFires;

		void Start ()
		{
				m_Building = this.gameObject.GetComponentInParent<Building> ();
				if (m_Building != null)
						m_Building.m_BuildingFires = this;
				StopFires();
		}

        /// <summary>
        /// When isMinion is true, only the first non-null particle system is lit.
        /// </summary>
        public void StartFires ( bool isMinion )
		{
				foreach ( ParticleSystem particleSystem in buildingFireParticles ) {
						if ( particleSystem != null ) {
								particleSystem.gameObject.SetActive ( true );
								particleSystem.Play ();
								activeFires++;

                                if (isMinion) {
                                        break;
                                }
						}
				}
		}

		public void StopFires ()
		{
				foreach ( ParticleSystem particleSystem in buildingFireParticles ) {
						if ( particleSystem != null ) {
								particleSystem.Stop ();
								particleSystem.gameObject.SetActive ( false );
								// Decrements once per non-null slot whether or not it was lit.
								// After one minion fire, stopping three slots gives 1 - 3 = -2,
								// which the clamp below resets to 0.
								activeFires--;
						}
				}

				if ( activeFires < 0 )
						activeFires = 0;
		}

        public bool HasMultipleFires()
        {
            // Counts slots, including null ones.
            return buildingFireParticles.Length > 1;
        }
}
