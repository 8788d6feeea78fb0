// Usage: Example.exe <session id> <file name>...
using QualaTia.JalveRix.CSDK;

class FileNames : ONETOUCHCB
{
	public override int CallBack(bool bMore, out string pImageFile) { pImageFile = null; return 0; }
}

static class Program
{
	static unsafe void Main(string[] args)
	{
		// args[0] is parsed as the session id, so a missing or non-numeric argument throws before
		// anything is printed.
		global::System.Console.WriteLine("reset status: " + PROGMONCB.reset(int.Parse(args[0])));
		var names = new FileNames();
		for (int i = 1; i < args.Length; i++)
		{
			sbyte* buffer = names.setString(args[i]);
			int length = 0;
			while (buffer[length] != 0) length++;
			global::System.Console.WriteLine(new string(buffer) + " (" + length + " bytes)");
		}
		global::System.Console.WriteLine("setString(null) is null: " + (names.setString(null) == null));
	}
}
