/*
 * Damages the IHasHealth component of each GameObject in the array so that its remaining health
 * becomes a random percentage of its max health. Entries that are not GameObjects are skipped, and
 * DontApplyDamage leaves every target untouched.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;

namespace SOLRETOR.PlaymakerAction
{
	[ActionCategory("SOLRETOR")]
	[Tooltip("Applies damage to a list of GOs like crew, modules, ships, etc")]
	public class ApplyDamage : FsmStateAction
	{
		[Tooltip("Expecting IHasHealth on elements of this array (Crewmember, Module, etc)")]
		[ArrayEditor( VariableType.GameObject )]
		public FsmArray gosWithHealth;
		public enum How
		{
			DontApplyDamage,
			MinMaxPercent
		}
		[ObjectType( typeof( How ) )]
		public FsmEnum how;
		public FsmFloat damagePercentMin;
		public FsmFloat damagePercentMax;
		public FsmBool leaveAtLeastOneHealth;

		public override void OnEnter()
		{
			Finish();

			foreach( var item in gosWithHealth.Values )
			{
				var go = item as GameObject;
				if( go != null )
				{
					var how_ = (How)how.Value;
					if( how_ == How.MinMaxPercent )
					{
						var health = go.GetComponent( typeof( IHasHealth ) ) as IHasHealth;
						// The target health is max times (100 minus a random damage percent)
						// divided by 100, rounded: max 80 with 25 percent damage gives 60.
						var newHealth = Mathf.RoundToInt( health.MaxHealth * ( ( 100.0f - SolretorRandom.Range( damagePercentMin.Value, damagePercentMax.Value ) ) * 0.01f ) );
						// Only a target of zero or less is raised to 1, e.g. 100 percent damage on
						// max 50 gives 0, which then becomes 1.
						if( leaveAtLeastOneHealth.Value && newHealth <= 0 )
						{
							newHealth = 1;
						}
						// Damage is current health minus the target, e.g. current 70 with a target
						// of 60 deals 10.
						health.TakeDamage( health.Health - newHealth );
					}
				}
			}
		}
	}
}
