using System;
using Selsavia.Core.Interfaces;

namespace Selsavia.Droid.Services
{
    /// <summary>
    /// The app's managed heap: the most it may grow to, its current size and the part of it not in use.
    /// </summary>
    public class MemoryService : IMemoryService
    {
        public MemoryInfo GetInfo()
        {
            var gc = GC.GetGCMemoryInfo();
            var used = GC.GetTotalMemory(false);
            var total = Math.Max(gc.TotalCommittedBytes, used);
            return new MemoryInfo
            {
                MaxMemory = gc.TotalAvailableMemoryBytes,
                TotalMemory = total,
                FreeMemory = total - used,
            };
        }
    }
}
