using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

// The native half of the cluster engine that the wrappers call and that is not in Module1.cs:
// operator new/delete, the text buffers, the constructors of the native objects, and the cluster
// analysis (RadiosWithProblems, BuildNewCluster, CalcBestMaster). A radio's slot index is its RPN.
#nullable disable
internal partial class Module1
{
  /// <summary>
  /// The texts of the native char buffers, as NUL-terminated UTF-16 blocks. A buffer holds its index
  /// here; index 0 is the empty text, so a zeroed buffer is empty. Indexes of reset buffers are
  /// used again.
  /// </summary>
  private static readonly List<IntPtr> BufferTexts = new List<IntPtr> { Marshal.StringToHGlobalUni(string.Empty) };
  private static readonly Stack<int> FreeBufferTexts = new Stack<int>();

  /// <summary>
  /// Native operator new on the unmanaged heap. The block is zeroed, so its texts start empty.
  /// </summary>
  internal static unsafe void* @new(uint p0)
  {
    byte* p = (byte*) Marshal.AllocHGlobal((IntPtr) (long) p0);
    for (uint num = 0; num < p0; ++num)
      p[num] = (byte) 0;
    return p;
  }

  internal static unsafe void delete(void* p0) => Marshal.FreeHGlobal((IntPtr) p0);

  internal static unsafe char* GetBufferChars(NativeInterop.NativeCharBuffer* p0)
  {
    return (char*) Module1.BufferTexts[*(int*) p0];
  }

  internal static unsafe void ResetBuffer(NativeInterop.NativeCharBuffer* p0)
  {
    int index = *(int*) p0;
    if (index == 0)
      return;
    Marshal.FreeHGlobal(Module1.BufferTexts[index]);
    Module1.FreeBufferTexts.Push(index);
    *(int*) p0 = 0;
  }

  internal static unsafe void AssignBuffer(NativeInterop.NativeCharBuffer* p0, string t)
  {
    Module1.ResetBuffer(p0);
    int index = Module1.FreeBufferTexts.Count != 0 ? Module1.FreeBufferTexts.Pop() : Module1.BufferTexts.Count;
    if (index == Module1.BufferTexts.Count)
      Module1.BufferTexts.Add(IntPtr.Zero);
    Module1.BufferTexts[index] = Marshal.StringToHGlobalUni(t);
    *(int*) p0 = index;
  }

  internal static unsafe void AppendToBuffer(NativeInterop.NativeCharBuffer* p0, string t)
  {
    Module1.AssignBuffer(p0, new string(Module1.GetBufferChars(p0)) + t);
  }

  /// <summary>
  /// A radio with no RPN, level, cluster master or local master (1023, "none"), so the tree code
  /// does not draw it, and the white colour that ResetFloor gives.
  /// </summary>
  internal static unsafe CDAP* ConstructDap(CDAP* p)
  {
    *(int*) ((IntPtr) p + 12) = 1023;
    *(int*) ((IntPtr) p + 16) = 1023;
    *(int*) ((IntPtr) p + 20) = 1023;
    *(int*) ((IntPtr) p + 24) = 1023;
    *(int*) ((IntPtr) p + 60) = 16777215 /*0xFFFFFF*/;
    return p;
  }

  /// <summary>
  /// 1023 empty radios and empty grids. A radio counts as heard from RSSI 1 on (0 is "not heard"),
  /// and every phase difference below the "none" value 256 is accepted.
  /// </summary>
  internal static unsafe CCluster* ConstructCluster(CCluster* p)
  {
    for (int index = 0; index < 1023; ++index)
      Module1.ConstructDap((CDAP*) ((IntPtr) p + 8 + index * 68));
    Module1.ResetClusterTable(p);
    *(int*) ((IntPtr) p + 4255688) = 1;
    *(int*) ((IntPtr) p + 4255692) = (int) byte.MaxValue;
    return p;
  }

  /// <summary>
  /// The master and the compare cluster, and 100 floors whose radio table is the master cluster's.
  /// </summary>
  internal static unsafe CBuilding* ConstructBuilding(CBuilding* p)
  {
    Module1.ConstructCluster((CCluster*) ((IntPtr) p + 12));
    Module1.ConstructCluster((CCluster*) ((IntPtr) p + 4261852));
    for (int index = 0; index < 100; ++index)
      *(IntPtr*) ((IntPtr) p + 8523708 + index * 72 + 64) = (IntPtr) p + 20;
    return p;
  }

  /// <summary>
  /// True when radio t hears radio x at ThresholdRSSI or above with a phase difference of at most
  /// ThresholdPhaseDiff, so that x can be its sync source.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool CanSynchronize(CCluster* p, int t, int x)
  {
    int cell = (t * 1023 + x) * 2;
    return (int) *(short*) ((IntPtr) p + cell + 69572) >= *(int*) ((IntPtr) p + 4255688)
      && (int) *(short*) ((IntPtr) p + cell + 2162630) <= *(int*) ((IntPtr) p + 4255692);
  }

