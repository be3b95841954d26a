/*
 * Combat tests, each building its ships, modules, prefabs and state machines in an empty scene,
 * advancing the game with RunFrames and then checking health, active state names, positions or
 * on-screen text. The state machines are wired by hand: each state is added with its actions, and
 * transitions are keyed by event names, so a state reached by an event exists only if the test
 * adds it. All four tests end by requiring that nothing was logged as an error or exception.
 */
using System.Reflection;
using HutongGames.PlayMaker;
using SOLRETOR;
using SOLRETOR.PlaymakerAction;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class CombatTests : GameTest
    {
        /// <summary>
        /// Builds a shell held as a prefab, outside the scene, with a body for physics and a
        /// Projectile at speed 20. Callers either copy it with Instantiate or hand it to a weapon
        /// as what it fires.
        /// </summary>
        static Projectile NewShellPrefab()
        {
            var shell = Player.NewPrefab("Shell");
            shell.AddComponent<Rigidbody2D>();
            var projectile = shell.AddComponent<Projectile>();
            projectile.speed = 20f;
            return projectile;
        }

        [Fact]
        public void WarpingOutOfABattleEndsItAsEscaped()
        {
            // The player's data is created because the assertions read playerShipEscapeCount from
            // it. An enemy ship is set up alongside, and the star, 100 units along x, is where the
            // fleet warps to.
            var pd = NewPlayerData();
            NewShip("Raider").Ownership.SetOwner(Ownership.Owner.Enemy);
            var star = new GameObject("Star") { tag = "Star" }.AddComponent<Star>();
            star.transform.position = new Vector3(100f, 0f, 0f);
            var fleet = new GameObject("Player fleet").AddComponent<PlayerFleet>();
            var poi = NewPOI("Pirates");
            var fsm = poi.gameObject.AddComponent<PlayMakerFSM>();
            // The battle check state is found by POI.BATTLE_CHECK_STATE_NAME. Intruder checking is
            // off, and 'player warped' is its only transition, which leads to Escaped.
            fsm.Fsm.AddState(POI.BATTLE_CHECK_STATE_NAME, new CheckBattleStatus
            {
                checkForIntruders = false, playerWarped = FsmEvent.GetFsmEvent("player warped"),
            }).AddTransition("player warped", "Escaped");
            fsm.Fsm.AddState("Escaped");
            // Takes the shared event lock with the POI as its holder, then runs one frame so the
            // setup settles before the warp.
            SolretorMutexes.TryToLock(ref SolretorShared.eventLockHolder, poi);
            RunFrames(1);

            // Gives the warp 200 frames to finish. The battle check must then have raised 'player
            // warped', and exactly one escape must be recorded.
            fleet.WarpTo(star.transform.position, star.transform);
            RunFrames(200);

            Assert.Equal("Escaped", fsm.ActiveStateName);
            Assert.Equal(1, pd.playerShipEscapeCount);
            Assert.Empty(errors);
        }

        [Fact]
        public void AttackedModuleIsHitByEachLoadedShot()
        {
            // The cannon belongs to Me and fires a one-shell magazine with a reload interval of 1.
            // Each shell deals 3 to a module and 2 to a ship, and is never deflected.
            var mine = NewShip("Mine");
            var cannon = NewModule("Cannon");
            cannon.transform.SetParent(mine.transform);
            cannon.gameObject.AddComponent<Ownership>().SetOwner(Ownership.Owner.Me);
            var weapon = cannon.gameObject.AddComponent<WeaponModule>();
            weapon.magazineSize = 1;
            weapon.reloadInterval = 1f;
            weapon.projectileOrBeamPrefab = NewShellPrefab();
            // Dent is the damage token prefab the hit leaves behind. It has one level, whose
            // collider radius is 0.1.
            var dent = Player.NewPrefab("Dent");
            dent.AddComponent<Animator>();
            dent.AddComponent<CircleCollider2D>();
            dent.AddComponent<DamageToken>().levels = new[] { new DamageToken.Level { colliderRadius = 0.1f } };
            weapon.projectileOrBeamPrefab.damage = new ShootAtDamageDealer.Damage { moduleDmg = 3, shipDmg = 2, neverDeflect = true, damageTokenPool = dent };
            var self = new FsmOwnerDefault();
            var fsm = cannon.gameObject.AddComponent<PlayMakerFSM>();
            // The weapon loop runs from Default, which loads and aims, through 'shoot now' to Pre
            // shoot, then through 'shoot' to Shoot, and back to Default on FINISHED. 'cmd attack'
            // detours through Set target, which reads the global target position and object.
            fsm.Fsm.AddState("Default", new WeaponLoadAndAim { gameObject = self, shootNowEvent = FsmEvent.GetFsmEvent("shoot now") })
                .AddTransition("shoot now", "Pre shoot").AddTransition("cmd attack", "Set target");
            fsm.Fsm.AddState("Set target", new WeaponSetTarget
            {
                gameObject = self,
                targetPos = FsmVariables.GlobalVariables.GetFsmVector2("cmd target pos"),
                targetObject = FsmVariables.GlobalVariables.GetFsmGameObject("cmd target GO"),
            }).AddTransition("FINISHED", "Default");
            fsm.Fsm.AddState("Pre shoot", new WeaponPreShoot { gameObject = self, shootEvent = FsmEvent.GetFsmEvent("shoot") }).AddTransition("shoot", "Shoot");
            fsm.Fsm.AddState("Shoot", new WeaponShootAt { gameObject = self }).AddTransition("FINISHED", "Default");

            // The enemy sits 10 units to the right, with a 6 by 4 box on the Ship layer. Its
            // reactor, on the Module layer, is a child at the enemy's origin. Its max health is
            // set to 10 through reflection, as the field is not public.
            var enemy = NewShip("Enemy");
            enemy.gameObject.layer = (int)SolretorLayer.Ship;
            enemy.transform.position = new Vector3(10f, 0f, 0f);
            enemy.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(6f, 4f);
            enemy.damageTokensContainer = enemy.transform;
            var reactor = NewModule("Reactor");
            reactor.gameObject.layer = (int)SolretorLayer.Module;
            reactor.transform.SetParent(enemy.transform, false);
            reactor.gameObject.AddComponent<BoxCollider2D>();
            typeof(ShipModule).GetField("maxHealth", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(reactor, 10);
            RunFrames(1);

            // Worked numbers: health 10 minus 3 per shell gives 7 after the first hit and 4 after
            // the second. The ship loses 2 per shell, 4 in all.
            cannon.Attack(reactor.gameObject);
            RunFrames(60);
            Assert.Equal(7, reactor.Health);
            RunFrames(60);

            Assert.Equal(4, reactor.Health);
            Assert.Equal(enemy.MaxHealth - 4, enemy.Health);
            Assert.Empty(errors);
        }

        [Fact]
        public void ProjectileThatMissesItsTargetSaysSo()
        {
            var target = new GameObject("Target");
            target.transform.position = new Vector3(5f, 0f, 0f);
            // The shell is copied from the prefab and fired with no shooter, the target 5 units to
            // the right, and 5 as its third argument. After 30 frames, a 'Rising text' object must
            // read MISS.
            var shell = (Projectile)Object.Instantiate(NewShellPrefab());
            shell.SetInitialCondition(null, target, 5f, null);

            RunFrames(30);

            Assert.Equal("MISS", GameObject.Find("Rising text").GetComponent<Text>().text);
            Assert.Empty(errors);
        }

        [Fact]
        public void HomingMissileWithoutATargetKeepsToItsHeading()
        {
            // The missile faces 90 degrees about z and is given no target. After 30 frames it must
            // still face 90 degrees, be at a positive y and have an x of 0. Without a target,
            // homing adds no turn.
            var prefab = NewShellPrefab();
            prefab.gameObject.AddComponent<HomingMovement>();
            var missile = (Projectile)Object.Instantiate(prefab, Vector3.zero, Quaternion.Euler(0f, 0f, 90f));
            missile.SetInitialCondition(null, null, 10f, null);

            RunFrames(30);

            Assert.Equal(90f, missile.transform.eulerAngles.z, 1);
            Assert.True(missile.transform.position.y > 0f);
            Assert.Equal(0f, missile.transform.position.x, 3);
            Assert.Empty(errors);
        }
    }
}
