/*
 * Shows a projectile's health as text and as a bar scaled on X. It refreshes at start and after
 * each frame's updates, and destroys itself once the parent projectile is dead.
 */
using UnityEngine;

namespace SOLRETOR
{
	public class ProjectileStatusVisualizers : MonoBehaviourExtended
	{
		public Transform healthBar;
		public TextMesh textMesh;

		Projectile Projectile
		{
			get { return this.GetCachedComponentInParent<Projectile>(); }
		}

		void Start()
		{
			UpdateData();
		}
		
		void LateUpdate()
		{
			UpdateData();
		}

		void UpdateData()
		{
			Projectile projectile = Projectile;
			if (!projectile)
				return;

			if (projectile.IsDead)
			{
				Destroy(gameObject);
				return;
			}
			
			transform.rotation = Quaternion.identity;

			int health = projectile.Health;
			int maxHealth = projectile.MaxHealth;

			if (textMesh)
			{
				textMesh.text = TT("HP") + ": " + health + "/" + maxHealth;
			}
			
			// The fraction sets the bar scale, for example 30 of 60 gives 0.5.
			ModuleStatusVisualizers.VisualizeByScalingX(healthBar, (float)health / (float)maxHealth);
		}
	}
}
