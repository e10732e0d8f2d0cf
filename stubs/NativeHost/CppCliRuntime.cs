// Stand-in for the C++/CLI runtime pieces that a mixed-mode module's start-up and shutdown code (005_part's Module1) uses: plain declarations; the native start-up itself is not here.
using System;

public class Progress
{
    public enum State
    {
        Uninitialized
    }
}

public enum __enative_startup_state
{
    __uninitialized
}

public struct LanguageSupport { }

/// <summary>A native root holding a handle to a managed string.</summary>
public struct StringRoot { }

public class ModuleLoadException : Exception
{
    public ModuleLoadException(string message) : base(message)
    {
    }

    public ModuleLoadException(string message, Exception innerException) : base(message, innerException)
    {
    }
}

public class ModuleLoadExceptionHandlerException : ModuleLoadException
{
    public Exception NestedException { get; }

    public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
    {
        NestedException = nestedException;
    }
}

public class ModuleUninitializer
{
    public static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

    public void AddHandler(EventHandler handler)
    {
        AppDomain.CurrentDomain.DomainUnload += handler;
    }
}

/// <summary>
/// The runtime's globals and functions that a module's own start-up code reaches by short name;
/// the module's class derives from it.
/// </summary>
public unsafe class CppCliRuntime
{
    public static bool DefaultDomainInitializedPerProcess;
    public static bool DefaultDomainEntered;
    public static bool DefaultDomainInitializedNative;
    public static bool DefaultDomainInitializedNativeFromCCTOR;
    public static int AllDomainsCount;
    public static uint __exit_list_size;
    public static delegate*<void>* __onexitbegin_m;
    public static delegate*<void>* __onexitend_m;
    public static uint __native_dllmain_reason = uint.MaxValue;
    public static uint __native_vcclrit_reason = uint.MaxValue;
    public static __enative_startup_state __native_startup_state;
    static object lockObject;

    // The runtime's native start-up and its exit lists are not here.
    public static bool DefaultDomainHasPerProcess() => throw new NotSupportedException();

    public static bool DefaultDomainHasNative() => throw new NotSupportedException();

    public static void DefaultDomainInitialize() => throw new NotSupportedException();

    public static void InitializeLanguageSupportCore(LanguageSupport* support) => throw new NotSupportedException();

    public static void DefaultDomainUninitialize() => throw new NotSupportedException();

    // The module's lock object: stored, read and dropped.
    public static void _lock_Set(object value) => lockObject = value;

    public static object _lock_Get() => lockObject;

    public static void _lock_Destruct() => lockObject = null;

    public static int _atexit_m(delegate*<void> func) => throw new NotSupportedException();

    public static void _exit_callback() => throw new NotSupportedException();

    public static void _app_exit_callback() => throw new NotSupportedException();

    // Runs the destructor on the block while an exception unwinds.
    public static void ___CxxCallUnwindDelDtor(delegate*<void*, void> destructor, void* block) => destructor(block);
}
