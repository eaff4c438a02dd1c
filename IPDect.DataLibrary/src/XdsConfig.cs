/*
 * Holds the settings of a DECT configuration file's [XDS] section and writes them out as KEY=value
 * lines. Initialize sets defaults, taking three of them from the Xds part of a Defaults object.
 * The private writers compare each value with its default and emit a key only when it differs, so
 * an untouched setting produces no line. The two WriteSection overloads pick different key groups.
 * One writes handset sharing, the three party digit, the conference keys and extra raw lines, and
 * can leave out the header; the other always writes a header and writes the PBX related keys in
 * place of the conference keys. Clone, CompareTo and CalculateHashCode each walk the same set of
 * fields.
 */
namespace IPDect.DataLibrary {
    using IPDect.CommonLibrary;
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// A class for maintaining global DECT settings.
    /// </summary>
    public class XdsConfig : FileHelper, IComparable<XdsConfig>, ICloneable {
        #region Constants


        /// <summary>
        /// The section [XDS].
        /// </summary>
        public const string SectionXds = "[XDS]";

        /// <summary>
        /// The key AU LAW.
        /// </summary>
        internal const string KeyAULaw = "AULAW";

        /// <summary>
        /// The key &quot;conferenceid&quot;.
        /// </summary>
        internal const string KeyConferenceID = "CONFERENCE_ID";

        /// <summary>
        /// The key &quot;conferenceip&quot;.
        /// </summary>
        internal const string KeyConferenceIP = "CONFERENCE_IP";

        /// <summary>
        /// The key &quot;d_sk_rel&quot;.
        /// </summary>
        internal const string KeyDSKRel = "D_SK_REL";

        /// <summary>
        /// The key &quot;ml&quot;.
        /// </summary>
        internal const string KeyML = "ML";

        /// <summary>
        /// The key &quot;mtd&quot;.
        /// </summary>
        internal const string KeyMtd = "MTD";

        /// <summary>
        /// The key &quot;mwi&quot;.
        /// </summary>
        internal const string KeyMwi = "MWI";

        /// <summary>
        /// The key &quot;no_cli&quot;.
        /// </summary>
        internal const string KeyNoCli = "NO_CLI";

        /// <summary>
        /// The key &quot;nr_action&quot;.
        /// </summary>
        internal const string KeyNrAction = "NR_ACTION";

        /// <summary>
        /// The key &quot;ownnr&quot;.
        /// </summary>
        internal const string KeyOwnNr = "OWNNR";

        /// <summary>
        /// The key &quot;ps&quot;.
        /// </summary>
        internal const string KeyPs = "PS";

        /// <summary>
        /// The key &quot;ps_cs&quot;.
        /// </summary>
        internal const string KeyPsCs = "PS_CS";

        /// <summary>
        /// The key &quot;ps_prefix&quot;.
        /// </summary>
        internal const string KeyPsPrefix = "PS_PREFIX";

        /// <summary>
        /// The key &quot;reject&quot;.
        /// </summary>
        internal const string KeyReject = "REJECT";

        /// <summary>
        /// The key &quot;ring_pat&quot;.
        /// </summary>
        internal const string KeyRingPat = "RING_PAT";

        /// <summary>
        /// The key &quot;3pcd&quot;.
        /// </summary>
        internal const string KeyTpcd = "3PCD";

        #endregion

        #region MultiLine enum

        /// <summary>
        /// Multiline modes.
        /// </summary>
        public enum MultiLineTypes {
            /// <summary>
            /// Multiline disabled.
            /// </summary>
            Disabled = 0,

            /// <summary>
            /// MRG.
            /// </summary>
            Mrg = 1,

            /// <summary>
            /// Line Pre Selection.
            /// </summary>
            LinePreSelection = 2,

            /// <summary>
            /// MRG delayed.
            /// </summary>
            MrgDelayed = 3,

            /// <summary>
            /// Line Pre Selection only.
            /// </summary>
            LinePreSelectionOnly = 4
        }

        #endregion

        #region MwiMode enum

        /// <summary>
        /// MWI modes.
        /// </summary>
        public enum MwiModes {
            /// <summary>
            /// Led on.
            /// </summary>
            LedOn = 0,

