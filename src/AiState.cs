using System.Collections.Generic;

namespace SOLRETOR
{
    /// <summary>
    /// One step of SimpleAI's planning: the state items seen or simulated at that step. Its score
    /// is the sum of the item scores, which the hill climb tries to raise.
    /// </summary>
    public class AiState
    {
        public List<IAiStateItem> Items = new List<IAiStateItem>();

        public float Score
        {
            get
            {
                float score = 0f;
                foreach (var item in Items)
                    score += item.Score;
                return score;
            }
        }

        /// <summary>
        /// The new state gets its own list holding the same items, so actions applied to it leave
        /// the source list as it was.
        /// </summary>
        public static AiState CloneFrom(AiState source)
        {
            var state = new AiState();
            state.Items.AddRange(source.Items);
            return state;
        }
    }
}
