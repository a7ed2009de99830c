/*
 * Holds one verse together with its passage id and status as plain settable properties, with no
 * behaviour.
 */
using Selsavia.Core.ViewModels.Bible;

namespace Selsavia.Core.Repositories
{
    public class Reading
    {
        public Reading()
        {
        }

        public VerseStatus Status { get; set; }
        public string PassageId { get; set; }
        public Verse Verse { get; set; } 

    }
}