            /// <summary>
            /// Led blinking.
            /// </summary>
            LedBlinking = 1,

            /// <summary>
            /// Led blinkin / on.
            /// </summary>
            LedBlinkingOrOn = 2
        }

        #endregion

        #region Variables


        // conference ip
        private string conferenceIPAddress;
        /// <summary>
        /// Empty string means no conference id; WriteConferenceParameters skips the CONFERENCE_ID
        /// line while the length is zero.
        /// </summary>
        private string conferenceId;
        /// <summary>
        /// Set only from defData in Initialize, so it stays null when the object is built with null
        /// defaults and is never assigned afterwards.
        /// </summary>
        private string handsetSharingCloseSign;
        private bool handsetSharingEnabled;
        private string handsetSharingPrefix;
        private int maxToneDuration;
        /// <summary>
        /// Holds a MultiLineTypes value as a plain int; only values above zero are written, so
        /// Disabled (0) never appears in the output.
        /// </summary>
        private int multiLineMode;
        /// <summary>
        /// Holds a MwiModes value as an int; LedBlinkingOrOn (2) is the default and is the one
        /// value that is never written.
        /// </summary>
        private int mwiMode;
        private string noCli;
        private int notReachableAction;
        private bool ownNumber;
        private int rejectAction;
        /// <summary>
        /// Defaults to -1, and only values above zero are written, so both -1 and 0 leave RING_PAT
        /// out of the file.
        /// </summary>
        private int ringPattern;
        private string softkeys;
        private bool swapG711Codec;
        private string threePartyConferenceDigit;
        /// <summary>
        /// Raw lines kept verbatim and written in stored order at the end of the section by
        /// WriteUnknownParameters.
        /// </summary>
        private Collection<String> unknownData = new Collection<String>();


        #endregion

        #region Properties


        /// <summary>
        /// ConferenceIPAddress
        /// </summary>
        public string ConferenceIPAddress {
            [System.Diagnostics.DebuggerStepThrough()]
            get {
                return this.conferenceIPAddress;
            }
            [System.Diagnostics.DebuggerStepThrough()]
            set {
                this.conferenceIPAddress = value;
            }
        }

        /// <summary>
        /// ConferenceId
        /// </summary>
        public string ConferenceId {
            [System.Diagnostics.DebuggerStepThrough()]
            get {
                return this.conferenceId;
            }
            [System.Diagnostics.DebuggerStepThrough()]
            set {
                this.conferenceId = value;
            }
        }

        /// <summary>
        /// HandsetSharingCloseSign
        /// </summary>
        public string HandsetSharingCloseSign {
            [System.Diagnostics.DebuggerStepThrough()]
            get {
                return this.handsetSharingCloseSign;
            }
            [System.Diagnostics.DebuggerStepThrough()]
            set {
                this.handsetSharingCloseSign = value;
            }
        }

        /// <summary>
        /// HandsetSharingEnabled
        /// </summary>
        public bool HandsetSharingEnabled {
            [System.Diagnostics.DebuggerStepThrough()]
            get {
                return this.handsetSharingEnabled;
            }
            [System.Diagnostics.DebuggerStepThrough()]
            set {
                this.handsetSharingEnabled = value;
            }
        }

        /// <summary>
        /// HandsetSharingPrefix
        /// </summary>
        public string HandsetSharingPrefix {
            [System.Diagnostics.DebuggerStepThrough()]
            get {
                return this.handsetSharingPrefix;
            }
            [System.Diagnostics.DebuggerStepThrough()]
            set {
                this.handsetSharingPrefix = value;
            }
        }

        /// <summary>
        /// MaxToneDuration
        /// </summary>
        public int MaxToneDuration {
            [System.Diagnostics.DebuggerStepThrough()]
            get {
                return this.maxToneDuration;
            }
            [System.Diagnostics.DebuggerStepThrough()]
            set {
                this.maxToneDuration = value;
            }
        }

        /// <summary>
        /// MultiLineMode
        /// </summary>
        public int MultiLineMode {
            [System.Diagnostics.DebuggerStepThrough()]
            get {
                return this.multiLineMode;
            }
            [System.Diagnostics.DebuggerStepThrough()]
            set {
                this.multiLineMode = value;
            }
        }

