using NativeInterop;
#if CRT_STARTUP
using b;
using PandAr;
#endif
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

#nullable disable
internal partial class Module1
{
#if CRT_STARTUP
  // The C runtime start-up of the mixed-mode DLL (start-up state, exit lists, AppDomain handles) and
  // the externs of the native half. Nothing on Mono calls them and their types and library names are
  // gone, so they stay out of the build; the members the wrappers reach follow the #endif or stand
  // in Module1.Native.cs.
  [FixedAddressValueType]
  internal static int ExitGuard;
  [FixedAddressValueType]
  internal static b.Progress.State ShutdownState;
  [FixedAddressValueType]
  internal static bool IsLoaderActive;
  [FixedAddressValueType]
  internal static b.Progress.State DomainState;
  [FixedAddressValueType]
  internal static int ExitRegistrations;
  [FixedAddressValueType]
  internal static b.Progress.State ThreadState;
  [FixedAddressValueType]
  internal static b.Progress.State ProcessState;
  [FixedAddressValueType]
  internal static uint __exit_list_size_app_domain;
  [FixedAddressValueType]
  internal static unsafe delegate*<void>* __onexitbegin_app_domain;
  [FixedAddressValueType]
  internal static unsafe delegate*<void>* __onexitend_app_domain;
  [FixedAddressValueType]
  internal static unsafe void* AppDomainHandle;
  [FixedAddressValueType]
  internal static int AppDomainRefCount;

