/*
 * Compares two EPM measurements of channel occupation and mails a warning when a radio part shows
 * high occupation for long enough. The public ReportOccupation checks that alarm notification is
 * enabled and that the reaction time after the previous alarm has passed. It then reloads both
 * thresholds from app settings and runs the per-number overload for numbers 0 through 1022. That
 * overload filters both data sets' rfpchocc tables to one number, turns the choc and relay counter
 * strings into delta arrays, and hands each array to the formatting overload, which appends lines
 * to m_report. m_report is shared state: it is cleared at the start of each round and mailed at
 * the end if it is not empty.
 */
using System;
using System.Data;
using System.Configuration;
using System.Globalization;

namespace FENVAVEL
{
    /// <summary>
    /// Analises performance counters
    /// </summary>
    public class PerformanceAnalysis
    {
        /// <summary>
        /// Holds the text built up by the formatting overload during one round; it is also reused
        /// for the reaction-time trace message.
        /// </summary>
        private string m_report;

        /// <summary>
        /// Minimum delta, reported as seconds, that a bucket must exceed; reloaded from
        /// alarmTresholdOccupationTime on every round.
        /// </summary>
        private long m_tresholdOccupationTime;
        /// <summary>
        /// Occupation fraction between 0 and 1 that a bucket must exceed; the setting is a
        /// percentage, so 80 becomes 0.8.
        /// </summary>
        private float m_tresholdOccupationGrade;

        /// <summary>
        /// Passed to Global.GetNextAlarmTime to decide whether the reaction time has passed; it is
        /// set to now after every completed round, even one with nothing to report.
        /// </summary>
        private DateTime m_previousAlarmTime;

        private Diag m_Diag;

        public PerformanceAnalysis()
        {
            m_Diag = Global.GetDiag();

            m_tresholdOccupationTime = 0;
            m_tresholdOccupationGrade = 0;

            // The first reaction-time check is based on a moment five minutes after construction,
            // not on the construction time itself.
            m_previousAlarmTime = DateTime.Now.AddMinutes(5);
        }

        /// <summary>
        /// Reports channel occupation of one MPR
        /// </summary>
        /// <param name="epm1">First mesurement</param>
        /// <param name="epm2">Second mesurement</param>
        public void ReportOccupation(PerfEPMDataSet epm1, PerfEPMDataSet epm2)
        {
            // Deltas need both measurements, so a null one is only logged and the round is skipped
            // without touching m_previousAlarmTime.
            if (epm1 == null || epm2 == null)
            {
                m_Diag.Trace(Diag.TRACE_BASIC, "PerformanceAnalysis.ReportOccupation, epm1 or epm2 is null");
                return;
            }

            if (Global.AlarmNotificationEnabled() == true)
            {
                DateTime nextAlarmTime = Global.GetNextAlarmTime(m_previousAlarmTime);

                if (DateTime.Now >= nextAlarmTime)
                {
                    m_report = string.Empty;

                    // A missing or malformed setting makes int.Parse or float.Parse throw, and the
                    // exception propagates out of this method before any number is examined.
                    m_tresholdOccupationTime = int.Parse(ConfigurationManager.AppSettings["alarmTresholdOccupationTime"], CultureInfo.InvariantCulture);
                    m_tresholdOccupationGrade = float.Parse(ConfigurationManager.AppSettings["alarmTresholdOccupationGrade"], CultureInfo.InvariantCulture) / (float)100;

                    // Every number is tried; numbers without a row in either measurement are
                    // skipped by the overload.
                    for (int rfpNumber = 0; rfpNumber < 1023; rfpNumber++)
                    {
                        ReportOccupation(rfpNumber, epm1, epm2);
                    }

                    // An empty report means that no bucket 0 grew and no other bucket passed both
                    // thresholds for any number.
                    if (m_report.Length > 0)
                    {
                        Global.SendAlarmNotification("Performance Analysis Warning", m_report, Global.AlarmEventIds.ChannelOccupation);
                    }
                    else
                    {
                        m_Diag.Trace(Diag.TRACE_BASIC, "PerformanceAnalysis.ReportOccupation, nothing to report");
                    }

                    m_previousAlarmTime = DateTime.Now;
                }
                else
                {
                    m_report = string.Format(CultureInfo.InvariantCulture,
                        "PerformanceAnalysis.ReportOccupation, still in reaction time until {0} {1}",
                        nextAlarmTime.ToLongDateString(), nextAlarmTime.ToLongTimeString());

                    m_Diag.Trace(Diag.TRACE_BASIC, m_report);
                }
            }
        }