        /// <summary>
        /// MwiMode
        /// </summary>
        public int MwiMode {
            [System.Diagnostics.DebuggerStepThrough()]
            get {
                return this.mwiMode;
            }
            [System.Diagnostics.DebuggerStepThrough()]
            set {
                this.mwiMode = value;
            }
        }

        /// <summary>
        /// NoCli
        /// </summary>
        public string NoCli {
            [System.Diagnostics.DebuggerStepThrough()]
            get {
                return this.noCli;
            }
            [System.Diagnostics.DebuggerStepThrough()]
            set {
                this.noCli = value;
            }
        }

        /// <summary>
        /// NotReachableAction
        /// </summary>
        public int NotReachableAction {
            [System.Diagnostics.DebuggerStepThrough()]
            get {
                return this.notReachableAction;
            }
            [System.Diagnostics.DebuggerStepThrough()]
            set {
                this.notReachableAction = value;
            }
        }

        /// <summary>
        /// OwnNumber
        /// </summary>
        public bool OwnNumber {
            [System.Diagnostics.DebuggerStepThrough()]
            get {
                return this.ownNumber;
            }
            [System.Diagnostics.DebuggerStepThrough()]
            set {
                this.ownNumber = value;
            }
        }

        /// <summary>
        /// RejectAction
        /// </summary>
        public int RejectAction {
            [System.Diagnostics.DebuggerStepThrough()]
            get {
                return this.rejectAction;
            }
            [System.Diagnostics.DebuggerStepThrough()]
            set {
                this.rejectAction = value;
            }
        }

        /// <summary>
        /// RingPattern
        /// </summary>
        public int RingPattern {
            [System.Diagnostics.DebuggerStepThrough()]
            get {
                return this.ringPattern;
            }
            [System.Diagnostics.DebuggerStepThrough()]
            set {
                this.ringPattern = value;
            }
        }

        /// <summary>
        /// Softkeys
        /// </summary>
        public string Softkeys {
            [System.Diagnostics.DebuggerStepThrough()]
            get {
                return this.softkeys;
            }
            [System.Diagnostics.DebuggerStepThrough()]
            set {
                this.softkeys = value;
            }
        }

        /// <summary>
        /// SwapG711Codec
        /// </summary>
        public bool SwapG711Codec {
            [System.Diagnostics.DebuggerStepThrough()]
            get {
                return this.swapG711Codec;
            }
            [System.Diagnostics.DebuggerStepThrough()]
            set {
                this.swapG711Codec = value;
            }
        }

        /// <summary>
        /// ThreePartyConferenceDigit
        /// </summary>
        public string ThreePartyConferenceDigit {
            [System.Diagnostics.DebuggerStepThrough()]
            get {
                return this.threePartyConferenceDigit;
            }
            [System.Diagnostics.DebuggerStepThrough()]
            set {
                this.threePartyConferenceDigit = value;
            }
        }

        /// <summary>
        /// UnknownData
        /// </summary>
        public Collection<String> UnknownData {
            [System.Diagnostics.DebuggerStepThrough()]
            get {
                // Returns the live collection, so lines a caller adds here are written by
                // WriteUnknownParameters and counted by CompareTo.
                return this.unknownData;
            }
            [System.Diagnostics.DebuggerStepThrough()]
            set {
                // Replaces the reference rather than copying the lines, so the caller and this
                // object share one list afterwards.
                this.unknownData = value;
            }
        }


        #endregion

        #region Constructor


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="defData">default data.</param>
        public XdsConfig(Defaults defData) {
            // With a null defData the handset sharing close sign, prefix and three party digit
            // stay null until something assigns them; Clone relies on this path and then
            // overwrites every field.
            this.Initialize(defData);
        }
        

        #endregion

        #region Methods


