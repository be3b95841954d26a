using System;
using UnityEngine;

namespace SOLRETOR
{
  /// <summary>
  /// Pushes a 2D rigidbody toward a target object, or toward targetPos when no target is set,
  /// turning it gradually to face the goal.
  /// </summary>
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
      UnityEngine.Rigidbody2D rigidbody2D = this.Rigidbody2D;
      // Forces and rotation go through the body, so a kinematic or static body is switched to
      // dynamic on enable.
      if ((UnityEngine.Object) rigidbody2D != (UnityEngine.Object) null && rigidbody2D.bodyType != UnityEngine.RigidbodyType2D.Dynamic)
        rigidbody2D.bodyType = UnityEngine.RigidbodyType2D.Dynamic;
    }

    private void Update()
    {
      UnityEngine.Rigidbody2D rigidbody2D1 = this.Rigidbody2D;
      // A zero targetPos counts as no target, so the world origin cannot be homed on by position
      // alone.
      if ((UnityEngine.Object) rigidbody2D1 == (UnityEngine.Object) null || (UnityEngine.Object) this.target == (UnityEngine.Object) null && this.targetPos.sqrMagnitude <= 0.0f)
        return;
      UnityEngine.Vector2 vector2_1 = (UnityEngine.Object) this.target == (UnityEngine.Object) null ? this.targetPos : (UnityEngine.Vector2) this.target.transform.position;
      Vector2 vector2_2 = (UnityEngine.Vector2) this.transform.position;
      UnityEngine.Vector2 vector2_3 = vector2_1 - vector2_2;
      // 57.29578 converts radians to degrees. With Forward.Y the local up axis should face the
      // goal, so 90 is subtracted: a target straight above gives 90 - 90 = 0.
      float num1 = UnityEngine.Mathf.Atan2(vector2_3.y, vector2_3.x) * 57.29578f + (this.forward == HomingMovement.Forward.Y ? -90f : 0.0f);
      rigidbody2D1.rotation = UnityEngine.Mathf.LerpAngle(rigidbody2D1.rotation, num1, UnityEngine.Time.deltaTime * this.turnSpeed);
      // Forward.None thrusts along X, like Forward.X.
      UnityEngine.Vector2 vector2_4 = this.forward == HomingMovement.Forward.Y ? new UnityEngine.Vector2(0.0f, this.force) : new UnityEngine.Vector2(this.force, 0.0f);
      // Scaling by deltaTime * 60 keeps the push per second about equal to force per frame at 60
      // fps.
      rigidbody2D1.AddRelativeForce(vector2_4 * UnityEngine.Time.deltaTime * 60f);
    }

    public void Save(ES2Writer w)
    {
      w.Write<bool>(this.enabled, "HomingMovement.enabled");
      GoLinker.SaveGoRef(w, this.target, "HomingMovement.target");
      w.Write<UnityEngine.Vector2>(this.targetPos, "HomingMovement.targetPos");
      w.Write<float>(this.force, "HomingMovement.force");
      w.Write<float>(this.turnSpeed, "HomingMovement.turnSpeed");
    }

    public void Load(ES2Reader r)
    {
      // A missing tag means this component was not saved, so the current values stay.
      if (!r.TagExists("HomingMovement.enabled"))
        return;
      // The target is resolved later in Link, after all saved objects exist.
      this.goLinker = new GoLinker();
      this.enabled = r.Read<bool>("HomingMovement.enabled");
      this.goLinker.LoadGoRef(r, "HomingMovement.target");
      this.targetPos = r.Read<UnityEngine.Vector2>("HomingMovement.targetPos");
      this.force = r.Read<float>("HomingMovement.force");
      this.turnSpeed = r.Read<float>("HomingMovement.turnSpeed");
    }

    public void Link()
    {
      if (this.goLinker == null)
        return;
      this.target = this.goLinker.LinkGoRef("HomingMovement.target");
      // Dropping the linker makes a second Link call do nothing.
      this.goLinker = (GoLinker) null;
    }

    public enum Forward
    {
      None,
      X,
      Y,
    }
  }
}
