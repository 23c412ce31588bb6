using System;
using System.IO;

// Prints the report of the DXF file named on the command line.
class Program
{
	static void Main(string[] args)
	{
		Console.WriteLine(new DXFAnalyzer.DXFAnalyzer().Analyse(File.ReadAllText(args[0])));
	}
}
