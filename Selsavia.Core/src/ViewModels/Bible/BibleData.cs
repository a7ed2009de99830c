namespace Selsavia.Core.ViewModels.Bible
{
    /// <summary>
    /// A Bible version as the Bible API lists it under v1/bibles.
    /// </summary>
    public class Bible
    {
        public string Id { get; set; }
        public string DblId { get; set; }
        public string Abbreviation { get; set; }
        public string Name { get; set; }
        public string NameLocal { get; set; }
        public Language Language { get; set; }
    }

    /// <summary>
    /// Language of a Bible version; Id is the ISO 639-3 code and ScriptDirection is "RTL" or "LTR".
    /// </summary>
    public class Language
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string NameLocal { get; set; }
        public string ScriptDirection { get; set; }
    }

    /// <summary>
    /// A passage of one Bible version; Content is HTML.
    /// </summary>
    public class Verse
    {
        public string Id { get; set; }
        public string BibleId { get; set; }
        public string Reference { get; set; }
        public string Content { get; set; }
        public string Copyright { get; set; }
    }

    public class Book
    {
        public string Id { get; set; }
        public string BibleId { get; set; }
        public string Abbreviation { get; set; }
        public string Name { get; set; }
    }

    public class Chapter
    {
        public string Id { get; set; }
        public string BibleId { get; set; }
        public string BookId { get; set; }
        public string Number { get; set; }
        public string Reference { get; set; }
    }

    /// <summary>
    /// The API wraps every list in a "data" member.
    /// </summary>
    public class BibleLibrary
    {
        public Bible[] Data { get; set; }
    }

    public class BookCollection
    {
        public Book[] Data { get; set; }
    }

    public class ChapterCollection
    {
        public Chapter[] Data { get; set; }
    }
}
