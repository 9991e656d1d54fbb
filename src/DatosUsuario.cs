/*
 * Drives the profile form of a Unity app. It fills the data page of the settings panel from the
 * backend, lets the user edit fields, pick avatar and background pictures and choose a location,
 * then saves it all back. Start picks the user or specialist set of panels from the role, and
 * every later field access walks child indexes below PanelDatos, so PanelDatos must be re-derived
 * whenever PanelConfiguracion changes. OnClick dispatches on the clicked button's name; bGuardar
 * checks the date, then guardarDatos starts the picture uploads in EnviarFoto, sends the profile
 * update and reloads the form through CargarDatos(true). The town is searched with Google Places
 * in bilaketa, and the chosen row is resolved in EginBigarrenBilaketa into the herria, probintzia
 * and estatua fields that guardarDatos sends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using System.IO;
using UnityEngine.Networking;

using System.Net;

using CornFlex;



/// <summary>
/// Needs objects named User_Control and CargaDatosPrincipal in the scene, since Start looks up its
/// collaborators by those names.
/// </summary>
public class DatosUsuario : MonoBehaviour {
    /// <summary>
    /// Collaborators found by object name in Start. Every backend URL is built from user.mainPath
    /// and user.codigo, and principal supplies the text decoders and the loading panel.
    /// </summary>
    private UserData user;    private Principal principal;
    private HomeUsuario homeUsuario;
    private DatosServicioOnline datosServicioOnline;
    private Afinidades afinidades;
    private Consultas consultas;

    /// <summary>
    /// Scene references set in the inspector. Start chooses one member of each Usu/Esp pair, and
    /// the private PanelConfiguracion and PanelBusqueda point at whichever member is live.
    /// </summary>
    public GameObject PanelDatosUsuario;    public GameObject PanelHomeUsuario;    public GameObject PanelHomeEspecialista;    public GameObject PanelHome;    public GameObject GoikoBarra;    public GameObject PanelConfiguracionUsu;
    /// <summary>
    /// PanelDatos is child 3/0/0/0 of the live settings panel. Under its child 1/1/0 the form rows
    /// are indexed: 0 name, 1 surnames, 2 email, 3 avatar, 4 background, 5 phone, 6 sex dropdown, 7
    /// birth date, 8 town, 10 role toggle, 11 specialist block, 12 the block shown otherwise.
    /// Reordering that hierarchy breaks every lookup in this class.
    /// </summary>
    public GameObject PanelConfiguracionEsp;    private GameObject PanelConfiguracion;    private GameObject PanelDatos;
    public GameObject PanelBusquedaUsuario;
    public GameObject PanelBusquedaEspecialista;
    private GameObject PanelBusqueda;
    /// <summary>
    /// Applied by LateUpdate: the bold font marks the tab of the current page, and the normal font
    /// marks every other tab.
    /// </summary>
    public Font fontNormala;
    public Font fontNegrita;
    /// <summary>
    /// Role the form is set to now. Start sets it from user.roleCod, CargarDatos from
    /// homeUsuario.rol, and the toggle buttons flip it; guardarDatos reads it to choose the role it
    /// sends.
    /// </summary>
    public bool especialista;

    /// <summary>
    /// Path of the newly picked avatar; nombreFotoFondoa below does the same for the background.
    /// Null means untouched, so nothing is uploaded. An empty string, set by bCerrarFoto, makes the
    /// save clear the picture on the server. Any other value is re-encoded and uploaded.
    /// </summary>
    private string nombreFoto;
    private string nombreFotoFondoa;
    
    /// <summary>
    /// Shared popup frame; each message coroutine turns on one text inside it for three seconds.
    /// </summary>
    public GameObject PopUp;    public Text DatosCorrecto; 

    /// <summary>
    /// Last autocomplete result from bilaketa. EginBigarrenBilaketa indexes its predictions with
    /// the dropdown value, so option i and predictions[i] must stay in step.
    /// </summary>
    private DataResultados listResultadosData;
    private DataResultadosPro listResultadosDataPro;
    /// <summary>
    /// Profile parsed by CargarDatos; only its first row, d[0], is read.
    /// </summary>
    public DataUsuario usuarioDatos;

    /// <summary>
    /// Result lists for the town search; Start picks one of them into dropD by role.
    /// </summary>
    public Dropdown dropDUsuario;
    public Dropdown dropDEspecialista;
    private Dropdown dropD;

    public GameObject popUpMapa;

    /// <summary>
    /// Hidden while the map popup is open and shown again when it closes.
    /// </summary>
    public GameObject[] objetosDesactivar;
    public Camera mapCamera;

    /// <summary>
    /// Set when the user switches the form to specialist with the toggle. After a save, CargarDatos
    /// jumps once to page 3 and clears it.
    /// </summary>
    private bool especialistaKlick;   
    
    /// <summary>
    /// Sprites of the newly picked pictures. bGuardar copies a non-null one onto the header of the
    /// home panel before saving.
    /// </summary>
    public Sprite avatarBerria;
    public Sprite fondoBerria;
    /// <summary>
    /// Copies of the name and location values, taken when bGuardar runs.
    /// </summary>
    public string name;
    public string puebloG;
    public string estadoG;
    public int sexua;

    /// <summary>
    /// Target of the image picker, taken from the button suffix: 0 is the avatar and any other
    /// value the background. Form row igo + 3 is the matching image slot.
    /// </summary>
    private int igo = 1;

    /// <summary>
    /// Last map position accepted in the map popup, as invariant-culture text.
    /// </summary>
    string strlat = string.Empty;
    string strlon = string.Empty;
    /// <summary>
    /// Location parts sent by guardarDatos. CargarDatos fills them from the stored profile and
    /// EginBigarrenBilaketa from a chosen search result; text typed into the town field alone does
    /// not change them.
    /// </summary>
    private string probintzia = string.Empty;
    private string estatua = string.Empty;
    private string herria = string.Empty;
    public GameObject bMiPerfil;
    public GameObject PanelAmigos;
    /// <summary>
    /// Messages for a bad date format, an empty date and a failed save.
    /// </summary>
    public Text FormatoData;
    public Text CampoVacio;
    public Text ErrorGuardar;

    /// <summary>
    /// Name labels on the two home panels. Start picks one into panelHomeNombre, which bAtras
    /// refreshes from user.nombre.
    /// </summary>
    public Text panelHomeNombreUsu;
    public Text panelHomeNombreEsp;
    private Text panelHomeNombre;

    // Use this for initialization
    void Start () {

        // Sets up the MobileKit library before the picker calls in OnClick can use it.
        CornFlex.MobileKit.Init(true);

        // These lookups by name run once. If an object is missing, Find returns null and the
        // GetComponent call on it throws.
        user = GameObject.Find("User_Control").GetComponent<UserData>();
        principal = GameObject.Find("CargaDatosPrincipal").GetComponent<Principal>();
        homeUsuario = GameObject.Find("CargaDatosPrincipal").GetComponent<HomeUsuario>();
        datosServicioOnline = GameObject.Find("CargaDatosPrincipal").GetComponent<DatosServicioOnline>();
        afinidades = GameObject.Find("CargaDatosPrincipal").GetComponent<Afinidades>();
        consultas = GameObject.Find("CargaDatosPrincipal").GetComponent<Consultas>();

        // Role code "2" selects the specialist panels and search list; any other code, including
        // an empty one, selects the user set. In this class dropD, PanelBusqueda and
        // panelHomeNombre are set only here, so they keep this choice for the rest of the session.
        if (user.roleCod == "2") {
            especialista = true;
            PanelHomeUsuario.SetActive(false);
            PanelHomeEspecialista.SetActive(true);
            PanelConfiguracion = PanelConfiguracionEsp;
            PanelBusqueda = PanelBusquedaEspecialista;
            dropD = dropDEspecialista;
            panelHomeNombre = panelHomeNombreEsp;
        }
        else { //User
            especialista = false;
            PanelHomeUsuario.SetActive(true);
            PanelHomeEspecialista.SetActive(false);
            PanelConfiguracion = PanelConfiguracionUsu;
            PanelBusqueda = PanelBusquedaUsuario;
            dropD = dropDUsuario;
            panelHomeNombre = panelHomeNombreUsu;
        }

        // Must run before LateUpdate or any load, because they all reach the form through
        // PanelDatos.
        PanelDatos = PanelConfiguracion.transform.GetChild(3).GetChild(0).GetChild(0).GetChild(0).gameObject; //DATOS 
        // The sex dropdown is rebuilt in place. Index 0 is the prompt and 1 and 2 are the two
        // choices, matching the sexo code that CargarDatos loads and that guardarDatos sends back
        // as the dropdown value.
        PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(6).GetComponent<Dropdown>().options.Clear();
        Dropdown.OptionData option = new Dropdown.OptionData();
        Dropdown.OptionData option0 = new Dropdown.OptionData();
        Dropdown.OptionData option1 = new Dropdown.OptionData();
        // Idioma "1" gives Spanish labels; every other value gives English.
        if (user.idioma == "1") {
            option.text = "Sexo";
            option0.text = "Hombre";
            option1.text = "Mujer";
        }
        else {
            option.text = "Sex";
            option0.text = "Man";
            option1.text = "Woman";
        }
        PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(6).GetComponent<Dropdown>().options.Add(option);
        PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(6).GetComponent<Dropdown>().options.Add(option0);
        PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(6).GetComponent<Dropdown>().options.Add(option1);
        // Stays on the prompt row until CargarDatos sets the stored value.
        PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(6).GetComponent<Dropdown>().value = 0;

        GoikoBarra.SetActive(true);

    }

    // Update is called once per frame
    void Update () {
    }

    /// <summary>
    /// Runs after all Update calls each frame and repaints the tab strip from the current page of
    /// the scroll view.
    /// </summary>
    void LateUpdate() {
        if (PanelDatos.activeSelf) {  
            //para que todos los campos del personal salgan bien. Algo raro pasa con el layout group y su hijo. 
            PanelDatos.transform.GetChild(1).GetChild(1).GetComponent<VerticalLayoutGroup>().childForceExpandHeight = true;
            PanelDatos.transform.GetChild(1).GetChild(1).GetComponent<VerticalLayoutGroup>().childForceExpandHeight = false;
        }
        // Tab i is child i of both child 0 (labels) and child 1 (images) of the settings panel,
        // and the loop runs over the count of child 1. Example: on page 2 of five, tab 2 gets the
        // bold font and alpha 255, while tabs 0, 1, 3 and 4 get the normal font and alpha 150.
        if (PanelConfiguracion.activeSelf) {
            for (int i = 0; i < PanelConfiguracion.transform.GetChild(1).childCount; i++) {
                int pageIndex = PanelConfiguracion.transform.GetChild(3).GetComponent<ScrollSnapRect>()._currentPage;
                if (i == pageIndex) { //aktibo dagoeneko ze orrian sartu naizen adierazi behar dol. 
                    PanelConfiguracion.transform.GetChild(0).GetChild(i).GetChild(0).GetComponent<Text>().font = fontNegrita;
                    PanelConfiguracion.transform.GetChild(1).GetChild(i).GetComponent<Image>().color = new Color32(255, 255, 255, 255);
                }
                else {
                    PanelConfiguracion.transform.GetChild(0).GetChild(i).GetChild(0).GetComponent<Text>().font = fontNormala;
                    PanelConfiguracion.transform.GetChild(1).GetChild(i).GetComponent<Image>().color = new Color32(255, 255, 255, 150);
                }
            }
        }
    }

    /// <summary>
    /// Reloads the form from datos_usuario for user.codigo. Text fields come from the reply, but
    /// the birth date, coordinates and picture names are read from user, so those must be current
    /// first. Pass false to fetch pictures from the server, or true to read the local copies that
    /// EnviarFoto writes.
    /// </summary>
    public IEnumerator CargarDatos(bool recienguardado) {
        
        UnityWebRequest wloadUsuarioDatos = UnityWebRequest.Get(user.mainPath + "datos_usuario?codusuario=" + user.codigo);
        // The HTTP result is not checked; whatever body arrives goes on to the cleanup below.
        yield return wloadUsuarioDatos.SendWebRequest();
        string temp = wloadUsuarioDatos.downloadHandler.text;

        // The order of this cleanup matters. Line breaks become the saltoLinea marker and tabs
        // become tabulaZioa before backslashes are dropped, so the escaped \n sequence is caught
        // while its backslash still exists; otherwise it would end up as a stray n.
        temp = principal.DecodeEncodedNonAsciiCharacters(temp);
        temp = principal.StripHTML(temp);
        temp = temp.Replace("\r\n", "saltoLinea");
        // An escaped "\r\n", its backslashes doubled in a list sent as text, becomes one marker.
        temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        temp = temp.Replace("\\n", "saltoLinea");
        temp = temp.Replace("\r", string.Empty);
        temp = temp.Replace("\t", "tabulaZioa");
        temp = temp.Replace("\\", string.Empty);
        // Turns an array sent as a quoted string back into a real array for JsonUtility. Example:
        // {"d":"[{\"nombre\":…}]"} loses its backslashes at the previous step, and these two
        // replacements then give {"d":[{"nombre":…}]}.
        temp = temp.Replace("]\"", "]");
        temp = temp.Replace("\"[", "[");

        usuarioDatos = JsonUtility.FromJson<DataUsuario>(temp);
        // A reply with no rows leaves the form as it was, since every fill step is inside this
        // check.
        if (usuarioDatos != null && usuarioDatos.d.Count > 0) {
            // The ComIlla marker becomes an apostrophe. These three values are what guardarDatos
            // sends back, unless a new town search replaces them.
            herria = usuarioDatos.d[0].pueblo.Replace("ComIlla", "'");
            estatua = usuarioDatos.d[0].estado.Replace("ComIlla", "'");
            probintzia = usuarioDatos.d[0].provincia.Replace("ComIlla", "'");

            PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(0).GetComponent<InputField>().text = usuarioDatos.d[0].nombre;
            PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetComponent<InputField>().text = usuarioDatos.d[0].apellidos;
            PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(2).GetComponent<InputField>().text = usuarioDatos.d[0].Email;
            PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(5).GetComponent<InputField>().text = usuarioDatos.d[0].telefono;
            // Re-derived here, so the dropdown and all later fills go to the data page of the
            // settings panel that is live now.
            PanelDatos = PanelConfiguracion.transform.GetChild(3).GetChild(0).GetChild(0).GetChild(0).gameObject; //DATOS 
            PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(6).GetComponent<Dropdown>().options.Clear();
            Dropdown.OptionData option0 = new Dropdown.OptionData();
            Dropdown.OptionData option1 = new Dropdown.OptionData();
            Dropdown.OptionData option2 = new Dropdown.OptionData();
            if (user.idioma == "1") {
                option0.text = "Sexo";
                option1.text = "Hombre";
                option2.text = "Mujer";
            }
            else {
                option0.text = "Sex";
                option1.text = "Man";
                option2.text = "Woman";
            }
            PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(6).GetComponent<Dropdown>().options.Add(option0);
            PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(6).GetComponent<Dropdown>().options.Add(option1);
            PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(6).GetComponent<Dropdown>().options.Add(option2);
            // The caption is set by hand as well. Example: sexo 1 selects row 1 and shows Hombre
            // or Man; any code other than 0 or 1 shows the third label.
            PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(6).GetComponent<Dropdown>().value = usuarioDatos.d[0].sexo;
            if (usuarioDatos.d[0].sexo == 0) {
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(6).GetComponent<Dropdown>().captionText.text = option0.text;
            }
            else if (usuarioDatos.d[0].sexo == 1) {
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(6).GetComponent<Dropdown>().captionText.text = option1.text;
            }
            else {
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(6).GetComponent<Dropdown>().captionText.text = option2.text;
            }

            // Only the part before the first space is kept. It is split on "/" or, if there is
            // none, on "-", then rejoined with "/". Example: "05-12-1990 0:00:00" gives
            // "05-12-1990", then the parts 05, 12 and 1990, then "05/12/1990". The value must have
            // three parts.
            string fechaNacimiento = user.fechaNacimiento.Split(' ')[0];
            string[] arrayFecha;
            if (fechaNacimiento.Contains("/")) {
                arrayFecha = fechaNacimiento.Split('/');
            }
            else {
                arrayFecha = fechaNacimiento.Split('-');
            }

            string strFechaNacimiento = arrayFecha[0] + "/" + arrayFecha[1] + "/" + arrayFecha[2];
            PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(7).GetComponent<InputField>().text = strFechaNacimiento;

            PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(8).GetComponent<InputField>().text = usuarioDatos.d[0].pueblo.Replace("ComIlla", "'");
            // Descriptions are stored with saltoLinea markers, which become real line breaks here.
            PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(11).GetChild(1).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<InputField>().text = usuarioDatos.d[0].descripcion1.Replace("saltoLinea", Environment.NewLine);
            if (usuarioDatos.d[0].descripcion1.Trim().Length > 0) {
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(11).GetChild(1).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<InputField>().Select();
            }
            PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(11).GetChild(3).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<InputField>().text = usuarioDatos.d[0].descripcion2.Replace("saltoLinea", Environment.NewLine);
            if (usuarioDatos.d[0].descripcion2.Trim().Length > 0) {
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(11).GetChild(3).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<InputField>().Select();
            }
            // The coordinates come from user, not from the reply; guardarDatos writes them back
            // there on a specialist save.
            PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(11).GetChild(5).GetChild(1).GetComponent<Text>().text = user.latitud;
            PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(11).GetChild(6).GetChild(1).GetComponent<Text>().text = user.longitud;

            // After a save, the images are read straight from persistentDataPath. A picture the
            // phone holds no copy of is left as the form shows it.
            if (recienguardado) { //CAMBIA AL AVATAR NUEVO 
                if (user.avatar != string.Empty && File.Exists(Application.persistentDataPath + "/" + user.avatar)) {
                    byte[] pngBytes = System.IO.File.ReadAllBytes(Application.persistentDataPath + "/" + user.avatar);
                    Texture2D texture = new Texture2D(8, 8);
                    // LoadImage resizes the 8 by 8 starting texture to the picture's size. The
                    // sprite then spans the whole texture, with its pivot at the bottom-left
                    // corner and 100 pixels per unit.
                    texture.LoadImage(pngBytes);
                    Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0, 0), 100.0f);
                    PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(3).GetChild(3).GetComponent<Image>().sprite = sprite;
                    PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(3).GetChild(3).GetComponent<Image>().preserveAspect = true;
                }
                // The background follows the same rule, using row 4.
                if (user.fondo != string.Empty && File.Exists(Application.persistentDataPath + "/" + user.fondo)) {
                    byte[] pngBytes = System.IO.File.ReadAllBytes(Application.persistentDataPath + "/" + user.fondo);
                    Texture2D texture = new Texture2D(8, 8);
                    texture.LoadImage(pngBytes);
                    Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0, 0), 100.0f);
                    PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(4).GetChild(3).GetComponent<Image>().sprite = sprite;
                    PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(4).GetChild(3).GetComponent<Image>().preserveAspect = true;
                }
            }
            else {
                // Avatar when not just saved: a cached file in persistentDataPath is used if there
                // is one. Otherwise the picture is downloaded from idcontent/usuarios/ and cached
                // locally under the same name. An empty avatar name hides the slot.
                if (user.avatar != string.Empty) {
                    PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(3).GetChild(3).gameObject.SetActive(true);
                    string irudia = user.avatar;
                    string argazki = string.Empty;
                    if (irudia != string.Empty) {
                        argazki = user.mainPathImagenes + "idcontent/usuarios/" + irudia;
                        if (File.Exists(Application.persistentDataPath + "/" + irudia)) {
                            byte[] pngBytes = System.IO.File.ReadAllBytes(Application.persistentDataPath + "/" + irudia);
                            Texture2D texture = new Texture2D(8, 8);
                            texture.LoadImage(pngBytes);
                            Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0, 0), 100.0f);
                            PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(3).GetChild(3).GetComponent<Image>().sprite = sprite;
                            PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(3).GetChild(3).GetComponent<Image>().preserveAspect = true;
                        }
                        else {
                            // A failed download falls through to the server's default picture in
                            // the else branch.
                            WWW www = new WWW(argazki);
                            yield return www;
                            if (www.error == null) {
                                Texture2D texture;
                                // The texture is first made as RGB24, and RGB565 is used if that
                                // throws. LoadImageIntoTexture then fills it with the downloaded
                                // picture.
                                try {
                                    texture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
                                    www.LoadImageIntoTexture(texture);
                                }
                                catch {
                                    texture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB565, false);
                                    www.LoadImageIntoTexture(texture);
                                }
                                byte[] bytes = texture.EncodeToPNG();
                                // The name is resolved inside persistentDataPath. A name that
                                // lands outside it, such as one starting with "../", gives null;
                                // the copy is then skipped, but the sprite is still shown.
                                string rutaAvatar = RutaEnCarpeta(Application.persistentDataPath, irudia);
                                if (rutaAvatar != null) {
                                    System.IO.File.WriteAllBytes(rutaAvatar, bytes);
                                }
                                Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0, 0), 100.0f);
                                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(3).GetChild(3).GetComponent<Image>().sprite = sprite;
                                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(3).GetChild(3).GetComponent<Image>().preserveAspect = true;

                            }
                            else {
                                // On a download error, the server's default.jpg is shown and
                                // stored locally as default.jpg.
                                argazki = user.mainPathImagenes + "idcontent/usuarios/default.jpg";
                                WWW www2 = new WWW(argazki);
                                yield return www2;
                                Texture2D texture;
                                try {
                                    texture = new Texture2D(www2.texture.width, www2.texture.height, TextureFormat.RGB24, false);
                                    www2.LoadImageIntoTexture(texture);
                                }
                                catch {
                                    texture = new Texture2D(www2.texture.width, www2.texture.height, TextureFormat.RGB565, false);
                                    www2.LoadImageIntoTexture(texture);
                                }
                                byte[] bytes = texture.EncodeToPNG();
                                System.IO.File.WriteAllBytes(Application.persistentDataPath + "/default.jpg", bytes);
                                Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0, 0), 100.0f);
                                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(3).GetChild(3).GetComponent<Image>().sprite = sprite;
                                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(3).GetChild(3).GetComponent<Image>().preserveAspect = true;

                            }
                        }
                    }
                    else if (File.Exists(Application.persistentDataPath + "/default.jpg")) {
                        byte[] pngBytes = System.IO.File.ReadAllBytes(Application.persistentDataPath + "/" + irudia);
                        Texture2D texture = new Texture2D(8, 8);
                        texture.LoadImage(pngBytes);
                        Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0, 0), 100.0f);
                        PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(3).GetChild(3).GetComponent<Image>().sprite = sprite;
                        PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(3).GetChild(3).GetComponent<Image>().preserveAspect = true;
                    }
                    else {
                        argazki = user.mainPathImagenes + "idcontent/usuarios/default.jpg";
                        WWW www2 = new WWW(argazki);
                        yield return www2;
                        Texture2D texture;
                        try {
                            texture = new Texture2D(www2.texture.width, www2.texture.height, TextureFormat.RGB24, false);
                            www2.LoadImageIntoTexture(texture);
                        }
                        catch {
                            texture = new Texture2D(www2.texture.width, www2.texture.height, TextureFormat.RGB565, false);
                            www2.LoadImageIntoTexture(texture);
                        }
                        byte[] bytes = texture.EncodeToPNG();
                        System.IO.File.WriteAllBytes(Application.persistentDataPath + "/default.jpg", bytes);
                        Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0, 0), 100.0f);
                        PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(3).GetChild(3).GetComponent<Image>().sprite = sprite;
                        PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(3).GetChild(3).GetComponent<Image>().preserveAspect = true;
                    }
                }
                else {
                    PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(3).GetChild(3).gameObject.SetActive(false);
                }
                // The background is always fetched from the server, with no local lookup and no
                // copy written. It goes into an ARGB32 texture, which keeps an alpha channel.
                if (user.fondo != string.Empty) {
                    PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(4).GetChild(3).gameObject.SetActive(true);
                    string irudia = user.fondo;
                    string argazki = string.Empty;
                    if (irudia != string.Empty) {
                        argazki = user.mainPathImagenes + "idcontent/usuarios/" + irudia;
                        WWW www = new WWW(argazki);
                        yield return www;
                        if (www.error == null) {
                            Texture2D texture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
                            www.LoadImageIntoTexture(texture);
                            Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0, 0), 100.0f);
                            PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(4).GetChild(3).GetComponent<Image>().sprite = sprite;
                            PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(4).GetChild(3).GetComponent<Image>().preserveAspect = true;
                        }
                        else {
                            // A failed fetch shows the server's default.jpg in the background
                            // slot.
                            argazki = user.mainPathImagenes + "idcontent/usuarios/default.jpg";
                            WWW www2 = new WWW(argazki);
                            yield return www2;
                            Texture2D texture = new Texture2D(www2.texture.width, www2.texture.height, TextureFormat.ARGB32, false);
                            www2.LoadImageIntoTexture(texture);
                            Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0, 0), 100.0f);
                            PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(4).GetChild(3).GetComponent<Image>().sprite = sprite;
                            PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(4).GetChild(3).GetComponent<Image>().preserveAspect = true;
                        }
                    }
                    else {
                        argazki = user.mainPathImagenes + "idcontent/usuarios/default.jpg";
                        WWW www2 = new WWW(argazki);
                        yield return www2;
                        Texture2D texture = new Texture2D(www2.texture.width, www2.texture.height, TextureFormat.ARGB32, false);
                        www2.LoadImageIntoTexture(texture);
                        Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0, 0), 100.0f);
                        PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(4).GetChild(3).GetComponent<Image>().sprite = sprite;
                        PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(4).GetChild(3).GetComponent<Image>().preserveAspect = true;
                    }
                }
                else {
                    // An empty background name hides the slot.
                    PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(4).GetChild(3).gameObject.SetActive(false);
                }
            }

            // homeUsuario.rol is compared as text, so the int 2 matches. The toggle button is
            // renamed along with its sprite because OnClick picks the bTogle or bNoTogle case from
            // that name, so the name must change whenever the sprite does.
            if (homeUsuario.rol + string.Empty == "2") { //ESPECIALISTA 
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(10).GetChild(1).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("togle02");
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(10).GetChild(1).name = "bNoTogle";
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(11).gameObject.SetActive(true);
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(12).gameObject.SetActive(false);
                especialista = true;
                // Data for the specialist page loads alongside, as a separate coroutine.
                StartCoroutine(datosServicioOnline.CargarDatos());

                // After a save that switched this user to specialist, the view moves once to page
                // 3.
                if (recienguardado && especialistaKlick) {
                    especialistaKlick = false;
                    PanelConfiguracion.transform.GetChild(3).GetComponent<ScrollSnapRect>().SetPage(3);
                }

            }
            else { //NO ESPECIALISTA 
                // Mirror of the branch above: the toggle shows as off and is named bTogle, the
                // specialist block is hidden and the other block is shown.
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(10).GetChild(1).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("togle01");
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(10).GetChild(1).name = "bTogle";
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(11).gameObject.SetActive(false);
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(12).gameObject.SetActive(true);
                especialista = false;
            }

        }
    }

    /// <summary>
    /// Re-encodes the picked picture as JPEG in place. The rebuilt path + "/" + filename is the
    /// input itself, so the file is overwritten: "/a/b/photo.png" keeps its name but holds JPEG
    /// bytes. A value with no "/", such as the empty string from bCerrarFoto, comes back unchanged
    /// without any file access.
    /// </summary>
    private string CambiarFormato(string foto) {
        int indexOfSlash = foto.LastIndexOf("/");
        if (indexOfSlash >= 0) {
            string path = foto.Substring(0, indexOfSlash);
            string filename = foto.Substring(indexOfSlash + 1);
       
            // LoadImage replaces the 200 by 200 starting size with the picture's own size.
            Texture2D source = new Texture2D(200, 200);
            source.LoadImage(System.IO.File.ReadAllBytes(foto));

            byte[] jpgTemp = source.EncodeToJPG();

            string filepathNewIgo = path + "/" + filename;

            System.IO.File.WriteAllBytes(filepathNewIgo, jpgTemp);

            return filepathNewIgo;         
        }
        return foto;
    }


    /// <summary>
    /// Joins nombre onto carpeta and returns the full path only when it stays inside that folder.
    /// Example: with carpeta "/data", "a.jpg" gives "/data/a.jpg", while "../x.jpg" resolves to
    /// "/x.jpg", fails the prefix test and gives null. Any exception during path resolution also
    /// gives null, so callers only need the null check.
    /// </summary>
    private static string RutaEnCarpeta(string carpeta, string nombre) {
        try {
            // The trailing separator stops a sibling folder such as "/data2" from passing as a
            // prefix of "/data".
            string baseFull = Path.GetFullPath(carpeta).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(baseFull, nombre));
            return full.StartsWith(baseFull, StringComparison.Ordinal) ? full : null;
        }
        catch (Exception) {
            return null;
        }
    }

    /// <summary>
    /// Starts EnviarFoto as its own coroutine and returns after one frame, so guardarDatos goes on
    /// to the profile update without waiting for the upload.
    /// </summary>
    IEnumerator SubirFotoByWS(string filepath,int val) {
        StartCoroutine(EnviarFoto(filepath,val));
        yield return null;
    }



    //metodo de subir foto 
    public IEnumerator EnviarFoto(string filepath, int val) {
        // Uploads the picture and records its server name for the avatar (val 0) or the background
        // (val 1). An empty path skips the upload and instead clears that picture on the server
        // and in user.
        if (filepath != string.Empty) {
            byte[] bytearray = null;
            Stream stream = new FileStream(filepath, FileMode.Open, FileAccess.Read);

            // Lee el archivo en formato de bytes y lo mete en bytearray 
            stream.Seek(0, SeekOrigin.Begin);
            // The array is sized from the stream length and filled one byte at a time until
            // ReadByte returns -1.
            bytearray = new Byte[stream.Length];

            int bytesRead;
            int count = 0;
            while ((bytesRead = stream.ReadByte()) != -1) {
                bytearray[count] = Convert.ToByte(bytesRead);
                count++;
            }

            // The raw bytes are posted to SubirArchivo through HttpWebRequest. GetRequestStream
            // and GetResponse are synchronous, so the coroutine does not yield while the upload
            // runs.
            string baseAddress = user.mainPath + "SubirArchivo";

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(baseAddress);
            request.Method = "POST";
            request.ContentType = "text/plain";
          
            // Get the request stream.
            Stream serverStream = request.GetRequestStream();
            // Write to the request stream.
            serverStream.Write(bytearray, 0, bytearray.Length);
            serverStream.Close();

            string temp = string.Empty;
            // response.
            try {
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse) {
                    // read data.
                    StreamReader reader = new StreamReader(response.GetResponseStream());
                    temp = reader.ReadToEnd();
                    // This cleanup mirrors CargarDatos, and the u003cpu003e pairs left over
                    // afterwards are dropped too.
                    temp = temp.Replace("\\", string.Empty);
                    temp = temp.Replace("]\"", "]");
                    temp = temp.Replace("\"[", "[");

                    temp = principal.DecodeEncodedNonAsciiCharacters(temp);
                    temp = principal.StripHTML(temp);

                    temp = temp.Replace("u003cpu003e", string.Empty);
                    temp = temp.Replace("u003c/pu003e", string.Empty);

                    // The name starts after the six characters {"d":" and ends with ".jpg".
                    // Example: {"d":"abc.jpg"} gives start 6 and length 9 + 4 - 6 = 7, so
                    // "abc.jpg".
                    string nombreArchivo = temp.Substring(6, temp.IndexOf(".jpg") + 4 - 6);

                    string html = string.Empty;
                    html += "&adjunto=" + nombreArchivo;
                }
            }
            catch (WebException ex) {
                // On an HTTP error the body is read and discarded. The upload failed, so the saved
                // name is left as it is and no update call is made.
                WebResponse errorResponse = ex.Response;
                if (errorResponse != null) {
                    using (Stream responseStream = errorResponse.GetResponseStream()) {
                        StreamReader reader = new StreamReader(responseStream);
                        string text = reader.ReadToEnd();

                    }
                }
                yield break;
            }

            // The name used from here on is the whole reply without its {"d":" prefix and "}
            // suffix, so {"d":"abc.jpg"} gives abc.jpg.
            string foto = temp.Replace("{\"d\":\"", string.Empty).Replace("\"}", string.Empty);
            UnityWebRequest wSaveFoto = null;
            if (val == 0) {
                wSaveFoto = UnityWebRequest.Get(user.mainPath + "Update_Avatar_User?codUsuario=" + user.codigo + "&avatar=" + foto + string.Empty);
            }
            if (val == 1) {
                wSaveFoto = UnityWebRequest.Get(user.mainPath + "Update_Fondo_User?codUsuario=" + user.codigo + "&fondo=" + foto + string.Empty);
            }

            // The reply of the update call is not read; user is updated after it whatever the
            // result.
            yield return wSaveFoto.SendWebRequest();

            // The local picture is copied into persistentDataPath under the server name. That is
            // where CargarDatos looks for the avatar after a save and on later loads.
            if (val == 0) {
                user.avatar = foto;
                //copiar en la carpeta de datos de usuario 
                byte[] pngBytes = File.ReadAllBytes(filepath);
                string destino = RutaEnCarpeta(Application.persistentDataPath, foto);
                if (destino != null) {
                    File.WriteAllBytes(destino, pngBytes);
                }
            }
            if (val == 1) {
                user.fondo = foto;
                //copiar en la carpeta de datos de usuario 
                byte[] pngBytes = File.ReadAllBytes(filepath);
                string destino = RutaEnCarpeta(Application.persistentDataPath, foto);
                if (destino != null) {
                    File.WriteAllBytes(destino, pngBytes);
                }
            }
            yield return null;
        }
        else {
            // Empty path: the update is sent with an empty name and the matching user field is
            // cleared, so the next CargarDatos hides that slot.
            UnityWebRequest wSaveFoto = null;
            if (val == 0) {
                wSaveFoto = UnityWebRequest.Get(user.mainPath + "Update_Avatar_User?codUsuario=" + user.codigo + "&avatar=" );
            }
            if (val == 1) {
                wSaveFoto = UnityWebRequest.Get(user.mainPath + "Update_Fondo_User?codUsuario=" + user.codigo + "&fondo=");
            }

            yield return wSaveFoto.SendWebRequest();

            if (val == 0) {
                user.avatar = string.Empty;
            }
            if (val == 1) {
                user.fondo = string.Empty;
            }
            yield return null;
        }

    }

    /// <summary>
    /// Saves the form. The picture uploads start first and run on their own. For a specialist,
    /// Update_User_Especialista is sent and awaited before Update_User, which carries the common
    /// fields and the role. On success the settings panel for the saved role is made live and
    /// reloaded; on failure the form stays as typed.
    /// </summary>
    IEnumerator guardarDatos() {


        if (nombreFoto != null) { //Aldatu den foto a subiko du 
            string filepath = nombreFoto;
            filepath = CambiarFormato(filepath);
            StartCoroutine(SubirFotoByWS(filepath, 0));
        }

        if (nombreFotoFondoa != null) {
            string filepath = nombreFotoFondoa;
            filepath = CambiarFormato(filepath);
            StartCoroutine(SubirFotoByWS(filepath, 1));
        }

        // The texts are escaped where the query is built, so reserved characters such as "&",
        // "+" or "#" reach the backend as typed.
        string nombre = PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(0).GetComponent<InputField>().text;
        string apellidos = PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetComponent<InputField>().text;
        string telefono = PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(5).GetComponent<InputField>().text;
        int sexo = PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(6).GetComponent<Dropdown>().value;
        string fechaNacimiento = PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(7).GetComponent<InputField>().text;
        // The date is rejoined with "-", so "05/12/1990" is sent as "05-12-1990". bGuardar has
        // already checked that it has three slash-separated parts.
        string[] arrayFecha;
        if (fechaNacimiento.Contains("/")) {
            arrayFecha = fechaNacimiento.Split('/');
        }
        else {
            arrayFecha = fechaNacimiento.Split('-');
        }
        string strFechaNacimiento = arrayFecha[0] + "-" + arrayFecha[1] + "-" + arrayFecha[2];
        int role = -1;

        if (especialista) {

            string descripcionEsp = PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(11).GetChild(1).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<InputField>().text;
            string descripcionIng = PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(11).GetChild(3).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<InputField>().text;

            // The coordinates are read from the labels that the map popup fills, and are stored in
            // user before the request is sent.
            string latitud = PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(11).GetChild(5).GetChild(1).GetComponent<Text>().text;
            string longitud = PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(11).GetChild(6).GetChild(1).GetComponent<Text>().text;
            user.latitud = latitud;
            user.longitud = longitud;

            UnityWebRequest wGuardarDatosEspecialista = UnityWebRequest.Get(user.mainPath + "Update_User_Especialista?codUsuario=" + user.codigo + "&descripcion1=" + UnityWebRequest.EscapeURL(descripcionEsp) + "&descripcion2=" + UnityWebRequest.EscapeURL(descripcionIng) + "&latitud=" + latitud + "&longitud=" + longitud + "&idioma=" + user.idioma + string.Empty);
            yield return wGuardarDatosEspecialista.SendWebRequest();

            // The role sent and user.roleCod are both set before Update_User replies.
            role = 2;
            user.roleCod = "2";
        }
        else {
            role = 1;
            user.roleCod = "1";
        }

        // Town, province and state come from the herria, probintzia and estatua fields, not from
        // the town input.
        UnityWebRequest wGuardarDatos = UnityWebRequest.Get(user.mainPath + "Update_User?codUsuario=" + user.codigo
                        + "&nombre=" + UnityWebRequest.EscapeURL(nombre) + "&apellidos=" + UnityWebRequest.EscapeURL(apellidos) + "&telefono=" + UnityWebRequest.EscapeURL(telefono)
                        + "&pueblo=" + UnityWebRequest.EscapeURL(herria) + "&provincia=" + UnityWebRequest.EscapeURL(probintzia) + "&estado=" + UnityWebRequest.EscapeURL(estatua)
                        + "&sexo=" + sexo + "&fechaNacimiento=" + strFechaNacimiento + "&role=" + role + string.Empty);
        yield return wGuardarDatos.SendWebRequest();

        string temp = wGuardarDatos.downloadHandler.text;

        // Any "-1" in the reply, or no answer from the backend, is treated as a failure. Then the
        // panels are left as they are, the loading panel goes and the error message is shown.
        if (!temp.Contains("-1") && !wGuardarDatos.isNetworkError && !wGuardarDatos.isHttpError) {
            // The typed date is kept in user with its slashes; CargarDatos later splits it again.
            user.fechaNacimiento = fechaNacimiento;
            user.nombre = nombre;

            // The other components switch to the same role, so every page of the settings panel
            // matches before the panel is reactivated.
            PanelConfiguracion.SetActive(false);
            if (especialista) {
                PanelConfiguracion = PanelConfiguracionEsp;
                datosServicioOnline.CambiarPanelAEsp();
                afinidades.CambiarPanelAEsp();
                consultas.CambiarPanelAEsp();
            }
            else {
                PanelConfiguracion = PanelConfiguracionUsu;
                datosServicioOnline.CambiarPanelAUsu();
                afinidades.CambiarPanelAUsu();
                consultas.CambiarPanelAUsu();
            }
            PanelConfiguracion.SetActive(true);
            // PanelDatos must point into the new panel before CargarDatos runs, because the reload
            // writes through it.
            PanelDatos = PanelConfiguracion.transform.GetChild(3).GetChild(0).GetChild(0).GetChild(0).gameObject;

            // Reloaded with recienguardado true, so pictures come from the local copies.
            StartCoroutine(CargarDatos(true));
            principal.PanelCargandoFalseDatos();

            // The success message stays up for three seconds while the reload runs.
            DatosCorrecto.gameObject.SetActive(true);
            PopUp.SetActive(true);
            yield return new WaitForSeconds(3f);
            DatosCorrecto.gameObject.SetActive(false);
            PopUp.SetActive(false);
        }
        else {
            principal.PanelCargandoFalseDatos();
            ErrorGuardar.gameObject.SetActive(true);
            PopUp.SetActive(true);
            yield return new WaitForSeconds(3f);
            ErrorGuardar.gameObject.SetActive(false);
            PopUp.SetActive(false);
        }
    }

    /// <summary>
    /// Downloads url into a texture and shows it in form row i + 3, which is the avatar slot for 0
    /// and the background slot for 1, then hides the loading panel. OnImagePicked uses it when it
    /// is handed a web address.
    /// </summary>
    private IEnumerator LoadFromWWW(string url, int i) { //i = nondik 0 : avatar 1 : fondo

        float PixelsPerUnit = 100.0f;
        WWW imgreq = new WWW(url);
        yield return imgreq;
        Texture2D tex = new Texture2D(200, 200);
        imgreq.LoadImageIntoTexture(tex);

        Sprite sprFoto = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0, 0), PixelsPerUnit);
        PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(i+3).GetChild(3).gameObject.GetComponent<Image>().sprite = sprFoto;
        PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(i + 3).GetChild(3).gameObject.GetComponent<Image>().preserveAspect = true;
        PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(i + 3).GetChild(3).gameObject.SetActive(true);

        principal.PanelCargandoFalse();
        Image foto = PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(i + 3).GetChild(3).gameObject.GetComponent<Image>();
        Color c = foto.color;
        c.a = 255;
        foto.color = c;

    }

    /// <summary>
    /// Callback from the image picker. igo decides whether the path goes into nombreFoto or
    /// nombreFotoFondoa, which marks that picture for upload on the next save. The decoded sprite
    /// goes into avatarBerria or fondoBerria for the home panel header. The loading panel is hidden
    /// before anything here can throw.
    /// </summary>
    void OnImagePicked(string filepath) {
        principal.PanelCargandoFalse(); 
        try {

            float PixelsPerUnit = 100.0f;
            Texture2D source = new Texture2D(200, 200); 
            source.LoadImage(System.IO.File.ReadAllBytes(filepath));
            Sprite sprFoto;
            if (igo == 0) {
                nombreFoto = filepath;
                avatarBerria = Sprite.Create(source, new Rect(0.0f, 0.0f, source.width, source.height), new Vector2(0, 0), PixelsPerUnit);
                sprFoto = avatarBerria;
            }
            else {
                nombreFotoFondoa = filepath;
                fondoBerria = Sprite.Create(source, new Rect(0.0f, 0.0f, source.width, source.height), new Vector2(0, 0), PixelsPerUnit);
                sprFoto = fondoBerria;
            }
            // A web address is displayed through LoadFromWWW; a local file is shown straight away
            // from the sprite just made.
            if (filepath.Contains("http://") || filepath.Contains("https://")) {
                StartCoroutine(LoadFromWWW(filepath, igo));
            }
            else {
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(igo + 3).GetChild(3).gameObject.GetComponent<Image>().sprite = sprFoto;
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(igo + 3).GetChild(3).gameObject.GetComponent<Image>().preserveAspect = true;
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(igo + 3).GetChild(3).gameObject.SetActive(true);
                Image foto = PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(igo + 3).GetChild(3).gameObject.GetComponent<Image>();
                Color c = foto.color;
                c.a = 255;
                foto.color = c;
            }

            
        }
        catch (Exception e) {
            Debug.Log(e.Message);
        }
    }

    /// <summary>
    /// Loads the specified Texture from the File Path, returns null if file doesn't exist
    /// </summary>
    public Texture2D LoadTexture(string FilePath) {
        // Load a PNG or JPG file from disk to a Texture2D
        // Returns null if load fails
        if (File.Exists(FilePath)) {
            var fileData = File.ReadAllBytes(FilePath);
            var tex = new Texture2D(2, 2);
            if (tex.LoadImage(fileData))           // Load the imagedata into the texture (size is set automatically)
                return tex;                 // If data = readable -> return texture
        }
        return null;                        // Return null if load failed
    }

    /// <summary>
    /// Returns the Sprite for the given Texture, rect, and pivot
    /// </summary>
    public Sprite CargarNuevoSprite(string FilePath, float PixelsPerUnit = 100.0f) {

        // Expects a file that LoadTexture can read, since the width and height are read straight
        // from the texture it returns.
        Sprite NewSprite = new Sprite();
        Texture2D SpriteTexture = LoadTexture(FilePath);
        NewSprite = Sprite.Create(SpriteTexture, new Rect(0, 0, SpriteTexture.width, SpriteTexture.height), new Vector2(0, 0), PixelsPerUnit);

        return NewSprite;
    }

    /// <summary>
    /// Dispatches on the name of the clicked object. The part before the first "-" picks the case
    /// and the part after it is an argument: "bIgo-0" opens the gallery for the avatar, and
    /// "bCerrarFoto-1" clears the background. Push notifications are enabled on every click.
    /// </summary>
    public void OnClick() {
        
         UTNotifications.Manager np = UTNotifications.Manager.Instance;
        np.SetPushNotificationsEnabled(true);

        string boton = EventSystem.current.currentSelectedGameObject.name;
        string[] botonArray = boton.Split('-');
        switch (botonArray[0]) {
            case "bAtras":
                // With the friends panel closed, back returns to home: the home data is reloaded
                // for the current role, the settings view resets to page 0 for the next visit, and
                // the header name is refreshed. With it open, back only closes that panel.
                if (!PanelAmigos.activeSelf) {
                    StartCoroutine(homeUsuario.loadHomeUsuario(string.Empty + homeUsuario.rol));
                    PanelHome.SetActive(true);
                    PanelConfiguracion.SetActive(false);
                    PanelConfiguracion.transform.GetChild(3).GetComponent<ScrollSnapRect>().SetPage(0);
                    bMiPerfil.SetActive(false);
                    panelHomeNombre.text = user.nombre;
                }
                else {
                    PanelAmigos.SetActive(false);
                    if (!PanelHome.activeSelf) {
                        PanelHome.SetActive(true);
                    }
                }
                break;
            //CAMBIO A ESPECIALISTA 
            case "bTogle":
                // The button is renamed bNoTogle so that the next click takes the case below.
                // especialistaKlick records the switch for the page jump after saving.
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(10).GetChild(1).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("togle02");
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(10).GetChild(1).name = "bNoTogle";
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(11).gameObject.SetActive(true);
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(12).gameObject.SetActive(false);
                especialista = true;
                especialistaKlick = true;
                break;
            // Back to the non-specialist form. The flag is cleared, so no page jump follows a
            // save.
            case "bNoTogle":
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(10).GetChild(1).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("togle01");
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(10).GetChild(1).name = "bTogle";
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(11).gameObject.SetActive(false);
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(12).gameObject.SetActive(true);
                especialista = false;
                especialistaKlick = false;
                break;


            case "bGuardar":

                // The birth date is checked before saving. The loading panel is shown here and
                // hidden again on each path that stops before the save.
                principal.PanelCargandoTrueDatos();
                
                name = PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(0).GetComponent<InputField>().text;
                puebloG = herria;
                bool fechaVacia = false;
                bool formatoFechaIn = true;
                string fech = string.Empty;
                estadoG = estatua;

                // An empty date turns on the last child of row 7 as a marker and leads to the
                // empty-field popup.
                if (PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(7).GetComponent<InputField>().text == string.Empty) {
                    fechaVacia = true;
                    PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(7).GetChild(PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(7).childCount - 1).gameObject.SetActive(true);
                }
                else {
                    string fecha = PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(7).GetComponent<InputField>().text;
                    // The date must be day/month/year in three parts. Each part must parse as an
                    // integer, with the day at most 31, the month at most 12 and the year not
                    // after the current year. Example: "31/12/1990" passes, "12-31-1990" splits
                    // into one part and fails, and "1/13/1990" fails on the month.
                    string[] arrayFecha = fecha.Split('/');
                    if (arrayFecha.Length == 3) {
                        FormatoData.gameObject.SetActive(false);
                        string dia = arrayFecha[0];
                        string mes = arrayFecha[1];
                        string anno = arrayFecha[2];
               
                        try {
                            if (int.Parse(dia) > 31) {
                                formatoFechaIn = false;
                            }
                            if (int.Parse(mes) > 12) {
                                formatoFechaIn = false;
                            }
                            if (int.Parse(anno) > DateTime.Now.Year) {
                                formatoFechaIn = false;
                            }
                        }
                        catch {
                            formatoFechaIn = false;
                        }
                        if (formatoFechaIn) {
                            FormatoData.gameObject.SetActive(false);
                            fech = mes + "-" + dia + "-" + anno;
                            PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(7).GetChild(PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(7).childCount - 1).gameObject.SetActive(false);
                        }
                        else {
                            principal.PanelCargandoFalseDatos();
                            PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(7).GetChild(PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(7).childCount - 1).gameObject.SetActive(true);
                            FormatoData.gameObject.SetActive(true);
                            FormatoData.gameObject.SetActive(false);
                            StartCoroutine(MostrarPopUpFormatoFecha());
                        }
                    }
                    else {
                        principal.PanelCargandoFalseDatos();
                        PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(7).GetChild(PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(7).childCount - 1).gameObject.SetActive(true);
                        formatoFechaIn = false;
                        FormatoData.gameObject.SetActive(true);
                        FormatoData.gameObject.SetActive(false);
                        StartCoroutine(MostrarPopUpFormatoFecha());
                    }
                }
                // A bad format has already shown its own popup in the branches above, so only the
                // empty case starts one here; in both cases nothing is saved.
                if (fechaVacia || (!formatoFechaIn)) {
                    if (fechaVacia) {
                        principal.PanelCargandoFalseDatos();
                        StartCoroutine(MostrarPopUpVacio());
                    }
                }
                else {
                    if (especialista) {
                        // The specialist home takes the avatar and the background. The user
                        // branch does the same on the user home.
                        if (avatarBerria != null) {
                            PanelHomeEspecialista.transform.GetChild(0).GetChild(0).GetChild(2).GetComponent<Image>().sprite = avatarBerria;
                        }
                        if (fondoBerria != null) {
                            PanelHomeEspecialista.transform.GetChild(0).GetComponent<Image>().sprite = fondoBerria;
                        }
                        // homeUsuario.rol is set before the home reload, so the home page and
                        // later CargarDatos calls agree on the role.
                        homeUsuario.rol = 2;
                        StartCoroutine(homeUsuario.loadHomeUsuario(2+""));
                    }
                    else {
                        if (avatarBerria != null) {
                            PanelHomeUsuario.transform.GetChild(0).GetChild(0).GetChild(2).GetComponent<Image>().sprite = avatarBerria;
                        }
                        if (fondoBerria != null) {
                            PanelHomeUsuario.transform.GetChild(0).GetComponent<Image>().sprite = fondoBerria;
                        }
                        homeUsuario.rol = 1;
                        StartCoroutine(homeUsuario.loadHomeUsuario(1+""));
                    }
                    // The save starts after the home reload has started; both are coroutines and
                    // run side by side.
                    StartCoroutine(guardarDatos());
                }
                break;
            // The tab buttons map to scroll pages 0 to 4, and LateUpdate then highlights the
            // matching tab.
            case "bDatos":
                PanelConfiguracion.transform.GetChild(3).GetComponent<ScrollSnapRect>().SetPage(0);
                break;
            case "bAfinidades":
                PanelConfiguracion.transform.GetChild(3).GetComponent<ScrollSnapRect>().SetPage(1);
                break;
            case "bConfiguracion":
                PanelConfiguracion.transform.GetChild(3).GetComponent<ScrollSnapRect>().SetPage(2);
                break;
            case "bConsulta":
                PanelConfiguracion.transform.GetChild(3).GetComponent<ScrollSnapRect>().SetPage(3);
                break;
            case "bConsultaAfinidades":
                PanelConfiguracion.transform.GetChild(3).GetComponent<ScrollSnapRect>().SetPage(4);
                break;
            // A TestMap component is added each time the popup opens; the two closing cases
            // destroy it again.
            case "bUbicacion":
                popUpMapa.SetActive(true);
                popUpMapa.AddComponent<TestMap>();
                popUpMapa.GetComponent<TestMap>().LocationTexture = Resources.Load("pin-map") as Texture;
                for (int i = 0; i < objetosDesactivar.Length; i++) {
                    objetosDesactivar[i].SetActive(false);
                }
                break;
            // Closing without accepting removes the map objects by name and restores the hidden
            // objects. The coordinate labels keep their previous values.
            case "bSalirMapa":
			    UnityEngine.Object.DestroyImmediate(GameObject.Find("[Map]"));			    
			    UnityEngine.Object.DestroyImmediate(GameObject.Find("[Tile Template]"));		   
			    Destroy(popUpMapa.GetComponent<TestMap>());   
                popUpMapa.SetActive(false);
                for (int i = 0; i < objetosDesactivar.Length; i++) {
                    objetosDesactivar[i].SetActive(true);
                }
                break;
            // Accepting does the same teardown, then writes the last map position into the
            // coordinate labels that guardarDatos reads.
            case "bAceptarMapa":
                UnityEngine.Object.DestroyImmediate(GameObject.Find("[Map]"));
                UnityEngine.Object.DestroyImmediate(GameObject.Find("[Tile Template]"));
                Destroy(popUpMapa.GetComponent<TestMap>());
                popUpMapa.SetActive(false);
                for (int i = 0; i < objetosDesactivar.Length; i++) {
                    objetosDesactivar[i].SetActive(true);
                }
                // Reads the last map position as text with a decimal point, whatever the device
                // locale.
                strlat = UnitySlippyMap.Input.MapInput.lastlat.ToString(System.Globalization.CultureInfo.InvariantCulture);
                strlon = UnitySlippyMap.Input.MapInput.lastlon.ToString(System.Globalization.CultureInfo.InvariantCulture);
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(11).GetChild(5).GetChild(1).GetComponent<Text>().text = strlat;
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(11).GetChild(6).GetChild(1).GetComponent<Text>().text = strlon;
                break;
            case "bCerrarFoto":
                // The suffix selects the slot: row 3 for 0 and row 4 for 1. An empty name, unlike
                // null, makes the next save clear that picture on the server through EnviarFoto.
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(int.Parse(botonArray[1])+3).GetChild(3).gameObject.SetActive(false);
                if (int.Parse(botonArray[1]) == 0) {
                    nombreFoto = string.Empty;
                    avatarBerria = principal.spriteToUseDefault;
                }
                if (int.Parse(botonArray[1]) == 1) {
                    nombreFotoFondoa = string.Empty;
                    fondoBerria = avatarBerria;
                }
                break;

            case "bIgo":
                // igo must be set before the picker opens, because OnImagePicked reads it to know
                // which slot the result is for.
                igo = int.Parse(botonArray[1]);
                MobileKit.OpenImagePicker(MobileKitAction.Gallery, MobileKitImageFormat.Full, OnImagePicked);
                break;

            case "bCamara":
                igo = int.Parse(botonArray[1]);
                MobileKit.OpenImagePicker(MobileKitAction.Camera, MobileKitImageFormat.Full, OnImagePicked);
                break;

            case "bCancelarUbicacion":
                // Cancelling clears the town field and the result list; herria, probintzia and
                // estatua keep their earlier values.
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(8).GetComponent<InputField>().text = string.Empty;
                PanelBusqueda.SetActive(false);
                dropD.ClearOptions();
                break;
            case "bAceptarUbicacion":
                // The caption and value are read before ClearOptions empties the list. The value
                // is passed as an int, so the details lookup still gets the chosen index.
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(8).GetComponent<InputField>().text = dropD.captionText.text;
                StartCoroutine(EginBigarrenBilaketa(dropD.value));
                dropD.ClearOptions();
                PanelBusqueda.SetActive(false);
                break;
            default:
                break;
        }
    }
	/// <summary>
	/// Looks up the chosen prediction's place_id with the Google Places details call and splits its
	/// formatted address into probintzia and estatua. herria is the prediction description up to
	/// its first comma. Both location parts are reset first, so an address of any other shape
	/// leaves them empty.
	/// </summary>
	IEnumerator EginBigarrenBilaketa(int i) {
		string web2 = "https://maps.googleapis.com/maps/api/place/details/json?language=es&placeid=" + listResultadosData.predictions[i].place_id + "&key=YOUR_GOOGLE_API_KEY";
		UnityWebRequest wGet = UnityWebRequest.Get(web2);
		yield return wGet.SendWebRequest();
		string emaitza = wGet.downloadHandler.text;
		emaitza = principal.DecodeEncodedNonAsciiCharacters(emaitza);
		emaitza = principal.StripHTML(emaitza);
		emaitza = emaitza.Replace("\r\n", "saltoLinea");
		emaitza = emaitza.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
		emaitza = emaitza.Replace("\r", string.Empty);
		emaitza = emaitza.Replace("\t", "tabulaZioa");
		emaitza = emaitza.Replace("\\", string.Empty);
		emaitza = emaitza.Replace("]\"", "]");
		emaitza = emaitza.Replace("\"[", "[");

		probintzia = string.Empty;
		estatua = string.Empty;

		if (listResultadosData.predictions.Count > 0) {
			// herria is taken from the description, so it can differ from the town part of the
			// formatted address.
			herria = listResultadosData.predictions[i].description.Split(',')[0];
			if (emaitza.Contains("formatted_address")) {
				// The key and its opening quote are replaced with "$", so the address is the text
				// between "$" and the next quote. The match is literal and needs one space on each
				// side of the colon.
				emaitza = emaitza.Replace("\"formatted_address\" : \"", "$");
				emaitza = emaitza.Split('$')[1].Split('"')[0];
				// Three parts: the second and third, each without its leading space, become
				// probintzia and estatua, so "Town, Region, Country" gives Region and Country. Two
				// parts: the first becomes probintzia as it stands, and the second, without its
				// first character, becomes estatua.
				if (emaitza.Split(',').Length == 3) {
					probintzia = emaitza.Split(',')[1].Substring(1);
					estatua = emaitza.Split(',')[2].Substring(1);
				}
				else if (emaitza.Split(',').Length == 2) {
					probintzia = emaitza.Split(',')[0];
					estatua = emaitza.Split(',')[1].Substring(1);
				}
			}
			else {
				// Without a formatted address, estatua is the description's second comma part
				// without its first character.
				estatua = listResultadosData.predictions[i].description.Split(',')[1].Substring(1);
			}
		}
	}

	/// <summary>
	/// Runs the autocomplete search with the typed town, URL-escaped.
	/// </summary>
	public void OnEndEdit() {
        // Row 8 is the same town field that CargarDatos fills and the location buttons set and
        // clear.
        string s = UnityWebRequest.EscapeURL(PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(8).GetComponent<InputField>().text);
        StartCoroutine(bilaketa(s));
    }
    /// <summary>
    /// Queries Google Places autocomplete for cities with s, which must already be URL-escaped. The
    /// parsed result is kept in listResultadosData for EginBigarrenBilaketa.
    /// </summary>
    public IEnumerator bilaketa(string s) {

        string web = "https://maps.googleapis.com/maps/api/place/autocomplete/json?input=" + s + "&types=(cities)&language=es&key=YOUR_GOOGLE_API_KEY";
        UnityWebRequest wGet = UnityWebRequest.Get(web);
        yield return wGet.SendWebRequest();
        string emaitza = wGet.downloadHandler.text;

        // The reply goes through the same cleanup as in CargarDatos before parsing.
        emaitza = principal.DecodeEncodedNonAsciiCharacters(emaitza);
        emaitza = principal.StripHTML(emaitza);
        emaitza = emaitza.Replace("\r\n", "saltoLinea");
        emaitza = emaitza.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        emaitza = emaitza.Replace("\r", string.Empty);
        emaitza = emaitza.Replace("\t", "tabulaZioa");
        emaitza = emaitza.Replace("\\", string.Empty);
        emaitza = emaitza.Replace("]\"", "]");
        emaitza = emaitza.Replace("\"[", "[");

        listResultadosData = JsonUtility.FromJson<DataResultados>(emaitza);

        // The list is always cleared; with no predictions it stays empty and the search panel is
        // not opened.
        dropD.ClearOptions();
        List<Dropdown.OptionData> opcs = new List<Dropdown.OptionData>();

        if (listResultadosData != null && listResultadosData.predictions.Count > 0) {
            for (int i = 0; i < listResultadosData.predictions.Count; i++) { 
		        // Option i is built from predictions[i], with ComIlla turned into a double quote,
		        // so the dropdown value indexes the prediction list directly.
		        opcs.Add(new Dropdown.OptionData(listResultadosData.predictions[i].description.Replace("ComIlla", "\"")));		
            }
            dropD.AddOptions(opcs);
            dropD.value = 0;
            PanelBusqueda.SetActive(true);
            dropD.Show();
        }
    }

    /// <summary>
    /// PanelDatos is re-derived along with the panel, since every field path starts from it.
    /// </summary>
    public void CambiarPanelAEsp() {
        PanelConfiguracion = PanelConfiguracionEsp;
        PanelDatos = PanelConfiguracion.transform.GetChild(3).GetChild(0).GetChild(0).GetChild(0).gameObject;
    }

    public void CambiarPanelAUsu() {
        PanelConfiguracion = PanelConfiguracionUsu;
        PanelDatos = PanelConfiguracion.transform.GetChild(3).GetChild(0).GetChild(0).GetChild(0).gameObject;
    }

    /// <summary>
    /// Shows the popup with the date format message for three seconds.
    /// </summary>
    public IEnumerator MostrarPopUpFormatoFecha() {
        PopUp.SetActive(true);
        FormatoData.gameObject.SetActive(true);
        yield return new WaitForSeconds(3f);
        FormatoData.gameObject.SetActive(false);
        PopUp.SetActive(false);
        yield return null;
    }

    /// <summary>
    /// Shows the popup with the empty-field message for three seconds.
    /// </summary>
    public IEnumerator MostrarPopUpVacio() {
        PopUp.SetActive(true);
        CampoVacio.gameObject.SetActive(true);
        yield return new WaitForSeconds(3f);
        CampoVacio.gameObject.SetActive(false);
        PopUp.SetActive(false);
    }

    /// <summary>
    /// Shapes for JsonUtility: public field names must match the JSON keys, and keys without a
    /// field are ignored.
    /// </summary>
    [Serializable]
    public class DataResultados {
        /// <summary>
        /// predictions matches the key of the autocomplete reply.
        /// </summary>
        public List<ItemResultado> predictions;
    }

    [Serializable]
    public class ItemResultado {
        public string description;
        public string place_id;
        public string types;
    }

    [Serializable]
    public class DataResultadosPro {
        public List<ItemResultadoPro> result;
    }

    [Serializable]
    public class ItemResultadoPro {
        public string formatted_address;
    }

    /// <summary>
    /// Matches the cleaned datos_usuario reply, {"d":[…]}.
    /// </summary>
    [Serializable]
    public class DataUsuario {
        public List<ItemUsuario> d;
    }

    [Serializable]
    public class ItemUsuario {
        public int codigo;
        /// <summary>
        /// sexo is the dropdown index: 0 for the prompt, and 1 and 2 for the two choices.
        /// </summary>
        public int sexo;
        public string nombre;
        public string Email;
        public string apellidos;
        public string telefono;
        public string ubicacion;
        public string fechaNacimiento;
        public int rolecod;
        public string avatar;
        public string fondo;
        public int porcentaje;
        public int senderoNatal;
        public string pueblo;
        public string estado;
        public string provincia;
        public string descripcion1;
        public string descripcion2;
    }
}
