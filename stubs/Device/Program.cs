// Stands in for the phone's host (the Android head project): the console a person uses in place of the
// phone's screen. One command a line (see Phone.Run); prints the screen after each.
namespace MelvaDex.Device
{
	using System;

	public static class Program
	{
		public static void Main(string[] args)
		{
			var stdout = Console.Out;
			var phone = new Phone();
			stdout.WriteLine(phone.Start(args) + Environment.NewLine);
			string line;
			while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
				stdout.WriteLine(phone.Do(line) + Environment.NewLine);
			phone.Stop();
		}
	}
}
