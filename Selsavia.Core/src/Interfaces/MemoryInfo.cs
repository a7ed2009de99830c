/*
 * Holds three memory readings and derives used memory and two usage ratios from them.
 */
namespace Selsavia.Core.Interfaces
{
    public class MemoryInfo
    {
        public long MaxMemory { get; set; }
        public long TotalMemory { get; set; }
        public long FreeMemory { get; set; }

        public long UsedMemory
        {
            get { return TotalMemory - FreeMemory; }
        }

        /// <summary>
        /// Divides used by total. For example, a total of 200 and free of 50 give used 150 and a
        /// ratio of 0.75. A zero total yields NaN or infinity instead of throwing an exception.
        /// </summary>
        public double HeapUsage()
        {
            return (double)UsedMemory / (double)TotalMemory;
        }

        public double Usage()
        {
            return (double)UsedMemory / (double)MaxMemory;
        }
    }
}
