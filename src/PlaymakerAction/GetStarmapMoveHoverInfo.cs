/*
 * Builds the starmap cursor text for a planned fleet move: the distance from the player fleet to
 * the hovered point or the cursor, then how much each resource would change over that distance.
 * Rates from the flagship's per-distance providers are summed, scaled by the distance and rounded,
 * and each line is coloured by whether the player holds enough. The canMove and cantMove groups
 * follow whether any engine module was found. moveGroup is hidden when there is no starmap camera
 * or the pointer is over UI, and is shown otherwise.
 */
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using UnityEngine;
using UnityEngine.UI;

namespace SOLRETOR.PlaymakerAction {
[ActionCategory("SOLRETOR")]
[Tooltip("...")]
public class GetStarmapMoveHoverInfo : FsmStateAction {

public FsmGameObject hoveredGo;
public FsmGameObject moveGroup;
public FsmGameObject canMoveGroup;
public FsmGameObject cantMoveGroup;
[ObjectType(typeof(Text))]
public FsmObject cursorText;
public FsmColor fuelColor;
public FsmColor organicsColor;
public FsmColor otherResourceColor;
[Tooltip("Used for all resource lines if not enough")] public FsmColor notEnoughColor;
public bool everyFrame;

/// <summary>
/// Opening color tags, built on first use from the colour variables and then reused.
/// </summary>
string fuelColorStr, organicsColorStr, otherResourceColorStr, notEnoughColorStr;

public override void OnEnter() {
  DoIt();
  if (!everyFrame) Finish();
}

public override void OnUpdate() {
  DoIt();
}

void DoIt() {
  var starmapCamera = StarmapCamera.Instance;
  var gotCamera = starmapCamera != null && starmapCamera.targetCamera != null;
  if (!gotCamera) {
    if (moveGroup.Value.activeSelf) moveGroup.Value.SetActive(false);
    return;
  }

  // A hovered object tagged POI replaces the cursor position with its own position.
  var gotPoi = hoveredGo.Value != null && hoveredGo.Value.CompareTag("POI");

  // This check comes before any text is built, so hovering over UI hides the move group and leaves
  // the old text in place.
  var isOverUi = ActionChooserUiBlock.CheckIsOverUI(Input.mousePosition);
  if (isOverUi) {
    if (moveGroup.Value.activeSelf) moveGroup.Value.SetActive(false);
    return;
  }

  var mouseWorldPos = gotPoi
    ? hoveredGo.Value.transform.position
    : starmapCamera.targetCamera.ScreenToWorldPoint(Input.mousePosition);

  var playerFleet = PlayerFleet.Instance;
  if (playerFleet == null) {
    if (cursorText.Value != null) ((Text) cursorText.Value).text = Localization.TT("n/a");
  } else {
    var flagship = PerFrameCache.FindFlagship(Ownership.Owner.Me);

    if (cursorText.Value != null && flagship != null) {
      var gotEngineModule = false;
      var perDistanceProviders = flagship.GetRegisteredChildren<IResourcesPerDistance>();

      ResourceValueGroup neededForJump = new ResourceValueGroup();
      foreach (var provider in perDistanceProviders) {
        // The cast applies Unity's null check, so destroyed providers, and any that are not Unity
        // objects, are skipped.
        if ((provider as Object) == null) continue;
        // Consumption is subtracted and production added, so a negative total means a cost; an
        // unpacked engine module counts as consuming even when it is not flagged.
        if (provider.IsConsumingPerDistance || provider is EngineModule && !((provider as EngineModule).Module.IsPacked)) {
          neededForJump -= provider.ConsumedPerDistance;
        }

        if (provider.IsProducingPerDistance) {
          neededForJump += provider.ProducedPerDistance;
        }

        if (provider is EngineModule) {
          gotEngineModule = true;
        }
      }

      var pd = PerFrameCache.FindPlayerData(Ownership.Owner.Me);
      var sb = SolretorShared.StringBuilder;
      var dist = Vector2.Distance(playerFleet.transform.position, mouseWorldPos);
      sb.AppendFormat(Localization.TT("Distance {0}ru"), dist.ToString("0")).Append('\n');

      // A false result only adds a warning line; the resource lines are still listed.
      var canMove = CheckCanMove.Check(pd.Flagship, false);
      if (!canMove) {
        sb.Append(Localization.TT("CAN'T MOVE")).Append('\n');
      }

      if (fuelColorStr          == null) { fuelColorStr          = "<color=" + fuelColor         .Value.ToHexNoAlpha() + ">"; }
      if (organicsColorStr      == null) { organicsColorStr      = "<color=" + organicsColor     .Value.ToHexNoAlpha() + ">"; }
      if (otherResourceColorStr == null) { otherResourceColorStr = "<color=" + otherResourceColor.Value.ToHexNoAlpha() + ">"; }
      if (notEnoughColorStr     == null) { notEnoughColorStr     = "<color=" + notEnoughColor    .Value.ToHexNoAlpha() + ">"; }

      // Example: a fuel rate of -0.5 per unit over distance 12 scales to -6; holding 4 fuel gives
      // the not-enough colour.
      neededForJump *= dist;
      neededForJump.RoundSelf();
      AddResLine(sb, pd.Fuel,        neededForJump.fuel,        fuelColorStr,          notEnoughColorStr);
      AddResLine(sb, pd.Organics,    neededForJump.organics,    organicsColorStr,      notEnoughColorStr);
      AddResLine(sb, pd.Explosives,  neededForJump.explosives,  otherResourceColorStr, notEnoughColorStr);
      AddResLine(sb, pd.Exotics,     neededForJump.exotics,     otherResourceColorStr, notEnoughColorStr);
      AddResLine(sb, pd.Synthetics,  neededForJump.synthetics,  otherResourceColorStr, notEnoughColorStr);
      AddResLine(sb, pd.Metals,      neededForJump.metals,      otherResourceColorStr, notEnoughColorStr);
      // Credits follow the same rule as AddResLine but compare with pd.Credits directly.
      if (neededForJump.credits != 0) {
        sb.Append(-neededForJump.credits <= pd.Credits ? otherResourceColorStr : notEnoughColorStr)
          .Append(Localization.TT("Credits")).Append(' ')
          .Append((int) neededForJump.credits, IntFormat.PlusMinus)
          .Append("</color>\n");
      }

      ((Text) cursorText.Value).text = sb.Length > 0 ? sb.ToString(0, sb.Length - 1) : string.Empty;

      // SetActive is called only when the state differs, here and for the other groups.
      if (canMoveGroup.Value.activeSelf != gotEngineModule) {
        canMoveGroup.Value.SetActive(gotEngineModule);
      }

      if (cantMoveGroup.Value.activeSelf == gotEngineModule) {
        cantMoveGroup.Value.SetActive(!gotEngineModule);
      }
    }
  }

  // This is also reached when there is no player fleet or flagship, so the group shows whatever
  // text is current.
  if (!moveGroup.Value.activeSelf) moveGroup.Value.SetActive(true);
}

/// <summary>
/// Skips zero amounts. A null resource picks the not-enough color and shows "n/a" as its name.
/// </summary>
static void AddResLine(System.Text.StringBuilder sb, PlayerResource res, float value, string colorStr, string notEnoughColorStr) {
  // Example: value -6 with res.Total 4 fails the test 6 <= 4, so the not-enough colour is used.
  if (value != 0) {
    sb.Append(res != null && -value <= res.Total ? colorStr : notEnoughColorStr)
      .Append(Localization.TT(res != null ? res.Name : "n/a")).Append(' ')
      .Append((int) value, IntFormat.PlusMinus)
      .Append("</color>\n");
  }
}

}
} // ns