        /// <summary>
        /// Calculates the hash code.
        /// </summary>
        public int CalculateHashCode() {
            // Combines every field with XOR, so each string field must be non-null here or
            // GetHashCode on it throws a NullReferenceException.
            Diag.TraceProgramFlow();

            // The raw lines are joined into one string first, so their order counts: ["A","B"]
            // hashes as "AB" and ["B","A"] as "BA".
            return this.conferenceId.GetHashCode() ^
                this.conferenceIPAddress.GetHashCode() ^
                this.handsetSharingCloseSign.GetHashCode() ^
                this.handsetSharingEnabled.GetHashCode() ^
                this.handsetSharingPrefix.GetHashCode() ^
                this.maxToneDuration.GetHashCode() ^
                this.multiLineMode.GetHashCode() ^
                this.mwiMode.GetHashCode() ^
                this.noCli.GetHashCode() ^
                this.notReachableAction.GetHashCode() ^
                this.ownNumber.GetHashCode() ^
                this.rejectAction.GetHashCode() ^
                this.ringPattern.GetHashCode() ^
                this.softkeys.GetHashCode() ^
                this.swapG711Codec.GetHashCode() ^
                this.threePartyConferenceDigit.GetHashCode() ^
                string.Concat(this.unknownData).GetHashCode();
        }

        /// <summary>
        /// Clone. </summary>
        public object Clone() {
            // Builds through the null-defaults constructor, because every field is overwritten
            // below anyway.
            XdsConfig clone = new XdsConfig(null);

            Diag.TraceProgramFlow();

            // Strings are immutable, so sharing the references gives the clone the same values
            // without tying the two objects together.
            clone.conferenceId = this.conferenceId;
            clone.conferenceIPAddress = this.conferenceIPAddress;
            clone.handsetSharingCloseSign = this.handsetSharingCloseSign;
            clone.handsetSharingEnabled = this.handsetSharingEnabled;
            clone.handsetSharingPrefix = this.handsetSharingPrefix;
            clone.maxToneDuration = this.maxToneDuration;
            clone.multiLineMode = this.multiLineMode;
            clone.mwiMode = this.mwiMode;
            clone.noCli = this.noCli;
            clone.notReachableAction = this.notReachableAction;
            clone.ownNumber = this.ownNumber;
            clone.rejectAction = this.rejectAction;
            clone.ringPattern = this.ringPattern;
            clone.softkeys = this.softkeys;
            clone.swapG711Codec = this.swapG711Codec;
            clone.threePartyConferenceDigit = this.threePartyConferenceDigit;
            // Copies the lines one by one into the clone's own collection, so adding or removing
            // raw lines on either object afterwards does not affect the other.
            for (int i = 0; i < this.unknownData.Count; i++) {
                clone.unknownData.Add(this.unknownData[i]);
            }

            return clone;
        }


        /// <summary>
        /// Check if the object is same like given one. </summary>
        /// <param name="other">other object.</param>
        /// <returns>difference in sorting order (0 for equal).</returns>
        public int CompareTo(XdsConfig other) {
            // Starts at -1, which is returned only if the null branch below returns control
            // instead of throwing; a non-null argument always yields 0 or 1.
            int retval = -1;

            Diag.TraceProgramFlow();

            // Works as an equality test rather than an ordering: every difference gives 1 and no
            // case gives a negative result for a non-null argument.
            if (other != null) {
                // Most string fields are compared ignoring case under the invariant culture, so
                // "abc" and "ABC" match; noCli is compared with the current culture and keeps
                // case. The raw lines are compared only by how many there are, so ["X=1"] and
                // ["Y=2"] count as equal.
                if (this.conferenceId.Equals(other.conferenceId, StringComparison.InvariantCultureIgnoreCase)
                    && this.conferenceIPAddress.Equals(other.conferenceIPAddress, StringComparison.InvariantCultureIgnoreCase)
                    && this.handsetSharingCloseSign.Equals(other.handsetSharingCloseSign, StringComparison.InvariantCultureIgnoreCase)
                    && this.handsetSharingEnabled == other.handsetSharingEnabled
                    && this.handsetSharingPrefix.Equals(other.handsetSharingPrefix, StringComparison.InvariantCultureIgnoreCase)
                    && this.maxToneDuration == other.maxToneDuration
                    && this.multiLineMode == other.multiLineMode
                    && this.mwiMode == other.mwiMode
                    && this.noCli.Equals(other.noCli, StringComparison.CurrentCulture)
                    && this.notReachableAction == other.notReachableAction
                    && this.ownNumber == other.ownNumber
                    && this.rejectAction == other.rejectAction
                    && this.ringPattern == other.ringPattern
                    && this.softkeys.Equals(other.softkeys, StringComparison.InvariantCultureIgnoreCase)
                    && this.swapG711Codec == other.swapG711Codec
                    && this.threePartyConferenceDigit.Equals(other.threePartyConferenceDigit, StringComparison.InvariantCultureIgnoreCase)
                    && (this.unknownData.Count == other.unknownData.Count)) {
                    retval = 0;
                } else {
                    retval = 1;
                }
            } else {
                // Passes the localized "otherIsNull" message from DataFiles to
                // Diag.ExceptAndThrow.
                Diag.ExceptAndThrow(DataFiles.GetString("otherIsNull"));
            }

            return retval;
        }


