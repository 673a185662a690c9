/*
 * A named declared point; the reader gives each one a fresh Guid.
 */
using System;

namespace IgcReadCore.Data
{
    public class Waypoint
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public GlobalPoint Point { get; set; }
    }
}
