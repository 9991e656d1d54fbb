/*
 * Drives the main scene through UI clicks against the server replacement to check consultations
 * between clients and specialists: finding specialists, unread marks, paging of messages and rows,
 * one token per client message, the token purchase, blocking, the specialist's service and billing
 * form, and the consultation topics. Each test builds an Escenario for one member code and runs
 * Arrancar so the start-up loads finish. It then clicks and waits with Hasta until the scene or
 * the server reaches a state, and reads server state back through Get routes or the almacen
 * tables. The helpers reach the UI by fixed child-index paths and button-name prefixes, so they
 * depend on the scene's hierarchy. Most tests end with SinErrores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Servicio;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>Consultations with specialists, tokens and purchases, the specialist's service data and topics.</summary>
public class ConsultasTests
{
	/// <summary>A controller of the current scene's "CargaDatosPrincipal".</summary>
	private static T C<T>() { return GameObject.Find("CargaDatosPrincipal").GetComponent<T>(); }
	/// <summary>
	/// Every call looks the controller up again, so after Escena.Cargar reloads the scene it
	/// returns the new member's instance.
	/// </summary>
	private static Consultas Consultas() { return C<Consultas>(); }
	/// <summary>
	/// After opening, the tests expect this panel to be renamed
	/// "Consulta-&lt;consultation&gt;-&lt;specialist&gt;".
	/// </summary>
	private static GameObject Panel() { return Escenario.O("PanelConsulta"); }

	/// <summary>A click on a scene button wired to the handler.</summary>
	private static void Pulsar(string nombre, Action handler) { Escenario.Click(Escenario.Boton(nombre), handler); }

	/// <summary>Clicks a row or button the scripts built and waits for the consultation to be shown.</summary>
	private static void Abrir(Escenario e, GameObject fila)
	{
		// Fails with an assertion rather than a null reference when the scripts never built the
		// row.
		Assert.NotNull(fila);
		Escenario.Click(fila);
		// Opening counts as done only when the panel is active and the loading overlay is hidden.
		// Waiting on the panel alone could read the bubbles before the messages arrive.
		e.Hasta(() => Panel().activeSelf && !Escenario.O("PanelCargando").activeSelf);
	}

	/// <summary>The texts of the bubbles of the open consultation, top to bottom.</summary>
	private static string[] Burbujas()
	{
		// Children named "PrefabSiguiente..." are skipped because the "more messages" row sits
		// among the bubbles. Each bubble yields its first non-empty Text, inactive ones included,
		// or null if every text is empty. The order is the container's child order.
		return Consultas().ContainerMensajes.transform.Cast<Transform>().Where(t => !t.name.StartsWith("PrefabSiguiente"))
			.Select(t => t.GetComponentsInChildren<Text>(true).Select(x => x.text).FirstOrDefault(x => x != string.Empty)).ToArray();
	}

	/// <summary>
	/// Fixed child path to the token counter, whose text the tests expect as "(" plus the balance,
	/// e.g. "(3" for 3 tokens.
	/// </summary>
	private static string TokensEnPantalla() { return Panel().transform.GetChild(2).GetChild(1).GetChild(1).GetChild(3).GetComponent<Text>().text; }

	/// <summary>Opens the consultation with a specialist from the client's list and types a message.</summary>
	private static void Escribir(Escenario e, string especialista, string texto)
	{
		// The specialist buttons are built asynchronously by the start, so the helper waits for
		// "bEspecialista-<code>" before clicking it.
		e.Hasta(() => Escenario.Boton(Consultas().ContainerListaEsp, "bEspecialista-" + especialista) != null);
		Abrir(e, Escenario.Boton(Consultas().ContainerListaEsp, "bEspecialista-" + especialista));
		// The text is only typed here. Callers press bEnviar themselves, and an empty text is used
		// just to open the panel.
		Consultas().mezuBerria.text = texto;
	}

	/// <summary>Signs the member in again once their balance is the tokens given.</summary>
	private static void ConTokens(Escenario e, int miembro, int tokens)
	{
		// Sets the balance on the server. The running scene keeps its old value until the next
		// sign-in.
		e.Get("Update_tokens?codUsuario=" + miembro + "&tokens=" + tokens);
		// Signs in again with a fresh temporary data directory so the new balance is read. Callers
		// must still run Arrancar.
		Escena.Cargar(e.direccion, miembro, System.IO.Directory.CreateTempSubdirectory().FullName);
	}

	/// <summary>
	/// A row counts as unread when child 1 of its child 0, the dot, is active.
	/// </summary>
	private static bool Punto(GameObject fila) { return fila.transform.GetChild(0).GetChild(1).gameObject.activeSelf; }

	/// <summary>The purchase log lines stored for the member.</summary>
	private static string Log(Escenario e, int miembro)
	{
		// Joins the estado field of the member's purchase log rows with newlines, so checks can
		// look for substrings with Contains.
		return string.Join("\n", e.almacen.Tabla<RutasConsultas.LogCompra>("logsCompras").Where(l => l.codUsuario == miembro).Select(l => l.estado));
	}

	private static List<RutasChats.Denuncia> Denuncias(Escenario e, int miembro)
	{
		// Only reports filed by this member are returned, so a test can count its own reports.
		return e.almacen.Tabla<RutasChats.Denuncia>("denunciasConsulta").Where(d => d.codUsuario == miembro).ToList();
	}

	private static void SinErrores()
	{
		// Stack-frame prefixes of the consultation-related controllers. Exceptions thrown only
		// from other classes do not fail these tests.
		string[] clases = { "at Consultas.", "at MyIAPManager.", "at ComprasCallback.", "at DatosServicioOnline.", "at Afinidades.", "at FiltroEspecialistasConsultas." };
		// A log line fails the test only if it both starts with "Exception" and contains one of
		// these prefixes.
		Assert.DoesNotContain(Player.Log, l => l.StartsWith("Exception") && clases.Any(l.Contains));
	}

	[Fact]
	public void ClientSeesTheOnlineSpecialistsAndFindsOneByName()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			GameObject lista = Consultas().ContainerListaEsp;
			// The client's list shows a single online specialist, and the next check requires that
			// specialist's avatar sprite to have loaded.
			Assert.Equal(new[] { "Irene" }, Escenario.Textos(lista));
			Assert.NotNull(Escenario.Boton(lista, "bEspecialista-7").transform.GetChild(0).GetComponent<Image>().sprite);

			InputField buscar = Consultas().PanelConsultasUsu.transform.GetChild(3).GetChild(0).GetChild(2).GetComponent<InputField>();
			// A search with no match must first empty the list. This proves the later search
			// rebuilds the list instead of appending to the old rows.
			buscar.text = "oscar";
			Pulsar("bBuscar", Consultas().OnClick);
			e.Hasta(() => lista.transform.childCount == 0);
			buscar.text = "ire";
			Pulsar("bBuscar", Consultas().OnClick);
			// Search results are named "bConsulta-<code>", unlike the "bEspecialista-" buttons the
			// start builds.
			e.Hasta(() => Escenario.Boton(lista, "bConsulta-7") != null);
			Assert.Equal(new[] { "Irene" }, Escenario.Textos(lista));

			Abrir(e, Escenario.Boton(lista, "bConsulta-7"));
			Assert.Equal("Irene", Panel().transform.GetChild(1).GetChild(1).GetComponent<Text>().text);
			Assert.Equal("24 h", Panel().transform.GetChild(4).GetChild(0).GetComponent<Text>().text);
			Assert.Empty(Burbujas());
			// No consultation exists yet between member 1 and specialist 7, so the panel name has
			// "null" where the consultation code goes (compare "Consulta-2-7" when one exists).
			Assert.Equal("Consulta-null-7", Panel().name);
			SinErrores();
		}
	}

	[Fact]
	public void ListsShowUnreadMarksAndOpeningARowMarksItRead()
	{
		using (var e = new Escenario(9))
		{
			e.Arrancar();
			Pulsar("bConsultas", Consultas().OnClick);
			GameObject lista = Consultas().ContainerListaConsultas;
			e.Hasta(() => Escenario.Boton(lista, "bConsulta-7") != null);
			GameObject fila = Escenario.Boton(lista, "bConsulta-7");
			Assert.Equal("Irene", fila.transform.GetChild(0).GetChild(0).GetComponent<Text>().text);
			// Member 9's consultation with specialist 7 starts unread.
			Assert.True(Punto(fila));

			Abrir(e, fila);
			Assert.Equal(new[] { "Buenas tardes, quería consultar algo.", "Hola Laura, cuéntame." }, Burbujas());
			// Opening the consultation marks it read on the server. The list reply carries its
			// data as an escaped JSON string, hence the escaped quotes.
			Assert.Contains("\\\"leido\\\":true", e.Get("Get_Lista_Consultas?codUsuario=9"));
			Pulsar("bConsultas", Consultas().OnClick);
			e.Hasta(() => Escenario.Boton(lista, "bConsulta-7") != null);
			// Reloading the list shows the row without the dot, so the read flag comes back from
			// the server and not from local state.
			Assert.False(Punto(Escenario.Boton(lista, "bConsulta-7")));
			SinErrores();
		}
	}

	[Fact]
	public void SpecialistOpensAConsultationThirtyMessagesAtATime()
	{
		using (var e = new Escenario(7))
		{
			// Adds 32 messages M1..M32 from member 8 to consultation 1 before the start, on top of
			// 3 seeded ones, so the history spans more than one page.
			for (int i = 1; i <= 32; i++) e.Get("Insert_Mensaje_Consulta?codConsulta=1&codUsuario=8&codAmigo=7&mensaje=M" + i);
			e.Arrancar();
			GameObject lista = Consultas().ContainerLista;
			e.Hasta(() => Escenario.Boton(lista, "bConsulta-8") != null && Escenario.Boton(lista, "bConsulta-9") != null);
			Assert.True(Punto(Escenario.Boton(lista, "bConsulta-8")));
			Assert.False(Punto(Escenario.Boton(lista, "bConsulta-9")));

			Abrir(e, Escenario.Boton(lista, "bConsulta-8"));
			Assert.Equal("Jon", Panel().transform.GetChild(1).GetChild(1).GetComponent<Text>().text);
			Assert.Equal("24 h", Panel().transform.GetChild(4).GetChild(0).GetComponent<Text>().text);
			string[] burbujas = Burbujas();
			// The first page holds the newest 30 of the 35 messages, oldest first: M3 up to M32.
			Assert.Equal(30, burbujas.Length);
			Assert.Equal("M3", burbujas[0]);
			Assert.Equal("M32", burbujas[29]);

			// The "more messages" button is named with the consultation code (1) and the other
			// member (8).
			Escenario.Click(Escenario.Boton(Consultas().ContainerMensajes, "bSiguienteMensajesConsulta-1-8"));
			// 35 = 30 shown + 5 older (the 3 seeded messages plus M1 and M2). The loading overlay
			// must also be gone before the bubbles are read.
			e.Hasta(() => Burbujas().Length == 35 && !Escenario.O("PanelCargando").activeSelf);
			// The older page is inserted above the current bubbles, keeping chronological order
			// from top to bottom.
			Assert.Equal(new[] { "Hola, ¿tienes hueco esta semana?", "Sí, el jueves por la tarde.", "Perfecto, gracias.", "M1", "M2", "M3" }, Burbujas().Take(6));
			SinErrores();
		}
	}

	[Fact]
	public void SpecialistScrollsToTheEndForMoreConsultations()
	{
		using (var e = new Escenario(7))
		{
			// Adds 11 consultation rows for specialist 7, so the list needs a second page.
			foreach (int cliente in new[] { 1, 3, 10, 11, 13, 14, 15, 16, 17, 18, 19 }) e.Get("Insert_Lista_Consulta?codUsuario=" + cliente + "&codAmigo=7");
			e.Arrancar();
			GameObject lista = Consultas().ContainerLista;
			Scrollbar barra = Consultas().PanelConsultasEsp.transform.GetChild(0).GetChild(0).GetComponent<Scrollbar>();
			Pulsar("bConsultas", C<HomeUsuario>().OnClick);
			// The first page holds 10 rows, and specialist 8's row is not among them.
			e.Hasta(() => lista.transform.childCount == 10 && !Escenario.O("PanelCargando").activeSelf);
			Assert.Null(Escenario.Boton(lista, "bConsulta-8-"));
			// A vertical scrollbar value of 0 means the bottom, which triggers loading the next
			// page.
			barra.value = 0;
			// The second page adds 3 rows, making 13, including specialist 8's row.
			e.Hasta(() => lista.transform.childCount == 13 && Escenario.Boton(lista, "bConsulta-8-") != null);
			// Extra frames at the bottom must not load the same page again, so the count stays at
			// 13.
			Player.RunFrames(5);
			Assert.Equal(13, lista.transform.childCount);
			SinErrores();
		}
	}

	[Fact]
	public void ClientOpensTheConsultationFromTheSpecialistsProfile()
	{
		using (var e = new Escenario(9))
		{
			// One token is enough for this test. It must be set before Arrancar because ConTokens
			// reloads the scene.
			ConTokens(e, 9, 1);
			e.Arrancar();
			// Member rows are named "bUsuario-<code>-..."; the trailing dash keeps code 7 from
			// matching codes such as 70.
			e.Hasta(() => Escenario.Boton(Escenario.O("ContainerUsuarios"), "bUsuario-7-") != null);
			Escenario.Click(Escenario.Boton(Escenario.O("ContainerUsuarios"), "bUsuario-7-"));
			e.Hasta(() => Escenario.O("PanelEspecialistaAmigo").activeSelf && !Escenario.O("PanelCargando").activeSelf);
			Pulsar("bConsultaPerfilEsp", C<HomeEspecialistaAmigo>().OnClick);
			e.Hasta(() => Panel().activeSelf && !Escenario.O("PanelCargando").activeSelf);
			// Opened from the profile, the panel carries the existing consultation code 2 with
			// specialist 7.
			Assert.Equal("Consulta-2-7", Panel().name);
			Assert.Equal("Irene", Panel().transform.GetChild(1).GetChild(1).GetComponent<Text>().text);
			Assert.Equal(new[] { "Buenas tardes, quería consultar algo.", "Hola Laura, cuéntame." }, Burbujas());
			Assert.Contains("\\\"leido\\\":true", e.Get("Get_Lista_Consultas?codUsuario=9"));
			SinErrores();
		}
	}

	[Fact]
	public void ClientPaysATokenForEachMessage()
	{
		using (var e = new Escenario(8))
		{
			// Member 8 starts with 3 tokens; the counter should read "(3" before anything is sent.
			ConTokens(e, 8, 3);
			e.Arrancar();
			Escribir(e, "7", "Nos vemos el jueves");
			Assert.Equal("(3", TokensEnPantalla());
			Pulsar("bEnviar", Consultas().OnClick);
			// Waits until the server has stored the message before checking the local view.
			e.Hasta(() => e.Get("Get_Consulta?codConsulta=1").Contains("Nos vemos el jueves"));
			Assert.Contains("Nos vemos el jueves", Burbujas());
			// The counter drops to "(2" locally, and the next wait checks that the server balance
			// dropped too.
			Assert.Equal("(2", TokensEnPantalla());
			e.Hasta(() => e.Get("IniciarSesion?codigo=8").Contains("\"tokens\":2"));
			// A successful send clears the message input.
			Assert.Equal(string.Empty, Consultas().mezuBerria.text);

			// A text and a link, each with query characters.
			Consultas().mezuBerria.text = "La ficha & el plan";
			// The link contains "?", "&" and "#", which would split or cut a query string if sent
			// unencoded.
			Consultas().linkBerria.text = "www.example.org/ficha?dia=jueves&hora=5#plan";
			Pulsar("bEnviar", Consultas().OnClick);
			// Waits for a new last row from member 8 whose text differs from the first message
			// sent.
			e.Hasta(() => e.almacen.Tabla<RutasChats.Mensaje>("mensajesConsulta").Last().codUsuario == 8 && e.almacen.Tabla<RutasChats.Mensaje>("mensajesConsulta").Last().mensaje != "Nos vemos el jueves");
			RutasChats.Mensaje enviado = e.almacen.Tabla<RutasChats.Mensaje>("mensajesConsulta").Last();
			// Text and link must arrive exactly as typed, so the send preserves "&", "?" and "#".
			Assert.Equal(("La ficha & el plan", "www.example.org/ficha?dia=jueves&hora=5#plan"), (enviado.mensaje, enviado.link));
			Assert.Equal(string.Empty, Consultas().linkBerria.text);
			SinErrores();
		}
	}

	[Fact]
	public void ClientWithoutTokensGetsThePopupAndSendsNothing()
	{
		using (var e = new Escenario(9))
		{
			// Member 9 has no tokens at start, as the final balance check of 0 confirms.
			e.Arrancar();
			Escribir(e, "7", "¿Sigues ahí?");
			Pulsar("bEnviar", Consultas().OnClick);
			Transform pagina = Consultas().PanelConsultasUsu.transform.parent;
			// The token popup is created under the page holding the client panel and found by its
			// name.
			Assert.NotNull(pagina.Find("PopUpTokens"));
			// Gives any request 20 frames to go out, so the absence of the message on the server
			// is meaningful.
			Player.RunFrames(20);
			Assert.DoesNotContain("Sigues", e.Get("Get_Consulta?codConsulta=2"));
			Assert.DoesNotContain("¿Sigues ahí?", Burbujas());

			Pulsar("bCancelarTokens", C<MyIAPManager>().OnClickCerrar);
			// One frame is needed because Unity destroys objects only at the end of the frame.
			Player.Frame();
			Assert.Null(pagina.Find("PopUpTokens"));
			Assert.Contains("\"tokens\":0", e.Get("IniciarSesion?codigo=9"));
			SinErrores();
		}
	}

	[Fact]
	public void SpecialistWritesFreeAndTheRefreshedRowOpensTheConsultation()
	{
		using (var e = new Escenario(7))
		{
			e.Arrancar();
			GameObject lista = Consultas().ContainerLista;
			e.Hasta(() => Escenario.Boton(lista, "bConsulta-9") != null);
			Abrir(e, Escenario.Boton(lista, "bConsulta-9"));
			Consultas().mezuBerria.text = "Te escucho";
			Pulsar("bEnviar", Consultas().OnClick);
			// Sending rebuilds the specialist's list, so the helper waits for the row to exist
			// again before using it.
			e.Hasta(() => Escenario.Boton(lista, "bConsulta-9") != null);
			Assert.Contains("Te escucho", e.Get("Get_Consulta?codConsulta=2"));
			// The specialist's balance stays 0, so sending cost them nothing.
			Assert.Contains("\"tokens\":0", e.Get("IniciarSesion?codigo=7"));

			// Clicking the rebuilt row opens the consultation again, and the sent text is the last
			// bubble.
			Abrir(e, Escenario.Boton(lista, "bConsulta-9"));
			Assert.Equal("Te escucho", Burbujas().Last());
			SinErrores();
		}
	}

	[Fact]
	public void UnpaidPurchaseKeepsTheBalanceAndACompletedOneSendsThePendingMessage()
	{
		using (var e = new Escenario(9))
		{
			e.Arrancar();
			MyIAPManager iap = C<MyIAPManager>();
			// Checks the localized store price of the 3-token product.
			Assert.Equal("2,99 EUR", iap.localPrice3.text);
			Escribir(e, "7", "¿Sigues ahí?");
			// The send fails for lack of tokens and leaves the popup open, with the message still
			// pending.
			Pulsar("bEnviar", Consultas().OnClick);
			Transform pagina = Consultas().PanelConsultasUsu.transform.parent;

			// A purchase that fails with a declined payment must leave the balance at 0 and the
			// popup open, and log the reason.
			UnityPurchasing.Purchase("3tokens", iap.Failed);
			// The purchase creates a "temporalCallback" object carrying ComprasCallback.
			Assert.NotNull(GameObject.Find("temporalCallback").GetComponent<ComprasCallback>());
			Assert.Contains("Failed Purchase", iap.IAP.text);
			e.Hasta(() => Log(e, 9).Contains("ERROR-Failed-ERROR: PaymentDeclined"));
			Assert.Equal(0, e.user.tokens);
			Assert.NotNull(pagina.Find("PopUpTokens"));

			// Completing the same product is reported as Complete, and the pending message is then
			// sent by itself.
			Assert.Equal(PurchaseProcessingResult.Complete, UnityPurchasing.CompletePurchase("3tokens"));
			e.Hasta(() => e.Get("Get_Consulta?codConsulta=2").Contains("Sigues"));
			Player.Frame();
			Assert.Null(pagina.Find("PopUpTokens"));
			// "(2" is the 3 tokens bought minus 1 for the pending message.
			Assert.Equal("(2", TokensEnPantalla());
			Assert.Contains("¿Sigues ahí?", Burbujas());
			e.Hasta(() => e.Get("IniciarSesion?codigo=9").Contains("\"tokens\":2"));
			// The purchase log records both the failure and the completed callback for member 9.
			Assert.Contains("PROCESS-Callback-3-OK", Log(e, 9));
			SinErrores();
		}
	}

	[Fact]
	public void BlockWithAReportThenUnblock()
	{
		using (var e = new Escenario(8))
		{
			e.Arrancar();
			// An empty text opens the consultation with specialist 7 just to reach its panel.
			Escribir(e, "7", string.Empty);
			Consultas c = Consultas();
			// The block button sits at a fixed path and is named with the specialist's code.
			GameObject boton = Panel().transform.GetChild(1).GetChild(2).gameObject;
			Assert.Equal("bBloquear-7", boton.name);
			Escenario.Click(boton, c.OnClick);
			Assert.True(c.PopUpBloquear.activeSelf);
			// The reason includes "&" and must be stored unchanged.
			c.Denuncia.text = "Me insulta & amenaza";
			Pulsar("bAceptarBloquear", c.OnClick);
			e.Hasta(() => c.PanelBloqueado.activeSelf);
			// After blocking, the same button is renamed to unblock. A second click on it
			// therefore opens the unblock popup.
			Assert.Equal("bDesbloquear-7", boton.name);
			Assert.False(c.PopUpBloquear.activeSelf);
			Assert.Contains("True", e.Get("Comprobar_Usuario_consulta?codUsuario=8&codAmigo=7"));
			RutasChats.Denuncia denuncia = Assert.Single(Denuncias(e, 8));
			Assert.Equal("Me insulta & amenaza", denuncia.motivo);
			// The report is stored with tipo "1".
			Assert.Equal("1", denuncia.tipo);

			Escenario.Click(boton, c.OnClick);
			Assert.True(c.PopUpDesBloquear.activeSelf);
			Pulsar("bAceptarDesBloquear", c.OnClick);
			e.Hasta(() => !c.PanelBloqueado.activeSelf);
			Assert.Equal("bBloquear-7", boton.name);
			Assert.Contains("False", e.Get("Comprobar_Usuario_consulta?codUsuario=8&codAmigo=7"));
			SinErrores();
		}
	}

	[Fact]
	public void BlockWithoutReportStopsSendingBothWays()
	{
		using (var e = new Escenario(8))
		{
			// With 3 tokens, a later send that stores nothing cannot be explained by the balance.
			ConTokens(e, 8, 3);
			e.Arrancar();
			Escribir(e, "7", "Hola de nuevo");
			Consultas c = Consultas();
			Escenario.Click(Panel().transform.GetChild(1).GetChild(2).gameObject, c.OnClick);
			// Turning on the second toggle lets the block go through without a report, as the
			// empty report list then shows.
			c.Toggles.transform.GetChild(1).GetComponent<Toggle>().isOn = true;
			Pulsar("bAceptarBloquear", c.OnClick);
			e.Hasta(() => c.PanelBloqueado.activeSelf);
			Assert.Empty(Denuncias(e, 8));

			Pulsar("bEnviar", c.OnClick);
			Player.RunFrames(30);
			// After blocking, a send from the blocking member does not reach the consultation.
			Assert.DoesNotContain("Hola de nuevo", e.Get("Get_Consulta?codConsulta=1"));
			SinErrores();
		}
	}

	/// <summary>The form of the specialist's service and billing data.</summary>
	private static Transform Formulario(Escenario e)
	{
		// Long fixed child path from the settings panel to the service and billing form. Child 0
		// holds the switch and child 1 holds the fields.
		return C<DatosServicioOnline>().PanelConfiguracionEsp.transform.GetChild(3).GetChild(0).GetChild(0).GetChild(3).GetChild(1).GetChild(1).GetChild(0);
	}

	/// <summary>
	/// The i-th field under the form's body; the tests use indexes 0, 2, 4, 7, 8 and 10.
	/// </summary>
	private static InputField Campo(Escenario e, int i) { return Formulario(e).GetChild(1).GetChild(i).GetComponent<InputField>(); }

	/// <summary>Opens the settings, which load the specialist's service data, and waits for it.</summary>
	private static void CargarDatosServicio(Escenario e)
	{
		Pulsar("bAjustes", C<HomeUsuario>().OnClick);
		// The data counts as loaded once field 0 has text, so the member's stored data must fill
		// that field.
		e.Hasta(() => Campo(e, 0).text != string.Empty);
	}

	[Fact]
	public void SpecialistSwitchesTheServiceOnAcceptsTheConditionsAndSaves()
	{
		using (var e = new Escenario(12))
		{
			e.Arrancar();
			DatosServicioOnline d = C<DatosServicioOnline>();
			CargarDatosServicio(e);
			Transform interruptor = Formulario(e).GetChild(0).GetChild(1);
			Transform condiciones = Formulario(e).GetChild(1).GetChild(11).GetChild(1).GetChild(1);
			Assert.Equal("bTogleServicioOnline", interruptor.name);
			Assert.Equal("Calle Nueva 12", Campo(e, 4).text);
			// With the service off, the form's body is hidden.
			Assert.False(Formulario(e).GetChild(1).gameObject.activeSelf);

			// The click flips the switch's name to the "bNo..." form and shows the body.
			Escenario.Click(interruptor.gameObject, d.OnClick);
			Assert.Equal("bNoTogleServicioOnline", interruptor.name);
			Assert.True(Formulario(e).GetChild(1).gameObject.activeSelf);
			Campo(e, 2).text = "Ruiz";
			Campo(e, 4).text = "Calle Nueva 12 #3";
			Campo(e, 7).text = "+34 600 111 222";
			Campo(e, 8).text = "oscar+citas@example.org";
			// The first save is refused with CampoVacio; the next step fills field 10, which lets
			// the same save pass that check.
			Pulsar("bGuardar", d.OnClick);
			Assert.True(d.CampoVacio.gameObject.activeSelf);
			Campo(e, 10).text = "6 h";
			Pulsar("bGuardar", d.OnClick);
			// Even with every field filled, a save without accepted conditions shows
			// NoAceptaCondiciones.
			Assert.True(d.NoAceptaCondiciones.gameObject.activeSelf);
			Player.RunFrames(10);
			// After both refused saves the server still has the service off.
			Assert.Contains("\\\"servicioOnline\\\":false", e.Get("GetDatosFacturacion?codUsuario=12"));

			Escenario.Click(condiciones.gameObject, d.OnClick);
			Assert.Equal("bNoTogleCondicionesCobro", condiciones.name);
			Pulsar("bGuardar", d.OnClick);
			// Accepting the conditions lets the save through, and the stored data then carries
			// every edited field, including "#", "+" and "@".
			e.Hasta(() => d.DatosCorrecto.gameObject.activeSelf);
			string guardado = e.Get("GetDatosFacturacion?codUsuario=12");
			Assert.Contains("\\\"servicioOnline\\\":true,\\\"aceptaCondiciones\\\":true", guardado);
			Assert.Contains("\\\"apellido2\\\":\\\"Ruiz\\\"", guardado);
			Assert.Contains("\\\"domicilio\\\":\\\"Calle Nueva 12 #3\\\"", guardado);
			Assert.Contains("\\\"telefono\\\":\\\"+34 600 111 222\\\",\\\"email\\\":\\\"oscar+citas@example.org\\\"", guardado);
			// Once saved as on, member 12 appears in the specialists list.
			Assert.Contains("Óscar", e.Get("GetEspecialistas"));

			// Signing in again with a fresh data directory proves the form is filled from the
			// server and not from local state.
			Escena.Cargar(e.direccion, 12, System.IO.Directory.CreateTempSubdirectory().FullName);
			e.Arrancar();
			CargarDatosServicio(e);
			Assert.Equal("bNoTogleServicioOnline", Formulario(e).GetChild(0).GetChild(1).name);
			Assert.Equal("bNoTogleCondicionesCobro", Formulario(e).GetChild(1).GetChild(11).GetChild(1).GetChild(1).name);
			Assert.Equal("6 h", Campo(e, 10).text);
			Assert.Equal("+34 600 111 222", Campo(e, 7).text);
			SinErrores();
		}
	}

	[Fact]
	public void SpecialistSwitchesTheServiceOffAfterSavingItOn()
	{
		using (var e = new Escenario(12))
		{
			e.Arrancar();
			DatosServicioOnline d = C<DatosServicioOnline>();
			CargarDatosServicio(e);
			GameObject interruptor = Formulario(e).GetChild(0).GetChild(1).gameObject;
			Escenario.Click(interruptor, d.OnClick);
			Campo(e, 2).text = "Ruiz";
			Campo(e, 10).text = "6 h";
			Escenario.Click(Formulario(e).GetChild(1).GetChild(11).GetChild(1).GetChild(1).gameObject, d.OnClick);
			Pulsar("bGuardar", d.OnClick);
			e.Hasta(() => d.DatosCorrecto.gameObject.activeSelf);
			// Waits for the success mark to hide again, so the next wait sees a new show and not
			// the old one.
			e.Hasta(() => !d.DatosCorrecto.gameObject.activeSelf);

			// Switching off needs no conditions or fields, and the member then leaves the
			// specialists list.
			Escenario.Click(interruptor, d.OnClick);
			Pulsar("bGuardar", d.OnClick);
			e.Hasta(() => d.DatosCorrecto.gameObject.activeSelf);
			Assert.Contains("\\\"servicioOnline\\\":false", e.Get("GetDatosFacturacion?codUsuario=12"));
			Assert.DoesNotContain("Óscar", e.Get("GetEspecialistas"));

			// A save that gets no answer shows no success.
			e.Hasta(() => !d.DatosCorrecto.gameObject.activeSelf);
			// The server is stopped, so the next save gets no answer.
			e.servidor.StopAsync().GetAwaiter().GetResult();
			Escenario.Click(interruptor, d.OnClick);
			Pulsar("bGuardar", d.OnClick);
			Player.RunFrames(30);
			Assert.False(d.DatosCorrecto.gameObject.activeSelf);
			SinErrores();
		}
	}

	[Fact]
	public void SpecialistChangesTheConsultationTopics()
	{
		using (var e = new Escenario(7))
		{
			e.Arrancar();
			CargarDatosServicio(e);
			Afinidades a = C<Afinidades>();
			// Fixed child path to the topic list in the settings panel.
			GameObject temas = a.PanelConfiguracionEsp.transform.GetChild(3).GetChild(0).GetChild(0).GetChild(4).GetChild(2).GetChild(1).gameObject;
			e.Hasta(() => Escenario.Boton(temas, "bDesSelectAfinidadConsultas-4") != null);
			// Five topics are listed. Selected ones carry "bDesSelect..." buttons, unselected ones
			// "bSelect...".
			Assert.Equal(5, temas.transform.childCount);
			// Child 4 of a topic button is the mark that shows it is selected.
			Assert.True(Escenario.Boton(temas, "bDesSelectAfinidadConsultas-1").transform.GetChild(4).gameObject.activeSelf);

			// Topic 3 is selected and topic 1 is deselected before saving.
			Escenario.Click(Escenario.Boton(temas, "bSelectAfinidadConsultas-3"));
			Escenario.Click(Escenario.Boton(temas, "bDesSelectAfinidadConsultas-1"));
			Pulsar("bGuardarConsultas", a.OnClick);
			e.Hasta(() => a.DatosCorrecto.gameObject.activeSelf);
			string guardados = e.Get("Get_afinidades_consultas_especialistas?codUsuario=7&idioma=1");
			Assert.Contains("Senderismo", guardados);
			Assert.Contains("Yoga", guardados);
			Assert.DoesNotContain("Meditaci", guardados);

			// After the save, the list is rebuilt from the server: topic 3 is selected, and topic
			// 1 is back to unselected without its mark.
			e.Hasta(() => !a.DatosCorrecto.gameObject.activeSelf && Escenario.Boton(temas, "bDesSelectAfinidadConsultas-3") != null);
			Assert.True(Escenario.Boton(temas, "bSelectAfinidadConsultas-1").activeSelf);
			Assert.False(Escenario.Boton(temas, "bSelectAfinidadConsultas-1").transform.GetChild(4).gameObject.activeSelf);
			SinErrores();
		}
	}

	[Fact]
	public void TopicsAreNotSavedOnceTheServiceIsSwitchedOff()
	{
		using (var e = new Escenario(7))
		{
			e.Arrancar();
			CargarDatosServicio(e);
			Afinidades a = C<Afinidades>();
			GameObject temas = a.PanelConfiguracionEsp.transform.GetChild(3).GetChild(0).GetChild(0).GetChild(4).GetChild(2).GetChild(1).gameObject;
			e.Hasta(() => Escenario.Boton(temas, "bDesSelectAfinidadConsultas-4") != null);
			// The service is switched off without saving, and the topic save is then refused with
			// ErrorCondiciones.
			Escenario.Click(Formulario(e).GetChild(0).GetChild(1).gameObject, C<DatosServicioOnline>().OnClick);
			Escenario.Click(Escenario.Boton(temas, "bSelectAfinidadConsultas-3"));
			Pulsar("bGuardarConsultas", a.OnClick);
			Assert.True(a.ErrorCondiciones.gameObject.activeSelf);
			// Once the error hides, topic 3 shows as unselected again, so the local choice is
			// undone.
			e.Hasta(() => !a.ErrorCondiciones.gameObject.activeSelf && Escenario.Boton(temas, "bSelectAfinidadConsultas-3") != null);
			// The server keeps the earlier topics: topic 3 was not added and the existing ones
			// remain.
			Assert.DoesNotContain("Senderismo", e.Get("Get_afinidades_consultas_especialistas?codUsuario=7&idioma=1"));
			Assert.Contains("Yoga", e.Get("Get_afinidades_consultas_especialistas?codUsuario=7&idioma=1"));
			SinErrores();
		}
	}
}
