/*
 * Options for choosing a target object or an event recipient.
 */
namespace HutongGames.PlayMaker.Ecosystem.Utils{
	public enum OwnerSelectionOptions {
		Owner,
		SpecifyGameObject
	}

	public enum ProxyEventTarget {
		Owner,
		GameObject,
		BroadCastAll,
		FsmComponent
	}
}
