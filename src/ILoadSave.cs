/*
 * Objects save to a writer, load from a reader, and have a separate Link step.
 */
namespace SOLRETOR{
	public interface ILoadSave{

		void Save (ES2Writer w);

		void Load (ES2Reader r);

		void Link ();
	}
}
