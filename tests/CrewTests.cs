/*
 * Crew tests covering walking, repairing, fire fighting and the skill rules in WorldRules. Most
 * build a Crewmember, add states with their actions to its own FSM and advance frames until the
 * expected state is active. The skill tests instead set a skill value and compare the result of a
 * WorldRules calculation, sometimes with no frames run at all. Objects such as damage tokens are
 * made inactive where a test needs them present but not running.
 */
using System;
using HutongGames.PlayMaker;
using SOLRETOR;
using SOLRETOR.PlaymakerAction;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class CrewTests : GameTest
    {
        [Fact]
        public void CrewWalksToItsTarget()
        {
            // A PolyNavAgent is added next to the Crewmember. Its Walk state raises 'reached' at
            // (2, 0). After 600 frames, the crew must be in There and within 0.2 units of that
            // point.
            var go = new GameObject("Crewmember");
            go.AddComponent<PolyNavAgent>();
            var crew = go.AddComponent<Crewmember>();
            var fsm = crew.Fsm;
            fsm.Fsm.AddState("Walk", new CrewMoveToPosition
            {
                targetPosition = new FsmVector2 { Value = new Vector2(2f, 0f) },
                reachEvent = FsmEvent.GetFsmEvent("reached"),
            }).AddTransition("reached", "There");
            fsm.Fsm.AddState("There");

            RunFrames(600);

            Assert.Equal("There", fsm.ActiveStateName);
            Assert.InRange(Vector2.Distance(crew.transform.position, new Vector2(2f, 0f)), 0f, 0.2f);
            Assert.Empty(errors);
        }

        [Fact]
        public void InstantRepairSetsTheRepairCommand()
        {
            // The damage token is inactive and has only a repair spot. With instant set to true,
            // the crew must switch to the Repair state and the Repair command at once, with no
            // frames run.
            var tokenGo = new GameObject("Damage");
            tokenGo.SetActive(false);
            var token = tokenGo.AddComponent<DamageToken>();
            token.repairSpot = new GameObject("Spot").AddComponent<CrewAssignmentSpot>();

            var crewGo = new GameObject("Crewmember");
            var crew = crewGo.AddComponent<Crewmember>();
            var fsm = crew.Fsm;
            fsm.Fsm.AddState("Repair");

            crew.Repair(token, instant: true);

            Assert.Equal("Repair", fsm.ActiveStateName);
            Assert.Equal(Crewmember.Command.Repair, crew.CurrentCmd);
        }

        /// <summary>
        /// Each scientist is tagged Crewmember and carries Ownership and Hoverable. The science
        /// value sets its skill.
        /// </summary>
        static void NewScientist(Ownership.Owner owner, int science)
        {
            var go = new GameObject("Scientist");
            go.tag = "Crewmember";
            go.AddComponent<Ownership>().SetOwner(owner);
            go.AddComponent<Hoverable>();
            go.AddComponent<Crewmember>().skills.science = science;
        }

        [Fact]
        public void ResearchCreditsBonusCountsOnlyTheOwnersCrew()
        {
            // Only the Me scientist, with science 2, counts toward Me's bonus. The Enemy's 3 is
            // left out, so the bonus is 2 rather than 5.
            NewScientist(Ownership.Owner.Me, 2);
            NewScientist(Ownership.Owner.Enemy, 3);
            RunFrames(1);

            Assert.Equal(2, WorldRules.ScienceSkillEffects.EffectiveCreditsBonus(Ownership.Owner.Me));
            Assert.Empty(errors);
        }

        [Fact]
        public void HandWeaponSkillNarrowsTheShotSpread()
        {
            // The gun is made a child of the marine, who has hand weapon skill 5. With the gun's
            // accuracy at 10, the spread angle must come out at exactly 15.
            var crew = new GameObject("Marine").AddComponent<Crewmember>();
            crew.skills.handWeapon = 5;
            var gun = new GameObject("Gun").AddComponent<HandWeapon>();
            gun.transform.SetParent(crew.transform);
            gun.accuracy = 10;

            Assert.Equal(15f, WorldRules.HandWeaponSkillEffects.GetShotSpreadAngle(gun));
        }

        [Fact]
        public void CrewRepairsADamageTokenAway()
        {
            // The token has no levels, and its repair spot is its own child, so the spot goes when
            // the token is destroyed. The crew's Repair state works on that spot and moves to Idle
            // on 'cmd idle'.
            var tokenGo = new GameObject("Damage");
            tokenGo.AddComponent<Animator>();
            var token = tokenGo.AddComponent<DamageToken>();
            token.levels = new DamageToken.Level[0];
            var spot = new GameObject("Spot").AddComponent<CrewAssignmentSpot>();
            spot.transform.SetParent(tokenGo.transform);
            token.repairSpot = spot;

            var crew = new GameObject("Crewmember").AddComponent<Crewmember>();
            crew.skills.repair = 1;
            var fsm = crew.Fsm;
            fsm.Fsm.AddState("Repair", new CrewRepairs
            {
                gameObject = new FsmOwnerDefault(),
                targetSpot = new FsmGameObject { Value = spot.gameObject },
            }).AddTransition("cmd idle", "Idle");
            fsm.Fsm.AddState("Idle");

            // After 60 frames, the crew must be assigned to the spot. Then 20 * 60 more frames are
            // given for the repair. The token is then gone, which the == null check detects
            // because destroyed objects compare equal to null. The FSM must be in Idle and the
            // spot free.
            RunFrames(60);
            Assert.Same(crew, spot.assignedCrewmember);

            RunFrames(20 * 60);

            Assert.True(tokenGo == null);
            Assert.Equal("Idle", fsm.ActiveStateName);
            Assert.Null(spot.assignedCrewmember);
            Assert.Empty(errors);
        }

        [Fact]
        public void CrewPutsOutAFireOnItsShip()
        {
            // Fire burns on layer mask 1, which selects layer 0. A 1 by 1 grid has one cell, and
            // it is set alight at the origin; the call must report success.
            NewWorldRules(1);
            var ship = NewShip("Ship");
            ship.gameObject.AddComponent<BoxCollider2D>();
            var fire = ship.gameObject.AddComponent<Fire>();
            fire.gridWidth = fire.gridHeight = 1;
            fire.visualizer = ship.gameObject.AddComponent<ParticleSystem>();
            Assert.True(fire.SetFireAt(Vector2.zero));

            var crew = new GameObject("Crewmember").AddComponent<Crewmember>();
            crew.transform.SetParent(ship.transform);
            crew.skills.firefight = 1;
            var fsm = crew.Fsm;
            fsm.Fsm.AddState("Fight", new CrewFightsFire
            {
                gameObject = new FsmOwnerDefault(),
                firePos = new FsmVector2 { Value = Vector2.zero },
                allDone = FsmEvent.GetFsmEvent("all done"),
            }).AddTransition("all done", "Done");
            fsm.Fsm.AddState("Done");

            // After 30 frames, the crew must still be fighting. After 60 more, 'all done' must
            // have led to Done, and the ship must no longer be on fire.
            RunFrames(30);
            Assert.Equal("Fight", fsm.ActiveStateName);
            RunFrames(60);

            Assert.Equal("Done", fsm.ActiveStateName);
            Assert.False(fire.IsOnFire());
            Assert.Empty(errors);
        }

        [Fact]
        public void HullRepairIsSpedUpWhileAllIsCalm()
        {
            // The token is inactive, and one frame runs before the check. The expected time per
            // point is the ship repair time divided by the calm speedup, compared to 3 decimal
            // places.
            var crew = new GameObject("Engineer").AddComponent<Crewmember>();
            crew.skills.repair = 1;
            var tokenGo = new GameObject("Damage");
            tokenGo.SetActive(false);
            var token = tokenGo.AddComponent<DamageToken>();
            RunFrames(1);

            var repairSkill = WorldRules.RepairSkillEffects;
            Assert.Equal(repairSkill.GetShipHpRepairTime(crew) / repairSkill.accelTimeShipRepairSpeedup, token.RepairTimePerPoint(crew), 3);
        }
    }
}
