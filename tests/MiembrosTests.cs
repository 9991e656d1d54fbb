/*
 * Checks the member features of the main scene: the member list with badges and paging, the
 * filter, profiles, friend requests and removals, the union panels, and specialist ratings. Tests
 * start through Arrancar, which first marks the licence seen on the server so the main screen
 * shows, and returns the log length so SinExcepciones looks only at later entries. Helpers read
 * the UI by child-index paths and by row names "bUsuario-<code>-...". Entrar signs in as a second
 * member against the same server to see the other side of a request. Some tests change avatar
 * names on the server so that rows wait on downloads and two list loads overlap.
 */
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
	/// <summary>
	/// Follows the child indexes in order from the root; an index out of range throws.
	/// </summary>
	private static Transform Hijo(GameObject raiz, params int[] ruta) { Transform t = raiz.transform; foreach (int i in ruta) t = t.GetChild(i); return t; }
	private static string Texto(GameObject raiz, params int[] ruta) { return Hijo(raiz, ruta).GetComponent<Text>().text; }
	private static T De<T>() { return GameObject.Find("CargaDatosPrincipal").GetComponent<T>(); }

	/// <summary>The row of a member in a container, by the code its button name carries.</summary>
	private static GameObject Fila(string contenedor, int codigo)
	{
		// Only direct children are searched. The trailing dash keeps code 1 from matching rows 10
		// to 19, and null comes back when no row matches.
		return O(contenedor).transform.Cast<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name.StartsWith("bUsuario-" + codigo + "-"));
	}

	/// <summary>Starts signed in as the member, who accepted the licence before; gives the log position after the start.</summary>
	private static int Arrancar(Escenario e)
	{
		// The code comes from UserData on "User_Control", so this must run after the scene is
		// loaded. Marking the licence seen keeps its panel from blocking the main screen.
		e.Get("SetVistoBienvenida?codigo=" + GameObject.Find("User_Control").GetComponent<UserData>().codigo);
		e.Arrancar();
		return Player.Log.Count;
	}

	/// <summary>Signs in again as another member against the same server, as a second phone would.</summary>
	private static int Entrar(Escenario e, int miembro)
	{
		// A fresh data directory keeps the second member from reading files cached by the first.
		Escena.Cargar(e.direccion, miembro, Directory.CreateTempSubdirectory().FullName);
		return Arrancar(e);
	}

	/// <summary>Opens a member's profile from the member list and waits for the loading overlay to go.</summary>
	private static void Abrir(Escenario e, int codigo)
	{
		Escenario.Click(Fila("ContainerUsuarios", codigo));
		e.Hasta(() => !O("PanelCargando").activeSelf);
		// Five extra frames let the profile's remaining updates land after the overlay hides.
		Player.RunFrames(5);
	}

	private static void SinExcepciones(int desde)
	{
		// Exceptions logged before the given position, such as during start-up, do not count.
		Assert.DoesNotContain(Player.Log.Skip(desde), l => l.StartsWith("Exception"));
	}

	[Fact]
	public void MemberListShowsBadgesAndLoadsTheNextPageOnScroll()
	{
		using (var e = new Escenario(1))
		{
			int n = Arrancar(e);
			GameObject lista = O("ContainerUsuarios");
			// The first page of members has 12 rows.
			Assert.Equal(12, lista.transform.childCount);
			Assert.Equal("Irene", Texto(Fila("ContainerUsuarios", 7), 4));
			// Children 0, 1 and 2 of a row are badges, each checked on a member expected to have
			// it on or off.
			Assert.True(Hijo(Fila("ContainerUsuarios", 7), 0).gameObject.activeSelf);
			Assert.True(Hijo(Fila("ContainerUsuarios", 14), 1).gameObject.activeSelf);
			Assert.True(Hijo(Fila("ContainerUsuarios", 8), 2).gameObject.activeSelf);
			Assert.False(Hijo(Fila("ContainerUsuarios", 10), 2).gameObject.activeSelf);
			Assert.NotNull(Fila("ContainerUsuarios", 7).GetComponent<Image>().sprite);

			Escenario.Click(O("bUsuarios"), e.C<HomeUsuario>().OnClick);
			e.Hasta(() => !O("PanelCargando").activeSelf);
			Player.RunFrames(50);
			// Reopening the Members tab keeps 12 rows, without duplicates.
			Assert.Equal(12, lista.transform.childCount);
			// A scrollbar value of 0 is the bottom, which loads the next page: 12 + 4 = 16 rows.
			O("listScroll").transform.GetChild(0).GetComponent<Scrollbar>().value = 0;
			e.Hasta(() => lista.transform.childCount == 16);
			Assert.Equal("Vera", Texto(lista.transform.GetChild(15).gameObject, 4));
			Player.RunFrames(50);
			// Further frames at the bottom must not add another page.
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
			var edades = O("MaxMinSlider").GetComponent<CustomUiElements.MinMaxSlider>();
			// The slider's range runs from the age of the youngest birth date to that of the
			// oldest, computed with the same Edad rule.
			Assert.Equal(Edad(2004, 7, 16), edades.MinimumValue);
			Assert.Equal(Edad(1958, 3, 19), edades.MaximumValue);
			Hijo(O("MaxMinSlider"), 0).GetComponent<CustomUiElements.MinimumSlider>().value = 20;
			Hijo(O("MaxMinSlider"), 1).GetComponent<CustomUiElements.MaximumSlider>().value = 40;
			GameObject senderismo = filtro.ContainerAfinidades.transform.Cast<Transform>().Select(t => t.gameObject).First(g => g.GetComponent<Text>().text == "Senderismo");
			Escenario.Click(senderismo);
			Hijo(O("FiltroP"), 3, 1).GetComponent<InputField>().text = "Bara";
			// Typing the town and ending the edit starts a search, which opens the results panel.
			filtro.OnEndEditHerria();
			e.Hasta(() => O("PanelBusqueda").activeSelf);
			Assert.Equal("Barakaldo, Bizkaia, España", filtro.dropD.captionText.text);
			GameObject aceptar = O("bAceptarFiltro");
			Escenario.Click(aceptar, filtro.OnClick);
			GameObject mujer = Hijo(O("botonesSexo"), 0).gameObject, no = Hijo(O("botonesEspecialista"), 1).gameObject;
			Escenario.Click(mujer, filtro.OnClick);
			Escenario.Click(no, filtro.OnClick);
			GameObject buscar = O("bBuscar");
			Escenario.Click(buscar, filtro.OnClick);
			// Searching closes the filter panel, and only one member matches the combined
			// criteria.
			e.Hasta(() => !O("PanelFiltro").activeSelf);
			Player.RunFrames(5);

			GameObject lista = O("ContainerUsuarios");
			Assert.Equal(new[] { "Nerea" }, lista.transform.Cast<Transform>().Select(t => Texto(t.gameObject, 4)).ToArray());
			// The query the filter built carries listCodigos=3. Running it again on the server
			// confirms which members match.
			Assert.Contains("listCodigos=3", e.C<Usuarios>().kontsulta);
			string filtrados = e.Get(e.C<Usuarios>().kontsulta);
			Assert.Contains("Nerea", filtrados);
			Assert.DoesNotContain("Vera", filtrados);
			Assert.Equal("bMujer", mujer.name);
			// After the search no interest is still marked as selected.
			Assert.DoesNotContain(filtro.ContainerAfinidades.transform.Cast<Transform>(), t => t.GetChild(4).gameObject.activeSelf);

			GameObject usuarios = O("bUsuarios");
			Escenario.Click(usuarios, e.C<HomeUsuario>().OnClick);
			// The Members tab drops the filter and shows the full first page again.
			e.Hasta(() => lista.transform.childCount == 12);
			SinExcepciones(n);
		}
	}

	[Fact]
	public void SearchWithTheAgeSliderAsTheSceneLeavesItFindsEveryAge()
	{
		using (var e = new Escenario(1))
		{
			int n = Arrancar(e);
			O("PanelFiltro").SetActive(true);
			// Only the second sex button is chosen, and the age slider stays as the scene leaves
			// it.
			Escenario.Click(Hijo(O("botonesSexo"), 1).gameObject, e.C<Filtro>().OnClick);
			Escenario.Click(O("bBuscar"), e.C<Filtro>().OnClick);
			e.Hasta(() => !O("PanelFiltro").activeSelf && !O("PanelCargando").activeSelf);
			Player.RunFrames(5);
			// Ordinal sorting puts the accented name last, since its first character is above
			// every ASCII letter.
			string[] nombres = O("ContainerUsuarios").transform.Cast<Transform>().Select(t => Texto(t.gameObject, 4)).OrderBy(x => x, StringComparer.Ordinal).ToArray();
			Assert.Equal(new[] { "Carlos", "Dani", "Jon", "Mikel", "Quique", "Sergio", "Unai", "Óscar" }, nombres);
			SinExcepciones(n);
		}
	}

	[Fact]
	public void FilterSearchAndBackCloseWhenTheInterestsCouldNotBeRead()
	{
		using (var e = new Escenario(1))
		{
			// A bracket in a text spoils the reply's clean-up, so the interest list cannot be read.
			e.almacen.Tabla<Servicio.RutasAfinidades.Afinidad>("afinidades").Add(new Servicio.RutasAfinidades.Afinidad { codigo = 99, es = "Yoga [nuevo]", en = "Yoga [new]" });
			int n = Arrancar(e);
			O("PanelFiltro").SetActive(true);
			Escenario.Click(O("bBuscar"), e.C<Filtro>().OnClick);
			// Even when the interests could not be read, the search closes the panel within 200
			// frames.
			e.Hasta(() => !O("PanelFiltro").activeSelf && !O("PanelCargando").activeSelf, 200);
			O("PanelFiltro").SetActive(true);
			// Back closes the filter without waiting for anything.
			Escenario.Click(Escenario.Boton("bAtras"), e.C<Filtro>().OnClick);
			Assert.False(O("PanelFiltro").activeSelf);
			SinExcepciones(n);
		}
	}

	[Fact]
	public void MemberProfileShowsTownAgeMatchRelationsAndPosts()
	{
		using (var e = new Escenario(1))
		{
			int n = Arrancar(e);
			Abrir(e, 3);
			GameObject perfil = O("PanelUsuarioAmigo");
			Assert.True(perfil.activeSelf);
			Assert.Equal("Carlos", Texto(perfil, 0, 0, 1));
			Assert.Equal("Vitoria-Gasteiz", Texto(perfil, 0, 0, 0, 0));
			Assert.Equal(Edad(1975, 7, 20) + " años", Texto(perfil, 0, 0, 0, 2));
			// The match ring shows 0.25 for this friend and 0.33 for member 10.
			Assert.Equal(0.25f, Hijo(perfil, 0, 1).GetComponent<Image>().fillAmount);
			// A friend gets the remove button "bKendu", and member 10, who is not a friend, gets
			// "bAgregar".
			Assert.Equal("bKendu", Hijo(perfil, 0, 0, 3, 0).name);
			Assert.True(Hijo(perfil, 0, 0, 2, 2).gameObject.activeSelf);
			e.Hasta(() => Publicaciones(e.C<HomeUsuarioAmigo>().ContainerComentarios).Length == 2);
			// A post's text and its second part are joined with a newline.
			Assert.Contains("Ensayo con la banda esta tarde." + Environment.NewLine + "Modern jazz night: come and learn with us.", Publicaciones(e.C<HomeUsuarioAmigo>().ContainerComentarios));

			Abrir(e, 10);
			Assert.Equal("Mikel", Texto(perfil, 0, 0, 1));
			Assert.Equal(0.33f, Hijo(perfil, 0, 1).GetComponent<Image>().fillAmount);
			Assert.Equal("bAgregar", Hijo(perfil, 0, 0, 3, 0).name);
			Assert.False(Hijo(perfil, 0, 0, 2, 2).gameObject.activeSelf);
			Player.RunFrames(20);
			// Member 10's profile lists no posts, so no post is left over from the previous
			// profile.
			Assert.Empty(Publicaciones(e.C<HomeUsuarioAmigo>().ContainerComentarios));
			SinExcepciones(n);
		}
	}

	/// <summary>The texts of the posts listed in a profile's container.</summary>
	private static string[] Publicaciones(GameObject contenedor)
	{
		// Each post yields its first TextMeshProUGUI, searching inactive children too; a post
		// without one throws.
		return contenedor.transform.Cast<Transform>().Select(t => t.GetComponentsInChildren<TextMeshProUGUI>(true).First().text).ToArray();
	}

	private static int Edad(int y, int m, int d)
	{
		DateTime hoy = DateTime.Now;
		// Counts whole years, minus one if this year's birthday has not come yet. With m=7 and
		// d=16, a today of July 15th subtracts 1, while July 16th does not.
		return hoy.Year - y - (hoy.Month < m || hoy.Month == m && hoy.Day < d ? 1 : 0);
	}

	[Fact]
	public void SpecialistProfileShowsRatingsTopicsOnlineServiceResponseTimeAndPosts()
	{
		using (var e = new Escenario(1))
		{
			int n = Arrancar(e);
			// A specialist opens the specialist profile, and the member profile stays hidden.
			Abrir(e, 7);
			GameObject perfil = O("PanelEspecialistaAmigo");
			Assert.True(perfil.activeSelf);
			Assert.False(O("PanelUsuarioAmigo").activeSelf);
			Assert.Equal("Irene", Texto(perfil, 0, 0, 2));
			Assert.Equal("Barakaldo", Texto(perfil, 0, 0, 0, 0));
			// Average 9 from 2 ratings; the rating test below builds on these numbers.
			Assert.Equal("9", O("Media").GetComponent<Text>().text);
			Assert.Equal("2", O("ZenbatPuntu").GetComponent<Text>().text);
			Assert.Equal(new[] { "Meditación", "Yoga" }, e.C<HomeEspecialistaAmigo>().ContainerAfinidades.transform.Cast<Transform>().Select(t => t.GetComponent<Text>().text).ToArray());
			Assert.Equal("Profesora de yoga y meditación.", Hijo(perfil, 2, 0, 1, 0).GetComponent<TextMeshProUGUI>().text);
			// The online-service mark is on for specialist 7 and off for specialist 2.
			Assert.True(Hijo(perfil, 3, 0, 1, 0).gameObject.activeSelf);

			GameObject consulta = O("bConsultaPerfilEsp");
			Escenario.Click(consulta, e.C<HomeEspecialistaAmigo>().OnClick);
			e.Hasta(() => !O("PanelCargando").activeSelf);
			// The consultation opened from the profile shows the response time "24 h".
			Assert.Equal("24 h", Texto(e.C<Consultas>().PanelConsulta, 4, 0));

			Abrir(e, 2);
			Assert.Equal("Bea", Texto(perfil, 0, 0, 2));
			Assert.Equal("6", O("Media").GetComponent<Text>().text);
			Assert.False(Hijo(perfil, 3, 0, 1, 0).gameObject.activeSelf);
			e.Hasta(() => Publicaciones(e.C<HomeEspecialistaAmigo>().ContainerComentarios).Length == 2);
			Assert.Contains("Luna llena esta noche: buen momento para meditar.", Publicaciones(e.C<HomeEspecialistaAmigo>().ContainerComentarios));
			SinExcepciones(n);
		}
	}

	[Fact]
	public void FriendRequestFromAProfileIsSeenAndAcceptedByTheOtherMember()
	{
		using (var e = new Escenario(1))
		{
			int n = Arrancar(e);
			Abrir(e, 7);
			GameObject agregar = Hijo(O("PanelEspecialistaAmigo"), 0, 0, 4, 2).gameObject;
			Assert.Equal("bAgregar", agregar.name);
			Escenario.Click(agregar, e.C<HomeEspecialistaAmigo>().OnClick);
			// Sending the request shows SolicitudEnviada, turns the button into "bKendu", and
			// makes the request visible to member 7.
			e.Hasta(() => O("SolicitudEnviada").activeSelf);
			Assert.Equal("bKendu", agregar.name);
			Assert.Contains("Ana", e.Get("Get_solicitudes?codusuario=7"));
			SinExcepciones(n);

			// Sign in as member 7 to accept the request from the other side.
			n = Entrar(e, 7);
			GameObject solicitud = O("ContainerSolicitudes").transform.GetChild(0).gameObject;
			Assert.Equal("Ana", Texto(solicitud, 0, 0));
			// In a request row, child 1,1 is the accept button.
			Escenario.Click(Hijo(solicitud, 1, 1).gameObject);
			// The limit is raised to 400 frames while the friends list reloads.
			e.Hasta(() => Fila("ContainerAmistades", 1) != null, 400);
			Assert.Contains("Ana", e.Get("Get_amigos?codUsuario=7"));
			// Accepting leaves no pending requests for member 7.
			Assert.Equal("{\"d\":\"0\"}", e.Get("Get_cuantas_solicitudes?codUsuario=7"));
			SinExcepciones(n);
		}
	}

	[Fact]
	public void RejectedRequestLeavesNoRelation()
	{
		using (var e = new Escenario(1))
		{
			int n = Arrancar(e);
			Transform solicitudes = O("ContainerSolicitudes").transform;
			Assert.Equal(new[] { "Dani", "Laura" }, solicitudes.Cast<Transform>().Select(t => Texto(t.gameObject, 0, 0)).ToArray());
			// Child 1,0 of a request's buttons rejects; here it rejects the second request.
			Escenario.Click(Hijo(solicitudes.gameObject, 1, 1, 0).gameObject);
			e.Hasta(() => solicitudes.childCount == 1);
			Player.RunFrames(20);
			Assert.DoesNotContain("Laura", e.Get("Get_solicitudes?codusuario=1"));
			Assert.DoesNotContain("Laura", e.Get("Get_amigos?codUsuario=1"));
			// The relation state of member 1 with member 9 afterwards is "ezlaguna".
			Assert.Contains("\\\"EGOERA\\\":\\\"ezlaguna\\\"", e.Get("Get_datos_Usuario?codUsuario=1&codAmigo=9"));

			// A later load with a shorter list (the last request withdrawn) lands while the first one waits on a download.
			e.Get("Update_Avatar_User?codUsuario=4&avatar=nuevo4.jpg");
			// Member 4's new avatar is not on the server, so this load waits on the download. The
			// second load, after the request is withdrawn, is then started while the first is
			// still pending.
			Escenario.Click(O("bMiPerfil"), e.C<HomeUsuario>().OnClick);
			e.Hasta(() => solicitudes.childCount == 0);
			e.Get("Eliminar_amigo?codUsuario=4&codAmigo=1");
			Escenario.Click(O("bMiPerfil"), e.C<HomeUsuario>().OnClick);
			Player.RunFrames(40);
			// Once both loads have landed, the container holds exactly one row.
			Assert.Equal(1, solicitudes.childCount);
			SinExcepciones(n);
		}
	}

	[Fact]
	public void RequestAcceptedAfterAnEarlierOneWasRejectedLeavesTheList()
	{
		using (var e = new Escenario(1))
		{
			int n = Arrancar(e);
			Transform solicitudes = O("ContainerSolicitudes").transform;
			// The first request is rejected, then the remaining one, now at index 0, is accepted.
			Escenario.Click(Hijo(solicitudes.gameObject, 0, 1, 0).gameObject);
			e.Hasta(() => solicitudes.childCount == 1);
			Escenario.Click(Hijo(solicitudes.gameObject, 0, 1, 1).gameObject);
			e.Hasta(() => Fila("ContainerAmistades", 9) != null, 400);
			// Accepting also empties the request list.
			Assert.Equal(0, solicitudes.childCount);
			SinExcepciones(n);
		}
	}

	[Fact]
	public void FriendRemovedFromTheProfileAfterConfirmation()
	{
		using (var e = new Escenario(1))
		{
			int n = Arrancar(e);
			Abrir(e, 8);
			GameObject kendu = Hijo(O("PanelUsuarioAmigo"), 0, 0, 3, 0).gameObject;
			Assert.Equal("bKendu", kendu.name);
			// Remove only asks for confirmation; the popup must be confirmed before the friendship
			// ends.
			Escenario.Click(kendu, e.C<HomeUsuarioAmigo>().OnClick);
			Assert.True(O("PopUpTxikia").activeSelf);
			Escenario.Click(O("bAceptarAmigo"), e.C<HomeUsuarioAmigo>().OnClick);
			Player.RunFrames(20);
			Assert.False(O("PopUpTxikia").activeSelf);
			Assert.Equal("bAgregar", kendu.name);
			Assert.DoesNotContain("Jon", e.Get("Get_amigos?codUsuario=1"));
			SinExcepciones(n);
		}
	}

	[Fact]
	public void FriendRemovedFromTheFriendsListAfterConfirmation()
	{
		using (var e = new Escenario(1))
		{
			int n = Arrancar(e);
			Transform amigos = O("ContainerAmistades").transform;
			Assert.Equal(new[] { "Bea", "Carlos", "Jon" }, amigos.Cast<Transform>().Select(t => Texto(t.gameObject, 1)).ToArray());
			Escenario.Click(Hijo(Fila("ContainerAmistades", 3), 0).gameObject);
			// Cancelling the confirmation keeps all 3 friends.
			Escenario.Click(O("bCancelarAmigo"), e.C<Amigos>().OnClick);
			Assert.Equal(3, amigos.childCount);
			Escenario.Click(Hijo(Fila("ContainerAmistades", 3), 0).gameObject);
			Escenario.Click(O("bAceptarAmigo"), e.C<Amigos>().OnClick);
			// Confirming removes friend 3 both from the list and from the server.
			e.Hasta(() => amigos.childCount == 2 && Fila("ContainerAmistades", 3) == null);
			Player.RunFrames(20);
			Assert.DoesNotContain("Carlos", e.Get("Get_amigos?codUsuario=1"));
			SinExcepciones(n);
		}
	}

	[Fact]
	public void FriendsListIsBuiltOnceAndTwoOverlappingLoadsShowEachFriendOnce()
	{
		using (var e = new Escenario(1))
		{
			// Marks the licence seen without Arrancar's frames, so the test sees the friends list
			// from the first load.
			e.Get("SetVistoBienvenida?codigo=1");
			e.Hasta(() => Fila("ContainerAmistades", 2) != null);
			GameObject bea = Fila("ContainerAmistades", 2);
			Player.RunFrames(200);
			// Unity's bool check is false for a destroyed object, so this proves the row survived
			// 200 frames without the list being rebuilt.
			Assert.True(bea);
			int n = Player.Log.Count;

			// New pictures not on the server yet: each row waits on its download, so the second load (Laura accepted) overlaps the first.
			foreach (int codigo in new[] { 2, 8, 9, 10 }) e.Get("Update_Avatar_User?codUsuario=" + codigo + "&avatar=nuevo" + codigo + ".jpg");
			// A mutual friendship with member 10 is created on the server so the next load has 4
			// friends.
			e.Get("set_amigo?codusuario=10&codamigo=1");
			e.Get("set_amigo?codusuario=1&codamigo=10");
			Escenario.Click(O("bAmigos"), e.C<HomeUsuario>().OnClick);
			e.Hasta(() => e.C<Amigos>().listUsuariosData1.d.Count == 4);
			// Added while the first load waits on downloads, so the second load returns 5 friends
			// and overlaps the first.
			e.Get("set_amigo?codusuario=1&codamigo=9");
			Escenario.Click(O("bAmigos"), e.C<HomeUsuario>().OnClick);
			Player.RunFrames(20);
			Transform amigos = O("ContainerAmistades").transform;
			Assert.Equal(new[] { "Bea", "Carlos", "Jon", "Laura", "Mikel" }, amigos.Cast<Transform>().Select(t => Texto(t.gameObject, 1)).ToArray());
			// Each friend appears once, ordered by the code read from the row name.
			Assert.Equal(new[] { 2, 3, 8, 9, 10 }, amigos.Cast<Transform>().Select(t => int.Parse(t.name.Split('-')[1])).ToArray());
			// FindObjectsOfTypeAll includes inactive objects, so any leftover duplicate remove
			// button would be counted.
			Assert.Equal(5, Resources.FindObjectsOfTypeAll<GameObject>().Count(g => g.name.StartsWith("bKendu-")));

			// A later load with a shorter list (every friend removed) lands while the first one waits on a download.
			foreach (int codigo in new[] { 2, 8, 9, 10 }) e.Get("Update_Avatar_User?codUsuario=" + codigo + "&avatar=otro" + codigo + ".jpg");
			// Keeps the current list object so the wait below detects that a new load has landed.
			object antes = e.C<Amigos>().listUsuariosData1;
			Escenario.Click(O("bAmigos"), e.C<HomeUsuario>().OnClick);
			e.Hasta(() => e.C<Amigos>().listUsuariosData1 != antes);
			// Removes every friendship in both directions before the second load.
			foreach (int codigo in new[] { 2, 3, 8, 9, 10 }) { e.Get("Eliminar_amigo?codUsuario=1&codAmigo=" + codigo); e.Get("Eliminar_amigo?codUsuario=" + codigo + "&codAmigo=1"); }
			Escenario.Click(O("bAmigos"), e.C<HomeUsuario>().OnClick);
			Player.RunFrames(40);
			// The later, empty list wins: no rows remain after both loads.
			Assert.Empty(amigos.Cast<Transform>());
			SinExcepciones(n);
		}
	}

	[Fact]
	public void UnionRequestedFromBothSidesShowsAsUnion()
	{
		using (var e = new Escenario(1))
		{
			int n = Arrancar(e);
			// Specialist 7 requests the union first, so member 1's tap completes it as
			// "lagunaUnion".
			e.Get("set_amigo_union?codusuario=7&codamigo=1");
			Abrir(e, 7);
			GameObject union = Hijo(O("PanelEspecialistaAmigo"), 0, 0, 4, 4).gameObject;
			Assert.Equal("bUnion", union.name);
			Escenario.Click(union, e.C<HomeEspecialistaAmigo>().OnClick);
			Player.RunFrames(10);
			Assert.Contains("lagunaUnion", e.Get("lagun_egoera_Union?codUsuario=1&codAmigo=7"));

			Escenario.Click(O("bUsuarios"), e.C<HomeUsuario>().OnClick);
			// The reloaded row name ends with the union state; the null check covers the wait
			// before the row exists.
			e.Hasta(() => Fila("ContainerUsuarios", 7)?.name.EndsWith("-lagunaUnion") == true);
			Abrir(e, 7);
			Assert.Equal("bKenduUnion", union.name);
			// With the union complete the button becomes "bKenduUnion" and the union mark shows.
			Assert.True(Hijo(O("PanelEspecialistaAmigo"), 0, 0, 3, 2).gameObject.activeSelf);

			// A friend without a union is offered one, and the tap asks for it.
			Abrir(e, 2);
			Assert.Equal("bUnion", union.name);
			Escenario.Click(union, e.C<HomeEspecialistaAmigo>().OnClick);
			// For member 2 the tap only requests the union ("eskaeraUnion").
			e.Hasta(() => e.Get("lagun_egoera_Union?codUsuario=1&codAmigo=2").Contains("eskaeraUnion"), 300);
			SinExcepciones(n);
		}
	}

	[Fact]
	public void UnionCandidatesShowCompatibilityAndDiscardShowsTheNext()
	{
		using (var e = new Escenario(1))
		{
			int n = Arrancar(e);
			GameObject uno = O("PanelUnion"), dos = O("PanelUnion2");
			Assert.Equal("Nerea", Texto(uno, 0, 3, 1, 1));
			Assert.Equal("Compartís 3 de 3 afinidades: Meditación, Senderismo, Música.", Hijo(uno, 0, 3, 1, 2).GetComponent<TextMeshProUGUI>().text);
			Assert.Equal(Edad(1992, 1, 30) + " años", Texto(uno, 0, 2, 0, 2));
			// Sharing 3 of 3 interests fills the ring completely.
			Assert.Equal(1f, Hijo(uno, 0, 2, 1).GetComponent<Image>().fillAmount);
			Assert.Equal("Jon", Texto(dos, 0, 3, 1, 1));

			// Discarding moves the first panel to the next candidate and the scroll view to page
			// 1, while the second panel keeps its candidate.
			Escenario.Click(O("bDescartar"), e.C<UnionAlmica>().OnClick);
			e.Hasta(() => Texto(uno, 0, 3, 1, 1) == "Bea");
			Assert.Equal(1, O("scrolWiew").GetComponent<ScrollSnapRect>()._currentPage);
			Assert.Equal("Jon", Texto(dos, 0, 3, 1, 1));
			SinExcepciones(n);
		}
	}

	[Fact]
	public void UnionCandidatesStartOverWhenAllButOneAreDiscarded()
	{
		using (var e = new Escenario(1))
		{
			// Discards 13 candidates before the start, leaving a single one.
			foreach (int codigo in new[] { 2, 3, 4, 7, 8, 9, 10, 12, 13, 15, 16, 17, 19 }) e.Get("Descartar_Union?codUsuario=1&codAmigo=" + codigo);
			int n = Arrancar(e);
			// With one candidate left, both union panels show that same member.
			Assert.Equal("Nerea", Texto(O("PanelUnion"), 0, 3, 1, 1));
			Assert.Equal("Nerea", Texto(O("PanelUnion2"), 0, 3, 1, 1));
			SinExcepciones(n);
		}
	}

	/// <summary>Opens a member's profile, then its union panel, and waits for the panel's load.</summary>
	private static GameObject UnionDe(Escenario e, int codigo)
	{
		Abrir(e, codigo);
		// Child 0,1 of the member panel is the match ring, which opens the union panel.
		Escenario.Click(Hijo(O("PanelUsuarioAmigo"), 0, 1).gameObject, e.C<HomeUsuarioAmigo>().OnClick);
		// The union panel is page 3 of the main scroll view, and the overlay must be gone before
		// reading it.
		e.Hasta(() => O("PanelGeneral").transform.GetChild(0).GetComponent<ScrollSnapRect>()._currentPage == 3 && !O("PanelCargando").activeSelf);
		return O("PanelUnion");
	}

	[Fact]
	public void ProfileUnionPanelShowsCompatibilityAndAgeAndCompletesTheUnion()
	{
		using (var e = new Escenario(1))
		{
			int n = Arrancar(e);
			GameObject union = UnionDe(e, 9);
			Assert.Equal("Laura", Texto(union, 0, 3, 1, 1));
			Assert.Equal("Compartís 2 de 4 afinidades: Meditación, Senderismo.", Hijo(union, 0, 3, 1, 2).GetComponent<TextMeshProUGUI>().text);
			Assert.Equal(Edad(2001, 6, 21) + " años", Texto(union, 0, 2, 0, 2));

			GameObject pedir = Hijo(union, 0, 3, 1, 4).gameObject;
			Escenario.Click(pedir, e.C<HomeUsuarioAmigo>().OnClick);
			Player.RunFrames(10);
			// The request from the profile's union card completes the union with member 9.
			Assert.Contains("\"lagunaUnion", e.Get("lagun_egoera_Union?codUsuario=1&codAmigo=9"));
			SinExcepciones(n);
		}
	}

	[Fact]
	public void UnionCardDoesNotOfferTheLastProfilesRequest()
	{
		using (var e = new Escenario(1))
		{
			int n = Arrancar(e);
			// The request button shows on the card opened from member 9's profile.
			GameObject pedir = Hijo(UnionDe(e, 9), 0, 3, 1, 4).gameObject;
			Assert.True(pedir.activeSelf);
			Escenario.Click(Escenario.Boton("bUnion"), e.C<HomeUsuario>().OnClick);
			e.Hasta(() => Texto(O("PanelUnion"), 0, 3, 1, 1) == "Nerea" && !O("PanelCargando").activeSelf);
			// After the Union tab loads candidates, the same card no longer offers the previous
			// profile's request.
			Assert.False(pedir.activeSelf);
			SinExcepciones(n);
		}
	}

	[Fact]
	public void RatingASpecialistInsertsThenUpdatesAndTheAverageFollows()
	{
		using (var e = new Escenario(1))
		{
			int n = Arrancar(e);
			Abrir(e, 7);
			// The fourth star (index 3) stores 8 points. The average becomes (9·2 + 8) / 3 = 26/3,
			// shown as "8.7", from 3 ratings.
			Estrella(e, 3);
			Assert.Equal("{\"d\":\"8\"}", e.Get("Get_Puntos_Especialista_ByUser?codEspecialista=7&codUsuario=1"));
			Assert.Equal("8.7", O("Media").GetComponent<Text>().text);
			Assert.Equal("3", O("ZenbatPuntu").GetComponent<Text>().text);
			Assert.Equal(new[] { 255, 255, 255, 255, 100 }, Brillo());

			// Rating again updates rather than inserts: 2 points per star gives 4, the average
			// becomes (18 + 4) / 3 = 7.3, and the count stays 3.
			Estrella(e, 1);
			Assert.Equal("{\"d\":\"4\"}", e.Get("Get_Puntos_Especialista_ByUser?codEspecialista=7&codUsuario=1"));
			Assert.Equal("7.3", O("Media").GetComponent<Text>().text);
			Assert.Equal("3", O("ZenbatPuntu").GetComponent<Text>().text);
			Assert.Equal(new[] { 255, 255, 100, 100, 100 }, Brillo());
			SinExcepciones(n);
		}
	}

	[Fact]
	public void SpecialistWithoutMyRatingShowsNoStarsAfterIRatedAnother()
	{
		using (var e = new Escenario(1))
		{
			int n = Arrancar(e);
			Abrir(e, 7);
			Estrella(e, 3);
			Abrir(e, 12);
			Assert.Equal("Óscar", Texto(O("PanelEspecialistaAmigo"), 0, 0, 2));
			// A specialist the member has not rated shows every star dim, so stars do not carry
			// over from the previous profile.
			Assert.Equal(new[] { 100, 100, 100, 100, 100 }, Brillo());
			SinExcepciones(n);
		}
	}

	private static int[] Brillo()
	{
		// Alpha scaled to 0..255 and rounded: 255 is a lit star, 100 a dim one.
		return O("Estrellas").transform.Cast<Transform>().Select(t => (int)Math.Round(t.GetComponent<Image>().color.a * 255)).ToArray();
	}

	private static void Estrella(Escenario e, int i)
	{
		// The click counts as done once the shown average changes, so the rating must change the
		// average or the wait fails.
		string media = O("Media").GetComponent<Text>().text;
		Escenario.Click(O("Estrellas").transform.GetChild(i).gameObject, e.C<HomeEspecialistaAmigo>().OnClick);
		e.Hasta(() => O("Media").GetComponent<Text>().text != media);
	}

	[Fact]
	public void MyProfileShowsThePendingRequests()
	{
		using (var e = new Escenario(1))
		{
			int n = Arrancar(e);
			// The pending-request badge on the home screen starts at 2.
			GameObject insignia = Hijo(O("PanelHomeUsuario"), 0, 0, 3, 0, 0, 0).gameObject;
			Assert.True(insignia.activeSelf);
			Assert.Equal("2", Texto(insignia, 0));
			e.Get("set_amigo?codusuario=10&codamigo=1");
			// A new request from member 10 raises the badge to 3 without any click, within 400
			// frames.
			e.Hasta(() => Texto(insignia, 0) == "3", 400);
			Assert.Equal("{\"d\":\"3\"}", e.Get("Get_cuantas_solicitudes?codUsuario=1"));
			SinExcepciones(n);
		}
	}
}
