/*
 * Drives the app's wall through its UI and checks what the scripts show against what the server
 * returns. The tests cover feed paging, writing posts with links and photos, likes, replies,
 * deleting posts and replies, opening links and photos, and opening an author's profile. Each test
 * builds an Escenario for one user code, calls Arrancar, then taps buttons with Escenario.Click.
 * It waits on Hasta conditions before asserting, and re-finds posts by their "Comentario-<code>"
 * names because the scripts rebuild the lists. The private helpers read posts, counts and open
 * replies from the hierarchy, and Lista reads the server's stored record.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The wall and the posts: feeds, writing, likes, replies, deleting, links, photos, authors.</summary>
public class MuroTests
{
	/// <summary>
	/// The three lists are the organisation wall, the all-members feed and the current user's own
	/// posts. Each read calls Escenario.O again instead of keeping a Transform.
	/// </summary>
	private static Transform Muro { get { return Escenario.O("ContainerComentarios").transform; } }
	private static Transform Todos { get { return Escenario.O("ContainerComentariosTodos").transform; } }
	private static Transform MisPosts { get { return Escenario.O("ContainerComentariosUsuario").transform; } }

	/// <summary>The post codes a list shows, top first.</summary>
	private static int[] Codigos(Transform lista) { return lista.Cast<Transform>().Select(p => int.Parse(p.name.Split('-')[1])).ToArray(); }

	/// <summary>
	/// Returns null when no child carries that exact name, which callers use to wait for a post to
	/// appear or disappear.
	/// </summary>
	private static GameObject Post(Transform lista, int codigo) { return lista.Cast<Transform>().FirstOrDefault(p => p.name == "Comentario-" + codigo)?.gameObject; }

	/// <summary>A button the scripts built in the post, found by a part of its name.</summary>
	private static GameObject En(GameObject post, string parte)
	{
		// First throws when no button matches. Matching on a part of the name lets "MeGusta" find
		// both "bMeGusta-…" and "bNoMeGusta…", whichever state the like button is in. The true
		// argument also searches inactive children.
		return post.GetComponentsInChildren<Button>(true).Select(b => b.gameObject).First(b => b.name.Contains(parte));
	}

	/// <summary>
	/// The post's first TextMeshProUGUI, including inactive ones, holds the post's text.
	/// </summary>
	private static string Texto(GameObject post) { return post.GetComponentsInChildren<TextMeshProUGUI>(true)[0].text; }
	/// <summary>
	/// A button's count is the first legacy Text under it, such as the number of likes or replies.
	/// </summary>
	private static string Cuenta(GameObject boton) { return boton.GetComponentsInChildren<Text>(true)[0].text; }
	/// <summary>
	/// Null means the post is not built yet, which Perfil and the reply tests wait past. Otherwise
	/// it returns the reply button's count text.
	/// </summary>
	private static string Respuestas(Transform lista, int codigo) { GameObject p = Post(lista, codigo); return p == null ? null : Cuenta(En(p, "Respuestas")); }

	/// <summary>The texts of the post's open replies.</summary>
	private static string[] Abiertas(GameObject post)
	{
		// Child 1 of a post holds its reply rows. Each row's child 0 carries the reply text.
		Transform lista = post.transform.GetChild(1);
		// A hidden reply list counts as no open replies, so a collapsed post gives an empty array
		// even if rows still exist under it.
		return lista.gameObject.activeSelf ? lista.Cast<Transform>().Select(r => r.GetChild(0).GetComponent<TextMeshProUGUI>().text).ToArray() : new string[0];
	}

	/// <summary>A list as the server returns it.</summary>
	private static JsonElement[] Lista(Escenario e, string ruta)
	{
		// The response body is a JSON object whose "d" property is itself a JSON string. That
		// string is parsed a second time to reach the array of records.
		string d = JsonDocument.Parse(e.Get(ruta)).RootElement.GetProperty("d").GetString();
		return JsonDocument.Parse(d).RootElement.EnumerateArray().ToArray();
	}

	/// <summary>
	/// Single throws unless exactly one record has the code, so a duplicate or a missing post fails
	/// the assertion.
	/// </summary>
	private static JsonElement Guardado(Escenario e, string ruta, int codigo) { return Lista(e, ruta).Single(p => p.GetProperty("Codigo").GetInt32() == codigo); }

	/// <summary>Types the text in the open composer and taps its accept button.</summary>
	private static void Publicar(Escenario e, string texto)
	{
		// The input field sits four levels down the "Comentario" object, at child path 0/0/0/1.
		// The text is set directly, without typing.
		Escenario.O("Comentario").transform.GetChild(0).GetChild(0).GetChild(0).GetChild(1).GetComponent<InputField>().text = texto;
		// The accept button is child 1 of child 4 of the new-post panel's first child.
		// Comentarios.OnClick is passed along with the tap.
		Escenario.Click(Escenario.O("PanelNuevoComentario").transform.GetChild(0).GetChild(4).GetChild(1).gameObject, e.C<Comentarios>().OnClick);
	}

	/// <summary>Replies to the post through its reply button, as the reply panel's accept sends it.</summary>
	private static void Responder(Escenario e, GameObject post, string texto)
	{
		// The post's reply button must open the reply panel before its input can be filled. The
		// next assert fails fast if it did not open.
		Escenario.Click(En(post, "bComentar"));
		Assert.True(Escenario.O("PanelNuevaRespuesta").activeSelf);
		Escenario.O("Respuesta").transform.GetChild(0).GetChild(0).GetChild(0).GetChild(1).GetComponent<InputField>().text = texto;
		Escenario.Click(Escenario.Boton("bAceptarRespuesta"), e.C<HomeUsuario>().OnClick);
	}

	/// <summary>Opens the profile of the author of a post in the all-members feed, by the post's avatar.</summary>
	private static Transform Perfil(Escenario e, int codigo, bool especialista)
	{
		// The avatar button lives on posts in the all-members feed, so that tab is opened first.
		Escenario.Click(Escenario.Boton("bTodos"), e.C<HomePrivolor>().OnClick);
		Escenario.Click(En(Post(Todos, codigo), "bUsuario"));
		// A specialist's profile fills HomeEspecialistaAmigo's list and a member's fills
		// HomeUsuarioAmigo's list, so the caller must say which one to expect.
		Transform lista = especialista ? e.C<HomeEspecialistaAmigo>().ContainerComentarios.transform : e.C<HomeUsuarioAmigo>().ContainerComentarios.transform;
		// The helper waits for the post itself and its reply count before the extra frames, so
		// callers can read and tap it at once.
		e.Hasta(() => Post(lista, codigo) != null && Respuestas(lista, codigo) != null);
		Player.RunFrames(5);
		return lista;
	}

	/// <summary>
	/// User 1's wall shows ten posts a page, newest first, and scrolling to the bottom loads the
	/// rest. The all-members tab pages the same way over 21 posts.
	/// </summary>
	[Fact]
	public void FeedsShowNewestFirstTenAPageAndTheTabsSwitch()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Assert.Equal(new[] { 21, 20, 18, 16, 14, 12, 10, 9, 7, 5 }, Codigos(Muro));
			// The first page must match the first ten codes of the server's list in the same
			// order.
			Assert.Equal(Lista(e, "Get_comentarios_privolor?codUsuario=1").Take(10).Select(p => p.GetProperty("Codigo").GetInt32()), Codigos(Muro));
			Assert.Equal("Feliz semana a todos.", Texto(Muro.GetChild(0).gameObject));
			Assert.Equal("Equipo", Muro.GetChild(0).GetComponentInChildren<Text>().text);

			// A scrollbar value of 0 is the bottom of the list, which loads the next page. The
			// wall holds 12 posts, so 10 plus the remaining 3 and 1 gives 12.
			Escenario.O("scrollComentariosPrivolor").transform.GetChild(0).GetComponent<Scrollbar>().value = 0f;
			e.Hasta(() => Muro.childCount == 12);
			Assert.Equal(new[] { 3, 1 }, Codigos(Muro).Skip(10));

			Escenario.Click(Escenario.Boton("bTodos"), e.C<HomePrivolor>().OnClick);
			Assert.True(Escenario.O("PanelTodos").activeSelf);
			Assert.False(Escenario.O("PanelPrivolor").activeSelf);
			// Range(12, 10) reversed is 21 down to 12: the ten newest of all 21 posts.
			Assert.Equal(Enumerable.Range(12, 10).Reverse(), Codigos(Todos));
			Escenario.O("scrollComentariosTodos").transform.GetChild(0).GetComponent<Scrollbar>().value = 0f;
			// After one scroll all 21 are present, 21 down to 1 with none repeated or skipped.
			e.Hasta(() => Todos.childCount == 21);
			Assert.Equal(Enumerable.Range(1, 21).Reverse(), Codigos(Todos));

			Escenario.Click(Escenario.Boton("bPrivolor"), e.C<HomePrivolor>().OnClick);
			Assert.True(Escenario.O("PanelPrivolor").activeSelf);
			Assert.False(Escenario.O("PanelTodos").activeSelf);
		}
	}

	/// <summary>
	/// User 1 writes a post with a link and a 7×5 photo. The test checks the built post, the link
	/// tap, the stored record and the stored image bytes, then writes a second post whose photo
	/// cannot be read.
	/// </summary>
	[Fact]
	public void WritesAPostWithALinkAndAPhotoFromMyProfile()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Comentarios comentarios = e.C<Comentarios>();
			Escenario.Click(Escenario.Boton("bComentario"), e.C<HomeUsuario>().OnClick);
			// The photo is a PNG saved under a .jpg name in a fresh temp folder. The gallery pick
			// reads the path from MobileKit.GalleryImage.
			string foto = Path.Combine(Directory.CreateTempSubdirectory().FullName, "foto.jpg");
			File.WriteAllBytes(foto, new Texture2D(7, 5).EncodeToPNG());
			CornFlex.MobileKit.GalleryImage = foto;
			Transform barra = Escenario.O("TitleBar").transform;
			// Child 0 of the title bar opens the link bar and child 1 opens the photo bar. Both
			// taps go through Comentarios.OnClick.
			Escenario.Click(barra.GetChild(0).gameObject, comentarios.OnClick);
			Assert.True(Escenario.O("TitleBarLink").activeSelf);
			Escenario.O("TitleBarLink").transform.GetChild(0).GetComponent<InputField>().text = "https://example.org/ruta";
			Escenario.Click(Escenario.Boton("bAceptarLink"), comentarios.OnClick);
			Escenario.Click(barra.GetChild(1).gameObject, comentarios.OnClick);
			Assert.True(Escenario.O("TitleBarFoto").activeSelf);
			Escenario.Click(Escenario.Boton("bIgo"), comentarios.OnClick);
			Publicar(e, "Vuelvo del monte");
			// User 1 starts with three own posts (17, 11, 6), so four means the new one was added.
			// The panel closing shows the send finished.
			e.Hasta(() => MisPosts.childCount == 4 && !Escenario.O("PanelNuevoComentario").activeSelf);
			Player.RunFrames(100);

			GameObject post = MisPosts.GetChild(0).gameObject;
			Assert.Equal("Vuelvo del monte", Texto(post));
			Assert.Equal("https://example.org/ruta", En(post, "bLink").GetComponentInChildren<TextMeshProUGUI>().text);
			// Child 0 of the post holds the picture, with two children when a photo is attached.
			Assert.Equal(2, post.transform.GetChild(0).childCount);
			Texture2D imagen = post.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite.texture;
			Assert.Equal((7, 5), (imagen.width, imagen.height));

			// The list after the post: the new post's link and an older post's like.
			Escenario.Click(En(post, "bLink"));
			// OpenedUrls records each opened link in order, so only this one may appear.
			Assert.Equal(new[] { "https://example.org/ruta" }, Application.OpenedUrls);
			// Liking older post 17 here checks that the rebuilt list still wires its buttons. The
			// new post's own count stays 0.
			Megusta(e, MisPosts, 17, "3", 1);
			Assert.Equal("0", Cuenta(En(MisPosts.GetChild(0).gameObject, "MeGusta")));

			JsonElement guardado = Lista(e, "Get_comentarios?codigo=1&codUsuario=1")[0];
			Assert.Equal("Vuelvo del monte", guardado.GetProperty("Comentario").GetString());
			Assert.Equal("https://example.org/ruta", guardado.GetProperty("Link").GetString());
			Assert.False(guardado.GetProperty("privolor").GetBoolean());
			// The server must return the exact bytes picked, under idcontent/comentarios and the
			// stored Imagen name.
			using (var http = new HttpClient())
				Assert.Equal(File.ReadAllBytes(foto), http.GetByteArrayAsync(e.direccion.TrimEnd('/') + "/idcontent/comentarios/" + guardado.GetProperty("Imagen").GetString()).Result);

			// The next post's composer opens the photo bar with one tap. A picked photo that cannot be
			// read is left out; the text and the link keep their & # + =.
			Escenario.Click(Escenario.Boton("bComentario"), e.C<HomeUsuario>().OnClick);
			Escenario.Click(barra.GetChild(1).gameObject, comentarios.OnClick);
			Assert.True(Escenario.O("TitleBarFoto").activeSelf);
			// The path points to a file that does not exist, so the photo cannot be read.
			CornFlex.MobileKit.GalleryImage = foto + ".borrada";
			Escenario.Click(Escenario.Boton("bIgo"), comentarios.OnClick);
			Escenario.Click(barra.GetChild(0).gameObject, comentarios.OnClick);
			Escenario.O("TitleBarLink").transform.GetChild(0).GetComponent<InputField>().text = "https://example.org/?a=1&b=2#fin";
			Escenario.Click(Escenario.Boton("bAceptarLink"), comentarios.OnClick);
			Publicar(e, "Tú & yo: 1 + 1 = 2 #monte");
			// Five own posts now; the loading panel closing marks the end of the send.
			e.Hasta(() => MisPosts.childCount == 5 && !Escenario.O("PanelCargando").activeSelf);
			guardado = Lista(e, "Get_comentarios?codigo=1&codUsuario=1")[0];
			Assert.Equal("Tú & yo: 1 + 1 = 2 #monte", guardado.GetProperty("Comentario").GetString());
			Assert.Equal("https://example.org/?a=1&b=2#fin", guardado.GetProperty("Link").GetString());
			// An unreadable photo leaves Imagen empty while the text and link are stored
			// unchanged.
			Assert.Equal(string.Empty, guardado.GetProperty("Imagen").GetString());
		}
	}

	/// <summary>
	/// User 5 writes from the wall. The post gets code 22 and heads both the wall and the
	/// all-members feed.
	/// </summary>
	[Fact]
	public void AnAdminWritesAnOrganisationPostFromTheWall()
	{
		using (var e = new Escenario(5))
		{
			e.Arrancar();
			Escenario.Click(Escenario.Boton("bComentario"), e.C<HomePrivolor>().OnClick);
			Publicar(e, "El domingo no hay taller");
			// The wall stays at ten children because the new post pushes the oldest one off the
			// page: 22 plus the first nine of the old page. Index 1 being 21 shows the new post
			// sits on top.
			e.Hasta(() => Muro.childCount == 10 && Codigos(Muro)[1] == 21 && Todos.childCount == 10 && Codigos(Todos)[1] == 21);
			Player.RunFrames(30);
			Assert.Equal(new[] { 22, 21, 20, 18, 16, 14, 12, 10, 9, 7 }, Codigos(Muro));
			Assert.Equal("El domingo no hay taller", Texto(Muro.GetChild(0).gameObject));
			// The all-members feed also includes 19, which the organisation wall never shows.
			Assert.Equal(new[] { 22, 21, 20, 19 }, Codigos(Todos).Take(4));
			JsonElement guardado = Lista(e, "Get_comentarios_privolor?codUsuario=5")[0];
			Assert.Equal("El domingo no hay taller", guardado.GetProperty("Comentario").GetString());
			Assert.Equal(5, guardado.GetProperty("codUsuario").GetInt32());
		}
	}

	/// <summary>
	/// Posts written from another member's or specialist's profile are stored as user 1's own,
	/// newest first.
	/// </summary>
	[Fact]
	public void WritesAPostFromAMembersAndASpecialistsProfile()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Perfil(e, 15, false);
			Escenario.Click(Escenario.Boton("bComentario"), e.C<HomeUsuarioAmigo>().OnClick);
			Publicar(e, "Hola Carlos");
			// Waiting for the panel to close keeps the second post from starting before the first
			// is sent.
			e.Hasta(() => !Escenario.O("PanelNuevoComentario").activeSelf);
			Perfil(e, 13, true);
			Escenario.Click(Escenario.Boton("bComentario"), e.C<HomeEspecialistaAmigo>().OnClick);
			Publicar(e, "Hola Bea");
			e.Hasta(() => !Escenario.O("PanelNuevoComentario").activeSelf);
			Assert.Equal(new[] { "Hola Bea", "Hola Carlos" }, Lista(e, "Get_comentarios?codigo=1&codUsuario=1").Take(2).Select(p => p.GetProperty("Comentario").GetString()));
		}
	}

	/// <summary>
	/// An empty post shows the "CampoVacio" pop-up and adds nothing. With the server stopped, a
	/// post shows "ErrorEnviar" and the list stays as it was.
	/// </summary>
	[Fact]
	public void AnEmptyPostIsRefusedAndNothingIsSent()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Escenario.Click(Escenario.Boton("bComentario"), e.C<HomeUsuario>().OnClick);
			Publicar(e, string.Empty);
			Player.RunFrames(2);
			Assert.True(Escenario.O("CampoVacio").activeSelf);
			Assert.True(Escenario.O("PopUp").activeSelf);
			e.Hasta(() => !Escenario.O("PopUp").activeSelf);
			// The server still holds 21 posts, so the empty post was never sent.
			Assert.Equal(21, Lista(e, "Get_comentarios_todos?codUsuario=1").Length);
			Assert.Equal(new[] { 17, 11, 6 }, Codigos(MisPosts));

			// A post that never reaches the server shows the error and adds nothing.
			e.servidor.StopAsync().GetAwaiter().GetResult();
			Escenario.Click(Escenario.Boton("bComentario"), e.C<HomeUsuario>().OnClick);
			Publicar(e, "Sin red");
			e.Hasta(() => Escenario.O("ErrorEnviar").activeSelf);
			Assert.Equal(new[] { 17, 11, 6 }, Codigos(MisPosts));
		}
	}

	/// <summary>
	/// Post 21 starts liked by user 1, so one tap unlikes it. In the other four lists a tap likes a
	/// post and the stored count rises by one.
	/// </summary>
	[Fact]
	public void LikesAndUnlikesInEachPlace()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			// The organisation feed: post 21 is liked; tapping unlikes it.
			Escenario.Click(En(Post(Muro, 21), "MeGusta"));
			// Matching "MeGusta" finds the button whether it is named bMeGusta or bNoMeGusta.
			e.Hasta(() => Cuenta(En(Post(Muro, 21), "MeGusta")) == "0");
			GameObject megusta = En(Post(Muro, 21), "MeGusta");
			// After the unlike the button is named bMeGusta-21 again and shows sprite bihotza01.
			Assert.StartsWith("bMeGusta-21", megusta.name);
			Assert.Equal("bihotza01", megusta.transform.GetChild(1).GetComponent<Image>().overrideSprite.name);
			JsonElement guardado = Guardado(e, "Get_comentarios_privolor?codUsuario=1", 21);
			Assert.Equal(0, guardado.GetProperty("nikMegusta").GetInt32());
			Assert.Equal(0, guardado.GetProperty("MeGustas").GetInt32());

			// All members, my profile, a member's and a specialist's profile: each like adds one.
			Escenario.Click(Escenario.Boton("bTodos"), e.C<HomePrivolor>().OnClick);
			// Each call passes the post, the count expected after the like and the author whose
			// list holds the record. For example, post 19 goes from 0 to "1" and is read from
			// author 4's posts.
			Megusta(e, Todos, 19, "1", 4);
			Megusta(e, MisPosts, 17, "3", 1);
			Megusta(e, Perfil(e, 15, false), 15, "1", 3);
			Megusta(e, Perfil(e, 13, true), 13, "2", 2);
		}
	}

	/// <summary>Likes the post and checks the button, the count and the server's record.</summary>
	private static void Megusta(Escenario e, Transform lista, int codigo, string cuenta, int autor)
	{
		// Tapping "bMeGusta" requires the post to start unliked, or En throws.
		Escenario.Click(En(Post(lista, codigo), "bMeGusta"));
		e.Hasta(() => Cuenta(En(Post(lista, codigo), "MeGusta")) == cuenta);
		GameObject boton = En(Post(lista, codigo), "MeGusta");
		// A liked post's button is renamed to start with bNoMeGusta and shows bihotza02, so the
		// next tap unlikes.
		Assert.StartsWith("bNoMeGusta", boton.name);
		Assert.Equal("bihotza02", boton.transform.GetChild(1).GetComponent<Image>().overrideSprite.name);
		// The record is read from the author's own list; nikMegusta 1 marks that user 1 likes it.
		JsonElement guardado = Guardado(e, "Get_comentarios?codigo=" + autor + "&codUsuario=1", codigo);
		Assert.Equal(1, guardado.GetProperty("nikMegusta").GetInt32());
		Assert.Equal(int.Parse(cuenta), guardado.GetProperty("MeGustas").GetInt32());
	}

	/// <summary>
	/// Replies are shown and hidden on the wall, then written from the wall, my profile, a member's
	/// profile and a specialist's profile. Each reply is checked as the last one stored for its
	/// post.
	/// </summary>
	[Fact]
	public void ShowsHidesAndWritesRepliesInEachPlace()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			GameObject post = Post(Muro, 21);
			Escenario.Click(En(post, "bRespuestasPrivolor"));
			// Post 21 starts with two replies. Hiding them empties Abiertas because the reply list
			// becomes inactive.
			e.Hasta(() => Abiertas(post).Length == 2);
			Assert.Equal(new[] { "¡Igualmente!", "Gracias." }, Abiertas(post));
			Escenario.Click(En(post, "bNoRespuestasPrivolor"));
			Assert.Empty(Abiertas(post));

			// From the wall, my profile, a member's and a specialist's profile.
			Responder(e, post, "Buena semana");
			// The count goes from 2 to 3. The wall keeps the same ten posts in the same order, so
			// a reply does not reorder or re-page it.
			e.Hasta(() => Respuestas(Muro, 21) == "3" && !Escenario.O("PanelNuevaRespuesta").activeSelf);
			Player.RunFrames(30);
			Assert.Equal(new[] { 21, 20, 18, 16, 14, 12, 10, 9, 7, 5 }, Codigos(Muro));
			Escenario.Click(En(Post(Muro, 21), "bRespuestasPrivolor"));
			e.Hasta(() => Abiertas(Post(Muro, 21)).Length == 3);
			// A new reply comes last when the replies are opened again.
			Assert.Equal("Buena semana", Abiertas(Post(Muro, 21))[2]);

			Escenario.Click(Escenario.Boton("bMiPerfil"), e.C<HomeUsuario>().OnClick);
			// Waiting for post 6, the last of my three, means the whole list is built before post
			// 11 is used.
			e.Hasta(() => Respuestas(MisPosts, 6) != null);
			Responder(e, Post(MisPosts, 11), "Por Artxanda");
			e.Hasta(() => Respuestas(MisPosts, 11) == "1" && !Escenario.O("PanelNuevaRespuesta").activeSelf);
			Transform miembro = Perfil(e, 15, false);
			// The reply keeps its & # + = when stored, as the final loop checks.
			Responder(e, Post(miembro, 4), "¡Suerte & 1+1 = #2!");
			e.Hasta(() => Respuestas(miembro, 4) == "1" && !Escenario.O("PanelNuevaRespuesta").activeSelf);
			Transform especialista = Perfil(e, 13, true);
			Responder(e, Post(especialista, 13), "Lo haré");
			e.Hasta(() => Respuestas(especialista, 13) == "3" && !Escenario.O("PanelNuevaRespuesta").activeSelf);

			// Last() works because replies are listed oldest first, as the wall check above shows.
			foreach (var (codigo, texto) in new[] { (21, "Buena semana"), (11, "Por Artxanda"), (4, "¡Suerte & 1+1 = #2!"), (13, "Lo haré") })
				Assert.Equal(texto, Lista(e, "Get_respuestas?codigo=" + codigo + "&codUsuario=1").Last().GetProperty("Respuesta").GetString());
		}
	}

	/// <summary>
	/// An empty reply shows the "CampoVacio" pop-up. Post 11 keeps zero stored replies and a count
	/// of "0".
	/// </summary>
	[Fact]
	public void AnEmptyReplyIsRefusedAndNothingIsSent()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Responder(e, Post(MisPosts, 11), string.Empty);
			Player.RunFrames(2);
			Assert.True(Escenario.O("CampoVacio").activeSelf);
			e.Hasta(() => !Escenario.O("PopUp").activeSelf);
			Assert.Empty(Lista(e, "Get_respuestas?codigo=11&codUsuario=1"));
			Assert.Equal("0", Respuestas(MisPosts, 11));
		}
	}

	/// <summary>
	/// Deleting asks for confirmation in "PopUpTxikia". My post 11 leaves my profile, and my post
	/// 17 leaves the all-members feed, including its replies.
	/// </summary>
	[Fact]
	public void DeletesMyOwnPostInMyProfileAndOnTheWall()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			HomePrivolor muro = e.C<HomePrivolor>();
			Escenario.Click(En(Post(MisPosts, 11), "bEliminarPost"));
			Assert.True(Escenario.O("PopUpTxikia").activeSelf);
			Escenario.Click(Escenario.Boton("bAceptarEliminar"), muro.OnClick);
			e.Hasta(() => MisPosts.childCount == 2);
			Player.RunFrames(100);
			// Deleting 11 leaves 17 and 6. The like on 6 then checks that the rebuilt list still
			// works.
			Assert.Equal(new[] { 17, 6 }, Codigos(MisPosts));
			Assert.False(Escenario.O("PopUpTxikia").activeSelf);
			Megusta(e, MisPosts, 6, "2", 1);

			Escenario.Click(Escenario.Boton("bTodos"), muro.OnClick);
			Escenario.Click(En(Post(Todos, 17), "bEliminarPost"));
			Escenario.Click(Escenario.Boton("bAceptarEliminar"), muro.OnClick);
			// The first page refills to ten after the deletion, so 16 moves up next to 18.
			e.Hasta(() => Post(Todos, 17) == null && Todos.childCount == 10);
			Player.RunFrames(100);
			Assert.Equal(new[] { 21, 20, 19, 18, 16 }, Codigos(Todos).Take(5));
			Megusta(e, Todos, 16, "1", 6);
			Escenario.O("scrollComentariosTodos").transform.GetChild(0).GetComponent<Scrollbar>().value = 0f;
			// 21 posts minus the two deleted gives 19 once the rest is loaded.
			e.Hasta(() => Todos.childCount == 19);
			Assert.Equal(new[] { 6 }, Lista(e, "Get_comentarios?codigo=1&codUsuario=1").Select(p => p.GetProperty("Codigo").GetInt32()));
			Assert.Empty(Lista(e, "Get_respuestas?codigo=17&codUsuario=1"));
		}
	}

	/// <summary>
	/// Post 22 is written and deleted, and the next post gets 23, so a code is not reused after the
	/// newest post is deleted.
	/// </summary>
	[Fact]
	public void APostWrittenAfterTheNewestWasDeletedGetsANewCode()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Escenario.Click(Escenario.Boton("bComentario"), e.C<HomeUsuario>().OnClick);
			Publicar(e, "Primero");
			e.Hasta(() => MisPosts.childCount == 4 && !Escenario.O("PanelNuevoComentario").activeSelf);
			Player.RunFrames(100);
			Escenario.Click(En(Post(MisPosts, 22), "bEliminarPost"));
			Escenario.Click(Escenario.Boton("bAceptarEliminar"), e.C<HomePrivolor>().OnClick);
			e.Hasta(() => MisPosts.childCount == 3);
			Player.RunFrames(100);
			Escenario.Click(Escenario.Boton("bComentario"), e.C<HomeUsuario>().OnClick);
			Publicar(e, "Segundo");
			e.Hasta(() => Codigos(MisPosts).SequenceEqual(new[] { 23, 17, 11, 6 }));
		}
	}

	/// <summary>
	/// User 5 sees a delete button on exactly one wall post, number 7. Deleting it lets post 3 move
	/// onto the first page.
	/// </summary>
	[Fact]
	public void AnAdminDeletesAnOrganisationPost()
	{
		using (var e = new Escenario(5))
		{
			e.Arrancar();
			Assert.Single(Muro.Cast<Transform>(), p => p.GetComponentsInChildren<Button>(true).Any(b => b.name.StartsWith("bEliminarPost")));
			Escenario.Click(En(Post(Muro, 7), "bEliminarPost"));
			Escenario.Click(Escenario.Boton("bAceptarEliminar"), e.C<HomePrivolor>().OnClick);
			e.Hasta(() => Post(Muro, 7) == null);
			Player.RunFrames(100);
			Assert.Equal(new[] { 21, 20, 18, 16, 14, 12, 10, 9, 5, 3 }, Codigos(Muro));
			Escenario.O("scrollComentariosPrivolor").transform.GetChild(0).GetComponent<Scrollbar>().value = 0f;
			// The wall held 12 posts, and one fewer gives 11 once the rest is loaded.
			e.Hasta(() => Muro.childCount == 11);
			Assert.DoesNotContain(7, Lista(e, "Get_comentarios_privolor?codUsuario=5").Select(p => p.GetProperty("Codigo").GetInt32()));
		}
	}

	/// <summary>
	/// Each call names the post, user 1's reply to delete, the confirm handler of that screen, and
	/// the text of the other reply, which must remain.
	/// </summary>
	[Fact]
	public void DeletesMyOwnReplyInEachPlace()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			BorrarRespuesta(e, Muro, 21, 4, e.C<HomePrivolor>().OnClick, "Gracias.");
			BorrarRespuesta(e, MisPosts, 6, 6, e.C<HomeUsuario>().OnClick, "¡Qué vistas!");
			BorrarRespuesta(e, Perfil(e, 15, false), 15, 7, e.C<HomeUsuarioAmigo>().OnClick, "Suena muy bien.");
			BorrarRespuesta(e, Perfil(e, 13, true), 13, 3, e.C<HomeEspecialistaAmigo>().OnClick, "Gran idea.");
		}
	}

	/// <summary>Opens the post's replies, deletes my reply and opens the one left.</summary>
	private static void BorrarRespuesta(Escenario e, Transform lista, int codigo, int respuesta, Action aceptar, string queda)
	{
		// Each post used starts with exactly two replies, which the wait below relies on.
		Escenario.Click(En(Post(lista, codigo), "Respuestas"));
		e.Hasta(() => Abiertas(Post(lista, codigo)).Length == 2);
		// The delete button name carries the reply code between dashes. The trailing dash keeps,
		// for example, reply 4 from matching reply 41.
		Escenario.Click(En(Post(lista, codigo), "bEzabatuRespuesta-" + respuesta + "-"));
		Assert.True(Escenario.O("PopUpTxikia").activeSelf);
		Escenario.Click(Escenario.Boton("bAceptarEliminarRespuesta"), aceptar);
		// Deleting drops the count to "1" and collapses the replies, so Abiertas is empty until
		// they are reopened.
		e.Hasta(() => Respuestas(lista, codigo) == "1");
		Assert.Empty(Abiertas(Post(lista, codigo)));
		Assert.Equal(new[] { queda }, Lista(e, "Get_respuestas?codigo=" + codigo + "&codUsuario=1").Select(r => r.GetProperty("Respuesta").GetString()));
		// The frames let the rebuilt post settle before its reply button is tapped again.
		Player.RunFrames(10);
		Escenario.Click(En(Post(lista, codigo), "Respuestas"));
		e.Hasta(() => Abiertas(Post(lista, codigo)).Length == 1);
		Assert.Equal(queda, Abiertas(Post(lista, codigo))[0]);
	}

	/// <summary>
	/// Two posts with a picture under a subfolder are stored before start-up and get codes 22 (user
	/// 1) and 23 (user 3). The test checks links opening in order and a tapped photo shown large in
	/// "PanelVerFoto".
	/// </summary>
	[Fact]
	public void OpensLinksAndShowsAPhotoLarge()
	{
		using (var e = new Escenario(1))
		{
			// Posts whose picture is stored under a subfolder, in my profile, the feed and a member's profile.
			foreach (int autor in new[] { 1, 3 })
				e.Get("Insert_Comentario?codUsuario=" + autor + "&texto=Atardecer&imagen=proba/mar.jpg&link=&notificado=true&privolor=false");
			e.Arrancar();
			// In my profile the picture is at child 0/0. In the all-members feed the test reads it
			// one level deeper, at 0/1/0.
			Assert.NotNull(Post(MisPosts, 22).transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite);
			Assert.NotNull(Post(Todos, 23).transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().sprite);
			Escenario.Click(En(Post(Muro, 16), "bLink"));
			Escenario.Click(En(Post(MisPosts, 17), "bLink"));
			// Links open in tap order: post 16 first, then post 17.
			Assert.Equal(new[] { "https://example.org/encuesta", "https://example.org/taller" }, Application.OpenedUrls);

			GameObject foto = En(Post(Muro, 10), "bFoto");
			// The photo button's name carries the file name after "bFoto-".
			Assert.Equal("bFoto-encuentro.jpg", foto.name);
			Escenario.Click(foto);
			GameObject panel = Escenario.O("PanelVerFoto");
			// Child 1 of the panel shows the picture and child 2 stays hidden once it has loaded.
			e.Hasta(() => panel.transform.GetChild(1).gameObject.activeSelf);
			Assert.True(panel.activeSelf);
			Assert.False(panel.transform.GetChild(2).gameObject.activeSelf);
			Assert.NotNull(panel.transform.GetChild(1).GetComponent<Image>().sprite);
			// The picture is expected saved under persistentDataPath with this exact file name.
			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "encuentro.jpgproba")));
			// Opening user 3's profile from post 23 also shows its subfolder picture.
			Assert.NotNull(Post(Perfil(e, 23, false), 23).transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite);
		}
	}

	/// <summary>
	/// An author's profile opens from the avatar on a post. A member's panel lists their posts and
	/// has the "bKendu" button, and a specialist's panel replaces it.
	/// </summary>
	[Fact]
	public void OpensAPostAuthorsProfileFromTheWall()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Transform miembro = Perfil(e, 15, false);
			GameObject panel = Escenario.O("PanelUsuarioAmigo");
			e.Hasta(() => !Escenario.O("PanelCargando").activeSelf);
			Assert.True(panel.activeSelf);
			Assert.Contains("Carlos", Escenario.Textos(panel));
			// The member panel has a "bKendu" button at child path 0/0/3/0.
			Assert.Equal("bKendu", panel.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(0).name);
			Assert.Equal(new[] { 15, 4 }, Codigos(miembro));
			Assert.Equal("Nueva canción terminada.", Texto(Post(miembro, 15)));

			Transform especialista = Perfil(e, 13, true);
			e.Hasta(() => !Escenario.O("PanelCargando").activeSelf);
			Assert.True(Escenario.O("PanelEspecialistaAmigo").activeSelf);
			// Opening the specialist's profile hides the member panel.
			Assert.False(panel.activeSelf);
			Assert.Contains("Bea", Escenario.Textos(Escenario.O("PanelEspecialistaAmigo")));
			Assert.Equal(new[] { 13, 2 }, Codigos(especialista));
		}
	}
}
