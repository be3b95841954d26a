/*
 * Declares health state plus heal and damage methods; damage is either a plain amount or a weapon
 * damage record with hit position.
 */
namespace SOLRETOR{
	public interface IHasHealth{
		int Health { get; }

		int MaxHealth { get; }

		bool IsDead{ get; }

		bool HasFullHealth { get; }

		void Heal (int amount);

		void TakeDamage (int amount);

		void TakeDamage (ShootAtDamageDealer.Damage d, UnityEngine.Vector2 hitPos);

		void TakeDamage (HandWeaponDamageDealer.Damage d, UnityEngine.Vector2 hitPos);
	}
}
