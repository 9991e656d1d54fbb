/*
 * Checks the start of the main scene. It covers what the first screen shows, how the default
 * picture is cached, the offline panel raised by failed connection checks, and the licence and
 * welcome flow whose buttons Bienvenida handles. Each test builds an Escenario for one member and
 * waits on scene or server state.
 */
using System.Linq;
using Servicio;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The start, the connection watch and the licence.</summary>
public class InicioTests
{
	/// <summary>
	/// The licence and welcome controller lives on its own "Bienvenida" object, not on
	/// "CargaDatosPrincipal".
	/// </summary>
	private static Bienvenida Bienvenida() { return GameObject.Find("Bienvenida").GetComponent<Bienvenida>(); }

	private static void Pulsar(string boton) { Escenario.Click(Escenario.Boton(boton), Bienvenida().OnClick); }

	[Fact]
	public void StartShowsTheMainScreen()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Assert.False(Escenario.O("PanelCargando").activeSelf);
			Assert.Contains("Ana", Escenario.Pantalla());

			var muro = e.almacen.Tabla<RutasMuro.Comentario>("comentarios");
			string[] organizacion = e.C<HomePrivolor>().ContainerComentarios.GetComponentsInChildren<Transform>(true)
				.Where(t => t.name.StartsWith("Comentario-")).Select(t => t.name).ToArray();
			// The organisation's posts are shown as "Comentario-<code>", newest code first, and at
			// most 10 of them, in exactly that order.
			Assert.Equal(muro.Where(c => c.organizacion).OrderByDescending(c => c.codigo).Take(10).Select(c => "Comentario-" + c.codigo), organizacion);
			Assert.Contains(muro.Where(c => c.organizacion).OrderByDescending(c => c.codigo).First().texto, Escenario.Pantalla());

			GameObject mios = e.C<HomeUsuario>().ContainerComentarios;
			Assert.Equal(muro.Count(c => c.codUsuario == 1), mios.transform.childCount);
			// Each of the member's own posts is shown once: child count and distinct names must
			// match.
			Assert.Equal(mios.transform.childCount, mios.transform.Cast<Transform>().Select(t => t.name).Distinct().Count());

			Assert.Equal(12, e.C<Usuarios>().ContainerUsuarios.transform.childCount);
			Assert.True(e.C<UTNotifications.Chats>().ContainerLista.transform.childCount > 0);
			Assert.True(e.C<Consultas>().ContainerListaEsp.transform.childCount > 0);
			// The member's own picture is cached under persistentDataPath.
			Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, "ana.jpg")));
			// Any exception in the log fails this test, not only those from selected classes.
			Assert.DoesNotContain(Player.Log, l => l.StartsWith("Exception"));
		}
	}

	[Fact]
	public void DefaultPictureThatFailedToDownloadIsFetchedAgainAtTheNextStart()
	{
		using (var e = new Escenario(1))
		{
			string cache = System.IO.Path.Combine(Application.persistentDataPath, "default.jpg");
			byte[] imagen = e.almacen.archivos["usuarios/default.jpg"];
			// Removing the default picture from the server makes its download at start fail.
			e.almacen.archivos.Remove("usuarios/default.jpg");
			e.Arrancar();
			// A failed download writes no cache file.
			Assert.False(System.IO.File.Exists(cache));

			e.almacen.archivos["usuarios/default.jpg"] = imagen;
			// The restart reuses the same persistentDataPath, so the second start finds no cached
			// copy and downloads the picture.
			Escena.Cargar(e.direccion, 1, Application.persistentDataPath);
			e.Arrancar();
			Assert.Equal(imagen, System.IO.File.ReadAllBytes(cache));
		}
	}

	[Fact]
	public void OfflinePanelShowsAfterThreeFailedChecksAndHidesWhenTheServerAnswers()
	{
		using (var e = new Escenario(5))
		{
			e.Arrancar();
			GameObject sinConexion = Escenario.O("panelSinConexion");
			Assert.False(sinConexion.activeSelf);
			e.servidor.StopAsync().GetAwaiter().GetResult();
			float parada = Time.time;
			e.Hasta(() => sinConexion.activeSelf);
			// The panel appears only after more than 6 seconds of game time without answers, not
			// at the first failed check.
			Assert.True(Time.time - parada > 6f);

			// A new server on the same address answers the checks, and the panel hides again.
			var otro = Servidor.Crear(new[] { "--urls", e.direccion });
			otro.StartAsync().GetAwaiter().GetResult();
			try { e.Hasta(() => !sinConexion.activeSelf); }
			finally { otro.StopAsync().GetAwaiter().GetResult(); }
		}
	}

	[Fact]
	public void UnseenMemberGetsTheLicenceInTheirLanguageAndAcceptingKeepsItSeen()
	{
		using (var e = new Escenario(3))
		{
			// Member 3 has not seen the licence, so it shows the English text and hides the main
			// panel.
			e.Hasta(() => Escenario.O("PanelEula").activeSelf);
			Assert.True(Escenario.O("textoEN").activeSelf);
			Assert.False(Escenario.O("textoES").activeSelf);
			Assert.False(Escenario.O("PanelGeneral").activeSelf);

			Pulsar("bContinuar");
			TextMeshProUGUI texto = Escenario.O("PanelBienvenida").transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>();
			// The welcome text loads asynchronously after Continue.
			e.Hasta(() => texto.text != string.Empty);
			Assert.Contains("The team's best wishes.", texto.text);
			Assert.False(Escenario.O("PanelEula").activeSelf);

			Pulsar("bAceptar");
			e.Hasta(() => e.Get("GetVistoBienvenida?codigo=3").Contains("true"));
			Assert.True(Escenario.O("PanelGeneral").activeSelf);
			Assert.False(Escenario.O("PanelBienvenida").activeSelf);

			Escena.Cargar(e.direccion, 3, System.IO.Directory.CreateTempSubdirectory().FullName);
			Player.RunFrames(20);
			// After accepting, a new sign-in no longer shows the licence.
			Assert.False(Escenario.O("PanelEula").activeSelf);
		}
	}

	[Fact]
	public void SpanishLicenceShowsForASpanishMemberAndRejectingSignsOut()
	{
		using (var e = new Escenario(1))
		{
			e.Hasta(() => Escenario.O("PanelEula").activeSelf);
			Assert.True(Escenario.O("textoES").activeSelf);

			// Rejecting removes the "usuario" preference, leaves only scene 0 loaded, and stores
			// nothing as seen.
			Pulsar("bRechazar");
			Assert.False(PlayerPrefs.HasKey("usuario"));
			Assert.Equal(new[] { 0 }, SceneManager.LoadedScenes);
			Assert.Contains("false", e.Get("GetVistoBienvenida?codigo=1"));
		}
	}
}
