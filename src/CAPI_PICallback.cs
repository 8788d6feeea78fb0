/*
 * Keeps managed callback objects reachable from native code by storing a GCHandle's value as a
 * 4-byte int at the start of small native envelope blocks, which come from the C runtime's
 * operator new. The Module helpers create a handle with no target, set or read that target, and
 * free the handle, zeroing the slot afterwards. PROGMONCB binds its own handle to itself when it
 * is constructed, so a progress report can reach the subclass's CallBack. ONETOUCHCB turns the
 * file name its CallBack supplies into a zero-terminated ANSI buffer that it owns and replaces on
 * each call.
 */
#pragma warning disable 474,1591,1573,0169,0649,0246
using System;
using System.Runtime.CompilerServices;
using System.Security;
using QualaTia.JalveRix.CSDK;
using System.Runtime.InteropServices;
using PROGMONCBEnv = CBEnv;
using ONETOUCHCBEnv = OTENV;

/// <summary>
/// The native slot holds only a GCHandle value stored as an int, which the Module helpers read and
/// write through an int pointer.
/// </summary>
internal struct CBEnv
{
	private int handle;
}

/// <summary>
/// Same one-int layout as CBEnv; the OTENV overloads of AllocHandle, FreeHandle, SetTarget and
/// GetTarget use it for ONETOUCHCB targets.
/// </summary>
internal struct OTENV
{
	private int handle;
}

