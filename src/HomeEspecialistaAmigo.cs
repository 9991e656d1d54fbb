/*
 * Shows another user's profile inside PanelEspecialistaAmigo and handles the buttons on it.
 * loadEspecialistaAmigo fills the header, stars, affinities, description and pictures through a
 * chain of web requests, and near its end stores the profile in listUsuarioData, whose d[0] the
 * later actions read. Comments are fetched as one full list and shown ten at a time by
 * loadComentarios; KargatuGehiago, started from LateUpdate, asks for the next ten, and LateUpdate
 * also re-lays out each comment card every frame. Buttons route through OnClick, which splits the
 * clicked object's name on '-' into an action and its arguments, so the names the builders give to
 * instantiated objects carry the data OnClick needs. Chat and consultation views are built into
 * panels owned by the Chats and Consultas components, and pictures go through the same
 * read-cache-or-download steps keyed by RutaLocal.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using TMPro;

/// <summary>
/// Start must run before any coroutine or OnClick here, because it fills all the collaborator
/// fields. The inspector fields must point at objects whose child order matches the fixed GetChild
/// indices used throughout, since nothing is looked up by name inside the panels.
/// </summary>
public class HomeEspecialistaAmigo : MonoBehaviour {

	/// <summary>
	/// Source of the server base paths (mainPath for data, mainPathImagenes for pictures) and of
	/// the current user's codigo, idioma and roleCod, which are put into the query strings.
	/// </summary>
	UserData user;
	/// <summary>
	/// Supplies the shared text cleanup (DecodeEncodedNonAsciiCharacters, StripHTML), date parsing,
	/// the default sprite and the loading panel switches used by the coroutines below.
	/// </summary>
	Principal principal;
	HomePrivolor homePrivolor;
	HomeUsuario homeUsuario;
	HomeUsuarioAmigo homeUsuarioAmigo;
	DatosUsuario datosUsuario;
	Afinidades afinidades;
	Configuracion configuracion;
	/// <summary>
	/// Its panels, prefabs, ContainerMensajes and listMensajesData are filled by loadChatAmigo; the
	/// messages are written into that component's state, not into this one.
	/// </summary>
	UTNotifications.Chats chats;
	Usuarios usuarios;
	/// <summary>
	/// Shown together with the reply deletion popup in OnClick and hidden again at the start of
	/// EliminarRespuesta.
	/// </summary>
	public GameObject BotoiakElComEspAmigo;
	/// <summary>
	/// Avatar sprite of the profile being viewed. loadEspecialistaAmigo sets it, and it is reused
	/// for the chat header in loadChatAmigo and for PanelUnion in CargarUsuarioUnion. It stays null
	/// until the first profile load, and CargarUsuarioUnion then uses the default sprite.
	/// </summary>
	Sprite spriteToUseIru;
	Comentarios comentarios;
	DatosServicioOnline datosServicioOnline;
	Consultas consultas;
	public GameObject PanelUnion;

	/// <summary>
	/// The current user's own rating of this profile, in stars. It is -1 until loadPuntos runs,
	/// which stores half the server value, or 0 when the reply does not parse. GehituPuntuak treats
	/// 0 as "not rated yet" and sends an insert instead of an update.
	/// </summary>
	int Puntuak = -1;
	/// <summary>
	/// Copies of the blok, esp and uni arguments of the last loadEspecialistaAmigo call, written
	/// into the chat header's button name so the same state travels with it.
	/// </summary>
	string egoera = string.Empty, role = string.Empty, union = string.Empty;
	/// <summary>
	/// Match percentage of the viewed profile as a fraction, for example porcentaje 87 gives 0.87.
	/// It feeds the header fill bar and is reused later by CargarUsuarioUnion.
	/// </summary>
	decimal dec = 0;

	/// <summary>
	/// JsonUtility cannot parse a bare top-level array, so each response is first reshaped into an
	/// object whose list sits in a field named d, and the list field of each wrapper class must
	/// keep that name.
	/// </summary>
	[System.Serializable]
	public class DataComentarios{
		public List<ItemComentario> d;
	}
	[System.Serializable]
	public class ItemComentario{
		public int Codigo;
        public int codUsuario;
        public string Comentario;
		public int MeGustas;
		public int Respuestas;
		public string Imagen, Link;
		public int nikMegusta;

	}
	DataComentarios listComentariosData;
	[System.Serializable]
	public class DataRespuestas{
		public List<ItemRespuesta> d;
	}
	[System.Serializable]
	public class ItemRespuesta{
		public int codUsuario;
        public string Respuesta;
		public int codigo;
		public string avatar;
		public string EGOERAUNION, EGOERA;
		public int rolecod;
	}
	DataRespuestas listRespuestasData;
	[System.Serializable]
	public class DataUsuario{
		public List<ItemUsuario> d;
	}
	[System.Serializable]
	public class ItemUsuario{
		public int codigo;
		public string nombre;
		public string ubicacion;
		public string fechaNacimiento;
		public int roleCod;
		public string avatar, fondo;
		public int porcentaje;
		public int senderoNatal;
		public string compatibilidad;
		public string pueblo;
		public string estado;
		public string EGOERA;
		public string EGOERAUNION;
	}
	/// <summary>
	/// Replaced only near the end of loadEspecialistaAmigo, after several requests. Until then it
	/// holds the previous profile or null, and handlers such as OnClick, GehituPuntuak and
	/// CargarUsuarioUnion index d[0] directly.
	/// </summary>
	DataUsuario listUsuarioData;
	[System.Serializable]
	public class DataAfinidadesUsuario{
		public List<ItemAfinidadUsuario> d;
	}
	[System.Serializable]
	public class ItemAfinidadUsuario{
		public int codAfinidad;
		public string texto;
	}
	DataAfinidadesUsuario listAfinidadesUsuarioData;
	[System.Serializable]
	public class DataPuntosDatos{
		public List<ItemPuntosDatos> d;
	}
	[System.Serializable]
	public class ItemPuntosDatos{
		public float media;
		public int votos;
	}
	public DataPuntosDatos listPuntosDatosData;
	[System.Serializable]
	public class DataEgoera{
		public List<ItemEgoera> d;
	}
	[System.Serializable]
	public class ItemEgoera{
		public string EGOERA;
		public string rolecod;
	}

	public GameObject PanelEspecialistaAmigo;
    bool bukatu = false;
	public Sprite spriteToUse;
	public GameObject PanelGeneral, PanelNuevoComentario, PanelNuevaRespuesta, PanelHomePrivolor, PanelConfiguracion, PrefabComentario, PrefabRespuesta, PrefabRespuestaEliminar, PrefabSiguiente, PrefabAfinidad,
		ContainerComentarios, ContainerAfinidades;
	public UnityEngine.UI.Text SolicitudCancelar;
	public GameObject botoiak, PopUp, PopUpTxikia;
    public UnityEngine.UI.Text ErrorEnviar, EnviarCorrecto, CampoVacio;
	public GameObject Respuesta;
    public Font fontNormala, fontNegrita;
	/// <summary>
	/// Each holds only the most recently instantiated object of its kind and is overwritten on
	/// every loop pass, so it must not be relied on after the coroutine that set it moves on.
	/// </summary>
	GameObject instComentario, instSiguiente, instRespuesta;
	public GameObject Estrellas;
	public UnityEngine.UI.Text Media, ZenbatPuntu;

    // Use this for initialization
    void Start () {
		// GameObject.Find returns null when no object has that name, and the chained GetComponent
		// then throws. Every collaborator except user lives on the CargaDatosPrincipal object.
		user = GameObject.Find ("User_Control").GetComponent<UserData> ();
		principal = GameObject.Find ("CargaDatosPrincipal").GetComponent<Principal>();
		homePrivolor = GameObject.Find ("CargaDatosPrincipal").GetComponent<HomePrivolor> ();
		homeUsuarioAmigo = GameObject.Find ("CargaDatosPrincipal").GetComponent<HomeUsuarioAmigo> ();
		datosUsuario = GameObject.Find ("CargaDatosPrincipal").GetComponent<DatosUsuario>();
		afinidades = GameObject.Find ("CargaDatosPrincipal").GetComponent<Afinidades>();
		configuracion = GameObject.Find ("CargaDatosPrincipal").GetComponent<Configuracion>();
		chats = GameObject.Find ("CargaDatosPrincipal").GetComponent<UTNotifications.Chats>();
		usuarios = GameObject.Find ("CargaDatosPrincipal").GetComponent<Usuarios>();
		comentarios = GameObject.Find ("CargaDatosPrincipal").GetComponent<Comentarios>();
		datosServicioOnline = GameObject.Find ("CargaDatosPrincipal").GetComponent<DatosServicioOnline>();
		consultas = GameObject.Find ("CargaDatosPrincipal").GetComponent<Consultas> ();
    }

	// Update is called once per frame
	void Update () {
    }

	/// <summary>
	/// Index of the next comment page KargatuGehiago will request. loadComentarios resets it to 1
	/// whenever page 0 is loaded.
	/// </summary>
	public int skrolZenb = 1;          // isnertar izango dituen datuen urruntasuna
	public RectTransform scrollComentariosEspecialista;
	public Scrollbar sb;
	public GameObject panelAgenda;
	public GameObject bMiPerfil;

	/// <summary>
	/// Infinite scroll for comments, started from LateUpdate whenever the comments page is showing.
	/// </summary>
	IEnumerator KargatuGehiago()
	{
		// Loads more only when the scrollbar sits at value 0 and the container holds exactly 10
		// per page loaded so far, which means the last page came back full. Example: page 0 adds
		// 10 children, 10 equals 10*1, so page 1 is requested. If page 1 adds only 5, 15 never
		// equals 20 and loading stops.
		if (scrollComentariosEspecialista.transform.GetChild (0).GetComponent<Scrollbar> ().value == 0 && ContainerComentarios.transform.childCount == 10 * skrolZenb && listUsuarioData.d.Count > 0) {
			StartCoroutine (loadComentarios(skrolZenb, listUsuarioData.d[0].codigo + string.Empty));
			// Incremented at once, before the new page's children arrive, so on the following
			// frames the child count no longer matches 10*skrolZenb and the same page is not
			// requested again while it is loading.
			skrolZenb++;
		}
		// Yielding a plain value makes the coroutine wait one frame and then end.
		yield return false;
	}

	/// <summary>
	/// Runs every frame after Update. It triggers paging and then re-lays out every comment card,
	/// because card sizes depend on which optional children (picture, link) each comment kept.
	/// </summary>
	void LateUpdate() {
        // Page 2 of the ScrollSnapRect inside PanelGeneral is the one this check treats as the
        // comments view.
        if (PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>()._currentPage == 2 && PanelEspecialistaAmigo.activeSelf) {
			StartCoroutine (KargatuGehiago());
		}
        if (PanelEspecialistaAmigo.activeSelf) {
			// Setting the flag to true and back to false changes the property twice, which marks
			// the layout group dirty so Unity lays it out again, while leaving the final value
			// false.
			PanelEspecialistaAmigo.transform.GetChild (2).GetChild (0).GetChild (1).GetComponent<VerticalLayoutGroup> ().childForceExpandHeight = true;
			PanelEspecialistaAmigo.transform.GetChild (2).GetChild (0).GetChild (1).GetComponent<VerticalLayoutGroup> ().childForceExpandHeight = false;
			int count = ContainerComentarios.transform.childCount;
			// Number of cards to adjust. With no children it stays -1 and the loop is skipped. A
			// trailing child whose name contains PrefabSiguiente is left out because it does not
			// have the comment card's structure.
			int dif = -1;
			if (count > 0) {
                if (ContainerComentarios.transform.GetChild (count-1).name.Contains("PrefabSiguiente")) {
					dif = ContainerComentarios.transform.childCount - 1;
				} else{
					dif = ContainerComentarios.transform.childCount;
				}
			}
			for (int l = 0; l < dif; l++) {
                // Child 0 of a card is its row, and the row's last child is the text block built
                // by loadComentarios. When the text block has only one child, its link child was
                // destroyed, so the row gets bottom padding 43 instead of 100.
                if (ContainerComentarios.transform.GetChild (l).GetChild (0).GetChild (ContainerComentarios.transform.GetChild (l).GetChild (0).childCount - 1).childCount == 1) {
					ContainerComentarios.transform.GetChild (l).GetChild (0).GetComponent<HorizontalLayoutGroup> ().padding.bottom = 43;
				} else{
					ContainerComentarios.transform.GetChild (l).GetChild (0).GetComponent<HorizontalLayoutGroup> ().padding.bottom = 100;
				}
				// A row with a single child means the picture was destroyed, so the text block is
				// its only child. It is widened to 725 and its action row is sized 753 by 100.
				if (ContainerComentarios.transform.GetChild (l).GetChild (0).childCount==1) {
					ContainerComentarios.transform.GetChild (l).GetChild (0).GetChild (ContainerComentarios.transform.GetChild (l).GetChild (0).childCount - 1).GetComponent<RectTransform>().sizeDelta=new Vector2(725f,ContainerComentarios.transform.GetChild (l).GetChild (0).GetChild (ContainerComentarios.transform.GetChild (l).GetChild (0).childCount - 1).GetComponent<RectTransform>().rect.height);
					ContainerComentarios.transform.GetChild (l).GetChild (0).GetChild (0).GetChild(0).GetComponent<RectTransform> ().sizeDelta = new Vector2 (753f, 100f);
					// With two children the text block still has its link, which is placed at x 25
					// and top, with the action row pushed 100 lower. Without the link the action
					// row takes the top position.
					if (ContainerComentarios.transform.GetChild (l).GetChild (0).GetChild (0).childCount == 2) {
						ContainerComentarios.transform.GetChild (l).GetChild (0).GetChild (0).GetChild (1).GetComponent<RectTransform> ().anchoredPosition =new Vector3(25f,0f,0f);
						ContainerComentarios.transform.GetChild (l).GetChild (0).GetChild (0).GetChild (0).GetComponent<RectTransform> ().anchoredPosition = new Vector3 (25f,-100f,0f);
						ContainerComentarios.transform.GetChild (l).GetChild (0).GetChild (0).GetChild (1).GetComponent<RectTransform> ().sizeDelta = new Vector2 (753f, 100f);
					} else{
						ContainerComentarios.transform.GetChild (l).GetChild (0).GetChild (ContainerComentarios.transform.GetChild (l).GetChild (0).childCount - 1).GetChild (0).GetComponent<RectTransform> ().anchoredPosition = new Vector3 (25f, 0f, 0f);
					}
				}else{
					// Cards that keep a picture: a text block shorter than 150 gets its action row
					// (and link, if present) placed with fixed local positions at x 551.88, so
					// they sit under the text next to the picture.
					if (ContainerComentarios.transform.GetChild (l).GetChild (0).GetChild (ContainerComentarios.transform.GetChild (l).GetChild (0).childCount - 1).GetComponent<RectTransform>().rect.height<150f) {
						if (ContainerComentarios.transform.GetChild (l).GetChild (0).GetChild (ContainerComentarios.transform.GetChild (l).GetChild (0).childCount - 1).childCount == 2) {
							ContainerComentarios.transform.GetChild (l).GetChild (0).GetChild (ContainerComentarios.transform.GetChild (l).GetChild (0).childCount - 1).GetChild (1).GetComponent<RectTransform> ().localPosition = new Vector3 (551.88f, -150f, 0f);
							ContainerComentarios.transform.GetChild (l).GetChild (0).GetChild (ContainerComentarios.transform.GetChild (l).GetChild (0).childCount - 1).GetChild (0).GetComponent<RectTransform> ().localPosition = new Vector3 (551.88f, -207f, 0f);
						} else{
							ContainerComentarios.transform.GetChild (l).GetChild (0).GetChild (ContainerComentarios.transform.GetChild (l).GetChild (0).childCount - 1).GetChild (0).GetComponent<RectTransform> ().localPosition = new Vector3 (551.88f, -150f, 0f);
						}
					} else{
						// Taller text blocks instead anchor the action row at 0 or -57, depending
						// on whether a link sits above it.
						if (ContainerComentarios.transform.GetChild (l).GetChild (0).GetChild (ContainerComentarios.transform.GetChild (l).GetChild (0).childCount - 1).childCount == 2) {
							ContainerComentarios.transform.GetChild (l).GetChild (0).GetChild (ContainerComentarios.transform.GetChild (l).GetChild (0).childCount - 1).GetChild (0).GetComponent<RectTransform> ().anchoredPosition = new Vector3 (0f, -57f, 0f);
							ContainerComentarios.transform.GetChild (l).GetChild (0).GetChild (ContainerComentarios.transform.GetChild (l).GetChild (0).childCount - 1).GetChild (1).GetComponent<RectTransform> ().anchoredPosition = new Vector3 (0f, 0f, 0f);
						} else {
							ContainerComentarios.transform.GetChild (l).GetChild (0).GetChild (ContainerComentarios.transform.GetChild (l).GetChild (0).childCount - 1).GetChild (0).GetComponent<RectTransform> ().anchoredPosition = new Vector3 (0f, 0f, 0f);
						}
					}
				}
                // Both branches do the same toggle. Whether or not the replies panel (child 1) is
                // open, the card's vertical layout is forced to rebuild so its height follows the
                // replies.
                if(ContainerComentarios.transform.GetChild(l).GetChild(1).gameObject.activeSelf){
					ContainerComentarios.transform.GetChild(l).GetComponent<VerticalLayoutGroup>().childForceExpandHeight = true;
					ContainerComentarios.transform.GetChild(l).GetComponent<VerticalLayoutGroup>().childForceExpandHeight = false;
				} else{
					ContainerComentarios.transform.GetChild(l).GetComponent<VerticalLayoutGroup>().childForceExpandHeight = true;
					ContainerComentarios.transform.GetChild(l).GetComponent<VerticalLayoutGroup>().childForceExpandHeight = false;
					}
				// Each reply whose text is shorter than 90 is given a 737 by 90 size, so short
				// replies keep a minimum height.
				for(int p=0;p<ContainerComentarios.transform.GetChild(l).GetChild(1).childCount;p++){
					if(ContainerComentarios.transform.GetChild(l).GetChild(1).GetChild(p).GetChild (0).GetComponent<RectTransform> ().rect.height < 90f){
						ContainerComentarios.transform.GetChild(l).GetChild(1).GetChild(p).GetComponent<RectTransform>().sizeDelta =
							new Vector2(737f,90f);
                    }
                }
			}
		}
    }

	/// <summary>
	/// Builds one page of 30 chat messages with the viewed user. ind is only passed along into the
	/// next-page button's name, and startIndex is the page number. The caller clears
	/// chats.ContainerMensajes before page 0.
	/// </summary>
	IEnumerator loadChatAmigo(int ind, int startIndex){
		if(listUsuarioData.d.Count>0){
			chats.PanelConversacion.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = spriteToUseIru;
			// The header's button name carries the friend code and the stored egoera, role and
			// union values, dash-separated like the other button names read by OnClick handlers.
			chats.PanelConversacion.transform.GetChild(0).GetChild(0).name = "bUsuario-"+listUsuarioData.d[0].codigo+"-"+egoera+"-"+role+"-"+union;
			chats.PanelConversacion.transform.GetChild(1).GetComponent<Image>().sprite = spriteToUseIru;
			chats.PanelConversacion.transform.GetChild(0).GetChild(1).GetComponent<Text>().text = listUsuarioData.d[0].nombre;
			chats.PanelConversacion.transform.GetChild(0).GetChild(2).name = "bBloquear-"+listUsuarioData.d[0].codigo;
			// First request: the conversation code between the current user and this profile. The
			// second request then loads that conversation's messages.
			UnityWebRequest wloadCod=UnityWebRequest.Get(user.mainPath+"Get_cod_conversacion?codUsuario="+user.codigo+"&codAmigo="+listUsuarioData.d[0].codigo);  
			yield return wloadCod.SendWebRequest();
			string tempCode = wloadCod.downloadHandler.text;
			// Line breaks become the saltoLinea marker and tabs tabulaZioa, backslashes are
			// dropped, and a quoted array "[...]" loses its outer quotes, so an array sent as a
			// string inside d becomes a real JSON array.
			tempCode = tempCode.Replace("\r\n", "saltoLinea").Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea").Replace("\r", string.Empty).Replace("\t", "tabulaZioa").Replace("\\", string.Empty).Replace("]\"", "]").Replace("\"[", "[");
            // Strips braces, quotes and the d: key to leave the bare value. Example: a reply
            // shaped {"d":"57"} becomes 57, and {"d":null} becomes null.
            tempCode = tempCode.Replace("{", string.Empty).Replace("}", string.Empty).Replace("\"", string.Empty).Replace("d:", string.Empty);
			// When there is no conversation code, no messages are loaded, but the panel still
			// opens further down with null in its name.
			if(tempCode.Contains("null")){
			} else{
				UnityWebRequest wloadConversacion=UnityWebRequest.Get(user.mainPath+"Get_conversacion?codConversacion="+tempCode+string.Empty);  
				yield return wloadConversacion.SendWebRequest();
				string temp = wloadConversacion.downloadHandler.text;
				temp = principal.DecodeEncodedNonAsciiCharacters(temp);
				temp = principal.StripHTML(temp);
				// Same cleanup as before, plus literal \n sequences are turned into saltoLinea.
				temp = temp.Replace("\r\n", "saltoLinea").Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea").Replace("\\n", "saltoLinea").Replace("\r", string.Empty).Replace("\t", "tabulaZioa").Replace("\\", string.Empty).Replace("]\"", "]").Replace("\"[", "[");
				chats.listMensajesData = JsonUtility.FromJson<UTNotifications.Chats.DataMensaje>(temp);
				if(chats.listMensajesData!=null){
                    GameObject instMensaje;
                    // Pages of 30. A full page is built and followed by a next button only while
                    // more messages remain after it. Example with 60 messages: page 0 builds items
                    // 0 to 29 plus the button, and page 1 fails 60 > 60, so it takes the else
                    // branch and builds 30 to 59 with no button.
                    if (chats.listMensajesData.d.Count > startIndex * 30 + 30){
                        for (int i = startIndex * 30; i < startIndex * 30 + 30; i++){
							
							// Messages whose codUsuario is the current user use the user prefabs
							// (content under child 0). All others use the friend prefabs (content
							// under child 1). int.Parse throws if user.codigo is not numeric.
							if (chats.listMensajesData.d[i].codUsuario == int.Parse(user.codigo)) {
								// A link message is checked before picture and text. The ComIlla
								// token is turned back into a double quote, and the button name
								// bIrekiLink- plus the link is what OnClick receives.
								if (chats.listMensajesData.d[i].link != string.Empty) {
									instMensaje = Instantiate (chats.PrefabChatUsuarioLink, this.transform.position, Quaternion.identity);
									instMensaje.transform.GetChild (0).GetChild (0).GetChild(0).GetComponent<TextMeshProUGUI> ().SetText (chats.listMensajesData.d[i].link.Replace ("ComIlla", "\""));
									instMensaje.transform.GetChild (0).GetChild (0).GetChild(0).name = "bIrekiLink-" + chats.listMensajesData.d[i].link.Replace ("ComIlla", "\"");
									instMensaje.transform.GetChild (0).GetChild (0).GetChild(0).GetComponent<Button> ().onClick.AddListener (() => {OnClick ();});
								} else if (chats.listMensajesData.d [i].imagen != string.Empty) {
									instMensaje = Instantiate (chats.PrefabChatUsuarioFoto, this.transform.position, Quaternion.identity);
									string argazki = user.mainPathImagenes + "idcontent/chat/" + chats.listMensajesData.d [i].imagen.Replace ("ComIlla", "\"");
                                    // Pictures are read from the local cache first. Only when no
                                    // cached file exists is the picture downloaded and then saved,
                                    // so each picture is fetched from the server once.
                                    if (File.Exists(RutaLocal(chats.listMensajesData.d[i].imagen))){
										byte[] fileData = File.ReadAllBytes (RutaLocal(chats.listMensajesData.d [i].imagen));
										// The 8 by 8 size is only a starting size; LoadImage
										// resizes the texture to the decoded picture.
										Texture2D mitexture = new Texture2D(8, 8);
										mitexture.LoadImage (fileData);
										Sprite spriteToUse = Sprite.Create (mitexture, new Rect (0, 0, mitexture.width, mitexture.height), new Vector2 (0, 0), 100.0f);
										instMensaje.transform.GetChild (0).GetChild (0).GetChild(0).GetComponent<Image> ().sprite = spriteToUse;
										instMensaje.transform.GetChild (0).GetChild (0).GetChild(0).GetComponent<Image> ().preserveAspect = true;
										instMensaje.transform.GetChild (0).GetChild (0).GetChild(0).name = "bIrekiFoto-";
                                    } else{
										// The coroutine waits here for the download. If it fails,
										// the message keeps its prefab picture and nothing is
										// cached.
										WWW www = new WWW(argazki);
										yield return www;
										if(www.error == null)
										{
                                            Texture2D mitexture;
                                            try{
												// The picture is loaded into an RGB24 texture first
												// and, if that throws, into ARGB32, which also keeps
												// an alpha channel.
												mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
												www.LoadImageIntoTexture(mitexture);
                                            }           // 24
                                            catch{
												mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
												www.LoadImageIntoTexture(mitexture);
                                            }           // 32
                                            // The cache always stores PNG bytes under the original
                                            // file name. LoadImage decodes from the bytes
                                            // themselves, so a .jpg name holding PNG data still
                                            // loads.
                                            byte[] pngFile = mitexture.EncodeToPNG(); 
											File.WriteAllBytes(RutaLocal(chats.listMensajesData.d[i].imagen.Replace ("ComIlla", "\"")), pngFile);
											Sprite spriteToUse = Sprite.Create (mitexture, new Rect (0, 0, mitexture.width, mitexture.height), new Vector2 (0, 0), 100.0f);
											instMensaje.transform.GetChild (0).GetChild (0).GetChild(0).GetComponent<Image> ().sprite = spriteToUse;
											instMensaje.transform.GetChild (0).GetChild (0).GetChild(0).GetComponent<Image> ().preserveAspect = true;
											instMensaje.transform.GetChild (0).GetChild (0).GetChild(0).name = "bIrekiFoto-";
                                        }
                                    }
								} else {
									// Plain text message. The text is set without turning
									// saltoLinea back into a line break.
									instMensaje = Instantiate (chats.PrefabChatUsuario, this.transform.position, Quaternion.identity);
									instMensaje.transform.GetChild (0).GetChild (0).GetChild(0).GetComponent<Text>().text = chats.listMensajesData.d[i].mensaje.Replace ("ComIlla", "\"");
								}
							}  else {
								// Friend messages in full pages also handle video: the whole
								// prefab becomes the button, and its name irekiBideoa- plus the
								// video value is what OnClick reads.
								if (chats.listMensajesData.d [i].link != string.Empty) {
									instMensaje = Instantiate (chats.PrefabChatAmigoLink, this.transform.position, Quaternion.identity);
									instMensaje.transform.GetChild (0).GetChild (1).GetChild(0).GetComponent<TextMeshProUGUI>().text = chats.listMensajesData.d[i].link.Replace ("ComIlla", "\"");
									instMensaje.transform.GetChild (0).GetChild (1).GetChild(0).name = "bIrekiLink-" + chats.listMensajesData.d[i].link.Replace ("ComIlla", "\"");
									instMensaje.transform.GetChild (0).GetChild (1).GetChild(0).GetComponent<Button> ().onClick.AddListener (() => {OnClick ();});
								} else if (chats.listMensajesData.d [i].imagen != string.Empty) {
									instMensaje = Instantiate (chats.PrefabChatAmigoFoto, this.transform.position, Quaternion.identity);
									string argazki = user.mainPathImagenes + "idcontent/chat/" + chats.listMensajesData.d [i].imagen.Replace ("ComIlla", "\"");
                                    if (File.Exists(RutaLocal(chats.listMensajesData.d[i].imagen))){
										byte[] fileData = File.ReadAllBytes (RutaLocal(chats.listMensajesData.d [i].imagen));
										Texture2D mitexture = new Texture2D(8, 8);
										mitexture.LoadImage (fileData);
										Sprite spriteToUse = Sprite.Create (mitexture, new Rect (0, 0, mitexture.width, mitexture.height), new Vector2 (0, 0), 100.0f);
										instMensaje.transform.GetChild (0).GetChild (1).GetChild(0).GetComponent<Image> ().sprite = spriteToUse;
										instMensaje.transform.GetChild (0).GetChild (1).GetChild(0).GetComponent<Image> ().preserveAspect = true;
										instMensaje.transform.GetChild (0).GetChild (1).GetChild(0).name = "bIrekiFoto-";
                                    } else{
										WWW www = new WWW(argazki);
										yield return www;
										if(www.error == null)
										{
                                            Texture2D mitexture;
                                            try{
												mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
												www.LoadImageIntoTexture(mitexture);
                                            }           // 24
                                            catch{
												mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
												www.LoadImageIntoTexture(mitexture);
                                            }           // 32
                                            byte[] pngFile = mitexture.EncodeToPNG(); 
											File.WriteAllBytes(RutaLocal(chats.listMensajesData.d[i].imagen.Replace ("ComIlla", "\"")), pngFile);
											Sprite spriteToUse = Sprite.Create (mitexture, new Rect (0, 0, mitexture.width, mitexture.height), new Vector2 (0, 0), 100.0f);
											instMensaje.transform.GetChild (0).GetChild (1).GetChild(0).GetComponent<Image> ().sprite = spriteToUse;
											instMensaje.transform.GetChild (0).GetChild (1).GetChild(0).GetComponent<Image> ().preserveAspect = true;
											instMensaje.transform.GetChild (0).GetChild (1).GetChild(0).name = "bIrekiFoto-";
                                        }
                                    }
								} else if (chats.listMensajesData.d [i].video != string.Empty) {
									instMensaje = Instantiate (chats.PrefabChatAmigoVideo, this.transform.position, Quaternion.identity);
									instMensaje.GetComponent<Button> ().onClick.AddListener (() => {OnClick ();});
									instMensaje.name = "irekiBideoa-" + chats.listMensajesData.d [i].video.Replace ("ComIlla", "\"");
								}else {
									instMensaje = Instantiate (chats.PrefabChatAmigo, this.transform.position, Quaternion.identity);
									instMensaje.transform.GetChild (0).GetChild (1).GetChild(0).GetComponent<Text>().text = chats.listMensajesData.d[i].mensaje.Replace ("ComIlla", "\"");
								}
							}
							// SetParent with false keeps the prefab's local layout values.
							// SetAsFirstSibling puts each new message at the top, so within a page
							// later list items end up above earlier ones.
							instMensaje.transform.SetParent(chats.ContainerMensajes.transform, false);
							instMensaje.transform.SetAsFirstSibling ();
						}
                        // Siguiente
                        instSiguiente = Instantiate(PrefabSiguiente, this.transform.position, Quaternion.identity);
                        // Name format bSiguienteMensajes-<next page>-<ind>. OnClick passes part 2
                        // back as ind and part 1 as startIndex.
                        instSiguiente.transform.GetChild(0).name = "bSiguienteMensajes-" + (startIndex+1) + "-" + ind;
                        instSiguiente.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                        instSiguiente.transform.SetParent(chats.ContainerMensajes.transform, false);
                        instSiguiente.transform.SetAsFirstSibling();
                        // Siguiente
                    } else {
                        // Last or only page: builds from startIndex*30 to the end of the list. An
                        // empty list or a startIndex past the end builds nothing.
                        for (int i = startIndex * 30; i < chats.listMensajesData.d.Count; i++){
							
							if (chats.listMensajesData.d[i].codUsuario == int.Parse(user.codigo)) {
								if (chats.listMensajesData.d [i].link != string.Empty) {
									instMensaje = Instantiate (chats.PrefabChatUsuarioLink, this.transform.position, Quaternion.identity);
									instMensaje.transform.GetChild (0).GetChild (0).GetChild(0).GetComponent<TextMeshProUGUI> ().SetText (chats.listMensajesData.d[i].link.Replace ("ComIlla", "\""));
									instMensaje.transform.GetChild (0).GetChild (0).GetChild(0).name = "bIrekiLink-" + chats.listMensajesData.d[i].link.Replace ("ComIlla", "\"");
									instMensaje.transform.GetChild (0).GetChild (0).GetChild(0).GetComponent<Button> ().onClick.AddListener (() => {OnClick ();});
								} else if (chats.listMensajesData.d [i].imagen != string.Empty) {
									instMensaje = Instantiate (chats.PrefabChatUsuarioFoto, this.transform.position, Quaternion.identity);
									string argazki = user.mainPathImagenes + "idcontent/chat/" + chats.listMensajesData.d [i].imagen.Replace ("ComIlla", "\"");
                                    // Unlike the full-page branch, here the cache key is taken
                                    // after ComIlla is turned back into a quote, which matches the
                                    // name used when the file is written.
                                    if (File.Exists(RutaLocal(chats.listMensajesData.d[i].imagen.Replace("ComIlla", "\"")))){
										byte[] fileData = File.ReadAllBytes (RutaLocal(chats.listMensajesData.d [i].imagen.Replace ("ComIlla", "\"")));
										Texture2D mitexture = new Texture2D(8, 8);
										mitexture.LoadImage (fileData);
										Sprite spriteToUse = Sprite.Create (mitexture, new Rect (0, 0, mitexture.width, mitexture.height), new Vector2 (0, 0), 100.0f);
										instMensaje.transform.GetChild (0).GetChild (0).GetChild(0).GetComponent<Image> ().sprite = spriteToUse;
										instMensaje.transform.GetChild (0).GetChild (0).GetChild(0).GetComponent<Image> ().preserveAspect = true;
										// In this branch the whole prefab is renamed bFoto and
										// made clickable, instead of renaming the inner picture
										// bIrekiFoto-.
										instMensaje.transform.name = "bFoto";
										instMensaje.GetComponent<Button> ().onClick.AddListener (() => {OnClick ();});
                                    } else{
										WWW www = new WWW(argazki);
										yield return www;
										if(www.error == null)
										{
                                            Texture2D mitexture;
                                            try{
												mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
												www.LoadImageIntoTexture(mitexture);
                                            }           // 24
                                            catch{
												mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
												www.LoadImageIntoTexture(mitexture);
                                            }           // 32
                                            byte[] pngFile = mitexture.EncodeToPNG(); 
											File.WriteAllBytes(RutaLocal(chats.listMensajesData.d[i].imagen.Replace ("ComIlla", "\"")), pngFile);
											Sprite spriteToUse = Sprite.Create (mitexture, new Rect (0, 0, mitexture.width, mitexture.height), new Vector2 (0, 0), 100.0f);
											instMensaje.transform.GetChild (0).GetChild (0).GetChild(0).GetComponent<Image> ().sprite = spriteToUse;
											instMensaje.transform.GetChild (0).GetChild (0).GetChild(0).GetComponent<Image> ().preserveAspect = true;
											instMensaje.transform.name = "bFoto";
											instMensaje.GetComponent<Button> ().onClick.AddListener (() => {OnClick ();});
										}
									}
								} else if (chats.listMensajesData.d [i].video != string.Empty) {
									instMensaje = Instantiate (chats.PrefabChatUsuarioVideo, this.transform.position, Quaternion.identity);
									instMensaje.GetComponent<Button> ().onClick.AddListener (() => {OnClick ();});
									instMensaje.name = "irekiBideoa-" + chats.listMensajesData.d [i].video.Replace ("ComIlla", "\"");
								} else {
									instMensaje = Instantiate (chats.PrefabChatUsuario, this.transform.position, Quaternion.identity);
									// In this branch ComIlla becomes an apostrophe in text
									// messages, while the full-page branch turns it into a double
									// quote.
									instMensaje.transform.GetChild (0).GetChild (0).GetChild(0).GetComponent<Text>().text = chats.listMensajesData.d[i].mensaje.Replace ("ComIlla", "'");
								}
							}else if (chats.listMensajesData.d [i].link != string.Empty) {
								instMensaje = Instantiate (chats.PrefabChatAmigoLink, this.transform.position, Quaternion.identity);
								instMensaje.transform.GetChild (0).GetChild (1).GetChild(0).GetComponent<TextMeshProUGUI>().text = chats.listMensajesData.d[i].link.Replace ("ComIlla", "\"");
								instMensaje.transform.GetChild (0).GetChild (1).GetChild(0).name = "bIrekiLink-" + chats.listMensajesData.d[i].link.Replace ("ComIlla", "\"");
								instMensaje.transform.GetChild (0).GetChild (1).GetChild(0).GetComponent<Button> ().onClick.AddListener (() => {OnClick ();});
							} else if (chats.listMensajesData.d [i].imagen != string.Empty) {
								instMensaje = Instantiate (chats.PrefabChatAmigoFoto, this.transform.position, Quaternion.identity);
								string argazki = user.mainPathImagenes + "idcontent/chat/" + chats.listMensajesData.d [i].imagen.Replace ("ComIlla", "\"");
                                if (File.Exists(RutaLocal(chats.listMensajesData.d[i].imagen.Replace("ComIlla", "\"")))){
									byte[] fileData = File.ReadAllBytes (RutaLocal(chats.listMensajesData.d [i].imagen.Replace ("ComIlla", "\"")));
									Texture2D mitexture = new Texture2D(8, 8);
									mitexture.LoadImage (fileData);
									Sprite spriteToUse = Sprite.Create (mitexture, new Rect (0, 0, mitexture.width, mitexture.height), new Vector2 (0, 0), 100.0f);
									instMensaje.transform.GetChild (0).GetChild (1).GetChild(0).GetComponent<Image> ().sprite = spriteToUse;
									instMensaje.transform.GetChild (0).GetChild (1).GetChild(0).GetComponent<Image> ().preserveAspect = true;
									// Friend pictures are named bFotoLaguna, so the same
									// name-based click routing can tell them from the user's own
									// bFoto.
									instMensaje.transform.name = "bFotoLaguna";
									instMensaje.GetComponent<Button> ().onClick.AddListener (() => {OnClick ();});
                                } else{
									WWW www = new WWW(argazki);
									yield return www;
									if(www.error == null)
									{
                                        Texture2D texture;
                                        try{
											texture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
											www.LoadImageIntoTexture(texture);
                                        }           // 24
                                        catch{
											texture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
											www.LoadImageIntoTexture(texture);
                                        }           // 32
                                        byte[] pngFile = texture.EncodeToPNG(); 
										File.WriteAllBytes(RutaLocal(chats.listMensajesData.d[i].imagen.Replace ("ComIlla", "\"")), pngFile);
										Sprite spriteToUse = Sprite.Create (texture, new Rect (0, 0, texture.width, texture.height), new Vector2 (0, 0), 100.0f);
										instMensaje.transform.GetChild (0).GetChild (1).GetChild(0).GetComponent<Image> ().sprite = spriteToUse;
										instMensaje.transform.GetChild (0).GetChild (1).GetChild(0).GetComponent<Image> ().preserveAspect = true;
										instMensaje.transform.name = "bFotoLaguna";
										instMensaje.GetComponent<Button> ().onClick.AddListener (() => {OnClick ();});
									}
								}
							} else if (chats.listMensajesData.d [i].video != string.Empty) {
								instMensaje = Instantiate (chats.PrefabChatAmigoVideo, this.transform.position, Quaternion.identity);
								instMensaje.GetComponent<Button> ().onClick.AddListener (() => {OnClick ();});
								instMensaje.name = "irekiBideoa-" + chats.listMensajesData.d [i].video.Replace ("ComIlla", "\"");
							} else {
								instMensaje = Instantiate (chats.PrefabChatAmigo, this.transform.position, Quaternion.identity);
								instMensaje.transform.GetChild (0).GetChild (1).GetChild(0).GetComponent<Text>().text = chats.listMensajesData.d[i].mensaje.Replace ("ComIlla", "'");
							}
							instMensaje.transform.SetParent(chats.ContainerMensajes.transform, false);
							instMensaje.transform.SetAsFirstSibling ();
						}
					}
				}
			}
			// One frame passes before the panel is shown, so the messages just parented are laid
			// out in the same pass.
			yield return null;
			if (listUsuarioData != null) {
				// The conversation code and the friend code are stored in the panel name,
				// dash-separated, for whoever reads the open conversation later.
				chats.PanelConversacion.name = "Conversacion-"+tempCode+"-"+listUsuarioData.d[0].codigo;
				chats.PanelConversacion.SetActive (true);
				chats.PanelChat.SetActive(true);
				// Notifies the server that the conversation was opened. The coroutine waits for it
				// before switching pages.
				UnityWebRequest wAbrirConversacion=UnityWebRequest.Get(user.mainPath+"abrir_conversacion?codusuario="+user.codigo+"&codAmigo="+listUsuarioData.d[0].codigo);  
				yield return wAbrirConversacion.SendWebRequest();
			}
		}
		// Runs even when listUsuarioData is empty: moves the ScrollSnapRect to page 4 and hides
		// the profile button if it is showing.
		PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>().SetPage(4);
		if (bMiPerfil.activeSelf) {
			bMiPerfil.SetActive (false);
		}
	}

	/// <summary>
	/// Builds the consultation view with this profile: avatar and background images, the full
	/// message list, the expected response time, then opens the panel and marks the consultation
	/// read. The caller shows the loading panel before this starts, and it is hidden at the end.
	/// </summary>
	IEnumerator loadConsultaAmigo(){

		if(listUsuarioData!=null){
			//CONSULTAS
			for (int i = 0; i<consultas.ContainerMensajes.transform.childCount; i++) {
				Destroy (consultas.ContainerMensajes.transform.GetChild (i).gameObject);
			}

			if(listUsuarioData.d.Count>0){
				// Holds whichever sprite the avatar steps below produce before it is assigned to
				// the panel.
				Sprite spriteAyuda = new Sprite();
				//CARGAR IMAGEN DE USUARIO
				UnityWebRequest wloadusuario=UnityWebRequest.Get(user.mainPath+"Datos_Usuario?codUsuario="+listUsuarioData.d[0].codigo);  
				yield return wloadusuario.SendWebRequest();
				string tempdu = wloadusuario.downloadHandler.text;
				tempdu = principal.DecodeEncodedNonAsciiCharacters (tempdu);
				tempdu = principal.StripHTML (tempdu);
				tempdu = tempdu.Replace ("\r\n", "saltoLinea").Replace (@"\\r\\n", "saltoLinea").Replace (@"\r\n", "saltoLinea").Replace ("\\n", "saltoLinea").Replace ("\r", string.Empty).Replace ("\t", "tabulaZioa").Replace ("\\", string.Empty).Replace ("]\"", "]").Replace ("\"[", "[");
				Consultas.DataUsuario usuarioDatos = JsonUtility.FromJson<Consultas.DataUsuario> (tempdu);
				if (usuarioDatos != null) {
					// Assumes the reply holds at least one row. An empty d list would make this
					// index throw.
					string avatar = usuarioDatos.d[0].avatar;
					string argazki = string.Empty;
					// An empty avatar name goes straight to the server's default.jpg. A name that
					// fails to download also falls back to it.
					if (avatar != string.Empty) {
						argazki = user.mainPathImagenes + "idcontent/usuarios/" + avatar;
						if (File.Exists (RutaLocal(avatar))) {
							byte[] fileData = File.ReadAllBytes (RutaLocal(avatar));
							Texture2D mitexture = new Texture2D(8, 8);
							mitexture.LoadImage (fileData);
							Sprite spriteToUse = Sprite.Create (mitexture, new Rect (0, 0, mitexture.width, mitexture.height), new Vector2 (0, 0), 100.0f);
							spriteAyuda = spriteToUse;
						} else {
							WWW www = new WWW (argazki);
							yield return www;
							if (www.error == null) {
								// The outer try catches errors from texture creation or caching
								// and only logs them, leaving spriteAyuda as it was.
								try {
									Texture2D mitexture;
									try{
										mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
										www.LoadImageIntoTexture(mitexture);
									} catch{
										mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
										www.LoadImageIntoTexture(mitexture);
									}
									byte[] pngFile = mitexture.EncodeToPNG(); 
									File.WriteAllBytes(RutaLocal(avatar), pngFile);
									Sprite spriteToUse = Sprite.Create (mitexture, new Rect (0, 0, mitexture.width, mitexture.height), new Vector2 (0, 0), 100.0f);
									spriteAyuda = spriteToUse;
								} catch (Exception e) {
									Debug.Log ("PRIVOLOR: error " + e.Message);
								}
							} else {
								// Fallback when the avatar download fails: default.jpg from the
								// same folder, loaded into a DXT1 texture without a format
								// fallback.
								argazki = user.mainPathImagenes + "idcontent/usuarios/default.jpg";
								WWW www2 = new WWW (argazki);
								yield return www2;
								Texture2D mitexture = new Texture2D(www2.texture.width, www2.texture.height, TextureFormat.DXT1, false);
								www2.LoadImageIntoTexture (mitexture);
								Sprite spriteToUse = Sprite.Create (mitexture, new Rect (0, 0, mitexture.width, mitexture.height), new Vector2 (0, 0), 100.0f);
								spriteAyuda = spriteToUse;
							}
						}
					} else {
						argazki = user.mainPathImagenes + "idcontent/usuarios/default.jpg";
						WWW www2 = new WWW (argazki);
						yield return www2;
						Texture2D mitexture = new Texture2D(www2.texture.width, www2.texture.height, TextureFormat.DXT1, false);
						www2.LoadImageIntoTexture (mitexture);
						Sprite spriteToUse = Sprite.Create (mitexture, new Rect (0, 0, mitexture.width, mitexture.height), new Vector2 (0, 0), 100.0f);
						spriteAyuda = spriteToUse;
					}
					// Child 1's picture of the consultation panel takes the avatar.
					consultas.PanelConsulta.transform.GetChild (1).GetChild (0).GetComponent<Image> ().sprite = spriteAyuda;
					string fondoa = usuarioDatos.d[0].avatar;
					argazki = string.Empty;
					// Background picture for child 0 of the panel. A cached copy is used first,
					// but the file is then downloaded again in every case and overwrites both the
					// sprite and the cache.
					if (fondoa != string.Empty) {
						argazki = user.mainPathImagenes + "idcontent/usuarios/" + fondoa;
						if (File.Exists (RutaLocal(fondoa))) {
							byte[] fileData = File.ReadAllBytes (RutaLocal(fondoa));
							Texture2D mitexture = new Texture2D(8, 8);
							mitexture.LoadImage (fileData);
							Sprite spriteToUse = Sprite.Create (mitexture, new Rect (0, 0, mitexture.width, mitexture.height), new Vector2 (0, 0), 100.0f);
							spriteAyuda = spriteToUse;
						}
						WWW www = new WWW (argazki);
						yield return www;
						if (www.error == null) {
							Texture2D mitexture;
							try {
								mitexture = new Texture2D (www.texture.width, www.texture.height, TextureFormat.RGB24, false);
								www.LoadImageIntoTexture (mitexture);
							} catch {
								mitexture = new Texture2D (www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
								www.LoadImageIntoTexture (mitexture);
							}
							byte[] pngFile = mitexture.EncodeToPNG (); 
							File.WriteAllBytes (RutaLocal(fondoa), pngFile);
							Sprite spriteToUse = Sprite.Create (mitexture, new Rect (0, 0, mitexture.width, mitexture.height), new Vector2 (0, 0), 100.0f);
							spriteAyuda = spriteToUse;
						} else {
							// A failed or skipped background falls back to the main default
							// sprite, not to default.jpg.
							spriteAyuda = principal.spriteToUseDefault;
						}
					} else {
						spriteAyuda = principal.spriteToUseDefault;
					}
					consultas.PanelConsulta.transform.GetChild (0).GetChild (0).GetComponent<Image> ().sprite = spriteAyuda;

					// CONSULTAS
					UnityWebRequest wloadCod = UnityWebRequest.Get (user.mainPath + "Get_cod_consulta?codUsuario=" + user.codigo + "&codEspecialista=" + listUsuarioData.d[0].codigo);  
					yield return wloadCod.SendWebRequest ();
					string tempCode = wloadCod.downloadHandler.text;
					tempCode = tempCode.Replace ("\r\n", "saltoLinea").Replace (@"\\r\\n", "saltoLinea").Replace (@"\r\n", "saltoLinea").Replace ("\r", string.Empty).Replace ("\t", "tabulaZioa").Replace ("\\", string.Empty).Replace ("]\"", "]").Replace ("\"[", "[");
					tempCode = tempCode.Replace ("{", string.Empty).Replace ("}", string.Empty).Replace ("\"", string.Empty).Replace ("d:", string.Empty);
					if (tempCode.Contains ("null")) {
					} else {
						UnityWebRequest wloadConversacion = UnityWebRequest.Get (user.mainPath + "Get_Consulta?codConsulta=" + tempCode + string.Empty);  
						yield return wloadConversacion.SendWebRequest ();
						string temp = wloadConversacion.downloadHandler.text;
						temp = principal.DecodeEncodedNonAsciiCharacters (temp);
						temp = principal.StripHTML (temp);
						temp = temp.Replace ("\r\n", "saltoLinea").Replace (@"\\r\\n", "saltoLinea").Replace (@"\r\n", "saltoLinea").Replace ("\\n", "saltoLinea").Replace ("\r", string.Empty).Replace ("\t", "tabulaZioa").Replace ("\\", string.Empty).Replace ("]\"", "]").Replace ("\"[", "[");
						consultas.listMensajesData = JsonUtility.FromJson<Consultas.DataMensaje> (temp);
						if (consultas.listMensajesData != null) {
							// Every message is built in one pass, with no paging. They are
							// appended in list order without SetAsFirstSibling, so, unlike the
							// chat, the first item stays at the top.
							for (int i = 0; i < consultas.listMensajesData.d.Count; i++) {
								GameObject instMensaje;
									
								// Same split as the chat: the current user's messages use the
								// Consulta usuario prefabs under child 0, and others use the amigo
								// prefabs under child 1. There is no video case here.
								if (consultas.listMensajesData.d[i].codUsuario == int.Parse (user.codigo)) {
									if (consultas.listMensajesData.d [i].link != string.Empty) {
										instMensaje = Instantiate (consultas.PrefabConsultaUsuarioLink, this.transform.position, Quaternion.identity);
										instMensaje.transform.GetChild (0).GetChild (0).GetChild (0).GetComponent<TextMeshProUGUI> ().SetText (consultas.listMensajesData.d [i].link.Replace ("ComIlla", "\""));
										instMensaje.transform.GetChild (0).GetChild (0).GetChild (0).name = "bIrekiLink-" + consultas.listMensajesData.d [i].link.Replace ("ComIlla", "\"");
										instMensaje.transform.GetChild (0).GetChild (0).GetChild (0).GetComponent<Button> ().onClick.AddListener (() => {
											OnClick ();
										});
									} else if (consultas.listMensajesData.d [i].imagen != string.Empty) {
										instMensaje = Instantiate (consultas.PrefabConsultaUsuarioFoto, this.transform.position, Quaternion.identity);
										string argazkiConsulta = user.mainPathImagenes + "idcontent/chat/" + consultas.listMensajesData.d [i].imagen.Replace ("ComIlla", "\"");
										if (File.Exists (RutaLocal(consultas.listMensajesData.d [i].imagen.Replace ("ComIlla", "\"")))) {	
											byte[] fileData = File.ReadAllBytes (RutaLocal(consultas.listMensajesData.d [i].imagen.Replace ("ComIlla", "\"")));
											Texture2D mitexture = new Texture2D(8, 8);
											mitexture.LoadImage (fileData);
											Sprite spriteToUse = Sprite.Create (mitexture, new Rect (0, 0, mitexture.width, mitexture.height), new Vector2 (0, 0), 100.0f);
											instMensaje.transform.GetChild (0).GetChild (0).GetChild (0).GetComponent<Image> ().sprite = spriteToUse;
											instMensaje.transform.GetChild (0).GetChild (0).GetChild (0).GetComponent<Image> ().preserveAspect = true;
											instMensaje.transform.GetChild (0).GetChild (0).GetChild (0).name = "bIrekiFoto-";
										} else {
											WWW www = new WWW (argazkiConsulta);
											yield return www;
											if (www.error == null) {
												Texture2D mitexture;
												try {
													mitexture = new Texture2D (www.texture.width, www.texture.height, TextureFormat.RGB24, false);
													www.LoadImageIntoTexture (mitexture);
												} catch {
													mitexture = new Texture2D (www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
													www.LoadImageIntoTexture (mitexture);
												}
												byte[] pngFile = mitexture.EncodeToPNG (); 
												File.WriteAllBytes (RutaLocal(consultas.listMensajesData.d [i].imagen.Replace ("ComIlla", "\"")), pngFile);
												Sprite spriteToUse = Sprite.Create (mitexture, new Rect (0, 0, mitexture.width, mitexture.height), new Vector2 (0, 0), 100.0f);
												instMensaje.transform.GetChild (0).GetChild (0).GetChild (0).GetComponent<Image> ().sprite = spriteToUse;
												instMensaje.transform.GetChild (0).GetChild (0).GetChild (0).GetComponent<Image> ().preserveAspect = true;
												instMensaje.transform.GetChild (0).GetChild (0).GetChild (0).name = "bIrekiFoto-";
											}
										}
									} else {
										instMensaje = Instantiate (consultas.PrefabConsultaUsuario, this.transform.position, Quaternion.identity);
										instMensaje.transform.GetChild (0).GetChild (0).GetChild (0).GetComponent<Text> ().text = consultas.listMensajesData.d [i].mensaje.Replace ("ComIlla", "\"");
									}
								} else {
									if (consultas.listMensajesData.d [i].link != string.Empty) {
										instMensaje = Instantiate (consultas.PrefabConsultaAmigoLink, this.transform.position, Quaternion.identity);
										instMensaje.transform.GetChild (0).GetChild (1).GetChild (0).GetComponent<TextMeshProUGUI> ().text = consultas.listMensajesData.d [i].link.Replace ("ComIlla", "\"");
										instMensaje.transform.GetChild (0).GetChild (1).GetChild (0).name = "bIrekiLink-" + consultas.listMensajesData.d [i].link.Replace ("ComIlla", "\"");
										instMensaje.transform.GetChild (0).GetChild (1).GetChild (0).GetComponent<Button> ().onClick.AddListener (() => {
											OnClick ();
										});
									} else if (consultas.listMensajesData.d [i].imagen != string.Empty) {
										instMensaje = Instantiate (consultas.PrefabConsultaAmigoFoto, this.transform.position, Quaternion.identity);
										string argazkidu = user.mainPathImagenes + "idcontent/chat/" + consultas.listMensajesData.d [i].imagen.Replace ("ComIlla", "\"");
										if (File.Exists (RutaLocal(consultas.listMensajesData.d [i].imagen.Replace ("ComIlla", "\"")))) {	
											byte[] fileData = File.ReadAllBytes (RutaLocal(consultas.listMensajesData.d [i].imagen.Replace ("ComIlla", "\"")));
											Texture2D mitexture = new Texture2D(8, 8);
											mitexture.LoadImage (fileData);
											Sprite spriteToUse = Sprite.Create (mitexture, new Rect (0, 0, mitexture.width, mitexture.height), new Vector2 (0, 0), 100.0f);
											instMensaje.transform.GetChild (0).GetChild (1).GetChild (0).GetComponent<Image> ().sprite = spriteToUse;
											instMensaje.transform.GetChild (0).GetChild (1).GetChild (0).GetComponent<Image> ().preserveAspect = true;
											instMensaje.transform.GetChild (0).GetChild (1).GetChild (0).name = "bIrekiFoto-";
										} else {
											WWW www = new WWW (argazkidu);
											yield return www;
											if (www.error == null) {
												Texture2D mitexture;
												try {
													mitexture = new Texture2D (www.texture.width, www.texture.height, TextureFormat.RGB24, false);
													www.LoadImageIntoTexture (mitexture);
												} catch {
													mitexture = new Texture2D (www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
													www.LoadImageIntoTexture (mitexture);
												}
												byte[] pngFile = mitexture.EncodeToPNG (); 
												File.WriteAllBytes (RutaLocal(consultas.listMensajesData.d [i].imagen.Replace ("ComIlla", "\"")), pngFile);
												Sprite spriteToUse = Sprite.Create (mitexture, new Rect (0, 0, mitexture.width, mitexture.height), new Vector2 (0, 0), 100.0f);
												instMensaje.transform.GetChild (0).GetChild (1).GetChild (0).GetComponent<Image> ().sprite = spriteToUse;
												instMensaje.transform.GetChild (0).GetChild (1).GetChild (0).GetComponent<Image> ().preserveAspect = true;
												instMensaje.transform.GetChild (0).GetChild (1).GetChild (0).name = "bIrekiFoto-";
											}
										}
									} else {
										instMensaje = Instantiate (consultas.PrefabConsultaAmigo, this.transform.position, Quaternion.identity);
										instMensaje.transform.GetChild (0).GetChild (1).GetChild (0).GetComponent<Text> ().text = consultas.listMensajesData.d [i].mensaje.Replace ("ComIlla", "\"");
									}
								}
								instMensaje.transform.SetParent (consultas.ContainerMensajes.transform, false);
							}
						}
					}

					// Expected response time of this profile, stripped to a bare value like the
					// codes above.
					UnityWebRequest wloadtiemporespuesta = UnityWebRequest.Get (user.mainPath + "Get_tiempo_respuesta?codUsuario=" + listUsuarioData.d[0].codigo);  
					yield return wloadtiemporespuesta.SendWebRequest ();
					string tiemporespuesta = wloadtiemporespuesta.downloadHandler.text;
					tiemporespuesta = principal.DecodeEncodedNonAsciiCharacters (tiemporespuesta);
					tiemporespuesta = principal.StripHTML (tiemporespuesta);
					tiemporespuesta = tiemporespuesta.Replace ("\r\n", "saltoLinea").Replace (@"\\r\\n", "saltoLinea").Replace (@"\r\n", "saltoLinea").Replace ("\\n", "saltoLinea").Replace ("\r", string.Empty).Replace ("\t", "tabulaZioa").Replace ("\\", string.Empty).Replace ("]\"", "]").Replace ("\"[", "[");
					tiemporespuesta = tiemporespuesta.Replace ("{", string.Empty).Replace ("}", string.Empty).Replace ("\"", string.Empty).Replace ("d:", string.Empty);
					// A value containing -1 leaves the label empty. Any other value is shown
					// exactly as the server returned it.
					if (!tiemporespuesta.Contains ("-1")) {
						consultas.PanelConsulta.transform.GetChild (4).GetChild (0).GetComponent<Text> ().text = tiemporespuesta;
					} else{
						consultas.PanelConsulta.transform.GetChild (4).GetChild (0).GetComponent<Text> ().text = string.Empty;
					}

					// One frame passes before the panel is named and shown, so the built messages
					// are laid out.
					yield return null;
					// The consultation code and profile code are kept in the panel name,
					// dash-separated.
					consultas.PanelConsulta.name = "Consulta-" + tempCode + "-" + listUsuarioData.d [0].codigo;
					consultas.PanelConsulta.SetActive (true);
					consultas.PanelConsulta.transform.GetChild (1).GetChild (1).GetComponent<Text> ().text = listUsuarioData.d [0].nombre;
					// Only an existing consultation is marked seen and read, and only then is
					// ContainerLista emptied.
					if (tempCode != "null") {
						if (consultas.PanelConsulta.activeSelf) {
							// PanelConsulta was just activated, so this request runs whenever a
							// consultation exists.
							UnityWebRequest wsetVisto = UnityWebRequest.Get (user.mainPath + "Set_visto_consulta?codConsulta=" + tempCode + "&codUsuario=" + user.codigo);  
							yield return wsetVisto.SendWebRequest ();
						}
						UnityWebRequest wUpdateConv = UnityWebRequest.Get (user.mainPath + "update_consulta_leido?codConsulta=" + tempCode + string.Empty);  
						yield return wUpdateConv.SendWebRequest ();

						for (int n = 0; n < consultas.ContainerLista.transform.childCount; n++) {
							Destroy (consultas.ContainerLista.transform.GetChild (n).gameObject);
						}
					}
				}
			}
		}
		// Moves the ScrollSnapRect to page 1 and ends the loading state started by the
		// bConsultaPerfilEsp handler, including when listUsuarioData is null.
		PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>().SetPage(1);
		if (bMiPerfil.activeSelf) {
			bMiPerfil.SetActive (false);
		}
		principal.PanelCargandoFalse ();
	}

    /// <summary>
    /// Builds one page of ten comment cards for userCodigo into ContainerComentarios. Page 0 starts
    /// a new list and resets the paging counter, and later pages append after existing cards.
    /// </summary>
    public IEnumerator loadComentarios(int startIndex, string userCodigo) {
		if (startIndex == 0) {
			skrolZenb = 1;
		}
        // The server returns the full comment list every time. Paging is done here by picking a
        // slice, so item indices stay stable between pages.
        UnityWebRequest wloadComentarios=UnityWebRequest.Get(user.mainPath+"Get_comentarios?codigo="+userCodigo+"&codUsuario="+user.codigo);  
        yield return wloadComentarios.SendWebRequest();
		string temp = wloadComentarios.downloadHandler.text;
		temp = principal.DecodeEncodedNonAsciiCharacters(temp);
		temp = principal.StripHTML(temp);
		temp = temp.Replace ("\r\n", "saltoLinea").Replace (@"\\r\\n", "saltoLinea").Replace (@"\r\n", "saltoLinea").Replace ("\\n", "saltoLinea").Replace ("\r", string.Empty).Replace ("\t", "tabulaZioa").Replace ("\\", string.Empty).Replace ("]\"", "]").Replace ("\"[", "[");
        // Yielding the parsed object waits one frame before the list is used.
        yield return listComentariosData=JsonUtility.FromJson<DataComentarios>(temp);
        if (listComentariosData!=null){
            // Full pages take exactly ten items, and the last page takes the rest. Example with 25
            // comments: page 1 checks 25 > 20 and builds 10 to 19, and page 2 checks 25 > 30,
            // which fails, so it builds 20 to 24.
            if (listComentariosData.d.Count > startIndex * 10 + 10) {
                for (int i = startIndex * 10; i < startIndex * 10 + 10; i++) {
					instComentario = Instantiate (PrefabComentario, this.transform.position, Quaternion.identity);
					// Cards are appended in list order, so card child index equals list index i.
					// The like, reply and answer handlers rely on this to find a card from the
					// index in a button name.
					instComentario.name = "Comentario-" + listComentariosData.d [i].Codigo;
					string argazki2 = string.Empty;
					// The picture slot (child 0 of the row) is kept only when the comment has an
					// image and it loads. Otherwise it is destroyed, which the LateUpdate layout
					// detects by the row's child count.
					if (listComentariosData.d [i].Imagen != string.Empty) {
						argazki2 = user.mainPathImagenes + "idcontent/comentarios/" + listComentariosData.d [i].Imagen.Replace ("ComIlla", "\"");
						instComentario.transform.GetChild (0).GetChild (0).gameObject.SetActive (true);
						if (File.Exists (RutaLocal(listComentariosData.d [i].Imagen.Replace ("ComIlla", "\"")))) {
							byte[] fileData = File.ReadAllBytes (RutaLocal(listComentariosData.d [i].Imagen.Replace ("ComIlla", "\"")));
							Texture2D mitexture = new Texture2D(8, 8);
							mitexture.LoadImage (fileData);
							Sprite spriteToUse = Sprite.Create (mitexture, new Rect (0, 0, mitexture.width, mitexture.height), new Vector2 (0, 0), 100.0f);
							instComentario.transform.GetChild (0).GetChild (0).GetComponent<Image> ().sprite = spriteToUse;
							instComentario.transform.GetChild (0).GetChild (0).GetComponent<Image> ().preserveAspect = true;
						} else {
							WWW www = new WWW (argazki2);
							yield return www;
							if (www.error == null) {
								try {
									Texture2D mitexture;
									try {
										mitexture = new Texture2D (www.texture.width, www.texture.height, TextureFormat.RGB24, false);
										www.LoadImageIntoTexture (mitexture);
									} catch {
										mitexture = new Texture2D (www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
										www.LoadImageIntoTexture (mitexture);
									}
									byte[] pngFile = mitexture.EncodeToPNG (); 
									File.WriteAllBytes (RutaLocal(listComentariosData.d [i].Imagen.Replace ("ComIlla", "\"")), pngFile);
									// The download object is disposed once its texture and cache
									// file are written.
									www.Dispose ();
									www = null;
									Sprite spriteToUse = Sprite.Create (mitexture, new Rect (0, 0, mitexture.width, mitexture.height), new Vector2 (0, 0), 100.0f);
									instComentario.transform.GetChild (0).GetChild (0).GetComponent<Image> ().sprite = spriteToUse;
									instComentario.transform.GetChild (0).GetChild (0).GetComponent<Image> ().preserveAspect = true;
								} catch {
								}
							} else {
								// A failed download removes the picture slot just like a comment
								// without an image.
								instComentario.transform.GetChild (0).GetChild (0).gameObject.SetActive (false);
								Destroy (instComentario.transform.GetChild (0).GetChild (0).gameObject);
							}
						}
					} else {
						instComentario.transform.GetChild (0).GetChild (0).gameObject.SetActive (false);
						Destroy (instComentario.transform.GetChild (0).GetChild (0).gameObject);
					}

					// The text block is the row's last child whether or not the picture slot
					// survived. Destroy is deferred, so in this same frame it is still
					// childCount-1. ComIlla becomes an apostrophe and saltoLinea a real line
					// break.
					instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetComponent<TextMeshProUGUI> ().SetText (listComentariosData.d [i].Comentario.Replace ("ComIlla", "'").Replace ("saltoLinea", System.Environment.NewLine));
					// The link button is child 1 of the text block. With no link it is destroyed,
					// which LateUpdate later reads as a text block with one child.
					if (listComentariosData.d [i].Link != string.Empty) {
						instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (1).GetChild (0).GetComponent<TextMeshProUGUI> ().SetText (listComentariosData.d [i].Link.Replace ("ComIlla", "\""));
						instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (1).GetComponent<Button> ().onClick.AddListener (() => {
							OnClick ();
						});
						// bLink-<i> carries the list index, which OnClick uses to read the link
						// from listComentariosData.
						instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (1).name = "bLink-" + i;
					} else {
						Destroy (instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (1).gameObject);
					}
					// Like counter and reply counter. The reply counter text is what the
					// bRespuestas handler compares with "0" before expanding.
					instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (0).GetChild (0).GetChild (0).GetComponent<Text> ().text = listComentariosData.d [i].MeGustas + string.Empty;
					instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (0).GetChild (2).GetChild (0).GetChild (0).GetComponent<Text> ().text = listComentariosData.d [i].Respuestas + string.Empty;
					instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (0).GetChild (0).GetComponent<Button> ().onClick.AddListener (() => {OnClick ();});
					// The like button's name decides what a click does: bNoMeGusta for an already
					// liked comment, bMeGusta otherwise. Both carry the comment code and the card
					// index.
					if (listComentariosData.d [i].nikMegusta > 0) {
						instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (0).GetChild (0).name = "bNoMeGusta-" + listComentariosData.d [i].Codigo + "-" + i;
						instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (0).GetChild (0).GetChild (1).GetComponent<Image> ().overrideSprite = Resources.Load<Sprite>("bihotza02");
					} else {
						instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (0).GetChild (0).name = "bMeGusta-" + listComentariosData.d [i].Codigo + "-" + i;
						instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (0).GetChild (0).GetChild (1).GetComponent<Image> ().overrideSprite = Resources.Load<Sprite>("bihotza01");
					}
					// The answer button name bComentar-<code>-<index>-<author> gives OnClick the
					// comment code, and part 3 is copied into PanelNuevaRespuesta's name.
					instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (0).GetChild (1).GetComponent<Button> ().onClick.AddListener (() => {OnClick ();});
					instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (0).GetChild (1).name = "bComentar-" + listComentariosData.d [i].Codigo + "-" + i + "-" + listComentariosData.d [i].codUsuario;
					instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (0).GetChild (2).GetComponent<Button> ().onClick.AddListener (() => {OnClick ();});
					// bRespuestas-<code>-<index> toggles the card's replies panel; OnClick swaps
					// it with bNoRespuestas.
					instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (0).GetChild (2).name = "bRespuestas-" + listComentariosData.d [i].Codigo + "-" + i;
					instComentario.transform.SetParent (ContainerComentarios.transform, false);
					// One frame is yielded per card so a page is built over several frames.
					yield return null;
				}
			} else {
                // Last page branch, the same card building as above. Here download failures are
                // logged, whereas the full-page branch ignores them.
                for (int i = startIndex * 10; i < listComentariosData.d.Count; i++) {
					instComentario = Instantiate (PrefabComentario, this.transform.position, Quaternion.identity);
					instComentario.name = "Comentario-" + listComentariosData.d[i].Codigo;
					string argazki2 = string.Empty;
					if (listComentariosData.d [i].Imagen != string.Empty) {
						argazki2 = user.mainPathImagenes + "idcontent/comentarios/" + listComentariosData.d[i].Imagen.Replace ("ComIlla", "\"");
						instComentario.transform.GetChild (0).GetChild (0).gameObject.SetActive (true);
						if (File.Exists (RutaLocal(listComentariosData.d [i].Imagen.Replace ("ComIlla", "\"")))) {
							byte[] fileData = File.ReadAllBytes (RutaLocal(listComentariosData.d [i].Imagen.Replace ("ComIlla", "\"")));
							Texture2D mitexture = new Texture2D(8, 8);
							mitexture.LoadImage (fileData);
							Sprite spriteToUse = Sprite.Create (mitexture, new Rect (0, 0, mitexture.width, mitexture.height), new Vector2 (0, 0), 100.0f);
							instComentario.transform.GetChild (0).GetChild (0).GetComponent<Image> ().sprite = spriteToUse;
							instComentario.transform.GetChild (0).GetChild (0).GetComponent<Image> ().preserveAspect = true;
						} else {
							WWW www = new WWW (argazki2);
							yield return www;
							if (www.error == null) {
								try {
									Texture2D mitexture;
									try {
										mitexture = new Texture2D (www.texture.width, www.texture.height, TextureFormat.RGB24, false);
										www.LoadImageIntoTexture (mitexture);
									} catch {
										mitexture = new Texture2D (www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
										www.LoadImageIntoTexture (mitexture);
									}
									byte[] pngFile = mitexture.EncodeToPNG (); 
									File.WriteAllBytes (RutaLocal(listComentariosData.d [i].Imagen.Replace ("ComIlla", "\"")), pngFile);
									www.Dispose ();
									www = null;
									Sprite spriteToUse = Sprite.Create (mitexture, new Rect (0, 0, mitexture.width, mitexture.height), new Vector2 (0, 0), 100.0f);
									instComentario.transform.GetChild (0).GetChild (0).GetComponent<Image> ().sprite = spriteToUse;
									instComentario.transform.GetChild (0).GetChild (0).GetComponent<Image> ().preserveAspect = true;
								} catch(Exception e) {
									Debug.Log ("PRIVOLOR ERROR!!!!!!! " + e);
								}
							} else {
								instComentario.transform.GetChild (0).GetChild (0).gameObject.SetActive (false);
								Destroy (instComentario.transform.GetChild (0).GetChild (0).gameObject);
							}
						}
					} else {
						instComentario.transform.GetChild (0).GetChild (0).gameObject.SetActive (false);
						Destroy (instComentario.transform.GetChild (0).GetChild (0).gameObject);
					}

					instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetComponent<TextMeshProUGUI> ().SetText (listComentariosData.d[i].Comentario.Replace ("ComIlla", "'").Replace ("saltoLinea", System.Environment.NewLine));
					if (listComentariosData.d [i].Link != string.Empty) {
						instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (1).GetChild (0).GetComponent<TextMeshProUGUI> ().SetText (listComentariosData.d [i].Link.Replace ("ComIlla", "\""));
						instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (1).GetComponent<Button> ().onClick.AddListener (() => {
							OnClick ();
						});
						instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (1).name = "bLink-" + i;
					} else {
						Destroy (instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (1).gameObject);
					}
					instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (0).GetChild (0).GetChild (0).GetComponent<Text> ().text = listComentariosData.d [i].MeGustas + string.Empty;
					instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (0).GetChild (2).GetChild (0).GetChild (0).GetComponent<Text> ().text = listComentariosData.d [i].Respuestas + string.Empty;
					instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (0).GetChild (0).GetComponent<Button> ().onClick.AddListener (() => {OnClick ();});
                    if (listComentariosData.d[i].nikMegusta > 0){
						instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (0).GetChild (0).name = "bNoMeGusta-"+listComentariosData.d[i].Codigo+"-" + i;
						instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (0).GetChild (0).GetChild (1).GetComponent<Image> ().overrideSprite = Resources.Load<Sprite>("bihotza02");
                    } else{
						instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (0).GetChild (0).name = "bMeGusta-" + listComentariosData.d[i].Codigo + "-" + i;
						instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (0).GetChild (0).GetChild (1).GetComponent<Image> ().overrideSprite = Resources.Load<Sprite>("bihotza01");
                    }
					instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (0).GetChild (1).GetComponent<Button> ().onClick.AddListener (() => {OnClick ();});
					instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (0).GetChild (1).name = "bComentar-" + listComentariosData.d[i].Codigo + "-" + i + "-" + listComentariosData.d[i].codUsuario;
					instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (0).GetChild (2).GetComponent<Button> ().onClick.AddListener (() => {OnClick ();});
					instComentario.transform.GetChild (0).GetChild(instComentario.transform.GetChild(0).childCount-1).GetChild (0).GetChild (2).name = "bRespuestas-" + listComentariosData.d[i].Codigo + "-" + i;
					instComentario.transform.SetParent (ContainerComentarios.transform, false);
					yield return null;
				}
			}
		}
    }

    /// <summary>
    /// Opens the profile panel for codUsuario. It sets the friend and union buttons from blok and
    /// uni, loads the rating and averages, affinities, description, profile data with age and
    /// pictures, and whether the online service is offered. The chain runs in order, and
    /// listUsuarioData is only replaced midway.
    /// </summary>
    public IEnumerator loadEspecialistaAmigo(int codUsuario, string blok, string esp, string uni)
    {
		// KARGATU ESPEZIALISTA DATUAK
		PanelEspecialistaAmigo.SetActive(true);
		// The plain user profile panel is hidden so only one profile panel shows.
		homeUsuarioAmigo.PanelUsuarioAmigo.SetActive (false);
		egoera = blok;
		role = esp;
		union = uni;
		// The union button's name carries the code and the three states, so the bIrekiLagunaUnion
		// handler can start from it.
		PanelEspecialistaAmigo.transform.GetChild (0).GetChild (1).name = "bIrekiLagunaUnion-"+codUsuario+"-"+blok+"-"+esp+"-"+uni;
		// The panel's child 1 badge is turned on here, while the child 0 and child 2 badges are
		// set only by the branches below.
		PanelEspecialistaAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild (1).gameObject.SetActive (true);
		// Affinity rows from the previous profile are destroyed before the new ones are added
		// further down.
		for (int i = 0; i<ContainerAfinidades.transform.childCount; i++) {
			Destroy (ContainerAfinidades.transform.GetChild (i).gameObject);
		}
		// eskaera and laguna both get the remove-friend sprite and the bKendu name, while ezlaguna
		// gets bAgregar and the plain union button. Any other blok value except blokeatua leaves
		// the buttons as they were.
		if (blok == "ezlaguna" || blok == "eskaera") {
			if (blok == "eskaera") {
				PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (4).GetChild (2).GetChild (0).GetComponent<Image> ().overrideSprite = Resources.Load<Sprite> ("laguna-kendu");
				PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (4).GetChild (2).name = "bKendu";
				PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (4).GetChild (4).GetChild (0).GetComponent<Image> ().overrideSprite = Resources.Load<Sprite> ("union-lodia");
				PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (4).GetChild (4).name = "bKenduUnion";
			} else {
				PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (4).GetChild (2).GetChild (0).GetComponent<Image> ().overrideSprite = Resources.Load<Sprite> ("laguna-gehitu");
				PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (4).GetChild (2).name = "bAgregar";
				PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (4).GetChild (4).GetChild (0).GetComponent<Image> ().overrideSprite = Resources.Load<Sprite> ("union");
				PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (4).GetChild (4).name = "bUnion";
			}
		} else if (blok == "laguna") {
			PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (4).GetChild (2).GetChild (0).GetComponent<Image> ().overrideSprite = Resources.Load<Sprite> ("laguna-kendu");
			PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (4).GetChild (2).name = "bKendu";
			PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (4).GetChild (4).GetChild (0).GetComponent<Image> ().overrideSprite = Resources.Load<Sprite> ("union-lodia");
			PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (4).GetChild (4).name = "bKenduUnion";
		} else if (blok == "blokeatua") {
			PanelEspecialistaAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild (0).gameObject.SetActive(true);
		}
		// The union state then overrides the union button set above: eskaeraUnion and lagunaUnion
		// show bKenduUnion, and ezlagunaUnion shows bUnion.
		if (uni == "ezlagunaUnion" || uni == "eskaeraUnion") {
			if (uni == "eskaeraUnion") {
				PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (4).GetChild (4).GetChild (0).GetComponent<Image> ().overrideSprite = Resources.Load<Sprite> ("union-lodia");
				PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (4).GetChild (4).name = "bKenduUnion";
			} else {
				PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (4).GetChild (4).GetChild (0).GetComponent<Image> ().overrideSprite = Resources.Load<Sprite> ("union");
				PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (4).GetChild (4).name = "bUnion";
			}
		} else if (uni == "lagunaUnion") {
			PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (3).GetChild (2).gameObject.SetActive (true);
			PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (4).GetChild (4).GetChild (0).GetComponent<Image> ().overrideSprite = Resources.Load<Sprite> ("union-lodia");
			PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (4).GetChild (4).name = "bKenduUnion";
		}
		// Badge child 2 is on when either the friend state or the union state is the laguna one.
		if (blok == "laguna" || uni == "lagunaUnion") {
			PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (3).GetChild (2).gameObject.SetActive (true);
		} else {
			PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (3).GetChild (2).gameObject.SetActive (false);
		}
		// loadPuntos must finish before the stars are drawn from Puntuak, and loadDatosPuntos
		// before Media and ZenbatPuntu read d[0].
		yield return StartCoroutine (loadPuntos (codUsuario));
		yield return StartCoroutine (loadDatosPuntos (codUsuario));
		Media.text = listPuntosDatosData.d[0].media + string.Empty;
		ZenbatPuntu.text = listPuntosDatosData.d[0].votos + string.Empty;
		hasieratuIzarrak (Puntuak);

		// Affinities are requested in the user's language. Each row shows the text with ComIlla
		// turned back into a quote.
		UnityWebRequest wloadAfinidadesUsuario = UnityWebRequest.Get(user.mainPath + "Get_afinidades_usuario?codUsuario=" + codUsuario + "&idioma="+user.idioma);  
		yield return wloadAfinidadesUsuario.SendWebRequest();
		string tempAfinidades = wloadAfinidadesUsuario.downloadHandler.text;
		tempAfinidades = principal.DecodeEncodedNonAsciiCharacters (tempAfinidades);
		tempAfinidades = principal.StripHTML (tempAfinidades);
		tempAfinidades= tempAfinidades.Replace("\r\n", "saltoLinea").Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea").Replace("\r", string.Empty).Replace("\t", "tabulaZioa").Replace("\\", string.Empty).Replace("]\"", "]").Replace("\"[", "[");
		listAfinidadesUsuarioData=JsonUtility.FromJson<DataAfinidadesUsuario>(tempAfinidades);
		if (listAfinidadesUsuarioData!=null){
			for (int i = 0; i < listAfinidadesUsuarioData.d.Count; i++) {
				GameObject instAfinidad = Instantiate (PrefabAfinidad, this.transform.position, Quaternion.identity);
				instAfinidad.GetComponent<Text> ().text = listAfinidadesUsuarioData.d [i].texto.Replace ("ComIlla", "\"");
				// The row's own Text and its child 5 both get the text at size 40, and child 4 is
				// switched on.
				instAfinidad.GetComponent<Text> ().fontSize = 40;
				instAfinidad.transform.GetChild (5).GetComponent<Text> ().text = listAfinidadesUsuarioData.d [i].texto.Replace ("ComIlla", "\"");
				instAfinidad.transform.GetChild (5).GetComponent<Text> ().fontSize = 40;
				instAfinidad.transform.GetChild (4).gameObject.SetActive (true);
				instAfinidad.transform.SetParent (ContainerAfinidades.transform, false);
			}
		}

		// Free-text description in the user's language.
		UnityWebRequest wloadinformacion=UnityWebRequest.Get(user.mainPath+"Get_informacion_especialista?codusuario="+codUsuario+"&idioma="+user.idioma+string.Empty);  
		yield return wloadinformacion.SendWebRequest();
		string temp1 = wloadinformacion.downloadHandler.text;
		temp1 = principal.DecodeEncodedNonAsciiCharacters(temp1);
		temp1 = principal.StripHTML(temp1);
		temp1 = temp1.Replace ("\r\n", "saltoLinea").Replace (@"\\r\\n", "saltoLinea").Replace (@"\r\n", "saltoLinea").Replace ("\r", string.Empty).Replace ("\t", "tabulaZioa").Replace ("\\", string.Empty).Replace ("]\"", "]").Replace ("\"[", "[");
		// The description arrives as a single string in d, so the wrapper is cut off textually
		// rather than parsed, then ComIlla and saltoLinea are restored.
		temp1 = temp1.Replace("{\"d\":\"",string.Empty).Replace("\"}",string.Empty).Replace("ComIlla","\"").Replace("saltoLinea",System.Environment.NewLine);
		PanelEspecialistaAmigo.transform.GetChild(2).GetChild(0).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().SetText(temp1);

		// Profile data as seen by the current user. This is the point where listUsuarioData is
		// replaced.
		UnityWebRequest wloadUsuarioDatos=UnityWebRequest.Get(user.mainPath+"Get_datos_Usuario?codUsuario="+user.codigo+"&codAmigo="+codUsuario);  
		yield return wloadUsuarioDatos.SendWebRequest();
		string temp = wloadUsuarioDatos.downloadHandler.text;
		temp = principal.DecodeEncodedNonAsciiCharacters(temp);
		temp = principal.StripHTML(temp);
		temp = temp.Replace ("\r\n", "saltoLinea").Replace (@"\\r\\n", "saltoLinea").Replace (@"\r\n", "saltoLinea").Replace ("\\n", "saltoLinea").Replace ("\r", string.Empty).Replace ("\t", "tabulaZioa").Replace ("\\", string.Empty).Replace ("]\"", "]").Replace ("\"[", "[");
		yield return listUsuarioData=JsonUtility.FromJson<DataUsuario>(temp);
		if (listUsuarioData != null&& listUsuarioData.d.Count>0) {
			PanelEspecialistaAmigo.transform.GetChild(0).GetChild(0).GetChild(2).GetComponent<Text>().text = listUsuarioData.d[0].nombre.Replace ("ComIlla", "\"");
			// porcentaje / 100 rounded to two decimals, for example 87 becomes 0.87 for the fill
			// bar.
			dec = System.Math.Round((decimal)listUsuarioData.d[0].porcentaje /100,2);
			PanelEspecialistaAmigo.transform.GetChild (0).GetChild (1).GetComponent<Image> ().fillAmount = (float)dec;
			PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (0).GetChild (0).GetComponent<Text> ().text = listUsuarioData.d[0].pueblo;
			PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (0).GetChild (1).GetComponent<Text> ().text = listUsuarioData.d[0].estado;
			int adina = 0;
			// Only the part before the first space is parsed, so a trailing time of day is
			// ignored.
			string[] lag = listUsuarioData.d[0].fechaNacimiento.Split (' ');
            string data = lag[0];
			DateTime dat = principal.DateTimeParse (data);
			string eguna = dat.Day + string.Empty;
			string hilab = dat.Month + string.Empty;
			string urtea = dat.Year + string.Empty;
			bool beteta = false;
			// beteta says whether the birthday has passed this year. Example: birth month 8,
			// current month 3 gives false, so the age is current year minus birth year minus 1. On
			// the birthday itself, the day check gives true.
			if (DateTime.Now.Month < int.Parse (hilab)) {
				beteta = false;
			} else if (DateTime.Now.Month > int.Parse (hilab)) {
				beteta = true;
			} else if (DateTime.Now.Day < int.Parse (eguna)) {
				beteta = false;
			} else {
				beteta = true;
			}
			if (beteta) {
				adina = DateTime.Now.Year - int.Parse (urtea);
			} else {
				adina = DateTime.Now.Year - int.Parse (urtea) - 1;
			}
			// An age of 0 hides the age label. Otherwise the unit text is Spanish when idioma is
			// "1" and English for any other value.
			if (adina == 0) {
				PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (0).GetChild(2).gameObject.SetActive (false);
			} else{
				PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (0).GetChild(2).gameObject.SetActive (true);
				if (user.idioma == "1") {
					PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (0).GetChild (2).GetComponent<Text> ().text = adina + " años";
				} else{
					PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (0).GetChild (2).GetComponent<Text> ().text = adina + " years old";
				}
			}

			// senderoNatal is shown as plain text in the badge under child 3.
			PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (0).GetChild(3).GetChild(0).GetComponent<Text> ().text = listUsuarioData.d[0].senderoNatal+string.Empty;

			// Starts from the default sprite, so the chat header and union panel still get a
			// picture if the avatar never loads.
			spriteToUseIru=principal.spriteToUseDefault;
			string irudia=listUsuarioData.d[0].avatar.Replace("ComIlla","\"");
			string argazki=string.Empty;
			if(irudia!=string.Empty){
				argazki=user.mainPathImagenes+"idcontent/usuarios/"+irudia;
				if (File.Exists (RutaLocal(irudia))) {
					byte[] fileData = File.ReadAllBytes (RutaLocal(irudia));
					Texture2D mitexture = new Texture2D(8, 8);
					mitexture.LoadImage (fileData);
					spriteToUseIru = Sprite.Create (mitexture, new Rect (0, 0, mitexture.width, mitexture.height), new Vector2 (0, 0), 100.0f);
					PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (3).GetComponent<Image> ().sprite = spriteToUseIru;
				}
				// The avatar is downloaded even when a cached copy was just shown. A successful
				// download replaces the picture and refreshes the cache, and a failure replaces it
				// with the default.
				WWW www = new WWW(argazki);
				yield return www;
				if(www.error==null){
					Texture2D mitexture;
					try{mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
						www.LoadImageIntoTexture(mitexture);
					}           // 24
					catch{mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
						www.LoadImageIntoTexture(mitexture);
					}           // 32
					byte[] pngFile = mitexture.EncodeToPNG();
					File.WriteAllBytes(RutaLocal(irudia), pngFile);
					spriteToUseIru = Sprite.Create(mitexture,new Rect(0, 0, mitexture.width, mitexture.height),new Vector2(0, 0),100.0f);
					PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (3).GetComponent<Image>().sprite=spriteToUseIru;
				} else{
					PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (3).GetComponent<Image>().sprite=principal.spriteToUseDefault;
				}
			} else{
				PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (3).GetComponent<Image>().sprite=principal.spriteToUseDefault;
			}

			// The background uses the same cached-then-download steps, and an empty fondo reuses
			// the avatar sprite.
			string fondoa=listUsuarioData.d[0].fondo.Replace("ComIlla","\"");
			argazki=string.Empty;
			if(fondoa!=string.Empty){
				argazki=user.mainPathImagenes+"idcontent/usuarios/"+fondoa;
				if (File.Exists (RutaLocal(fondoa))) {
					byte[] fileData = File.ReadAllBytes (RutaLocal(fondoa));
					Texture2D mitexture = new Texture2D(8, 8);
					mitexture.LoadImage (fileData);
					Sprite spriteToUse = Sprite.Create (mitexture, new Rect (0, 0, mitexture.width, mitexture.height), new Vector2 (0, 0), 100.0f);
					PanelEspecialistaAmigo.transform.GetChild(0).GetComponent<Image>().sprite=spriteToUse;
				}
				WWW www = new WWW(argazki);
				yield return www;
				if(www.error==null){
					Texture2D mitexture;
					try{mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
						www.LoadImageIntoTexture(mitexture);
					}           // 24
					catch{mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
						www.LoadImageIntoTexture(mitexture);
					}           // 32
					byte[] pngFile = mitexture.EncodeToPNG();
					File.WriteAllBytes(RutaLocal(fondoa), pngFile);
					Sprite spriteToUse = Sprite.Create(mitexture,new Rect(0, 0, mitexture.width, mitexture.height),new Vector2(0, 0),100.0f);
					PanelEspecialistaAmigo.transform.GetChild(0).GetComponent<Image>().sprite=spriteToUse;
				} else{
					PanelEspecialistaAmigo.transform.GetChild(0).GetComponent<Image>().sprite=principal.spriteToUseDefault;
				}
			} else{
				PanelEspecialistaAmigo.transform.GetChild(0).GetComponent<Image>().sprite=spriteToUseIru;
			}
		}	
		// The service button appears only when the reply contains True and the current user's
		// roleCod is not "2", the value loadRespuestas labels espezialista.
		UnityWebRequest wloadServicioOnline=UnityWebRequest.Get(user.mainPath+"Get_Servicio_Online_Especialista?codUsuario="+codUsuario);  
		yield return wloadServicioOnline.SendWebRequest();
		string tempso = wloadServicioOnline.downloadHandler.text;
		if (tempso.Contains ("True")) {
			if (user.roleCod != "2") {
				PanelEspecialistaAmigo.transform.GetChild (3).GetChild (0).GetChild (1).GetChild (0).gameObject.SetActive (true);
			} else {
				PanelEspecialistaAmigo.transform.GetChild (3).GetChild (0).GetChild (1).GetChild (0).gameObject.SetActive (false);
			}
		} else {
			PanelEspecialistaAmigo.transform.GetChild (3).GetChild (0).GetChild (1).GetChild (0).gameObject.SetActive (false);
		}

        // Re-activates the panel and ends the loading state that the caller started.
        PanelEspecialistaAmigo.SetActive(true);
        principal.PanelCargandoFalse();
		yield return null;
    }
		
	/// <summary>
	/// Reads the current user's stored rating of this profile into Puntuak.
	/// </summary>
	IEnumerator loadPuntos(int codUsuario)
	{
		UnityWebRequest wloadPuntosByUser = UnityWebRequest.Get(user.mainPath + "Get_Puntos_Especialista_ByUser?codEspecialista=" + codUsuario + "&codUsuario=" + user.codigo);  
		yield return wloadPuntosByUser.SendWebRequest();
		string tempPuntos = wloadPuntosByUser.downloadHandler.text;
		// The value comes wrapped in {"d":"..."}, and the wrapper is removed textually.
		tempPuntos = tempPuntos.Replace ("{\"d\":\"", string.Empty).Replace ("\"}", string.Empty);
		try{
			// The server value is halved into stars, because izarraSakatu sends (star index + 1) *
			// 2. Example: 6 gives 3 stars. Any value that is not a number gives 0.
			Puntuak = int.Parse (tempPuntos)/2;
		} catch{
			Puntuak = 0;
		}
	}
	/// <summary>
	/// Reads the aggregate rating into listPuntosDatosData, which the caller reads as d[0] once
	/// this finishes.
	/// </summary>
	public IEnumerator loadDatosPuntos(int codUsuario)
	{
		UnityWebRequest wloadPuntosByUser = UnityWebRequest.Get(user.mainPath + "Datos_Puntos_Especialista?codEspecialista=" + codUsuario);  
		yield return wloadPuntosByUser.SendWebRequest();
		string tempPuntos = wloadPuntosByUser.downloadHandler.text;
		tempPuntos = principal.DecodeEncodedNonAsciiCharacters(tempPuntos);
		tempPuntos = principal.StripHTML (tempPuntos);
		tempPuntos = tempPuntos.Replace ("\r\n", "saltoLinea").Replace (@"\\r\\n", "saltoLinea").Replace (@"\r\n", "saltoLinea").Replace ("\r", string.Empty).Replace ("\t", "tabulaZioa").Replace ("\\", string.Empty).Replace ("]\"", "]").Replace ("\"[", "[");
		yield return listPuntosDatosData = JsonUtility.FromJson<DataPuntosDatos>(tempPuntos);
	}

	/// <summary>
	/// Only the file name part of the server path is kept, so every picture is cached flat in
	/// persistentDataPath. Two pictures with the same file name in different server folders map to
	/// one cache file.
	/// </summary>
	private string RutaLocal(string nombre){
		return Application.persistentDataPath + "/" + Path.GetFileName(nombre);
	}

	/// <summary>
	/// Called with Puntuak after loadPuntos, so the value is at least 0 there.
	/// </summary>
	public void hasieratuIzarrak(int puntuak){
		// Stars 0 to puntuak-1 are lit and the rest dimmed; puntuak must not exceed the number
		// of children of Estrellas.
		for(int i=0;i<puntuak;i++){
			// Lit stars are fully opaque, and the others keep the same color with alpha 100.
			Estrellas.transform.GetChild(i).GetComponent<Image>().color=new Color32(255,255,255,255);
		}
		for(int i=puntuak;i<Estrellas.transform.childCount;i++){
			Estrellas.transform.GetChild(i).GetComponent<Image>().color=new Color32(255,255,255,100);
		}
	}

	/// <summary>
	/// Rebuilds the replies of comment codigo inside card k's replies panel (child 1). k must be
	/// the card's index in ContainerComentarios.
	/// </summary>
	IEnumerator loadRespuestas(int codigo, int k){
        UnityWebRequest wloadComentarios=UnityWebRequest.Get(user.mainPath+"Get_respuestas?codigo="+codigo+"&codUsuario="+user.codigo);  
        yield return wloadComentarios.SendWebRequest();
		string temp = wloadComentarios.downloadHandler.text;
		temp = principal.DecodeEncodedNonAsciiCharacters(temp);
		temp = principal.StripHTML(temp);
		temp = temp.Replace ("\r\n", "saltoLinea").Replace (@"\\r\\n", "saltoLinea").Replace (@"\r\n", "saltoLinea").Replace ("\\n", "saltoLinea").Replace ("\r", string.Empty).Replace ("\t", "tabulaZioa").Replace ("\\", string.Empty).Replace ("]\"", "]").Replace ("\"[", "[");
        listRespuestasData=JsonUtility.FromJson<DataRespuestas>(temp);
		if(listRespuestasData!=null){
			// The previous replies are destroyed first; Destroy is deferred to the end of the
			// frame.
			for(int i = 0; i < ContainerComentarios.transform.GetChild(k).GetChild(1).childCount; i++) {
                Destroy(ContainerComentarios.transform.GetChild(k).GetChild(1).GetChild(i).gameObject);
            }
            for (int i = 0; i < listRespuestasData.d.Count; i++) {
				// The current user's own replies use the prefab with a delete button, whose name
				// bEzabatuRespuesta-<reply>-<card>-<comment> gives OnClick all three values.
				if (listRespuestasData.d [i].codUsuario + string.Empty == user.codigo) {
					instRespuesta = Instantiate (PrefabRespuestaEliminar, this.transform.position, Quaternion.identity);
					instRespuesta.transform.GetChild (0).GetChild (2).name = "bEzabatuRespuesta-" + listRespuestasData.d [i].codigo + "-" + k + "-" + codigo;
					instRespuesta.transform.GetChild (0).GetChild (2).GetComponent<Button> ().onClick.AddListener (() => {
						OnClick ();
					});
				} else {
					instRespuesta = Instantiate (PrefabRespuesta, this.transform.position, Quaternion.identity);
				}
                instRespuesta.transform.GetChild(0).GetComponent<TextMeshProUGUI>().SetText(listRespuestasData.d[i].Respuesta.Replace ("ComIlla", "\"").Replace ("saltoLinea", System.Environment.NewLine));
				string role=string.Empty;
				// rolecod 2 and 1 give the two tags. Any other value leaves role empty, and then
				// the avatar gets no profile link.
				if (listRespuestasData.d[i].rolecod==2) {
					role = "espezialista";
				}else if(listRespuestasData.d[i].rolecod==1){
					role = "ezespezialista";
				}
				// Replies by others link their avatar to usuarios.OnClick, which reads the profile
				// code and states from the name built here.
				if (role != string.Empty && listRespuestasData.d [i].codUsuario + string.Empty != user.codigo) {
					instRespuesta.transform.GetChild (0).GetChild (0).name = "bUsuario-" + listRespuestasData.d [i].codUsuario + "-" + listRespuestasData.d [i].EGOERA + "-" + role + "-" + listRespuestasData.d [i].EGOERAUNION;
					instRespuesta.transform.GetChild (0).GetChild (0).GetComponent<Button> ().onClick.AddListener (() => {
						usuarios.OnClick ();
					});
				}
                string argazki = string.Empty;
                if (listRespuestasData.d[i].avatar != string.Empty){
					argazki = user.mainPathImagenes + "idcontent/usuarios/" + listRespuestasData.d [i].avatar;
					if (File.Exists (RutaLocal(listRespuestasData.d [i].avatar))) {
						byte[] fileData = File.ReadAllBytes (RutaLocal(listRespuestasData.d [i].avatar));
						Texture2D mitexture = new Texture2D(8, 8);
						mitexture.LoadImage (fileData);
						Sprite spriteToUse = Sprite.Create (mitexture, new Rect (0, 0, mitexture.width, mitexture.height), new Vector2 (0, 0), 100.0f);
						instRespuesta.transform.GetChild (0).GetChild (0).GetComponent<Image> ().sprite = spriteToUse;
					}
					// Like the profile avatar, a reply avatar is downloaded even after a cached
					// copy was shown. A failure switches it to the default sprite.
					WWW www = new WWW (argazki);
					yield return www;
					if(www.error==null)
					{
                        Texture2D mitexture;
                        try{
							mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
							www.LoadImageIntoTexture(mitexture);
                        }           // 24
                        catch{
							mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
							www.LoadImageIntoTexture(mitexture);
                        }           // 32
                        byte[] pngFile = mitexture.EncodeToPNG();
						File.WriteAllBytes(RutaLocal(listRespuestasData.d [i].avatar), pngFile);
						Sprite spriteToUse = Sprite.Create(mitexture,new Rect(0, 0, mitexture.width, mitexture.height),new Vector2(0, 0),100.0f);
						instRespuesta.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite=spriteToUse;
                    } else{
						instRespuesta.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite=principal.spriteToUseDefault;
                    }
                } else{
					instRespuesta.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite=principal.spriteToUseDefault;
                }
                instRespuesta.transform.SetParent(ContainerComentarios.transform.GetChild(k).GetChild(1), false);
            }
        }
        yield return null;
    }

    /// <summary>
    /// Sends the like, then updates the card without reading the server reply: the button becomes
    /// bNoMeGusta and the counter goes up by one.
    /// </summary>
    IEnumerator setMegusta(string codigo, string comentario)
    {
        UnityWebRequest wsetMegusta = UnityWebRequest.Get(user.mainPath + "Set_MeGusta?codUsuario=" + user.codigo + "&codComentario=" + codigo + string.Empty);
        yield return wsetMegusta.SendWebRequest();
		// comentario is the card index from the button name, which matches the child index because
		// cards are appended in list order.
		ContainerComentarios.transform.GetChild (int.Parse (comentario)).transform.GetChild (0).GetChild (ContainerComentarios.transform.GetChild (int.Parse (comentario)).transform.GetChild (0).childCount - 1).GetChild (0).GetChild (0).name = "bNoMeGusta-"+codigo+"-"+comentario;
		ContainerComentarios.transform.GetChild (int.Parse (comentario)).GetChild (0).GetChild (ContainerComentarios.transform.GetChild (int.Parse (comentario)).transform.GetChild (0).childCount - 1).GetChild (0).GetChild (0).GetChild (1).GetComponent<Image> ().overrideSprite = Resources.Load<Sprite> ("bihotza02");
		// The new count is the displayed count plus one, for example "4" becomes "5". A
		// non-numeric label makes int.Parse throw.
		ContainerComentarios.transform.GetChild (int.Parse (comentario)).GetChild (0).GetChild (ContainerComentarios.transform.GetChild (int.Parse (comentario)).transform.GetChild (0).childCount - 1).GetChild (0).GetChild (0).GetChild (0).GetComponent<Text> ().text = (int.Parse(ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(comentario)).transform.GetChild(0).childCount-1).GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text)+1)+string.Empty;
    }
    /// <summary>
    /// Reverse of setMegusta: the button becomes bMeGusta again, with the empty heart and the count
    /// reduced by one.
    /// </summary>
    IEnumerator setNoMegusta(string codigo, string comentario)
    {
        UnityWebRequest wsetMegusta = UnityWebRequest.Get(user.mainPath + "Set_NoMeGusta?codUsuario=" + user.codigo + "&codComentario=" + codigo + string.Empty);
        yield return wsetMegusta.SendWebRequest();
		ContainerComentarios.transform.GetChild (int.Parse (comentario)).transform.GetChild (0).GetChild (ContainerComentarios.transform.GetChild (int.Parse (comentario)).transform.GetChild (0).childCount - 1).GetChild (0).GetChild (0).name = "bMeGusta-"+codigo+"-"+comentario;
		ContainerComentarios.transform.GetChild (int.Parse (comentario)).GetChild (0).GetChild (ContainerComentarios.transform.GetChild (int.Parse (comentario)).transform.GetChild (0).childCount - 1).GetChild (0).GetChild (0).GetChild (1).GetComponent<Image> ().overrideSprite = Resources.Load<Sprite> ("bihotza01");
		ContainerComentarios.transform.GetChild (int.Parse (comentario)).GetChild (0).GetChild (ContainerComentarios.transform.GetChild (int.Parse (comentario)).transform.GetChild (0).childCount - 1).GetChild (0).GetChild (0).GetChild (0).GetComponent<Text> ().text = (int.Parse(ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(comentario)).transform.GetChild(0).childCount-1).GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text)-1)+string.Empty;
    }

    /// <summary>
    /// Posts the reply typed in Respuesta to comment codComentario, then on success reloads the
    /// comment list from page 0 and shows a confirmation for three seconds. nondik chooses whose
    /// comments are reloaded.
    /// </summary>
    IEnumerator respuestaNueva(int codComentario, string nondik)
    {
        // The text is URL-escaped, spaces and newlines included, before it goes into the query
        // string.
        string textu = UnityWebRequest.EscapeURL(Respuesta.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(1).GetComponent<InputField>().text);
		// The Comentarios component's reset runs before the empty check, whichever branch follows.
		comentarios.ResetRespuesta ();
        if (textu != string.Empty) {
			UnityWebRequest winsertComentario = UnityWebRequest.Get (user.mainPath + "Insert_Respuesta?codUsuario=" + user.codigo + "&codComentario=" + codComentario + "&texto=" + principal.tildeak (textu) + "&notifikazioa=0");  
			yield return winsertComentario.SendWebRequest ();
            string temp = winsertComentario.downloadHandler.text;
            // A reply containing a minus sign is taken as failure: nothing reloads, no popup
            // shows, and the answer panel stays open.
            if (!temp.Contains("-")) {
				// All cards are destroyed so page 0 is rebuilt with indices starting at 0. The
				// deferred Destroy completes while loadComentarios waits for its request.
				for (int i = 0; i < ContainerComentarios.transform.childCount; i++) {
					Destroy (ContainerComentarios.transform.GetChild (i).gameObject);
				}
				// HBC reloads the comments of the fixed code "6", and any other value reloads the
				// viewed profile's comments.
				if (nondik == "HBC") {
					yield return StartCoroutine (loadComentarios (0, "6"));
				} else {
					yield return StartCoroutine (loadComentarios (0, listUsuarioData.d [0].codigo + string.Empty));
				}
				EnviarCorrecto.gameObject.SetActive (true);
				PopUp.SetActive (true);
				// The confirmation stays up for three seconds before the popup and the answer
				// panel close.
				yield return new WaitForSeconds (3f);
				PopUp.SetActive (false);
				EnviarCorrecto.gameObject.SetActive (false);
				PanelNuevaRespuesta.SetActive (false);
            }
        } else {
			// Empty input shows the empty-field message for three seconds and sends nothing.
			CampoVacio.gameObject.SetActive (true);
			PopUp.SetActive (true);
			yield return new WaitForSeconds (3f);
			PopUp.SetActive (false);
			CampoVacio.gameObject.SetActive (false);
		}
    }

	/// <summary>
	/// Saves the rating puntuak (already doubled by izarraSakatu), then refreshes the shown average
	/// and vote count.
	/// </summary>
	IEnumerator GehituPuntuak(int puntuak)
	{
		UnityWebRequest wSetPuntosByUser;
		// Puntuak 0 means no stored rating, so a new one is inserted; any other value updates the
		// existing one.
		if (Puntuak == 0) {
			wSetPuntosByUser = UnityWebRequest.Get (user.mainPath + "Insert_Puntos_Especialista_ByUser?codEspecialista=" + listUsuarioData.d[0].codigo + "&codUsuario=" + user.codigo + "&puntuak=" + puntuak);  
		} else {
			wSetPuntosByUser = UnityWebRequest.Get (user.mainPath + "Update_Puntos_Especialista_ByUser?codEspecialista=" + listUsuarioData.d[0].codigo + "&codUsuario=" + user.codigo + "&puntuak=" + puntuak);  
		}
		yield return wSetPuntosByUser.SendWebRequest();
		// The averages are reloaded only after the save request finishes, so they include the new
		// vote.
		yield return StartCoroutine (loadDatosPuntos (listUsuarioData.d [0].codigo));
		Media.text = listPuntosDatosData.d[0].media + string.Empty;
		ZenbatPuntu.text = listPuntosDatosData.d[0].votos + string.Empty;
	}

	/// <summary>
	/// Handles a click on star j (0-based): refreshes Puntuak, lights stars 0 to j, then saves.
	/// </summary>
	IEnumerator izarraSakatu(int j){
		yield return StartCoroutine (loadPuntos (listUsuarioData.d[0].codigo));
		// First every star is lit, then the loop below dims those after j. Example with five stars
		// and j = 2: stars 3 and 4 are dimmed.
		for (int i = 0; i <= Estrellas.transform.childCount -1; i++) {
			Estrellas.transform.GetChild (i).GetComponent<Image> ().color = new Color32 (255, 255, 255, 255);
		}
		for (int i = Estrellas.transform.childCount - 1; i > j; i--) {
			Estrellas.transform.GetChild (i).GetComponent<Image> ().color = new Color32 (255, 255, 255, 100);
		}

		// The saved value is (j + 1) * 2, so star index 2 sends 6, which loadPuntos later halves
		// back to 3 stars.
		yield return StartCoroutine(GehituPuntuak ((j+1)*2));
	}

	/// <summary>
	/// Sends the union request for the viewed profile. The button was already switched by the
	/// caller, and the reply is not read.
	/// </summary>
	IEnumerator enviarNotificacionUnion(){
		UnityWebRequest wsetAmigo1=UnityWebRequest.Get(user.mainPath+"set_amigo_union?codusuario="+user.codigo+"&codamigo="+listUsuarioData.d[0].codigo+string.Empty);  
		yield return wsetAmigo1.SendWebRequest();
	}

    /// <summary>
    /// Handler for every button whose listener is added here. It reads the name of the object the
    /// EventSystem has selected, so it must be called from a click on that object.
    /// </summary>
    public void OnClick()
    {
		string name = EventSystem.current.currentSelectedGameObject.name;
        // Part 0 is the action and the following parts are its arguments. A value that itself
        // contains '-' would shift the parts.
        string[] words = name.Split('-');
        switch (words[0])
        {
		case "bLink":
			if (listComentariosData.d [int.Parse (words [1])].Link.Contains ("http")) {
				Application.OpenURL (listComentariosData.d [int.Parse (words [1])].Link.Replace ("ComIlla", "\""));
			} else {
				Application.OpenURL ("http://"+listComentariosData.d [int.Parse (words [1])].Link.Replace ("ComIlla", "\""));
			}
			break;
        case "bComentario":
            PanelNuevoComentario.SetActive(true);
            // The accept button of the new comment panel is renamed bAceptar-False each time the
            // panel opens.
            PanelNuevoComentario.transform.GetChild(0).GetChild(4).GetChild(1).name = "bAceptar-False";
            break;
        case "bMeGusta":
            StartCoroutine(setMegusta(words[1], words[2]));
            break;
        case "bNoMeGusta":
            StartCoroutine(setNoMegusta(words[1], words[2]));
            break;
        case "bRespuestas":
			// Replies are loaded only when the card's reply counter is not "0". The button is then
			// renamed bNoRespuestas so the next click collapses the panel.
			if (ContainerComentarios.transform.GetChild (int.Parse (words [2])).GetChild (0).GetChild (ContainerComentarios.transform.GetChild (int.Parse (words [2])).GetChild (0).childCount - 1).GetChild (0).GetChild (2).GetChild (0).GetChild (0).GetComponent<Text> ().text != "0") {
				StartCoroutine (loadRespuestas (Int32.Parse (words [1]), Int32.Parse (words [2])));
				ContainerComentarios.transform.GetChild (int.Parse (words [2])).GetChild (1).gameObject.SetActive(true);
				ContainerComentarios.transform.GetChild (int.Parse (words [2])).GetChild (0).GetChild (ContainerComentarios.transform.GetChild (int.Parse (words [2])).GetChild (0).childCount - 1).GetChild (0).GetChild (2).name = "bNoRespuestas-" + words [1] + "-" + words [2];
				ContainerComentarios.transform.GetChild (int.Parse (words [2])).GetChild (0).GetChild (ContainerComentarios.transform.GetChild (int.Parse (words [2])).GetChild (0).childCount - 1).GetChild (0).GetChild (2).GetChild (0).GetChild (0).GetChild (0).GetChild (0).GetComponent<Image> ().overrideSprite = Resources.Load<Sprite> ("hiruki");
			}
			break;
        case "bNoRespuestas":
			// Collapses the replies panel and restores the bRespuestas name and arrow sprite
			// without destroying the loaded replies.
			ContainerComentarios.transform.GetChild (int.Parse (words [2])).GetChild (1).gameObject.SetActive(false);
			ContainerComentarios.transform.GetChild (int.Parse (words [2])).GetChild (0).GetChild (ContainerComentarios.transform.GetChild (int.Parse (words [2])).GetChild (0).childCount - 1).GetChild (0).GetChild (2).name = "bRespuestas-" + words [1] + "-" + words [2];
			ContainerComentarios.transform.GetChild (int.Parse (words [2])).GetChild (0).GetChild (ContainerComentarios.transform.GetChild (int.Parse (words [2])).GetChild (0).childCount - 1).GetChild (0).GetChild (2).GetChild (0).GetChild (0).GetChild (0).GetChild (0).GetComponent<Image> ().overrideSprite = Resources.Load<Sprite> ("hiruki 1");
            break;
        case "bAgregar":
            // The buttons switch to their remove and union-remove look at once, without waiting
            // for agregatuLaguna to finish.
            StartCoroutine(homeUsuarioAmigo.agregatuLaguna(listUsuarioData.d[0].codigo, true));
			PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (4).GetChild (2).GetChild (0).GetComponent<Image> ().overrideSprite = Resources.Load<Sprite> ("laguna-kendu");
			PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (4).GetChild (2).name = "bKendu";
			PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (4).GetChild (4).GetChild (0).GetComponent<Image> ().overrideSprite = Resources.Load<Sprite> ("union-lodia");
			PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (4).GetChild (4).name = "bKenduUnion";
			break;
		case "bKendu":
			// The remove-friend action only opens a confirmation popup here, and the popup's name
			// carries the viewed profile code.
			botoiak.SetActive (true);
			SolicitudCancelar.gameObject.SetActive (true);
			PopUpTxikia.name = "PopUpTxikia-"+listUsuarioData.d[0].codigo;
			PopUpTxikia.SetActive (true);
			break;
		case "bAjustes":
			// The settings views are loaded and the profile panel is replaced by
			// PanelConfiguracion. The online service data is loaded only for roleCod "2".
			StartCoroutine(datosUsuario.CargarDatos(false));
			StartCoroutine(afinidades.loadAfinidades());
			configuracion.loadConfiguracion ();
			if (user.roleCod == "2") {
				StartCoroutine (datosServicioOnline.CargarDatos ());
			}
			PanelEspecialistaAmigo.SetActive(false);
			PanelConfiguracion.SetActive(true);
			break;
		case "bAtras":
			break;
		case "bSiguiente":
			// Destroys the container's last child, expected to be the clicked next button, then
			// loads the page number in words[1].
			Destroy (ContainerComentarios.transform.GetChild (ContainerComentarios.transform.childCount - 1).gameObject);
			StartCoroutine(loadComentarios(int.Parse(words[1]), listUsuarioData.d[0].codigo+string.Empty));
			break;
		case "bComentar":
			PanelNuevaRespuesta.SetActive(true);
			// Panel name format PanelNuevaRespuesta-<comment>-HEA-<author>. bAceptarRespuesta
			// later reads part 1 as the comment code and part 2 as the nondik value.
			PanelNuevaRespuesta.name = "PanelNuevaRespuesta-" + words [1]+"-HEA-"+words [3];
			break;
        case "bAceptarRespuesta":
            StartCoroutine(respuestaNueva(Int32.Parse(PanelNuevaRespuesta.name.Split('-')[1]), PanelNuevaRespuesta.name.Split('-')[2]));
            break;
		case "bEstrella":
			// words[1] is the 0-based star index.
			StartCoroutine (izarraSakatu (int.Parse (words [1])));
			break;
		case "bChatPerfilEsp":
			// The chat list is emptied before page 0 is built, since loadChatAmigo only adds
			// messages.
			for (int i = 0; i < chats.ContainerMensajes.transform.childCount; i++) {
				Destroy (chats.ContainerMensajes.transform.GetChild (i).gameObject);
			}
			StartCoroutine (loadChatAmigo (0,0));
			break;
		case "bConsultaPerfilEsp":
			// The loading panel shown here is hidden at the end of loadConsultaAmigo.
			principal.PanelCargandoTrue ();
			StartCoroutine (loadConsultaAmigo ());
			break;
		case "bChat":
			// Hides children 1 and 2 and shows child 3. The service button inside it is hidden for
			// roleCod "2" and shown for any other role, without the online check done in
			// loadEspecialistaAmigo.
			PanelEspecialistaAmigo.transform.GetChild (1).gameObject.SetActive (false);
			PanelEspecialistaAmigo.transform.GetChild (2).gameObject.SetActive (false);
			PanelEspecialistaAmigo.transform.GetChild (3).gameObject.SetActive (true);
			if (user.roleCod == "2") {
				PanelEspecialistaAmigo.transform.GetChild (3).GetChild (0).GetChild (1).GetChild (0).gameObject.SetActive (false);
			} else {
				PanelEspecialistaAmigo.transform.GetChild (3).GetChild (0).GetChild (1).GetChild (0).gameObject.SetActive (true);
			}
			break;
		// The union button switches to its remove state before the request is sent.
		case "bUnion":
			PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (4).GetChild (4).GetChild (0).GetComponent<Image> ().overrideSprite = Resources.Load<Sprite> ("union-lodia");
			PanelEspecialistaAmigo.transform.GetChild (0).GetChild (0).GetChild (4).GetChild (4).name = "bKenduUnion";
			StartCoroutine (enviarNotificacionUnion ());
			break;
		case "bIrekiLagunaUnion":
			StartCoroutine (KargatuUnion());
			break;
		case "bEzabatuRespuesta":
			BotoiakElComEspAmigo.SetActive (true);
			homePrivolor.EliminarComTXT.gameObject.SetActive (true);
			homePrivolor.PopUpTxikia.SetActive (true);
			// The popup name PopUp-<reply>-<card>-<comment> keeps the values taken from the delete
			// button's name.
			homePrivolor.PopUpTxikia.name = "PopUp-"+words[1]+"-"+words[2]+"-"+words[3];
			break;
		case "bAceptarEliminarRespuesta":
			// Popup name parts 1, 3 and 2 become EliminarRespuesta's post, codComentario and k, in
			// that order.
			StartCoroutine (EliminarRespuesta (int.Parse(homePrivolor.PopUpTxikia.name.Split('-')[1]), int.Parse(homePrivolor.PopUpTxikia.name.Split('-')[3]), int.Parse(homePrivolor.PopUpTxikia.name.Split('-')[2])));
			break;
		case "bAgenda":
			StartCoroutine (cargaAgenda ());
			break;
		case "bSiguienteMensajes":
			// Child 0 of the chat list is the next button, because it was inserted as first
			// sibling. Part 1 of the name is the page to load and part 2 the ind value.
			Destroy (chats.ContainerMensajes.transform.GetChild (0).gameObject);
			StartCoroutine (loadChatAmigo (int.Parse (words[2]),int.Parse (words[1])));
			break;
		default:
			break;
        }
    }

	/// <summary>
	/// Wraps CargarUsuarioUnion between showing and hiding the loading panel.
	/// </summary>
	IEnumerator KargatuUnion()
	{
		principal.PanelCargandoTrue ();
		yield return StartCoroutine(CargarUsuarioUnion ());
		principal.PanelCargandoFalse ();
	}

	/// <summary>
	/// Deletes reply post of comment codComentario and updates card k: the reply count goes down by
	/// one, and the replies panel closes and is reset to its collapsed button state.
	/// </summary>
	IEnumerator EliminarRespuesta(int post, int codComentario, int k)
	{
		GameObject container = ContainerComentarios;
		BotoiakElComEspAmigo.SetActive (false);
		homePrivolor.EliminarComTXT.gameObject.SetActive (false);
		homePrivolor.PopUpTxikia.SetActive (false);
		UnityWebRequest wEliminarComentario = UnityWebRequest.Get(user.mainPath + "Delete_Comentario?codigo=" + post+"&codComentario="+ codComentario);  
		yield return wEliminarComentario.SendWebRequest();
		// The reply reload is started without waiting, so it fills the replies panel that the next
		// lines hide.
		StartCoroutine(loadRespuestas (codComentario, k));
		// The counter is reduced locally from its displayed text, for example "3" becomes "2", and
		// is not read back from the server.
		container.transform.GetChild (k).GetChild (0).GetChild (container.transform.GetChild (k).transform.GetChild (0).childCount - 1).GetChild (0).GetChild (2).GetChild (0).GetChild (0).GetComponent<Text> ().text = (int.Parse (container.transform.GetChild (k).GetChild (0).GetChild (container.transform.GetChild (k).transform.GetChild (0).childCount - 1).GetChild (0).GetChild (2).GetChild (0).GetChild (0).GetComponent<Text> ().text) - 1)+string.Empty;
		container.transform.GetChild (k).GetChild (1).gameObject.SetActive (false);
		// The replies button sits in the text block's action row, as loadComentarios built it.
		string[] words = container.transform.GetChild (k).GetChild (0).GetChild (container.transform.GetChild (k).transform.GetChild (0).childCount - 1).GetChild (0).GetChild (2).name.Split ('-');
		// Parts 1 and 2 of the old button name (comment code and card index) are kept, and only
		// the action is reset to bRespuestas.
		container.transform.GetChild (k).GetChild (0).GetChild (container.transform.GetChild (k).transform.GetChild (0).childCount - 1).GetChild (0).GetChild (2).name = "bRespuestas-" + words [1] + "-" + words [2];
		container.transform.GetChild (k).GetChild (0).GetChild (container.transform.GetChild (k).transform.GetChild (0).childCount - 1).GetChild (0).GetChild (2).GetChild (0).GetChild (0).GetChild (0).GetChild (0).GetComponent<Image> ().overrideSprite = Resources.Load<Sprite> ("hiruki 1");
	}

	/// <summary>
	/// Fills PanelUnion from a union request plus the already loaded profile in listUsuarioData and
	/// spriteToUseIru, then switches the ScrollSnapRect to page 3.
	/// </summary>
	IEnumerator CargarUsuarioUnion(){
		UnityWebRequest wloadUsuarioDatos=UnityWebRequest.Get(user.mainPath+"Get_Union_Datos_Usuario?codUsuario="+listUsuarioData.d[0].codigo+"&codAmigo="+user.codigo+"&idioma="+user.idioma);  
		yield return wloadUsuarioDatos.SendWebRequest();
		string tempDatosUnion = wloadUsuarioDatos.downloadHandler.text;
		tempDatosUnion = principal.DecodeEncodedNonAsciiCharacters(tempDatosUnion);
		tempDatosUnion = principal.StripHTML(tempDatosUnion);
		tempDatosUnion = tempDatosUnion.Replace ("\r\n", "saltoLinea").Replace (@"\\r\\n", "saltoLinea").Replace (@"\r\n", "saltoLinea").Replace ("\r", string.Empty).Replace ("\t", "tabulaZioa").Replace ("\\", string.Empty).Replace ("]\"", "]").Replace ("\"[", "[");
		DataUsuario usuarioDatos = JsonUtility.FromJson<DataUsuario>(tempDatosUnion);
		// Yielding the parsed object waits one frame.
		yield return usuarioDatos;

		if (usuarioDatos != null && usuarioDatos.d.Count>0) {
			// Place, region, match fill, name and senderoNatal come from listUsuarioData. The
			// union reply gives compatibilidad, birth date, codes and states.
			PanelUnion.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetComponent<Text>().text = listUsuarioData.d[0].pueblo;
			PanelUnion.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(1).GetComponent<Text>().text = listUsuarioData.d[0].estado;
			PanelUnion.transform.GetChild (0).GetChild (2).GetChild (1).GetComponent<Image>().fillAmount = (float)dec;
			PanelUnion.transform.GetChild (0).GetChild (3).GetChild (1).GetChild (1).GetComponent<Text>().text = listUsuarioData.d[0].nombre.Replace ("ComIlla", "\"");
			PanelUnion.transform.GetChild (0).GetChild (3).GetChild (1).GetChild (2).GetComponent<TextMeshProUGUI> ().SetText (usuarioDatos.d [0].compatibilidad);
			string text;
			if (user.idioma == "1") {
				text = " años";
			} else {
				text = " years old";
			}
			// The birth date is parsed three times to build a day/month/year string for
			// lortuUrteak, and the unit text follows idioma as in loadEspecialistaAmigo.
			PanelUnion.transform.GetChild (0).GetChild (2).GetChild (0).GetChild (2).GetComponent<Text>().text = string.Empty+principal.lortuUrteak(
				principal.DateTimeParse (usuarioDatos.d[0].fechaNacimiento).Day+"/"+principal.DateTimeParse (usuarioDatos.d[0].fechaNacimiento).Month+"/"+principal.DateTimeParse (usuarioDatos.d[0].fechaNacimiento).Year)+ text;
			PanelUnion.transform.GetChild (0).GetChild (2).GetChild (0).GetChild (3).GetChild(0).GetComponent<Text> ().text = listUsuarioData.d[0].senderoNatal+string.Empty;
			// spriteToUseIru is null only when no profile has been loaded, since
			// loadEspecialistaAmigo sets it to at least the default sprite.
			if (spriteToUseIru != null) {
				PanelUnion.transform.GetChild (0).GetComponent<Image> ().sprite = spriteToUseIru;
				PanelUnion.transform.GetChild (0).GetChild (3).GetChild (1).GetChild (0).GetComponent<Image> ().sprite = spriteToUseIru;
			} else {
				PanelUnion.transform.GetChild (0).GetComponent<Image> ().sprite = principal.spriteToUseDefault;
				PanelUnion.transform.GetChild (0).GetChild (3).GetChild (1).GetChild (0).GetComponent<Image> ().sprite = principal.spriteToUseDefault;
			}
			// The viewed profile's roleCod 2 writes the ezespezialista tag into both user button
			// names and shows child 0's marker. Other roles write espezialista and hide the
			// marker.
			if (listUsuarioData.d [0].roleCod == 2) {
				PanelUnion.transform.GetChild (0).GetChild (3).GetChild (1).GetChild (0).GetChild (0).gameObject.SetActive (true);
				PanelUnion.transform.GetChild (0).GetChild (3).GetChild (1).GetChild (0).name = "bUsuario-" + usuarioDatos.d [0].codigo + "-" + usuarioDatos.d [0].EGOERA + "-ezespezialista-" + usuarioDatos.d [0].EGOERAUNION;
				PanelUnion.transform.GetChild (0).GetChild (3).GetChild (1).GetChild (3).GetChild(1).name = "bUsuario-" + usuarioDatos.d [0].codigo + "-" + usuarioDatos.d [0].EGOERA + "-ezespezialista-" + usuarioDatos.d [0].EGOERAUNION;
			} else {
				PanelUnion.transform.GetChild (0).GetChild (3).GetChild (1).GetChild (0).GetChild (0).gameObject.SetActive (false);
				PanelUnion.transform.GetChild (0).GetChild (3).GetChild (1).GetChild (0).name = "bUsuario-" + usuarioDatos.d [0].codigo + "-" + usuarioDatos.d [0].EGOERA + "-espezialista-" + usuarioDatos.d [0].EGOERAUNION;
				PanelUnion.transform.GetChild (0).GetChild (3).GetChild (1).GetChild (3).GetChild(1).name = "bUsuario-" + usuarioDatos.d [0].codigo + "-" + usuarioDatos.d [0].EGOERA + "-espezialista-" + usuarioDatos.d [0].EGOERAUNION;
			}
		}
		// Child 3 of the user block is hidden whether or not the union data arrived.
		PanelUnion.transform.GetChild (0).GetChild (3).GetChild (1).GetChild (3).gameObject.SetActive (false);
		GameObject.Find ("PanelGeneral").transform.GetChild (0).GetComponent<ScrollSnapRect> ().SetPage (3);
	}

	/// <summary>
	/// Opens the agenda for the viewed profile. It resets the event detail and calendar filter
	/// first, then stores the profile code in the name of the agenda's child 0.
	/// </summary>
	public IEnumerator cargaAgenda(){
		if (listUsuarioData != null && listUsuarioData.d.Count > 0) {
            //FILTRO
            DetalleEvento dEvento = panelAgenda.transform.GetChild(2).GetComponent<DetalleEvento>();
            // The detail is marked stale, so its content is not taken as current for this profile.
            dEvento.detalleactualizado = false;
            //FILTRO

            panelAgenda.SetActive (true);

            //FILTRO
            panelAgenda.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<CalendarController>().filtro = false;
            // The filter is switched off and its parameters cleared, so the calendar opens
            // unfiltered.
            panelAgenda.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<CalendarController>().parametrosfiltro = string.Empty;
            //FILTRO

            panelAgenda.transform.GetChild (0).name = panelAgenda.transform.GetChild (0).name.Split('-')[0] + "-" + listUsuarioData.d[0].codigo;
			// The agenda replaces the general scroll view by hiding its child 0. Nothing happens
			// when no profile is loaded.
			PanelGeneral.transform.GetChild (0).gameObject.SetActive (false);
		}

		yield return null;
	}
} 
