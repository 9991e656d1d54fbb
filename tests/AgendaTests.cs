/*
 * Drives the app's agenda panel through the Escenario scene harness against the service, and
 * checks what the calendar shows against what the service stores. The static properties find the
 * agenda's parts by child position under PanelAgenda: calendar, event form, detail, filter, and a
 * button bar at child 4. Insertar, DelServicio and Evento call the service directly to seed events
 * and read them back. AbrirDesde, Nuevo, Pueblo, Crear, Editar and Guardar drive the interface.
 * Every test builds its own Escenario(1), calls Arrancar, and waits with Hasta for each
 * asynchronous load before it asserts.
 */
using System;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The agenda: the month's events, an event's detail, creating, editing and deleting events, the filter.</summary>
public class AgendaTests
{
	/// <summary>
	/// The scene is looked up again on every read, so these properties stay valid after panels are
	/// shown or hidden, but they depend on the order of the children.
	/// </summary>
	private static Transform Agenda { get { return Escenario.O("PanelAgenda").transform; } }
	/// <summary>
	/// The calendar component sits four levels down under the agenda's child 0; any added wrapper
	/// in the scene shifts this path.
	/// </summary>
	private static CalendarController Calendario { get { return Agenda.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<CalendarController>(); } }
	private static Eventos Formulario { get { return Agenda.GetChild(1).GetComponent<Eventos>(); } }
	private static DetalleEvento Detalle { get { return Agenda.GetChild(2).GetComponent<DetalleEvento>(); } }
	private static FiltroAgenda Filtro { get { return Agenda.GetChild(3).GetComponent<FiltroAgenda>(); } }
	/// <summary>
	/// Read once when the class loads, so every test's dates and expected month names come from the
	/// same day.
	/// </summary>
	private static readonly DateTime Hoy = DateTime.Today;
	/// <summary>
	/// Indexed by month minus one, in the form the calendar's month label is asserted to show.
	/// </summary>
	private static readonly string[] Meses = { "ENERO", "FEBRERO", "MARZO", "ABRIL", "MAYO", "JUNIO", "JULIO", "AGOSTO", "SEPTIEMBRE", "OCTUBRE", "NOVIEMBRE", "DICIEMBRE" };

	/// <summary>A button of the agenda's bar (child 4), with the name the scene gives it.</summary>
	private static GameObject Barra(int i, string nombre)
	{
		GameObject boton = Agenda.GetChild(4).GetChild(i).gameObject;
		// The name check makes a shifted bar index fail here, instead of clicking some other
		// button.
		Assert.Equal(nombre, boton.name);
		return boton;
	}

	/// <summary>An event of today stored through the service; its code.</summary>
	private static string Insertar(Escenario e, int usuario, string titulo, string ubicacion, string afinidades, int meses = 0)
	{
		// AddMonths keeps the day where it can. For example, meses 1 on 15 March gives 15/04 of
		// that year, and on 31 January it gives the last day of February.
		string dia = Hoy.AddMonths(meses).ToString("dd/MM/yyyy");
		// Only the title is escaped; the hours are the same day plus an encoded space and the
		// time, so 09:00 to 10:00.
		string d = e.Get("Insert_Evento?codUsuario=" + usuario + "&titulo=" + Uri.EscapeDataString(titulo) + "&data=" + dia + "&horainicio=" + dia + "%2009:00&horafin="
			+ dia + "%2010:00&ubicacion=" + ubicacion + "&descripcion=Para%20todos&afinidades=" + afinidades);
		// The reply's d is the new event's code as a string, which the tests pass on to Evento.
		return JsonDocument.Parse(d).RootElement.GetProperty("d").GetString();
	}