  [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_encode_pointer")]
  [SuppressUnmanagedCodeSecurity]
  [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
  public static extern unsafe void* _encode_pointer(void* p0);

  [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_decode_pointer")]
  [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void* _decode_pointer(void* p0);

  [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_encoded_null")]
  [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void* _encoded_null();

  [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
  public static extern unsafe void* _getFiberPtrId();

  [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern void _amsg_exit(int p0);

  [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
  public static extern void __security_init_cookie();

  [DllImport("", CallingConvention = CallingConvention.StdCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern void Sleep(uint p0);

  [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern void LogFailure(string p0, Exception p1);

  [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern void LogMessage(string p0);

  [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern void ClearErrorState();

  [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern void ChainException(Exception p0, Exception p1);

  [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern void RegisterUnloadHandler(EventHandler p0);

  [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern void _cexit();

  [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern void terminate();

  [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [return: MarshalAs(UnmanagedType.U1)]
  public static extern unsafe bool IsStreamGood(std.ios_base* p0);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe void ResetStream(std.z* p0);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe NativeInterop.NativeRef* AssignObject(NativeInterop.NativeRef* p0, NativeInterop.NativeCharBuffer* p1);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe std.v* ConstructVector(std.v* p0);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe std.v* AppendVector(std.v* p0, std.v* p1);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe void ClearVector(std.v* p0);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe sbyte* GetVectorElement(std.v* p0, uint p1);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe sbyte* GetVectorData(std.v* p0);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe uint AppendBuffer(std.v* p0, sbyte* p1, uint p2);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe uint FillBuffer(std.v* p0, sbyte p1, uint p2);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe std.v* SubrangeVector(std.v* p0, std.v* p1, uint p2, uint p3);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe void SetFlag(std.ab* p0, int p1, [MarshalAs(UnmanagedType.U1)] bool p2);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe std.z* SeekStream(std.z* p0, int p1);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe void WriteChars(std.z* p0, char* p1, int p2, int p3);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [return: MarshalAs(UnmanagedType.U1)]
  public static extern unsafe bool IsStreamAtEnd(std.z* p0);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe void FlushStream(std.z* p0);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe CRuntimeClass* GetRuntimeClass(CObject* p0);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe NativeInterop.NativeRef* CombineObjects(NativeInterop.NativeRef* p0, NativeInterop.NativeRef* p1);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe NativeInterop.NativeRef* SubtractObjects(NativeInterop.NativeRef* p0, NativeInterop.NativeRef* p1);

  [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [return: MarshalAs(UnmanagedType.U1)]
  public static extern unsafe bool StartsWithText(std.v* p0, sbyte* p1);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe NativeInterop.NativeRef* GetObjectByName(NativeInterop.NativeRef* p0, sbyte* p1);

  [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe std.w* BuildStringWithDelimiter(std.w* p0, std.v* p1, sbyte p2);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe char* GetBufferChars(NativeInterop.NativeCharBuffer* p0);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe void ResetBuffer(NativeInterop.NativeCharBuffer* p0);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe void DestroyObject(NativeInterop.NativeRef* p0);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe NativeInterop.NativeRef* DetachObject(NativeInterop.NativeRef* p0);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe std.exception* AssignException(std.exception* p0, std.exception* p1);

  [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe void FreeBlock(void* p0);

  [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe void delete(void* p0);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe void DestroyException(std.exception* p0);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe std.v* AssignVectorFromString(std.v* p0, sbyte* p1);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe NativeInterop.NativeRef* FindObjectByName(NativeInterop.NativeRef* p0, sbyte* p1);

  [DllImport("", CallingConvention = CallingConvention.StdCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe std.exception* CopyException(std.exception* p0);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe CRuntimeClass* GetRgnRuntimeClass(CRgn* p0);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe CRuntimeClass* GetGdiRuntimeClass(CGdiObject* p0);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe int GetGdiHandle(CGdiObject* p0);

  [DllImport("", CallingConvention = CallingConvention.StdCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe int AfxMessageBox(char* p0, uint p1, uint p2);

  [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

  [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern int __CxxQueryExceptionSize();

  [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe int __CxxDetectRethrow(void* p0);

  [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

  [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe NativeInterop.NativeRef* FindObjectByWideName(NativeInterop.NativeRef* p0, char* p1);

  [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe NativeInterop.NativeRef* GetObjectByWideName(NativeInterop.NativeRef* p0, char* p1);

  [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "")]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe void* @new(uint p0);

  /// <summary>
  /// Returns true when no DllMain reason has been recorded, or when a vcclrit reason has been
  /// recorded. Otherwise it returns true only when the DllMain reason is neither 0 nor 1.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool IsProcessDetaching()
  {
    int num1;
    if (Module1.__native_dllmain_reason == 4294967295U)
      num1 = 0;
    else
      num1 = 1;
    if ((byte) num1 == 0)
      return true;
    int num3;
    if (Module1.__native_vcclrit_reason == 4294967295U)
      num3 = 0;
    else
      num3 = 1;
    if ((byte) num3 != 0)
      return true;
    int num5;
    if ((byte) (Module1.__native_dllmain_reason == 1U ? 1 : 0) == 0 && (byte) (Module1.__native_dllmain_reason == 0U ? 1 : 0) == 0)
      num5 = 1;
    else
      num5 = 0;
    return (byte) num5 != 0;
  }

  internal static unsafe int KeepCookieAlive(void* cookie)
  {
    GC.KeepAlive((object) 2147483647 /*0x7FFFFFFF*/);
    return 0;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool ShouldRunExitCallbacks()
  {
    int num;
    if (Module1.hz() && !Module1.cn || Module1.ia() && !Module1.cp && Module1.__native_startup_state == __enative_startup_state.__uninitialized)
      num = 1;
    else
      num = 0;
    return (byte) num != 0;
  }

  internal static void ResetExitRegistrations() => Module1.ExitRegistrations = 0;

  internal static void ResetExitGuard() => Module1.ExitGuard = 0;

  internal static void ClearLoaderActive() => Module1.IsLoaderActive = false;

  internal static void ResetThreadState() => Module1.ThreadState = b.Progress.State.Uninitialized;

  internal static void ResetDomainState() => Module1.DomainState = b.Progress.State.Uninitialized;

  internal static void ResetProcessState() => Module1.ProcessState = b.Progress.State.Uninitialized;

  internal static void ResetShutdownState() => Module1.ShutdownState = b.Progress.State.Uninitialized;

  internal static unsafe void ReportDefaultDomainFailure(LanguageSupport* p)
  {
    Module1.SetHandleMessage((HandleSlot*) p, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
    Module1.ic();
  }

  [DebuggerStepThrough]
  internal static unsafe void RegisterUnloadEvents(LanguageSupport* p)
  {
    Module1.SetHandleMessage((HandleSlot*) p, "The C++ module failed to load during registration for the unload events.\n");
    Module1.RegisterUnloadHandler(new EventHandler(Module1.OnAppDomainUnload));
  }

  internal static void RunAppExitCallback() => Module1._app_exit_callback();

  internal static unsafe int OnProcessExit(void* cookie)
  {
    Module1._exit_callback();
    Module1.cn = false;
    if (Module1.ct)
    {
      Module1._cexit();
      Module1.__native_startup_state = __enative_startup_state.__uninitialized;
      Module1.ct = false;
    }
    Module1.cp = false;
    return 0;
  }

  [PrePrepareMethod]
  [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
  internal static void OnAppDomainUnload(object source, EventArgs arguments)
  {
    // ExitGuard is swapped to 1 so the app-exit callback runs at most once per domain, even if
    // unload fires more than once.
    if (Module1.ExitRegistrations != 0 && Interlocked.Exchange(ref Module1.ExitGuard, 1) == 0)
    {
      // cq counts module loads; the last one to leave triggers iw.
      bool num = Interlocked.Decrement(ref Module1.cq) == 0;
      Module1.RunAppExitCallback();
      if (num)
        Module1.iw();
    }
  }

  [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
  [DebuggerStepThrough]
  internal static unsafe void ReleaseOnFailure(LanguageSupport* p, Exception innerException)
  {
    try
    {
      bool num = Interlocked.Decrement(ref Module1.cq) == 0;
      Module1.RunAppExitCallback();
      if (!num)
        return;
      Module1.iw();
    }
    catch (Exception ex)
    {
      // A failure during cleanup is chained onto the load failure rather than replacing it.
      Module1.ChainException(innerException, ex);
    }
    catch
    {
      Module1.ChainException(innerException, (Exception) null);
    }
  }

  [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
  [DebuggerStepThrough]
  internal static unsafe void InitializeNativeModule(LanguageSupport* p)
  {
    bool flag = false;
    // The increment happens inside a finally of a constrained region, so flag is true exactly when
    // cq was raised. Only then does a failure undo it through ReleaseOnFailure.
    RuntimeHelpers.PrepareConstrainedRegions();
    try
    {
      Module1.SetHandleMessage((HandleSlot*) p, "The C++ module failed to load.\n");
      RuntimeHelpers.PrepareConstrainedRegions();
      try
      {
      }
      finally
      {
        Interlocked.Increment(ref Module1.cq);
        flag = true;
      }
      Module1.it(p);
    }
    catch (Exception ex)
    {
      if (flag)
        Module1.ReleaseOnFailure(p, ex);
      Module1.LogFailure(Module1.GetHandleMessage((HandleSlot*) p), ex);
    }
    catch
    {
      if (flag)
        Module1.ReleaseOnFailure(p, (Exception) null);
      Module1.LogFailure(Module1.GetHandleMessage((HandleSlot*) p), (Exception) null);
    }
  }

  internal static unsafe LanguageSupport* AllocateHandle(LanguageSupport* p)
  {
    Module1.AllocateHandleSlot((HandleSlot*) p);
    return p;
  }

  internal static unsafe void FreeHandle(LanguageSupport* p) => Module1.FreeHandleSlot((HandleSlot*) p);

  /// <summary>
  /// Stores the handle as a 32-bit int in the slot, which assumes 32-bit pointers. The handle must
  /// be freed with FreeHandleSlot, which also zeroes the slot.
  /// </summary>
  [DebuggerStepThrough]
  internal static unsafe HandleSlot* AllocateHandleSlot(HandleSlot* p)
  {
    *(int*) p = ((IntPtr) GCHandle.Alloc((object) null)).ToInt32();
    return p;
  }

  [DebuggerStepThrough]
  internal static unsafe void FreeHandleSlot(HandleSlot* p)
  {
    ((GCHandle) new IntPtr(*(int*) p)).Free();
    *(int*) p = 0;
  }

  [DebuggerStepThrough]
  internal static unsafe HandleSlot* SetHandleMessage(HandleSlot* p, string t)
  {
    GCHandle handle = (GCHandle) new IntPtr(*(int*) p);
    handle.Target = (object) t;
    return p;
  }

  internal static unsafe string GetHandleMessage(HandleSlot* p)
  {
    return (string) ((GCHandle) new IntPtr(*(int*) p)).Target;
  }

  [DebuggerStepThrough]
  internal static unsafe ValueType GetAppDomainValue()
  {
    if (Module1.AppDomainHandle != null)
      return (ValueType) GCHandle.FromIntPtr(new IntPtr(Module1.AppDomainHandle));
    return (ValueType) null;
  }

  [DebuggerStepThrough]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool HasAppDomainValue() => Module1.jj() != null;

  [DebuggerStepThrough]
  internal static unsafe void EnsureAppDomainValue()
  {
    // The reference count restarts at 0 only when the per-domain value is created, so the first
    // call leaves it at 1.
    if (!Module1.HasAppDomainValue())
    {
      object o = new object();
      Module1.AppDomainHandle = (void*) 0;
      Module1.ji(o);
      Module1.AppDomainRefCount = 0;
    }
    ++Module1.AppDomainRefCount;
  }

  [DebuggerStepThrough]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool TryInitAppDomain()
  {
    Module1.EnsureAppDomainValue();
    return Module1.HasAppDomainValue();
  }

  [DebuggerStepThrough]
  internal static void ReleaseAppDomainRef()
  {
    // When the count drops to 0 the per-domain value is released through jk. Calls must pair with
    // EnsureAppDomainValue.
    --Module1.AppDomainRefCount;
    if (Module1.AppDomainRefCount != 0)
      return;
    Module1.jk();
  }

  [DebuggerStepThrough]
  internal static unsafe int _initatexit_m()
  {
    bool num = true;
    int ret = 0;
    if (Module1.TryInitAppDomain() == num)
    {
      // 128 bytes hold 32 four-byte entries, matching the size 32 recorded below. Begin and end
      // start equal, so the list is empty.
      IntPtr p = Marshal.AllocHGlobal(128 /*0x80*/);
      Module1.cy = (delegate*<void>*) Module1._encode_pointer(p.ToPointer());
      Module1.cz = Module1.cy;
      Module1.cx = 32U;
      ret = 1;
    }
    // Returns 0 when the domain value could not be set up. By contrast, _initatexit_app_domain
    // always returns 1.
    return ret;
  }

  [DebuggerStepThrough]
  internal static unsafe int _initatexit_app_domain()
  {
    bool num = true;
    if (Module1.TryInitAppDomain() == num)
    {
      IntPtr p = Marshal.AllocHGlobal(128 /*0x80*/);
      Module1.__onexitbegin_app_domain = (delegate*<void>*) Module1._encode_pointer(p.ToPointer());
      Module1.__onexitend_app_domain = Module1.__onexitbegin_app_domain;
      Module1.__exit_list_size_app_domain = 32U;
    }
    return 1;
  }

  [DebuggerStepThrough]
  internal static ModuleHandle GetThisModuleHandle()
  {
    return typeof (b.ThisModule).Module.ModuleHandle;
  }

  [DebuggerStepThrough]
  internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
  {
    return (delegate*<void*>) Module1.GetThisModuleHandle().ResolveMethodHandle((int) methodToken).GetFunctionPointer().ToPointer();
  }

  /// <summary>
  /// The text buffer sits 12 bytes into the logic_error object.
  /// </summary>
  internal static unsafe sbyte* GetLogicErrorText(std.logic_error* p) => Module1.GetVectorData((std.v*) ((IntPtr) p + 12));
#endif

  /// <summary>
  /// Each building holds two runs of 72-byte floors: the count at offset 4 and the count at offset
  /// 8 give how many floors in each run are reset. A count of zero or less skips its run entirely.
  /// </summary>
  internal static unsafe void ResetBuilding(CBuilding* p)
  {
    // A count of zero or less skips this run; the do-while below would otherwise reset at least
    // one floor.
    if (0 < *(int*) ((IntPtr) p + 8))
    {
      // The first run starts at offset 8523708 and steps 72 bytes per floor, so with a count of 3
      // it touches offsets 8523708, 8523780 and 8523852.
      CFloor* p1 = (CFloor*) ((IntPtr) p + 8523708);
      int num = 0;
      do
      {
        Module1.ResetFloor(p1);
        ++num;
        p1 = (CFloor*) ((IntPtr) p1 + 72);
      }
      while (num < *(int*) ((IntPtr) p + 8));
    }
    // The second run is indexed 51 through count+50, so the number of floors reset equals the
    // count at offset 4. With a count of 2, indices 51 and 52 are reset.
    int num1 = 51;
    if (51 <= *(int*) ((IntPtr) p + 4) + 50)
    {
      // The second run starts at offset 8527380, which is 3672 bytes (51 floors of 72 bytes) past
      // the first run's start.
      CFloor* p2 = (CFloor*) ((IntPtr) p + 8527380);
      do
      {
        Module1.ResetFloor(p2);
        ++num1;
        p2 = (CFloor*) ((IntPtr) p2 + 72);
      }
      while (num1 <= *(int*) ((IntPtr) p + 4) + 50);
    }
    *(int*) ((IntPtr) p + 8530908) = 0;
    *(int*) ((IntPtr) p + 8) = 0;
    *(int*) ((IntPtr) p + 4) = 0;
    *(int*) ((IntPtr) p + 8523696) = 0;
    // The counts are zeroed only after both loops, because each loop reads its bound from these
    // fields on every pass.
    Module1.ResetBuffer((NativeInterop.NativeCharBuffer*) ((IntPtr) p + 8523692));
  }

#if CRT_STARTUP
  internal static unsafe void DumpObject(CObject* p, CDumpContext* dc)
  {
  }

  internal static unsafe void AssertValidObject(CObject* p)
  {
  }

  internal static unsafe void SerializeObject(CObject* p, CArchive* ar)
  {
  }
#endif

  internal static unsafe void DeleteBlock(void* p) => Module1.delete(p);

  /// <summary>
  /// Steps through 1023 cluster records of 68 bytes, starting 24 bytes in. When t is true the four
  /// link fields are set to 1023 and the flag byte to 1; the buffer and the count at -8 are reset
  /// regardless of t.
  /// </summary>
  internal static unsafe void InitializeClusters(CCluster* p, [MarshalAs(UnmanagedType.U1)] bool t)
  {
    CCluster* p1 = (CCluster*) ((IntPtr) p + 24);
    uint num1 = 1023U;
    uint num2;
    do
    {
      if (t)
      {
        *(int*) ((IntPtr) p1 - 4) = 1023;
        *(int*) p1 = 1023;
        *(int*) ((IntPtr) p1 + 4) = 1023;
        *(int*) ((IntPtr) p1 + 8) = 1023;
        *(sbyte*) ((IntPtr) p1 - 12) = (sbyte) 1;
      }
      Module1.ResetBuffer((NativeInterop.NativeCharBuffer*) ((IntPtr) p1 + 48));
      *(int*) ((IntPtr) p1 - 8) = 0;
      p1 = (CCluster*) ((IntPtr) p1 + 68);
      num2 = num1 - 1U;
      num1 = num2;
    }
    while (num2 > 0U);
  }

  /// <summary>
  /// Returns the first index after x, below 1023, whose 16-bit cell in row t is at least the
  /// threshold at offset 4255688. It returns 1023 when none qualifies or when x is 1022, the last
  /// valid index.
  /// </summary>
  internal static unsafe int FindNextCluster(CCluster* p, int t, int x)
  {
    if (x == 1022)
      return 1023;
    int num1 = x + 1;
    if (num1 < 1023)
    {
      int num2 = *(int*) ((IntPtr) p + 4255688);
      // Rows are 1023 shorts, or 2046 bytes, each, starting at offset 69572. For t=2 and x+1=5,
      // the cell is at 69572 + (2*1023+5)*2 = 73674.
      CCluster* p1 = (CCluster*) ((IntPtr) p + (t * 1023 + num1) * 2 + 69572);
      do
      {
        if ((int) *(short*) p1 >= num2)
          return num1;
        ++num1;
        p1 = (CCluster*) ((IntPtr) p1 + 2);
      }
      while (num1 < 1023);
    }
    return 1023;
  }

  /// <summary>
  /// For every column of row rpn whose cell reaches the threshold, marks each cluster whose field
  /// at +4 equals that column. The state becomes 3, or 5 if a state was already set.
  /// </summary>
  internal static unsafe void MarkClusterRoot(CCluster* p, int rpn)
  {
    CCluster* p1 = (CCluster*) ((IntPtr) p + rpn * 2046 + 69572);
    CCluster* p2 = (CCluster*) ((IntPtr) p + 4255688);
    int num1 = 0;
    do
    {
      if ((int) *(short*) p1 >= *(int*) p2)
      {
        CCluster* p3 = (CCluster*) ((IntPtr) p + 16);
        uint num2 = 1023U;
        uint num3;
        do
        {
          if (*(int*) ((IntPtr) p3 + 4) == num1)
            *(int*) p3 = *(int*) p3 != 0 ? 5 : 3;
          p3 = (CCluster*) ((IntPtr) p3 + 68);
          num3 = num2 - 1U;
          num2 = num3;
        }
        while (num3 > 0U);
      }
      ++num1;
      p1 = (CCluster*) ((IntPtr) p1 + 2);
    }
    while (num1 < 1023);
  }

  /// <summary>
  /// Follows the chain starting at cluster t. Every record whose field at +20 equals the current t
  /// is marked 4 (or 5 if already set), and the search restarts from index 0 at the record's next
  /// link (+32). It stops when a record links to itself (+28 equals t), when the chain reaches the
  /// sentinel 1023 (no cluster), which no record is matched against, or when a full pass finds no
  /// match.
  /// </summary>
  internal static unsafe void ResolveClusterChain(CCluster* p, int t)
  {
    int root = t;
    int index = 0;
    do
    {
      CCluster* ptr = (CCluster*) ((IntPtr) p + index * 68);
      int num3 = *(int*) ((IntPtr) ptr + 20);
      if (num3 == t && t != 1023)
      {
        *(int*) ((IntPtr) ptr + 16) = *(int*) ((IntPtr) ptr + 16) != 0 ? 5 : 4;
        if (*(int*) ((IntPtr) ptr + 28) == num3 && num3 != 1023)
          break;
        t = *(int*) ((IntPtr) ptr + 32);
        // Resetting the index to 0 and then incrementing it means the next pass scans from index
        // 1, so record 0 is only matched on the first pass.
        index = 0;
      }
      ++index;
    }
    while (index < 1023);
    // Uses the starting cluster as the root row, not the t the walk ended on.
    Module1.MarkClusterRoot(p, root);
  }

  /// <summary>
  /// The sentinel 1023 stands for "no cluster" throughout. Every record is first reset as if
  /// InitializeClusters had been called with t true.
  /// </summary>
  internal static unsafe void ResetClusterTable(CCluster* p)
  {
    *(int*) ((IntPtr) p + 4255696) = 1023;
    CCluster* p1 = (CCluster*) ((IntPtr) p + 24);
    uint num1 = 1023U;
    uint num2;
    do
    {
      *(int*) ((IntPtr) p1 - 4) = 1023;
      *(int*) p1 = 1023;
      *(int*) ((IntPtr) p1 + 4) = 1023;
      *(int*) ((IntPtr) p1 + 8) = 1023;
      *(sbyte*) ((IntPtr) p1 - 12) = (sbyte) 1;
      Module1.ResetBuffer((NativeInterop.NativeCharBuffer*) ((IntPtr) p1 + 48));
      *(int*) ((IntPtr) p1 - 8) = 0;
      p1 = (CCluster*) ((IntPtr) p1 + 68);
      num2 = num1 - 1U;
      num1 = num2;
    }
    while (num2 > 0U);
    // Marks 1023 flag bytes, plus a second run of 1023 bytes right after them, and fills the two
    // 1023x1023 short grids. The first grid lies 2093058 bytes below the cursor and is set to 0;
    // the second is set to 256.
    CCluster* p2 = (CCluster*) ((IntPtr) p + 4255700);
    // 2162630 - 2093058 = 69572, so the zeroed grid is the same one FindNextCluster and
    // MarkClusterRoot read.
    CCluster* p3 = (CCluster*) ((IntPtr) p + 2162630);
    uint num3 = 1023U;
    uint num6;
    do
    {
      *(sbyte*) ((IntPtr) p2 + 1023) = (sbyte) 1;
      *(sbyte*) p2 = (sbyte) 1;
      CCluster* p4 = p3;
      uint num4 = 1023U;
      uint num5;
      do
      {
        *(short*) ((IntPtr) p4 - 2093058) = (short) 0;
        *(short*) p4 = (short) 256;
        p4 = (CCluster*) ((IntPtr) p4 + 2);
        num5 = num4 - 1U;
        num4 = num5;
      }
      while (num5 > 0U);
      p2 = (CCluster*) ((IntPtr) p2 + 1);
      p3 = p4;
      num6 = num3 - 1U;
      num3 = num6;
    }
    while (num6 > 0U);
  }

  /// <summary>
  /// Walks 1023 entries of 68 bytes in the table pointed to by offset 64. Entries whose value at
  /// -36 is outside 1..1022 are left untouched, so entry value 0 and the value 1023 are never
  /// cleared.
  /// </summary>
  internal static unsafe void ResetFloor(CFloor* p)
  {
    // The table pointer is read at its full width (8 bytes on 64-bit). The cursor starts 48 bytes
    // into the first entry, which is why the fields below use negative offsets.
    CDAP* cdapPtr = (CDAP*) (*(IntPtr*) ((IntPtr) p + 64) + 48);
    uint num1 = 1023U;
    uint num3;
    do
    {
      int num2 = *(int*) ((IntPtr) cdapPtr - 36);
      if (num2 > 0 && num2 < 1023)
      {
        *(int*) ((IntPtr) cdapPtr + 8) = 0;
        *(int*) ((IntPtr) cdapPtr + 12) = 16777215 /*0xFFFFFF*/;
        Module1.ResetBuffer((NativeInterop.NativeCharBuffer*) ((IntPtr) cdapPtr + 4));
        *(int*) ((IntPtr) cdapPtr - 16) = 0;
        *(sbyte*) ((IntPtr) cdapPtr - 43) = (sbyte) 0;
      }
      cdapPtr = (CDAP*) ((IntPtr) cdapPtr + 68);
      num3 = num1 - 1U;
      num1 = num3;
    }
    while (num3 > 0U);
    *(int*) ((IntPtr) p + 8) = 0;
    *(int*) ((IntPtr) p + 4) = 0;
    Module1.ResetBuffer((NativeInterop.NativeCharBuffer*) ((IntPtr) p + 20));
  }

#if CRT_STARTUP
  internal static int _AfxInitManaged() => 0;
#endif
}
