/*
 * Drives a user-search filter panel. At start it fetches an age range and a list of interests from
 * the server, sets the age slider from the range and builds one toggle button per interest. Clicks
 * on the filter buttons arrive at OnClick, which reads the clicked object's name and flips both
 * that name and the stored choice, so the button names hold the selection state. Typed place names
 * go to the Google Places autocomplete service and fill a shared dropdown, and only an accepted
 * dropdown entry sets the place values sent to the server. Busqueda turns all choices into a
 * Get_Usuarios query, has the Usuarios component load it, and then resetPanel restores every
 * control.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using CustomUiElements;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using UnityEngine.Events;

public class Filtro : MonoBehaviour
{
    /// <summary>
    /// Found by object name in Start. loadPage and Busqueda read mainPath, idioma and codigo from
    /// it, so Start must run before either of them.
    /// </summary>
    UserData user;
    /// <summary>
    /// Shared helper used for reply text cleanup, for the int returned by lortuUrteak, and for
    /// showing and hiding the loading panel.
    /// </summary>
    Principal principal;
    /// <summary>
    /// Owns the results list. Busqueda empties its ContainerUsuarios, awaits its loadUsuarios and
    /// then stores the query in its kontsulta field.
    /// </summary>
    Usuarios usuarios;

    /// <summary>
    /// Shown and hidden as the whole filter dialog. LateUpdate does its work only while this is
    /// active.
    /// </summary>
    public GameObject PanelFiltro;
    /// <summary>
    /// Its children are looked up by index, with each input at GetChild(1): child 0 holds the name
    /// field, 3 the town, 4 the province and 5 the country field. Reordering these children breaks
    /// every lookup.
    /// </summary>
    public GameObject FiltroP;

    /// <summary>
    /// Must hold only the interest buttons, in build order, because OnClick turns the index in a
    /// button's name into a sibling index in this container.
    /// </summary>
    public GameObject ContainerAfinidades;
    /// <summary>
    /// Needs a Text and a Button on its root, a marker object at child 4 that is toggled on
    /// selection, and a Text at child 5.
    /// </summary>
    public GameObject PrefabAfinidad;

    /// <summary>
    /// Child 0 carries the MinimumSlider and child 1 the MaximumSlider. loadPage and resetPanel
    /// give the parent and both children the same bounds.
    /// </summary>
    public GameObject MaxMinSlider;
    /// <summary>
    /// Busqueda parses this object's own Text as one end of the age range and the Text at
    /// GetChild(0).GetChild(0) as the other end.
    /// </summary>
    public GameObject IndicatorMax;

    /// <summary>
    /// Child order must match the codes OnClick stores: 0, 1 and 2 for bSi, bNo and bTodosEsp. The
    /// same holds for bTodos, bBloqueados and bNoBloqueados, and for bMujer, bHombre and bAmbos.
    /// desaktibatu keeps only the child whose index equals the stored code.
    /// </summary>
    public GameObject botonesEspecialista;
    public GameObject botonesUsuario;
    public GameObject botonesSexo;

    /// <summary>
    /// Root shape for JsonUtility. The cleaned Get_afinidades text must be an object whose d key is
    /// an array of codigo and texto pairs.
    /// </summary>
    [System.Serializable]
    public class DataAfinidades
    {
        public List<ItemAfinidad> d;
    }
    [System.Serializable]
    public class ItemAfinidad
    {
        /// <summary>
        /// Written into the button name and later parsed back into listCodigos, so it round-trips
        /// as an int.
        /// </summary>
        public int codigo;
        /// <summary>
        /// May carry the marker ComIlla, which is swapped for a double quote when the text is
        /// shown.
        /// </summary>
        public string texto;
    }
    [System.Serializable]
    public class DataLocalidades
    {
        public List<ItemLocalidad> d;
    }
    [System.Serializable]
    public class ItemLocalidad
    {
        public string ubicacion;
    }

    /// <summary>
    /// Kept after loadPage so that resetPanel can rebuild the buttons without another request. It
    /// stays null if no list was read.
    /// </summary>
    DataAfinidades listAfinidadesData;

    bool pasada;
    /// <summary>
    /// Pieces of the cleaned Get_Fechas text, split on '-'. resetPanel reuses the first two to
    /// restore the slider, so this field must outlive loadPage.
    /// </summary>
    string[] tempData;

    /// <summary>
    /// Codes of the interest buttons currently selected. OnClick adds a code on select and removes
    /// it on deselect, and the renaming of the button keeps a code from being added twice.
    /// </summary>
    public List<int> listCodigos = new List<int>();

    /// <summary>
    /// In each of these three, -1 means no button in that group is chosen. A value from 0 to 2 is
    /// the index of the chosen child.
    /// </summary>
    private int especialista = -1;
    private int usuario = -1;
    private int sexo = -1;
    /// <summary>
    /// Set only by bAceptarFiltro, never by typing, and emptied by resetPanel. Busqueda sends these
    /// values URL-escaped.
    /// </summary>
    private string herria = string.Empty;
    private string probintzia = string.Empty;
    private string estatua = string.Empty;

    /// <summary>
    /// Matches the Places autocomplete reply. Each prediction has a description, which is shown in
    /// the dropdown, and a types list, whose first entry decides whether the prediction is kept.
    /// </summary>
    public class DataResultados
    {
        public List<ItemResultado> predictions;
    }
    [System.Serializable]
    public class ItemResultado
    {
        public string description;
        public string place_id;
        public List<string> types;
    }

    /// <summary>
    /// After a search, its name ends in -Estatua, -Probintzia or -Herria. This suffix tells the
    /// accept and cancel buttons which field the dropdown belongs to.
    /// </summary>
    public GameObject PanelBusqueda;
    /// <summary>
    /// One dropdown is shared by all three place searches. The search that finishes last replaces
    /// its options.
    /// </summary>
    public Dropdown dropD;
    /// <summary>
    /// Shared by the three place searches; each one overwrites it with its own reply.
    /// </summary>
    DataResultados listResultadosDataProvincias;

    [System.Serializable]
    public class DataTypes
    {
        
    }

    /// <summary>
    /// True while the search panel has been opened by a search and not yet closed by accept or
    /// cancel. While it is true, later searches skip SetActive.
    /// </summary>
    public bool irekita = false;

    // Start is called before the first frame update
    void Start()
    {
        // Each object is found by its exact name. Find returns null for a missing name, and the
        // following GetComponent call then throws. loadPage needs user and principal, so it is
        // started only after both are set.
        user = GameObject.Find("User_Control").GetComponent<UserData>();
        principal = GameObject.Find("CargaDatosPrincipal").GetComponent<Principal>();
        usuarios = GameObject.Find("CargaDatosPrincipal").GetComponent<Usuarios>();
        StartCoroutine(loadPage());
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Runs each frame in which the filter panel is shown and pasada is false. Switching
    /// childForceExpandHeight off and back on changes the value twice, which marks the layout for
    /// rebuild and leaves the setting true.
    /// </summary>
    void LateUpdate()
    {
        if (PanelFiltro.activeSelf && !pasada)
        {
            VerticalLayoutGroup h = FiltroP.GetComponent<VerticalLayoutGroup>();
            h.childForceExpandHeight = false;
            h.childForceExpandHeight = true;
        }
    }

    /// <summary>
    /// Runs two requests in order: first the date range that bounds the age slider, then the
    /// interest list that becomes buttons. The interest container stays hidden until the first
    /// button is in place.
    /// </summary>
    public IEnumerator loadPage()
    {
        ContainerAfinidades.SetActive(false);

        UnityWebRequest wloadFechas = UnityWebRequest.Get(user.mainPath + "Get_Fechas");
        yield return wloadFechas.SendWebRequest();
        string temp = wloadFechas.downloadHandler.text;
        temp = principal.DecodeEncodedNonAsciiCharacters(temp);
        temp = principal.StripHTML(temp);
        // The cleanup runs in a fixed order. Line-break and tab escapes become the markers
        // saltoLinea and tabulaZioa before every backslash is removed; removing backslashes first
        // would leave a bare n or r in the text. Last, the quotes around arrays are dropped, so an
        // array sent as a string becomes a real JSON array.
        temp = temp.Replace("\r\n", "saltoLinea");
        temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        temp = temp.Replace(@"\n", "saltoLinea");
        temp = temp.Replace("\r", "");
        temp = temp.Replace("\t", "tabulaZioa");
        temp = temp.Replace(@"\", "");
        temp = temp.Replace("]\"", "]");
        temp = temp.Replace("\"[", "[");
        // Beyond the shared cleanup, quotes, the {d: wrapper and the closing brace are stripped,
        // and the rest is split on '-'. Only the first two pieces are read.
        tempData = temp.Replace("\"", "").Replace("{d:", "").Replace("}", "").Split('-');

        string dataMin = string.Empty;
        string dataMax = string.Empty;
        // A reply with fewer than two pieces, or any exception from lortuUrteak, is swallowed
        // here. The slider then keeps its existing bounds.
        try
        {
            dataMin = tempData[0];
            dataMax = tempData[1];

            // The int from the first piece becomes the slider's upper bound and the second its
            // lower bound. The clamps keep the range from starting below 16 or ending above 100;
            // for example, values 105 and 12 give a slider from 16 to 100.
            int urMin = principal.lortuUrteak(dataMin);
            int urMax = principal.lortuUrteak(dataMax);
            if (urMax < 16)
            {
                urMax = 16;
            }
            if (urMin > 100)
            {
                urMin = 100;
            }

            // The parent and both child sliders get the same bounds, so neither handle can leave
            // the range. Unlike in resetPanel, the handle values are not set here.
            MaxMinSlider.GetComponent<MinMaxSlider>().MinimumValue = urMax;
            MaxMinSlider.GetComponent<MinMaxSlider>().MaximumValue = urMin;
            MaxMinSlider.transform.GetChild(0).GetComponent<MinimumSlider>().minValue = urMax;
            MaxMinSlider.transform.GetChild(0).GetComponent<MinimumSlider>().maxValue = urMin;
            MaxMinSlider.transform.GetChild(1).GetComponent<MaximumSlider>().minValue = urMax;
            MaxMinSlider.transform.GetChild(1).GetComponent<MaximumSlider>().maxValue = urMin;
        }
        catch
        {
        }

        // Sent only after the date request has finished, with user.idioma as the idioma parameter.
        UnityWebRequest wloadAfinidades = UnityWebRequest.Get(user.mainPath + "Get_afinidades?idioma=" + user.idioma);
        yield return wloadAfinidades.SendWebRequest();

        temp = wloadAfinidades.downloadHandler.text;
        temp = principal.DecodeEncodedNonAsciiCharacters(temp);
        temp = principal.StripHTML(temp);
        temp = temp.Replace("\r\n", "saltoLinea");
        temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        temp = temp.Replace(@"\n", "saltoLinea");
        temp = temp.Replace("\r", "");
        temp = temp.Replace("\t", "tabulaZioa");
        temp = temp.Replace(@"\", "");
        temp = temp.Replace("]\"", "]");
        temp = temp.Replace("\"[", "[");

        // The parsed object is also yielded, which pauses the coroutine for a frame before the
        // buttons are built.
        yield return listAfinidadesData = JsonUtility.FromJson<DataAfinidades>(temp);

        if (listAfinidadesData != null)
        {
            // Destroy takes effect at the end of the frame, so childCount does not shrink during
            // this loop and every old button is removed. Once they are gone, each new button's
            // sibling index equals the i in its name.
            for (int childs = 0; childs < ContainerAfinidades.transform.childCount; childs++)
            {
                Destroy(ContainerAfinidades.transform.GetChild(childs).gameObject);
            }
            for (int i = 0; i < listAfinidadesData.d.Count; i++)
            {
                GameObject instAfinidad = Instantiate(PrefabAfinidad, transform.position, Quaternion.identity);
                // The name has the form bSelectAfinidad-codigo-index. OnClick splits it on '-' to
                // get the code and the sibling index, so a negative codigo would add a '-' and
                // shift those parts.
                instAfinidad.name = "bSelectAfinidad-" + listAfinidadesData.d[i].codigo+"-"+i;
                instAfinidad.GetComponent<Text>().text = listAfinidadesData.d[i].texto.Replace("ComIlla", "\"");
                instAfinidad.transform.GetChild(5).GetComponent<Text>().text = listAfinidadesData.d[i].texto.Replace("ComIlla", "\"");
                // Every button routes to the Filtro on CargaDatosPrincipal. OnClick then
                // identifies the button through the EventSystem's selected object.
                instAfinidad.GetComponent<Button>().onClick.AddListener(() => {
                    GameObject.Find("CargaDatosPrincipal").GetComponent<Filtro>().OnClick();
                });
                instAfinidad.transform.SetParent(ContainerAfinidades.transform, false);
                // One button is added per frame, and the container is shown after the first one is
                // in place.
                yield return null;
                ContainerAfinidades.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Removes the highlight and the Des suffix from every button in the three groups, except the
    /// button whose index equals that group's stored code, so at most one button stays selected per
    /// group. A code of -1 matches no index, so the whole group is cleared. Dropping the last three
    /// characters turns bNoDes back into bNo, so the next click selects it again; this relies on
    /// Des being the suffix.
    /// </summary>
    void desaktibatu()
    {
        for (int i = 0; i < botonesEspecialista.transform.childCount; i++)
        {
            if (i != especialista && i != -1)
            {
                // Alpha 0 makes the button color invisible. Selection uses the same color with
                // alpha 255.
                botonesEspecialista.transform.GetChild(i).GetComponent<Image>().color = new Color32(0, 190, 156, 0);
                if (botonesEspecialista.transform.GetChild(i).name.Contains("Des"))
                {
                    botonesEspecialista.transform.GetChild(i).name = botonesEspecialista.transform.GetChild(i).name.Substring(0, botonesEspecialista.transform.GetChild(i).name.Length - 3);
                }
            }
        }
        for (int i = 0; i < botonesUsuario.transform.childCount; i++)
        {
            if (i != usuario && i != -1)
            {
                botonesUsuario.transform.GetChild(i).GetComponent<Image>().color = new Color32(0, 190, 156, 0);
                if (botonesUsuario.transform.GetChild(i).name.Contains("Des"))
                {
                    botonesUsuario.transform.GetChild(i).name = botonesUsuario.transform.GetChild(i).name.Substring(0, botonesUsuario.transform.GetChild(i).name.Length - 3);
                }
            }
        }
        for (int i = 0; i < botonesSexo.transform.childCount; i++)
        {
            if (i != sexo && i != -1)
            {
                botonesSexo.transform.GetChild(i).GetComponent<Image>().color = new Color32(0, 190, 156, 0);
                if (botonesSexo.transform.GetChild(i).name.Contains("Des"))
                {
                    botonesSexo.transform.GetChild(i).name = botonesSexo.transform.GetChild(i).name.Substring(0, botonesSexo.transform.GetChild(i).name.Length - 3);
                }
            }
        }
    }

    /// <summary>
    /// Builds the Get_Usuarios query from the current controls and choices, replaces the results
    /// list, and then resets and closes the panel. bBuscar shows the loading panel before starting
    /// this coroutine, and the coroutine hides it at the end.
    /// </summary>
    IEnumerator Busqueda()
    {
        DateTime date = new DateTime();
        date = DateTime.Now;

        // Both indicator texts must hold plain integers. Otherwise int.Parse throws and the
        // coroutine stops before any query is sent.
        int urMin = int.Parse(IndicatorMax.transform.GetChild(0).GetChild(0).GetComponent<Text>().text);
        int urMax = int.Parse(IndicatorMax.GetComponent<Text>().text);

        // The higher age gives the earliest birth date. For example, ages 20 to 40 in year Y give
        // births from the day after today's month and day in (Y-41) up to them in (Y-20).
        int urtMax = date.Year - urMin;
        DateTime jaiotzaMin = date.AddYears(-urMax - 1).AddDays(1);

        // Dates are written as year-month-day without zero padding, so month 3 and day 5 end in
        // -3-5.
        string dataMax = urtMax + "-" + date.Month + "-" + date.Day;
        string dataMin = jaiotzaMin.Year + "-" + jaiotzaMin.Month + "-" + jaiotzaMin.Day;

        string izena = FiltroP.transform.GetChild(0).GetChild(1).GetComponent<InputField>().text;

        // Codes are joined with commas in selection order, so 3 and 7 give 3,7. With no interest
        // selected, listCodigos is sent empty.
        string list = "";
        if (listCodigos.Count > 0)
        {
            list = listCodigos[0] + "";
            for (int i = 1; i < listCodigos.Count; i++)
            {
                list += "," + listCodigos[i];
            }
        }

        // especialista 0 sends 2 and especialista 1 sends 1. Any other value, including 2 and -1,
        // leaves -1.
        int espVal = -1;
        if (especialista == 0)
        {
            espVal = 2;
        }
        else if (especialista == 1)
        {
            espVal = 1;
        }
        else if(espVal == 2)
        {
            espVal = -1;
        }
        // usuario 0 and -1 both send -1, usuario 1 sends 1 and usuario 2 sends 0.
        int bloqVal = -1;
        if (usuario == 0)
        {
            bloqVal = -1;
        }
        else if (usuario == 1)
        {
            bloqVal = 1;
        }
        else if (usuario == 2)
        {
            bloqVal = 0;
        }
        // sexo 0 sends 2 and sexo 1 sends 1. sexo 2 and -1 send -1.
        int sexVal = -1;
        if (sexo == 0)
        {
            sexVal = 2;
        }
        else if (sexo == 1)
        {
            sexVal = 1;
        }
        else if (sexo == 1)
        {
            sexVal = -1;
        }

        // The text filters are URL-escaped, so spaces, accents and characters such as "&", "#" or
        // "+" reach the server as typed.
        string kontsulta = "Get_Usuarios?codUsuario=" + user.codigo + "&nombre=" + UnityWebRequest.EscapeURL(izena)
            + "&fechaNacimientoMax=" + dataMax + "&fechaNacimientoMin=" + dataMin + "&pueblo=" + UnityWebRequest.EscapeURL(herria)
            + "&provincia=" + UnityWebRequest.EscapeURL(probintzia) + "&estado=" + UnityWebRequest.EscapeURL(estatua) + "&rolecod=" + espVal + "&bloqueado=" + bloqVal +
            "&sexo=" + sexVal + "&listCodigos=" + list;

        // Old result rows are removed before the new load starts. As with the interest buttons,
        // Destroy is deferred, so the loop sees every child.
        for (int childs = 0; childs < usuarios.ContainerUsuarios.transform.childCount; childs++)
        {
            Destroy(usuarios.ContainerUsuarios.transform.GetChild(childs).gameObject);
        }
        // Waits for the load to finish before storing the query on usuarios and resetting, so the
        // panel closes only after the results are in.
        yield return StartCoroutine(usuarios.loadUsuarios(kontsulta, 0));
        usuarios.kontsulta = kontsulta;
        resetPanel();
        PanelFiltro.SetActive(false);
        principal.PanelCargandoFalse();
    }

    #region Filtros

    /// <summary>
    /// Reads field 4. The text is URL-escaped before the empty check, which still catches an empty
    /// field because escaping empty text gives empty text. Typing alone does not set probintzia;
    /// only an accepted dropdown entry does.
    /// </summary>
    public void OnEndEditProbintzia()
    {
        string s = UnityWebRequest.EscapeURL(FiltroP.transform.GetChild(4).GetChild(1).GetComponent<InputField>().text);
        if (s != string.Empty)
        {
            StartCoroutine(bilaketaProbintzia(s));
        }
    }

    /// <summary>
    /// Reads field 3. As with the province, herria changes only when a dropdown entry is accepted.
    /// </summary>
    public void OnEndEditHerria()
    {
        string s = UnityWebRequest.EscapeURL(FiltroP.transform.GetChild(3).GetChild(1).GetComponent<InputField>().text);
        if (s != string.Empty)
        {
            StartCoroutine(bilaketaHerria(s));
        }
    }

    /// <summary>
    /// Reads field 5. estatua changes only when a dropdown entry is accepted.
    /// </summary>
    public void OnEndEditEstatua()
    {
        string s = UnityWebRequest.EscapeURL(FiltroP.transform.GetChild(5).GetChild(1).GetComponent<InputField>().text);
        if (s != string.Empty)
        {
            StartCoroutine(bilaketaEstatua(s));
        }
    }

    /// <summary>
    /// Queries the autocomplete service and keeps only predictions whose first type contains
    /// country. They are listed in the shared dropdown in reply order.
    /// </summary>
    IEnumerator bilaketaEstatua(string s)
    {
        // s arrives already escaped, so it is appended as is. language=es asks for descriptions in
        // Spanish.
        string web = "https://maps.googleapis.com/maps/api/place/autocomplete/json?input=" + s + "&language=es&key=YOUR_GOOGLE_API_KEY";
        UnityWebRequest wGet = UnityWebRequest.Get(web);
        yield return  wGet.SendWebRequest();
        string emaitza = wGet.downloadHandler.text;

        // Same cleanup as for the server replies, so a description containing ComIlla shows a
        // double quote.
        emaitza = principal.DecodeEncodedNonAsciiCharacters(emaitza);
        emaitza = principal.StripHTML(emaitza);
        emaitza = emaitza.Replace("\r\n", "saltoLinea");
        emaitza = emaitza.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        emaitza = emaitza.Replace("\r", "");
        emaitza = emaitza.Replace("\t", "tabulaZioa");
        emaitza = emaitza.Replace(@"\", "");
        emaitza = emaitza.Replace("]\"", "]");
        emaitza = emaitza.Replace("\"[", "[");

        listResultadosDataProvincias = JsonUtility.FromJson<DataResultados>(emaitza);

        dropD.ClearOptions();
        List<Dropdown.OptionData> opcs = new List<Dropdown.OptionData>();
        int kont = 0;
        if (listResultadosDataProvincias != null)
        {
            if (listResultadosDataProvincias.predictions.Count > 0)
            {
                for (int i = 0; i < listResultadosDataProvincias.predictions.Count; i++)
                {
                    // Every prediction must have a types entry at index 0. The check is a
                    // substring match on that first type only.
                    if (listResultadosDataProvincias.predictions[i].types[0].Contains("country"))
                    {
                        kont++;
                        opcs.Add(new Dropdown.OptionData(listResultadosDataProvincias.predictions[i].description.Replace("ComIlla", "\"")));
                    }
                }
                // Setting value to 0 preselects the first option. The name suffix and Show are
                // applied whenever predictions came back, even when none of them matched.
                dropD.AddOptions(opcs);
                dropD.value = 0;

                // The panel is activated once per open cycle, and bCancelarFiltro and
                // bAceptarFiltro clear irekita again. Here & evaluates both bools and gives the
                // same result as &&.
                if (kont > 0 & !irekita)
                {
                    PanelBusqueda.SetActive(true);
                    irekita = true;
                }
                PanelBusqueda.name = "PanelBusqueda-Estatua";
                dropD.Show();
            }
        }
    }

    /// <summary>
    /// Same flow as bilaketaEstatua, but it keeps predictions whose first type contains locality
    /// and marks the panel with -Herria.
    /// </summary>
    IEnumerator bilaketaHerria(string s)
    {
        string web = "https://maps.googleapis.com/maps/api/place/autocomplete/json?input=" + s + "&language=es&key=YOUR_GOOGLE_API_KEY";
        UnityWebRequest wGet = UnityWebRequest.Get(web);
        yield return wGet.SendWebRequest();
        string emaitza = wGet.downloadHandler.text;

        emaitza = principal.DecodeEncodedNonAsciiCharacters(emaitza);
        emaitza = principal.StripHTML(emaitza);
        emaitza = emaitza.Replace("\r\n", "saltoLinea");
        emaitza = emaitza.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        emaitza = emaitza.Replace("\r", "");
        emaitza = emaitza.Replace("\t", "tabulaZioa");
        emaitza = emaitza.Replace(@"\", "");
        emaitza = emaitza.Replace("]\"", "]");
        emaitza = emaitza.Replace("\"[", "[");
        listResultadosDataProvincias = JsonUtility.FromJson<DataResultados>(emaitza);

        dropD.ClearOptions();
        List<Dropdown.OptionData> opcs = new List<Dropdown.OptionData>();
        int kont = 0;
        if (listResultadosDataProvincias != null)
        {
            if (listResultadosDataProvincias.predictions.Count > 0)
            {
                for (int i = 0; i < listResultadosDataProvincias.predictions.Count; i++)
                {
                    if (listResultadosDataProvincias.predictions[i].types[0].Contains("locality"))
                    {
                        kont++;
                        opcs.Add(new Dropdown.OptionData(listResultadosDataProvincias.predictions[i].description.Replace("ComIlla", "\"")));
                    }
                }
                dropD.AddOptions(opcs);
                dropD.value = 0;

                if (kont > 0 & !irekita)
                {
                    PanelBusqueda.SetActive(true);
                    irekita = true;
                }
                PanelBusqueda.name = "PanelBusqueda-Herria";
                dropD.Show();
            }
        }
    }

    /// <summary>
    /// Same flow, but it keeps predictions whose first type contains administrative_area_level_1, 2
    /// or 3 and marks the panel with -Probintzia.
    /// </summary>
    IEnumerator bilaketaProbintzia(string s)
    {
        string web = "https://maps.googleapis.com/maps/api/place/autocomplete/json?input=" + s + "&language=es&key=YOUR_GOOGLE_API_KEY";
        UnityWebRequest wGet = UnityWebRequest.Get(web);
        yield return wGet.SendWebRequest();
        string emaitza = wGet.downloadHandler.text;

        emaitza = principal.DecodeEncodedNonAsciiCharacters(emaitza);
        emaitza = principal.StripHTML(emaitza);
        emaitza = emaitza.Replace("\r\n", "saltoLinea");
        emaitza = emaitza.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        emaitza = emaitza.Replace("\r", "");
        emaitza = emaitza.Replace("\t", "tabulaZioa");
        emaitza = emaitza.Replace(@"\", "");
        emaitza = emaitza.Replace("]\"", "]");
        emaitza = emaitza.Replace("\"[", "[");

        int kont = 0;

        listResultadosDataProvincias = JsonUtility.FromJson<DataResultados>(emaitza);

        dropD.ClearOptions();
        List<Dropdown.OptionData> opcs = new List<Dropdown.OptionData>();
        if (listResultadosDataProvincias != null)
        {
            if (listResultadosDataProvincias.predictions.Count > 0)
            {
                for (int i = 0; i < listResultadosDataProvincias.predictions.Count; i++)
                {
                    if (listResultadosDataProvincias.predictions[i].types[0].Contains("administrative_area_level_2") || listResultadosDataProvincias.predictions[i].types[0].Contains("administrative_area_level_1") || listResultadosDataProvincias.predictions[i].types[0].Contains("administrative_area_level_3"))
                    {
                        kont++;
                        opcs.Add(new Dropdown.OptionData(listResultadosDataProvincias.predictions[i].description.Replace("ComIlla", "\"")));
                    }
                }
                dropD.AddOptions(opcs);
                dropD.value = 0;

                if (kont > 0 & !irekita)
                {
                    PanelBusqueda.SetActive(true);
                    irekita = true;
                }
                PanelBusqueda.name = "PanelBusqueda-Probintzia";
                dropD.Show();
            }
        }
    }

    /// <summary>
    /// Returns the panel to its starting state after a search or bAtras. It clears the place values
    /// and the name field, restores the slider, rebuilds the interest buttons unselected and clears
    /// all three button groups. The three place input fields keep the text they show.
    /// </summary>
    void resetPanel()
    {
        herria = string.Empty;
        probintzia = string.Empty;
        estatua = string.Empty;

        FiltroP.transform.GetChild(0).GetChild(1).GetComponent<InputField>().text = string.Empty;

        // Repeats loadPage's bounds from tempData but also sets each handle's value, which moves
        // the handles to the ends of the range. A null or short tempData is swallowed by the
        // catch.
        try
        {
            string dataMin = tempData[0];
            string dataMax = tempData[1];
            int urMin = principal.lortuUrteak(dataMin);
            int urMax = principal.lortuUrteak(dataMax);
            if (urMax < 16)
            {
                urMax = 16;
            }
            if (urMin > 100)
            {
                urMin = 100;
            }
            MaxMinSlider.GetComponent<MinMaxSlider>().MinimumValue = urMax;
            MaxMinSlider.GetComponent<MinMaxSlider>().MaximumValue = urMin;
            MaxMinSlider.transform.GetChild(0).GetComponent<MinimumSlider>().minValue = urMax;
            MaxMinSlider.transform.GetChild(0).GetComponent<MinimumSlider>().value = urMax;
            MaxMinSlider.transform.GetChild(0).GetComponent<MinimumSlider>().maxValue = urMin;
            MaxMinSlider.transform.GetChild(1).GetComponent<MaximumSlider>().value = urMin;
            MaxMinSlider.transform.GetChild(1).GetComponent<MaximumSlider>().minValue = urMax;
            MaxMinSlider.transform.GetChild(1).GetComponent<MaximumSlider>().maxValue = urMin;
        }
        catch
        {
        }

        // Destroy is deferred here too, so the rebuilt buttons line up with the indices in their
        // names only after this frame ends.
        for (int childs = 0; childs < ContainerAfinidades.transform.childCount; childs++)
        {
            Destroy(ContainerAfinidades.transform.GetChild(childs).gameObject);
        }

        // Chosen interest codes are dropped because the buttons are rebuilt unselected. Without a
        // read interest list, as in loadPage, no buttons are built.
        listCodigos = new List<int>();
        if (listAfinidadesData != null)
        {
            for (int i = 0; i < listAfinidadesData.d.Count; i++)
            {
                GameObject instAfinidad = Instantiate(PrefabAfinidad, transform.position, Quaternion.identity);
                instAfinidad.name = "bSelectAfinidad-" + listAfinidadesData.d[i].codigo + "-" + i;
                instAfinidad.GetComponent<Text>().text = listAfinidadesData.d[i].texto.Replace("ComIlla", "\"");
                instAfinidad.transform.GetChild(5).GetComponent<Text>().text = listAfinidadesData.d[i].texto.Replace("ComIlla", "\"");
                instAfinidad.GetComponent<Button>().onClick.AddListener(() => {
                    GameObject.Find("CargaDatosPrincipal").GetComponent<Filtro>().OnClick();
                });
                instAfinidad.transform.SetParent(ContainerAfinidades.transform, false);
            }
        }
        // With every code back at -1, desaktibatu finds no index to keep, so every group button
        // loses its highlight and its Des suffix.
        especialista = -1;
        usuario = -1;
        sexo = -1;
        desaktibatu();
    }

    #endregion
    #region Botonak

    /// <summary>
    /// Single handler for every filter button: the selected object's name chooses the action.
    /// Select cases rename the button with a Des suffix, so the next click on it takes the matching
    /// deselect case. Choosing in a group stores the code and calls desaktibatu to clear the
    /// group's other buttons, while deselecting clears only this button.
    /// </summary>
    public void OnClick()
    {
        // Relies on the clicked button being the EventSystem's selected object when this handler
        // runs.
        string izena = EventSystem.current.currentSelectedGameObject.name;
        string[] temp = izena.Split('-');

        switch (temp[0])
        {
            // temp[1] is the interest code and temp[2] is the sibling index. Child 4 of the button
            // is its selection marker.
            case "bSelectAfinidad":
                listCodigos.Add(int.Parse(temp[1]));
                ContainerAfinidades.transform.GetChild(int.Parse(temp[2])).GetChild(4).gameObject.SetActive(true);
                ContainerAfinidades.transform.GetChild(int.Parse(temp[2])).name = "bDesSelectAfinidad" + "-" + temp[1] + "-" + temp[2];
                break;
            case "bDesSelectAfinidad":
                listCodigos.Remove(int.Parse(temp[1]));
                ContainerAfinidades.transform.GetChild(int.Parse(temp[2])).GetChild(4).gameObject.SetActive(false);
                ContainerAfinidades.transform.GetChild(int.Parse(temp[2])).name = "bSelectAfinidad" + "-" + temp[1] + "-" + temp[2];
                break;
            case "bSi":
                especialista = 0;
                EventSystem.current.currentSelectedGameObject.GetComponent<Image>().color = new Color32(0, 190, 156, 255);
                EventSystem.current.currentSelectedGameObject.name = "bSiDes";
                desaktibatu();
                break;
            case "bSiDes":
                especialista = -1;
                EventSystem.current.currentSelectedGameObject.GetComponent<Image>().color = new Color32(0, 190, 156, 0);
                EventSystem.current.currentSelectedGameObject.name = "bSi";
                break;
            case "bNo":
                especialista = 1;
                EventSystem.current.currentSelectedGameObject.GetComponent<Image>().color = new Color32(0, 190, 156, 255);
                EventSystem.current.currentSelectedGameObject.name = "bNoDes";
                desaktibatu();
                break;
            case "bNoDes":
                especialista = -1;
                EventSystem.current.currentSelectedGameObject.GetComponent<Image>().color = new Color32(0, 190, 156, 0);
                EventSystem.current.currentSelectedGameObject.name = "bNo";
                break;
            case "bTodosEsp":
                especialista = 2;
                EventSystem.current.currentSelectedGameObject.GetComponent<Image>().color = new Color32(0, 190, 156, 255);
                EventSystem.current.currentSelectedGameObject.name = "bTodosEspDes";
                desaktibatu();
                break;
            case "bTodosEspDes":
                especialista = -1;
                EventSystem.current.currentSelectedGameObject.GetComponent<Image>().color = new Color32(0, 190, 156, 0);
                EventSystem.current.currentSelectedGameObject.name = "bTodosEsp";
                break;
            case "bTodos":
                usuario = 0;
                EventSystem.current.currentSelectedGameObject.GetComponent<Image>().color = new Color32(0, 190, 156, 255);
                EventSystem.current.currentSelectedGameObject.name = "bTodosDes";
                desaktibatu();
                break;
            case "bTodosDes":
                usuario = -1;
                EventSystem.current.currentSelectedGameObject.GetComponent<Image>().color = new Color32(0, 190, 156, 0);
                EventSystem.current.currentSelectedGameObject.name = "bTodos";
                break;
            case "bBloqueados":
                usuario = 1;
                EventSystem.current.currentSelectedGameObject.GetComponent<Image>().color = new Color32(0, 190, 156, 255);
                EventSystem.current.currentSelectedGameObject.name = "bBloqueadosDes";
                desaktibatu();
                break;
            case "bBloqueadosDes":
                usuario = -1;
                EventSystem.current.currentSelectedGameObject.GetComponent<Image>().color = new Color32(0, 190, 156, 0);
                EventSystem.current.currentSelectedGameObject.name = "bBloqueados";
                break;
            case "bNoBloqueados":
                usuario = 2;
                EventSystem.current.currentSelectedGameObject.GetComponent<Image>().color = new Color32(0, 190, 156, 255);
                EventSystem.current.currentSelectedGameObject.name = "bNoBloqueadosDes";
                desaktibatu();
                break;
            case "bNoBloqueadosDes":
                usuario = -1;
                EventSystem.current.currentSelectedGameObject.GetComponent<Image>().color = new Color32(0, 190, 156, 0);
                EventSystem.current.currentSelectedGameObject.name = "bNoBloqueados";
                break;
            case "bMujer":
                sexo = 0;
                EventSystem.current.currentSelectedGameObject.GetComponent<Image>().color = new Color32(0, 190, 156, 255);
                EventSystem.current.currentSelectedGameObject.name = "bMujerDes";
                desaktibatu();
                break;
            case "bMujerDes":
                sexo = -1;
                EventSystem.current.currentSelectedGameObject.GetComponent<Image>().color = new Color32(0, 190, 156, 0);
                EventSystem.current.currentSelectedGameObject.name = "bMujer";
                break;
            case "bHombre":
                sexo = 1;
                EventSystem.current.currentSelectedGameObject.GetComponent<Image>().color = new Color32(0, 190, 156, 255);
                EventSystem.current.currentSelectedGameObject.name = "bHombreDes";
                desaktibatu();
                break;
            case "bHombreDes":
                sexo = -1;
                EventSystem.current.currentSelectedGameObject.GetComponent<Image>().color = new Color32(0, 190, 156, 0);
                EventSystem.current.currentSelectedGameObject.name = "bHombre";
                break;
            case "bAmbos":
                sexo = 2;
                EventSystem.current.currentSelectedGameObject.GetComponent<Image>().color = new Color32(0, 190, 156, 255);
                EventSystem.current.currentSelectedGameObject.name = "bAmbosDes";
                desaktibatu();
                break;
            case "bAmbosDes":
                sexo = -1;
                EventSystem.current.currentSelectedGameObject.GetComponent<Image>().color = new Color32(0, 190, 156, 0);
                EventSystem.current.currentSelectedGameObject.name = "bAmbos";
                break;
            // Closes without searching; resetPanel discards every choice.
            case "bAtras":
                resetPanel();
                PanelFiltro.SetActive(false);
                break;
            // The loading panel is shown here and hidden at the end of Busqueda.
            case "bBuscar":
                principal.PanelCargandoTrue();
                StartCoroutine(Busqueda());
                break;
            // The suffix after '-' in PanelBusqueda's name chooses the field to clear: Estatua
            // clears 5, Probintzia 4, Herria 3, and anything else 5. The name must contain '-',
            // which holds once any place search has run.
            case "bCancelarFiltro":
                irekita = false;
                string[] tempA = PanelBusqueda.name.Split('-');
                int c;
                switch (tempA[1])
                {
                    case "Estatua":
                        c = 5;
                        break;
                    case "Probintzia":
                        c = 4;
                        break;
                    case "Herria":
                        c = 3;
                        break;
                    default:
                        c = 5;
                        break;
                }
                FiltroP.transform.GetChild(c).GetChild(1).GetComponent<InputField>().text = "";
                PanelBusqueda.SetActive(false);
                dropD.ClearOptions();
                break;
            // Keeps only the text before the first comma of the chosen option, so Madrid, Spain
            // gives Madrid. That text goes both into the matching filter value and into the field.
            // For an unknown suffix, only field 5's text changes.
            case "bAceptarFiltro":
                irekita = false;
                string[] tempB = PanelBusqueda.name.Split('-');
                int d;
                switch (tempB[1])
                {
                    case "Estatua":
                        d = 5;
                        estatua = dropD.captionText.text.Split(',')[0];
                        break;
                    case "Probintzia":
                        probintzia = dropD.captionText.text.Split(',')[0];
                        d = 4;
                        break;
                    case "Herria":
                        herria = dropD.captionText.text.Split(',')[0];
                        d = 3;
                        break;
                    default:
                        d = 5;
                        break;
                }
                FiltroP.transform.GetChild(d).GetChild(1).GetComponent<InputField>().text = dropD.captionText.text.Split(',')[0];
                dropD.ClearOptions();
                PanelBusqueda.SetActive(false);
                break;
            default:
                break;
        }
    }

    #endregion
    #region Datuak

    #endregion
}
