// Stand-in for the app's servers: reads the GraphQL query text that the app's ContentService posts to the content
// server (fields, aliases, nested selections, inline fragments, arguments) and picks the asked-for fields out of the
// sample content. It is not a full GraphQL implementation; only "first" is honoured among arguments.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ApiServer;

public sealed record GraphQLField(string Alias, string Name, Dictionary<string, string> Args, List<GraphQLField> Selection)
{
    public string Key => Alias ?? Name;
}

public static class GraphQL
{
    static readonly Regex Token = new(@"\s+|,|#[^\n]*|(?<t>\.\.\.|[{}()\[\]:!$=@]|""(?:\\.|[^""\\])*""|-?\d+(?:\.\d+)?(?:[eE][+-]?\d+)?|[_A-Za-z][_0-9A-Za-z]*)|(?<bad>.)");

    /// <summary>The top-level selection of a query document. Throws FormatException on text it cannot read.</summary>
    public static List<GraphQLField> Parse(string text)
    {
        var tokens = new List<string>();
        foreach (Match m in Token.Matches(text ?? ""))
        {
            if (m.Groups["bad"].Success) throw new FormatException($"Unexpected character '{m.Value}'");
            if (m.Groups["t"].Success) tokens.Add(m.Groups["t"].Value);
        }
        var p = 0;
        string Peek() => p < tokens.Count ? tokens[p] : throw new FormatException("Unexpected end of query");
        void Expect(string t) { if (Peek() != t) throw new FormatException($"Expected '{t}' but found '{tokens[p]}'"); p++; }
        string Name() { var t = Peek(); if (!char.IsLetter(t[0]) && t[0] != '_') throw new FormatException($"Expected a name but found '{t}'"); p++; return t; }
        void SkipBalanced()
        {
            var depth = 0;
            do
            {
                var t = Peek(); p++;
                if (t is "{" or "[" or "(") depth++;
                else if (t is "}" or "]" or ")") depth--;
            } while (depth > 0);
        }
        List<GraphQLField> SelectionSet()
        {
            Expect("{");
            var fields = new List<GraphQLField>();
            while (Peek() != "}")
            {
                if (Peek() == "...")
                {
                    p++;
                    if (Peek() == "on") { p++; Name(); }
                    else if (Peek() != "{") throw new FormatException("Named fragments are not supported");
                    fields.AddRange(SelectionSet());
                    continue;
                }
                string alias = null, name = Name();
                if (p < tokens.Count && tokens[p] == ":") { p++; alias = name; name = Name(); }
                var args = new Dictionary<string, string>();
                if (p < tokens.Count && tokens[p] == "(")
                {
                    p++;
                    while (Peek() != ")")
                    {
                        var key = Name();
                        Expect(":");
                        if (Peek() is "{" or "[") { SkipBalanced(); args[key] = null; }
                        else { args[key] = Peek().Trim('"'); p++; }
                    }
                    p++;
                }
                var selection = p < tokens.Count && tokens[p] == "{" ? SelectionSet() : null;
                fields.Add(new GraphQLField(alias, name, args, selection));
            }
            p++;
            return fields;
        }

        if (Peek() is "query" or "mutation" or "subscription")
        {
            if (tokens[p] != "query") throw new FormatException("Only queries are supported");
            p++;
            if (Peek() != "{" && Peek() != "(") Name();
            if (Peek() == "(") SkipBalanced();
        }
        var result = SelectionSet();
        if (p != tokens.Count) throw new FormatException($"Unexpected '{tokens[p]}' after the query");
        return result;
    }

    /// <summary>The part of value that the field asks for: objects keep only the selected fields (named by alias), lists are
    /// projected item by item and cut to "first" items when that argument is given.</summary>
    public static JsonNode Project(JsonNode value, GraphQLField field)
    {
        if (value is JsonArray list)
        {
            IEnumerable<JsonNode> items = list;
            if (field.Args.TryGetValue("first", out var first) && int.TryParse(first, out var n)) items = items.Take(n);
            return new JsonArray(items.Select(item => Project(item, field)).ToArray());
        }
        if (field.Selection == null || value is not JsonObject obj)
            return value?.DeepClone();
        var result = new JsonObject();
        foreach (var child in field.Selection)
            result[child.Key] = Project(obj[child.Name], child);
        return result;
    }
}
