using System;

namespace DalraRio
{
	/// <summary>
	/// Prints a line on each SystemIdle and SystemResume; the argument is SystemInterval in ms.
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			IdleTimer timer = new IdleTimer(int.Parse(args[0]));
			timer.SystemIdle += delegate
			{
				Console.WriteLine("SystemIdle: idle for {0} ms", timer.GetRelativeSystemIdleTime());
			};
			timer.SystemResume += delegate
			{
				Console.WriteLine("SystemResume: idle for {0} ms", timer.GetRelativeSystemIdleTime());
			};
			timer.Enabled = true;
			Console.WriteLine("Waiting for {0} ms without input; press Enter to quit.", timer.SystemInterval);
			Console.ReadLine();
			timer.Dispose();
		}
	}
}