  /// <summary>
  /// Marks each radio whose link to its local master breaks a threshold, and adds the reason to
  /// its info text: a cross (2) when it hears the local master below ThresholdRSSI, else a warning
  /// (1) when their phase difference is above ThresholdPhaseDiff. Cluster masters are skipped.
  /// </summary>
  internal static unsafe void RadiosWithProblems(CCluster* p)
  {
    for (int index = 0; index < 1023; ++index)
    {
      IntPtr dap = (IntPtr) p + 8 + index * 68;
      int master = *(int*) (dap + 24);
      if (*(int*) (dap + 12) == 1023 || master >= 1023 || master == index)
        continue;
      int cell = (index * 1023 + master) * 2;
      int rssi = (int) *(short*) ((IntPtr) p + cell + 69572);
      int phase = (int) *(short*) ((IntPtr) p + cell + 2162630);
      NativeInterop.NativeCharBuffer* info = (NativeInterop.NativeCharBuffer*) (dap + 64);
      if (rssi < *(int*) ((IntPtr) p + 4255688))
      {
        *(int*) (dap + 8) = 2;
        Module1.AppendToBuffer(info, string.Format("\r\nLocal master {0:x} is heard with RSSI {1}, below the threshold\r\n", master, rssi));
      }
      else if (phase > *(int*) ((IntPtr) p + 4255692))
      {
        *(int*) (dap + 8) = 1;
        Module1.AppendToBuffer(info, string.Format("\r\nPhase difference to local master {0:x} is {1}, above the threshold\r\n", master, phase));
      }
    }
  }

  /// <summary>
  /// Builds the tree anew with radio rpn as cluster master. The radios are placed level by level:
  /// each under the radio of the level above that it can synchronize to and hears best. Radios
  /// that can't reach rpn form clusters of their own, each mastered by the lowest RPN left. An rpn
  /// with no radio leaves the tree as it is.
  /// </summary>
  internal static unsafe void BuildNewCluster(CCluster* p, int rpn)
  {
    if (rpn < 0 || rpn >= 1023 || *(int*) ((IntPtr) p + 8 + rpn * 68 + 12) == 1023)
      return;
    for (int index = 0; index < 1023; ++index)
      *(int*) ((IntPtr) p + 8 + index * 68 + 16) = 1023;
    *(int*) ((IntPtr) p + 4255696) = rpn;
    int root = rpn;
    while (root != 1023)
    {
      IntPtr master = (IntPtr) p + 8 + root * 68;
      *(int*) (master + 16) = 0;
      *(int*) (master + 20) = root;
      *(int*) (master + 24) = root;
      int level = 1;
      bool placed;
      do
      {
        placed = false;
        for (int index = 0; index < 1023; ++index)
        {
          IntPtr dap = (IntPtr) p + 8 + index * 68;
          if (*(int*) (dap + 12) == 1023 || *(int*) (dap + 16) != 1023)
            continue;
          int best = 1023;
          for (int x = 0; x < 1023; ++x)
          {
            if (*(int*) ((IntPtr) p + 8 + x * 68 + 16) == level - 1 && Module1.CanSynchronize(p, index, x)
              && (best == 1023 || *(short*) ((IntPtr) p + (index * 1023 + x) * 2 + 69572) > *(short*) ((IntPtr) p + (index * 1023 + best) * 2 + 69572)))
              best = x;
          }
          if (best != 1023)
          {
            *(int*) (dap + 16) = level;
            *(int*) (dap + 20) = root;
            *(int*) (dap + 24) = best;
            placed = true;
          }
        }
        ++level;
      }
      while (placed);
      root = 1023;
      for (int index = 0; index < 1023 && root == 1023; ++index)
      {
        if (*(int*) ((IntPtr) p + 8 + index * 68 + 12) != 1023 && *(int*) ((IntPtr) p + 8 + index * 68 + 16) == 1023)
          root = index;
      }
    }
  }

  /// <summary>
  /// The radio that rpn had best synchronize to: of the radios on a lower level than rpn that it
  /// can synchronize to, one on the lowest level, and of those the one it hears best. Returns rpn
  /// when there is none, and also for a number that is no radio (-1, the building node).
  /// </summary>
  internal static unsafe int CalcBestMaster(CCluster* p, int rpn)
  {
    if (rpn < 0 || rpn >= 1023)
      return rpn;
    int best = rpn;
    for (int x = 0; x < 1023; ++x)
    {
      int level = *(int*) ((IntPtr) p + 8 + x * 68 + 16);
      int bestLevel = *(int*) ((IntPtr) p + 8 + best * 68 + 16);
      if (Module1.CanSynchronize(p, rpn, x) && (level < bestLevel || level == bestLevel && best != rpn
          && *(short*) ((IntPtr) p + (rpn * 1023 + x) * 2 + 69572) > *(short*) ((IntPtr) p + (rpn * 1023 + best) * 2 + 69572)))
        best = x;
    }
    return best;
  }
}