        /// <summary>
        /// Initializes the information.
        /// </summary>
        /// <param name="defData">default data.</param>
        public void Initialize(Defaults defData) {
            Diag.TraceProgramFlow();

            // With null defaults the three default-driven fields keep whatever they held before,
            // so calling Initialize again does not reset them.
            if (defData != null) {
                this.handsetSharingCloseSign = defData.Xds.HandsetSharingCloseSign;
                this.handsetSharingPrefix = defData.Xds.HandsetSharingPrefix;
                this.threePartyConferenceDigit = defData.Xds.ThreePartyConferenceDigit;
            }
            this.conferenceId = String.Empty;
            this.conferenceIPAddress = String.Empty;
            this.handsetSharingEnabled = false;
            // Int32.MinValue marks "no maximum tone duration configured", and
            // WriteCaltetixPbxRelatedParameters leaves MTD out while it holds this value, so any real
            // duration, including zero or a negative one, is written.
            this.maxToneDuration = Int32.MinValue;
            // Disabled converts to 0, so multi-line mode starts in the state the writer leaves
            // out.
            this.multiLineMode = Convert.ToInt32(MultiLineTypes.Disabled);
            // LedBlinkingOrOn converts to 2, the one mode WriteCaltetixPbxRelatedParameters treats
            // as "not set".
            this.mwiMode = Convert.ToInt32(MwiModes.LedBlinkingOrOn);
            this.noCli = String.Empty;
            this.notReachableAction = 0;
            this.ownNumber = false;
            this.rejectAction = 0;
            // Marks "no ring pattern"; any value up to zero is treated the same by the writer.
            this.ringPattern = -1;
            this.softkeys = String.Empty;
            this.swapG711Codec = false;
            // Clears the existing list in place instead of creating a new one, so a collection
            // shared through the UnknownData setter is emptied for its other holder as well.
            this.unknownData.Clear();
        }


        /// <summary>
        /// Deletes the unknown data.
        /// </summary>
        public void RemoveUnknownData() {
            // Unlike the overload below, this does not trace the call.
            this.unknownData.Clear();
        }


        /// <summary>
        /// Removes the unknown data item.
        /// </summary>
        /// <param name="item">item to remove</param>
        /// <returns>true if successful, false otherwise.</returns>
        public bool RemoveUnknownData(string item) {
            bool retval = false;

            Diag.TraceProgramFlow();

            // Collection.Remove takes out only the first matching entry, so if a line is stored
            // twice one copy stays and a later call returns true again.
            if (this.unknownData.Contains(item)) {
                this.unknownData.Remove(item);
                retval = true;
            }

            return retval;
        }

