using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Members: the list and its filter, profiles, friendships, the union and the ratings.</summary>
public class MiembrosTests
{
	private static GameObject O(string nombre) { return Escenario.O(nombre); }
	private static Transform Hijo(GameObject raiz, params int[] ruta) { Transform t = raiz.transform; foreach (int i in ruta) t = t.GetChild(i); return t; }
	private static string Texto(GameObject raiz, params int[] ruta) { return Hijo(raiz, ruta).GetComponent<Text>().text; }
	private static T De<T>() { return GameObject.Find("CargaDatosPrincipal").GetComponent<T>(); }

	/// <summary>The row of a member in a container, by the code its button name carries.</summary>
	private static GameObject Fila(string contenedor, int codigo)
	{
		return O(contenedor).transform.Cast<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name.StartsWith("bUsuario-" + codigo + "-"));
	}

	/// <summary>Starts signed in as the member; gives the log position after the start.</summary>
	private static int Arrancar(Escenario e)
	{
		e.Arrancar();
		return Player.Log.Count;
	}

	/// <summary>Signs in again as another member against the same server, as a second phone would.</summary>
	private static int Entrar(Escenario e, int miembro)
	{
		Escena.Cargar(e.direccion, miembro, Directory.CreateTempSubdirectory().FullName);
		return Arrancar(e);
	}

	/// <summary>Opens a member's profile from the member list and waits for the loading overlay to go.</summary>
	private static void Abrir(Escenario e, int codigo)
	{
		Escenario.Click(Fila("ContainerUsuarios", codigo));
		e.Hasta(() => !O("PanelCargando").activeSelf);
		Player.RunFrames(5);
	}

	private static void SinExcepciones(int desde)
	{
		Assert.Empty(Player.Log.Skip(desde).Where(l => l.StartsWith("Exception")));
	}

	[Fact]
	public void MemberListShowsBadgesAndLoadsTheNextPageOnScroll()
	{
		using (var e = new Escenario(1))
		{
			int n = Arrancar(e);
			GameObject lista = O("ContainerUsuarios");
			Assert.Equal(12, lista.transform.childCount);
			Assert.Equal("Irene", Texto(Fila("ContainerUsuarios", 7), 4));
			Assert.True(Hijo(Fila("ContainerUsuarios", 7), 0).gameObject.activeSelf);
			Assert.True(Hijo(Fila("ContainerUsuarios", 14), 1).gameObject.activeSelf);
			Assert.True(Hijo(Fila("ContainerUsuarios", 8), 2).gameObject.activeSelf);
			Assert.False(Hijo(Fila("ContainerUsuarios", 10), 2).gameObject.activeSelf);
			Assert.NotNull(Fila("ContainerUsuarios", 7).GetComponent<Image>().sprite);

			O("PanelGeneral").transform.GetChild(0).GetComponent<ScrollSnapRect>().SetPage(2);
			O("listScroll").transform.GetChild(0).GetComponent<Scrollbar>().value = 0;
			e.Hasta(() => lista.transform.childCount == 16);
			Assert.Equal("Vera", Texto(lista.transform.GetChild(15).gameObject, 4));
			Assert.Equal(16, e.Get("Get_Usuarios?codUsuario=1&bloqueado=-1").Split("codigo").Length - 1);
			Player.RunFrames(50);
			Assert.Equal(16, lista.transform.childCount);
			SinExcepciones(n);
		}
	}

	[Fact]
	public void FilterKeepsOnlyTheMatchingMembersAndResets()
	{
		using (var e = new Escenario(1))
		{
			int n = Arrancar(e);
			Filtro filtro = e.C<Filtro>();
			O("PanelFiltro").SetActive(true);
			O("IndicatorMax").GetComponent<Text>().text = "40";
			Hijo(O("IndicatorMax"), 0, 0).GetComponent<Text>().text = "20";
			GameObject senderismo = filtro.ContainerAfinidades.transform.Cast<Transform>().Select(t => t.gameObject).First(g => g.GetComponent<Text>().text == "Senderismo");
			Escenario.Click(senderismo);
			Hijo(O("FiltroP"), 3, 1).GetComponent<InputField>().text = "Bara";
			filtro.OnEndEditHerria();
			e.Hasta(() => O("PanelBusqueda").activeSelf);
			Assert.Equal("Barakaldo, Bizkaia, España", filtro.dropD.captionText.text);
			GameObject aceptar = O("bAceptarFiltro");
			Escenario.Click(aceptar, filtro.OnClick);
			GameObject mujer = Hijo(O("botonesSexo"), 0).gameObject, no = Hijo(O("botonesEspecialista"), 1).gameObject;
			mujer.name = "bMujer";
			no.name = "bNo";
			Escenario.Click(mujer, filtro.OnClick);
			Escenario.Click(no, filtro.OnClick);
			GameObject buscar = O("bBuscar");
			Escenario.Click(buscar, filtro.OnClick);
			e.Hasta(() => !O("PanelFiltro").activeSelf);
			Player.RunFrames(5);

			GameObject lista = O("ContainerUsuarios");
			Assert.Equal(new[] { "Nerea" }, lista.transform.Cast<Transform>().Select(t => Texto(t.gameObject, 4)).ToArray());
			Assert.Contains("listCodigos=3", e.C<Usuarios>().kontsulta);
			string filtrados = e.Get(e.C<Usuarios>().kontsulta);
			Assert.Contains("Nerea", filtrados);
			Assert.DoesNotContain("Vera", filtrados);
			Assert.Equal("bMujer", mujer.name);
			Assert.DoesNotContain(filtro.ContainerAfinidades.transform.Cast<Transform>(), t => t.GetChild(4).gameObject.activeSelf);

			GameObject usuarios = O("bUsuarios");
			Escenario.Click(usuarios, e.C<HomeUsuario>().OnClick);
			e.Hasta(() => lista.transform.childCount == 12);
			SinExcepciones(n);
		}
	}

	[Fact]
	public void MemberProfileShowsTownAgeMatchAndRelations()
	{
		using (var e = new Escenario(1))
		{
			int n = Arrancar(e);
			Abrir(e, 11);
			GameObject perfil = O("PanelUsuarioAmigo");
			Assert.True(perfil.activeSelf);
			Assert.Equal("Nerea", Texto(perfil, 0, 0, 1));
			Assert.Equal("Barakaldo", Texto(perfil, 0, 0, 0, 0));
			Assert.Equal(Edad(1992, 1, 30) + " años", Texto(perfil, 0, 0, 0, 2));
			Assert.Equal(1f, Hijo(perfil, 0, 1).GetComponent<Image>().fillAmount);
			Assert.Equal("bKendu", Hijo(perfil, 0, 0, 3, 0).name);
			Assert.Contains("\"porcentaje\\\":100", e.Get("Get_datos_Usuario?codUsuario=1&codAmigo=11"));
			SinExcepciones(n);
		}
	}

	private static int Edad(int y, int m, int d)
	{
		DateTime hoy = DateTime.Now;
		return hoy.Year - y - (hoy.Month < m || hoy.Month == m && hoy.Day < d ? 1 : 0);
	}

	[Fact]
	public void SpecialistProfileShowsRatingsTopicsOnlineServiceAndResponseTime()
	{
		using (var e = new Escenario(1))
		{
			int n = Arrancar(e);
			Abrir(e, 7);
			GameObject perfil = O("PanelEspecialistaAmigo");
			Assert.True(perfil.activeSelf);
			Assert.False(O("PanelUsuarioAmigo").activeSelf);
			Assert.Equal("Irene", Texto(perfil, 0, 0, 2));
			Assert.Equal("Barakaldo", Texto(perfil, 0, 0, 0, 0));
			Assert.Equal("9", O("Media").GetComponent<Text>().text);
			Assert.Equal("2", O("ZenbatPuntu").GetComponent<Text>().text);
			Assert.Equal(new[] { "Meditación", "Yoga" }, e.C<HomeEspecialistaAmigo>().ContainerAfinidades.transform.Cast<Transform>().Select(t => t.GetComponent<Text>().text).ToArray());
			Assert.Equal("Profesora de yoga y meditación.", Hijo(perfil, 2, 0, 1, 0).GetComponent<TextMeshProUGUI>().text);
			Assert.True(Hijo(perfil, 3, 0, 1, 0).gameObject.activeSelf);

			GameObject consulta = O("bConsultaPerfilEsp");
			Escenario.Click(consulta, e.C<HomeEspecialistaAmigo>().OnClick);
			e.Hasta(() => !O("PanelCargando").activeSelf);
			Assert.Equal("24 h", Texto(e.C<Consultas>().PanelConsulta, 4, 0));
			Assert.Equal("{\"d\":\"24 h\"}", e.Get("Get_tiempo_respuesta?codUsuario=7"));
			SinExcepciones(n);
		}
	}
}