        private void ReportOccupation(int rpn, PerfEPMDataSet epm1, PerfEPMDataSet epm2)
        {
            // The filter compares against uppercase hex without padding, so number 26 gives "rfp =
            // '1A'"; the filter stays set on both DefaultViews after this method returns.
            epm1.rfpchocc.DefaultView.RowFilter = "rfp = '" + rpn.ToString("X") + "'";
            epm2.rfpchocc.DefaultView.RowFilter = "rfp = '" + rpn.ToString("X") + "'";

            // A number needs a row in both measurements; only the first matching row of each is
            // used.
            if (epm1.rfpchocc.DefaultView.Count == 0 || epm2.rfpchocc.DefaultView.Count == 0)
            {
                return;
            }

            long[] counters1, counters2, deltas;

            counters1 = GeneralFunctions.CsvToLongArray(((PerfEPMDataSet.rfpchoccRow)epm1.rfpchocc.DefaultView[0].Row).choc);
            counters2 = GeneralFunctions.CsvToLongArray(((PerfEPMDataSet.rfpchoccRow)epm2.rfpchocc.DefaultView[0].Row).choc);

            // Each entry is the later counter minus the earlier one, that is, the amount
            // accumulated in that bucket between the two measurements.
            deltas = GeneralFunctions.SubtractLongArrays(counters2, counters1);

            // The channel count is taken from the earlier measurement and is reused for the relay
            // counters.
            int numChannels = CalcNumChannels(counters1);

            ReportOccupation("Occupation: ", rpn, deltas, numChannels);

            // Reading a null relay column on a strongly typed row throws StrongTypingException; it
            // is logged, and the occupation lines already added to m_report are kept.
            try
            {
                counters1 = GeneralFunctions.CsvToLongArray(((PerfEPMDataSet.rfpchoccRow)epm1.rfpchocc.DefaultView[0].Row).relay);
                counters2 = GeneralFunctions.CsvToLongArray(((PerfEPMDataSet.rfpchoccRow)epm2.rfpchocc.DefaultView[0].Row).relay);

                deltas = GeneralFunctions.SubtractLongArrays(counters2, counters1);

                ReportOccupation("Relay: ", rpn, deltas, numChannels);
            }
            catch (StrongTypingException ex)
            {
                m_Diag.Exception(ex);
            }
        }

        /// <summary>
        /// Adds at most two lines to m_report: one when bucket 0 grew, and one for the first later
        /// bucket that passes both thresholds.
        /// </summary>
        private void ReportOccupation(string prompt, int rpn, long[] deltas, int numChannels)
        {
            string tmp = string.Empty;

            m_Diag.Trace(Diag.TRACE_BASIC, prompt + FormatDapInfo(rpn, numChannels));

            float occupation = 0;

            // Bucket 0 is reported as full (100 %) occupation and needs only a positive delta;
            // neither threshold applies to it.
            long duration = deltas[0];

            if (duration > 0)
            {
                tmp = FormatDapInfo(rpn, numChannels) + prompt + "100 % for " + duration + " seconds, at " + DateTime.Now.ToLongDateString() + ", " + DateTime.Now.ToLongTimeString();

                m_report += (tmp + "\r\n");

                m_Diag.Trace(Diag.TRACE_BASIC, prompt + "100 pct, for " + duration.ToString() + " seconds");
            }

            // Buckets run from the highest occupation downward, so the first one that passes both
            // thresholds is the highest such occupation, and the method stops there.
            for (int index = 1; index < numChannels; index++)
            {
                // With numChannels 8, index 1 gives 1 - 1/8 = 0.875 and index 2 gives 1 - 2/8 =
                // 0.75.
                occupation = 1.0F - (float)index / (float)numChannels;

                duration = deltas[index];

                if (occupation > m_tresholdOccupationGrade && duration > m_tresholdOccupationTime)
                {
                    tmp = FormatDapInfo(rpn, numChannels) + prompt + occupation.ToString("p") + " for " + duration + " seconds, Time:" + DateTime.Now.ToLongTimeString();

                    m_report += (tmp + "\r\n");

                    m_Diag.Trace(Diag.TRACE_BASIC, prompt + occupation.ToString() + " for " + duration.ToString() + " seconds");
                    return;
                }
            }
        }

        private string FormatDapInfo(int rpn, int numChannels)
        {
            // For example, rpn 26 and 8 channels give "RPN:1A, DAP(8), ".
            return string.Format(CultureInfo.InvariantCulture, "RPN:{0:X}, DAP({1}), ", rpn, numChannels);
        }

        /// <summary>
        /// Returns the highest index whose counter is non-zero, or 0 when all counters are zero;
        /// {5, 0, 3, 0} gives 2. The result bounds the bucket loop, so buckets above that index are
        /// never examined.
        /// </summary>
        private int CalcNumChannels(long[] counters)
        {
            for (int index = counters.Length - 1; index >= 0; index--)
            {
                if (counters[index] != 0)
                {
                    return index;
                }
            }

            return 0;
        }
    }
}
