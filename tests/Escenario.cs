using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Microsoft.AspNetCore.Builder;
using Servicio;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A test's world: the server replacement on a free port with fresh state, and the example's main
/// scene signed in as one member. Dispose stops the server.
/// </summary>
public sealed class Escenario : IDisposable
{
	public readonly WebApplication servidor;
	public readonly string direccion;
	public readonly UserData user;

	public Escenario(int miembro = 1)
	{
		servidor = Servidor.Arrancar(out direccion);
		user = Escena.Cargar(direccion, miembro, Directory.CreateTempSubdirectory().FullName);
	}

	/// <summary>The server replacement's state, to check what a job stored.</summary>
	public Almacen almacen { get { return (Almacen)servidor.Services.GetService(typeof(Almacen)); } }

	/// <summary>A controller of "CargaDatosPrincipal", the one of the member signed in last.</summary>
	public T C<T>() { return GameObject.Find("CargaDatosPrincipal").GetComponent<T>(); }

	/// <summary>The scene object of that field name.</summary>
	public static GameObject O(string nombre) { return UnityEngine.Scene.Object(nombre); }

	/// <summary>Runs frames until the condition holds; fails the test when it never does.</summary>
	public void Hasta(Func<bool> condicion, int frames = 3000)
	{
		if (!Player.RunUntil(condicion, frames))
			throw new Xunit.Sdk.XunitException("condition not reached; log:\n" + string.Join("\n", Player.Log.TakeLast(30)));
	}

	/// <summary>Runs the frames that the start and the loads it began take.</summary>
	public void Arrancar()
	{
		Player.RunFrames(2);
		Hasta(() => !O("PanelCargando").activeSelf);
		Player.RunFrames(100);
	}

	/// <summary>The scene button of that field name, named as the handler that the scene wires to it reads it.</summary>
	public static GameObject Boton(string nombre)
	{
		GameObject boton = O(nombre);
		boton.name = nombre;
		return boton;
	}

	/// <summary>A button by name under the object, as the scripts named it.</summary>
	public static GameObject Boton(GameObject raiz, string prefijo)
	{
		return raiz.GetComponentsInChildren<Button>(true).Select(b => b.gameObject).FirstOrDefault(g => g.name.StartsWith(prefijo));
	}

	/// <summary>A click on a button whose handler the scene wires (handler) or the scripts wired (none).</summary>
	public static void Click(GameObject boton, Action handler = null) { Player.Click(boton, handler); }

	/// <summary>A reply of the server replacement, as text.</summary>
	public string Get(string ruta)
	{
		using (var http = new HttpClient())
			return http.GetStringAsync(direccion.TrimEnd('/') + "/" + ruta).GetAwaiter().GetResult();
	}

	/// <summary>The active texts on screen.</summary>
	public static string[] Pantalla() { return Escena.Pantalla(); }

	/// <summary>The texts of the active Text components under the object.</summary>
	public static string[] Textos(GameObject raiz)
	{
		return raiz.GetComponentsInChildren<Text>(true).Where(t => t.gameObject.activeInHierarchy).Select(t => t.text).ToArray();
	}

	public void Dispose()
	{
		servidor.StopAsync().GetAwaiter().GetResult();
		servidor.DisposeAsync().AsTask().GetAwaiter().GetResult();
	}
}
