/*
 * Holds the day, book, and start and end chapter and verse of one passage.
 */
namespace Selsavia.Core.Models
{
    public class Passage
    {
        public string Day { get; set; }

        public string BookId { get; set; }

        public int StartChapter { get; set; }
        public int StartVerse { get; set; }

        public int EndChapter { get; set; }

        public int EndVerse { get; set; }

        /// <summary>
        /// Repeats BookId on both ends. For example, GEN with 1:1 to 2:3 gives GEN.1.1-GEN.2.3. A
        /// null BookId becomes empty text in the concatenation.
        /// </summary>
        public string PassageRefString { get { return BookId + @"." + StartChapter + @"." + StartVerse + @"-" + BookId + @"." + EndChapter + @"." + EndVerse; } }
    }
}
