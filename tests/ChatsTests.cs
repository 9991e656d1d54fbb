/*
 * Drives the app's chat screen through an Escenario, a scene started as the given user code
 * against a server. Each test clicks buttons, waits with Hasta and then checks two things: what
 * the scene shows (list rows, message bubbles, panel names) and what the server's Get routes
 * answer. Lista, Abrir, Sondeo and Enviar stack the steps that most tests share. The photo picker
 * and video browser are static values that Elegir sets and Dispose clears. Player.Log is read both
 * to time polls ("DEIA EGIN DU") and to find exceptions.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using CornFlex;
using DorleRen.FileBrowser;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Servicio;
using UTNotifications;
using Xunit;

/// <summary>Chats: the list, conversations, sending, uploads, blocks, search, polling and going back.</summary>
public class ChatsTests : IDisposable
{
	/// <summary>No job of the chats ended in an exception. The pickers give nothing again.</summary>
	public void Dispose()
	{
		// xUnit calls Dispose after each test, so these static picks are cleared and a later
		// test's photo or video button gets nothing unless that test picks again.
		MobileKit.GalleryImage = null;
		SkywardFileBrowser.ChosenFiles = null;
		// A test fails here if any logged exception line mentions the chat component or its
		// "loadChatAmigo" job, even when the test's own asserts passed.
		Assert.DoesNotContain(Player.Log, l => l.StartsWith("Exception") && (l.Contains("Chats.") || l.Contains("loadChatAmigo")));
	}

	private static GameObject O(string nombre) { return Escenario.O(nombre); }

	/// <summary>The chat tab, as the tab bar's button asks HomeUsuario for it; the list starts scrolled to the top.</summary>
	private static Chats Lista(Escenario e)
	{
		// The click runs HomeUsuario.OnClick, the same handler the tab bar uses, rather than a
		// handler of Chats.
		Escenario.Click(O("bChat"), e.C<HomeUsuario>().OnClick);
		// Waiting for the loading panel alone is not enough; at least one row must exist before
		// the component is returned.
		e.Hasta(() => !O("PanelCargando").activeSelf && e.C<Chats>().ContainerLista.transform.childCount > 0);
		Player.RunFrames(2);
		return e.C<Chats>();
	}

	/// <summary>
	/// The list's Scrollbar is the first child of "listScroll". Setting its value to 0 scrolls to
	/// the bottom, which loads the next page (10 rows become 11 in the paging tests).
	/// </summary>
	private static Scrollbar Barra() { return O("listScroll").transform.GetChild(0).GetComponent<Scrollbar>(); }

	private static string[] Filas(Chats chats)
	{
		// A row's name Text sits at child 0 of child 0 of the row, and the names come back in
		// display order, top row first.
		return chats.ContainerLista.transform.Cast<Transform>().Select(t => t.GetChild(0).GetChild(0).GetComponent<Text>().text).ToArray();
	}

	/// <summary>
	/// Child 1 under the row's first child is the unread mark; the row counts as unread while that
	/// object is active.
	/// </summary>
	private static bool Punto(Chats chats, int fila) { return chats.ContainerLista.transform.GetChild(fila).GetChild(0).GetChild(1).gameObject.activeSelf; }

	/// <summary>
	/// Opens the conversation of a list row and waits until it is shown and marked read. The tap comes just
	/// after a poll ("DEIA EGIN DU" in the log): a poll landing just as the conversation is marked read may add its
	/// unread messages a second time, as the app does.
	/// </summary>
	private static void Abrir(Escenario e, Chats chats, int fila)
	{
		// Waiting for a fresh poll first leaves the most time before the next one.
		Sondeo(e);
		GameObject boton = chats.ContainerLista.transform.GetChild(fila).gameObject;
		Escenario.Click(boton);
		// The panel name is "Conversacion-" + cod + "-" + the second dash-separated field of the
		// row's name. cod is read on each check, so its value comes from the opening; for user
		// 17's first row this is "Conversacion-3-9".
		e.Hasta(() => chats.PanelConversacion.activeSelf && chats.PanelConversacion.name == "Conversacion-" + chats.cod + "-" + boton.name.Split('-')[1]);
		Player.RunFrames(2);
	}

	/// <summary>Waits for the next poll ("DEIA EGIN DU" in the log) and the frames its calls take.</summary>
	private static void Sondeo(Escenario e)
	{
		// Only polls logged after this count is taken end the wait; the ten frames after that let
		// the poll's calls finish.
		int sondeos = Player.Log.Count(l => l.Contains("DEIA EGIN DU"));
		e.Hasta(() => Player.Log.Count(l => l.Contains("DEIA EGIN DU")) > sondeos);
		Player.RunFrames(10);
	}

	/// <summary>Types a text in the open conversation and sends it; waits until the server stored it.</summary>
	private static void Enviar(Escenario e, Chats chats, int conversacion, string texto)
	{
		chats.mezuBerria.text = texto;
		Pulsar(chats, "bEnviar");
		// Item 0 of Get_conversacion is the newest message (newest first), so the wait ends once
		// the sent text is the latest stored message.
		e.Hasta(() => Datos(e, "Get_conversacion?codConversacion=" + conversacion)[0].GetProperty("mensaje").GetString() == texto);
	}

	/// <summary>A button of the chat screen that the scene wires to Chats.OnClick.</summary>
	private static void Pulsar(Chats chats, GameObject boton) { Escenario.Click(boton, chats.OnClick); }
	private static void Pulsar(Chats chats, string nombre) { Pulsar(chats, O(nombre)); }

	private static string[] Mensajes(Chats chats) { return Escenario.Textos(chats.ContainerMensajes); }

	/// <summary>A list reply of the server, as its items.</summary>
	private static JsonElement[] Datos(Escenario e, string ruta)
	{
		// List replies come as {"d": "<json>"}: the list is JSON text inside a string, so it is
		// parsed twice. Routes that answer a plain number, such as Get_cod_conversacion, do not
		// fit here.
		string d = JsonDocument.Parse(e.Get(ruta)).RootElement.GetProperty("d").GetString();
		return JsonDocument.Parse(d).RootElement.EnumerateArray().ToArray();
	}

	private static JsonElement Fila(Escenario e, int usuario, int amigo)
	{
		// First throws when the user has no conversation with that friend.
		return Datos(e, "Get_Lista_chats?codUsuario=" + usuario).First(f => f.GetProperty("codAmigo").GetInt32() == amigo);
	}

	/// <summary>Opens a member's profile by tapping their row in the member list.</summary>
	private static void Perfil(Escenario e, int codigo)
	{
		// Member rows are named "bUsuario-{code}-…"; the dash after the code keeps code 1 from
		// also matching a row for code 12.
		Escenario.Click(O("ContainerUsuarios").transform.Cast<Transform>().Select(t => t.gameObject).First(g => g.name.StartsWith("bUsuario-" + codigo + "-")));
		e.Hasta(() => !O("PanelCargando").activeSelf);
		Player.RunFrames(5);
	}

	/// <summary>Opens the chat with a member who has no conversation yet, from the member's profile.</summary>
	private static void Nueva(Escenario e, Chats chats, int codigo)
	{
		Perfil(e, codigo);
		Escenario.Click(O("bChat"), e.C<HomeUsuarioAmigo>().OnClick);
		// A conversation without a server code yet names its panel with "null" in place of the
		// code, for example "Conversacion-null-8".
		e.Hasta(() => chats.PanelConversacion.name == "Conversacion-null-" + codigo);
	}

	/// <summary>A photo in the gallery and a video in the file browser, as the pickers give them.</summary>
	private static void Elegir(out string foto, out string video)
	{
		foto = Path.Combine(Application.persistentDataPath, "foto.png");
		// The photo is a 3×2 PNG; the upload test checks the height of 2 on the shown sprite.
		File.WriteAllBytes(foto, new Texture2D(3, 2).EncodeToPNG());
		video = Path.Combine(Application.persistentDataPath, "paseo.mp4");
		File.WriteAllBytes(video, new byte[] { 0, 0, 0, 24, 102, 116, 121, 112 });
		// The gallery gives the photo and the file browser gives a one-item list holding the
		// video; both stay set until Dispose.
		MobileKit.GalleryImage = foto;
		SkywardFileBrowser.ChosenFiles = new[] { video };
	}

	private static byte[] Archivo(Escenario e, string ruta)
	{
		// The trailing slash is trimmed so the base address and the route join with exactly one
		// slash.
		using (var http = new HttpClient()) return http.GetByteArrayAsync(e.direccion.TrimEnd('/') + "/" + ruta).GetAwaiter().GetResult();
	}

	[Fact]
	public void ListShowsTenAPageTheUnreadMarksAndTheBadge()
	{
		using (var e = new Escenario(17))
		{
			e.Arrancar();
			Chats chats = Lista(e);
			// User 17 has more than ten conversations, so the first page holds exactly 10 rows.
			Assert.Equal(10, chats.ContainerLista.transform.childCount);
			Assert.Equal(new[] { "Laura Pérez", "Mikel Urrutia", "Nerea Ibarra" }, Filas(chats).Take(3));
			Assert.True(Punto(chats, 0) && Punto(chats, 1) && Punto(chats, 2));
			Assert.False(Punto(chats, 3));
			// PanelGeneral's child 1 is the tab bar; the badge is child 2 of its fifth button, and
			// its Text child holds the count.
			GameObject insignia = O("PanelGeneral").transform.GetChild(1).GetChild(4).GetChild(2).gameObject;
			Assert.True(insignia.activeSelf);
			Assert.Equal("4", insignia.transform.GetChild(0).GetComponent<Text>().text);

			Barra().value = 0;
			// Scrolling to the bottom loads the second page, which adds one row, "Dani Sanz".
			e.Hasta(() => chats.ContainerLista.transform.childCount == 11);
			Player.RunFrames(5);
			Assert.Equal("Dani Sanz", Filas(chats)[10]);
		}
	}

	[Fact]
	public void OpeningFromTheListShowsThirtyMessagesThenOlderOnesAndMarksThemRead()
	{
		using (var e = new Escenario(17))
		{
			e.Arrancar();
			Chats chats = Lista(e);
			// Before the opening, conversation 3 with friend 9 has 2 unread messages; after it,
			// leido is true and the count is 0.
			Assert.Equal(2, Fila(e, 17, 9).GetProperty("znbatIrakurriGabe").GetInt32());
			Abrir(e, chats, 0);
			Assert.Equal("Conversacion-3-9", chats.PanelConversacion.name);
			Assert.Equal("Laura Pérez", chats.PanelConversacion.transform.GetChild(0).GetChild(1).GetComponent<Text>().text);
			string[] mensajes = Mensajes(chats);
			// Of the conversation's 32 messages, the newest 30 are shown oldest first: "Mensaje 3"
			// through "Mensaje 32".
			Assert.Equal(30, mensajes.Length);
			Assert.Equal("Mensaje 3", mensajes[0]);
			Assert.Equal("Mensaje 32", mensajes[29]);
			Assert.True(Fila(e, 17, 9).GetProperty("leido").GetBoolean());
			Assert.Equal(0, Fila(e, 17, 9).GetProperty("znbatIrakurriGabe").GetInt32());
			e.Hasta(() => !Punto(chats, 0));

			GameObject siguiente = chats.ContainerMensajes.transform.GetChild(0).GetChild(0).gameObject;
			// The first bubble holds the button that loads older messages.
			Assert.StartsWith("bSiguienteMensajes-1-0", siguiente.name);
			Escenario.Click(siguiente);
			e.Hasta(() => Mensajes(chats).Contains("Mensaje 1"));
			Player.RunFrames(2);
			// That page replaces the shown bubbles: only the 2 remaining messages, "Mensaje 1" and
			// "Mensaje 2", are left.
			Assert.Equal(new[] { "Mensaje 1", "Mensaje 2" }, Mensajes(chats));
		}
	}

	[Fact]
	public void OpensTheConversationFromAMembersAndFromASpecialistsProfile()
	{
		using (var e = new Escenario(1))
		{
			// A message from member 2, inserted before the start, leaves conversation 2 with an
			// unread message for user 1.
			e.Get("Insert_Mensaje?codConversacion=2&codUsuario=2&codAmigo=1&mensaje=Te%20va%20bien%20el%20martes&link=&imagen=&video=");
			e.Arrancar();
			Chats chats = e.C<Chats>();
			Assert.False(Fila(e, 1, 3).GetProperty("leido").GetBoolean());
			Perfil(e, 3);
			Escenario.Click(O("bChat"), e.C<HomeUsuarioAmigo>().OnClick);
			e.Hasta(() => chats.PanelConversacion.activeSelf && Fila(e, 1, 3).GetProperty("leido").GetBoolean());
			Assert.Equal("Conversacion-1-3", chats.PanelConversacion.name);
			Assert.Equal("¿Vamos al monte el sábado?", Mensajes(chats).Last());
			// Conversation 1 shows its 6 messages as 6 children.
			Assert.Equal(6, chats.ContainerMensajes.transform.childCount);

			Perfil(e, 2);
			Escenario.Click(O("bChatPerfilEsp"), e.C<HomeEspecialistaAmigo>().OnClick);
			e.Hasta(() => chats.PanelConversacion.name == "Conversacion-2-2" && Fila(e, 1, 2).GetProperty("leido").GetBoolean());
			Player.RunFrames(2);
			Assert.Equal(new[] { "Hola Bea, quería pedirte una consulta.", "Claro, escríbeme cuando quieras.", "Te va bien el martes" }, Mensajes(chats));
			Assert.Equal("Bea", chats.PanelConversacion.transform.GetChild(0).GetChild(1).GetComponent<Text>().text);
			// Opening from the specialist's profile also leaves PanelGeneral's scroll snap on page
			// 4.
			Assert.Equal(4, O("PanelGeneral").transform.GetChild(0).GetComponent<ScrollSnapRect>()._currentPage);
		}
		using (var e = new Escenario(17))
		{
			// A conversation of more than 30 messages whose newest is my video.
			e.Get("Insert_Mensaje?codConversacion=3&codUsuario=17&codAmigo=9&mensaje=&link=&imagen=&video=ruta.mp4");
			e.Arrancar();
			Chats chats = e.C<Chats>();
			Perfil(e, 9);
			Escenario.Click(O("bChat"), e.C<HomeUsuarioAmigo>().OnClick);
			e.Hasta(() => chats.PanelConversacion.activeSelf && chats.PanelConversacion.name == "Conversacion-3-9");
			// The newest bubble is a video button named "irekiBideoa-" plus the stored file name.
			Assert.Equal("irekiBideoa-ruta.mp4", chats.ContainerMensajes.transform.GetChild(chats.ContainerMensajes.transform.childCount - 1).name);
		}
	}

	[Fact]
	public void TheFirstMessageToAFriendCreatesTheConversation()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Chats chats = e.C<Chats>();
			Nueva(e, chats, 8);
			chats.mezuBerria.text = "Hola Jon";
			Pulsar(chats, "bEnviar");
			// The send creates the conversation: member 8's list goes from empty to one row.
			e.Hasta(() => Datos(e, "Get_Lista_chats?codUsuario=8").Length == 1);
			Player.RunFrames(5);
			Assert.Equal("Conversacion-14-8", chats.PanelConversacion.name);
			// The new conversation gets code 14, and asking from member 8's side returns the same
			// code.
			Assert.Equal("{\"d\":14}", e.Get("Get_cod_conversacion?codUsuario=8&codAmigo=1"));
			Assert.Equal("Hola Jon", Datos(e, "Get_conversacion?codConversacion=14").Single().GetProperty("mensaje").GetString());
			// The receiver has 1 unread message, the one just sent.
			Assert.Equal(1, Fila(e, 8, 1).GetProperty("znbatIrakurriGabe").GetInt32());
			Assert.Equal(new[] { "Hola Jon" }, Mensajes(chats));
			e.Hasta(() => Filas(chats).FirstOrDefault() == "Jon Agirre");
		}
	}

	[Fact]
	public void SendsATextAndATextWithALink()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Chats chats = Lista(e);
			Abrir(e, chats, 0);
			Enviar(e, chats, 1, "Nos vemos a las diez");
			Assert.Equal("Nos vemos a las diez", Mensajes(chats).Last());
			Assert.Equal(string.Empty, chats.mezuBerria.text);

			chats.mezuBerria.text = "El mapa & la ruta";
			// The link holds &, ? and #, and the message holds &; both must reach the server
			// unchanged.
			chats.linkBerria.text = "www.example.org/mapa?zona=norte&vista=1#cima";
			Pulsar(chats, "bEnviar");
			e.Hasta(() => Datos(e, "Get_conversacion?codConversacion=1")[0].GetProperty("codUsuario").GetInt32() == 1 && Datos(e, "Get_conversacion?codConversacion=1")[0].GetProperty("link").GetString() != string.Empty);
			JsonElement ultimo = Datos(e, "Get_conversacion?codConversacion=1")[0];
			Assert.Equal("www.example.org/mapa?zona=norte&vista=1#cima", ultimo.GetProperty("link").GetString());
			Assert.Equal("El mapa & la ruta", ultimo.GetProperty("mensaje").GetString());
			Transform burbuja = chats.ContainerMensajes.transform.GetChild(chats.ContainerMensajes.transform.childCount - 1);
			// A link bubble shows the link in a TextMeshProUGUI three levels down.
			Assert.Equal("www.example.org/mapa?zona=norte&vista=1#cima", burbuja.GetChild(0).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text);
			Assert.Equal(string.Empty, chats.linkBerria.text);
		}
	}

	[Fact]
	public void ATextWithDoubleQuotesOpensAgainOnBothSides()
	{
		using (var e = new Escenario(8))
		{
			e.Arrancar();
			Chats chats = e.C<Chats>();
			Nueva(e, chats, 1);
			chats.mezuBerria.text = "Te dejo el libro \"Momo\" en recepción";
			Pulsar(chats, "bEnviar");
			e.Hasta(() => Filas(chats).FirstOrDefault() == "Ana García");
			// The back button closes the conversation panel and then runs Chats.OnClick, which
			// reloads the list.
			Escenario.Click(O("bAtras"), () => { chats.PanelConversacion.SetActive(false); chats.OnClick(); });
			e.Hasta(() => !O("PanelCargando").activeSelf);
			Abrir(e, chats, 0);
			// A plain text shows the service's ComIlla as a single quote.
			Assert.Equal(new[] { "Te dejo el libro 'Momo' en recepción" }, Mensajes(chats));

			// The scene is loaded again as user 1 with a new temporary directory, so the other
			// side of the conversation is checked in a separate session.
			Escena.Cargar(e.direccion, 1, Directory.CreateTempSubdirectory().FullName);
			e.Arrancar();
			chats = Lista(e);
			Abrir(e, chats, 0);
			Assert.Equal("Conversacion-14-8", chats.PanelConversacion.name);
			Assert.Equal("Te dejo el libro 'Momo' en recepción", Mensajes(chats).Last());
		}
	}

	[Fact]
	public void SendsAPhotoAndAVideoAndOpensALinkAPhotoAndAVideo()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Chats chats = Lista(e);
			Abrir(e, chats, 0);
			Elegir(out string foto, out string video);
			Pulsar(chats, "bIgo");
			e.Hasta(() => Datos(e, "Get_conversacion?codConversacion=1")[0].GetProperty("imagen").GetString() != string.Empty);
			string imagen = Datos(e, "Get_conversacion?codConversacion=1")[0].GetProperty("imagen").GetString();
			// The server keeps the upload under idcontent/chat/ with the stored name, byte for
			// byte.
			Assert.Equal(File.ReadAllBytes(foto), Archivo(e, "idcontent/chat/" + imagen));
			GameObject miFoto = chats.ContainerMensajes.transform.Cast<Transform>().Last(t => t.name == "bFoto").gameObject;
			// The sprite comes from the 3×2 PNG, so its height is 2.
			Assert.Equal(2, miFoto.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().sprite.texture.height);

			// Two videos picked at once, the second a .3gp, as the browser's filter allows: each is sent.
			string otro = Path.Combine(Application.persistentDataPath, "playa.3gp");
			File.WriteAllBytes(otro, new byte[] { 0, 0, 0, 20, 102, 116, 121, 112, 51, 103 });
			SkywardFileBrowser.ChosenFiles = new[] { video, otro };
			Pulsar(chats, "bBideo");
			e.Hasta(() => Datos(e, "Get_conversacion?codConversacion=1").Take(2).All(m => m.GetProperty("video").GetString() != string.Empty));
			string[] nombres = Datos(e, "Get_conversacion?codConversacion=1").Take(2).Select(m => m.GetProperty("video").GetString()).ToArray();
			// Newest first: the .3gp sent second comes before the .mp4.
			Assert.Equal(new[] { File.ReadAllBytes(otro), File.ReadAllBytes(video) }, nombres.Select(n => Archivo(e, "idcontent/chat/" + n)));
			string nombre = nombres[1];

			Escenario.Click(Escenario.Boton(chats.ContainerMensajes, "bIrekiLink-"));
			Assert.Equal("http://www.example.org/rutas", Application.OpenedUrls.Last());
			GameObject suFoto = Escenario.Boton(chats.ContainerMensajes, "bFotoLaguna");
			Escenario.Click(suFoto);
			Assert.True(chats.PanelVerFoto.activeSelf);
			// The viewer shows the same Sprite object as the tapped bubble.
			Assert.Same(suFoto.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().sprite, chats.PanelVerFoto.transform.GetChild(1).GetComponent<Image>().sprite);
			Escenario.Click(Escenario.Boton(chats.ContainerMensajes, "irekiBideoa-" + nombre));
			// Substring(21) drops the 21 characters of "PlayFullScreenMovie: ", leaving the
			// movie's full address.
			string pelicula = Player.Log.Last(l => l.StartsWith("PlayFullScreenMovie: ")).Substring(21);
			Assert.EndsWith("/idcontent/chat/" + nombre, pelicula);
			// The base address and one slash are cut off to fetch the played file as a route.
			Assert.Equal(File.ReadAllBytes(video), Archivo(e, pelicula.Substring(e.direccion.TrimEnd('/').Length + 1)));
		}
	}

	[Fact]
	public void TheFirstMessageToAFriendIsAPhotoOrAVideo()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Chats chats = e.C<Chats>();
			// Picking before Nueva lets both first messages use the picked files.
			Elegir(out _, out _);
			Nueva(e, chats, 8);
			Pulsar(chats, "bIgo");
			// The photo creates conversation 14 and the video creates 15, the next free codes
			// after the existing ones.
			e.Hasta(() => Datos(e, "Get_conversacion?codConversacion=14").Length == 1 && Filas(chats).FirstOrDefault() == "Jon Agirre");
			Assert.NotEqual(string.Empty, Datos(e, "Get_conversacion?codConversacion=14")[0].GetProperty("imagen").GetString());

			Nueva(e, chats, 10);
			Pulsar(chats, "bBideo");
			e.Hasta(() => Datos(e, "Get_conversacion?codConversacion=15").Length == 1 && Filas(chats).FirstOrDefault() == "Mikel Urrutia");
			Assert.NotEqual(string.Empty, Datos(e, "Get_conversacion?codConversacion=15")[0].GetProperty("video").GetString());
		}
	}

	[Fact]
	public void OpensAReceivedLinkThatHoldsAHyphen()
	{
		using (var e = new Escenario(1))
		{
			e.Get("Insert_Mensaje?codConversacion=1&codUsuario=3&codAmigo=1&mensaje=&link=www.urdaibai-biosfera.eus&imagen=&video=");
			e.Arrancar();
			Chats chats = Lista(e);
			Abrir(e, chats, 0);
			// The button is found by the text before the hyphen, and the opened address still
			// holds the whole link.
			Escenario.Click(Escenario.Boton(chats.ContainerMensajes, "bIrekiLink-www.urdaibai"));
			Assert.Equal("http://www.urdaibai-biosfera.eus", Application.OpenedUrls.Last());
		}
	}

	[Fact]
	public void BlocksWithAReportUnblocksAndBlocksWithoutReport()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Chats chats = Lista(e);
			Abrir(e, chats, 0);
			// The header's block button is child 2 of the panel's first child; its name switches
			// between bBloquear-3 and bDesbloquear-3.
			GameObject cabecera = chats.PanelConversacion.transform.GetChild(0).GetChild(2).gameObject;
			Assert.Equal("bBloquear-3", cabecera.name);
			Pulsar(chats, cabecera);
			Assert.True(chats.PopUpBloquear.activeSelf);
			Toggle[] opciones = Enumerable.Range(0, 3).Select(i => chats.Toggles.transform.GetChild(i).GetComponent<Toggle>()).ToArray();
			// The report text holds & and #, and it must be stored unchanged.
			chats.Denuncia.text = "Mensajes molestos & spam #2";
			Pulsar(chats, "bAceptarBloquear");
			e.Hasta(() => chats.PanelBloqueado.activeSelf && !chats.PopUpBloquear.activeSelf);
			Assert.Equal("bDesbloquear-3", cabecera.name);
			// Comprobar_Usuario answers True while user 1 has blocked member 3.
			Assert.Contains("True", e.Get("Comprobar_Usuario?codUsuario=1&codAmigo=3"));

			Pulsar(chats, cabecera);
			Assert.True(chats.PopUpDesBloquear.activeSelf);
			Pulsar(chats, "bAceptarDesBloquear");
			e.Hasta(() => !chats.PanelBloqueado.activeSelf);
			Assert.Equal("bBloquear-3", cabecera.name);
			Assert.Contains("False", e.Get("Comprobar_Usuario?codUsuario=1&codAmigo=3"));

			Pulsar(chats, cabecera);
			// For the second block the second toggle is set.
			opciones[1].isOn = true;
			Pulsar(chats, "bAceptarBloquear");
			e.Hasta(() => chats.PanelBloqueado.activeSelf);
			Assert.Contains("True", e.Get("Comprobar_Usuario?codUsuario=1&codAmigo=3"));
			// Only the first block filed a report.
			RutasChats.Denuncia denuncia = e.almacen.Tabla<RutasChats.Denuncia>("denuncias").Single();
			Assert.Equal((1, 3, 1, "1", "Mensajes molestos & spam #2"), (denuncia.codUsuario, denuncia.codAmigo, denuncia.codConversacion, denuncia.tipo, denuncia.motivo));
		}
	}

	[Fact]
	public void ABlockedConversationShowsItsBannerAndSendsNothing()
	{
		using (var e = new Escenario(1))
		{
			// Member 3 blocks user 1 before the start, so the conversation opens blocked.
			e.Get("Bloquear_Usuario?codUsuario=3&codAmigo=1");
			e.Arrancar();
			Chats chats = Lista(e);
			Abrir(e, chats, 0);
			Assert.True(chats.PanelBloqueado.activeSelf);
			// The header's block button is hidden in a blocked conversation.
			Assert.False(chats.PanelConversacion.transform.GetChild(0).GetChild(2).gameObject.activeSelf);
			int antes = Datos(e, "Get_conversacion?codConversacion=1").Length;
			chats.mezuBerria.text = "¿Hola?";
			Pulsar(chats, "bEnviar");
			// Forty frames give any send time to reach the server before the count is compared.
			Player.RunFrames(40);
			Assert.Equal(antes, Datos(e, "Get_conversacion?codConversacion=1").Length);
			Assert.DoesNotContain("¿Hola?", Mensajes(chats));
		}
	}

	[Fact]
	public void AnEmptyMessageSendsNothing()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Chats chats = Lista(e);
			Abrir(e, chats, 0);
			int burbujas = chats.ContainerMensajes.transform.childCount;
			Pulsar(chats, "bEnviar");
			Player.RunFrames(40);
			// The empty send adds nothing to conversation 1's 6 messages.
			Assert.Equal(6, Datos(e, "Get_conversacion?codConversacion=1").Length);
			Assert.Equal(burbujas, chats.ContainerMensajes.transform.childCount);
		}
	}

	[Fact]
	public void SearchesConversationsByNameAfterAConversationWasOpened()
	{
		using (var e = new Escenario(17))
		{
			e.Arrancar();
			Chats chats = Lista(e);
			Abrir(e, chats, 0);
			Escenario.Click(O("bAtras"), () => { chats.PanelConversacion.SetActive(false); chats.OnClick(); });
			e.Hasta(() => !O("PanelCargando").activeSelf);
			Pulsar(chats, "bBilatu");
			// The closed conversation is no longer polled, so no list reload closes the search bar.
			Sondeo(e);
			// Opening the search bar moves the list's top edge down 200 units.
			Assert.Equal(-200, chats.listScroll.offsetMax.y);
			// "ar" matches exactly two names: Nerea Ibarra and Óscar Gil.
			chats.inputBilaketa.text = "ar";
			Pulsar(chats, "bBuscar");
			e.Hasta(() => chats.ContainerLista.transform.childCount == 2);
			// The results stay while the polls run.
			Player.RunFrames(250);
			Assert.Equal(new[] { "Nerea Ibarra", "Óscar Gil" }, Filas(chats));
			Abrir(e, chats, 1);
			// The second result opens conversation 6 with member 12.
			Assert.Equal("Conversacion-6-12", chats.PanelConversacion.name);
			Assert.Equal(new[] { "Hola Teresa, soy Óscar." }, Mensajes(chats));
		}
	}

	[Fact]
	public void PollingShowsTheFriendsMessageAndNotifiesAnotherConversation()
	{
		using (var e = new Escenario(1))
		{
			// Clearing first means the single notification checked below comes from this test.
			Manager.Instance.Notifications.Clear();
			e.Arrancar();
			Chats chats = Lista(e);
			Abrir(e, chats, 0);
			// Friend 3 writes in the open conversation 1, and member 2 writes in conversation 2,
			// which is not open.
			e.Get("Insert_Mensaje?codConversacion=1&codUsuario=3&codAmigo=1&mensaje=Te%20espero&link=&imagen=&video=");
			e.Get("Insert_Mensaje?codConversacion=2&codUsuario=2&codAmigo=1&mensaje=Tengo%20hueco%20el%20lunes&link=&imagen=&video=");
			// The second argument raises the wait limit, since the messages only show up with a
			// later poll.
			e.Hasta(() => Mensajes(chats).LastOrDefault() == "Te espero" && Manager.Instance.Notifications.Count > 0, 400);
			// Only the message in the other conversation raises a notification; the open one is
			// shown in place.
			Manager.Posted aviso = Manager.Instance.Notifications.Single();
			Assert.Equal("Bea López", aviso.title);
			Assert.Equal("Tengo hueco el lunes", aviso.text);
			// Bea's conversation moves to the top row with its unread mark, while the open
			// conversation's row has none.
			e.Hasta(() => Filas(chats).FirstOrDefault() == "Bea López" && Punto(chats, 0) && !Punto(chats, 1), 400);
			Assert.Empty(Datos(e, "mensajes_sin_leer?codUsuario=1"));
			Assert.True(Fila(e, 1, 3).GetProperty("leido").GetBoolean());
			// Conversation 2 stays unread, since it was never opened.
			Assert.False(Fila(e, 1, 2).GetProperty("leido").GetBoolean());
			// Later polls, with Bea's conversation now on the first row, keep to the open conversation.
			Player.RunFrames(250);
			// Exactly one "Te espero" bubble means later polls did not add it again.
			Assert.Single(Mensajes(chats), "Te espero");
			Assert.DoesNotContain("Tengo hueco el lunes", Mensajes(chats));
			Assert.False(Fila(e, 1, 2).GetProperty("leido").GetBoolean());
			Assert.Single(Manager.Instance.Notifications);
		}
	}

	[Fact]
	public void PollingShowsTheFriendsVideo()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Chats chats = Lista(e);
			Abrir(e, chats, 0);
			e.Get("Insert_Mensaje?codConversacion=1&codUsuario=3&codAmigo=1&mensaje=&link=&imagen=&video=monte.mp4");
			// The friend's video shows up through a poll, not a reload.
			e.Hasta(() => Escenario.Boton(chats.ContainerMensajes, "irekiBideoa-monte.mp4") != null, 400);
			Escenario.Click(Escenario.Boton(chats.ContainerMensajes, "irekiBideoa-monte.mp4"));
			Assert.EndsWith("/idcontent/chat/monte.mp4", Player.Log.Last(l => l.StartsWith("PlayFullScreenMovie: ")));
		}
	}

	[Fact]
	public void EachMembersPollMarksOnlyTheMessagesItGotRead()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Chats chats = Lista(e);
			Abrir(e, chats, 0);
			Enviar(e, chats, 1, "Hola Carlos");
			// Carlos's phone polls: it gets the message, then Ana's phone polls before Carlos's marks it read.
			string noLeidos = "mensajes_no_leidos?codConversacion=1&data=" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "&codUsuario=3";
			Assert.Contains("Hola Carlos", e.Get(noLeidos));
			// Ana's poll runs between Carlos's fetch and his mark-read; the message must still
			// reach him as unread and only leave after his own update.
			Sondeo(e);
			e.Get("update_conversacion_leido?codConversacion=1");
			Assert.DoesNotContain("Hola Carlos", e.Get(noLeidos));
		}
	}

	[Fact]
	public void BackShowsTheListWithTheButtonsUsableAndPagingAgain()
	{
		using (var e = new Escenario(17))
		{
			e.Arrancar();
			Chats chats = Lista(e);
			// Paging to 11 rows first means the back step is what the final checks look at.
			Barra().value = 0;
			e.Hasta(() => chats.ContainerLista.transform.childCount == 11);
			Player.RunFrames(5);
			// Row 10 is the eleventh row, loaded by the second page.
			Abrir(e, chats, 10);
			Assert.Equal("Conversacion-13-4", chats.PanelConversacion.name);

			// The list is scrolled back to the top before going back.
			Barra().value = 1;
			// The scene's back button also closes the conversation panel.
			Escenario.Click(O("bAtras"), () => { chats.PanelConversacion.SetActive(false); chats.OnClick(); });
			e.Hasta(() => !O("PanelCargando").activeSelf);
			Player.RunFrames(5);
			// Going back reloads only the first page of 10 rows.
			Assert.Equal(10, chats.ContainerLista.transform.childCount);
			Transform barraPestanas = O("PanelGeneral").transform.GetChild(1);
			// Every tab bar button must be usable again after the conversation closes.
			Assert.All(barraPestanas.Cast<Transform>(), t => Assert.True(t.GetComponent<Button>().interactable));
			Barra().value = 0;
			// Scrolling to the bottom must load the second page again after the reload.
			e.Hasta(() => chats.ContainerLista.transform.childCount == 11);
		}
	}
}
