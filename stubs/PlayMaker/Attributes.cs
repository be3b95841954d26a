// Stand-in for PlayMaker (HutongGames.PlayMaker): the attributes that describe actions and their fields to the editor.
using System;

namespace HutongGames.PlayMaker
{
    /// <summary>
    /// Only three of PlayMaker's action categories are declared here, while the real ActionCategory
    /// enum has many more, so code naming any other category does not compile against this stub.
    /// </summary>
    public enum ActionCategory { Array, Effects, GameObject }

    /// <summary>
    /// Only six hints are declared here, while PlayMaker's real UIHint enum has many more, so code
    /// naming any other hint does not compile against this stub.
    /// </summary>
    public enum UIHint { None, Variable, Layer, Tag, TextArea, Comment }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActionCategoryAttribute : Attribute
    {
        public string Category { get; }
        public ActionCategoryAttribute(string category) { Category = category; }
        public ActionCategoryAttribute(ActionCategory category) { Category = category.ToString(); }
    }

    public sealed class TooltipAttribute : Attribute
    {
        public string Text { get; }
        public TooltipAttribute(string text) { Text = text; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RequiredFieldAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class UIHintAttribute : Attribute
    {
        public UIHint Hint { get; }
        public UIHintAttribute(UIHint hint) { Hint = hint; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ObjectTypeAttribute : Attribute
    {
        public Type ObjectType { get; }
        public ObjectTypeAttribute(Type objectType) { ObjectType = objectType; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CheckForComponentAttribute : Attribute
    {
        public Type[] Types { get; }
        public CheckForComponentAttribute(params Type[] types) { Types = types; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ArrayEditorAttribute : Attribute
    {
        public VariableType ElementType { get; }
        public Type ObjectType { get; }
        public string ElementName { get; }
        public int FixedSize { get; }
        public int MinSize { get; }
        public int MaxSize { get; }

        public ArrayEditorAttribute(VariableType elementType, string elementName = "", int fixedSize = 0, int minSize = 0, int maxSize = 65536)
        {
            ElementType = elementType; ElementName = elementName; FixedSize = fixedSize; MinSize = minSize; MaxSize = maxSize;
        }

        public ArrayEditorAttribute(Type objectType, string elementName = "", int fixedSize = 0, int minSize = 0, int maxSize = 65536)
            : this(VariableType.Object, elementName, fixedSize, minSize, maxSize)
        {
            ObjectType = objectType;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HasFloatSliderAttribute : Attribute
    {
        public float MinValue { get; }
        public float MaxValue { get; }
        public HasFloatSliderAttribute(float minValue, float maxValue) { MinValue = minValue; MaxValue = maxValue; }
    }

    /// <summary>Shows two arrays of a field as one list of pairs.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CompoundArrayAttribute : Attribute
    {
        public string Name { get; }
        public string FirstArrayName { get; }
        public string SecondArrayName { get; }
        public CompoundArrayAttribute(string name, string firstArrayName, string secondArrayName) { Name = name; FirstArrayName = firstArrayName; SecondArrayName = secondArrayName; }
    }
}
