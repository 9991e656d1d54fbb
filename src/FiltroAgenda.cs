/*
 * Runs an agenda filter panel. While the panel's fourth child is active, Update starts
 * CargarVentana once; it resets the filters and builds one button per item returned by the server.
 * Every button routes to OnClick, which dispatches on the first dash-separated part of the clicked
 * object's name, so buttons carry their state in their names. A city is chosen in three steps:
 * OnEndEdit starts bilaketa, which fills the dropdown; accepting then runs EginBigarrenBilaketa,
 * which sets herria. bBuscar turns the filters into a query string for a CalendarController and
 * closes the panel, but is ignored while seleccionandoCiudad is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using UnityEngine.EventSystems;

public class FiltroAgenda : MonoBehaviour
{
    /// <summary>
    /// Looked up by object name in Start; CargarVentana looks user up again if it is still null
    /// when the coroutine is started.
    /// </summary>
    UserData user;
    Principal principal;
    public GameObject panelAgenda, nombre, togle, containerAfinidades, PrefabAfinidad, bMiPerfil;
    /// <summary>
    /// Guards Update so CargarVentana starts only once while the panel stays open.
    /// </summary>
    public bool actualizado;
    public Dropdown dropD;
    public GameObject ciudad, PanelBusqueda;

    /// <summary>
    /// Codes of the selected items in click order. Each button renames itself between select and
    /// deselect, so a button adds its code at most once before removing it.
    /// </summary>
    List<int> listCodigos = new List<int>();
    string parametros = string.Empty;

    void Start()
    {
        user = GameObject.Find("User_Control").GetComponent<UserData>();
        principal = GameObject.Find("CargaDatosPrincipal").GetComponent<Principal>();
        actualizado = false;
    }

    void Update()
    {
        // Polled every frame; the fourth child of panelAgenda is the filter panel that
        // bAtrasFiltro and bBuscar hide.
        if (panelAgenda.transform.GetChild(3).gameObject.activeSelf && !actualizado)
        {
            StartCoroutine(CargarVentana());
            // Must come after StartCoroutine: the coroutine's VaciarFiltros sets actualizado to
            // false before its first yield, and this line overrides that.
            actualizado = true;
        }
    }

    public IEnumerator CargarVentana()
    {
        VaciarFiltros();
        seleccionandoCiudad = false;
        if (user == null)
        {
            user = GameObject.Find("User_Control").GetComponent<UserData>();
        }
        UnityWebRequest wloadAfinidades = UnityWebRequest.Get(user.mainPath + "Get_afinidades?idioma=" + user.idioma);
        yield return wloadAfinidades.SendWebRequest();
        string temp = wloadAfinidades.downloadHandler.text;
        // Line breaks become the token "saltoLinea" and tabs become "tabulaZioa". This happens
        // before backslashes are stripped, because otherwise a literal \r\n would collapse to
        // "rn". Removing the quotes around brackets turns "d":"[...]" into "d":[...] so
        // JsonUtility reads an array.
        temp = temp.Replace("\r\n", "saltoLinea");
        temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        temp = temp.Replace("\\n", "saltoLinea");
        temp = temp.Replace("\r", string.Empty);
        temp = temp.Replace("\t", "tabulaZioa");
        temp = temp.Replace("\\", string.Empty);
        temp = temp.Replace("]\"", "]");
        temp = temp.Replace("\"[", "[");
        DataAfinidades listAfinidadesData = JsonUtility.FromJson<DataAfinidades>(temp);
        if (listAfinidadesData != null)
        {
            // Destroy is deferred to the end of the frame, so childCount stays stable while this
            // loop runs forward.
            for (int i = 0; i < containerAfinidades.transform.childCount; i++)
            {
                Destroy(containerAfinidades.transform.GetChild(i).gameObject);
            }
            for (int j = 0; j < listAfinidadesData.d.Count; j++)
            {
                GameObject instAfinidad = Instantiate(PrefabAfinidad, transform.position, Quaternion.identity);
                // The name has the form prefix-code-index, for example "bSelectAfinidad-12-3".
                // OnClick uses the index with GetChild; this matches the child position because
                // the container was emptied and buttons are appended in order.
                instAfinidad.name = "bSelectAfinidad-" + listAfinidadesData.d[j].codigo + "-" + j;
                // The token "ComIlla" becomes a double quote both in the button's own label and in
                // its sixth child's label.
                instAfinidad.GetComponent<Text>().text = listAfinidadesData.d[j].texto.Replace("ComIlla", "\"");
                instAfinidad.transform.GetChild(5).GetComponent<Text>().text = listAfinidadesData.d[j].texto.Replace("ComIlla", "\"");
                instAfinidad.GetComponent<Button>().onClick.AddListener(delegate () { OnClick(); });
                instAfinidad.transform.SetParent(containerAfinidades.transform, false);
                containerAfinidades.SetActive(true);
            }
        }
        // Cleared so that a search made without choosing a new city sends "%20" as ubicacion.
        herria = string.Empty;
        yield return null;
    }

    /// <summary>
    /// The field name d must match the JSON key, because JsonUtility maps by name.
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

    /// <summary>
    /// The clicked button is taken from EventSystem's current selection, not from a listener
    /// argument, so its name alone selects the case.
    /// </summary>
    public void OnClick()
    {
        string[] button_id = EventSystem.current.currentSelectedGameObject.name.Split(new char[] { '-' });
        switch (button_id[0])
        {
            // Returns to the calendar. It shows child 0, hides every child of child 4 and then
            // shows children 1 and 6 again. bMiPerfil is shown unless roleCod is "3", and the
            // filter panel is closed.
            case "bAtrasFiltro":
                panelAgenda.transform.GetChild(0).gameObject.SetActive(true);
                // Vaciar bilkakudeketa
                for (int j = 0; j < panelAgenda.transform.GetChild(4).childCount; j++)
                {
                    panelAgenda.transform.GetChild(4).GetChild(j).gameObject.SetActive(false);
                }
                panelAgenda.transform.GetChild(4).GetChild(1).gameObject.SetActive(true);
                panelAgenda.transform.GetChild(4).GetChild(6).gameObject.SetActive(true);
                if (user.roleCod != "3")
                {
                    bMiPerfil.SetActive(true);
                }
                panelAgenda.transform.GetChild(3).gameObject.SetActive(false);
                break;
            // The two toggle cases swap the object's name, so the next click lands on the other
            // case. The name "bTogleAmigos" goes with sprite togle02, and it is the state that
            // sends amigos=si.
            case "bTogleAmigos":
                togle.transform.GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("togle01");
                togle.name = "bNoTogleAmigos";
                break;
            case "bNoTogleAmigos":
                togle.transform.GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("togle02");
                togle.name = "bTogleAmigos";
                break;
            // Marks the button by activating its fifth child and renames it to the deselect form,
            // keeping the same code and index.
            case "bSelectAfinidad":
                listCodigos.Add(int.Parse(button_id[1]));
                containerAfinidades.transform.GetChild(int.Parse(button_id[2])).GetChild(4).gameObject.SetActive(true);
                containerAfinidades.transform.GetChild(int.Parse(button_id[2])).name = "bDesSelectAfinidad-" + button_id[1] + "-" + button_id[2];
                break;
            case "bDesSelectAfinidad":
                // List.Remove drops the first entry equal to this code.
                listCodigos.Remove(int.Parse(button_id[1]));
                containerAfinidades.transform.GetChild(int.Parse(button_id[2])).GetChild(4).gameObject.SetActive(false);
                containerAfinidades.transform.GetChild(int.Parse(button_id[2])).name = "bSelectAfinidad-" + button_id[1] + "-" + button_id[2];
                break;
            case "bBuscar":
                // Blocked while a city lookup is pending, so a half-chosen city is never sent.
                if (!seleccionandoCiudad)
                {
                    string amigos = "no";
                    if (togle.name == "bTogleAmigos")
                    {
                        amigos = "si";
                    }
                    string selecAfinidades = string.Empty;
                    // No selection sends "%20"; otherwise codes are joined with commas, so [4, 9]
                    // gives "4,9".
                    if (listCodigos.Count == 0)
                    {
                        selecAfinidades = "%20";
                    }
                    else
                    {
                        for (int i = 0; i < listCodigos.Count; i++)
                        {
                            selecAfinidades += listCodigos[i];
                            if (i < listCodigos.Count - 1)
                            {
                                selecAfinidades += ",";
                            }
                        }
                    }
                    string textNombre = nombre.GetComponent<InputField>().text;
                    if (textNombre.Trim().Length > 0)
                    {
                        // Only non-blank names are escaped. Escaping leaves no raw spaces, so the
                        // later space replacement only affects names made of whitespace.
                        textNombre = UnityWebRequest.EscapeURL(textNombre);
                    }
                    string ubicacion = "%20";
                    if (herria.Trim().Length > 0)
                    {
                        // Spaces and newlines in the result of principal.tildeak are
                        // percent-encoded by hand.
                        ubicacion = principal.tildeak(herria).Replace(" ", "%20").Replace("\n", "%0a");
                    }
                    // For example, name "Ana", friends on, codes 4 and 9 and no city give
                    // "nombre=Ana&amigos=si&afinidades=4,9&ubicacion=%20".
                    parametros = "nombre=" + textNombre.Replace(" ", "%20") + "&amigos=" + amigos + "&afinidades=" + selecAfinidades + "&ubicacion=" + ubicacion;
                    panelAgenda.transform.GetChild(0).gameObject.SetActive(true);
                    // The parameters, a cleared actualizado and the filtro flag are set on the
                    // CalendarController nested four levels under child 0, which is activated
                    // first.
                    panelAgenda.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<CalendarController>().parametrosfiltro = parametros;
                    panelAgenda.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<CalendarController>().actualizado = false;
                    panelAgenda.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<CalendarController>().filtro = true;
                    // Vaciar bilkakudeketa
                    for (int j = 0; j < panelAgenda.transform.GetChild(4).childCount; j++)
                    {
                        panelAgenda.transform.GetChild(4).GetChild(j).gameObject.SetActive(false);
                    }
                    panelAgenda.transform.GetChild(4).GetChild(1).gameObject.SetActive(true);
                    panelAgenda.transform.GetChild(4).GetChild(6).gameObject.SetActive(true);
                    if (user.roleCod != "3")
                    {
                        bMiPerfil.SetActive(true);
                    }
                    panelAgenda.transform.GetChild(3).gameObject.SetActive(false);
                }
                break;
            // Closes the city picker without changing herria, so any earlier accepted city is
            // kept.
            case "bCancelarUbicacion":
                ciudad.GetComponent<InputField>().text = string.Empty;
                PanelBusqueda.SetActive(false);
                dropD.ClearOptions();
                seleccionandoCiudad = false;
                break;
            case "bAceptarUbicacion":
                // dropD.value is read before ClearOptions empties the dropdown; the coroutine then
                // indexes the stored predictions, not the dropdown.
                ciudad.GetComponent<InputField>().text = dropD.captionText.text;
                StartCoroutine(EginBigarrenBilaketa(dropD.value));
                dropD.ClearOptions();
                PanelBusqueda.SetActive(false);
                seleccionandoCiudad = false;
                break;
        }
    }

    /// <summary>
    /// Resets the name field and the toggle (friends off), removes all item buttons and clears the
    /// selected codes and parameters.
    /// </summary>
    public void VaciarFiltros()
    {
        nombre.GetComponent<InputField>().text = string.Empty;
        togle.transform.GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("togle01");

        togle.name = "bNoTogleAmigos";

        // DestroyImmediate removes children at once, shifting indices, so the loop runs backwards.
        // The immediate removal lets the new buttons in CargarVentana start at child index 0.
        for (int i = containerAfinidades.transform.childCount - 1; i >= 0; i--)
            DestroyImmediate(containerAfinidades.transform.GetChild(i).gameObject);

        listCodigos = new List<int>();

        parametros = string.Empty;

        actualizado = false;
    }

    // Ciudad
    private DataResultados listResultadosData;
    /// <summary>
    /// Set by OnEndEdit when a lookup starts; cleared on accept, on cancel and when the window
    /// loads.
    /// </summary>
    private bool seleccionandoCiudad;
    private string herria = string.Empty, probintzia = string.Empty, estatua = string.Empty;

    /// <summary>
    /// Mirrors the autocomplete JSON. Only description and place_id are read.
    /// </summary>
    [System.Serializable]
    public class DataResultados
    {
        public List<ItemResultado> predictions;
    }

    [System.Serializable]
    public class ItemResultado
    {
        public string description;
        public string place_id;
        public string types;
    }

    public void OnEndEdit()
    {
        // Blank city text clears herria, so the search sends "%20" for ubicacion.
        if (ciudad.GetComponent<InputField>().text.Trim().Length > 0)
        {
            // The typed text is URL-escaped, reserved characters included.
            string sBilatzailea = UnityWebRequest.EscapeURL(ciudad.GetComponent<InputField>().text);
            seleccionandoCiudad = true; // Por si ha aceptado antes de que acabe la primera busqueda
            StartCoroutine(bilaketa(sBilatzailea));
        }
        else
        {
            herria = string.Empty;
        }
    }

    /// <summary>
    /// Queries Google Places autocomplete for cities in Spanish. The response is decoded and
    /// stripped through principal, then gets the same text normalization as CargarVentana.
    /// listResultadosData is kept for the details step.
    /// </summary>
    public IEnumerator bilaketa(string s)
    {
        string web = "https://maps.googleapis.com/maps/api/place/autocomplete/json?input=" + s + "&types=(cities)&language=es&key=YOUR_GOOGLE_PLACES_API_KEY";
        UnityWebRequest wGet = UnityWebRequest.Get(web);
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
        listResultadosData = JsonUtility.FromJson<DataResultados>(emaitza);
        // Cleared before the null check, so an unparsable response leaves the dropdown empty.
        dropD.ClearOptions();
        if (listResultadosData != null)
        {
            List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
            if (listResultadosData.predictions.Count > 0)
            {
                for (int i = 0; i < listResultadosData.predictions.Count; i++)
                {
                    options.Add(new Dropdown.OptionData(listResultadosData.predictions[i].description.Replace("ComIlla", "\"")));
                }
                dropD.AddOptions(options);
                // The first prediction is preselected, then the picker panel opens with the list
                // expanded.
                dropD.value = 0;
                PanelBusqueda.SetActive(true);
                dropD.Show();
            }
        }
    }

    /// <summary>
    /// i indexes the predictions from the latest autocomplete. The place's details are fetched and
    /// herria is set to the part of its description before the first comma.
    /// </summary>
    IEnumerator EginBigarrenBilaketa(int i)
    {
        if (listResultadosData != null)
        {
            string web = "https://maps.googleapis.com/maps/api/place/details/json?language=es&placeid=" + listResultadosData.predictions[i].place_id + "&key=YOUR_GOOGLE_PLACES_API_KEY";
            UnityWebRequest wGet = UnityWebRequest.Get(web);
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
            herria = listResultadosData.predictions[i].description.Split(',')[0];
            if (emaitza.Contains("formatted_address"))
            {
                // The key prefix, with its exact spacing, is swapped for '$', and the address is
                // the text up to the next quote. "Town, Region, Country" gives probintzia "Region"
                // and estatua "Country", with Substring(1) dropping the leading space. "Town,
                // Country" gives probintzia "Town" and estatua "Country". Any other part count
                // leaves both unchanged.
                emaitza = emaitza.Replace("\"formatted_address\" : \"", "$");
                emaitza = emaitza.Split('$')[1].Split('"')[0];
                if (emaitza.Split(',').Length == 3)
                {
                    probintzia = emaitza.Split(',')[1].Substring(1);
                    estatua = emaitza.Split(',')[2].Substring(1);
                }
                else if (emaitza.Split(',').Length == 2)
                {
                    probintzia = emaitza.Split(',')[0];
                    estatua = emaitza.Split(',')[1].Substring(1);
                }
            }
            else
            {
                // Without an address, estatua comes from the second comma part of the description.
                estatua = listResultadosData.predictions[i].description.Split(',')[1].Substring(1);
            }
        }
    }
}
