/*
 * Drives two lists of toggle buttons for affinities, the user's own and, on the specialist panel,
 * consultation affinities, and keeps each in step with a web service. A list is built by fetching
 * the catalog, cleaning the reply into JSON and spawning one button per entry. A second request
 * marks the entries saved on the server and keeps them as the baseline for saving. Each button's
 * name holds its state: its code, its child index and a suffix, "bai" for selected or "ez" for
 * not. Saving sends deletions, then insertions, each diffed against that baseline, shows a timed
 * popup and reloads. Consultation saves need two specialist flags fetched at start.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.EventSystems;

/// <summary>
/// Expects a UserData on an object named User_Control and a Principal on one named
/// CargaDatosPrincipal. Button listeners call back through the Afinidades component found on
/// CargaDatosPrincipal at click time.
/// </summary>
public class Afinidades : MonoBehaviour
{
    /// <summary>
    /// Supplies the service base path, user code, language and role used in every request.
    /// </summary>
    private UserData user;
    /// <summary>
    /// Its DecodeEncodedNonAsciiCharacters and StripHTML run first on every reply before the text
    /// cleanup.
    /// </summary>
    private Principal principal;
    /// <summary>
    /// Panel whose user-affinity list is in use; Start picks it by role, and CambiarPanelAEsp and
    /// CambiarPanelAUsu swap it.
    /// </summary>
    private GameObject PanelConfiguracion;
    public GameObject PanelConfiguracionUsu;
    public GameObject PanelConfiguracionEsp;
    /// <summary>
    /// Parent of the user-affinity buttons. Its children's order must match the index stored in
    /// each button's name, because OnClick uses that index to find the child to change.
    /// </summary>
    private GameObject ContainerAfinidades;
    /// <summary>
    /// Each instance needs a Text and a Button on its root, a marker object at child 4 that is
    /// shown when selected, and a Text at child 5 that repeats the label.
    /// </summary>
    public GameObject PrefabAfinidad;
    /// <summary>
    /// Parent of the consultation-affinity buttons, which exists only on the specialist panel.
    /// Start sets it for role "2"; otherwise loadAfinidadesConsultas sets it on first use.
    /// </summary>
    private GameObject ContainerAfinidadesConsultas;

    /// <summary>
    /// Last catalog parsed. Both loaders overwrite it, so it holds whichever list loaded most
    /// recently.
    /// </summary>
    private Afinidades.DataAfinidades listAfinidadesData;
    /// <summary>
    /// Codes saved on the server for the user as of the last load. gehitu and ezabatu diff the
    /// buttons against it, so it must be loaded before a save runs.
    /// </summary>
    private Afinidades.DataAfinidadesUsuario listAfinidadesUsuarioData;
    private Afinidades.DataAfinidades listAfinidadesConsultas;
    /// <summary>
    /// Consultation counterpart of listAfinidadesUsuarioData, read by gehituConsultas and
    /// ezabatuConsultas.
    /// </summary>
    private Afinidades.DataAfinidadesUsuario listAfinidadesConsultasEspecialistaData;

    public GameObject PopUp;
    public Text DatosCorrecto;
    public Text ErrorGuardar;
    public Text ErrorCondiciones;
    /// <summary>
    /// Set by any failed insert or delete request. The save coroutines clear it before their two
    /// steps and read it after both.
    /// </summary>
    private bool errorea;

    private bool haceConsultas;

    /// <summary>
    /// Filled from the first billing record for specialists. Together with aceptaCondiciones it
    /// decides whether consultation affinities may be saved.
    /// </summary>
    public bool servicioOnline;
    public bool aceptaCondiciones;

    /// <summary>
    /// JsonUtility needs a top-level object, so each cleaned reply is read as an object whose array
    /// sits under the key "d". Field names must match the JSON keys.
    /// </summary>
    [System.Serializable]
    public class DataAfinidades
    {
        public List<ItemAfinidad> d;
    }
    [System.Serializable]
    public class ItemAfinidad
    {
        public int codigo;
        public string texto;
    }

    [System.Serializable]
    public class DataAfinidadesUsuario
    {
        public List<ItemAfinidadUsuario> d;
    }
    [System.Serializable]
    public class ItemAfinidadUsuario
    {
        /// <summary>
        /// Only the code is read from each saved entry; it is compared with segment 1 of the button
        /// names.
        /// </summary>
        public int codAfinidad;
    }

    [System.Serializable]
    public class DataUsuarioEspecialista
    {
        public List<ItemUsuarioEspecialista> d;
    }
    /// <summary>
    /// Only servicioOnline and aceptaCondiciones are read from this record here.
    /// </summary>
    [System.Serializable]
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
    /// Picks the panel by role. Role "2" uses the specialist panel, resolves its consultation list
    /// and starts the fetch of the online and conditions flags. Any other role uses the user panel
    /// and leaves those flags at their inspector values. Neither list is loaded here.
    /// </summary>
    void Start()
    {
        user = GameObject.Find("User_Control").GetComponent<UserData>();
        principal = GameObject.Find("CargaDatosPrincipal").GetComponent<Principal>();

        haceConsultas = false;

        if (user.roleCod == "2")
        {
            PanelConfiguracion = PanelConfiguracionEsp;
            // Fixed child path into the panel hierarchy. Reordering any of those children makes
            // GetChild go out of range or return the wrong object.
            ContainerAfinidadesConsultas = PanelConfiguracionEsp.transform.GetChild(3).GetChild(0).GetChild(0).GetChild(4).GetChild(2).GetChild(1).gameObject;

            StartCoroutine(BuscarDatosOnline());
        }
        else
        {
            PanelConfiguracion = PanelConfiguracionUsu;
        }

        // Both panels use this path for the user-affinity list. It differs from the consultation
        // path only at the fourth step, which is 1 here and 4 there.
        ContainerAfinidades = PanelConfiguracion.transform.GetChild(3).GetChild(0).GetChild(0).GetChild(1).GetChild(2).GetChild(1).gameObject;
    }

    void Update()
    {
    }

    private void LateUpdate()
    {
        
    }

    /// <summary>
    /// Reads the specialist's billing record and copies its two flags. Only the first record
    /// counts. An empty list, a null parse or a parse exception sets servicioOnline to false and
    /// leaves aceptaCondiciones as it was; that still blocks the consultation save, since both
    /// flags must be true.
    /// </summary>
    IEnumerator BuscarDatosOnline()
    {
        UnityWebRequest wloadComentarios = UnityWebRequest.Get(user.mainPath + "GetDatosFacturacion?codUsuario=" + user.codigo);
        yield return wloadComentarios.SendWebRequest();
        string temp = wloadComentarios.downloadHandler.text;
        wloadComentarios.Dispose();
        // Same cleanup as every loader here. Raw and escaped line breaks become the word
        // saltoLinea and tabs become tabulaZioa, so neither reaches JsonUtility as a control
        // character.
        temp = principal.DecodeEncodedNonAsciiCharacters(temp);
        temp = principal.StripHTML(temp);
        temp = temp.Replace("\r\n", "saltoLinea");
        // An escaped "\r\n", its backslashes doubled in a list sent as text, becomes one marker.
        temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        // An escaped \n, a backslash followed by n, also becomes the marker, before backslashes
        // are stripped below.
        temp = temp.Replace("\\n", "saltoLinea");
        temp = temp.Replace("\r", string.Empty);
        temp = temp.Replace("\t", "tabulaZioa");
        // Every backslash is dropped, including any inside texts. This turns the escaped quotes of
        // a list sent as a string into plain quotes.
        temp = temp.Replace("\\", string.Empty);
        // Unwraps a list sent as a quoted string. {"d":"[{\"codigo\":1}]"} becomes
        // {"d":"[{"codigo":1}]"} after the backslash step, then {"d":[{"codigo":1}]} after these
        // two lines.
        temp = temp.Replace("]\"", "]"); //Sino deja uno pequeño
        temp = temp.Replace("\"[", "["); //Sino deja uno pequeño

        try
        {
            DataUsuarioEspecialista listDatosEspecialistaOnline = JsonUtility.FromJson<DataUsuarioEspecialista>(temp);
            if (listDatosEspecialistaOnline != null)
            {
                if (listDatosEspecialistaOnline.d.Count > 0)
                {
                    if (listDatosEspecialistaOnline.d[0].servicioOnline)
                    {
                        servicioOnline = true;
                    }
                    else
                    {
                        servicioOnline = false;
                    }

                    if (listDatosEspecialistaOnline.d[0].aceptaCondiciones)
                    {
                        aceptaCondiciones = true;
                    }
                    else
                    {
                        aceptaCondiciones = false;
                    }
                }
                else
                {
                    servicioOnline = false;
                }
            }
            else
            {
                servicioOnline = false;
            }
        }
        catch
        {
            servicioOnline = false;
        }

        yield return null;
    }


    /// <summary>
    /// Rebuilds the user-affinity buttons from the catalog in the user's language, then starts
    /// loadAfinidadesByUser to mark the saved entries. The container stays hidden while the request
    /// runs.
    /// </summary>
    public IEnumerator loadAfinidades()
    {
        ContainerAfinidades.SetActive(false);

        bool especialistaOnline = false;
        if (servicioOnline && aceptaCondiciones)
        {
            especialistaOnline = true;
        }

        UnityWebRequest wloadAfinidades = UnityWebRequest.Get(user.mainPath + "Get_afinidades?idioma=" + user.idioma);
        yield return wloadAfinidades.SendWebRequest();
        string temp = wloadAfinidades.downloadHandler.text;
        wloadAfinidades.Dispose();
        temp = principal.DecodeEncodedNonAsciiCharacters(temp);
        temp = principal.StripHTML(temp);
        temp = temp.Replace("\r\n", "saltoLinea");
        temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        temp = temp.Replace("\\n", "saltoLinea");
        temp = temp.Replace("\r", string.Empty);
        temp = temp.Replace("\t", "tabulaZioa");
        temp = temp.Replace("\\", string.Empty);
        temp = temp.Replace("]\"", "]"); //Sino deja uno pequeño
        temp = temp.Replace("\"[", "["); //Sino deja uno pequeño

        // A reply that is no list leaves the old buttons, and the list is shown again below.
        try
        {
            listAfinidadesData = JsonUtility.FromJson<DataAfinidades>(temp);
        }
        catch
        {
            listAfinidadesData = null;
        }
        if (listAfinidadesData != null)
        {
            // Destroy takes effect only at the end of the frame, so childCount stays fixed and
            // every old button is reached by index. New buttons are added after the old ones and
            // take indices 0 to n-1 once the old ones are gone.
            for (int d = 0; d < ContainerAfinidades.transform.childCount; d++)
            {
                Destroy(ContainerAfinidades.transform.GetChild(d).gameObject);
            }


            for (int i = 0; i < listAfinidadesData.d.Count; i++)
            {
                GameObject instAfinidad = Instantiate(PrefabAfinidad, transform.position, Quaternion.identity);
                // The name carries the state. For codigo 12 at position 4 it is
                // "bSelectAfinidad-12-4-ez", read later as code 12, child index 4, unselected. The
                // index is the catalog position i, which equals the child index only after the old
                // buttons are destroyed.
                instAfinidad.name = "bSelectAfinidad-" + listAfinidadesData.d[i].codigo + "-" + i + "-ez";
                // The catalog sends quotes as the word ComIlla; both labels get them back as real
                // quote characters.
                instAfinidad.GetComponent<Text>().text = (listAfinidadesData.d[i].texto.Replace("ComIlla", "\""));
                instAfinidad.transform.GetChild(5).GetComponent<Text>().text = (listAfinidadesData.d[i].texto.Replace("ComIlla", "\""));
                // The handler reads the clicked object from the EventSystem, so this one listener
                // serves every button.
                instAfinidad.GetComponent<Button>().onClick.AddListener(
                    delegate { GameObject.Find("CargaDatosPrincipal").GetComponent<Afinidades>().OnClick(); });

                // Passing false keeps the button's local layout under the container instead of the
                // world position given by Instantiate.
                instAfinidad.transform.SetParent(ContainerAfinidades.transform, false);
            }

            // Started, not awaited. The saved marks arrive after its own web request, when the old
            // buttons are already destroyed and the child indices line up with the names.
            StartCoroutine(loadAfinidadesByUser());
        }

        // Waits one frame before showing; the old buttons are removed at the end of the frame in
        // which Destroy was called.
        yield return null;
        ContainerAfinidades.SetActive(true);

    }

    /// <summary>
    /// Same rebuild as loadAfinidades for the consultation list. Button names start with
    /// bSelectAfinidadConsultas, so OnClick routes them to ContainerAfinidadesConsultas, and
    /// loadAfinidadesConsultasByUser follows. It also overwrites the shared listAfinidadesData.
    /// </summary>
    public IEnumerator loadAfinidadesConsultas()
    {
        // Start resolves this container only for role "2"; for any other role it is found here
        // from PanelConfiguracionEsp.
        if (ContainerAfinidadesConsultas == null)
        {
            ContainerAfinidadesConsultas = PanelConfiguracionEsp.transform.GetChild(3).GetChild(0).GetChild(0).GetChild(4).GetChild(2).GetChild(1).gameObject;
        }

        ContainerAfinidadesConsultas.SetActive(false);

        UnityWebRequest wloadAfinidades = UnityWebRequest.Get(user.mainPath + "Get_afinidades?idioma=" + user.idioma);
        yield return wloadAfinidades.SendWebRequest();
        string temp = wloadAfinidades.downloadHandler.text;
        wloadAfinidades.Dispose();
        temp = principal.DecodeEncodedNonAsciiCharacters(temp);
        temp = principal.StripHTML(temp);
        temp = temp.Replace("\r\n", "saltoLinea");
        temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        temp = temp.Replace("\\n", "saltoLinea");
        temp = temp.Replace("\r", string.Empty);
        temp = temp.Replace("\t", "tabulaZioa");
        temp = temp.Replace("\\", string.Empty);
        temp = temp.Replace("]\"", "]"); //Sino deja uno pequeño
        temp = temp.Replace("\"[", "["); //Sino deja uno pequeño

        // A reply that is no list leaves the old buttons, and the list is shown again below.
        try
        {
            listAfinidadesData = JsonUtility.FromJson<DataAfinidades>(temp);
        }
        catch
        {
            listAfinidadesData = null;
        }
        if (listAfinidadesData != null)
        {
            for (int d = 0; d < ContainerAfinidadesConsultas.transform.childCount; d++)
            {
                Destroy(ContainerAfinidadesConsultas.transform.GetChild(d).gameObject);
            }


            for (int i = 0; i < listAfinidadesData.d.Count; i++)
            {
                GameObject instAfinidad = Instantiate(PrefabAfinidad, transform.position, Quaternion.identity);
                instAfinidad.name = "bSelectAfinidadConsultas-" + listAfinidadesData.d[i].codigo + "-" + i + "-ez";
                instAfinidad.GetComponent<Text>().text = (listAfinidadesData.d[i].texto.Replace("ComIlla", "\""));
                instAfinidad.transform.GetChild(5).GetComponent<Text>().text = (listAfinidadesData.d[i].texto.Replace("ComIlla", "\""));
                instAfinidad.GetComponent<Button>().onClick.AddListener(
                    delegate { GameObject.Find("CargaDatosPrincipal").GetComponent<Afinidades>().OnClick(); });

                instAfinidad.transform.SetParent(ContainerAfinidadesConsultas.transform, false);
            }

            StartCoroutine(loadAfinidadesConsultasByUser());
        }


        yield return null;
        ContainerAfinidadesConsultas.SetActive(true);
    }

    /// <summary>
    /// Fetches the codes the user has saved and keeps them in listAfinidadesUsuarioData as the
    /// baseline for the next save. Each button whose code is among them is marked selected. A code
    /// listed twice only renames the same button twice, with the same result.
    /// </summary>
    IEnumerator loadAfinidadesByUser()
    {
        UnityWebRequest wloadAfinidadesUsuario = UnityWebRequest.Get(user.mainPath + "Get_afinidades_usuario?codUsuario=" + user.codigo + "&idioma=" + user.idioma + string.Empty);
        yield return wloadAfinidadesUsuario.SendWebRequest();
        string temp = wloadAfinidadesUsuario.downloadHandler.text;
        wloadAfinidadesUsuario.Dispose();
        temp = principal.DecodeEncodedNonAsciiCharacters(temp);
        temp = principal.StripHTML(temp);
        temp = temp.Replace("\r\n", "saltoLinea");
        temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        temp = temp.Replace("\\n", "saltoLinea");
        temp = temp.Replace("\r", string.Empty);
        temp = temp.Replace("\t", "tabulaZioa");
        temp = temp.Replace("\\", string.Empty);
        temp = temp.Replace("]\"", "]"); //Sino deja uno pequeño
        temp = temp.Replace("\"[", "["); //Sino deja uno pequeño

        listAfinidadesUsuarioData = JsonUtility.FromJson<DataAfinidadesUsuario>(temp);
        if (listAfinidadesUsuarioData != null)
        {
            for (int i = 0; i < ContainerAfinidades.transform.childCount; i++)
            {
                // Segment 1 of the name is the code: "bSelectAfinidad-12-4-ez" gives 12.
                int cod = int.Parse(ContainerAfinidades.transform.GetChild(i).name.Split('-')[1]);
                for (int j = 0; j < listAfinidadesUsuarioData.d.Count; j++)
                {
                    if (listAfinidadesUsuarioData.d[j].codAfinidad == cod)
                    {
                        // Shows the marker and renames the button to the selected form while
                        // keeping its index, e.g. "bDesSelectAfinidad-12-4-bai". This is the same
                        // state a click produces.
                        ContainerAfinidades.transform.GetChild(i).GetChild(4).gameObject.SetActive(true);
                        ContainerAfinidades.transform.GetChild(i).name = "bDesSelectAfinidad-" + cod
                            + "-" + ContainerAfinidades.transform.GetChild(i).name.Split('-')[2] + "-bai";
                    }
                }
            }
        }

        yield return null;
    }

    /// <summary>
    /// Same marking as loadAfinidadesByUser for the consultation list. The codes come from
    /// Get_afinidades_consultas_especialistas and are stored as the consultation baseline.
    /// </summary>
    IEnumerator loadAfinidadesConsultasByUser()
    {
        UnityWebRequest wloadAfinidadesUsuario = UnityWebRequest.Get(user.mainPath + "Get_afinidades_consultas_especialistas?codUsuario=" + user.codigo + "&idioma=" + user.idioma + string.Empty);
        yield return wloadAfinidadesUsuario.SendWebRequest();
        string temp = wloadAfinidadesUsuario.downloadHandler.text;
        wloadAfinidadesUsuario.Dispose();
        temp = principal.DecodeEncodedNonAsciiCharacters(temp);
        temp = principal.StripHTML(temp);
        temp = temp.Replace("\r\n", "saltoLinea");
        temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        temp = temp.Replace("\\n", "saltoLinea");
        temp = temp.Replace("\r", string.Empty);
        temp = temp.Replace("\t", "tabulaZioa");
        temp = temp.Replace("\\", string.Empty);
        temp = temp.Replace("]\"", "]"); //Sino deja uno pequeño
        temp = temp.Replace("\"[", "["); //Sino deja uno pequeño

        listAfinidadesConsultasEspecialistaData = JsonUtility.FromJson<DataAfinidadesUsuario>(temp);
        if (listAfinidadesConsultasEspecialistaData != null)
        {
            for (int i = 0; i < ContainerAfinidadesConsultas.transform.childCount; i++)
            {
                int cod = int.Parse(ContainerAfinidadesConsultas.transform.GetChild(i).name.Split('-')[1]);
                for (int j = 0; j < listAfinidadesConsultasEspecialistaData.d.Count; j++)
                {
                    if (listAfinidadesConsultasEspecialistaData.d[j].codAfinidad == cod)
                    {
                        ContainerAfinidadesConsultas.transform.GetChild(i).GetChild(4).gameObject.SetActive(true);
                        ContainerAfinidadesConsultas.transform.GetChild(i).name = "bDesSelectAfinidadConsultas-" + cod
                            + "-" + ContainerAfinidadesConsultas.transform.GetChild(i).name.Split('-')[2] + "-bai";
                    }
                }
            }
        }

        yield return null;
    }

    /// <summary>
    /// Builds the comma-separated codes to insert: buttons marked "bai" whose code is not in the
    /// saved baseline. The last child is handled on its own so the list ends without a comma. When
    /// the last child is not added, the comma left by the loop is cut.
    /// </summary>
    private IEnumerator gehitu()
    {
        string listCods = string.Empty;

        // With nothing saved, every selected button is new. Example: codes 3 bai, 5 ez and 7 bai
        // give "3," from the loop, then "3,7" from the last child.
        if (listAfinidadesUsuarioData.d.Count == 0)
        {
            for (int i = 0; i < ContainerAfinidades.transform.childCount - 1; i++)
            {
                if (ContainerAfinidades.transform.GetChild(i).name.Contains("bai"))
                {
                    listCods = listCods + ContainerAfinidades.transform.GetChild(i).name.Split('-')[1] + ",";
                }
            }
            if (ContainerAfinidades.transform.GetChild(ContainerAfinidades.transform.childCount - 1).name.Contains("bai"))
            {
                listCods = listCods + ContainerAfinidades.transform.GetChild(ContainerAfinidades.transform.childCount - 1).name.Split('-')[1];
            }
            else
            {
                if (listCods.Length > 0)
                {
                    listCods = listCods.Substring(0, listCods.Length - 1);
                }
            }
        }
        else
        {
            // add2 ends true only if the button is selected and its code matches none of the saved
            // codes. A match sets add1, which blocks add2 for the rest of the scan. Example: with
            // baseline {3,5}, a selected 7 gives "7,", while a selected 5 is reset by its match at
            // j=1 and adds nothing.
            for (int i = 0; i < ContainerAfinidades.transform.childCount - 1; i++)
            {
                bool add1 = false;
                bool add2 = false;
                for (int j = 0; j < listAfinidadesUsuarioData.d.Count; j++)
                {
                    if ((ContainerAfinidades.transform.GetChild(i).name.Contains("bai")) && 
                        (int.Parse(ContainerAfinidades.transform.GetChild(i).name.Split('-')[1]) != listAfinidadesUsuarioData.d[j].codAfinidad) && (!add1))
                    {
                        add2 = true;
                    }
                    else if ((ContainerAfinidades.transform.GetChild(i).name.Contains("bai")))
                    {                        
                        add1 = true;
                        add2 = false;
                    }
                }
                if (!add1 && add2)
                {
                    listCods = listCods + ContainerAfinidades.transform.GetChild(i).name.Split('-')[1] + ",";
                }
            }

            // Same test for the last child; its code is appended without a comma.
            bool add3 = false;
            bool add4 = false;
            for (int j = 0; j < listAfinidadesUsuarioData.d.Count; j++)
            {
                if ((ContainerAfinidades.transform.GetChild(ContainerAfinidades.transform.childCount - 1).name.Contains("bai")) &&
                    (int.Parse(ContainerAfinidades.transform.GetChild(ContainerAfinidades.transform.childCount - 1).name.Split('-')[1])
                    != listAfinidadesUsuarioData.d[j].codAfinidad) && (!add3))
                {
                    add4 = true;
                }
                else if ((ContainerAfinidades.transform.GetChild(ContainerAfinidades.transform.childCount - 1).name.Contains("bai")))
                {
                    add3 = true;
                    add4 = false;
                }
            }
            if (!add3 && add4)
            {
                listCods = listCods + ContainerAfinidades.transform.GetChild(ContainerAfinidades.transform.childCount - 1).name.Split('-')[1];
            }
            else
            {
                // Last child not added: the trailing comma from the loop is dropped, so "7,"
                // becomes "7".
                if (listCods.Length > 0)
                {
                    listCods = listCods.Substring(0, listCods.Length - 1);
                }
            }
        }

        // An empty list means nothing to insert, so no request is sent and errorea stays as it
        // was.
        if (listCods != string.Empty)
        {
            UnityWebRequest wsetAfinidadesUsuario = UnityWebRequest.Get(user.mainPath + "insert_afinidades_usuario?codusuario=" + user.codigo + "&codigos=" + listCods + string.Empty);
            yield return wsetAfinidadesUsuario.SendWebRequest();
            string temp = wsetAfinidadesUsuario.downloadHandler.text.Replace("ComIlla", "\"");
            // Any '-' in the reply, or no answer from the service, is read as a failure.
            if (temp.Contains("-") || wsetAfinidadesUsuario.isNetworkError || wsetAfinidadesUsuario.isHttpError)
            {
                errorea = true;
            }
            wsetAfinidadesUsuario.Dispose();
            yield return null;
        }
    }

    /// <summary>
    /// Builds the codes to delete: buttons marked "ez" whose code is in the saved baseline, i.e.
    /// saved entries the user has since unselected. Commas are handled as in gehitu. Example: with
    /// baseline {3,5}, button 3 now ez and last button 5 still bai give "3," and then "3".
    /// </summary>
    private IEnumerator ezabatu()
    {
        string listCods = string.Empty;

        for (int i = 0; i < ContainerAfinidades.transform.childCount - 1; i++)
        {
            bool ezabatu = false;
            // One match in the baseline is enough; later entries cannot change the outcome.
            for (int j = 0; j < listAfinidadesUsuarioData.d.Count; j++)
            {
                if ((ContainerAfinidades.transform.GetChild(i).name.Contains("ez")) &&
                    (int.Parse(ContainerAfinidades.transform.GetChild(i).name.Split('-')[1]) == listAfinidadesUsuarioData.d[j].codAfinidad) && (!ezabatu))
                {
                    ezabatu = true;
                }
            }
            if (ezabatu)
            {
                listCods = listCods + ContainerAfinidades.transform.GetChild(i).name.Split('-')[1] + ",";
            }
        }

        bool ezabatu1 = false;
        for (int j = 0; j < listAfinidadesUsuarioData.d.Count; j++)
        {
            if ((ContainerAfinidades.transform.GetChild(ContainerAfinidades.transform.childCount - 1).name.Contains("ez")) &&
                (int.Parse(ContainerAfinidades.transform.GetChild(ContainerAfinidades.transform.childCount - 1).name.Split('-')[1])
                == listAfinidadesUsuarioData.d[j].codAfinidad) && (!ezabatu1))
            {
                ezabatu1 = true;
            }
        }
        if (ezabatu1)
        {
            listCods = listCods + ContainerAfinidades.transform.GetChild(ContainerAfinidades.transform.childCount - 1).name.Split('-')[1];
        }
        else
        {
            if (listCods.Length > 0)
            {
                listCods = listCods.Substring(0, listCods.Length - 1);
            }
        }

        // Nothing to delete means no request is sent.
        if (listCods != string.Empty)
        {
            UnityWebRequest wsetAfinidadesUsuario = UnityWebRequest.Get(user.mainPath + "delete_afinidades_usuario?codusuario=" + user.codigo + "&codigos=" + listCods + string.Empty);
            yield return wsetAfinidadesUsuario.SendWebRequest();
            string temp = wsetAfinidadesUsuario.downloadHandler.text.Replace("ComIlla", "\"");
            if (temp.Contains("-") || wsetAfinidadesUsuario.isNetworkError || wsetAfinidadesUsuario.isHttpError)
            {
                errorea = true;
            }
            wsetAfinidadesUsuario.Dispose();
            yield return null;
        }
    }

    /// <summary>
    /// Runs the delete step, then the insert step, both diffing against the baseline loaded before
    /// the save. It then shows the error or success text on the popup for 3 seconds. The final
    /// reload fetches the catalog and saved codes again, which refreshes the baseline for the next
    /// save.
    /// </summary>
    IEnumerator guardarAfinidades()
    {
        // Cleared first, because either step may set it and the result must reflect only this
        // save.
        errorea = false;
        // Yielding the started coroutine waits for it to finish, so the popup reflects both
        // requests.
        yield return StartCoroutine(ezabatu());
        yield return StartCoroutine(gehitu());

        if (errorea)
        {
            ErrorGuardar.gameObject.SetActive(true);
            PopUp.SetActive(true);
            yield return new WaitForSeconds(3f);
            ErrorGuardar.gameObject.SetActive(false);
            PopUp.SetActive(false);
        }
        else
        {
            DatosCorrecto.gameObject.SetActive(true);
            PopUp.SetActive(true);
            yield return new WaitForSeconds(3f);
            DatosCorrecto.gameObject.SetActive(false);
            PopUp.SetActive(false);
        }
        StartCoroutine(loadAfinidades());
    }

    /// <summary>
    /// Consultation counterpart of ezabatu. It diffs against
    /// listAfinidadesConsultasEspecialistaData and sends the codes to
    /// delete_afinidades_consultas_especialista.
    /// </summary>
    private IEnumerator ezabatuConsultas()
    {
        string listCods = string.Empty;

        for (int i = 0; i < ContainerAfinidadesConsultas.transform.childCount - 1; i++)
        {
            bool ezabatu = false;
            for (int j = 0; j < listAfinidadesConsultasEspecialistaData.d.Count; j++)
            {
                if ((ContainerAfinidadesConsultas.transform.GetChild(i).name.Contains("ez")) &&
                    (int.Parse(ContainerAfinidadesConsultas.transform.GetChild(i).name.Split('-')[1]) == listAfinidadesConsultasEspecialistaData.d[j].codAfinidad) && (!ezabatu))
                {
                    ezabatu = true;
                }
            }
            if (ezabatu)
            {
                listCods = listCods + ContainerAfinidadesConsultas.transform.GetChild(i).name.Split('-')[1] + ",";
            }
        }

        bool ezabatu1 = false;
        for (int j = 0; j < listAfinidadesConsultasEspecialistaData.d.Count; j++)
        {
            if ((ContainerAfinidadesConsultas.transform.GetChild(ContainerAfinidadesConsultas.transform.childCount - 1).name.Contains("ez")) &&
                (int.Parse(ContainerAfinidadesConsultas.transform.GetChild(ContainerAfinidadesConsultas.transform.childCount - 1).name.Split('-')[1])
                == listAfinidadesConsultasEspecialistaData.d[j].codAfinidad) && (!ezabatu1))
            {
                ezabatu1 = true;
            }
        }
        if (ezabatu1)
        {
            listCods = listCods + ContainerAfinidadesConsultas.transform.GetChild(ContainerAfinidadesConsultas.transform.childCount - 1).name.Split('-')[1];
        }
        else
        {
            if (listCods.Length > 0)
            {
                listCods = listCods.Substring(0, listCods.Length - 1);
            }
        }

        if (listCods != string.Empty)
        {
            UnityWebRequest wsetAfinidadesUsuario = UnityWebRequest.Get(user.mainPath + "delete_afinidades_consultas_especialista?codusuario=" + user.codigo + "&codigos=" + listCods + string.Empty);
            yield return wsetAfinidadesUsuario.SendWebRequest();
            string temp = wsetAfinidadesUsuario.downloadHandler.text.Replace("ComIlla", "\"");
            if (temp.Contains("-") || wsetAfinidadesUsuario.isNetworkError || wsetAfinidadesUsuario.isHttpError)
            {
                errorea = true;
            }
            wsetAfinidadesUsuario.Dispose();
            yield return null;
        }
    }

    /// <summary>
    /// Consultation counterpart of gehitu. It diffs against listAfinidadesConsultasEspecialistaData
    /// and sends the codes to insert_afinidades_consultas_especialista.
    /// </summary>
    private IEnumerator gehituConsultas()
    {
        string listCods = string.Empty;

        if (listAfinidadesConsultasEspecialistaData.d.Count == 0)
        {
            for (int i = 0; i < ContainerAfinidadesConsultas.transform.childCount - 1; i++)
            {
                if (ContainerAfinidadesConsultas.transform.GetChild(i).name.Contains("bai"))
                {
                    listCods = listCods + ContainerAfinidadesConsultas.transform.GetChild(i).name.Split('-')[1] + ",";
                }
            }
            if (ContainerAfinidadesConsultas.transform.GetChild(ContainerAfinidadesConsultas.transform.childCount - 1).name.Contains("bai"))
            {
                listCods = listCods + ContainerAfinidadesConsultas.transform.GetChild(ContainerAfinidadesConsultas.transform.childCount - 1).name.Split('-')[1];
            }
            else
            {
                if (listCods.Length > 0)
                {
                    listCods = listCods.Substring(0, listCods.Length - 1);
                }
            }
        }
        else
        {
            for (int i = 0; i < ContainerAfinidadesConsultas.transform.childCount - 1; i++)
            {
                bool add1 = false;
                bool add2 = false;
                for (int j = 0; j < listAfinidadesConsultasEspecialistaData.d.Count; j++)
                {
                    if ((ContainerAfinidadesConsultas.transform.GetChild(i).name.Contains("bai")) &&
                        (int.Parse(ContainerAfinidadesConsultas.transform.GetChild(i).name.Split('-')[1]) != listAfinidadesConsultasEspecialistaData.d[j].codAfinidad) && (!add1))
                    {
                        add2 = true;
                    }
                    else if ((ContainerAfinidadesConsultas.transform.GetChild(i).name.Contains("bai")))
                    {
                        add1 = true;
                        add2 = false;
                    }
                }
                if (!add1 && add2)
                {
                    listCods = listCods + ContainerAfinidadesConsultas.transform.GetChild(i).name.Split('-')[1] + ",";
                }
            }

            bool add3 = false;
            bool add4 = false;
            for (int j = 0; j < listAfinidadesConsultasEspecialistaData.d.Count; j++)
            {
                if ((ContainerAfinidadesConsultas.transform.GetChild(ContainerAfinidadesConsultas.transform.childCount - 1).name.Contains("bai")) &&
                    (int.Parse(ContainerAfinidadesConsultas.transform.GetChild(ContainerAfinidadesConsultas.transform.childCount - 1).name.Split('-')[1])
                    != listAfinidadesConsultasEspecialistaData.d[j].codAfinidad) && (!add3))
                {
                    add4 = true;
                }
                else if ((ContainerAfinidadesConsultas.transform.GetChild(ContainerAfinidadesConsultas.transform.childCount - 1).name.Contains("bai")))
                {
                    add3 = true;
                    add4 = false;
                }
            }
            if (!add3 && add4)
            {
                listCods = listCods + ContainerAfinidadesConsultas.transform.GetChild(ContainerAfinidadesConsultas.transform.childCount - 1).name.Split('-')[1];
            }
            else
            {
                if (listCods.Length > 0)
                {
                    listCods = listCods.Substring(0, listCods.Length - 1);
                }
            }
        }

        if (listCods != string.Empty)
        {
            UnityWebRequest wsetAfinidadesUsuario = UnityWebRequest.Get(user.mainPath + "insert_afinidades_consultas_especialista?codusuario=" + user.codigo + "&codigos=" + listCods + string.Empty);
            yield return wsetAfinidadesUsuario.SendWebRequest();
            string temp = wsetAfinidadesUsuario.downloadHandler.text.Replace("ComIlla", "\"");
            if (temp.Contains("-") || wsetAfinidadesUsuario.isNetworkError || wsetAfinidadesUsuario.isHttpError)
            {
                errorea = true;
            }
            wsetAfinidadesUsuario.Dispose();
            yield return null;
        }
    }

    /// <summary>
    /// Same sequence as guardarAfinidades for the consultation list. OnClick starts it only when
    /// both specialist flags are true.
    /// </summary>
    IEnumerator guardarAfinidadesConsultas()
    {
        errorea = false;
        yield return StartCoroutine(ezabatuConsultas());
        yield return StartCoroutine(gehituConsultas());

        if (errorea)
        {
            ErrorGuardar.gameObject.SetActive(true);
            PopUp.SetActive(true);
            yield return new WaitForSeconds(3f);
            ErrorGuardar.gameObject.SetActive(false);
            PopUp.SetActive(false);
        }
        else
        {
            DatosCorrecto.gameObject.SetActive(true);
            PopUp.SetActive(true);
            yield return new WaitForSeconds(3f);
            DatosCorrecto.gameObject.SetActive(false);
            PopUp.SetActive(false);
        }
        StartCoroutine(loadAfinidadesConsultas());
    }

    /// <summary>
    /// Acts on whichever object the EventSystem has selected, so it must run from a click. The name
    /// is split on '-': segment 0 picks the action, segment 1 is the code and segment 2 the child
    /// index. Example: "bSelectAfinidad-12-4-ez" shows the marker on child 4 and renames it
    /// "bDesSelectAfinidad-12-4-bai"; a second click reverses both. Any other name falls to default
    /// and does nothing.
    /// </summary>
    public void OnClick()
    {
        string name = EventSystem.current.currentSelectedGameObject.name;
        string[] split = name.Split('-');

        switch (split[0])
        {
            //Afinidades
            case "bSelectAfinidad":
                ContainerAfinidades.transform.GetChild(int.Parse(split[2])).GetChild(4).gameObject.SetActive(true);
                ContainerAfinidades.transform.GetChild(int.Parse(split[2])).name = "bDesSelectAfinidad-" + split[1] + "-" + split[2] + "-bai";
                break;
            case "bDesSelectAfinidad":
                ContainerAfinidades.transform.GetChild(int.Parse(split[2])).GetChild(4).gameObject.SetActive(false);
                ContainerAfinidades.transform.GetChild(int.Parse(split[2])).name = "bSelectAfinidad-" + split[1] + "-" + split[2] + "-ez";
                break;
            // Save buttons are named without dashes, so split[0] is the whole name.
            case "bGuardar":
                StartCoroutine(guardarAfinidades());
                break;
            //Afinidades consultas especialistas
            case "bSelectAfinidadConsultas":
                ContainerAfinidadesConsultas.transform.GetChild(int.Parse(split[2])).GetChild(4).gameObject.SetActive(true);
                ContainerAfinidadesConsultas.transform.GetChild(int.Parse(split[2])).name = "bDesSelectAfinidadConsultas-" + split[1] + "-" + split[2] + "-bai";
                break;
            case "bDesSelectAfinidadConsultas":
                ContainerAfinidadesConsultas.transform.GetChild(int.Parse(split[2])).GetChild(4).gameObject.SetActive(false);
                ContainerAfinidadesConsultas.transform.GetChild(int.Parse(split[2])).name = "bSelectAfinidadConsultas-" + split[1] + "-" + split[2] + "-ez";
                break;
            case "bGuardarConsultas":
                // Both flags from BuscarDatosOnline must be true. Otherwise the conditions message
                // is shown and the list is reloaded.
                if (servicioOnline && aceptaCondiciones)
                {
                    StartCoroutine(guardarAfinidadesConsultas());
                }
                else
                {
                    StartCoroutine(MostrarErrorCondiciones());
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Points the user-affinity list at the specialist panel's copy, at the same child path, and
    /// reloads it there. The consultation container is left as it was.
    /// </summary>
    public void CambiarPanelAEsp()
    {
        PanelConfiguracion = PanelConfiguracionEsp;
        ContainerAfinidades = PanelConfiguracion.transform.GetChild(3).GetChild(0).GetChild(0).GetChild(1).GetChild(2).GetChild(1).gameObject;
        
        StartCoroutine(loadAfinidades());
    }

    /// <summary>
    /// Points the user-affinity list back at the user panel and reloads it there.
    /// </summary>
    public void CambiarPanelAUsu()
    {
        PanelConfiguracion = PanelConfiguracionUsu;
        ContainerAfinidades = PanelConfiguracion.transform.GetChild(3).GetChild(0).GetChild(0).GetChild(1).GetChild(2).GetChild(1).gameObject;
        StartCoroutine(loadAfinidades());
    }

    /// <summary>
    /// Shows the conditions message on the popup for 3 seconds, then reloads the consultation list.
    /// This returns any unsaved selection to the state saved on the server.
    /// </summary>
    public IEnumerator MostrarErrorCondiciones()
    {
        ErrorCondiciones.gameObject.SetActive(true);
        PopUp.SetActive(true);
        yield return new WaitForSeconds(3f);
        ErrorCondiciones.gameObject.SetActive(false);
        PopUp.SetActive(false);

        StartCoroutine(loadAfinidadesConsultas());
    }
}
