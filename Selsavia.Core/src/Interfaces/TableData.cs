/*
 * Abstract base carrying the id, timestamps and version bytes that ICloudService requires of every
 * table row type.
 */
using System;

namespace Selsavia.Core.Interfaces
{
    public abstract class TableData
    {
        public string Id { get; set; }
        public DateTimeOffset? UpdatedAt { get; set; }
        public DateTimeOffset? CreatedAt { get; set; }
        public byte[] Version { get; set; }
    }
}
