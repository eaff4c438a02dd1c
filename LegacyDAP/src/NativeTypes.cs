using System.Runtime.InteropServices;

// The native objects of the cluster engine. Their code reads and writes them at byte offsets, so
// only the sizes are declared here; the offsets stand beside the code that uses them (MDAP,
// MCluster, MBuilding, Module1).

/// <summary>
/// One radio: Initialized @4, LocationInit @5, Icon @8, RPN @12, Level @16, ClusterMaster @20,
/// LocalMaster @24, Floor @32, X @36, Y @40, LocationInfo @52, colour @60, info text @64.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 68)]
public struct CDAP
{
}

/// <summary>
/// CDAP[1023] @8 indexed by RPN, RSSI grid short[1023][1023] @69572 and phase difference grid
/// @2162630 (row = the radio that hears, column = the radio heard), ThresholdRSSI @4255688,
/// ThresholdPhaseDiff @4255692.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4261840)]
public struct CCluster
{
}

/// <summary>
/// Cellars @4, NbrOfFloors @8, master CCluster @12, compare CCluster @4261852, CFloor[100]
/// @8523708 (floors 0..50, then cellars 1..49).
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8530912)]
internal struct CBuilding
{
}

/// <summary>
/// Text @20 and a pointer @64 to the CDAP table of the building's master cluster.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 72)]
internal struct CFloor
{
}

namespace NativeInterop
{
  /// <summary>
  /// A 4-byte text slot: an index into Module1's text table, 0 for the empty text.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Size = 4)]
  internal struct NativeCharBuffer
  {
  }
}
