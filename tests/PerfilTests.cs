/*
 * End-to-end xUnit tests that drive the app's profile screens. Every test builds an Escenario for
 * one user code, starts it and clicks buttons through their handlers. It then waits on panel
 * states and checks both the UI hierarchy and what the service has stored. The helpers at the end
 * find the settings form and the settings list by fixed child indices, open the settings, and save
 * and wait for the confirmation to appear and then go. They also read stored user data, session
 * values and saved affinities by parsing the JSON replies. Because controls are found by position,
 * reordering the children of these panels breaks the lookups.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>My profile, photos, affinities, settings, language, information and the profile header.</summary>
public class PerfilTests
{
	[Fact]
	public void AjustesMuestraMisDatos()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Transform f = Ajustes(e, "PanelConfiguracionUsu");
			Assert.False(Escenario.O("PanelHome").activeSelf);
			// Form children 0, 1, 2 and 5 are the name, surname, email and phone fields. Children
			// 3 and 4 hold the avatar and background pictures, so they are skipped here.
			Assert.Equal(new[] { "Ana", "García", "ana@example.org", "600111222" }, new[] { 0, 1, 2, 5 }.Select(i => Campo(f, i)));
			Assert.Equal("Mujer", f.GetChild(6).GetComponent<Dropdown>().captionText.text);
			Assert.Equal("15/03/1990", Campo(f, 7));
			Assert.Equal("Bilbao", Campo(f, 8));
			// The role switch is named bTogle for a plain user. After switching to specialist it
			// becomes bNoTogle, which the role test waits for.
			Assert.Equal("bTogle", f.GetChild(10).GetChild(1).name);
			// Child 11 is the specialist section with the descriptions and coordinates, hidden for
			// a plain user.
			Assert.False(f.GetChild(11).gameObject.activeSelf);
			// The avatar image under child 3 is shown at start. It hides once the avatar is
			// removed, as the photo test checks.
			Assert.True(f.GetChild(3).GetChild(3).gameObject.activeSelf);
		}
	}

	[Fact]
	public void GuardarMisDatosLosMuestraEnLaCabecera()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Transform f = Ajustes(e, "PanelConfiguracionUsu");
			// A space, an ampersand and a plus sign in the values check that the save stores them
			// unchanged.
			f.GetChild(0).GetComponent<InputField>().text = "Ana María";
			f.GetChild(1).GetComponent<InputField>().text = "García & Sanz";
			f.GetChild(5).GetComponent<InputField>().text = "+34 611222333";
			// Dropdown value 1 is stored as sexo 1, as asserted below.
			f.GetChild(6).GetComponent<Dropdown>().value = 1;
			f.GetChild(7).GetComponent<InputField>().text = "04/07/1991";
			f.GetChild(8).GetComponent<InputField>().text = "Bizkaia";
			// Ending the edit of the place field opens the place search panel, so the test waits
			// for it before picking the second suggestion.
			e.C<DatosUsuario>().OnEndEdit();
			e.Hasta(() => Escenario.O("PanelBusquedaUsuario").activeSelf);
			Escenario.O("dropDUsuario").GetComponent<Dropdown>().value = 1;
			Assert.Equal("Barakaldo, Bizkaia, España", Escenario.O("dropDUsuario").GetComponent<Dropdown>().captionText.text);
			// Accepting the choice copies the suggestion's caption into field 8. That copy only
			// lands after a few frames, hence RunFrames(10).
			Escenario.Click(Escenario.Boton("bAceptarUbicacion"), e.C<DatosUsuario>().OnClick);
			Player.RunFrames(10);
			Assert.Equal("Barakaldo, Bizkaia, España", Campo(f, 8));
			Guardar(e);

			JsonElement d = Datos(e, 1);
			Assert.Equal("Ana María", d.GetProperty("nombre").GetString());
			Assert.Equal("García & Sanz", d.GetProperty("apellidos").GetString());
			Assert.Equal("+34 611222333", d.GetProperty("telefono").GetString());
			Assert.Equal(1, d.GetProperty("sexo").GetInt32());
			Assert.Equal("04/07/1991", d.GetProperty("fechaNacimiento").GetString());
			// The comma-separated place text is stored as three fields: "Barakaldo, Bizkaia,
			// España" becomes pueblo, provincia and estado in that order.
			Assert.Equal(new[] { "Barakaldo", "Bizkaia", "España" }, new[] { "pueblo", "provincia", "estado" }.Select(k => d.GetProperty(k).GetString()));

			Transform cabecera = Escenario.O("PanelHomeUsuario").transform.GetChild(0).GetChild(0);
			// The header refreshes asynchronously, so the test waits both for the new name and for
			// the counter under child 0/3/0 to read 4. That counter matches the get_sendero_natal
			// reply checked below.
			e.Hasta(() => Texto(cabecera.GetChild(1)) == "Ana María" && Texto(cabecera.GetChild(0).GetChild(3).GetChild(0)) == "4");
			DateTime hoy = DateTime.Now;
			// The age counts one year less until the birthday in the current year has come. On the
			// day before 4 July the result is one lower than on 4 July itself.
			int edad = hoy.Year - 1991 - (hoy < new DateTime(hoy.Year, 7, 4) ? 1 : 0);
			Assert.Equal(new[] { "Barakaldo", "España", edad + " años" }, new[] { 0, 1, 2 }.Select(i => Texto(cabecera.GetChild(0).GetChild(i))));
			Assert.Equal("{\"d\":\"4\"}", e.Get("get_sendero_natal?codUsuario=1"));
		}
	}

	[Fact]
	public void PasarAEspecialistaYVolverCambiaLasPaginas()
	{
		using (var e = new Escenario(1))
		{
			// My background's picture cannot be downloaded, so the phone keeps no copy of it.
			e.almacen.archivos.Remove("usuarios/ana-fondo.jpg");
			e.Arrancar();
			Transform f = Ajustes(e, "PanelConfiguracionUsu");
			// Clicking the role switch shows the specialist section at once, before anything is
			// saved.
			Escenario.Click(f.GetChild(10).GetChild(1).gameObject, e.C<DatosUsuario>().OnClick);
			Assert.True(f.GetChild(11).gameObject.activeSelf);
			Assert.False(f.GetChild(12).gameObject.activeSelf);
			Descripcion(f, 1).text = "Acompaño procesos de duelo.";
			Descripcion(f, 3).text = "Grief support.";
			Guardar(e);

			// rolecod 2 marks a specialist and 1 a plain user, as the switch back below shows.
			Assert.Equal(2, Datos(e, 1).GetProperty("rolecod").GetInt32());
			Assert.Equal("Grief support.", Datos(e, 1).GetProperty("descripcion2").GetString());
			Assert.False(Escenario.O("PanelConfiguracionUsu").activeSelf);
			Assert.True(Escenario.O("PanelConfiguracionEsp").activeSelf);
			// After the save, the specialist settings panel's scroll snap must sit on page 3.
			Assert.Equal(3, Escenario.O("PanelConfiguracionEsp").transform.GetChild(3).GetComponent<ScrollSnapRect>()._currentPage);
			Assert.True(Escenario.O("PanelHomeEspecialista").activeSelf && !Escenario.O("PanelHomeUsuario").activeSelf);
			Transform fe = Formulario("PanelConfiguracionEsp");
			// The specialist form fills in later, so the test waits for both the name and the
			// renamed switch.
			e.Hasta(() => Campo(fe, 0) == "Ana" && fe.GetChild(10).GetChild(1).name == "bNoTogle");
			Assert.Equal("Acompaño procesos de duelo.", Descripcion(fe, 1).text);

			// Switching back and saving restores rolecod 1 and swaps both the settings and home
			// panels again.
			Escenario.Click(fe.GetChild(10).GetChild(1).gameObject, e.C<DatosUsuario>().OnClick);
			Guardar(e);
			Assert.Equal(1, Datos(e, 1).GetProperty("rolecod").GetInt32());
			Assert.True(Escenario.O("PanelConfiguracionUsu").activeSelf && !Escenario.O("PanelConfiguracionEsp").activeSelf);
			Assert.True(Escenario.O("PanelHomeUsuario").activeSelf && !Escenario.O("PanelHomeEspecialista").activeSelf);
		}
	}

	[Fact]
	public void CambiarYQuitarAvatarYFondo()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Transform f = Ajustes(e, "PanelConfiguracionUsu");
			// Imagen also picks the files for the gallery (avatar) and the camera (background).
			// The returned bytes are later compared with the uploaded files.
			byte[] avatar = Imagen(e, "avatar.png", 30, 20), fondo = Imagen(e, "fondo.png", 40, 10);
			Escenario.Click(Escenario.Boton("bIgo-0"), e.C<DatosUsuario>().OnClick);
			Escenario.Click(Escenario.Boton("bCamara-1"), e.C<DatosUsuario>().OnClick);
			// Widths 30 and 40 tell the two test pictures apart, so each image slot can be checked
			// for the right one.
			Assert.Equal(30, f.GetChild(3).GetChild(3).GetComponent<Image>().sprite.texture.width);
			Assert.Equal(40, f.GetChild(4).GetChild(3).GetComponent<Image>().sprite.texture.width);

			// The save is clicked directly rather than through Guardar, so the home header can be
			// checked before the confirmation comes and goes.
			Escenario.Click(Escenario.Boton("bGuardar"), e.C<DatosUsuario>().OnClick);
			Transform home = Escenario.O("PanelHomeUsuario").transform.GetChild(0);
			Assert.Equal(40, home.GetComponent<Image>().sprite.texture.width);
			Assert.Equal(30, home.GetChild(0).GetChild(2).GetComponent<Image>().sprite.texture.width);
			// Only the user home gets the new background. A missing sprite or texture gives null
			// here, which also passes.
			Assert.NotEqual(40, Escenario.O("PanelHomeEspecialista").transform.GetChild(0).GetComponent<Image>().sprite?.texture?.width);
			Esperar(e);
			// The stored background name changes once the upload finishes, so the test waits until
			// it is no longer the starting name.
			e.Hasta(() => Datos(e, 1).GetProperty("fondo").GetString() != "ana-fondo.jpg");
			JsonElement d = Datos(e, 1);
			Assert.Equal(avatar, Archivo(e, d.GetProperty("avatar").GetString()));
			Assert.Equal(fondo, Archivo(e, d.GetProperty("fondo").GetString()));
			// The session's avatar follows the stored name, so later saves send the new file.
			Assert.Equal(d.GetProperty("avatar").GetString(), e.user.avatar);

			// The service answers every call with an error: the upload and the save fail, my avatar is kept and the error shows.
			string ruta = e.user.mainPath, nombre = e.user.avatar;
			Escenario.Click(Escenario.Boton("bIgo-0"), e.C<DatosUsuario>().OnClick);
			// Only the requests started by this click use the broken path. Restoring it right
			// after lets the later steps run against the working one.
			e.user.mainPath = ruta + "caido/";
			Escenario.Click(Escenario.Boton("bGuardar"), e.C<DatosUsuario>().OnClick);
			e.user.mainPath = ruta;
			e.Hasta(() => Escenario.O("ErrorGuardar").activeSelf);
			// The loading panel must be hidden again after a failed save, not left covering the
			// screen.
			Assert.False(Escenario.O("PanelCargandoDatos").activeSelf);
			Assert.Equal(nombre, e.user.avatar);
			// The test waits for the error to go before the next click, so that click's popup is
			// not mixed with this one.
			e.Hasta(() => !Escenario.O("ErrorGuardar").activeSelf);

			// Removing the photo hides its image at once. The save then stores an empty avatar
			// name.
			Escenario.Click(Escenario.Boton("bCerrarFoto-0"), e.C<DatosUsuario>().OnClick);
			Assert.False(f.GetChild(3).GetChild(3).gameObject.activeSelf);
			Guardar(e);
			e.Hasta(() => Datos(e, 1).GetProperty("avatar").GetString() == string.Empty);
			// With an empty avatar the header falls back to the default sprite. Assert.Same checks
			// it is that exact object.
			Assert.Same(e.C<Principal>().spriteToUseDefault, home.GetChild(0).GetChild(2).GetComponent<Image>().sprite);
		}
	}

	[Fact]
	public void MisDescripcionesConSaltosDeLineaSeGuardanIguales()
	{
		using (var e = new Escenario(2))
		{
			e.Arrancar();
			Transform f = Ajustes(e, "PanelConfiguracionEsp");
			Descripcion(f, 1).text = "Talleres de yoga\nPara todos";
			Descripcion(f, 3).text = "Yoga workshops\nFor everyone";
			Guardar(e);
			// Reopening the settings reloads the form from the service, so the line break must
			// survive the round trip.
			Ajustes(e, "PanelConfiguracionEsp");
			Assert.Equal("Talleres de yoga\nPara todos", Descripcion(f, 1).text);
			// Saving again what the form reloaded shows that the stored text stays the same after
			// a full load-and-save cycle.
			Guardar(e);
			Assert.Equal("Talleres de yoga\nPara todos", Datos(e, 2).GetProperty("descripcion1").GetString());
			Assert.Equal("Yoga workshops\nFor everyone", Datos(e, 2).GetProperty("descripcion2").GetString());
		}
	}

	[Fact]
	public void ElegirMiSitioEnElMapa()
	{
		using (var e = new Escenario(2))
		{
			e.Arrancar();
			Transform f = Ajustes(e, "PanelConfiguracionEsp");
			// A phone whose locale writes a decimal comma.
			CultureInfo cultura = CultureInfo.CurrentCulture;
			// es-ES formats doubles with a decimal comma, yet the fields and the session below
			// must still read 43.5 and -2.25 with a dot.
			CultureInfo.CurrentCulture = new CultureInfo("es-ES");
			try
			{
				Escenario.Click(Escenario.Boton("bUbicacion"), e.C<DatosUsuario>().OnClick);
				Assert.True(Escenario.O("popUpMapa").activeSelf);
				Assert.NotNull(Escenario.O("popUpMapa").GetComponents<TestMap>().FirstOrDefault());
				// These static fields stand for the point picked on the map. Accepting reads them
				// into coordinate fields 5 and 6 of the specialist section.
				UnitySlippyMap.Input.MapInput.lastlat = 43.5;
				UnitySlippyMap.Input.MapInput.lastlon = -2.25;
				Escenario.Click(Escenario.Boton("bAceptarMapa"), e.C<DatosUsuario>().OnClick);
				Assert.False(Escenario.O("popUpMapa").activeSelf);
				Assert.Equal("43.5", Texto(f.GetChild(11).GetChild(5).GetChild(1)));
				Assert.Equal("-2.25", Texto(f.GetChild(11).GetChild(6).GetChild(1)));
				Guardar(e);
			}
			finally
			{
				// The culture is restored in finally so that a failed assertion cannot leave es-ES
				// set for later tests.
				CultureInfo.CurrentCulture = cultura;
			}
			JsonElement s = Sesion(e, 2);
			Assert.Equal("43.5", s.GetProperty("latitud").GetString());
			Assert.Equal("-2.25", s.GetProperty("longitud").GetString());
		}
	}

	[Fact]
	public void MisAfinidadesSeGuardanYSeRecargan()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Ajustes(e, "PanelConfiguracionUsu");
			// The affinity list sits deep in the user settings panel. Its entries are named with a
			// code, an index and an -ez or -bai ending.
			Transform lista = Escenario.O("PanelConfiguracionUsu").transform.GetChild(3).GetChild(0).GetChild(0).GetChild(1).GetChild(2).GetChild(1);
			// The list loads asynchronously and is rebuilt, so the test waits for all five entries
			// and the expected ending on the first.
			e.Hasta(() => lista.childCount == 5 && lista.GetChild(0).name.EndsWith("-bai"));
			// Clicking the first two entries flips both: the first leaves the saved set and the
			// second joins it. The stored codes therefore come out as 2, 3 and 5.
			Escenario.Click(lista.GetChild(0).gameObject);
			Escenario.Click(lista.GetChild(1).gameObject);
			// Child 4 of an entry is its selected mark.
			Assert.False(lista.GetChild(0).GetChild(4).gameObject.activeSelf);
			Assert.True(lista.GetChild(1).GetChild(4).gameObject.activeSelf);
			Escenario.Click(Escenario.Boton("bGuardar"), e.C<Afinidades>().OnClick);
			e.Hasta(() => Escenario.O("DatosCorrecto").activeSelf);
			Assert.Equal(new[] { 2, 3, 5 }, AfinidadesGuardadas(e));

			Ajustes(e, "PanelConfiguracionUsu");
			e.Hasta(() => lista.childCount == 5 && lista.GetChild(1).name.EndsWith("-bai"));
			// After reloading, the -bai entries and the bDesSelectAfinidad prefix match exactly
			// the saved codes 2, 3 and 5.
			Assert.Equal(new[] { "bSelectAfinidad-1-0-ez", "bDesSelectAfinidad-2-1-bai", "bDesSelectAfinidad-3-2-bai", "bSelectAfinidad-4-3-ez", "bDesSelectAfinidad-5-4-bai" },
				lista.Cast<Transform>().Select(t => t.name));

			// Without a connection the save shows the error; the reload after it gets a reply that is no list (a picture) and the list shows again.
			e.Hasta(() => !Escenario.O("PopUp").activeSelf && lista.gameObject.activeSelf && lista.childCount == 5 && lista.GetChild(1).name.EndsWith("-bai"));
			string ruta = e.user.mainPath;
			// Port 1 on the local machine takes no connection, so the save fails.
			e.user.mainPath = "http://127.0.0.1:1/";
			Escenario.Click(lista.GetChild(3).gameObject);
			Escenario.Click(Escenario.Boton("bGuardar"), e.C<Afinidades>().OnClick);
			e.Hasta(() => Escenario.O("ErrorGuardar").activeSelf);
			// The reload then gets a picture instead of a list, and the list must still come back.
			e.user.mainPath = ruta + "idcontent/usuarios/ana.jpg?";
			e.Hasta(() => !Escenario.O("ErrorGuardar").activeSelf);
			e.Hasta(() => lista.gameObject.activeSelf);
			e.user.mainPath = ruta;
			// The failed save toggled the entry with code 4, but the stored set must stay 2, 3 and
			// 5.
			Assert.Equal(new[] { 2, 3, 5 }, AfinidadesGuardadas(e));
		}
	}

	[Fact]
	public void AjustesSeGuardanConNuevaContrasena()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Ajustes(e, "PanelConfiguracionUsu");
			Transform l = Lista();
			// These button names show the state: bNoNotificaciones and bSoloAmigos are the
			// starting names and change after the toggles are saved.
			Assert.Equal("bNoNotificaciones", l.GetChild(0).GetChild(1).name);
			Assert.Equal("bSoloAmigos", l.GetChild(1).GetChild(1).name);
			Escenario.Click(l.GetChild(0).GetChild(1).gameObject, e.C<Configuracion>().OnClick);
			Escenario.Click(l.GetChild(1).GetChild(1).gameObject, e.C<Configuracion>().OnClick);
			// Children 4 and 5 of the settings list are the new password and its repeat.
			l.GetChild(4).GetComponent<InputField>().text = "nueva123";
			l.GetChild(5).GetComponent<InputField>().text = "nueva123";
			Escenario.Click(Escenario.Boton("bGuardar"), e.C<Configuracion>().OnClick);
			e.Hasta(() => Escenario.O("DatosCorrecto").activeSelf);
			Assert.Equal("nueva123", e.almacen.Usuario(1).pass);
			// The session stores the switches as the strings False and True.
			Assert.Equal("False", Sesion(e, 1).GetProperty("notificaciones").GetString());
			Assert.Equal("True", Sesion(e, 1).GetProperty("soloamigos").GetString());
			// After the save the settings panel closes by itself. The test waits for that before
			// reopening it.
			e.Hasta(() => !Escenario.O("PanelConfiguracionUsu").activeSelf);

			Ajustes(e, "PanelConfiguracionUsu");
			Assert.Equal("bNotificaciones", l.GetChild(0).GetChild(1).name);
			// The overrideSprite names show each switch's state: togle01 for notifications on,
			// togle02 for friends-only off.
			Assert.Equal("togle01", l.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().overrideSprite.name);
			Assert.Equal("bNoSoloAmigos", l.GetChild(1).GetChild(1).name);
			Assert.Equal("togle02", l.GetChild(1).GetChild(1).GetChild(0).GetComponent<Image>().overrideSprite.name);
		}
	}

	[Theory]
	[InlineData("abc", "abc", "ContrasenaCorta")]
	[InlineData("nueva123", "nueva124", "ContrasenaNoCoincide")]
	public void ContrasenaRechazadaNoEnviaNada(string nueva, string repetida, string mensaje)
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Ajustes(e, "PanelConfiguracionUsu");
			Transform l = Lista();
			// A switch is also toggled here, so the unchanged notificaciones value below proves
			// nothing was sent.
			Escenario.Click(l.GetChild(0).GetChild(1).gameObject, e.C<Configuracion>().OnClick);
			l.GetChild(4).GetComponent<InputField>().text = nueva;
			l.GetChild(5).GetComponent<InputField>().text = repetida;
			Escenario.Click(Escenario.Boton("bGuardar"), e.C<Configuracion>().OnClick);
			Assert.True(Escenario.O(mensaje).activeSelf && Escenario.O("PopUp").activeSelf);
			// After 100 frames the popup has closed with no saved message, and the panel stays
			// open.
			Player.RunFrames(100);
			Assert.False(Escenario.O("PopUp").activeSelf || Escenario.O("DatosCorrecto").activeSelf);
			Assert.Equal("True", Sesion(e, 1).GetProperty("notificaciones").GetString());
			Assert.True(Escenario.O("PanelConfiguracionUsu").activeSelf);
		}
	}

	[Fact]
	public void CambiarIdiomaTraduceYRecargaLasListas()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			// The app starts in Spanish, shown by the short-password message.
			Assert.Equal("La contraseña debe tener más de 5 caracteres", Texto(Escenario.O("ContrasenaCorta").transform));
			Transform f = Ajustes(e, "PanelConfiguracionUsu");
			Dropdown idioma = Lista().GetChild(2).GetComponent<Dropdown>();
			idioma.value = 1;
			// Dropdown value 1 is saved as idioma 2. Value 0 below gives 1.
			Escenario.Click(idioma.gameObject, e.C<Configuracion>().OnValueChanged);
			e.Hasta(() => e.user.idioma == "2");
			Assert.Equal("2", Sesion(e, 1).GetProperty("idioma").GetString());
			Assert.Equal("The password must be longer than 5 characters", Texto(Escenario.O("ContrasenaCorta").transform));
			Assert.Equal("Data saved", Texto(Escenario.O("DatosCorrecto").transform));
			// After the change, the language options, the sex dropdown and the messages are all in
			// English.
			Assert.Equal(new[] { "Spanish", "English" }, idioma.options.Select(o => o.text));
			Assert.Equal("Woman", f.GetChild(6).GetComponent<Dropdown>().captionText.text);
			Transform lista = Escenario.O("PanelConfiguracionUsu").transform.GetChild(3).GetChild(0).GetChild(0).GetChild(1).GetChild(2).GetChild(1);
			// Three affinity lists reload in the new language: the one in settings, the one in the
			// agenda filter, and the one in the specialists filter.
			e.Hasta(() => lista.childCount == 5 && Texto(lista.GetChild(0)) == "Meditation" && lista.GetChild(0).name.EndsWith("-bai"));
			Transform agenda = Escenario.O("PanelAgenda").transform.GetChild(3).GetComponent<FiltroAgenda>().containerAfinidades.transform;
			e.Hasta(() => agenda.childCount == 5 && Texto(agenda.GetChild(2)) == "Hiking");
			Transform temas = e.C<FiltroEspecialistasConsultas>().ContainerAfinidadesFiltroConsultas.transform;
			e.Hasta(() => temas.gameObject.activeSelf && temas.childCount == 5 && Texto(temas.GetChild(2).GetChild(5)) == "Hiking");

			idioma.value = 0;
			// Switching back goes straight through loadLanguageDropdown. It updates the session
			// and the idioma stored in PlayerPrefs.
			Escenario.Click(idioma.gameObject, () => GameObject.Find("LanguageSystem").GetComponent<MenuLanguageSelect>().loadLanguageDropdown(idioma.transform));
			Assert.Equal("La contraseña debe tener más de 5 caracteres", Texto(Escenario.O("ContrasenaCorta").transform));
			Assert.Equal("1", e.user.idioma);
			Assert.Equal("1", PlayerPrefs.GetString("idioma"));
		}
	}

	[Fact]
	public void LaPaginaDeInformacion()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Escenario.Click(Escenario.Boton("bInformacion"), e.C<HomePrivolor>().OnClick);
			e.Hasta(() => Escenario.O("PanelInformacion").activeSelf);
			Transform t = Escenario.O("PanelInformacion").transform.GetChild(0).GetChild(1).GetChild(1);
			Assert.Equal("contacto@example.org", Texto(t.GetChild(0).GetChild(0)));
			string politica = t.GetChild(2).GetComponent<TMPro.TextMeshProUGUI>().text;
			// The privacy text keeps its paragraphs separated by Environment.NewLine.
			Assert.StartsWith("Política de privacidad" + Environment.NewLine + "Tus datos", politica);
			Assert.Contains("terceros." + Environment.NewLine + "Puedes pedir", politica);
			Assert.EndsWith("Usamos Internet solo para dar el servicio, como exige el gobierno.", politica);

			Escenario.Click(t.GetChild(0).GetChild(0).gameObject, e.C<Informacion>().OnClick);
			// Clicking the address opens it as a mailto link.
			Assert.Equal("mailto:contacto@example.org", Application.OpenedUrls.Last());
			Escenario.Click(Escenario.Boton("bCerrar"), e.C<Informacion>().OnClick);
			Assert.False(Escenario.O("PanelInformacion").activeSelf);
		}
	}

	[Fact]
	public void CerrarSesionDesdeAjustesYDesdeElMuro()
	{
		using (var e = new Escenario(3))
		{
			e.Arrancar();
			Ajustes(e, "PanelConfiguracionUsu");
			Escenario.Click(Escenario.Boton("bCerrarSesion"), e.C<Configuracion>().OnClick);
			// Two frames let the logout finish before the checks run.
			Player.RunFrames(2);
			// Logout deletes the usuario key and keeps idioma. It also removes LanguageSystem and
			// leaves only scene 0 loaded.
			Assert.False(PlayerPrefs.HasKey("usuario"));
			Assert.Equal("2", PlayerPrefs.GetString("idioma"));
			Assert.Null(GameObject.Find("LanguageSystem"));
			Assert.Equal(new[] { 0 }, SceneManager.LoadedScenes);
			// The saved preferences file then holds only the idioma line.
			Assert.Equal(new[] { "idioma=2" }, File.ReadAllLines(Path.Combine(Application.persistentDataPath, "playerprefs.txt")));
		}
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			// The logout button on the wall also leaves only scene 0 loaded. For this user the
			// preferences file ends up empty.
			Escenario.Click(Escenario.Boton("bLogOut"), e.C<HomePrivolor>().OnClick);
			Assert.False(PlayerPrefs.HasKey("usuario"));
			Assert.Equal(new[] { 0 }, SceneManager.LoadedScenes);
			Assert.Empty(File.ReadAllLines(Path.Combine(Application.persistentDataPath, "playerprefs.txt")));
		}
	}

	[Fact]
	public void CabeceraDeMiPerfil()
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Transform c = Escenario.O("PanelHomeUsuario").transform.GetChild(0).GetChild(0);
			Assert.Equal("Ana", Texto(c.GetChild(1)));
			Assert.Equal("1", Texto(c.GetChild(0).GetChild(3).GetChild(0)));
			// The service reports 2 requests, which the request badge and child 5 of the header
			// both show.
			Assert.Equal("{\"d\":\"2\"}", e.Get("Get_cuantas_solicitudes?codUsuario=1"));
			Transform solicitudes = c.GetChild(3).GetChild(0).GetChild(0).GetChild(0);
			Assert.True(solicitudes.gameObject.activeSelf);
			Assert.Equal("2", Texto(solicitudes.GetChild(0)));
			Assert.Equal("2", Texto(c.GetChild(5)));
		}
		using (var e = new Escenario(2))
		{
			// The rating is added before the app starts, so the specialist header loads it.
			e.Get("Insert_Puntos_Especialista_ByUser?codEspecialista=2&codUsuario=1&puntuak=9");
			e.Arrancar();
			Transform c = Escenario.O("PanelHomeEspecialista").transform.GetChild(0);
			Assert.True(c.gameObject.activeInHierarchy && !Escenario.O("PanelHomeUsuario").activeSelf);
			Assert.Equal("Bea", Texto(c.GetChild(0).GetChild(1)));
			Assert.Equal("6", Texto(c.GetChild(2).GetChild(0).GetChild(0)));
			// 7.5f.ToString() follows the current culture, as the app's own text does.
			Assert.Equal(7.5f.ToString(), Texto(Escenario.O("Media").transform));
			Assert.Equal("2", Texto(Escenario.O("ZenbatPuntu").transform));
			Transform estrellas = Escenario.O("Estrellas").transform;
			// The first four stars are active, and the fourth is filled to 0.75. That fits a 7.5
			// average shown as 3.75 stars out of five.
			Assert.True(Enumerable.Range(0, 4).All(i => estrellas.GetChild(i).gameObject.activeSelf));
			Assert.Equal(0.75f, estrellas.GetChild(3).GetComponent<Image>().fillAmount, 3);
		}
	}

	[Theory]
	[InlineData("", "CampoVacio")]
	[InlineData("31/13/1990", "FormatoData")]
	public void FechaVaciaOMalEscritaNoGuardaNada(string fecha, string mensaje)
	{
		using (var e = new Escenario(1))
		{
			e.Arrancar();
			Transform f = Ajustes(e, "PanelConfiguracionUsu");
			// The name is changed as well, so the unchanged stored name shows the rejected save
			// sent nothing.
			f.GetChild(0).GetComponent<InputField>().text = "Otra";
			f.GetChild(7).GetComponent<InputField>().text = fecha;
			Escenario.Click(Escenario.Boton("bGuardar"), e.C<DatosUsuario>().OnClick);
			Player.RunFrames(2);
			Assert.True(Escenario.O(mensaje).activeSelf && Escenario.O("PopUp").activeSelf);
			Player.RunFrames(100);
			Assert.False(Escenario.O("PanelCargandoDatos").activeSelf);
			Assert.Equal("Ana", Datos(e, 1).GetProperty("nombre").GetString());
		}
	}

	// Helpers

	private static Transform Formulario(string panel)
	{
		// Form children are found only by index: 0 to 2 name, surnames and email, 3 and 4
		// pictures, 5 phone, 6 sex, 7 date, 8 place, 10 role switch, 11 specialist section.
		return Escenario.O(panel).transform.GetChild(3).GetChild(0).GetChild(0).GetChild(0).GetChild(1).GetChild(1).GetChild(0);
	}

	/// <summary>The settings list: switches, language and the two password fields.</summary>
	private static Transform Lista()
	{
		// Fixed path to the settings list inside the user settings panel.
		return Escenario.O("PanelConfiguracionUsu").transform.GetChild(3).GetChild(0).GetChild(0).GetChild(2).GetChild(1).GetChild(0).GetChild(1);
	}

	/// <summary>Opens the settings and waits for my data in the form.</summary>
	private static Transform Ajustes(Escenario e, string panel)
	{
		Transform f = Formulario(panel);
		// Clearing the name first means the wait below only passes once the app writes fresh data.
		// Without it, a second call would return before the reload.
		f.GetChild(0).GetComponent<InputField>().text = string.Empty;
		Escenario.Click(Escenario.Boton("bAjustes"), e.C<HomeUsuario>().OnClick);
		Assert.True(Escenario.O(panel).activeSelf);
		e.Hasta(() => Campo(f, 0) != string.Empty);
		// Extra frames let the rest of the form and its lists settle after the name arrives.
		Player.RunFrames(20);
		return f;
	}

	/// <summary>Saves the form and waits for the saved message to show and go.</summary>
	private static void Guardar(Escenario e)
	{
		Escenario.Click(Escenario.Boton("bGuardar"), e.C<DatosUsuario>().OnClick);
		Esperar(e);
	}

	private static void Esperar(Escenario e)
	{
		// Waiting for the message to show and then go keeps the next step from overlapping the
		// current save.
		e.Hasta(() => Escenario.O("DatosCorrecto").activeSelf);
		e.Hasta(() => !Escenario.O("DatosCorrecto").activeSelf);
	}

	private static string Campo(Transform f, int i) { return f.GetChild(i).GetComponent<InputField>().text; }

	private static InputField Descripcion(Transform f, int i)
	{
		// Children 1 and 3 of the specialist section hold the two descriptions. They are stored as
		// descripcion1 and descripcion2.
		return f.GetChild(11).GetChild(i).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<InputField>();
	}

	private static string Texto(Transform t) { return t.GetComponent<Text>().text; }

	/// <summary>A picture file of that size, chosen for both the gallery and the camera.</summary>
	private static byte[] Imagen(Escenario e, string nombre, int ancho, int alto)
	{
		string ruta = Path.Combine(Application.persistentDataPath, nombre);
		// A blank texture of the given size, PNG-encoded. Its width identifies it once it is
		// loaded back.
		byte[] datos = new Texture2D(ancho, alto).EncodeToPNG();
		File.WriteAllBytes(ruta, datos);
		// A name starting with avatar is set as the gallery pick, and any other name as the camera
		// pick.
		if (nombre.StartsWith("avatar")) CornFlex.MobileKit.GalleryImage = ruta;
		else CornFlex.MobileKit.CameraImage = ruta;
		return datos;
	}

	private static byte[] Archivo(Escenario e, string nombre)
	{
		using (var http = new HttpClient())
			return http.GetByteArrayAsync(e.direccion.TrimEnd('/') + "/idcontent/usuarios/" + nombre).GetAwaiter().GetResult();
	}

	private static JsonElement Datos(Escenario e, int codigo)
	{
		// The reply wraps a JSON string under d, and that string is itself a JSON array. It is
		// parsed twice, and the first row is taken.
		string d = JsonDocument.Parse(e.Get("datos_usuario?codusuario=" + codigo)).RootElement.GetProperty("d").GetString();
		return JsonDocument.Parse(d).RootElement[0];
	}

	private static JsonElement Sesion(Escenario e, int codigo)
	{
		// The session reply is read as it stands, with no d wrapper.
		return JsonDocument.Parse(e.Get("IniciarSesion?codigo=" + codigo)).RootElement;
	}

	private static int[] AfinidadesGuardadas(Escenario e)
	{
		string d = JsonDocument.Parse(e.Get("Get_afinidades_usuario?codUsuario=1&idioma=1")).RootElement.GetProperty("d").GetString();
		// Same double parse as Datos. It returns the affinity codes in the order the service lists
		// them.
		return JsonDocument.Parse(d).RootElement.EnumerateArray().Select(a => a.GetProperty("codAfinidad").GetInt32()).ToArray();
	}
}
