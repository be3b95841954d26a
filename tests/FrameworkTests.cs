/*
 * Tests of ship structure: slot roots registering with the ship above them, modules swapped
 * between slots by the MoveModule action, and ownership inherited from a ship. NewSlotRoot builds
 * the layout a slot root is given here: a tagged root under the ship, with a 'slot' child and a
 * 'module' child, each carrying an Instantiate component.
 */
using HutongGames.PlayMaker;
using SOLRETOR;
using SOLRETOR.PlaymakerAction;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    public class FrameworkTests : GameTest
    {
        /// <summary>
        /// Only the slot's Instantiate can be given a prefab, and a null argument leaves it empty.
        /// The module child's Instantiate never gets one.
        /// </summary>
        static ModuleSlotRoot NewSlotRoot(Ship ship, GameObject slotPrefab)
        {
            var rootGo = new GameObject("Slot root");
            rootGo.tag = ModuleSlotRoot.TAG;
            rootGo.transform.SetParent(ship.transform);
            var slot = new GameObject("slot");
            slot.transform.SetParent(rootGo.transform);
            slot.AddComponent<Instantiate>().prefab = slotPrefab;
            var module = new GameObject("module");
            module.transform.SetParent(rootGo.transform);
            module.AddComponent<Instantiate>();
            return rootGo.AddComponent<ModuleSlotRoot>();
        }

        [Fact]
        public void SlotRootsRegisterWithTheirShipAndFollowAMove()
        {
            // After one frame, the ship must list the root, and the Slot prefab must have been
            // copied under the slot creator, keeping the prefab's name. Re-parenting the root to
            // the second ship and running one more frame must move its registration there.
            var first = NewShip("First");
            var second = NewShip("Second");
            var root = NewSlotRoot(first, Player.NewPrefab("Slot"));
            RunFrames(1);
            Assert.Equal(new[] { root }, first.ModuleSlotRoots);
            Assert.Equal("Slot", root.SlotCreator.Instance.name);
            Assert.Same(root.SlotCreator.transform, root.SlotCreator.Instance.transform.parent);

            root.transform.SetParent(second.transform);
            RunFrames(1);
            Assert.Empty(first.ModuleSlotRoots);
            Assert.Equal(new[] { root }, second.ModuleSlotRoots);
            Assert.Empty(errors);
        }

        [Fact]
        public void SwappedModulesAreFoundInTheirNewSlots()
        {
            // Neither root gets a slot prefab. The laser is placed under a's module creator and
            // the engine under b's. Moving the laser onto b's slot must swap the two modules after
            // one frame.
            var ship = NewShip("Ship");
            var a = NewSlotRoot(ship, null);
            var b = NewSlotRoot(ship, null);
            var laser = NewModule("Laser");
            laser.transform.SetParent(a.ModuleCreator.transform);
            var engine = NewModule("Engine");
            engine.transform.SetParent(b.ModuleCreator.transform);
            new GameObject("Module UI").AddComponent<PlayMakerFSM>().Fsm.AddState("Move", new MoveModule
            {
                gameObject = new FsmOwnerDefault(laser.gameObject),
                targetSlot = new FsmGameObject { Value = b.SlotCreator.gameObject },
            });
            RunFrames(1);

            Assert.Same(laser, b.Module);
            Assert.Same(engine, a.Module);
            Assert.Empty(errors);
        }

        [Fact]
        public void InheritedOwnerComesFromTheShip()
        {
            // With Inherit set, the module must report its parent ship's owner, Me, with no frames
            // run.
            var ship = NewShip("Ship");
            ship.Ownership.SetOwner(Ownership.Owner.Me);
            var module = NewModule("Loot");
            module.transform.SetParent(ship.transform);
            module.Ownership.SetOwner(Ownership.Owner.Inherit);

            Assert.Equal(Ownership.Owner.Me, module.Ownership.GetOwner());
        }
    }
}
