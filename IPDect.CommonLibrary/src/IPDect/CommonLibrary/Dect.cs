using System.Diagnostics;

namespace IPDect.CommonLibrary
{
    /// <summary>
    /// DECT system values: regions, frequencies, PBX types and the numbered parameters of the
    /// parameter list (ds.txt) with their default values.
    /// </summary>
    public class Dect
    {
        /// <summary>Number of entries in the parameter list.</summary>
        public const int ParamListSize = 99;

        /// <summary>Default value of each parameter; int.MinValue where none is known.</summary>
        private int[] defaultValues = new int[ParamListSize];

        public Dect()
        {
            InitializeParamListDefaultValues();
        }

        /// <summary>
        /// DECT regions; stored by name (settings.xml).
        /// </summary>
        public enum Areas
        {
            Unknown,
            NotConfigured,
            Undefined,
            Europe,
            Norway,
            NorthAmerica,
            International,
            DualBand,
            SelectiveCountry,
            Special,
            Lab
        }

        /// <summary>
        /// DECT frequency bands, as the frequency parameter holds them (the web application's
        /// Global.Frequencies has the same values).
        /// </summary>
        public enum Frequencies
        {
            NotDefined = -1,
            Europe = 0,
            Usa = 3,
            DualMode = 4
        }

        /// <summary>
        /// Parameter numbers of the parameter list. PbxType (51) and Frequency (55) are the
        /// numbers the protocol layer reads them under; the others are numbered in this order.
        /// </summary>
        public enum ParamList
        {
            DectPwrRestrict = 22,
            DummyBearer,
            DummyNeighborQual,
            RadioFPmaxResetTime,
            FreqCorrectSpeed,
            DectHandoverMode,
            CountryIndex,
            FreqTableIndex,
            DectCarrier1,
            DectCarrier2,
            SignalPPM,
            InitFarID,
            DectPagingRepitions,
            DectTrafficPwr,
            DectCrystalCorrect,
            DectARCsearch,
            DectEncryptHb,
            DectSearchMode,
            RadioPower,
            AudioSettings5to7,
            DectAutomatic,
            DectColdBoot,
            StatusLED,
            DectPropDelayHigh,
            SpecialSettings,
            DectSyncMode,
            DectPagingType,
            DectErrorPrecision,
            PbxType = 51,
            Frequency = 55,
            MyPari1 = 58,
            MyPari2,
            MyPari3,
            MyPari4,
            RadioPSCNFrequencies
        }

        /// <summary>
        /// Selective countries; stored by name (settings.xml). The list of countries is not
        /// part of these sources.
        /// </summary>
        public enum SelectiveCountries
        {
            NotConfigured
        }

        /// <summary>
        /// PBX types by make, numbered as the General.Pbx* types they are; the first three are
        /// H.323 PBXs, the others SIP PBXs (General.IsSipPbx).
        /// </summary>
        public static class Pbx
        {
            public const int EricssonMD110 = General.PbxIs3000;
            public const int SiemensHicom = General.PbxSv7000;
            public const int GenericH323 = General.PbxH323;
            public const int GenericSIP = General.PbxSip;
            public const int CosminePABXGenericSipSu = General.PbxIpc500;
            public const int GenericSipSu = General.PbxIpc100;
            public const int ShoreTel = General.PbxSv8100;
        }

        [DebuggerStepThrough]
        public int GetDefaultValue(ParamList index)
        {
            return defaultValues[(int)index];
        }

        /// <summary>
        /// Frequency 255 means "not set"; the audio settings are a bit field that starts empty.
        /// </summary>
        public void InitializeParamListDefaultValues()
        {
            for (int i = 0; i < ParamListSize; i++)
            {
                defaultValues[i] = int.MinValue;
            }

            defaultValues[(int)ParamList.Frequency] = 255;
            defaultValues[(int)ParamList.AudioSettings5to7] = 0;
        }

        [DebuggerStepThrough]
        public void SetDefaultValue(ParamList index, int value)
        {
            defaultValues[(int)index] = value;
        }
    }
}
