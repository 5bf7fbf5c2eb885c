using System;
using System.Collections.Generic;

namespace crs
{
	/// <summary>
	/// crs.exe: typed commands, each calling one public entry point of the reports and
	/// data-integration module.
	/// </summary>
	public static class Program
	{
		static readonly Dictionary<string, Tuple<string, Func<string[], int>>> Commands =
			new Dictionary<string, Tuple<string, Func<string[], int>>>(StringComparer.OrdinalIgnoreCase);

		public static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				PrintUsage();
				return 0;
			}
			if (!Commands.TryGetValue(args[0], out var command))
			{
				Console.Error.WriteLine($"Неизвестная команда: {args[0]}");
				PrintUsage();
				return 2;
			}
			try
			{
				return command.Item2(args);
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
			{
				Console.Error.WriteLine(e.Message);
				return 1;
			}
		}

		static void PrintUsage()
		{
			Console.WriteLine("Использование: crs <команда> [аргументы]");
			foreach (var c in Commands)
				Console.WriteLine($"  crs {c.Key} {c.Value.Item1}");
		}
	}
}
