// Stand-in for PlayMaker (HutongGames.PlayMaker): FsmEvent, an event known by its name.
using System.Collections.Generic;

namespace HutongGames.PlayMaker
{
    /// <summary>An event; one instance per name. Transitions match events by name.</summary>
    public class FsmEvent
    {
        static readonly Dictionary<string, FsmEvent> events = new Dictionary<string, FsmEvent>();

        /// <summary>Sent by a state whose actions have all finished.</summary>
        public static FsmEvent Finished { get; } = GetFsmEvent("FINISHED");

        public string Name { get; }

        FsmEvent(string name)
        {
            Name = name;
            if (!events.ContainsKey(name)) events[name] = this;
        }

        public static FsmEvent GetFsmEvent(string name)
        {
            return events.TryGetValue(name, out FsmEvent e) ? e : new FsmEvent(name);
        }

        public override string ToString() => Name;
    }
}