internal partial class Module
{
	/// <summary>
	/// Imports the C runtime's cdecl operator delete, with operator new below it, so envelopes and
	/// string buffers are freed by the same allocator that made them.
	/// </summary>
	[SuppressUnmanagedCodeSecurity, DllImport("MSVCR90.dll", EntryPoint = "??3@YAXPAX@Z", CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
	public extern unsafe static void delete(void* block);

	[SuppressUnmanagedCodeSecurity, DllImport("MSVCR90.dll", EntryPoint = "??2@YAPAXI@Z", CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
	public extern unsafe static void* @new(uint size);

	/// <summary>
	/// Allocates a handle with no target and stores its value in the envelope; ToInt32 can hold
	/// only a 32-bit handle value.
	/// </summary>
	[SpecialName]
	public unsafe static PROGMONCBEnv* InitEnvelope(PROGMONCBEnv* r)
	{
		*(int*)r = ((global::System.IntPtr)global::System.Runtime.InteropServices.GCHandle.Alloc(null)).ToInt32();
        return r;
	}

	[SpecialName]
	public unsafe static ONETOUCHCBEnv* InitEnvelope(ONETOUCHCBEnv* r)
	{
		*(int*)r = ((global::System.IntPtr)global::System.Runtime.InteropServices.GCHandle.Alloc(null)).ToInt32();
        return r;
	}

	/// <summary>
	/// Frees the handle first, then releases the block only when bit 0 of flags is set: flags 1
	/// does both, while flags 0 frees only the handle.
	/// </summary>
	public unsafe static void* DeleteEnvelope(ONETOUCHCBEnv* r, uint flags)
	{
		Module.ClearEnvelope(r);
		if ((flags & 1) != 0)
		{
			Module.delete((void*)r);
		}
		return (void*)r;
	}

	public unsafe static void ClearEnvelope(ONETOUCHCBEnv* r)
	{
		// Rebuilds the handle from the stored int, and after Free the slot is zeroed.
		global::System.Runtime.InteropServices.GCHandle gCHandle = (global::System.Runtime.InteropServices.GCHandle)(new global::System.IntPtr(*(int*)r));
		gCHandle.Free();
		*(int*)r = 0;
	}

	[SpecialName]
	public unsafe static CBEnv* AllocHandle(CBEnv* r)
	{
		*(int*)r = ((global::System.IntPtr)global::System.Runtime.InteropServices.GCHandle.Alloc(null)).ToInt32();
        return r;
	}

	public unsafe static void FreeHandle(CBEnv* r)
	{
		global::System.Runtime.InteropServices.GCHandle gCHandle = (global::System.Runtime.InteropServices.GCHandle)(new global::System.IntPtr(*(int*)r));
		gCHandle.Free();
		*(int*)r = 0;
	}

	public unsafe static CBEnv* SetTarget(CBEnv* r, PROGMONCB target)
	{
		global::System.Runtime.InteropServices.GCHandle gCHandle = (global::System.Runtime.InteropServices.GCHandle)(new global::System.IntPtr(*(int*)r));
		// Setting Target keeps the callback object reachable while the handle lives; GetTarget
		// reads it back with a cast.
		gCHandle.Target = target;
		return r;
	}

	public unsafe static PROGMONCB GetTarget(CBEnv* r)
	{
		global::System.Runtime.InteropServices.GCHandle gCHandle = (global::System.Runtime.InteropServices.GCHandle)(new global::System.IntPtr(*(int*)r));
		return (PROGMONCB)gCHandle.Target;
	}

	[SpecialName]
	public unsafe static OTENV* AllocHandle(OTENV* r)
	{
		*(int*)r = ((global::System.IntPtr)global::System.Runtime.InteropServices.GCHandle.Alloc(null)).ToInt32();
        return r;
	}

	public unsafe static void FreeHandle(OTENV* r)
	{
		global::System.Runtime.InteropServices.GCHandle gCHandle = (global::System.Runtime.InteropServices.GCHandle)(new global::System.IntPtr(*(int*)r));
		gCHandle.Free();
		*(int*)r = 0;
	}

	public unsafe static OTENV* SetTarget(OTENV* r, ONETOUCHCB target)
	{
		global::System.Runtime.InteropServices.GCHandle gCHandle = (global::System.Runtime.InteropServices.GCHandle)(new global::System.IntPtr(*(int*)r));
		gCHandle.Target = target;
		return r;
	}

	public unsafe static ONETOUCHCB GetTarget(OTENV* r)
	{
		global::System.Runtime.InteropServices.GCHandle gCHandle = (global::System.Runtime.InteropServices.GCHandle)(new global::System.IntPtr(*(int*)r));
		return (ONETOUCHCB)gCHandle.Target;
	}
}
namespace QualaTia.JalveRix.CSDK
{
	[Microsoft.VisualC.MiscellaneousBits(1)]
	public struct PROGRESSMONITOR
	{
		public int ProcessId;

		public int Percent;
	}

	public abstract class PROGMONCB
	{
		/// <summary>
		/// Native block whose handle points back at this object.
		/// </summary>
		private unsafe PROGMONCBEnv* envelope;

		public unsafe PROGMONCB()
		{
			// Four bytes is exactly one int, the envelope's handle slot.
			PROGMONCBEnv* intPtr = (PROGMONCBEnv*)Module.@new(4u);
			bool flag = false;
			PROGMONCBEnv* intPtr2;
			try
			{
				if (intPtr != null)
				{
					*(int*)intPtr = ((global::System.IntPtr)global::System.Runtime.InteropServices.GCHandle.Alloc(null)).ToInt32();
					intPtr2 = intPtr;
					flag = true;
				}
				else
				{
					intPtr2 = null;
					flag = true;
				}
			}
			finally
			{
				if (!flag)
				{
					Module.delete((void*)intPtr);
				}
			}
			this.envelope = intPtr2;
			// Binds the new handle to this instance, so native code holding the envelope can reach
			// the subclass.
			global::System.Runtime.InteropServices.GCHandle gCHandle2 = (global::System.Runtime.InteropServices.GCHandle)(new global::System.IntPtr(*(int*)this.envelope));
			gCHandle2.Target = this;
		}

		public abstract int CallBack(PROGRESSMONITOR progMon);

		public unsafe static int reset(int sid)
		{
			return Module.kRecSetCBProgMon(sid, 0, 0);
		}
	}
	public abstract class ONETOUCHCB
	{
		private unsafe ONETOUCHCBEnv* envelope;

		/// <summary>
		/// ANSI copy of the most recent file name, owned by this object and replaced by setString.
		/// </summary>
		private unsafe sbyte* strImageFile;

		public unsafe ONETOUCHCB()
		{
			// Unlike PROGMONCB, this constructor makes no envelope or handle.
			this.envelope = null;
			this.strImageFile = null;
		}

		public unsafe sbyte* setString(string pImageFile)
		{
			sbyte* result;
			// Frees the previous buffer first, so at most one copy is live at a time, and a null
			// argument only clears it.
			if (this.strImageFile != null)
			{
				Module.delete((void*)this.strImageFile);
				this.strImageFile = null;
			}
			if (pImageFile != null)
			{
				// Converts UTF-16 text to the system ANSI code page. For example, an 8-character
				// ASCII path gives 16 Unicode bytes, then 8 ANSI bytes, and a 9-byte buffer with a
				// zero at index 8.
				byte[] array = global::System.Text.Encoding.Convert(global::System.Text.Encoding.Unicode, global::System.Text.Encoding.Default, global::System.Text.Encoding.Unicode.GetBytes(pImageFile));
				this.strImageFile = (sbyte*)Module.@new((uint)(array.Length + 1));
				global::System.Runtime.InteropServices.Marshal.Copy(array, 0, new global::System.IntPtr((void*)this.strImageFile), array.Length);
				*(this.strImageFile + array.Length) = 0;
				result = this.strImageFile;
			}
			else
			{
				result = (sbyte*)null;
			}
			return result;
		}

		/// <summary>
		/// bMore is marshaled as one byte; the implementer returns the next file name through
		/// pImageFile.
		/// </summary>
		public abstract int CallBack([MarshalAs(UnmanagedType.U1)] bool bMore, out string pImageFile);
	}
}
