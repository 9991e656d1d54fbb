/*
 * Drives the settings screens for both roles and, for the specialist role, a billing form for an
 * online service. Start uses user.roleCod to choose the specialist or user settings panel and, for
 * specialists, caches the form panel through a fixed child path. LateUpdate styles the three tab
 * headers to match the ScrollSnapRect's current page. CargarDatos fetches the stored record, fills
 * the form and both toggles, and copies the service and conditions flags into Afinidades. OnClick
 * dispatches on the clicked object's name; the toggle cases rename their button so each click
 * alternates it, and bGuardar compares the current service state with the loaded or saved one to
 * save, skip or show a message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
public class DatosServicioOnline : MonoBehaviour {


    /// <summary>
    /// Set in Start by GameObject.Find. The User_Control object supplies roleCod, codigo and
    /// mainPath, and the other three components are read from the same CargaDatosPrincipal object.
    /// </summary>
    private UserData user;
    private Principal principal;
    private HomeUsuario homeUsuario;
    private Afinidades afinidades;

    public GameObject PanelHomeUsuario;
    public GameObject PanelHomeEspecialista;
    public GameObject PanelHome;
    public GameObject GoikoBarra;
    public GameObject PanelConfiguracionUsu;
    public GameObject PanelConfiguracionEsp;
    /// <summary>
    /// Holds either PanelConfiguracionEsp or PanelConfiguracionUsu. Start sets it from the role and
    /// CambiarPanelAEsp or CambiarPanelAUsu can switch it, so LateUpdate, bAtras and the save flow
    /// act on whichever one is current.
    /// </summary>
    private GameObject PanelConfiguracion;
    /// <summary>
    /// Child 3 of child 0 of child 0 of child 3 of the specialist settings panel. It stays null for
    /// other roles until LateUpdate resolves it the first frame the specialist panel is active.
    /// </summary>
    private GameObject PanelDatosServicioOnline;

    /// <summary>
    /// The bold font marks the selected tab header in LateUpdate and the normal font marks the
    /// others.
    /// </summary>
    public Font fontNormala;
    public Font fontNegrita;

    string nombreFoto;
    string nombreFotoFondoa;

    /// <summary>
    /// PopUp is shared by the three message texts; each is shown together with it for 3 seconds and
    /// then both are hidden.
    /// </summary>
    public GameObject PopUp;
    public Text DatosCorrecto;
    public Text NoAceptaCondiciones;
    public Text CampoVacio;

    public GameObject Guardar;

    /// <summary>
    /// Hold the loaded values after ComIlla is replaced with an apostrophe. guardarDatos declares
    /// locals with the same names, which hide these fields inside that method.
    /// </summary>
    string domicilio = string.Empty;
    string pais = string.Empty;
    string ciudad = string.Empty;
    DataResultados listResultadosData;
    DataResultadosPro listResultadosDataPro;
    /// <summary>
    /// Last response parsed by CargarDatos; only the first entry of d is read.
    /// </summary>
    DataUsuarioEspecialista usuarioDatos;

    // variables standard
    public bool servicioOnline;
    /// <summary>
    /// Mirrored into afinidades on every change and sent by guardarDatos as 1 or 0.
    /// </summary>
    public bool aceptaCondiciones;
    /// <summary>
    /// Read only by bGuardar, which compares it with servicioOnline when the service is off.
    /// </summary>
    bool servicioOnlineInicio;

    /// <summary>
    /// Marked Serializable so JsonUtility can fill the public fields; field names must match the
    /// JSON keys exactly.
    /// </summary>
    [Serializable]
    public class DataResultados
    {
        public List<ItemResultado> predictions;
    }

    [Serializable]
    public class ItemResultado
    {
        public string description;
        public string place_id;
        public string types;
    }

    [Serializable]
    public class DataResultadosPro
    {
        public List<ItemResultadoPro> result;
    }

    [Serializable]
    public class ItemResultadoPro
    {
        public string formatted_address;
    }

    [Serializable]
    public class DataUsuarioEspecialista
    {
        /// <summary>
        /// JsonUtility fills this list from the top-level key d. CargarDatos treats an empty list
        /// as the service being off and leaves the form as it was.
        /// </summary>
        public List<ItemUsuarioEspecialista> d;
    }

    [Serializable]
    public class ItemUsuarioEspecialista
    {
        public int id;
        public string nombre;
        public string apellido1;
        public string apellido2;
        public string dniPas;
        public string domicilio;
        public string ciudad;
        public string pais;
        public string telefono;
        public string email;
        public string numCuenta;
        public string tiempoRespuesta;
        public bool servicioOnline;
        public bool aceptaCondiciones;
    }

    /// <summary>
    /// Runs once. With roleCod "2" the specialist home and settings panels are used and the form
    /// panel is resolved at once; any other value selects the user panels and leaves
    /// PanelDatosServicioOnline null.
    /// </summary>
    void Start()
    {
        user = GameObject.Find("User_Control").GetComponent<UserData>();
        principal = GameObject.Find("CargaDatosPrincipal").GetComponent<Principal>();
        homeUsuario = GameObject.Find("CargaDatosPrincipal").GetComponent<HomeUsuario>();
        afinidades = GameObject.Find("CargaDatosPrincipal").GetComponent<Afinidades>();

        if (user.roleCod == "2")
        {
            PanelHomeUsuario.SetActive(false);
            PanelHomeEspecialista.SetActive(true);
            PanelConfiguracion = PanelConfiguracionEsp;

            PanelDatosServicioOnline = PanelConfiguracion.transform.GetChild(3).GetChild(0).GetChild(0).GetChild(3).gameObject;
        }
        else
        {
            PanelHomeUsuario.SetActive(true);
            PanelHomeEspecialista.SetActive(false);
            PanelConfiguracion = PanelConfiguracionUsu;
        }
    }

    void Update()
    {

    }

    void LateUpdate()
    {
        // Checked every frame for every role. The form panel is resolved the first frame the
        // specialist panel is active, and its layout is adjusted on later frames once the form
        // itself is active.
        if (PanelConfiguracionEsp.activeSelf)
        {
            if (PanelDatosServicioOnline == null)
            {
                PanelDatosServicioOnline = PanelConfiguracionEsp.transform.GetChild(3).GetChild(0).GetChild(0).GetChild(3).gameObject;

            }
            else if (PanelDatosServicioOnline.activeSelf)
            {
                // Assigning true and then false changes the value twice, and each change marks the
                // layout group for a rebuild, so the layout is recalculated every frame while the
                // value ends as false.
                PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetComponent<VerticalLayoutGroup>().childForceExpandHeight = true;
                PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetComponent<VerticalLayoutGroup>().childForceExpandHeight = false;
            }
           
        }

        if (PanelConfiguracion.activeSelf)
        {

            // Tab a uses header child a under child 0 and indicator child a under child 1.
            // Example: on page 1, header 1 gets fontNegrita and an indicator alpha of 255, while
            // headers 0 and 2 get fontNormala and alpha 150. A page of 3 or more leaves all three
            // unselected.
            for (int a = 0; a < 3; a++)
            {

                int currentPag = PanelConfiguracion.transform.GetChild(3).GetComponent<ScrollSnapRect>()._currentPage;
                if (a == currentPag)
                {
                    PanelConfiguracion.transform.GetChild(0).GetChild(a).GetChild(0).GetComponent<Text>().font = fontNegrita;
                    PanelConfiguracion.transform.GetChild(1).GetChild(a).GetComponent<Image>().color = new Color32(255, 255, 255, 255);

                }
                else
                {
                    PanelConfiguracion.transform.GetChild(0).GetChild(a).GetChild(0).GetComponent<Text>().font = fontNormala;
                    PanelConfiguracion.transform.GetChild(1).GetChild(a).GetComponent<Image>().color = new Color32(255, 255, 255, 150);

                }


            }
        }


    }

    /// <summary>
    /// Loads the billing data for user.codigo and syncs both the UI and the Afinidades flags.
    /// servicioOnlineInicio records the loaded (later the saved) state, so bGuardar can tell whether the user
    /// switched the service off.
    /// </summary>
    public IEnumerator CargarDatos()
    {
        using (UnityEngine.Networking.UnityWebRequest wloadComentarios = UnityEngine.Networking.UnityWebRequest.Get(user.mainPath + "GetDatosFacturacion?codUsuario=" + user.codigo))
        {
            // Waits for the request to finish; the response text is then cleaned before parsing.
            yield return wloadComentarios.SendWebRequest();

            var temp = wloadComentarios.downloadHandler.text;
            // Order matters here. Non-ASCII escapes are decoded and HTML is stripped first. Real
            // and escaped line breaks then become saltoLinea and tabs become tabulaZioa, and only
            // after that is every remaining backslash dropped; dropping backslashes first would
            // leave a bare n behind from each \n.
            temp = principal.DecodeEncodedNonAsciiCharacters(temp);
            temp = principal.StripHTML(temp);
            temp = temp.Replace("\r\n", "saltoLinea");
            temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
            temp = temp.Replace("\\n", "saltoLinea");
            temp = temp.Replace("\r", string.Empty);
            temp = temp.Replace("\t", "tabulaZioa");
            temp = temp.Replace("\\", string.Empty);
            // Removing the quotes around brackets turns an array sent as a quoted string into a
            // real array. For example, {"d":"[{...}]"} becomes {"d":[{...}]}, which JsonUtility
            // can parse into the list d.
            temp = temp.Replace("]\"", "]");
            temp = temp.Replace("\"[", "[");

            try
            {
                // Malformed text throws into the catch below, which switches the service off here
                // and in afinidades without touching the form.
                usuarioDatos = JsonUtility.FromJson<DataUsuarioEspecialista>(temp);

                if (usuarioDatos != null)
                {
                    // Only d[0] is used; any further entries are ignored.
                    if (usuarioDatos.d.Count > 0)
                    {
                        // The on branch shows the togle02 sprite and renames the button so its
                        // next click reaches the bNoTogleServicioOnline case of OnClick. It also
                        // shows the field group, turns on child 4 of the specialist pager content
                        // and hides Guardar. The off branch does the reverse with togle01.
                        if (usuarioDatos.d[0].servicioOnline)
                        {
                            // pongo service en on
                            PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("togle02");
                            PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(0).GetChild(1).name = "bNoTogleServicioOnline";
                            PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).gameObject.SetActive(true);
                            PanelConfiguracionEsp.transform.GetChild(3).GetChild(0).GetChild(0).GetChild(4).gameObject.SetActive(true);
                            Guardar.SetActive(false);

                            servicioOnline = true;
                            servicioOnlineInicio = true;
                            afinidades.servicioOnline = true;
                        }
                        else
                        {
                            // pongo service en off 
                            PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("togle01");
                            PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(0).GetChild(1).name = "bTogleServicioOnline";
                            PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).gameObject.SetActive(false);
                            PanelConfiguracionEsp.transform.GetChild(3).GetChild(0).GetChild(0).GetChild(4).gameObject.SetActive(false);
                            Guardar.SetActive(true);

                            servicioOnline = false;
                            servicioOnlineInicio = false;
                            afinidades.servicioOnline = false;
                        }

                        // Stored text carries ComIlla wherever an apostrophe belongs, so it is
                        // replaced before the values are shown.
                        ciudad = usuarioDatos.d[0].ciudad.Replace("ComIlla", "'");
                        pais = usuarioDatos.d[0].pais.Replace("ComIlla", "'");
                        domicilio = usuarioDatos.d[0].domicilio.Replace("ComIlla", "'");
                        // Children 0 to 10 of the field group hold nombre through tiempoRespuesta,
                        // in the same order guardarDatos reads them back; child 11 contains the
                        // conditions toggle.
                        PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(0).GetComponent<InputField>().text = usuarioDatos.d[0].nombre;
                        PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(1).GetComponent<InputField>().text = usuarioDatos.d[0].apellido1;
                        PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(2).GetComponent<InputField>().text = usuarioDatos.d[0].apellido2;
                        PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(3).GetComponent<InputField>().text = usuarioDatos.d[0].dniPas;
                        PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(4).GetComponent<InputField>().text = domicilio;
                        PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(5).GetComponent<InputField>().text = ciudad;
                        PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(6).GetComponent<InputField>().text = pais;
                        PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(7).GetComponent<InputField>().text = usuarioDatos.d[0].telefono;
                        PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(8).GetComponent<InputField>().text = usuarioDatos.d[0].email;
                        PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(9).GetComponent<InputField>().text = usuarioDatos.d[0].numCuenta;
                        PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(10).GetComponent<InputField>().text = usuarioDatos.d[0].tiempoRespuesta;

                        // The conditions toggle uses the same sprite and rename pattern as the
                        // service toggle, so OnClick's conditions cases alternate with it.
                        if (usuarioDatos.d[0].aceptaCondiciones)
                        {
                            PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(11).GetChild(1).GetChild(1).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("togle02");
                            PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(11).GetChild(1).GetChild(1).name = "bNoTogleCondicionesCobro";

                            aceptaCondiciones = true;
                            afinidades.aceptaCondiciones = true;
                        }
                        else
                        {
                            PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(11).GetChild(1).GetChild(1).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("togle01");
                            PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(11).GetChild(1).GetChild(1).name = "bTogleCondicionesCobro";

                            aceptaCondiciones = false;
                            afinidades.aceptaCondiciones = false;
                        }
                    }
                    else
                    {
                        // With an empty list only the service flags are cleared; the form, the
                        // toggles and aceptaCondiciones keep their earlier values.
                        servicioOnline = false;
                        servicioOnlineInicio = false;
                        afinidades.servicioOnline = false;
                    }
                }

                // Consultations in Afinidades are loaded only when the service is on and the
                // conditions are accepted.
                if ( servicioOnline && aceptaCondiciones)
                {
                    StartCoroutine(afinidades.loadAfinidadesConsultas());
                }
            }
            catch
            {
                // The catch leaves aceptaCondiciones, servicioOnlineInicio and the form unchanged.
                servicioOnline = false;
                afinidades.servicioOnline = false;
            }

        }
        yield return null;
    }

    /// <summary>
    /// Sends every field as a GET query, each value URL-escaped.
    /// </summary>
    IEnumerator guardarDatos()
    {

        // Fields are read when the coroutine starts, so whatever the form holds when bGuardar
        // fires is sent. Escaping keeps spaces, & and = in the values from breaking the query
        // string.
        string nombre = UnityEngine.Networking.UnityWebRequest.EscapeURL(PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(0).GetComponent<InputField>().text);
        string apellido1 = UnityEngine.Networking.UnityWebRequest.EscapeURL(PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(1).GetComponent<InputField>().text);
        string apellido2 = UnityEngine.Networking.UnityWebRequest.EscapeURL(PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(2).GetComponent<InputField>().text);
        string dniPas = UnityEngine.Networking.UnityWebRequest.EscapeURL(PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(3).GetComponent<InputField>().text);
        string domicilio = UnityEngine.Networking.UnityWebRequest.EscapeURL(PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(4).GetComponent<InputField>().text);
        string ciudad = UnityEngine.Networking.UnityWebRequest.EscapeURL(PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(5).GetComponent<InputField>().text);
        string pais = UnityEngine.Networking.UnityWebRequest.EscapeURL(PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(6).GetComponent<InputField>().text);
        string telefono = UnityEngine.Networking.UnityWebRequest.EscapeURL(PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(7).GetComponent<InputField>().text);
        string email = UnityEngine.Networking.UnityWebRequest.EscapeURL(PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(8).GetComponent<InputField>().text);
        string numCuenta = UnityEngine.Networking.UnityWebRequest.EscapeURL(PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(9).GetComponent<InputField>().text);
        string tiempoRespuesta = UnityEngine.Networking.UnityWebRequest.EscapeURL(PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(10).GetComponent<InputField>().text);
        // Both flags are sent as 1 for true and 0 for false.
        int iServicioOnline = 0;
        if (servicioOnline)
        {
            iServicioOnline = 1;
        }
        int iAceptaCondiciones = 0;
        if (aceptaCondiciones)
        {
            iAceptaCondiciones = 1;
        }

        // codUsuario is appended as it is; every other value was escaped above.
        using (UnityEngine.Networking.UnityWebRequest wGuardarDatos = UnityEngine.Networking.UnityWebRequest.Get(user.mainPath + "Update_datos_fact?codUsuario=" + user.codigo + "&nombre=" + nombre + "&apellido1=" + apellido1 + "&apellido2=" + apellido2 + "&dniPas=" + dniPas + "&domicilio=" + domicilio + "&ciudad=" + ciudad + "&pais=" + pais + "&telefono=" + telefono + "&email=" + email + "&numCuenta=" + numCuenta + "&tiempoRespuesta=" + tiempoRespuesta +"&servicioOnline="+iServicioOnline+ "&aceptaCondiciones=" +iAceptaCondiciones))
        {
            yield return wGuardarDatos.SendWebRequest();

            var temp = wGuardarDatos.downloadHandler.text;
            // A failed request or a response containing "-1" anywhere counts as failure. In that
            // case no popup appears and the page does not change.
            if (wGuardarDatos.error == null && !temp.Contains("-1"))
            {
                // Recording the saved state here means a later bGuardar compares against what the
                // server now holds rather than what was first loaded.
                servicioOnlineInicio = servicioOnline;
                DatosCorrecto.gameObject.SetActive(true);
                PopUp.SetActive(true);
                // The success popup stays for 3 seconds before the pager moves.
                yield return new WaitForSeconds(3);
                DatosCorrecto.gameObject.SetActive(false);
                PopUp.SetActive(false);
                // With both flags on, child 4 of the pager content is turned on, afinidades
                // reloads and page 4 is shown; otherwise the pager returns to page 0.
                if (servicioOnline && aceptaCondiciones)
                {
                    PanelConfiguracion.transform.GetChild(3).GetChild(0).GetChild(0).GetChild(4).gameObject.SetActive(true);
                    StartCoroutine(afinidades.loadAfinidadesConsultas());
                    PanelConfiguracion.transform.GetChild(3).GetComponent<ScrollSnapRect>().SetPage(4);
                }
                else
                {
                    PanelConfiguracion.transform.GetChild(3).GetComponent<ScrollSnapRect>().SetPage(0);
                }
            }
        }
    }

    /// <summary>
    /// Called by button clicks. Dispatch uses the text before the first '-' in the selected
    /// object's name, so bAtras-2 still matches bAtras; unknown names do nothing.
    /// </summary>
    public void OnClick()
    {
        string navegationButtonName = EventSystem.current.currentSelectedGameObject.name;
        String[] split = navegationButtonName.Split('-');
        switch (split[0])
        {
            case "bAtras":
                // Reloads the home screen with homeUsuario.rol as text, shows PanelHome, hides the
                // current settings panel and resets its pager to page 0.
                StartCoroutine(homeUsuario.loadHomeUsuario(string.Empty + homeUsuario.rol));
                PanelHome.SetActive(true);
                PanelConfiguracion.SetActive(false);
                PanelConfiguracion.transform.GetChild(3).GetComponent<ScrollSnapRect>().SetPage(0);


                break;
            // The toggle cases change only this component's flags and those in afinidades; nothing
            // reaches the server until bGuardar. Guardar is hidden while the service is on and
            // shown while it is off.
            case "bTogleServicioOnline":
                PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("togle02");
                PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(0).GetChild(1).name = "bNoTogleServicioOnline";
                PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).gameObject.SetActive(true);
                Guardar.SetActive(false);

                servicioOnline = true;
                afinidades.servicioOnline = true;

                break;
            case "bNoTogleServicioOnline":
                PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("togle01");
                PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(0).GetChild(1).name = "bTogleServicioOnline";
                PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).gameObject.SetActive(false);
                Guardar.SetActive(true);

                servicioOnline = false;
                afinidades.servicioOnline = false;

                break;
            // The conditions toggle swaps its sprite and name the same way and keeps
            // aceptaCondiciones and afinidades.aceptaCondiciones equal.
            case "bTogleCondicionesCobro":
                PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(11).GetChild(1).GetChild(1).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("togle02");
                PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(11).GetChild(1).GetChild(1).name = "bNoTogleCondicionesCobro";

                aceptaCondiciones = true;
                afinidades.aceptaCondiciones = true;

                break;
            case "bNoTogleCondicionesCobro":
                PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(11).GetChild(1).GetChild(1).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("togle01");
                PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(11).GetChild(1).GetChild(1).name = "bTogleCondicionesCobro";

                aceptaCondiciones = false;
                afinidades.aceptaCondiciones = false;

                break;


            // Cases in order: service turned off since the last load or save means save and reload
            // the role 2 home. Still off means just go back to page 0. On with any empty checked
            // field shows CampoVacio. On, filled and accepted means save and reload home. On,
            // filled but not accepted shows NoAceptaCondiciones.
            case "bGuardar":
                if (!servicioOnline && servicioOnline != servicioOnlineInicio)
                {
                    // Both coroutines start together, so the home reload does not wait for the
                    // save response.
                    StartCoroutine(guardarDatos());
                    StartCoroutine(homeUsuario.loadHomeUsuario("2"));
                }
                else if (!servicioOnline && servicioOnline == servicioOnlineInicio)
                {
                    PanelConfiguracion.transform.GetChild(3).GetComponent<ScrollSnapRect>().SetPage(0);
                }
                else if (servicioOnline && CamposVacios())
                {
                    StartCoroutine(MostrarMensaje(CampoVacio));
                }
                else if (servicioOnline && aceptaCondiciones)
                {
                    StartCoroutine(guardarDatos());
                    StartCoroutine(homeUsuario.loadHomeUsuario("2"));
                }
                else
                {
                    StartCoroutine(MostrarMensaje(NoAceptaCondiciones));
                }


                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Switches the panel that LateUpdate, bAtras and the save flow act on;
    /// PanelDatosServicioOnline stays the same.
    /// </summary>
    public void CambiarPanelAEsp()
    {
        PanelConfiguracion = PanelConfiguracionEsp;
    }
    public void CambiarPanelAUsu()
    {
        PanelConfiguracion = PanelConfiguracionUsu;
    }

   /// <summary>
   /// Checks every child of the field group except the last two, and each checked child must carry
   /// an InputField. For example, with 12 children the indices 0 to 9 are checked, so the field at
   /// 10 and the toggle at 11 are skipped. Text that is only whitespace counts as empty.
   /// </summary>
   bool CamposVacios()
    {
        Boolean camposVacios = false;
        for (int a = 0;a<PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).childCount-2;a++)
        {
            if(PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).GetChild(a).GetComponent<InputField>().text.Trim() == string.Empty)
            {
                camposVacios = true;
                // Setting the index to the loop limit ends the search at the first empty field.
                a = PanelDatosServicioOnline.transform.GetChild(1).GetChild(1).GetChild(0).GetChild(1).childCount - 2;
            }
        }
        return camposVacios;
    }

    /// <summary>
    /// Shows the given text with the shared popup for 3 seconds, then hides both.
    /// </summary>
    IEnumerator MostrarMensaje(Text texto)
    {
        texto.gameObject.SetActive(true);
        PopUp.SetActive(true);
        yield return new WaitForSeconds(3);
        PopUp.SetActive(false);
        texto.gameObject.SetActive(false);
        yield return null;
    }
}
