// The host's part: the sign-in stand-in and the main scene, built as the Unity player would load it.
using System.IO;
using System.Linq;
using System.Net.Http;
using UnityEngine;
using UnityEngine.UI;

public static class Escena
{
	/// <summary>Panels and messages that the scene holds hidden at start.</summary>
	public static readonly string[] Ocultos =
	{
		"PanelCargando", "PanelCargandoDatos", "PanelCargandoNotificaciones", "panelSinConexion", "PanelEula", "PanelBienvenida", "GoikoBarra",
		"PanelAgenda", "PanelAmigos", "PanelBloqueado", "PanelBusqueda", "PanelComentarioNuevo", "PanelConfiguracion", "PanelConfiguracionEsp",
		"PanelConfiguracionUsu", "PanelConsulta", "PanelConversacion", "PanelDatosUsuario", "PanelEspecialistaAmigo", "PanelFiltro",
		"PanelInformacion", "PanelNuevaRespuesta", "PanelNuevoComentario", "PanelRespuestaNueva", "PanelUsuarioAmigo", "PanelVerFoto",
		"PopUp", "PopUpBloquear", "PopUpDesBloquear", "PopUpTxikia", "popUpMapa", "popUpTokens", "panelMensaje", "TitleBarFoto", "TitleBarLink",
		"BotoiakElCom", "BotoiakElComEspAmigo", "BotoiakElComUsuAmigo", "BotoiakElComUsuario", "BotoiakElPost", "BotoiakBorrarEvento",
		"CampoVacio", "ContrasenaCorta", "ContrasenaNoCoincide", "DatosCorrecto", "EliminarPostTXT", "EliminarComTXT", "EnviarCorrecto",
		"ErrorCondiciones", "ErrorEnviar", "ErrorGuardar", "FormatoData", "NoAceptaCondiciones", "SolicitudCancelar", "SolicitudEnviada",
		"BorrarEventoTXT", "PanelBusquedaUsuario", "PanelBusquedaEspecialista"
	};

	/// <summary>Badges and markers of prefabs and panels that the scene holds hidden (the scripts only switch them on), as "object/child/...".</summary>
	public static readonly string[] PartesOcultas =
	{
		"PrefabUsuarios/0", "PrefabUsuarios/1", "PrefabUsuarios/2", "PrefabAfinidad/4", "PanelEspecialistaAmigo/0/0/3/0"
	};

