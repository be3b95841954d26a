/*
 * Provides one shared skin object. The first read of Instance loads the "UI skin" resource and
 * instantiates it, and the enabled copy keeps the static reference through OnEnable and OnDisable.
 * It holds prefab references for other panels plus six cursor sets: three UI scales, each
 * unrotated and rotated. GetCursor picks the sets for the current scale percentage and maps a
 * Cursor value to a texture and hotspot.
 */
using UnityEngine;

namespace SOLRETOR.UI
{
    public class UISkin : MonoBehaviour
    {
        #region Inner classes

        /// <summary>
        /// Cant = 8 and CantR = 17 fix those values and every later one, leaving 7 and 16 unused.
        /// From Move through ToggleDoor, each rotated value equals its unrotated value plus 9, e.g.
        /// Move 1 and MoveR 10. Target and Map have no case in GetCursor, so they get the default
        /// cursor.
        /// </summary>
        public enum Cursor
        {
            Default,
            Move, 
            Attack, 
            MoveModule, 
            Operate,
            Repair, 
            FightFire, 
            Cant = 8,
            ToggleDoor,

            MoveR,
            AttackR,
            MoveModuleR, 
            OperateR,
            RepairR, 
            FightFireR, 
            CantR = 17,
            ToggleDoorR,

            StarmapMove,
            StarmapMoveR,

            CantRepair,
            CantRepairR,

            CantAttack,
            CantAttackR,

            CantOperate,
            CantOperateR,

            CrewAttack,
            CrewAttackR,

            Target,
            Map,
        }

        public enum CursorHotspot
        {
            TopLeft,
            Center
        }

        [System.Serializable]
        public class Cursors
        {
            public Texture2D defaultCursor;
            public CursorHotspot defaultCursorHotspot;

            public Texture2D move;
            public CursorHotspot moveHotspot;

            public Texture2D attack;
            public CursorHotspot attackHotspot;

            public Texture2D moveModule;
            public CursorHotspot moveModuleHotspot;

            public Texture2D operate;
            public CursorHotspot operateHotspot;

            public Texture2D repair;
            public CursorHotspot repairHotspot;

            public Texture2D fightFire;
            public CursorHotspot fightFireHotspot;

            public Texture2D cant;
            public CursorHotspot cantHotspot;

            public Texture2D toggleDoor;
            public CursorHotspot toggleDoorHotspot;

            public Texture2D starmapMove;
            public CursorHotspot starmapMoveHotspot;

            public Texture2D cantRepair;
            public CursorHotspot cantRepairHotspot;

            public Texture2D cantAttack;
            public CursorHotspot cantAttackHotspot;

            public Texture2D cantOperate;
            public CursorHotspot cantOperateHotspot;

            public Texture2D crewAttack;
            public CursorHotspot crewAttackHotspot;
        }

        #endregion


        #region Fields

        const string RESOURCE_NAME = "UI skin"; // File name without extension

        static UISkin instance;
        public static UISkin Instance
        {
            get
            {
                // This also runs after the held copy is destroyed, because a destroyed Unity
                // object compares equal to null, so a fresh copy is then loaded.
                if (instance == null)
                    instance = Instantiate(Resources.Load<UISkin>(RESOURCE_NAME));

                return instance;
            }
        }
        
        /// <summary>
        /// Prefabs that other UI code creates from; StoragePanel.Open uses storagePrefab through
        /// PlaymakerAction.CreateIfNeeded.
        /// </summary>
        public GotoMarkersUI gotoMarkersUIPrefab;
        public StarmapLogPanelUI logPanelUIPrefab;
        public TutorialArrowUI tutorialArrowPrefab;
        public QuestPanelUI questUIPrefab;
        public QuickSelectPanel quickSelectPrefab;
        public PlayerStatsUI statsPrefab;
        public StoragePanel storagePrefab;
        public SectorSummaryPanelUI sectorSummaryPrefab;
        public GameSummaryPanelUI gameSummaryPrefab;
        public GameVictoryPanelUI gameVictoryPrefab;
        public SaveGameIndicator saveGameIndicatorPrefab;
        public LoadGameIndicator loadGameIndicatorPrefab;
        public PlayMakerFSM shopPrefab;
        public PlayMakerFSM choicePrefab;
        public PlayMakerFSM unlockItemPrefab;
        public PlayMakerFSM resultsPrefab;
        public PlayMakerFSM crewMemorialPrefab;
        public Comchannel comchannelPrefab;
        public PlayMakerFSM tooltipPrefab;

        public RectTransform selectionBox;
        public GameObject starmapSimpleSelectionIcon;
        public GameObject sectorSimpleSelectionIcon;

