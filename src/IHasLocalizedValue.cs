/*
 * Exposes a localized string value with a maximum length hint and comment.
 */
namespace SOLRETOR{
	public interface IHasLocalizedValue{
		string Value { get; }
		int MaxLengthHint { get; }
		string Comment { get; }
	}
}
