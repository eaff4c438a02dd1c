/*
 * Checks the shared FWU CRC routine against known checksums, including an empty input and an
 * erased area of 0xFF bytes, and checks the names that the process-state enum gives its values.
 */
using System;
using System.Linq;
using System.Text;
using CALTETIX.FWU.Common;
using Xunit;

namespace FWU.Tests
{
    public class CommonTests
    {
        [Fact]
        public void CrcIsCcittFalseAndAnErasedAreaReadsAsBytesFF()
        {
            // "123456789" is the standard CRC-16/CCITT-FALSE check input, and 0x29B1 is its
            // published result.
            Assert.Equal(0x29B1, CRCCalculator.GetCRC(Encoding.ASCII.GetBytes("123456789")));
            // With no bytes to process, the result is the initial register value 0xFFFF.
            Assert.Equal(0xFFFF, CRCCalculator.GetCRC(new byte[0]));
            // GetCrcForEmptyArea(300) must give the same CRC as 300 real bytes of 0xFF.
            Assert.Equal(CRCCalculator.GetCRC(Enumerable.Repeat((byte)0xFF, 300).ToArray()), CRCCalculator.GetCrcForEmptyArea(300));
        }

        /// <summary>The web application tells the process states apart by these names.</summary>
        [Fact]
        public void ProcessStatesAreNamedIdleAutomaticAndPaused()
        {
            Assert.Equal("Idle", Enum.GetName(typeof(FWUProcessState), FWUProcessState.NotActive));
            Assert.Equal("Automatic", Enum.GetName(typeof(FWUProcessState), FWUProcessState.Ongoing));
            Assert.Equal("Paused", Enum.GetName(typeof(FWUProcessState), FWUProcessState.Paused));
        }
    }
}