	/// <summary>The titles of this month's events as the service lists them for the query's extra part.</summary>
	private static string[] DelServicio(Escenario e, string extra)
	{
		// Covers the current month from its first to its last day. For February 2024 this is
		// 2024-2-1 to 2024-2-29.
		string d = e.Get("GetAgendaByEspecialista?fechaini=" + Hoy.ToString("yyyy-M-1") + "&fechafin=" + Hoy.ToString("yyyy-M-") + DateTime.DaysInMonth(Hoy.Year, Hoy.Month) + extra);
		// d holds a list as JSON text inside a string, as Respuesta.D writes lists, so it is
		// parsed a second time before the titles are read.
		return JsonDocument.Parse(JsonDocument.Parse(d).RootElement.GetProperty("d").GetString()).RootElement.EnumerateArray().Select(x => x.GetProperty("titulo").GetString()).ToArray();
	}

	private static JsonElement Evento(Escenario e, string codigo)
	{
		string d = JsonDocument.Parse(e.Get("CargarEvento?idioma=1&codEvento=" + codigo)).RootElement.GetProperty("d").GetString();
		// A "-1" reply means no such event. The default JsonElement returned then has ValueKind
		// Undefined, which the delete test checks.
		return d == "-1" ? default(JsonElement) : JsonDocument.Parse(d).RootElement[0];
	}

	/// <summary>The titles the calendar shows.</summary>
	private static string[] Listado()
	{
		Transform c = Calendario.containerEventos.transform;
		// In each calendar item, child 1 holds the title and child 2 the hour range.
		return Enumerable.Range(0, c.childCount).Select(i => c.GetChild(i).GetChild(1).GetComponent<Text>().text).ToArray();
	}

	private static GameObject EnCalendario(string titulo)
	{
		Transform c = Calendario.containerEventos.transform;
		// First throws when the title is not listed, so callers must wait until Listado contains
		// it.
		return Enumerable.Range(0, c.childCount).Select(i => c.GetChild(i).gameObject).First(g => g.transform.GetChild(1).GetComponent<Text>().text == titulo);
	}

	/// <summary>Opens the agenda and waits for the month, or for that event when given.</summary>
	private static void AbrirDesde(Escenario e, Action handler, string titulo = null)
	{
		Escenario.Click(Escenario.O("bAgenda"), handler);
		// Without a title, waiting for a non-empty month label is enough for tests that need no
		// particular event.
		e.Hasta(() => titulo == null ? Calendario._monthNumText.text != string.Empty : Listado().Contains(titulo));
	}

	/// <summary>From the calendar to the event's edit form, through its detail.</summary>
	private static void Editar(Escenario e, string titulo)
	{
		Escenario.Click(EnCalendario(titulo));
		e.Hasta(() => Detalle.tituloEvento.text == titulo);
		// Bar child 4 is the edit button. It is visible for the member's own event, and the detail
		// test shows it hidden for another member's event.
		Assert.True(Agenda.GetChild(4).GetChild(4).gameObject.activeSelf);
		Escenario.Click(Barra(4, "bEditarEvento"), Detalle.OnClick);
		// The wait needs both the title filled in and the interests loaded, so that a later save
		// sends the event's own interests.
		e.Hasta(() => Formulario.titulo.GetComponent<InputField>().text == titulo && Formulario.ContainerAfinidades.transform.childCount > 0);
	}

	private static void Guardar(Escenario e)
	{
		Escenario.Click(Escenario.O("bGuardar"), Formulario.OnClick);
		// Two frames pass after the save so the form can react before the caller checks the
		// message or the list.
		Player.RunFrames(2);
	}

	/// <summary>Opens the form of a new event and waits for its interests.</summary>
	private static Eventos Nuevo(Escenario e)
	{
		Escenario.Click(Barra(1, "bCrearEvento"), Calendario.OnClick);
		// The seed gives five interests, and several tests click them by position, so the form is
		// used only once all five are in.
		e.Hasta(() => Formulario.ContainerAfinidades.transform.childCount == 5);
		return Formulario;
	}

