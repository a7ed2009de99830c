/*
 * Table row that reports one video by id with an integer reason code.
 */
using Selsavia.Core.Interfaces;

namespace Selsavia.Core.Models
{
    public class Report : TableData
    {
        public string VideoId { get; set; }
        public int ReasonCode { get; set; }

        public Report()
        {
        }
    }
}