	/// <summary>
	/// Signs the member in against the server (base address) and builds the main scene; the first
	/// frame then starts the app. The device's data folder is datos.
	/// </summary>
	public static UserData Cargar(string servidor, int miembro, string datos)
	{
		servidor = servidor.TrimEnd('/');
		Player.Reset();
		Application.persistentDataPath = datos;
		Directory.CreateDirectory(datos);
		Player.HostMap["maps.googleapis.com"] = servidor;

		// Sign-in stand-in: the sign-in scene leaves the member's record on "User_Control".
		var userControl = new GameObject("User_Control");
		UserData user = userControl.AddComponent<UserData>();
		using (var http = new HttpClient())
			JsonUtility.FromJsonOverwrite(http.GetStringAsync(servidor + "/IniciarSesion?codigo=" + miembro).GetAwaiter().GetResult(), user);
		user.mainPath = servidor + "/";
		user.mainPathImagenes = servidor + "/";
		PlayerPrefs.SetString("usuario", user.codigo);

		foreach (string nombre in Ocultos) UnityEngine.Scene.Object(nombre).SetActive(false);
		foreach (string parte in PartesOcultas) Parte(parte).gameObject.SetActive(false);

		var idioma = new GameObject("LanguageSystem");
		idioma.AddComponent<MenuLanguageSelect>();
		new GameObject("Bienvenida").AddComponent<Bienvenida>();
		new GameObject("Notificaciones").AddComponent<UTNotifications.SydarenNotifications>();

		var agenda = UnityEngine.Scene.Object("PanelAgenda");
		agenda.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).gameObject.AddComponent<CalendarController>();
		Eventos eventos = agenda.transform.GetChild(1).gameObject.AddComponent<Eventos>();
		agenda.transform.GetChild(2).gameObject.AddComponent<DetalleEvento>();
		FiltroAgenda filtroAgenda = agenda.transform.GetChild(3).gameObject.AddComponent<FiltroAgenda>();
		eventos.dropD = new GameObject("dropD").AddComponent<Dropdown>();
		filtroAgenda.dropD = new GameObject("dropD").AddComponent<Dropdown>();
		// The event form and the agenda filter each hold their own interest list, town field and suggestion panel.
		eventos.ContainerAfinidades = new GameObject("ContainerAfinidades");
		filtroAgenda.containerAfinidades = new GameObject("containerAfinidades");
		eventos.ciudad = new GameObject("ciudad");
		filtroAgenda.ciudad = new GameObject("ciudad");
		eventos.PanelBusqueda = new GameObject("PanelBusqueda");
		filtroAgenda.PanelBusqueda = new GameObject("PanelBusqueda");
		eventos.PanelBusqueda.SetActive(false);
		filtroAgenda.PanelBusqueda.SetActive(false);
		// The form's day cell: a selection marker and the day's label; its delete button; its message panel: the four messages.
		UnityEngine.Scene.Object("botonBorrar").transform.GetChild(0).GetChild(0).name = "bBorrarEvento";
		UnityEngine.Scene.Object("_itemCE").transform.GetChild(0).gameObject.SetActive(false);
		UnityEngine.Scene.Object("_itemCE").transform.GetChild(1).gameObject.AddComponent<Text>();
		string[] mensajes = { "Rellena el título, la descripción y la fecha.", "La hora de fin es anterior a la de inicio.", "Evento guardado.", "No se ha podido guardar el evento." };
		for (int i = 0; i < mensajes.Length; i++)
			UnityEngine.Scene.Object("panelMensaje").transform.GetChild(1).GetChild(i).gameObject.AddComponent<Text>().text = mensajes[i];
		// Page 1 of the paged view holds its three parts (the main bar checks its last one when leaving the agenda).
		UnityEngine.Scene.Object("PanelGeneral").transform.GetChild(0).GetChild(0).GetChild(0).GetChild(1).GetChild(2);
		// The agenda's button bar holds eleven buttons; the form, the detail and the filter start hidden behind the calendar.
		agenda.transform.GetChild(4).GetChild(10);
		// The hidden agenda's scripts hold their scene references from the start, as the scene keeps them.
		agenda.SetActive(true);
		agenda.SetActive(false);
		for (int i = 1; i <= 3; i++) agenda.transform.GetChild(i).gameObject.SetActive(false);

		// The two union cards sit in the content of their two-page scroll view, three levels down.
		Transform contenidoUnion = UnityEngine.Scene.Object("scrolWiew").transform.GetChild(0).GetChild(0);
		UnityEngine.Scene.Object("PanelUnion").transform.SetParent(contenidoUnion, false);
		UnityEngine.Scene.Object("PanelUnion2").transform.SetParent(contenidoUnion, false);

