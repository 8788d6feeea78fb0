/*
 * Checks the callback wrappers from the SDK. A progress subclass must come back from its native
 * envelope through Module.GetTarget and pass calls through. reset must return the expected status
 * codes. setString must give a zero-terminated copy in the Encoding.Default bytes. The envelope
 * helpers are run through allocating, binding, reading and freeing.
 */
using System;
using System.Reflection.Emit;
using System.Text;
using QualaTia.JalveRix.CSDK;
using Xunit;

public class CallbackTests
{
	class Progress : PROGMONCB
	{
		public PROGRESSMONITOR Last;
		public override int CallBack(PROGRESSMONITOR progMon) { Last = progMon; return 0; }
	}

	class OneTouch : ONETOUCHCB
	{
		public override int CallBack(bool bMore, out string pImageFile) { pImageFile = null; return 0; }
	}

	// Under Mono, FieldInfo.GetValue returns the wrong value for a pointer field; ldfld reads it right.
	static unsafe CBEnv* Envelope(PROGMONCB cb)
	{
		// The method is owned by PROGMONCB and skips visibility checks, so its IL can read the
		// non-public envelope field.
		var method = new DynamicMethod("envelope", typeof(IntPtr), new[] { typeof(PROGMONCB) }, typeof(PROGMONCB), true);
		var il = method.GetILGenerator();
		il.Emit(OpCodes.Ldarg_0);
		il.Emit(OpCodes.Ldfld, typeof(PROGMONCB).GetField("envelope", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance));
		// Conv_I turns the loaded pointer into a native int, so Invoke returns it boxed as IntPtr,
		// which is then cast back to CBEnv*.
		il.Emit(OpCodes.Conv_I);
		il.Emit(OpCodes.Ret);
		return (CBEnv*)(IntPtr)method.Invoke(null, new object[] { cb });
	}

	[Fact]
	public unsafe void ProgressCallbackIsBoundToItsEnvelope()
	{
		var cb = new Progress();
		PROGMONCB bound = Module.GetTarget(Envelope(cb));
		Assert.Same(cb, bound);
		bound.CallBack(new PROGRESSMONITOR { ProcessId = 7, Percent = 42 });
		Assert.Equal(7, cb.Last.ProcessId);
		Assert.Equal(42, cb.Last.Percent);
	}

	[Fact]
	public void ResetReturnsTheSdkStatus()
	{
		Assert.Equal(0, PROGMONCB.reset(0));
		Assert.Equal(-1, PROGMONCB.reset(16));
	}

	static unsafe byte[] Bytes(sbyte* p, int length)
	{
		var bytes = new byte[length];
		for (int i = 0; i < length; i++) bytes[i] = (byte)p[i];
		return bytes;
	}

	[Fact]
	public unsafe void SetStringKeepsOneZeroTerminatedAnsiCopy()
	{
		var cb = new OneTouch();
		foreach (string name in new[] { "scan1.tif", "pages/Ärger.tif" })
		{
			byte[] expected = Encoding.Default.GetBytes(name);
			sbyte* p = cb.setString(name);
			Assert.Equal(expected, Bytes(p, expected.Length));
			Assert.Equal(0, p[expected.Length]);
		}
		Assert.True(cb.setString(null) == null);
	}

	[Fact]
	public unsafe void EnvelopeHelpersSetReadAndFreeTheHandle()
	{
		var cb = new Progress();
		CBEnv* env = Module.AllocHandle((CBEnv*)Module.@new(4u));
		Module.SetTarget(env, cb);
		Assert.Same(cb, Module.GetTarget(env));
		Module.FreeHandle(env);
		// After FreeHandle, the envelope's first int reads zero; the test checks this before
		// releasing the block with delete.
		Assert.Equal(0, *(int*)env);
		Module.delete(env);

		OTENV* block = Module.InitEnvelope((OTENV*)Module.@new(4u));
		// InitEnvelope leaves a nonzero first int; DeleteEnvelope with 0 must return the same
		// pointer and zero that int.
		Assert.NotEqual(0, *(int*)block);
		Assert.True(Module.DeleteEnvelope(block, 0) == block);
		Assert.Equal(0, *(int*)block);
		Module.delete(block);
	}
}
