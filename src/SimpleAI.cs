/*
 * A hill-climbing planner over a chain of cloned states. ResetAndObserveWorld captures the world
 * as the first state and records its score. EvaluateActions then repeatedly asks the chooser for
 * an action, applies it to a copy of the last state, and keeps it only if the score beats the best
 * so far; rejected or inapplicable actions are flagged and their state is reverted. ExecuteActions
 * runs the usable actions in the order they were recorded.
 */
using System;
using System.Collections.Generic;

namespace SOLRETOR
{
    public class SimpleAI
    {
        private readonly Action<List<IAiStateItem>> observeWorldCallback;
        private readonly Func<List<IAiStateItem>, IAiAction> chooseActionCallback;

        public readonly List<AiState> States = new List<AiState>();
        public readonly List<IAiAction> Actions = new List<IAiAction>();

        public bool KeepTrack = true;

        public SimpleAI(Action<List<IAiStateItem>> observeWorldCallback,
                        Func<List<IAiStateItem>, IAiAction> chooseActionCallback)
        {
            this.observeWorldCallback = observeWorldCallback;
            this.chooseActionCallback = chooseActionCallback;
        }

        public float BestScore { get; private set; }
        private AiState LastState { get { return States != null && States.Count > 0 ? States[States.Count - 1] : null; } }

        private bool ApplyAction(IAiAction action)
        {
            // The new state is added before Verify, so a failed verification still leaves a state
            // for RevertLastAction to reset.
            AiState newState = States.Count > 0 ? AiState.CloneFrom(LastState) : new AiState();
            States.Add(newState);

            // In 'non-tracking' mode (for performance) - keep 2 last states at most
            if (!KeepTrack)
            {
                if (States.Count > 2)
                    States[States.Count - 3] = null;
            }

            if (!action.Verify())
                return false;

            action.ApplyTo(newState.Items);
            return true;
        }

        /// <summary>
        /// If there is an earlier state, the last state's Items becomes the earlier state's list;
        /// if there is only one state, its items are emptied.
        /// </summary>
        private void RevertLastAction()
        {
            if (States.Count > 1)
                LastState.Items = States[States.Count - 2].Items;
            else
                LastState.Items.Clear();
        }

        public void ResetAndObserveWorld()
        {
            States.Clear();
            Actions.Clear();

            AiState newState = new AiState();
            observeWorldCallback(newState.Items);
            States.Add(newState);

            BestScore = newState.Score;
        }

        /// <summary>
        /// Call ResetAndObserveWorld first; otherwise the chooser receives null and BestScore
        /// starts from whatever it last held. Each call runs at most 1000 iterations.
        /// </summary>
        public void EvaluateActions(int iterationCount)
        {
            if (iterationCount > 1000)
                iterationCount = 1000;

            for (int iteration = 0; iteration < iterationCount; iteration++)
            {
                IAiAction action = chooseActionCallback(States.Count > 0 ? LastState.Items : null);
                if (action == null)
                    continue;

                if (ApplyAction(action))
                {
                    float score = LastState.Score;

                    // The comparison is strictly greater: if BestScore is 5 and the new state also
                    // scores 5, the action is rejected.
                    if (score > BestScore)
                    {
                        BestScore = score;
                    }
                    else
                    {
                        action.Rejected = true;
                        RevertLastAction();
                    }
                }
                else
                {
                    action.NotApplicable = true;
                    RevertLastAction();
                }

                // With KeepTrack off, only usable actions are recorded.
                if (KeepTrack || action.IsUsable)
                    Actions.Add(action);
            }
        }

        public void ExecuteActions(bool instant)
        {
            foreach (var action in Actions)
            {
                if (action.IsUsable)
                    action.Execute(instant);
            }
        }
    }
}
