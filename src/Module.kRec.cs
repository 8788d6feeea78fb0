using System.Runtime.InteropServices;
using System.Security;

internal partial class Module
{
	/// <summary>
	/// The native SDK's cdecl export: sets a session's progress callback and its context, or clears
	/// both when they are 0, and returns the SDK's status.
	/// </summary>
	[SuppressUnmanagedCodeSecurity, DllImport("krec", EntryPoint = "kRecSetCBProgMon", CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
	public extern static int kRecSetCBProgMon(int sid, nint callback, nint context);
}
