/*
 * Table row recording one user's like on one video, with a Removed flag kept on the row.
 */
using Selsavia.Core.Interfaces;

namespace Selsavia.Core.Models
{
    public class Like : TableData
    {
        public string UserId { get; set; }
        public string VideoId { get; set; }
        public bool Removed { get; set; }
    }
}
