namespace melvania.lib.HWEnv.HWTrace
{
	// The hardware files import this namespace; their trace switches are HWDebugging.Trace.
}
