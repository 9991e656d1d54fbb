using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The start, the connection watch and the licence.</summary>
public class InicioTests
{
	[Fact]
	public void StartShowsTheMainScreen()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			string[] pantalla = Escenario.Pantalla();
			Assert.Contains("Ana", pantalla);
			Assert.False(Escenario.O("PanelCargando").activeSelf);
			System.Console.WriteLine(string.Join("\n", Player.Log));
			System.Console.WriteLine("==");
			System.Console.WriteLine(string.Join("\n", pantalla));
		}
	}
}
