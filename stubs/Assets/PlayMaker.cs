// Stand-in for the PlayMaker visual scripting asset: global FSM variables.
using System.Collections.Generic;

namespace HutongGames.PlayMaker
{
    public class FsmBool
    {
        public string Name { get; private set; }
        public bool Value { get; set; }
        public FsmBool(string name) { Name = name; }
    }

    public class FsmVariables
    {
        public static FsmVariables GlobalVariables { get; } = new FsmVariables();

        readonly Dictionary<string, FsmBool> bools = new Dictionary<string, FsmBool>();

        /// <summary>The named bool, made on first use, so every caller shares its value.</summary>
        public FsmBool FindFsmBool(string name)
        {
            if (!bools.TryGetValue(name, out var b)) bools[name] = b = new FsmBool(name);
            return b;
        }
    }
}
