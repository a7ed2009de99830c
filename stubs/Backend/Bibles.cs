// Stand-in for API.Bible (not the real service): v1/bibles and v1/bibles/{id}/passages/{ref} answered from the
// public-domain verses in bibles.json, passage content assembled as API.Bible-style HTML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace Backend
{
    public sealed class Bibles
    {
        private static readonly string[] Private = { "verses", "books", "youVersionId" };
        private readonly List<JsonObject> _bibles;

        public Bibles(string path)
        {
            _bibles = JsonNode.Parse(File.ReadAllText(path))["bibles"].AsArray().OfType<JsonObject>().ToList();
        }

        public JsonObject Library(string language)
        {
            // Only the language filter is applied; the other v1/bibles query filters that
            // API.Bible takes, such as abbreviation or name, have no counterpart here.
            var list = _bibles.Where(b => string.IsNullOrEmpty(language) || Store.Same(language, (string)b["language"]["id"])).Select(Summary);
            return new JsonObject { ["data"] = new JsonArray(list.ToArray()) };
        }

        public string YouVersionId(string dblId) => (string)_bibles.FirstOrDefault(b => Store.Same((string)b["dblId"], dblId))?["youVersionId"];

        // The passage's content, or null when the Bible or any verse of the range is not held.
        public JsonObject Passage(string bibleId, string passageRef, bool verseNumbers)
        {
            var bible = _bibles.FirstOrDefault(b => (string)b["id"] == bibleId);
            var ends = (passageRef ?? "").Split('-').Select(Parse).ToArray();
            if (bible == null || ends.Length > 2 || ends.Any(e => e == null))
            {
                return null;
            }
            var (book, c1, v1) = ends[0].Value;
            var (endBook, c2, v2) = ends[^1].Value;
            var held = bible["verses"].AsObject().Select(p => (Ref: Parse(p.Key).Value, Text: (string)p.Value))
                .Where(v => v.Ref.Book == book && (v.Ref.C, v.Ref.V).CompareTo((c1, v1)) >= 0 && (v.Ref.C, v.Ref.V).CompareTo((c2, v2)) <= 0)
                .OrderBy(v => v.Ref.C).ThenBy(v => v.Ref.V).ToList();
            var complete = endBook == book && held.Count > 0 && held[0].Ref == ends[0].Value && held[^1].Ref == ends[^1].Value
                && held.GroupBy(v => v.Ref.C).All(g => g.Last().Ref.V - g.First().Ref.V + 1 == g.Count());
            if (!complete)
            {
                return null;
            }
            var content = new StringBuilder();
            foreach (var chapter in held.GroupBy(v => v.Ref.C))
            {
                content.Append("<p class=\"p\">");
                // Verse numbers are the only content option; API.Bible's others, such as titles,
                // notes or a text or JSON content type, have no parameter here, so the content is
                // always this HTML.
                content.AppendJoin(" ", chapter.Select(v => (verseNumbers ? $"<span data-number=\"{v.Ref.V}\" data-sid=\"{book} {v.Ref.C}:{v.Ref.V}\" class=\"v\">{v.Ref.V}</span>" : "") + v.Text));
                content.Append("</p>");
            }
            var bookName = (string)bible["books"]?[book] ?? book;
            var reference = $"{bookName} {c1}:{v1}" + (c1 != c2 ? $"-{c2}:{v2}" : v1 != v2 ? $"-{v2}" : "");
            var id = passageRef.Contains('-') ? passageRef : passageRef + "-" + passageRef;
            return new JsonObject
            {
                ["data"] = new JsonObject
                {
                    ["id"] = id,
                    ["orgId"] = id,
                    ["bibleId"] = bibleId,
                    ["bookId"] = book,
                    ["chapterIds"] = new JsonArray(held.Select(v => v.Ref.C).Distinct().Select(c => (JsonNode)$"{book}.{c}").ToArray()),
                    ["reference"] = reference,
                    ["content"] = content.ToString(),
                    ["verseCount"] = held.Count,
                    ["copyright"] = (string)bible["copyright"]
                }
            };
        }

        public bool Holds(string bibleId) => _bibles.Any(b => (string)b["id"] == bibleId);

        private static JsonNode Summary(JsonObject bible)
        {
            var summary = bible.DeepClone().AsObject();
            foreach (var name in Private)
            {
                summary.Remove(name);
            }
            return summary;
        }

        private static (string Book, int C, int V)? Parse(string verse)
        {
            var parts = verse.Split('.');
            return parts.Length == 3 && int.TryParse(parts[1], out var c) && int.TryParse(parts[2], out var v) ? (parts[0], c, v) : null;
        }
    }
}
