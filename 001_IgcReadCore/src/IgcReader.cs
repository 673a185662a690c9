using IgcReadCore.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace IgcReadCore
{
    public class IgcReader : IIgcReader
    {
        /// <summary>
        /// The result being built by the current parse; every helper writes into it.
        /// </summary>
        IgcFile toBeReturned;
        int? enlFromIndex;
        int? mopFromIndex;
        /// <summary>
        /// Index for the next fix; it counts B lines from 0 in file order.
        /// </summary>
        int fixIndex;
        public IgcFile ParseIgc(string[] igcLines)
        {
            // Reset all per-parse state so that a reused reader does not carry ENL columns or
            // fixes over from an earlier file.
            toBeReturned = new IgcFile();
            enlFromIndex = null;
            mopFromIndex = null;
            fixIndex = 0;
            List<string> declarationLines = new List<string>();

            foreach (string line in igcLines)
            {
                // Tested apart from the else-if chain; an A line matches none of the later
                // prefixes, so it is read only here.
                if (line.StartsWith(Constants.IgcReadConstants.FirstLinePrefix))
                    ParseFirstLine(line);

                // Only one branch runs for each line; H lines that do not start with HF, such as
                // HP lines, match nothing and are skipped.
                if (line.StartsWith(Constants.IgcReadConstants.BasicInfoPrefix))
                    ParseBasicData(line);

                else if (line.StartsWith(Constants.IgcReadConstants.DeclarationPrefix))
                    declarationLines.Add(line);

                else if (line.StartsWith(Constants.IgcReadConstants.FixPrefix))
                    ParseLog(line);

                else if (line.StartsWith(Constants.IgcReadConstants.ExtensionPrefix))
                    ParseIRecord(line);

                else if (line.StartsWith(Constants.IgcReadConstants.ValidationPrefix))
                    ParseGRecord(line);
            }
            // Must run after every B line is read; with no fixes, First() inside it throws
            // InvalidOperationException.
            GetFixInterval();
            // Runs last; fewer than five C lines makes it throw ArgumentException, so such a file
            // yields no IgcFile.
            ParseDeclaredTask(declarationLines);
            return toBeReturned;
        }

        public IgcFile ParseIgc(string filePath)
        {
            // ISO-8859-1 maps each byte to one character; the using block keeps the file open
            // until parsing ends and closes it even when parsing throws.
            using (StreamReader sr = new StreamReader(filePath, Encoding.GetEncoding("iso-8859-1")))
            {
                string currentLine;

                List<string> linesOfFile = new List<string>();
                while ((currentLine = sr.ReadLine()) != null)
                {
                    linesOfFile.Add(currentLine);
                }
                return ParseIgc(linesOfFile.ToArray());
            }
        }
        /// <summary>
        /// Takes the three characters after A as the manufacturer code; an A line shorter than four
        /// characters makes Substring throw.
        /// </summary>
        private void ParseFirstLine(string line)
        {
            toBeReturned.Info.LoggerManufacturerCode = line.Substring(1, 3);
        }
        /// <summary>
        /// HFDTE goes to its own parser because its date may follow the label with no colon. Every
        /// other HF line needs a colon. Its label is the first five characters and its value is the
        /// text between the first and second colon, so a value that itself contains a colon is cut
        /// short.
        /// </summary>
        private void ParseBasicData(string line)
        {
            if (line.StartsWith(Constants.IgcReadConstants.Date))
            {
                ParseDate(line);
                return;
            }
            if (!line.Contains(':'))
                return;

            string[] splittedLine = line.Split(':');
            // For example, "HFCIDCOMPETITIONID:XY" gives the label HFCID and the value XY; a label
            // part shorter than five characters makes Substring throw.
            string label = splittedLine[0].Substring(0, 5);
            string value = splittedLine[1];


            // Labels not listed here are ignored, and a repeated label overwrites the earlier
            // value.
            switch (label)
            {
                case Constants.IgcReadConstants.GliderCompId:
                    toBeReturned.Info.GliderCompId = value;
                    break;
                case Constants.IgcReadConstants.GliderId:
                    toBeReturned.Info.GliderId = value;
                    break;
                case Constants.IgcReadConstants.GliderType:
                    toBeReturned.Info.GliderType = value;
                    break;
                case Constants.IgcReadConstants.GpsDatum:
                    toBeReturned.Info.GpsDatum = value;
                    break;
                case Constants.IgcReadConstants.GpsType:
                    toBeReturned.Info.GpsType = value;
                    break;
                case Constants.IgcReadConstants.LoggerFirmwareVersion:
                    toBeReturned.Info.LoggerFirmwareVersion = value;
                    break;
                case Constants.IgcReadConstants.LoggerHardwareVersion:
                    toBeReturned.Info.LoggerHardwareVersion = value;
                    break;
                case Constants.IgcReadConstants.LoggerPressureSensor:
                    toBeReturned.Info.LoggerPressureSensor = value;
                    break;
                case Constants.IgcReadConstants.LoggerType:
                    toBeReturned.Info.LoggerType = value;
                    break;
                case Constants.IgcReadConstants.PilotName:
                    toBeReturned.Info.PilotName = value;
                    break;
                case Constants.IgcReadConstants.CompClass:
                    toBeReturned.Info.CompClass = value;
                    break;
            }  
        }
        /// <summary>
        /// Reads the declaration time from the first C line and the start, turnpoints and finish
        /// from the lines between the second and the last one. Each point line has a fixed
        /// 17-character latitude and longitude block followed by the name.
        /// </summary>
        private void ParseDeclaredTask(List<string> lines)
        {
            // Five lines are the least that leave a start and a finish once the first two lines
            // and the last one are dropped.
            if (lines.Count < 5)
                throw new ArgumentException("Nincs elegendő számú C rekord a fájlban. Valószínűleg nem volt start/finish deklarálva, így nem tölthető fel! Enélkül az igc nem nyitható meg! \r\n\r\nHa szerinted mégis volt érvényes deklaráció, akkor valószínűleg hiba történt.");
            // Strip the leading C so that every offset below counts from the first data character.
            lines = lines.Select(line => line.Remove(0, 1)).ToList();
            // The first line holds the day, month and two-digit year (with 20 prefixed) in digits
            // 0 to 5, then the hour, minute and second in digits 6 to 11.
            int dd = Convert.ToInt32(lines.First().Substring(0, 2));
            int mm = Convert.ToInt32(lines.First().Substring(2, 2));
            int yy = Convert.ToInt32("20" +lines.First().Substring(4, 2));
            int hh = Convert.ToInt32(lines.First().Substring(6, 2));
            int minutes = Convert.ToInt32(lines.First().Substring(8, 2));
            int ss = Convert.ToInt32(lines.First().Substring(10, 2));
            // A zero day or month cannot form a DateTime, so a fixed time is stored instead of
            // throwing.
            if (dd == 0 || mm == 0)
                toBeReturned.Info.UTCTimeOfDeclaration = new DateTime(1999, 12, 29, 22, 0, 0);
            else
                toBeReturned.Info.UTCTimeOfDeclaration = new DateTime(yy,mm,dd,hh,minutes,ss);
            // With exactly five lines this leaves two items, a start and a finish; with seven
            // lines it leaves four items.
            IEnumerable<string> turnpointStrings = lines.Skip(2).Take(lines.Count - 3);

            string startString = turnpointStrings.First();
            string finishString = turnpointStrings.Last();

            List<string> turnpointsStrings = null;
            // With four items, skipping the first and taking Count - 2 leaves the middle two as
            // turnpoints; with only two items the list stays null and no turnpoints are added.
            if (turnpointStrings.Count() > 2)
                turnpointsStrings = turnpointStrings.Skip(1).Take(turnpointStrings.Count() - 2).ToList();

            // Characters 0 to 7 form the latitude, characters 8 to 16 the longitude and the rest
            // the name. A line of exactly 17 characters gives an empty name, and a shorter line
            // throws. Altitude stays 0.
            Waypoint start = new Waypoint()
            {
                Id = Guid.NewGuid(),
                Name = startString.Substring(17),
                Point = new GlobalPoint(ConvertLatitude(startString.Substring(0, 8)), ConvertLongitude(startString.Substring(8, 9)))
            };

            toBeReturned.DeclaredTask.Start = start;

            Waypoint finish = new Waypoint()
            {
                Id = Guid.NewGuid(),
                Name = finishString.Substring(17),
                Point = new GlobalPoint(ConvertLatitude(finishString.Substring(0, 8)), ConvertLongitude(finishString.Substring(8, 9)))
            };

            toBeReturned.DeclaredTask.Finish = finish;

            if (turnpointsStrings != null)
            {
                foreach (string tp in turnpointsStrings)
                {
                    Waypoint wp = new Waypoint()
                    {
                        Id = Guid.NewGuid(),
                        Name = tp.Substring(17),
                        Point = new GlobalPoint(ConvertLatitude(tp.Substring(0, 8)), ConvertLongitude(tp.Substring(8, 9)))

                    };
                    toBeReturned.DeclaredTask.Turnpoints.Add(wp);
                }
            }
        }
        /// <summary>
        /// After the B is removed, the layout is HHMMSS, an 8-character latitude, a 9-character
        /// longitude, a character at index 23 that is not read, then a 5-digit pressure altitude
        /// and a 5-digit GPS altitude.
        /// </summary>
        private void ParseLog(string line)
        {
            line = line.Remove(0, 1);
            IgcFix toAdd = new IgcFix();

            // The date comes from DateOfFlight, so a B line read before HFDTE gets the default
            // DateTime date. Every fix keeps the header date, even after UTC midnight.
            toAdd.TimeUTC = new DateTime(toBeReturned.Info.DateOfFlight.Year, toBeReturned.Info.DateOfFlight.Month, toBeReturned.Info.DateOfFlight.Day,
            Convert.ToInt32(line.Substring(0, 2)), Convert.ToInt32(line.Substring(2, 2)), Convert.ToInt32(line.Substring(4, 2)));
            string latitudeString = line.Substring(6, 8);
            string longitudeString = line.Substring(14, 9);
            // Convert.ToInt32 accepts a leading minus sign, so a value such as -0012 parses as
            // -12.
            toAdd.PressureAltitude = Convert.ToInt32(line.Substring(24, 5));
            int gpsAltitude = Convert.ToInt32(line.Substring(29, 5));

            toAdd.Point = new GlobalPoint(ConvertLatitude(latitudeString), ConvertLongitude(longitudeString), gpsAltitude);

            if (toBeReturned.Info.ENLCapable)
            {
                int enlValueFromENL = 0;
                int enlValueFromMOP = 0;
                if (enlFromIndex.HasValue)
                    enlValueFromENL = Convert.ToInt32(line.Substring(enlFromIndex.Value-1-1, 3));
                if(mopFromIndex.HasValue)
                    enlValueFromMOP = Convert.ToInt32(line.Substring(mopFromIndex.Value-1-1, 3));
                // When both codes are present, the larger reading is kept; an absent one counts as
                // 0.
                toAdd.ENL = Math.Max(enlValueFromENL, enlValueFromMOP);
            }
            toAdd.Index = fixIndex;
            toBeReturned.Fixes.Add(toAdd);
            fixIndex++;
        }
        /// <summary>
        /// The first append starts from a null GRecord, which string concatenation treats as empty.
        /// </summary>
        private void ParseGRecord(string line)
        {
            line = line.Remove(0, 1);
            toBeReturned.Info.GRecord += line;
        }

        /// <summary>
        /// Looks for the three-letter codes ENL and MOP anywhere in the line and reads the four
        /// digits before each as start and end columns, keeping only the start. For example,
        /// 3638ENL sets enlFromIndex to 36. If a code sits within the first four characters,
        /// Substring throws.
        /// </summary>
        private void ParseIRecord(string line)
        {
            int enlPosition = line.IndexOf("ENL");
            int mopPosition = line.IndexOf("MOP");
            if (enlPosition < 0 && mopPosition < 0)
            {
                toBeReturned.Info.ENLCapable = false;
                return;
            }
            toBeReturned.Info.ENLCapable = true;
            if(enlPosition >= 0)
            {
                string enlRecord = line.Substring(enlPosition - 4, 4);
                enlFromIndex = Convert.ToInt32(enlRecord.Substring(0,2));
            }
            if (mopPosition >= 0)
            {
                string mopRecord = line.Substring(mopPosition - 4, 4);
                mopFromIndex = Convert.ToInt32(mopRecord.Substring(0, 2));
            }
        }
        /// <summary>
        /// Finds the most common whole-second gap between consecutive fixes. It starts from the
        /// first fix that is at least 50 m above the first fix's GPS altitude, so the time before
        /// that climb does not count.
        /// </summary>
        private void GetFixInterval()
        {
            var firstFix = toBeReturned.Fixes.First();
            var i = 0;
            foreach (var fix in toBeReturned.Fixes)
            {
                if (fix.Point.Altitude >= firstFix.Point.Altitude + 50)
                    break;
                i++;
            }
            // If no fix climbs 50 m, the whole track is counted.
            var toProcess = toBeReturned.Fixes.Skip(i < toBeReturned.Fixes.Count ? i : 0);
            var lastFixTime = toProcess.First().TimeUTC;
            var valuesByInterval = new Dictionary<int, int>();
            foreach (var fix in toProcess)
            {
                // Whole seconds of the gap, so a 75 s gap counts as 75. The first fix always adds
                // one 0.
                var interval = (int)(fix.TimeUTC - lastFixTime).TotalSeconds;
                if (valuesByInterval.ContainsKey(interval))
                    valuesByInterval[interval]++;
                else
                    valuesByInterval.Add(interval, 1);
                lastFixTime = fix.TimeUTC;
            }
            // Sorting by count ascending and taking Last picks the most frequent gap. For example,
            // gaps 0, 1, 1, 1 and 2 give counts 0:1, 1:3 and 2:1, so FixInterval is 1. A single
            // processed fix gives only the gap 0.
            toBeReturned.Info.FixInterval = valuesByInterval.OrderBy(kvp => kvp.Value).Last().Key;

        }
        /// <summary>
        /// Reads DDMMYY either right after HFDTE or, in the HFDTEDATE: form, from offset 10, just
        /// past the colon; the two-digit year gets 20 prefixed.
        /// </summary>
        private void ParseDate(string line)
        {
            if (!line.StartsWith(Constants.IgcReadConstants.Date))
                throw new ArgumentException("Csak az IgcHFDTE-vel kezdődő sorát lehet dátummá alakítani!");
            string dd, mm, yy;
            // Contains rather than StartsWith, so the longer label is matched wherever it appears
            // in the line.
            if (line.Contains(Constants.IgcReadConstants.DateNew))
            {
                dd = line.Substring(10, 2);
                mm = line.Substring(12, 2);
                yy = line.Substring(14, 2);
            }
            else
            {
                dd = line.Substring(5, 2);
                mm = line.Substring(7, 2);
                yy = line.Substring(9, 2);
            }
            toBeReturned.Info.DateOfFlight = new DateTime(Convert.ToInt32("20" + yy), Convert.ToInt32(mm), Convert.ToInt32(dd));
        }
        /// <summary>
        /// ffmmmmmN/Sddmmmmm // decimálissal
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        private double ConvertLatitude(string source)
        {

            string degreesString = source.Substring(0, 2);
            string minutesString = source.Substring(2, 5);
            minutesString = minutesString.Substring(0, 2) + "." + minutesString.Substring(2, 3);

            string northSouth = source.Substring(7, 1);

            double result = double.Parse(degreesString, CultureInfo.InvariantCulture) + double.Parse(minutesString, CultureInfo.InvariantCulture) / 60.0;
            // Any letter other than S is taken as north.
            if (northSouth == "S")
                result = -result;

            return Math.Round(result, 6);

        }

        /// <summary>
        /// Same scheme with three degree digits, DDDMMmmmE. For example, 01905250E gives 19 + 5.250
        /// / 60 = 19.0875, and any letter other than W is taken as east.
        /// </summary>
        private double ConvertLongitude(string source)
        {

            string degreesString = source.Substring(0, 3);
            string minutesString = source.Substring(3, 5);
            minutesString = minutesString.Substring(0, 2) + "." + minutesString.Substring(2, 3);
            string eastWest = source.Substring(8, 1);

            double result = double.Parse(degreesString, CultureInfo.InvariantCulture) + double.Parse(minutesString, CultureInfo.InvariantCulture) / 60.0;
            if (eastWest == "W")
                result = -result;

            return Math.Round(result, 6);
        }
    }
}
