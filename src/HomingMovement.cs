/*
 * Steers a 2D rigidbody toward a target object, or toward a fixed point when no object is set.
 * Each frame it turns the body toward the goal and pushes it along its local forward axis. State
 * is saved and loaded with ES2, and the target reference is resolved in a later Link call once all
 * objects exist.
 */
using System;
using UnityEngine;

namespace SOLRETOR
{
  public class HomingMovement : MonoBehaviourExtended, ILoadSave
  {
    public UnityEngine.GameObject target;
    public UnityEngine.Vector2 targetPos;
    private GoLinker goLinker;
    public float force = 2f;
    public float turnSpeed = 1.5f;
    public HomingMovement.Forward forward = HomingMovement.Forward.X;

    private UnityEngine.Rigidbody2D Rigidbody2D => this.GetCachedComponent<UnityEngine.Rigidbody2D>(true, false);

    private void OnEnable()
    {
      UnityEngine.Rigidbody2D body = this.Rigidbody2D;
      // Only dynamic bodies respond to AddRelativeForce, so kinematic or static bodies are
      // switched over.
      if (body != null && body.bodyType != UnityEngine.RigidbodyType2D.Dynamic)
        body.bodyType = UnityEngine.RigidbodyType2D.Dynamic;
    }

    private void Update()
    {
      UnityEngine.Rigidbody2D body = this.Rigidbody2D;
      // && binds tighter than ||, so movement stops only when there is neither a target object nor
      // a nonzero targetPos; a point exactly at the origin therefore can't be targeted.
      if (body == null || this.target == null && this.targetPos.sqrMagnitude <= 0.0f)
        return;
      UnityEngine.Vector2 goal = this.target == null ? this.targetPos : (UnityEngine.Vector2) this.target.transform.position;
      UnityEngine.Vector2 toGoal = goal - (UnityEngine.Vector2) this.transform.position;
      // Rad2Deg converts radians to degrees. With Forward.Y the local up axis should face the
      // goal, so 90 is subtracted: a target straight above gives 90 - 90 = 0.
      float targetAngle = UnityEngine.Mathf.Atan2(toGoal.y, toGoal.x) * UnityEngine.Mathf.Rad2Deg + (this.forward == HomingMovement.Forward.Y ? -90f : 0.0f);
      // LerpAngle takes the short way around 360 degrees. With turnSpeed 1.5 at 60 fps the body
      // closes about 2.5% of the remaining angle per frame.
      body.rotation = UnityEngine.Mathf.LerpAngle(body.rotation, targetAngle, UnityEngine.Time.deltaTime * this.turnSpeed);
      UnityEngine.Vector2 thrust = this.forward == HomingMovement.Forward.Y ? new UnityEngine.Vector2(0.0f, this.force) : new UnityEngine.Vector2(this.force, 0.0f);
      // Scaling by deltaTime times 60 makes the per-frame push equal force at 60 fps. At 30 fps
      // and force 2, each frame gets 2 × (1/30) × 60 = 4. Forward.None falls into the X branches
      // both here and in the angle offset.
      body.AddRelativeForce(thrust * UnityEngine.Time.deltaTime * 60f);
    }

    public void Save(ES2Writer w)
    {
      w.Write<bool>(this.enabled, "HomingMovement.enabled");
      // Tag names written here must match those read in Load.
      GoLinker.SaveGoRef(w, this.target, "HomingMovement.target");
      w.Write<UnityEngine.Vector2>(this.targetPos, "HomingMovement.targetPos");
      w.Write<float>(this.force, "HomingMovement.force");
      w.Write<float>(this.turnSpeed, "HomingMovement.turnSpeed");
    }

    public void Load(ES2Reader r)
    {
      // Without the tag, every field keeps its current value and goLinker stays null, so Link does
      // nothing.
      if (!r.TagExists("HomingMovement.enabled"))
        return;
      this.goLinker = new GoLinker();
      this.enabled = r.Read<bool>("HomingMovement.enabled");
      this.goLinker.LoadGoRef(r, "HomingMovement.target");
      this.targetPos = r.Read<UnityEngine.Vector2>("HomingMovement.targetPos");
      this.force = r.Read<float>("HomingMovement.force");
      this.turnSpeed = r.Read<float>("HomingMovement.turnSpeed");
    }

    /// <summary>
    /// Call after Load, once target objects exist; clearing goLinker makes a second call a no-op.
    /// </summary>
    public void Link()
    {
      if (this.goLinker == null)
        return;
      this.target = this.goLinker.LinkGoRef("HomingMovement.target");
      this.goLinker = null;
    }

    public enum Forward
    {
      None,
      X,
      Y,
    }
  }
}