        /// <summary>
        /// Writes the section.
        /// </summary>
        /// <param name="tw">stream</param>
        /// <param name="skipSection">skip section header</param>
        /// <param name="defData">Default data.</param>
        /// <exception cref="System.ArgumentNullException">
        /// tw is null.
        /// or
        /// defData is null.
        /// </exception>
        public void WriteSection(TextWriter tw, bool skipSection, Defaults defData) {
            // This overload writes only handset sharing, the three party conference digit, the
            // conference keys and unknown lines. The CALTETIX PBX related keys are never written by it.
            Diag.TraceProgramFlow();

            // A null writer is reported before a null defaults object, so when both are null the
            // exception names tw.
            if (tw != null) {
                if (defData != null) {
                    // A non-default three party digit alone does not meet this test. For example,
                    // with sharing off, no conference keys and no raw lines, a changed digit
                    // writes nothing, not even the header.
                    if (this.handsetSharingEnabled
                        || this.conferenceId.Length > 0
                        || this.conferenceIPAddress.Length > 0
                        || this.unknownData.Count > 0) {
                        // With skipSection true the keys are written with no blank line and no
                        // [XDS] header, so they join whatever section the stream already has open.
                        if (!skipSection) {
                            tw.WriteLine(String.Empty);
                            tw.WriteLine(FormatSection(XdsConfig.SectionXds));
                        }
                        // Order of output: handset sharing keys, then 3PCD, then conference keys,
                        // then raw lines.
                        this.WriteHandsetSharingParameters(tw, defData);
                        this.WriteThreePartyConferenceParameter(tw, defData);
                        this.WriteConferenceParameters(tw);
                        this.WriteUnknownParameters(tw);
                    }
                } else {
                    throw new ArgumentNullException("defData");
                }
            } else {
                throw new ArgumentNullException("tw");
            }
        }


        /// <summary>
        /// Writes the section.
        /// </summary>
        /// <param name="tw">stream</param>
        /// <param name="defData">Default data.</param>
        /// <exception cref="System.ArgumentNullException">
        /// tw is null.
        /// or
        /// defData is null.
        /// </exception>
        public void WriteSection(TextWriter tw, Defaults defData) {
            Diag.TraceProgramFlow();

            if (tw != null) {
                if (defData != null) {
                    // Each test here matches a write condition in the helpers called below, so the
                    // header is written exactly when at least one line can follow. Conference id
                    // and IP are not tested and are never written by this overload, so a
                    // configuration holding only those produces no output.
                    if (this.handsetSharingEnabled
                        || this.maxToneDuration != Int32.MinValue
                        || this.multiLineMode > 0
                        || this.mwiMode != Convert.ToInt32(MwiModes.LedBlinkingOrOn)
                        || this.noCli.Length > 0
                        || this.notReachableAction > 0
                        || this.ownNumber
                        || this.rejectAction > 0
                        || this.ringPattern > 0
                        || this.softkeys.Length > 0
                        || this.swapG711Codec
                        || !this.threePartyConferenceDigit.Equals(defData.Xds.ThreePartyConferenceDigit,
                            StringComparison.InvariantCultureIgnoreCase)
                        || this.unknownData.Count > 0) {
                        // The blank line before the header always precedes the section here; this
                        // overload has no way to leave out the header.
                        tw.WriteLine(String.Empty);
                        tw.WriteLine(FormatSection(XdsConfig.SectionXds));
                        this.WriteHandsetSharingParameters(tw, defData);
                        // PBX related keys sit between the handset sharing keys and 3PCD, and the
                        // raw lines always come last.
                        this.WriteCaltetixPbxRelatedParameters(tw);
                        this.WriteThreePartyConferenceParameter(tw, defData);
                        this.WriteUnknownParameters(tw);
                    }
                } else {
                    throw new ArgumentNullException("defData");
                }
            } else {
                throw new ArgumentNullException("tw");
            }
        }


        /// <summary>
        /// Writes the section infos.
        /// </summary>
        /// <param name="tw">stream</param>
        private void WriteConferenceParameters(TextWriter tw) {
            // Each conference key is written independently, so an id without an IP gives one line
            // only.
            if (this.conferenceId.Length > 0) {
                tw.WriteLine(General.Format("{0}={1}", KeyConferenceID, this.conferenceId));
            }

            if (this.conferenceIPAddress.Length > 0) {
                tw.WriteLine(General.Format("{0}={1}", KeyConferenceIP, this.conferenceIPAddress));
            }
        }


