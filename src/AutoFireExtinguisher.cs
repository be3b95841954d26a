/*
 * Runs an automatic fire-fighting loop on the tile grid of the Fire component returned by
 * GetCachedComponent. While searching, it looks across the whole grid for the burning tile closest
 * to its last position. Once one is found it switches to extinguishing: it fights the nearest tile
 * within a small radius and steps to it, and goes back to searching when nothing is left nearby.
 * Save and Load persist the mode and the current tile.
 */
using UnityEngine;

namespace SOLRETOR {

public class AutoFireExtinguisher : MonoBehaviourExtended, ILoadSave {
  [RangeAttribute(0.02f, 2.0f)] public float searchSpeed = 0.2f;
  public int extinguishRadiusTiles = 2;
  [RangeAttribute(0.1f, 10.0f)] public float extinguishSpeed = 1.0f;

  private Fire Fire { get { return GetCachedComponent<Fire>(true, false); } }
  private bool isExtinguishing;
  private int tilex, tiley;

  void Start() {
    isExtinguishing = false;
    if (Fire != null) {
      tilex = Fire.gridWidth / 2;
      tiley = Fire.gridHeight / 2;
    }
  }

  void Update() {
    var fire = Fire;
    if (fire == null) return;
    if (isExtinguishing) {
      // The random roll keeps the rate independent of frame rate. With deltaTime 0.016 and
      // extinguishSpeed 1 the chance is 0.016 per frame, so about one tile is hit per second, and
      // frames of 0.2 s or longer never act.
      if (Time.deltaTime < 0.2f && SolretorRandom.value < Time.deltaTime * extinguishSpeed) {
        int newTilex, newTiley;
        int thisExtinguishRadiusTiles = Mathf.Clamp(extinguishRadiusTiles, 1, 100);
        if (fire.FindClosest(out newTilex, out newTiley, tilex, tiley, thisExtinguishRadiusTiles)) {
          fire.FightFireAt(newTilex, newTiley, 1000.0f);
          tilex = newTilex;
          tiley = newTiley;
        } else {
          isExtinguishing = false;
        }
      }
    } else {
      if (Time.deltaTime < 0.2f && SolretorRandom.value < Time.deltaTime * searchSpeed) {
        int newTilex, newTiley;
        if (fire.FindClosest(out newTilex, out newTiley, tilex, tiley, Mathf.Max(fire.gridWidth, fire.gridHeight))) {
          tilex = newTilex;
          tiley = newTiley;
          // now put it off!
          isExtinguishing = true;
        }
      }
    }
  }

  public void Save(ES2Writer w) {
    w.Write(transform, "AutoFireExtinguisher.transform");
    w.Write(isExtinguishing, "AutoFireExtinguisher.isExtinguishing");
    w.Write(tilex, "AutoFireExtinguisher.tilex");
    w.Write(tiley, "AutoFireExtinguisher.tiley");
  }

  public void Load(ES2Reader r) {
    r.ReadComponent("AutoFireExtinguisher.transform", gameObject);
    isExtinguishing = r.Read<bool>("AutoFireExtinguisher.isExtinguishing");
    tilex = r.Read<int>("AutoFireExtinguisher.tilex");
    tiley = r.Read<int>("AutoFireExtinguisher.tiley");
  }

  public void Link() { }
}

}
