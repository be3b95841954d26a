/*
 * Fills a UI grid layout with one element per ship module, taken from an array of game objects,
 * and can pad the list with empty elements up to width times height. UpdateGrid runs on enter and,
 * when everyFrame is set, on every update. It rebuilds the grid only when the array contents or
 * the cell count differ from the copies cached at the last rebuild.
 */
using HutongGames.PlayMaker;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR"), Tooltip("Shows modules in grid")]
    public class ShowModulesInGrid : FsmStateAction
    {
        public FsmInt gridWidth;
        public FsmInt gridHeight;
        [ArrayEditor(VariableType.GameObject)]
        public FsmArray moduleGOs;
        [CheckForComponent(typeof(GridLayoutGroup)), RequiredField]
        public FsmGameObject uiGrid;
        [ObjectType(typeof(ModuleUIGridElement)), RequiredField]
        public FsmObject uiGridItemProto;
        [Tooltip("If set then empty elements are added until all grid is filled")]
        public bool addEmptyElements;
        public bool everyFrame;

        /// <summary>
        /// Copy of the module array from the last rebuild; null until the first rebuild.
        /// </summary>
        object[] lastModuleGOs;
        int lastGridWidthxHeight;

        public override void OnEnter()
        {
            UpdateGrid();
            if (!everyFrame)
                Finish();
        }

        public override void OnUpdate()
        {
            UpdateGrid();
        }

        void UpdateGrid()
        {
            // Only the product of width and height is compared, so changing 3x4 to 4x3 (both 12
            // cells) does not trigger a rebuild.
            if (SolretorUtil.ArrayContentsEqual(lastModuleGOs, moduleGOs.Values) &&
                lastGridWidthxHeight == gridWidth.Value * gridHeight.Value)
                return;

            var moduleList = new List<ShipModule>(
                Array.ConvertAll(moduleGOs.Values, value => (value as UnityEngine.GameObject).GetComponent<ShipModule>()));
            // Example: width 3, height 2 and 4 modules give two appended nulls, 6 entries in
            // total; nulls become empty grid elements.
            while (addEmptyElements && moduleList.Count < gridWidth.Value * gridHeight.Value)
                moduleList.Add(null);

            SolretorUtil.RebuildUiList(uiGrid.Value.transform, uiGridItemProto.Value as ModuleUIGridElement, moduleList,
                (ui, module) =>
                {
                    ui.FillWithDataFrom(module);
                });

            // Array.Clone makes a separate array, so later changes to the FsmArray's elements are
            // compared against this snapshot rather than against themselves.
            lastModuleGOs = (object[])moduleGOs.Values.Clone();
            lastGridWidthxHeight = gridWidth.Value * gridHeight.Value;
        }
    }
}