	/// <summary>Types a town in the form and accepts the suggestion at that place.</summary>
	private static void Pueblo(Escenario e, Eventos f, string pueblo, int sugerencia)
	{
		f.ciudad.GetComponent<InputField>().text = pueblo;
		// Setting InputField.text does not raise its end-edit event, so the handler that starts
		// the town search is called by hand.
		f.OnEndEdit();
		e.Hasta(() => f.PanelBusqueda.activeSelf);
		// The suggestion is chosen by index. For Bizkaia, index 1 is saved as Barakaldo in the
		// create test.
		f.dropD.value = sugerencia;
		Escenario.Click(Escenario.O("bAceptarUbicacion"), f.OnClick);
		Player.RunFrames(5);
	}

	/// <summary>Creates an event on the month's first day through the form, in the first town suggested for the typed one when given.</summary>
	private static void Crear(Escenario e, string titulo, string pueblo = null)
	{
		Eventos f = Nuevo(e);
		f.titulo.GetComponent<InputField>().text = titulo;
		f.descripcion.GetComponent<InputField>().text = "Para todos";
		// The first active cell of the grid is the month's first day, so the event lands on day 1
		// of the shown month.
		Escenario.Click(f._dateItemsCE.First(c => c.activeSelf), f.OnDateItemClick);
		if (pueblo != null)
			Pueblo(e, f, pueblo, 0);
		Guardar(e);
		e.Hasta(() => Listado().Contains(titulo));
	}

	private static string Mensaje()
	{
		// All texts under the message panel, joined with spaces, compared as one sentence.
		return string.Join(" ", Escenario.Textos(Formulario.panelMensaje));
	}

