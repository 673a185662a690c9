/*
 * Collects a flight's header data: the date, the glider and logger fields, the declaration time,
 * the fix interval, ENL capability and the joined G record text.
 */
using System;

namespace IgcReadCore.Data
{
    public class IgcInfo
    {
        public DateTime DateOfFlight { get; set; }
        public string PilotName { get; set; }

        public string GliderType { get; set; }
        public string GliderId { get; set; }
        public string GliderCompId { get; set; }
        public string CompClass { get; set; }
        public string GpsDatum { get; set; }
        public string GpsType { get; set; }
        public string LoggerManufacturerCode { get; set; }
        public string LoggerType { get; set; }
        public string LoggerFirmwareVersion { get; set; }
        public string LoggerHardwareVersion { get; set; }
        public string LoggerPressureSensor { get; set; }

        public DateTime UTCTimeOfDeclaration { get; set; }
        /// <summary>
        /// The most common gap between fixes, in whole seconds.
        /// </summary>
        public int FixInterval { get; set; }

        public bool ENLCapable { get; set; }

        public DateTime LocalTimeOfDeclaration
        {
            get
            {
                // The UTC declaration time plus a fixed two hours, the same offset that
                // IgcFix.TimeLT uses.
                return UTCTimeOfDeclaration.AddHours(2);
            }
        }

        /// <summary>
        /// All G lines in file order with their leading G removed, joined with no separator.
        /// </summary>
        public string GRecord { get; set; }
    }
}
