// Stand-in for Yarn Spinner's core types (Yarn, Yarn.OptionSet): values, lines, options, programs parsed from a subset of the Yarn 1 script language.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Yarn
{
    public class Value
    {
        public enum Type { Number, String, Bool, Variable, Null }
        public static readonly Value NULL = new Value();
        readonly float number; readonly string text; readonly bool flag;

        public Value() { type = Type.Null; }
        public Value(float value) { type = Type.Number; number = value; }
        public Value(string value) { type = value == null ? Type.Null : Type.String; text = value; }
        public Value(bool value) { type = Type.Bool; flag = value; }

        public Type type { get; }
        public float AsNumber => type switch
        {
            Type.Number => number,
            Type.Bool => flag ? 1 : 0,
            Type.String => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : 0,
            _ => 0
        };
        public bool AsBool => type switch
        {
            Type.Number => number != 0 && !float.IsNaN(number),
            Type.Bool => flag,
            Type.String => text.Length > 0,
            _ => false
        };
        public string AsString => type switch
        {
            Type.Number => number.ToString(CultureInfo.InvariantCulture),
            Type.Bool => flag ? "true" : "false",
            Type.String => text,
            _ => "null"
        };

        public override bool Equals(object obj) => obj is Value v && v.type == type && (type == Type.Null || AsString == v.AsString);
        public override int GetHashCode() => HashCode.Combine(type, AsString);
        public override string ToString() => AsString;

        internal static Value Parse(string s) =>
            s == "true" ? new Value(true) : s == "false" ? new Value(false)
            : s.Length > 1 && s[0] == '"' && s[^1] == '"' ? new Value(s[1..^1])
            : float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? new Value(f) : new Value(s);
    }

    public struct Line
    {
        public string ID;
        public string[] Substitutions;
    }

    public class Node
    {
        public string Name;
        public List<string> Tags = new List<string>();
        internal readonly List<Step> Steps = new List<Step>();
    }

    // Kind: 'L' line (Id), 'C' command (Words), 'S' set (Var, Val), 'J' jump (Target), 'O' option (Id, Target).
    internal class Step { public char Kind; public string Id, Target, Var; public string[] Words; public Value Val; }

    public class Program
    {
        public Dictionary<string, Node> Nodes = new Dictionary<string, Node>();
        public Dictionary<string, string> Strings = new Dictionary<string, string>();

        public static Program Parse(string name, string source)
        {
            var prog = new Program();
            Node node = null;
            bool body = false;
            int place = 0;
            foreach (var raw in source.Split('\n'))
            {
                var l = raw.Trim();
                if (l.Length == 0 || l.StartsWith("//")) continue;
                if (!body)
                {
                    node ??= new Node();
                    int c = l.IndexOf(':');
                    if (l == "---")
                    {
                        if (node.Name == null) throw new FormatException($"{name}: a node has no title");
                        prog.Nodes[node.Name] = node;
                        body = true;
                        place = 0;
                    }
                    else if (c > 0 && l[..c].Trim() == "title") node.Name = l[(c + 1)..].Trim();
                    else if (c > 0 && l[..c].Trim() == "tags") node.Tags.AddRange(l[(c + 1)..].Split(' ', StringSplitOptions.RemoveEmptyEntries));
                    continue;
                }
                if (l == "===") { body = false; node = null; continue; }
                var step = new Step();
                if (l.StartsWith("<<") && l.EndsWith(">>"))
                {
                    var inner = l[2..^2].Trim();
                    var words = inner.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    int to = inner.IndexOf(" to ");
                    // Only <<set $x to ...>> becomes a set step. Every other <<...>>, including
                    // if, else and endif, becomes a command step, while Yarn Spinner treats those
                    // as flow control.
                    if (words.Length > 3 && words[0] == "set" && words[2] == "to")
                    {
                        // The text after " to " is taken as one literal. An expression such as $a
                        // + 1 is stored as that string, where Yarn Spinner would evaluate it.
                        step.Kind = 'S'; step.Var = words[1]; step.Val = Value.Parse(inner[(to + 4)..].Trim());
                    }
                    else { step.Kind = 'C'; step.Words = words; }
                }
                else
                {
                    int tag = l.IndexOf("#line:");
                    step.Id = tag < 0 ? $"{node.Name}-{place}" : l[(tag + 6)..].Split(' ')[0];
                    if (tag >= 0) l = l[..tag].TrimEnd();
                    place++;
                    int end = l.IndexOf("]]");
                    // Shortcut options written with -> don't match here and become plain lines.
                    // Yarn 1 presents them as choices.
                    if (l.StartsWith("[[") && end > 0)
                    {
                        var inside = l[2..end];
                        int bar = inside.IndexOf('|');
                        if (bar < 0) { step.Kind = 'J'; step.Target = inside.Trim(); step.Id = null; }
                        else { step.Kind = 'O'; step.Target = inside[(bar + 1)..].Trim(); prog.Strings[step.Id] = inside[..bar].Trim(); }
                    }
                    else { step.Kind = 'L'; prog.Strings[step.Id] = l; }
                }
                node.Steps.Add(step);
            }
            return prog;
        }
    }

    public class Dialogue
    {
        internal readonly Dictionary<string, Node> Nodes = new Dictionary<string, Node>();
        public IEnumerable<string> GetTagsForNode(string node) => Nodes.TryGetValue(node, out var n) ? n.Tags : null;
    }
}

namespace Yarn.OptionSet
{
    public class Option
    {
        public int ID;
        public Line Line;
        public string DestinationNode;
    }
}
