// The start: signs in, builds the main scene, runs the frames and prints the log and the screen.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	/// <summary>Arguments: --server &lt;base address of the service&gt; --member &lt;member code&gt; [--frames N].</summary>
	public static int Main(string[] args)
	{
		string servidor = Argumento(args, "--server");
		string miembro = Argumento(args, "--member");
		if (servidor == null || miembro == null)
		{
			Console.Error.WriteLine("usage: Example --server <address> --member <code> [--frames N]");
			return 2;
		}
		int frames = int.Parse(Argumento(args, "--frames") ?? "200");
		Escena.Cargar(servidor, int.Parse(miembro), Path.Combine(Path.GetTempPath(), "app-data-" + miembro));
		Player.RunFrames(frames);

		Console.WriteLine("== log");
		foreach (string linea in Player.Log) Console.WriteLine(linea);
		Console.WriteLine("== screen");
		foreach (string texto in Escena.Pantalla()) Console.WriteLine(texto);
		return 0;
	}

	private static string Argumento(string[] args, string nombre)
	{
		int i = Array.IndexOf(args, nombre);
		return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
	}
}