	[Fact]
	public void FromMyProfileTheAgendaShowsMyEventsOfTheMonth()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Insertar(e, 1, "Paseo por la ría", "Bilbao", "3");
			Insertar(e, 2, "Taller de Bea", "Donostia", "1");
			AbrirDesde(e, e.C<HomeUsuario>().OnClick, "Paseo por la ría");
			// Equal lists also mean the same order, so the calendar keeps the service's order of
			// events.
			Assert.Equal(DelServicio(e, "&codUsuario=1"), Listado());
			Assert.DoesNotContain("Taller de Bea", Listado());
			Assert.Equal(Hoy.Year.ToString(), Calendario._yearNumText.text);
			Assert.Equal(Meses[Hoy.Month - 1], Calendario._monthNumText.text);
		}
	}

	[Fact]
	public void TheAgendaOpensAgainAtTheCurrentMonth()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Insertar(e, 1, "Paseo por la ría", "Bilbao", "3");
			Insertar(e, 1, "Cena del mes que viene", "Bilbao", "3", 1);
			AbrirDesde(e, e.C<HomeUsuario>().OnClick, "Paseo por la ría");
			// Moving to next month shows next month's event. After going to the wall and back, the
			// agenda must open on the current month again.
			Calendario.MonthNext();
			e.Hasta(() => Listado().Contains("Cena del mes que viene"));
			Assert.DoesNotContain("Paseo por la ría", Listado());
			Escenario.Click(Escenario.O("bMuro"), e.C<HomeUsuario>().OnClick);
			AbrirDesde(e, e.C<HomeUsuario>().OnClick, "Paseo por la ría");
			Assert.DoesNotContain("Cena del mes que viene", Listado());
		}
	}

	[Fact]
	public void FromTheWallTheAgendaShowsEveryonesEvents()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Insertar(e, 1, "Paseo por la ría", "Bilbao", "3");
			Insertar(e, 2, "Taller de Bea", "Donostia", "1");
			AbrirDesde(e, e.C<HomePrivolor>().OnClick, "Taller de Bea");
			Assert.Contains("Paseo por la ría", Listado());
			// Opened from the wall, the calendar matches the service's list for codUsuario 0,
			// which includes both members' events.
			Assert.Equal(DelServicio(e, "&codUsuario=0"), Listado());
		}
	}

	[Fact]
	public void FromASpecialistsProfileTheAgendaShowsTheirEvents()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Insertar(e, 7, "Yoga con Irene", "Barakaldo", "4");
			Insertar(e, 2, "Taller de Bea", "Donostia", "1");
			// A member's button name carries the member's code after "bUsuario-", so this opens
			// member 7's profile.
			Escenario.Click(Escenario.O("ContainerUsuarios").transform.Cast<Transform>().First(t => t.name.StartsWith("bUsuario-7-")).gameObject);
			e.Hasta(() => !Escenario.O("PanelCargando").activeSelf && Escenario.O("PanelEspecialistaAmigo").activeSelf);
			AbrirDesde(e, e.C<HomeEspecialistaAmigo>().OnClick, "Yoga con Irene");
			Assert.Equal(DelServicio(e, "&codUsuario=7"), Listado());
			Assert.DoesNotContain("Taller de Bea", Listado());
		}
	}

	[Fact]
	public void TheDetailShowsTheChosenEventWithoutEditingForOthers()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Insertar(e, 2, "Taller de Bea", "Donostia", "1,4");
			AbrirDesde(e, e.C<HomePrivolor>().OnClick, "Taller de Bea");
			Escenario.Click(EnCalendario("Taller de Bea"));
			e.Hasta(() => Detalle.afinidadesEvento.text != string.Empty);
			Assert.True(Agenda.GetChild(2).gameObject.activeSelf);
			Assert.False(Agenda.GetChild(0).gameObject.activeSelf);
			Assert.Equal("Taller de Bea", Detalle.tituloEvento.text);
			// The detail writes the date with dashes, while the service stores it with slashes.
			Assert.Equal(Hoy.ToString("dd-MM-yyyy"), Detalle.fechaEvento.text);
			Assert.Equal("09:00 - 10:00", Detalle.horaEvento.text);
			Assert.Equal("Para todos", Detalle.descripcionEvento.text);
			Assert.Equal("Donostia", Detalle.ubicacionEvento.text);
			// Interest codes 1 and 4 are shown by name, joined with a comma.
			Assert.Equal("Meditación, Yoga", Detalle.afinidadesEvento.text);
			Assert.Equal("Bea López", Detalle.nombreUsuarioEvento.text);
			// Member 1 is looking at member 2's event, so the edit button stays hidden.
			Assert.False(Agenda.GetChild(4).GetChild(4).gameObject.activeSelf);
		}
	}

	[Fact]
	public void ACreatedEventIsSavedAndShown()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			AbrirDesde(e, e.C<HomeUsuario>().OnClick);
			Eventos f = Nuevo(e);
			f.titulo.GetComponent<InputField>().text = "Cena de invierno";
			f.descripcion.GetComponent<InputField>().text = "Traed algo de postre";
			Escenario.Click(Escenario.O("buttonAbrirCalendario"), f.OnClick);
			Escenario.Click(f._dateItemsCE.First(c => c.activeSelf && c.GetComponentInChildren<Text>().text == Hoy.Day.ToString()), f.OnDateItemClick);
			Assert.Equal(Hoy.ToString("dd-MM-yyyy"), f.fechaCalendario.text);
			// The picked start is 23:15. The asserted end is 23:59, while at 20:30 the end is one
			// hour later at 21:30.
			NativePicker.ChosenTime = Hoy.AddHours(23.25);
			Escenario.Click(f.inputDesde.gameObject, () => f.desdeTimePicker(f.inputDesde.gameObject));
			Assert.Equal("23:59", f.inputHasta.text);
			NativePicker.ChosenTime = Hoy.AddHours(20.5);
			Escenario.Click(f.inputDesde.gameObject, () => f.desdeTimePicker(f.inputDesde.gameObject));
			Assert.Equal("21:30", f.inputHasta.text);
			// Suggestion 1 for Bizkaia is what the service later stores as Barakaldo.
			Pueblo(e, f, "Bizkaia", 1);
			// Interests 0 and 4 are ticked, and the service later lists Meditación and Música for
			// the event.
			Escenario.Click(f.ContainerAfinidades.transform.GetChild(0).gameObject);
			Escenario.Click(f.ContainerAfinidades.transform.GetChild(4).gameObject);
			Player.RunFrames(5);
			Guardar(e);
			Assert.Equal("Evento guardado.", Mensaje());
			e.Hasta(() => Listado().Contains("Cena de invierno"));
			Assert.True(Agenda.GetChild(0).gameObject.activeSelf);
			Assert.False(Agenda.GetChild(1).gameObject.activeSelf);
			GameObject item = EnCalendario("Cena de invierno");
			Assert.Equal("20:30 - 21:30", item.transform.GetChild(2).GetComponent<Text>().text);
			// A calendar item's name holds the event code after its first dash.
			JsonElement guardado = Evento(e, item.name.Split('-')[1]);
			Assert.Equal("Traed algo de postre", guardado.GetProperty("descripcion").GetString());
			Assert.Equal(Hoy.ToString("dd/MM/yyyy"), guardado.GetProperty("fecha").GetString());
			Assert.Equal("Barakaldo", guardado.GetProperty("ubicacion").GetString());
			Assert.Equal("1", guardado.GetProperty("codUsuario").GetString());
			Assert.Contains("Meditación", e.Get("CargarAfinidadesByEvento?idioma=1&codEvento=" + item.name.Split('-')[1]));
			Assert.Contains("Música", e.Get("CargarAfinidadesByEvento?idioma=1&codEvento=" + item.name.Split('-')[1]));
		}
	}

	[Fact]
	public void EmptyFieldsAndAnEndBeforeTheStartAreRefused()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			// The whole agenda over a wide date range, taken before the form is used. It is
			// compared at the end to prove that neither refused save stored anything.
			string antes = e.Get("GetAgendaByEspecialista?codUsuario=0&fechaini=2000-1-1&fechafin=2100-1-1");
			AbrirDesde(e, e.C<HomeUsuario>().OnClick);
			Escenario.Click(Barra(1, "bCrearEvento"), Calendario.OnClick);
			Eventos f = Formulario;
			e.Hasta(() => f.ContainerAfinidades.transform.childCount == 5);
			f.titulo.GetComponent<InputField>().text = "Sin descripción";
			Guardar(e);
			// With a title but no description or date, the save is refused with this message.
			Assert.Equal("Rellena el título, la descripción y la fecha.", Mensaje());
			// Fifty frames pass before the form is filled in further.
			Player.RunFrames(50);
			f.descripcion.GetComponent<InputField>().text = "Algo";
			Escenario.Click(f._dateItemsCE.First(c => c.activeSelf), f.OnDateItemClick);
			NativePicker.ChosenTime = Hoy.AddHours(18);
			Escenario.Click(f.inputDesde.gameObject, () => f.desdeTimePicker(f.inputDesde.gameObject));
			NativePicker.ChosenTime = Hoy.AddHours(17);
			// The end, 17:00, is before the start, 18:00. The save is refused and the form stays
			// open.
			Escenario.Click(f.inputHasta.gameObject, () => f.hastaTimePicker(f.inputHasta.gameObject));
			Guardar(e);
			Assert.Equal("La hora de fin es anterior a la de inicio.", Mensaje());
			Player.RunFrames(50);
			Assert.True(Agenda.GetChild(1).gameObject.activeSelf);
			Assert.Equal(antes, e.Get("GetAgendaByEspecialista?codUsuario=0&fechaini=2000-1-1&fechafin=2100-1-1"));
		}
	}

	[Fact]
	public void AnEditedEventIsSavedAndKeepsItsTown()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			string codigo = Insertar(e, 1, "Paseo por la ría", "Donostia", "3");
			AbrirDesde(e, e.C<HomeUsuario>().OnClick, "Paseo por la ría");
			Editar(e, "Paseo por la ría");
			// The form opens with the stored town. The save then keeps Donostia, the 09:00 start
			// and the interest, and only the title changes.
			Assert.Equal("Donostia", Formulario.ciudad.GetComponent<InputField>().text);
			Formulario.titulo.GetComponent<InputField>().text = "Paseo por el puerto";
			Guardar(e);
			Assert.Equal("Evento guardado.", Mensaje());
			e.Hasta(() => Agenda.GetChild(2).gameObject.activeSelf && Detalle.tituloEvento.text == "Paseo por el puerto");
			JsonElement guardado = Evento(e, codigo);
			Assert.Equal("Paseo por el puerto", guardado.GetProperty("titulo").GetString());
			Assert.Equal("Donostia", guardado.GetProperty("ubicacion").GetString());
			Assert.Equal("09:00", guardado.GetProperty("inicio").GetString());
			Assert.Contains("Senderismo", e.Get("CargarAfinidadesByEvento?idioma=1&codEvento=" + codigo));
		}
	}

	[Fact]
	public void ADeletedEventLeavesTheAgenda()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			string codigo = Insertar(e, 1, "Paseo por la ría", "Bilbao", "3");
			AbrirDesde(e, e.C<HomeUsuario>().OnClick, "Paseo por la ría");
			Editar(e, "Paseo por la ría");
			// The delete button's inner child is the one that takes the click. It first opens a
			// confirmation popup.
			Escenario.Click(Formulario.botonBorrar.transform.GetChild(0).GetChild(0).gameObject, Formulario.OnClick);
			Assert.True(Escenario.O("PopUpTxikia").activeSelf);
			Escenario.Click(Escenario.O("bAceptarBorrar"), Formulario.OnClick);
			e.Hasta(() => Agenda.GetChild(0).gameObject.activeSelf && !Listado().Contains("Paseo por la ría"));
			// The service now answers "-1" for the code.
			Assert.Equal(JsonValueKind.Undefined, Evento(e, codigo).ValueKind);
			// Bar child 6, the filter button, is back once the calendar shows again.
			Assert.True(Agenda.GetChild(4).GetChild(6).gameObject.activeSelf);
			Assert.DoesNotContain("Paseo por la ría", DelServicio(e, "&codUsuario=1"));
			Crear(e, "Comida en casa");
			// An event created after a deletion carries no town over from the deleted one.
			Assert.Equal(string.Empty, Evento(e, EnCalendario("Comida en casa").name.Split('-')[1]).GetProperty("ubicacion").GetString());
		}
	}

	[Fact]
	public void TheFilterKeepsTheMatchingEventsUntilItIsReset()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Insertar(e, 2, "Yoga con Bea", "Barakaldo", "4");
			Insertar(e, 4, "Yoga con Dani", "Bilbao", "4");
			Insertar(e, 3, "Yoga en la playa", "Bilbao", "4");
			Insertar(e, 3, "Yoga y guitarra", "Bilbao", "5");
			Insertar(e, 2, "Tarot con Bea", "Bilbao", "4");
			AbrirDesde(e, e.C<HomePrivolor>().OnClick, "Tarot con Bea");
			// Bar child 6 opens the filter. Its interests load like the form's and are waited for
			// the same way.
			Escenario.Click(Barra(6, "bFiltroAgenda"), Calendario.OnClick);
			FiltroAgenda f = Filtro;
			e.Hasta(() => f.containerAfinidades.transform.childCount == 5);
			f.nombre.GetComponent<InputField>().text = "yoga";
			Escenario.Click(f.togle, f.OnClick);
			Escenario.Click(f.containerAfinidades.transform.GetChild(3).gameObject);
			f.ciudad.GetComponent<InputField>().text = "Bizkaia";
			f.OnEndEdit();
			e.Hasta(() => f.PanelBusqueda.activeSelf);
			f.dropD.value = 1;
			Escenario.Click(Escenario.O("bAceptarUbicacion"), f.OnClick);
			Player.RunFrames(5);
			Escenario.Click(Escenario.O("bBuscar"), f.OnClick);
			// Only one event matches the name, toggle, interest and town together. The other yoga
			// events are in Bilbao or have interest 5, and the tarot title does not contain
			// "yoga".
			e.Hasta(() => Listado().Length == 1);
			Assert.Equal(new[] { "Yoga con Bea" }, Listado());
			// The calendar's list equals the service's answer to the query string the calendar
			// built from the filter.
			Assert.Equal(Listado(), DelServicio(e, "&codUsuario=0&codLogueado=1&" + Calendario.parametrosfiltro));

			Escenario.Click(Escenario.O("bMuro"), e.C<HomeUsuario>().OnClick);
			Assert.False(Agenda.gameObject.activeSelf);
			AbrirDesde(e, e.C<HomePrivolor>().OnClick, "Tarot con Bea");
			// After leaving the agenda, it reopens unfiltered, and the filter's name, toggle and
			// interests are back to their defaults.
			Assert.Equal(DelServicio(e, "&codUsuario=0"), Listado());
			Escenario.Click(Barra(6, "bFiltroAgenda"), Calendario.OnClick);
			Player.RunFrames(5);
			Assert.Equal(string.Empty, f.nombre.GetComponent<InputField>().text);
			Assert.Equal("bNoTogleAmigos", f.togle.name);
			Assert.All(Enumerable.Range(0, 5), i => Assert.StartsWith("bSelectAfinidad", f.containerAfinidades.transform.GetChild(i).name));
		}
	}

	[Fact]
	public void TheFormsDateGridMovesThroughTheMonths()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			AbrirDesde(e, e.C<HomeUsuario>().OnClick);
			Eventos f = Nuevo(e);
			// A year of months: some start earlier in the week than the month before, on a cell it hid.
			for (DateTime mes = Hoy.AddDays(1 - Hoy.Day).AddMonths(1); mes <= Hoy.AddMonths(12); mes = mes.AddMonths(1))
			{
				// The loop starts on the first of next month and runs while that date is no later
				// than a year from today. On 15 March it runs from 1 April to 1 March, twelve
				// months; on the 1st of a month it also runs twelve.
				f.MonthNextCE();
				e.Hasta(() => f._monthNumTextCE.text == Meses[mes.Month - 1]);
				Escenario.Click(f._dateItemsCE.First(c => c.activeSelf), f.OnDateItemClick);
				// A click on the first active cell must give that month's first day, which checks
				// that the grid's first cell is placed right after each move.
				Assert.Equal(mes.ToString("dd-MM-yyyy"), f.fechaCalendario.text);
			}
		}
	}

	[Fact]
	public void ChangingMonthInTheFormKeepsTheInterestsAndTheTickedOnes()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			AbrirDesde(e, e.C<HomeUsuario>().OnClick);
			Eventos f = Nuevo(e);
			f.titulo.GetComponent<InputField>().text = "Clase del mes que viene";
			f.descripcion.GetComponent<InputField>().text = "Para todos";
			// Yoga is ticked by its label before the month changes, so the test checks that the
			// tick survives the change.
			Escenario.Click(f.ContainerAfinidades.transform.Cast<Transform>().First(t => t.GetComponent<Text>().text == "Yoga").gameObject);
			f.MonthNextCE();
			DateTime mes = Hoy.AddDays(1 - Hoy.Day).AddMonths(1);
			e.Hasta(() => f._monthNumTextCE.text == Meses[mes.Month - 1]);
			// Changing month must not add or drop interests in the form.
			Assert.Equal(5, f.ContainerAfinidades.transform.childCount);
			Escenario.Click(f._dateItemsCE.First(c => c.activeSelf), f.OnDateItemClick);
			Guardar(e);
			Assert.Equal("Evento guardado.", Mensaje());
			// The query covers next month from its first to its last day, where the new event was
			// saved.
			string d = e.Get("GetAgendaByEspecialista?codUsuario=1&fechaini=" + mes.ToString("yyyy-M-d") + "&fechafin=" + mes.AddMonths(1).AddDays(-1).ToString("yyyy-M-d"));
			string codigo = JsonDocument.Parse(JsonDocument.Parse(d).RootElement.GetProperty("d").GetString()).RootElement.EnumerateArray()
				.First(x => x.GetProperty("titulo").GetString() == "Clase del mes que viene").GetProperty("codigo").GetString();
			Assert.Contains("Yoga", e.Get("CargarAfinidadesByEvento?idioma=1&codEvento=" + codigo));
		}
	}

	[Fact]
	public void AnEventWithoutATownAfterOneWithATownHasNone()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Insertar(e, 1, "Paseo por la ría", "Donostia", "3");
			AbrirDesde(e, e.C<HomeUsuario>().OnClick, "Paseo por la ría");
			// "Barak" brings up suggestions, and the first is stored as Barakaldo.
			Crear(e, "Cena de invierno", "Barak");
			// An event created without a town right after one with a town must be saved with none.
			Crear(e, "Comida en casa");
			Assert.Equal("Barakaldo", Evento(e, EnCalendario("Cena de invierno").name.Split('-')[1]).GetProperty("ubicacion").GetString());
			Assert.Equal(string.Empty, Evento(e, EnCalendario("Comida en casa").name.Split('-')[1]).GetProperty("ubicacion").GetString());
			Editar(e, "Paseo por la ría");
			Escenario.Click(Barra(5, "bAtrasEditarDetalle"), Formulario.OnClick);
			// Bar child 5 leaves the edit form for the detail, and child 10 leaves the detail for
			// the calendar, after a town was loaded into the form.
			Escenario.Click(Barra(10, "bAtrasDetalle"), Detalle.OnClick);
			Crear(e, "Merienda");
			Assert.Equal(string.Empty, Evento(e, EnCalendario("Merienda").name.Split('-')[1]).GetProperty("ubicacion").GetString());
		}
	}

	[Fact]
	public void ATitleAndADescriptionWithURLSignsAreSavedAsTyped()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			AbrirDesde(e, e.C<HomeUsuario>().OnClick);
			// "&" and "#" would split or cut a query string if sent unescaped; the saved title
			// must keep them.
			Crear(e, "Cena & baile #1");
			string codigo = EnCalendario("Cena & baile #1").name.Split('-')[1];
			Assert.Equal("Cena & baile #1", Evento(e, codigo).GetProperty("titulo").GetString());
			Editar(e, "Cena & baile #1");
			// "%" and "+" also change meaning in a query string, so the description must come back
			// exactly as typed.
			Formulario.descripcion.GetComponent<InputField>().text = "Al 50% + postre";
			Guardar(e);
			e.Hasta(() => Agenda.GetChild(2).gameObject.activeSelf);
			Assert.Equal("Al 50% + postre", Evento(e, codigo).GetProperty("descripcion").GetString());
		}
	}

	[Fact]
	public void LeavingTheFormShowsTheFilterButton()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			AbrirDesde(e, e.C<HomeUsuario>().OnClick);
			// Leaving a new event's form through its back button returns to the calendar with the
			// filter button shown.
			Escenario.Click(Escenario.Boton("bAtras"), Nuevo(e).OnClick);
			Assert.True(Agenda.GetChild(0).gameObject.activeSelf);
			Assert.True(Agenda.GetChild(4).GetChild(6).gameObject.activeSelf);
		}
	}

	[Fact]
	public void TwoMonthTapsInARowShowOnlyTheLastMonth()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Insertar(e, 1, "Cena del mes que viene", "Bilbao", "3", 1);
			Insertar(e, 1, "Cena de dentro de dos meses", "Bilbao", "3", 2);
			AbrirDesde(e, e.C<HomeUsuario>().OnClick);
			Calendario.MonthNext();
			// One frame between the two month moves, so two loads can overlap. Only the later
			// month's event may end up listed.
			Player.RunFrames(1);
			Calendario.MonthNext();
			e.Hasta(() => Listado().Contains("Cena de dentro de dos meses"));
			Player.RunFrames(5);
			// Two moves from now must land two months ahead, even when the two loads overlap.
			Assert.Equal(Meses[Hoy.AddMonths(2).Month - 1], Calendario._monthNumText.text);
			Assert.Equal(new[] { "Cena de dentro de dos meses" }, Listado());
		}
	}
}
