/*
 * A Like row that also carries a verse id.
 */
namespace Selsavia.Core.Models
{
    public class LikeDetail : Like
    {
        public string VerseId { get; set; }
    }
}
