/*
 * Takes a command from FSM variables and applies it to a crewmember, then fires crewReady once the
 * crewmember can act. A command the crewmember refuses becomes Idle, with a refusal sound. On
 * entering, the old stored target is kept as the crewmember's previous target, and the new
 * command's target is stored. The crewmember's role is updated from the command if requested.
 * Every frame afterwards, a sleeping crewmember is woken, and the action waits out any hand-weapon
 * shot in progress before finishing.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction {
    [ActionCategory("SOLRETOR")]
    [Tooltip("Handles command receiving for crew. Makes sleeping crew wake up")]
    public class CrewReceiveCmd : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(Crewmember))]
        public FsmOwnerDefault gameObject;

        [RequiredField]
        [ObjectType(typeof(Crewmember.Command))]
        public FsmEnum command; // Crewmember.Command

        public FsmVector2 cmdTargetPos;
        public FsmGameObject cmdTargetGo;
        public FsmBool cmdCrewUpdateRole;

        [Tooltip("cmdTargetPos will be set here (at the time of entering this state)")]
        [UIHint(UIHint.Variable)]
        public FsmVector2 storeTargetPos;

        [Tooltip("cmdTargetGo will be set here (at the time of entering this state)")]
        [UIHint(UIHint.Variable)]
        public FsmGameObject storeTargetGo;

        public FsmEvent crewReady;


        // Private
        Crewmember crew;
        Crewmember.Command cmd;
        IOperatable targetIOp;
        /// <summary>
        /// Local copy of cmdCrewUpdateRole, which the Move rule below may turn off without changing
        /// the FSM variable.
        /// </summary>
        bool crewUpdateRole;

        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(this.gameObject);
            this.crew = (go == null) ? null : go.GetComponent<Crewmember>();

            cmd = (Crewmember.Command)this.command.Value;
            Vector2 tPos = this.cmdTargetPos.Value;
            GameObject tGo = this.cmdTargetGo.Value;

            // Check if crewmember can accept command
            if (cmd != Crewmember.Command.Idle && !this.crew.CanAcceptCommand(cmd, this.cmdTargetPos.Value, this.cmdTargetGo.Value))
            {
                if (this.crew.cantAcceptCommandAudio != null) {
                    this.crew.AudioSource.PlayOneShot(this.crew.cantAcceptCommandAudio);
                }
                // A refused command becomes Idle with no target, so the stored position and target
                // below are cleared too.
                cmd = Crewmember.Command.Idle;
                tPos = Vector2.zero;
                tGo = null;
            }

            if (cmd != Crewmember.Command.Idle && cmd != default(Crewmember.Command))
                this.crew.previousTargetGo = this.storeTargetGo.Value;

            this.storeTargetPos.Value = tPos;
            this.storeTargetGo.Value = tGo;
            this.targetIOp = tGo != null ? tGo.GetComponent(typeof(IOperatable)) as IOperatable : null;
            this.crewUpdateRole = this.cmdCrewUpdateRole.Value;

            // Crew should not get role if it's not a proper operator of fire/repair spot
            if (cmd == Crewmember.Command.Move) {
                // A plain move by a crewmember in one of these roles keeps that role, so a walk
                // does not undo an assignment through UpdateRole.
                if (crew.role == Crewmember.Role.FireOfficer || crew.role == Crewmember.Role.RepairOfficer || crew.role == Crewmember.Role.SecurityOfficer || crew.role == Crewmember.Role.Intruder) {
                    crewUpdateRole = false;
                }
            }

            this.crew.SetCurrentCmd(cmd);
            if (this.crewUpdateRole)
                UpdateRole();
            Do();
        }

        public override void OnUpdate()
        {
            Do();
        }

        void Do() {
            // A null or dead crewmember leaves the action waiting without firing crewReady.
            if (this.crew == null || this.crew.IsDead)
                return;

            // Wake up crew
            if (this.crew.Sleeping) {
                // StartWakingUp is called only once. Later frames return here until the crewmember
                // is no longer Sleeping.
                if (!this.crew.WakingUp)
                    this.crew.StartWakingUp();
                return;
            }

            // Wait until weapon is shot (when outside turret)
            bool shotInProgress = this.crew.HandWeapon != null && this.crew.HandWeapon.ShotInProgress;
            // crewReady fires only after any hand-weapon shot has completed.
            if (!shotInProgress) {
                Fsm.Event(this.crewReady);
                Finish();
            }
        }

        void UpdateRole() {
            // Commands not listed leave the role unchanged.
            switch (cmd) {
                case Crewmember.Command.None:
                case Crewmember.Command.Idle:
                case Crewmember.Command.Move:
                    crew.role = Crewmember.Role.None;
                    break;
                case Crewmember.Command.Attack:
                    // Special case - don't steal role from intruder
                    if (crew.role != Crewmember.Role.Intruder)
                        crew.role = Crewmember.Role.SecurityOfficer;
                    break;
                case Crewmember.Command.FightFire:
                    crew.role = Crewmember.Role.FireOfficer;
                    break;
                case Crewmember.Command.Repair:
                    crew.role = Crewmember.Role.RepairOfficer;
                    break;
                case Crewmember.Command.Operate:
                    // Operate takes its role from the target's IOperatable, which is resolved from
                    // the stored target in OnEnter.
                    crew.role = Crewmember.GetRoleFromIOperatable(this.targetIOp);
                    break;
            }
        }
    }
}
