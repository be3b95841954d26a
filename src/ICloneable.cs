/// <summary>
/// Typed clone interfaces; each new member hides the object-returning version it extends.
/// </summary>
public interface ICloneable<T> : System.ICloneable{
	new T Clone();
}

public interface IDeepCloneable{
	object DeepClone();
}

public interface IDeepCloneable<T> : IDeepCloneable {
	new T DeepClone();
}
