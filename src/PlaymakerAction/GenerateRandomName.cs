/*
 * PlayMaker action that builds a name from the first part of one god name and the last part of
 * another, drawn with the shared SolretorRandom generator that SetSeed can reseed.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace SOLRETOR.PlaymakerAction
{
    [ActionCategory("SOLRETOR")]
    [Tooltip("...")]
    public class GenerateRandomName : FsmStateAction
    {
	[UIHint(UIHint.Variable)]
	public FsmString storeName;

	public override void OnEnter()
        {
            Finish();
	    DoIt();
	}

        void DoIt()
        {
	    storeName.Value = Gen();
	}
	public static void SetSeed(int seed)
	{
	    SolretorRandom.InitState(seed);
	}
	public static string Gen()
	{
	    // The two indices always differ, but the list holds Apollo twice, so both parts can still
	    // come from the same name.
	    int g1 = SolretorRandom.Range(0, gods.Length);
	    int g2;
	    do
	    {
		g2 = SolretorRandom.Range(0, gods.Length);
	    } while (g2 == g1);
	    // Each part is about half its name, shifted by the random offset and kept to at least one
	    // letter. With offset 0, Venus and Hermes give "Ve" + "mes" = "Vemes".
	    var part1length = Mathf.Max(1, gods[g1].Length/2 + SolretorRandom.Range(-1,2));
	    var part2length = Mathf.Max(1, gods[g2].Length/2 + SolretorRandom.Range(-1,2));
	    var part1 = gods[g1].Substring(0, part1length);
	    var part2 = gods[g2].Substring(gods[g2].Length - part2length, part2length);
	    // The combination "es" is cut down to its second part alone.
	    if (part1 + part2 == "es")
	    {
		part1 = string.Empty;
	    }
	    return part1 + part2;
	}

	static string[] gods =
	{
	    "Aphrodite",
	    "Venus",
	    "Apollo",
	    "Apollo",
	    "Ares",
	    "Mars",
	    "Artemis",
	    "Diana",
	    "Athena",
	    "Minerva",
	    "Demeter",
	    "Ceres",
	    "Dionysus",
	    "Liber",
	    "Hephaestus",
	    "Vulcan",
	    "Hera",
	    "Juno",
	    "Hermes",
	    "Mercury",
	    "Hestia",
	    "Vesta",
	    "Poseidon",
	    "Neptune",
	    "Zeus",
	    "Jupiter",
	    "Aion",
	    "Aether",
	    "Ananke",
	    "Chaos",
	    "Chronos",
	    "Erebus",
	    "Eros",
	    "Hypnos",
	    "Nesoi",
	    "Uranus",
	    "Gaia",
	    "Ourea",
	    "Phanes",
	    "Pontus",
	    "Tartarus",
	    "Thanatos",
	    "Hemera",
	    "Nyx",
	    "Nemesis"
	};
    }
}