		// The main object is built inactive and switched on once wired, as a scene load wakes it.
		var principal = new GameObject("CargaDatosPrincipal");
		principal.SetActive(false);
		principal.AddComponent<Principal>();
		principal.AddComponent<HomeUsuario>();
		principal.AddComponent<DatosUsuario>();
		principal.AddComponent<HomeUsuarioAmigo>();
		principal.AddComponent<HomeEspecialistaAmigo>();
		UTNotifications.Chats chats = principal.AddComponent<UTNotifications.Chats>();
		principal.AddComponent<HomePrivolor>();
		principal.AddComponent<Afinidades>();
		Configuracion configuracion = principal.AddComponent<Configuracion>();
		principal.AddComponent<Usuarios>();
		principal.AddComponent<Amigos>();
		Filtro filtro = principal.AddComponent<Filtro>();
		principal.AddComponent<FiltroEspecialistasConsultas>();
		principal.AddComponent<UnionAlmica>();
		principal.AddComponent<Comentarios>();
		principal.AddComponent<DatosServicioOnline>();
		Consultas consultas = principal.AddComponent<Consultas>();
		MyIAPManager iap = principal.AddComponent<MyIAPManager>();
		principal.AddComponent<Informacion>();
		principal.AddComponent<IAPDemo>();
		// Chats and Consultas each hold their own list and link field.
		chats.ContainerLista = new GameObject("ContainerLista");
		consultas.ContainerLista = new GameObject("ContainerLista");
		consultas.linkBerria = new GameObject("linkBerria").AddComponent<InputField>();
		filtro.dropD = new GameObject("dropD").AddComponent<Dropdown>();
		// The member filter's age slider: its handles at the ends of the app's range (16 to 100), their values shown in its two labels.
		var edades = UnityEngine.Scene.Object("MaxMinSlider").AddComponent<CustomUiElements.MinMaxSlider>();
		Parte("MaxMinSlider/0").gameObject.AddComponent<CustomUiElements.MinimumSlider>().value = 16;
		Parte("MaxMinSlider/1").gameObject.AddComponent<CustomUiElements.MaximumSlider>().value = 100;
		edades.MinimumIndicator = Parte("IndicatorMax/0/0").gameObject.AddComponent<Text>();
		edades.MaximumIndicator = UnityEngine.Scene.Object("IndicatorMax").AddComponent<Text>();
		// The member, chat and consultation lists start scrolled to the top.
		foreach (string lista in new[] { "listScroll/0", "PanelConsultasEsp/0/0", "PanelConsultasUsu/1/0", "PanelConsultasUsu/2/0" })
			Parte(lista).GetComponent<Scrollbar>().value = 1f;
		// The block popup's reasons start as resetBloqueo leaves them: the first on, "no report" (1) and the second (2) off.
		for (int i = 1; i <= 2; i++) Parte("Toggles/" + i).GetComponent<Toggle>().isOn = false;
		// The specialist's service form holds its 13 rows: eleven fields, the conditions row and one more.
		Parte("PanelConfiguracionEsp/3/0/0/3/1/1/0/1/12");
		// The store's prices of the token packs, as the host's store configuration holds them (purchases still answer unpaid).
		UnityEngine.Purchasing.UnityPurchasing.Prices["1tokens"] = "0,99";
		UnityEngine.Purchasing.UnityPurchasing.Prices["3tokens"] = "2,99";
		UnityEngine.Purchasing.UnityPurchasing.Prices["5tokens"] = "4,99";
		// The consultation panels are pages of the main snap scroll (the token popup goes beside them); the
		// message field is the consultation panel's input.
		Transform paginaConsultas = UnityEngine.Scene.Object("PanelGeneral").transform.GetChild(0).GetChild(0).GetChild(0).GetChild(1);
		UnityEngine.Scene.Object("PanelConsultasUsu").transform.SetParent(paginaConsultas, false);
		UnityEngine.Scene.Object("PanelConsultasEsp").transform.SetParent(paginaConsultas, false);
		consultas.mezuBerria = UnityEngine.Scene.Object("PanelConsulta").transform.GetChild(2).GetChild(0).gameObject.AddComponent<InputField>();
		// A prefab with a script is an asset out of the scene: it sits under an inactive holder, so only its copies wake.
		var prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		iap.compraCallback = new GameObject("compraCallback");
		iap.compraCallback.transform.SetParent(prefabs.transform, false);
		iap.compraCallback.AddComponent<ComprasCallback>();
		configuracion.filtroAgenda = filtroAgenda;
		filtro.ContainerAfinidades = new GameObject("ContainerAfinidades");
		EscenaMuro.Montar(principal);
		EscenaNombres.Montar();
		principal.SetActive(true);
		return user;
	}

	/// <summary>A part of a scene object, as "object/child/...".</summary>
	public static Transform Parte(string parte)
	{
		string[] ruta = parte.Split('/');
		Transform t = UnityEngine.Scene.Object(ruta[0]).transform;
		foreach (string hijo in ruta.Skip(1)) t = t.GetChild(int.Parse(hijo));
		return t;
	}

	/// <summary>What the screen shows: the texts of the active Text and TextMeshPro components, in scene order.</summary>
	public static string[] Pantalla()
	{
		return Resources.FindObjectsOfTypeAll<MaskableGraphic>()
			.Where(t => t.gameObject.activeInHierarchy)
			.Select(t => t is Text texto ? texto.text : t is TMPro.TMP_Text tmp ? tmp.text : string.Empty)
			.Where(t => t != string.Empty).ToArray();
	}
}
