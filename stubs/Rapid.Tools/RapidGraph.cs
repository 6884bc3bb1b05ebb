// Stand-in for an unknown debug-graph tool (Rapid.Tools.Graph): keeps the last value logged under
// each name; nothing is plotted.
using System.Collections.Generic;

namespace Rapid.Tools
{
    public static class Graph
    {
        public static readonly Dictionary<string, float> Values = new Dictionary<string, float>();

        public static void Log(string name, float value)
        {
            Values[name] = value;
        }
    }
}