        /// <summary>
        /// Chosen by Settings.UiScalePercent: 200 and 150 use their matching sets, and any other
        /// value, e.g. 175, uses cursors and cursorsR.
        /// </summary>
        [SerializeField]
        Cursors cursors, cursors150, cursors200;
        [SerializeField]
        Cursors cursorsR, cursorsR150, cursorsR200;

        #endregion


        /// <summary>
        /// Writes both out parameters on every path. Unrotated cursors come from the scale's notRot
        /// set and rotated ones from rot; Default or any unlisted value gets notRot's default
        /// cursor. At 150 percent, CantR returns cursorsR150.cant and its hotspot.
        /// </summary>
        public void GetCursor(out Texture2D texture, out CursorHotspot hotspot, Cursor cursor)
        {
            var scale = Settings.UiScalePercent;
            var notRot = scale == 200 ? cursors200 : scale == 150 ? cursors150 : cursors;
            var rot    = scale == 200 ? cursorsR200 : scale == 150 ? cursorsR150 : cursorsR;

            switch (cursor)
            { 
                // Not rotated

                case Cursor.Move:            texture = notRot.move;            hotspot = notRot.moveHotspot; break;
                case Cursor.Attack:          texture = notRot.attack;          hotspot = notRot.attackHotspot; break;
                case Cursor.MoveModule:      texture = notRot.moveModule;      hotspot = notRot.moveModuleHotspot; break;
                case Cursor.Operate:         texture = notRot.operate;         hotspot = notRot.operateHotspot; break;
                case Cursor.Repair:          texture = notRot.repair;          hotspot = notRot.repairHotspot; break;
                case Cursor.FightFire:       texture = notRot.fightFire;       hotspot = notRot.fightFireHotspot; break;
                case Cursor.Cant:            texture = notRot.cant;            hotspot = notRot.cantHotspot; break;
                case Cursor.ToggleDoor:      texture = notRot.toggleDoor;      hotspot = notRot.toggleDoorHotspot; break;
                case Cursor.StarmapMove:     texture = notRot.starmapMove;     hotspot = notRot.starmapMoveHotspot; break;
                case Cursor.CantRepair:      texture = notRot.cantRepair;      hotspot = notRot.cantRepairHotspot; break;
                case Cursor.CantAttack:      texture = notRot.cantAttack;      hotspot = notRot.cantAttackHotspot; break;
                case Cursor.CantOperate:     texture = notRot.cantOperate;     hotspot = notRot.cantOperateHotspot; break;
                case Cursor.CrewAttack:      texture = notRot.crewAttack;      hotspot = notRot.crewAttackHotspot; break;
                                                       
                // Rotated                             
                                                       
                case Cursor.MoveR:           texture = rot.move;               hotspot = rot.moveHotspot; break;
                case Cursor.AttackR:         texture = rot.attack;             hotspot = rot.attackHotspot; break;
                case Cursor.MoveModuleR:     texture = rot.moveModule;         hotspot = rot.moveModuleHotspot; break;
                case Cursor.OperateR:        texture = rot.operate;            hotspot = rot.operateHotspot; break;
                case Cursor.RepairR:         texture = rot.repair;             hotspot = rot.repairHotspot; break;
                case Cursor.FightFireR:      texture = rot.fightFire;          hotspot = rot.fightFireHotspot; break;
                case Cursor.CantR:           texture = rot.cant;               hotspot = rot.cantHotspot; break;
                case Cursor.ToggleDoorR:     texture = rot.toggleDoor;         hotspot = rot.toggleDoorHotspot; break;
                case Cursor.StarmapMoveR:    texture = rot.starmapMove;        hotspot = rot.starmapMoveHotspot; break;
                case Cursor.CantRepairR:     texture = rot.cantRepair;         hotspot = rot.cantRepairHotspot; break;
                case Cursor.CantAttackR:     texture = rot.cantAttack;         hotspot = rot.cantAttackHotspot; break;
                case Cursor.CantOperateR:    texture = rot.cantOperate;        hotspot = rot.cantOperateHotspot; break;
                case Cursor.CrewAttackR:     texture = rot.crewAttack;         hotspot = rot.crewAttackHotspot; break;

                // Default

                case Cursor.Default:
                default:                     texture = notRot.defaultCursor;   hotspot = notRot.defaultCursorHotspot;break;
            }
        }


        #region MonoBehaviour functions

        void OnEnable()
        {
            // An enabled skin replaces the reference. Disabling clears it, so the next Instance
            // read loads a new copy.
            instance = this;
        }


        void OnDisable()
        {
            instance = null;
        }

        #endregion
    }
}