        /// <summary>
        /// Writes the handset sharing parameters.
        /// </summary>
        /// <param name="tw">stream</param>
        /// <param name="defData">Default data.</param>
        private void WriteHandsetSharingParameters(TextWriter tw, Defaults defData) {
            // When sharing is off, nothing is written, not even a custom close sign or prefix.
            if (this.handsetSharingEnabled) {
                // Only the PS line goes through FormatSection with a descriptive text as a second
                // argument; the other keys are plain General.Format lines.
                tw.WriteLine(FormatSection(General.Format("{0}=1", KeyPs), "Enable handset sharing"));
                // Written only when it differs from the default ignoring case. For example, with a
                // default of "x", a value of "X" writes no PS_CS line.
                if (!this.handsetSharingCloseSign.Equals(defData.Xds.HandsetSharingCloseSign, StringComparison.InvariantCultureIgnoreCase)) {
                            tw.WriteLine(General.Format("{0}={1}", KeyPsCs, this.handsetSharingCloseSign));
                }
                // Same rule as the close sign: a prefix equal to the default, ignoring case, is
                // left out.
                if (!this.handsetSharingPrefix.Equals(defData.Xds.HandsetSharingPrefix, StringComparison.InvariantCultureIgnoreCase)) {
                        tw.WriteLine(General.Format("{0}={1}", KeyPsPrefix, this.handsetSharingPrefix));
                }
            }
        }


        /// <summary>
        /// Writes the CALTETIX PBX related parameters.
        /// </summary>
        /// <param name="tw">stream</param>
        private void WriteCaltetixPbxRelatedParameters(TextWriter tw) {
            // Any value except the sentinel is written, so MTD=0 and negative durations appear in
            // the output.
            if (this.maxToneDuration != Int32.MinValue) {
                tw.WriteLine(General.Format("{0}={1}", KeyMtd, this.maxToneDuration));
            }
            if (this.multiLineMode > 0) {
                tw.WriteLine(General.Format("{0}={1}", KeyML, this.multiLineMode));
            }
            if (this.mwiMode != Convert.ToInt32(MwiModes.LedBlinkingOrOn)) {
                tw.WriteLine(General.Format("{0}={1}", KeyMwi, this.mwiMode));
            }
            if (this.noCli.Length > 0) {
                tw.WriteLine(General.Format("{0}={1}", KeyNoCli, this.noCli));
            }
            // Zero and negative actions are both left out, because only values above zero are
            // written.
            if (this.notReachableAction > 0) {
                tw.WriteLine(General.Format("{0}={1}", KeyNrAction, this.notReachableAction));
            }
            if (this.ownNumber) {
                // The value is fixed at 1, because the flag is written only when true and false is
                // the default.
                tw.WriteLine(General.Format("{0}=1", KeyOwnNr));
            }
            // As with NR_ACTION, only positive values reach the file.
            if (this.rejectAction > 0) {
                tw.WriteLine(General.Format("{0}={1}", KeyReject, this.rejectAction));
            }
            if (this.ringPattern > 0) {
                tw.WriteLine(General.Format("{0}={1}", KeyRingPat, this.ringPattern));
            }
            // The softkeys string is written as stored under the D_SK_REL key; an empty string
            // means no line.
            if (this.softkeys.Length > 0) {
                tw.WriteLine(General.Format("{0}={1}", KeyDSKRel, this.softkeys));
            }
            if (this.swapG711Codec) {
                // Uses TextWriter's own composite-format overload instead of General.Format, so
                // the line reads AULAW=1 and is formatted with the writer's format provider.
                tw.WriteLine("{0}=1", KeyAULaw);
            }
        }


        /// <summary>
        /// Writes the three party conference parameter.
        /// </summary>
        /// <param name="tw">stream</param>
        /// <param name="defData">Default data.</param>
        private void WriteThreePartyConferenceParameter(TextWriter tw, Defaults defData) {
            // Both overloads call this unconditionally, so a digit equal to the default, ignoring
            // case, never reaches the output even when the section header was written.
            if (!this.threePartyConferenceDigit.Equals(defData.Xds.ThreePartyConferenceDigit,
                StringComparison.InvariantCultureIgnoreCase)) {
                tw.WriteLine(General.Format("{0}={1}", KeyTpcd, this.threePartyConferenceDigit));
            }
        }


        /// <summary>
        /// Writes the unknown parameters.
        /// </summary>
        /// <param name="tw">stream</param>
        private void WriteUnknownParameters(TextWriter tw) {
            if (this.unknownData.Count > 0) {
                // Each stored line is emitted exactly as held, with no key or formatting added, so
                // an entry must already be a complete line for the file.
                for (int i = 0; i < this.unknownData.Count; i++) {
                    tw.WriteLine(this.unknownData[i]);
                }
            }
        }


        #endregion
    }

}
