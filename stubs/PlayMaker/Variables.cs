// Stand-in for PlayMaker (HutongGames.PlayMaker): the FSM variable types, which hold a value under a name.
using System;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    /// <summary>
    /// This stub's enum leaves out members that PlayMaker's own VariableType has, such as Rect,
    /// Material and Texture, so every member after Color has a different number here than in
    /// PlayMaker.
    /// </summary>
    public enum VariableType
    {
        Float, Int, Bool, GameObject, String, Vector2, Vector3, Color, Quaternion, Object, Array, Enum
    }

    /// <summary>A value with a name. A variable left unnamed while UseVariable is set is "None".</summary>
    public abstract class NamedVariable
    {
        public string Name { get; set; }
        public bool UseVariable { get; set; }
        public bool IsNone => UseVariable && string.IsNullOrEmpty(Name);
        public abstract VariableType VariableType { get; }
        public abstract object RawValue { get; set; }

        protected NamedVariable() { Name = string.Empty; }

        public override string ToString() => RawValue == null ? "None" : RawValue.ToString();
    }

    public class FsmInt : NamedVariable
    {
        public int Value { get; set; }
        public override VariableType VariableType => VariableType.Int;
        public override object RawValue { get => Value; set => Value = (int)value; }
        public static implicit operator FsmInt(int value) => new FsmInt { Value = value };
    }

    public class FsmFloat : NamedVariable
    {
        public float Value { get; set; }
        public override VariableType VariableType => VariableType.Float;
        public override object RawValue { get => Value; set => Value = (float)value; }
        public static implicit operator FsmFloat(float value) => new FsmFloat { Value = value };
    }

    public class FsmBool : NamedVariable
    {
        public bool Value { get; set; }
        public override VariableType VariableType => VariableType.Bool;
        public override object RawValue { get => Value; set => Value = (bool)value; }
        public static implicit operator FsmBool(bool value) => new FsmBool { Value = value };
    }

    public class FsmString : NamedVariable
    {
        string value = string.Empty;
        public string Value { get => value; set => this.value = value ?? string.Empty; }
        public override VariableType VariableType => VariableType.String;
        public override object RawValue { get => Value; set => Value = (string)value; }
        public static implicit operator FsmString(string value) => new FsmString { Value = value };
    }

    public class FsmVector2 : NamedVariable
    {
        public Vector2 Value { get; set; }
        public override VariableType VariableType => VariableType.Vector2;
        public override object RawValue { get => Value; set => Value = (Vector2)value; }
    }

    public class FsmVector3 : NamedVariable
    {
        public Vector3 Value { get; set; }
        public override VariableType VariableType => VariableType.Vector3;
        public override object RawValue { get => Value; set => Value = (Vector3)value; }
    }

    public class FsmColor : NamedVariable
    {
        public Color Value { get; set; }
        public override VariableType VariableType => VariableType.Color;
        public override object RawValue { get => Value; set => Value = (Color)value; }
    }

    public class FsmGameObject : NamedVariable
    {
        public GameObject Value { get; set; }
        public override VariableType VariableType => VariableType.GameObject;
        public override object RawValue { get => Value; set => Value = (GameObject)value; }
        public static implicit operator FsmGameObject(GameObject value) => new FsmGameObject { Value = value };
    }

    /// <summary>Any engine object; ObjectType names the kind the editor would have allowed.</summary>
    public class FsmObject : NamedVariable
    {
        public UnityEngine.Object Value { get; set; }
        public Type ObjectType { get; set; } = typeof(UnityEngine.Object);
        public override VariableType VariableType => VariableType.Object;
        public override object RawValue { get => Value; set => Value = (UnityEngine.Object)value; }
    }

    public class FsmEnum : NamedVariable
    {
        public Enum Value { get; set; }
        public override VariableType VariableType => VariableType.Enum;
        public override object RawValue { get => Value; set => Value = (Enum)value; }
    }

    /// <summary>A list of values.</summary>
    public class FsmArray : NamedVariable
    {
        object[] values = new object[0];
        public object[] Values { get => values; set => values = value ?? new object[0]; }
        public int Length => values.Length;
        public override VariableType VariableType => VariableType.Array;
        public override object RawValue { get => Values; set => Values = (object[])value; }
        public object Get(int index) => values[index];
        public void Set(int index, object value) => values[index] = value;
        public void Reset() => values = new object[0];
        public void CopyValues(FsmArray source) => Values = (object[])source.Values.Clone();

        /// <summary>The values as strings (setting them sets the values).</summary>
        public string[] stringValues
        {
            get => Array.ConvertAll(values, v => (string)v);
            set => Values = value == null ? null : Array.ConvertAll(value, v => (object)v);
        }

        /// <summary>The values as engine objects (setting them sets the values).</summary>
        public UnityEngine.Object[] objectReferences
        {
            get => Array.ConvertAll(values, v => v as UnityEngine.Object);
            set => Values = value == null ? null : Array.ConvertAll(value, v => (object)v);
        }
    }

    public enum OwnerDefaultOption { UseOwner, SpecifyGameObject }

    /// <summary>An action's target: the FSM's own game object, or the one in GameObject.</summary>
    public class FsmOwnerDefault
    {
        public OwnerDefaultOption OwnerOption { get; set; }
        public FsmGameObject GameObject { get; set; } = new FsmGameObject();
        public FsmOwnerDefault() { }
        public FsmOwnerDefault(GameObject target) { OwnerOption = OwnerDefaultOption.SpecifyGameObject; GameObject.Value = target; }
    }
}
