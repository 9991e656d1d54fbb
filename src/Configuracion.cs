/*
 * Manages the settings screen: loading the current options into it, toggling switches, saving them
 * to the server, changing the language and signing out. Start finds the shared UserData and the
 * sibling components on "CargaDatosPrincipal", then picks the user or specialist panel from
 * roleCod. Start must run before loadConfiguracion or OnClick, because they reach every control by
 * fixed child indexes under PanelConf. The on/off state of each switch is kept in its button's
 * GameObject name, written by loadConfiguracion and OnClick and read back by guardarConfiguracion.
 * CambiarIdioma stores the new language, relabels the dropdowns and has the other screens switch
 * their panels and reload.
 */
using ProjNet.CoordinateSystems.Transformations;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Configuracion : MonoBehaviour
{
    /// <summary>
    /// Session values shared with other scripts, all kept as strings: roleCod, idioma ("1" or "2"),
    /// notificaciones and soloamigos ("True"/"False"), plus mainPath and codigo used to build every
    /// request URL.
    /// </summary>
    private UserData user;
    private DatosUsuario.DataUsuario usuarioDatos;
    private HomeUsuario homeUsuario;
    private Principal principal;
    private HomePrivolor homePrivolor;
    private HomeEspecialistaAmigo homeEspecialistaAmigo;
    private HomeUsuarioAmigo homeUsuarioAmigo;
    private DatosUsuario datosUsuario;
    private Afinidades afinidades;
    private Configuracion configuracion;
    private Usuarios usuarios;
    private Amigos amigos;
    private UnionAlmica unionAlmica;
    private Comentarios comentarios;
    private DatosServicioOnline datosServicioOnline;
    private Consultas consultas;
    private Filtro filtro;
    private FiltroEspecialistasConsultas filtroEspecialistas;
    public FiltroAgenda filtroAgenda;
    /// <summary>
    /// Numeric form of user.roleCod, set once in Start; 1 when roleCod cannot be parsed.
    /// </summary>
    public int rol;
    /// <summary>
    /// Whichever of PanelConfiguracionUsu or PanelConfiguracionEsp matches the role; Start and
    /// CambiarIdioma choose it, and the save flow hides it on success.
    /// </summary>
    private GameObject PanelConfiguracion;
    public GameObject PanelConfiguracionUsu;
    public GameObject PanelConfiguracionEsp;
    /// <summary>
    /// Settings page inside PanelConfiguracion; under its GetChild(1).GetChild(0).GetChild(1),
    /// child 0 holds the notifications switch, 1 the solo-amigos switch, 2 the language dropdown, 4
    /// the new password and 5 its confirmation.
    /// </summary>
    private GameObject PanelConf;
    public GameObject PanelHomeUsuario;
    public GameObject PanelHome;
    public GameObject PanelHomeEspecialista;
    /// <summary>
    /// Pop-up container shown for three seconds together with one of the four message Texts below.
    /// </summary>
    public GameObject PopUp;
    public Text ContrasenaNoCoincide;
    public Text ContrasenaCorta;
    public Text DatosCorrecto;
    public Text ErrorGuardar;
    /// <summary>
    /// Language dropdown where index 0 is idioma "1" and index 1 is idioma "2"; CambiarIdioma reads
    /// it, so loadConfiguracion or the Inspector must have set it first.
    /// </summary>
    public Dropdown hizkuntzaDD;
    private MenuLanguageSelect language;

    private void Start()
    {
        // Every GetComponent result is cached here, so the named objects must already exist when
        // the scene starts.
        user = GameObject.Find("User_Control").GetComponent<UserData>();
        homeUsuario = GameObject.Find("CargaDatosPrincipal").GetComponent<HomeUsuario>();
        language = GameObject.Find("LanguageSystem").GetComponent<MenuLanguageSelect>();

        principal = GameObject.Find("CargaDatosPrincipal").GetComponent<Principal>();
        homePrivolor = GameObject.Find("CargaDatosPrincipal").GetComponent<HomePrivolor>();
        homeEspecialistaAmigo = GameObject.Find("CargaDatosPrincipal").GetComponent<HomeEspecialistaAmigo>();
        homeUsuarioAmigo = GameObject.Find("CargaDatosPrincipal").GetComponent<HomeUsuarioAmigo>();
        datosUsuario = GameObject.Find("CargaDatosPrincipal").GetComponent<DatosUsuario>();
        afinidades = GameObject.Find("CargaDatosPrincipal").GetComponent<Afinidades>();
        configuracion = GameObject.Find("CargaDatosPrincipal").GetComponent<Configuracion>();
        usuarios = GameObject.Find("CargaDatosPrincipal").GetComponent<Usuarios>();
        amigos = GameObject.Find("CargaDatosPrincipal").GetComponent<Amigos>();
        filtro = GameObject.Find("CargaDatosPrincipal").GetComponent<Filtro>();
        filtroEspecialistas = GameObject.Find("CargaDatosPrincipal").GetComponent<FiltroEspecialistasConsultas>();

        unionAlmica = GameObject.Find("CargaDatosPrincipal").GetComponent<UnionAlmica>();
        // int.Parse throws on a null or non-numeric roleCod, and the catch then falls back to role
        // 1.
        try
        {
            this.rol = int.Parse(user.roleCod);
        }
        catch {
            this.rol = 1;
        }
        comentarios = GameObject.Find("CargaDatosPrincipal").GetComponent<Comentarios>();
        datosServicioOnline = GameObject.Find("CargaDatosPrincipal").GetComponent<DatosServicioOnline>();
        consultas = GameObject.Find("CargaDatosPrincipal").GetComponent<Consultas>();
        // Only roleCod "2" gets the specialist panels; any other value, including one that failed
        // to parse, gets the user panels.
        if (user.roleCod == "2")
        {
            PanelHomeUsuario.SetActive(false);
            PanelHomeEspecialista.SetActive(true);
            PanelConfiguracion = PanelConfiguracionEsp;
        }
        else
        {
            PanelHomeUsuario.SetActive(true);
            PanelHomeEspecialista.SetActive(false);
            PanelConfiguracion = PanelConfiguracionUsu;
        }

        // Must run after the branch above, since the path starts at whichever panel was chosen;
        // index 3 is also the ScrollSnapRect reset after a save.
        PanelConf = PanelConfiguracion.transform.GetChild(3).GetChild(0).GetChild(0).GetChild(2).gameObject;

    }

    private void Update()
    {
    }

    public void loadConfiguracion()
    {
        // Rebuilds the language options so their labels are in the current language before the
        // selection is applied below.
        hizkuntzaDD = PanelConf.transform.GetChild(1).GetChild(0).GetChild(1).GetChild(2).GetComponent<Dropdown>();

        hizkuntzaDD.ClearOptions();

        List<Dropdown.OptionData> dl = new List<Dropdown.OptionData>();
        // With idioma "1" the labels are in Spanish, otherwise in English; the order stays Spanish
        // then English, so indexes keep their meaning.
        if (user.idioma == "1") {
            dl.Add(new Dropdown.OptionData()
            {
                text = "Español"
            });

            dl.Add(new Dropdown.OptionData()
            {
                text = "Inglés"
            });
        } else {
            dl.Add(new Dropdown.OptionData()
            {
                text = "Spanish"
            });

            dl.Add(new Dropdown.OptionData()
            {
                text = "English"
            });
        }
        hizkuntzaDD.AddOptions(dl);
        // Each switch gets the matching sprite and a button name, where the "bNo…" name means the
        // option is currently on and the next click turns it off.
        if (user.notificaciones == "True")
        {
            PanelConf.transform.GetChild(1).GetChild(0).GetChild(1).GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("togle02");
            PanelConf.transform.GetChild(1).GetChild(0).GetChild(1).GetChild(0).GetChild(1).name = "bNoNotificaciones";
        }
        else
        {
            PanelConf.transform.GetChild(1).GetChild(0).GetChild(1).GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("togle01");
            PanelConf.transform.GetChild(1).GetChild(0).GetChild(1).GetChild(0).GetChild(1).name = "bNotificaciones";
        }
        
        if (user.soloamigos == "True")
        {
            PanelConf.transform.GetChild(1).GetChild(0).GetChild(1).GetChild(1).GetChild(1).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("togle02");
            PanelConf.transform.GetChild(1).GetChild(0).GetChild(1).GetChild(1).GetChild(1).name = "bNoSoloAmigos";
        }
        else
        {
            PanelConf.transform.GetChild(1).GetChild(0).GetChild(1).GetChild(1).GetChild(1).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("togle01");
            PanelConf.transform.GetChild(1).GetChild(0).GetChild(1).GetChild(1).GetChild(1).name = "bSoloAmigos";
        }
        // Maps idioma to a dropdown index: "2" selects index 1. A non-numeric idioma makes
        // int.Parse throw here.
        PanelConf.transform.GetChild(1).GetChild(0).GetChild(1).GetChild(2).GetComponent<Dropdown>().value = int.Parse(user.idioma) - 1;
    }

    /// <summary>
    /// Reads the switches, language and optional password from the panel and sends them; each
    /// outcome is shown for three seconds. user.idioma is not changed here, only by CambiarIdioma.
    /// </summary>
    private IEnumerator guardarConfiguracion()
    {
        ContrasenaNoCoincide.gameObject.SetActive(false);
        ContrasenaCorta.gameObject.SetActive(false);
        ErrorGuardar.gameObject.SetActive(false);
        DatosCorrecto.gameObject.SetActive(false);
        bool notificaciones = false;
        bool soloamigos = true;
        int idioma = 1;
        string pass = string.Empty;
        string temp = string.Empty;
        bool ondo = true;
        // The switch state is read back from the button name that loadConfiguracion or OnClick
        // last wrote.
        if (PanelConf.transform.GetChild(1).GetChild(0).GetChild(1).GetChild(0).GetChild(1).name == "bNoNotificaciones")
        {
            notificaciones = true;
        }
        else
        {
            notificaciones = false;
        }
        if (PanelConf.transform.GetChild(1).GetChild(0).GetChild(1).GetChild(1).GetChild(1).name == "bNoSoloAmigos")
        {
            soloamigos = true;
        }
        else
        {
            soloamigos = false;
        }
        // Converts the dropdown index back to idioma: index 0 sends 1 and index 1 sends 2.
        idioma = PanelConf.transform.GetChild(1).GetChild(0).GetChild(1).GetChild(2).GetComponent<Dropdown>().value + 1;

        // When the new-password field is empty, only the settings are sent, in the else branch
        // further down.
        if (PanelConf.transform.GetChild(1).GetChild(0).GetChild(1).GetChild(4).GetComponent<InputField>().text != string.Empty)
        {
            // Length above 5 means at least six characters; a five-character entry such as "abc12"
            // shows ContrasenaCorta and saves nothing.
            if (PanelConf.transform.GetChild(1).GetChild(0).GetChild(1).GetChild(4).GetComponent<InputField>().text.Length > 5)
            {
                if (PanelConf.transform.GetChild(1).GetChild(0).GetChild(1).GetChild(4).GetComponent<InputField>().text == PanelConf.transform.GetChild(1).GetChild(0).GetChild(1).GetChild(5).GetComponent<InputField>().text)
                {
                    pass = PanelConf.transform.GetChild(1).GetChild(0).GetChild(1).GetChild(4).GetComponent<InputField>().text;
                }
                else
                {
                    ondo = false;
                    ContrasenaNoCoincide.gameObject.SetActive(true);
                    PopUp.SetActive(true);
                    yield return new WaitForSeconds(3);
                    PopUp.SetActive(false);
                    ContrasenaNoCoincide.gameObject.SetActive(false);
                }
            }
            else
            {
                ContrasenaCorta.gameObject.SetActive(true);
                PopUp.SetActive(true);
                yield return new WaitForSeconds(3);
                PopUp.SetActive(false);
                ContrasenaCorta.gameObject.SetActive(false);
                ondo = false;
            }
            // ondo is false after either password error, so an invalid password stops the settings
            // from being sent as well.
            if(ondo)
            {
                WWWForm formContrasena = new WWWForm();
                formContrasena.AddField("pass", pass);
                // The password travels in the POST body, while the user code goes in the query
                // string.
                UnityWebRequest wCambiarContrasena = UnityWebRequest.Post(user.mainPath + "Update_Pass?codUsuario=" + user.codigo, formContrasena);
                yield return wCambiarContrasena.SendWebRequest();
                temp = wCambiarContrasena.downloadHandler.text;
                wCambiarContrasena.Dispose();
                // Booleans concatenated into the URL become "True" or "False", for example
                // notificaciones=True&soloamigos=False&idioma=2.
                UnityWebRequest wGuardarConfiguracion = UnityWebRequest.Get(user.mainPath + "Update_User_Conf?codUsuario=" + user.codigo + "&notificaciones=" + notificaciones + "&soloamigos=" + soloamigos + "&idioma=" + idioma);
                yield return wGuardarConfiguracion.SendWebRequest();
                string temp1 = wGuardarConfiguracion.downloadHandler.text;
                wGuardarConfiguracion.Dispose();
                // Either response containing "-1" anywhere counts as failure; nothing local
                // changes and the panel stays open.
                if (temp.Contains("-1") || temp1.Contains("-1"))
                {
                    ErrorGuardar.gameObject.SetActive(true);
                    PopUp.SetActive(true);
                    yield return new WaitForSeconds(3);
                    PopUp.SetActive(false);
                    ErrorGuardar.gameObject.SetActive(false);
                }
                else
                {
                    // Reloads the home screen with the role held by homeUsuario, passed as a
                    // string.
                    StartCoroutine(homeUsuario.loadHomeUsuario(homeUsuario.rol + string.Empty));
                    // bool plus string.Empty gives "True" or "False", the exact strings
                    // loadConfiguracion compares against.
                    user.notificaciones = notificaciones + string.Empty;
                    user.soloamigos = soloamigos + string.Empty;
                    DatosCorrecto.gameObject.SetActive(true);
                    PopUp.SetActive(true);
                    yield return new WaitForSeconds(3);
                    PopUp.SetActive(false);
                    DatosCorrecto.gameObject.SetActive(false);
                    PanelConfiguracion.SetActive(false);
                    PanelHome.SetActive(true);
                    // Resets the settings scroller to its first page so it opens at the start next
                    // time.
                    PanelConfiguracion.transform.GetChild(3).GetComponent<ScrollSnapRect>().SetPage(0);
                }
                yield return null;
            }
        }else
        {
            
            // Same settings request as the password branch, without any password change.
            UnityWebRequest wGuardarConfiguracion = UnityWebRequest.Get(user.mainPath + "Update_User_Conf?codUsuario=" + user.codigo + "&notificaciones=" + notificaciones + "&soloamigos=" + soloamigos + "&idioma=" + idioma);
            yield return wGuardarConfiguracion.SendWebRequest();
            string temp1 = wGuardarConfiguracion.downloadHandler.text;
            wGuardarConfiguracion.Dispose();
            // Same "-1" failure test and success steps as the password branch, using only the
            // settings response.
            if ( temp1.Contains("-1"))
            {
                ErrorGuardar.gameObject.SetActive(true);
                PopUp.SetActive(true);
                yield return new WaitForSeconds(3);
                PopUp.SetActive(false);
                ErrorGuardar.gameObject.SetActive(false);
            }
            else
            {
                StartCoroutine(homeUsuario.loadHomeUsuario(homeUsuario.rol + string.Empty));
                user.notificaciones = notificaciones + string.Empty;
                user.soloamigos = soloamigos + string.Empty;
                DatosCorrecto.gameObject.SetActive(true);
                PopUp.SetActive(true);
                yield return new WaitForSeconds(3);
                PopUp.SetActive(false);
                DatosCorrecto.gameObject.SetActive(false);
                PanelConfiguracion.SetActive(false);
                PanelHome.SetActive(true);
                PanelConfiguracion.transform.GetChild(3).GetComponent<ScrollSnapRect>().SetPage(0);
            }
            yield return null;

        }
    }
    public void OnValueChanged()
    {
        // Each language dropdown change starts a separate CambiarIdioma run.
        StartCoroutine(CambiarIdioma());
    }

    public string[] getDataToGame(string wResp)
    {
        // Strips quotes, "{d:" and "}" and splits on '@'; for example {"d":"0@ok"} becomes
        // {d:0@ok}, then 0@ok, then ["0","ok"].
        string[] wTemp = wResp.Replace("\"", string.Empty).Replace("{d:", string.Empty).Replace("}", string.Empty).Split('@');
        return wTemp;
    }

    private IEnumerator CambiarIdioma()
    {

        // Fetches the user's profile first, so the sex dropdown can be relabelled with the stored
        // value selected.
        UnityWebRequest wloadUsuarioDatos = UnityWebRequest.Get(user.mainPath + "datos_usuario?codusuario=" + user.codigo);
        yield return wloadUsuarioDatos.SendWebRequest();
        string temp = wloadUsuarioDatos.downloadHandler.text;
        wloadUsuarioDatos.Dispose();
        temp = principal.DecodeEncodedNonAsciiCharacters(temp);
        temp = principal.StripHTML(temp);
        temp = temp.Replace("\r\n", "saltoLinea");
        // Line-break escapes become "saltoLinea" before backslashes are removed below; in the
        // other order "\n" would be left as a plain "n".
        temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        temp = temp.Replace("\\n", "saltoLinea");
        temp = temp.Replace("\r", "");
        temp = temp.Replace("\t", "tabulaZioa");
        temp = temp.Replace("\\", "");
        // Turns a quoted array such as "d":"[{...}]" into "d":[{...}] so JsonUtility reads a list
        // rather than a string.
        temp = temp.Replace("]\"", "]");
        temp = temp.Replace("\"[", "[");
        this.usuarioDatos = JsonUtility.FromJson<DatosUsuario.DataUsuario>(temp);
        // The new language is taken from the dropdown's current index plus one.
        int idioma = hizkuntzaDD.value + 1 ;
        UnityWebRequest wsetIdioma = UnityWebRequest.Get(user.mainPath + "set_idioma?codigo=" + user.codigo + "&idioma=" + idioma + string.Empty);
        yield return wsetIdioma.SendWebRequest();
        string temp2 = wsetIdioma.downloadHandler.text;
        wsetIdioma.Dispose();
        string[] obtenido = getDataToGame(temp2);
        // The catch discards any exception from the response check, and the relabelling below runs
        // either way.
        try
        {
            // Only a first field of "0" counts as success; then the language is stored in the user
            // object and PlayerPrefs and loaded by the language system.
            if (obtenido[0] == "0")
            {
                // If the operation was successful, update the local user object.
                user.idioma = idioma + string.Empty;
                PlayerPrefs.SetString("idioma", user.idioma);
                language.LoadLanguage(user.idioma);
            }
        }
        catch
        {
        }
        // Rebuilt from user.idioma, so after a failed set_idioma the dropdown returns to the old
        // language.
        hizkuntzaDD = PanelConf.transform.GetChild(1).GetChild(0).GetChild(1).GetChild(2).GetComponent<Dropdown>();

        hizkuntzaDD.ClearOptions();

        List<Dropdown.OptionData> dl = new List<Dropdown.OptionData>();
        if (user.idioma == "1") {
            dl.Add(new Dropdown.OptionData()
            {
                text = "Español"
            });

            dl.Add(new Dropdown.OptionData()
            {
                text = "Inglés"
            });
        } else {
            dl.Add(new Dropdown.OptionData()
            {
                text = "Spanish"
            });

            dl.Add(new Dropdown.OptionData()
            {
                text = "English"
            });
        }
        hizkuntzaDD.AddOptions(dl);
        PanelConf.transform.GetChild(1).GetChild(0).GetChild(1).GetChild(2).GetComponent<Dropdown>().value = int.Parse(user.idioma) - 1;


        // Sex options keep a fixed order: 0 is the placeholder, 1 the first choice, 2 the second,
        // matching the numeric sexo field.
        Dropdown.OptionData option0 = new Dropdown.OptionData();
        Dropdown.OptionData option1 = new Dropdown.OptionData();
        Dropdown.OptionData option2 = new Dropdown.OptionData();
        GameObject PanelDatos = PanelConfiguracion.transform.GetChild(3).GetChild(0).GetChild(0).GetChild(0).gameObject;
        // The options list is edited directly, so the caption text is set explicitly below to show
        // the new wording.
        PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(6).GetComponent<Dropdown>().options.Clear();
        if (user.idioma == "1") {
            option0.text = "Sexo";
            option1.text = "Hombre";
            option2.text = "Mujer";
        } else {
            option0.text = "Sex";
            option1.text = "Man";
            option2.text = "Woman";
        }
        PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(6).GetComponent<Dropdown>().options.Add(option0);
        PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(6).GetComponent<Dropdown>().options.Add(option1);
        PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(6).GetComponent<Dropdown>().options.Add(option2);

        // With no parsed profile or an empty d list, the caption shows the placeholder text.
        if (usuarioDatos != null)
        {
            if (usuarioDatos.d.Count > 0)
            {
                try
                {
                    // If assigning the stored sexo throws, the catch selects the placeholder.
                    PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(6).GetComponent<Dropdown>().value = usuarioDatos.d[0].sexo;
                }
                catch
                {
                    PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(6).GetComponent<Dropdown>().value = 0;
                }
                // Any sexo other than 0 or 1 shows the second choice's text.
                if (usuarioDatos.d[0].sexo == 0)
                {
                    PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(6).GetComponent<Dropdown>().captionText.text = option0.text;
                }
                else if (usuarioDatos.d[0].sexo == 1)
                {
                    PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(6).GetComponent<Dropdown>().captionText.text = option1.text;
                }
                else
                {
                    PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(6).GetComponent<Dropdown>().captionText.text = option2.text;
                }
            }
            else
            {
                PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(6).GetComponent<Dropdown>().captionText.text = option0.text;
            }
        }
        else
        {
            PanelDatos.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(6).GetComponent<Dropdown>().captionText.text = option0.text;
        }
        // Specialists get the specialist panels and, unlike users, also a reload of afinidades
        // consultas; both roles reload filters, agenda and requests.
        if (user.roleCod == "2")
        {
            datosServicioOnline.CambiarPanelAEsp();
            afinidades.CambiarPanelAEsp();
            datosUsuario.CambiarPanelAEsp();
            consultas.CambiarPanelAEsp();
            StartCoroutine(filtro.loadPage());
			StartCoroutine(afinidades.loadAfinidadesConsultas());
            StartCoroutine(filtroEspecialistas.loadPage());
            StartCoroutine(filtroAgenda.CargarVentana());

            // emaitzsol is reset to false before loadSolicitudes starts, in both branches.
            amigos.emaitzsol = false;
            StartCoroutine(amigos.loadSolicitudes());
            // PanelConfiguracion is reassigned only when it already holds a panel.
            if (PanelConfiguracion != null)
            {
                PanelConfiguracion = PanelConfiguracionEsp;
            }
        }
        else
        {
            datosServicioOnline.CambiarPanelAUsu();
            afinidades.CambiarPanelAUsu();
            datosUsuario.CambiarPanelAUsu();
            consultas.CambiarPanelAUsu();
            StartCoroutine(filtro.loadPage());
            StartCoroutine(filtroEspecialistas.loadPage());
            StartCoroutine(filtroAgenda.CargarVentana());
            amigos.emaitzsol = false;
            StartCoroutine(amigos.loadSolicitudes());
            if (PanelConfiguracion != null)
            {
                PanelConfiguracion = PanelConfiguracionUsu;
            }
        }


        yield return null;
    }
    public void OnClick()
    {
        // The clicked button's name, up to the first '-', selects the action; the switch cases
        // rename their button, so the next click takes the opposite case.
        string wValor = EventSystem.current.currentSelectedGameObject.name;
        string[] wTemp = wValor.Split('-');

        switch (wTemp[0])
        {
            // Turning an option on shows "togle02" and renames the button to its "bNo…" form;
            // turning it off does the reverse with "togle01".
            case "bNotificaciones":
                PanelConf.transform.GetChild(1).GetChild(0).GetChild(1).GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("togle02");
                PanelConf.transform.GetChild(1).GetChild(0).GetChild(1).GetChild(0).GetChild(1).name = "bNoNotificaciones";

                break;
            case "bNoNotificaciones":
                PanelConf.transform.GetChild(1).GetChild(0).GetChild(1).GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("togle01");
                PanelConf.transform.GetChild(1).GetChild(0).GetChild(1).GetChild(0).GetChild(1).name = "bNotificaciones";
                break;
            case "bSoloAmigos":
                PanelConf.transform.GetChild(1).GetChild(0).GetChild(1).GetChild(1).GetChild(1).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("togle02");
                PanelConf.transform.GetChild(1).GetChild(0).GetChild(1).GetChild(1).GetChild(1).name = "bNoSoloAmigos";
                break;
            case "bNoSoloAmigos":
                PanelConf.transform.GetChild(1).GetChild(0).GetChild(1).GetChild(1).GetChild(1).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("togle01");
                PanelConf.transform.GetChild(1).GetChild(0).GetChild(1).GetChild(1).GetChild(1).name = "bSoloAmigos";
                break;
            case "bDesactivar":
                break;
            case "bGuardar":
                // Saving runs as a coroutine because it waits on web requests and timed pop-ups.
                StartCoroutine(guardarConfiguracion());
                break;
            case "bCerrarSesion":
                // Clears every stored preference, then writes idioma back so the chosen language
                // survives signing out.
                PlayerPrefs.DeleteAll();
                PlayerPrefs.DeleteKey("usuario");
                PlayerPrefs.Save();
                PlayerPrefs.SetString("idioma", user.idioma);
                PlayerPrefs.Save();
                // The language object is destroyed, if present, before scene 0 is loaded.
                if (GameObject.Find("LanguageSystem") != null) {
                    Destroy(GameObject.Find("LanguageSystem").gameObject);
                }
                SceneManager.LoadScene(0);
                break;

            default:
                break;
        }
    }

}
