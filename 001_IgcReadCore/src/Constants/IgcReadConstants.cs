/*
 * Holds the record prefixes and header labels that IgcReader matches, plus some response and
 * header strings. The reader picks a record type by testing the start of each line against the
 * one- or two-letter prefixes. It picks an HF field by comparing the first five characters of the
 * text before the colon against the five-character labels.
 */
namespace IgcReadCore.Constants
{
    public class IgcReadConstants
    {
        public const string FirstLinePrefix = "A";
        public const string BasicInfoPrefix = "HF";
        public const string FixPrefix = "B";
        public const string DeclarationPrefix = "C";
        public const string ExtensionPrefix = "I";
        public const string ValidationPrefix = "G";
        /// <summary>
        /// HFDTE is also the start of HFDTEDATE, so the reader tests this label first and then
        /// looks for DateNew to choose the offsets of the date digits.
        /// </summary>
        public const string Date = "HFDTE";
        public const string DateNew = "HFDTEDATE";
        public const string PilotName = "HFPLT";
        public const string GliderType = "HFGTY";
        public const string GliderId = "HFGID";
        public const string GliderCompId = "HFCID";
        public const string CompClass = "HFCCL";
        public const string GpsDatum = "HFDTM";
        public const string GpsType = "HFGPS";
        public const string LoggerType = "HFFTY";
        public const string LoggerFirmwareVersion = "HFRFW";
        public const string LoggerHardwareVersion = "HFRHW";
        public const string LoggerPressureSensor = "HFPRS";
        //IGC Validation responses
        public const string IgcValidationResponsePASSED = "PASSED";
        public const string IgcValidationResponseFAILED = "FAILED";
        public const string IgcValidationResponseERROR = "ERROR";


        /// <summary>
        /// TaskerCore's IgcWriter writes the evaluated task with these values.
        /// </summary>
        public const string LCU = "LCU::";
        public const string LSEEYOU = "LSEEYOU";
        //see you "header" from https://github.com/LX-Navigation/LX-IGC-Code-Reference/blob/master/IGC_Header.md
        public const string SeeYouPilot = "HPPLTPILOT:";
        public const string SeeYouGliderType = "HPGTYGLIDERTYPE:";
        public const string SeeYouGliderId = "HPGIDGLIDERID:";
        public const string SeeYouCompClass = "HPCCLCOMPETITIONCLASS:";
        public const string SeeYouCompId = "HPCIDCOMPETITIONID:";
    }
}
