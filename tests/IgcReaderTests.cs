/*
 * Tests IgcReader.ParseIgc on a small hand-written log. The tests check header fields, fix
 * parsing, the declared task, ENL, fix interval and G-record joining. They also cover reading a
 * file written in Latin-1, the long date header form, and rejecting a log whose task has no
 * points.
 */
using System;
using System.IO;
using System.Text;
using IgcReadCore;
using IgcReadCore.Data;
using Xunit;

namespace Tests
{
    public class IgcReaderTests
    {
        /// <summary>
        /// The date argument replaces the HFDTE line. The log has four fixes 10 s apart, and the
        /// third fix carries ENL 950.
        /// </summary>
        static string[] Log(string date = "HFDTE150723")
        {
            return new[]
            {
                "AXCS001",
                date,
                "HFPLTPILOTINCHARGE:Kiss Péter",
                "HFGTYGLIDERTYPE:LS4",
                "HFGIDGLIDERID:HA-4321",
                "HFCIDCOMPETITIONID:K1",
                "I013638ENL",
                "C150723090000150723000102",
                "C0000000N00000000E",
                "C4730500N01905250EStart",
                "C4745000N01930000ETP1",
                "C4800000N01900000ETP2",
                "C4730500N01905250EFinish",
                "C0000000N00000000E",
                "B1000004730500N01905250EA0010000120010",
                "B1000104730600N01905300EA0020000220020",
                "B1000204730700N01905350EA0030000320950",
                "B1000304730800N01905400EA0040000420030",
                "GABCDEF",
                "G123456",
            };
        }

        [Fact]
        public void ParsesHeaderFixesTaskAndGRecord()
        {
            IgcFile igc = new IgcReader().ParseIgc(Log());

            // The manufacturer code is the three characters after "A" in the A record.
            Assert.Equal("XCS", igc.Info.LoggerManufacturerCode);
            Assert.Equal("Kiss Péter", igc.Info.PilotName);
            Assert.Equal("LS4", igc.Info.GliderType);
            Assert.Equal("HA-4321", igc.Info.GliderId);
            Assert.Equal(new DateTime(2023, 7, 15), igc.Info.DateOfFlight);
            Assert.Equal(new DateTime(2023, 7, 15, 9, 0, 0), igc.Info.UTCTimeOfDeclaration);
            Assert.Equal(4, igc.Fixes.Count);
            Assert.Equal(new DateTime(2023, 7, 15, 10, 0, 30), igc.Fixes[3].TimeUTC);
            Assert.Equal(3, igc.Fixes[3].Index);
            // 4730500N is 47° 30.500', so 47 + 30.5 / 60 = 47.50833…, which exact equality to
            // 47.508333 needs rounded to six decimals. 01905250E gives 19 + 5.25 / 60 = 19.0875.
            Assert.Equal(47.508333, igc.Fixes[0].Point.Latitude);
            Assert.Equal(19.0875, igc.Fixes[0].Point.Longitude);
            // The first altitude field is the pressure altitude ("00200" → 200), and the second is
            // the GNSS altitude that goes into Point.Altitude ("00320" → 320).
            Assert.Equal(200, igc.Fixes[1].PressureAltitude);
            Assert.Equal(320, igc.Fixes[2].Point.Altitude);
            Assert.True(igc.Info.ENLCapable);
            Assert.Equal(950, igc.Fixes[2].ENL);
            Assert.Equal("Start", igc.DeclaredTask.Start.Name);
            Assert.Equal(new[] { "TP1", "TP2" }, igc.DeclaredTask.Turnpoints.ConvertAll(tp => tp.Name));
            Assert.Equal(47.75, igc.DeclaredTask.Turnpoints[0].Point.Latitude);
            Assert.Equal(19.5, igc.DeclaredTask.Turnpoints[0].Point.Longitude);
            Assert.Equal("Finish", igc.DeclaredTask.Finish.Name);
            Assert.Equal(10, igc.Info.FixInterval);
            // G records are joined in file order.
            Assert.Equal("ABCDEF123456", igc.Info.GRecord);
        }

        [Fact]
        public void FixIntervalCountsTheWholeTrackWhenItNeverClimbs50m()
        {
            // Both altitude fields (characters 25–34) are set to 100 while ENL is kept, so the
            // track never climbs and the fix interval still comes out as 10.
            string[] ground = Array.ConvertAll(Log(), line => line.StartsWith("B") ? line.Substring(0, 25) + "0010000100" + line.Substring(35) : line);
            Assert.Equal(10, new IgcReader().ParseIgc(ground).Info.FixInterval);
        }

        [Fact]
        public void FileIsReadAsLatin1()
        {
            string path = Path.GetTempFileName();
            try
            {
                // Latin-1 stores the accented letter as one byte, so the name reads back the same
                // only if the file is decoded as Latin-1.
                File.WriteAllLines(path, Log(), Encoding.Latin1);
                Assert.Equal("Kiss Péter", new IgcReader().ParseIgc(path).Info.PilotName);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ReadsLongDateFormAndRejectsMissingDeclaration()
        {
            // In the long form, the six digits after the colon are read as ddMMyy; the test checks
            // only the resulting date.
            Assert.Equal(new DateTime(2024, 8, 1), new IgcReader().ParseIgc(Log("HFDTEDATE:010824,01")).Info.DateOfFlight);

            // This keeps the non-C lines and the declaration header (the line starting "C15"), but
            // drops every point line, so parsing throws.
            string[] noTask = Array.FindAll(Log(), line => !line.StartsWith("C") || line.StartsWith("C15"));
            Assert.Throws<ArgumentException>(() => new IgcReader().ParseIgc(noTask));
        }
    }
}
