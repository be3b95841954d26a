/*
 * Top-level saveable objects save and load under a file prefix and carry ids.
 */
namespace SOLRETOR{
	public interface IPrimaryLoadSave : IHasSavegamePrefabId{
		bool IsSaveable{ get; }

		int SavegameInstanceId { get; }

		bool Save (string filePrefix);

		void Load (string filePrefix);

		void Link ();
	}
}
