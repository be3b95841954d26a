/*
 * Contracts for AI planning: state items carry a score and can be removed from a list of items,
 * while actions apply to that list and execute, instantly or not.
 */
using System.Collections.Generic;

namespace SOLRETOR{
	public interface IAiStateItem{
		float Score { get; }

		void RemoveFrom (List<IAiStateItem> stateItems);

		string[] GetParamsForDisplay();
	}

	public interface IAiAction{
		void ApplyTo (List<IAiStateItem> stateItems);

		void Execute (bool instant);

		bool Rejected{get; set;}

		bool NotApplicable{ get; set; }

		bool Overridden { get; set; }

		bool IsUsable{ get; }

		string[] GetParamsForDisplay();

		bool Verify ();
	}
}
