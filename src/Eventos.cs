/*
 * Runs the screen for creating, editing and deleting one agenda event. It builds a 42-cell month
 * grid and fills the form from server endpoints under user.mainPath. Through the form the user
 * picks a date, start and end times, affinities, and a city found through a places search. The
 * result is sent back as an insert, update or delete request. Update watches child 1 of
 * panelAgenda: a plain name means create mode, and a name ending in "-<codEvento>" means edit
 * mode, which starts the other CreateCalendarCE overload. listCodigos, herria, fechaSeleccionada
 * and the two time strings are shared between the pickers and the save coroutines. The actualizado
 * flag limits the rebuild to once per opening. Start must run first, because it finds user and
 * principal and creates the grid cells that every later method indexes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class Eventos : MonoBehaviour
{
    /// <summary>
    /// Found by scene name in Start. It supplies mainPath, idioma, codigo and roleCod for every
    /// request and every language choice.
    /// </summary>
    private UserData user;
    /// <summary>
    /// Supplies the text helpers used on every response (DecodeEncodedNonAsciiCharacters,
    /// StripHTML) and on outgoing values (tildeak, cambiarFechaIdioma).
    /// </summary>
    private Principal principal;

    /// <summary>
    /// The day highlighted in the grid starts as today. Month navigation moves it to today or to
    /// day 1 of the new month, and a cell click sets it to the clicked day.
    /// </summary>
    private int selectedmonth = DateTime.Now.Date.Month;
    private int selectedday = DateTime.Now.Date.Day;
    private int selectedyear = DateTime.Now.Date.Year;

    //Calendario agenda eventos
    private const int _totalDateNum = 42;
    /// <summary>
    /// Holds 6 rows by 7 Monday-first columns. Index 0 is the scene's own _itemCE and the rest are
    /// clones made in Start. In every cell, child 0 is the selection marker and child 1 is the
    /// day-number Text.
    /// </summary>
    public List<GameObject> _dateItemsCE = new List<GameObject>();

    public GameObject ContainerAfinidades;
    public GameObject calendarioRes;

    public GameObject panelAgenda;
    public GameObject buttonMiPerfil;

    //CALENDARIO EVENTOS
    public GameObject _calendarPanelCE;
    public Text _yearNumTextCE;
    public Text _monthNumTextCE;
    public GameObject _itemCE;
    public Text calTextCE;
    public Text calText2CE;
    /// <summary>
    /// Only the year and month of this value decide which month the grid lays out and which title
    /// it shows.
    /// </summary>
    private DateTime _dateTimeCE;
    public Transform initialPositionCE;

    public Text fechaCalendario;
    /// <summary>
    /// The event date sent as dd/MM/yyyy by InsertarEvento and ActualizarEvento. It is set by a
    /// cell click or by loading an existing event.
    /// </summary>
    private DateTime fechaSeleccionada;

    private listaEventos listaEvent;

    public Text inputDesde;
    public Text inputHasta;

    public GameObject titulo;
    public GameObject descripcion;
    public GameObject panelMensaje;

    /// <summary>
    /// When false, the next Update in which the create/edit panel is active rebuilds the form and
    /// then sets it true. The reset paths set it back to false.
    /// </summary>
    public Boolean actualizado;

    public GameObject PrefabAfinidad;
    public Dropdown dropD;

    public GameObject ciudad;
    public GameObject PanelBusqueda;
    /// <summary>
    /// The last autocomplete response. EginBigarrenBilaketa indexes its predictions by the dropdown
    /// position, so it must come from the same search that filled the dropdown.
    /// </summary>
    private DataResultados listResultadosData;
    /// <summary>
    /// This value is sent as the event's ubicacion. It is the city part of the chosen prediction,
    /// or the stored location when an event is loaded.
    /// </summary>
    private string herria;
    private string probintzia;
    private string estatua;

    /// <summary>
    /// Codes of the affinities currently marked on the form, kept in step with the button names
    /// bSelectAfinidad and bDesSelectAfinidad. They are sent comma-joined when the event is saved.
    /// </summary>
    List<int> listCodigos = new List<int>();
    /// <summary>
    /// Only TimeOfDay is compared in the bGuardar check. Both start as default DateTime values
    /// (00:00), so the check passes until a picker changes one of them.
    /// </summary>
    private DateTime horaFinSeleccionada;
    private DateTime horaInicioSeleccionada;

    public GameObject botonBorrar;
    public GameObject PopUpTxikia;
    public GameObject BotoiakBorrarEvento;
    public Text BorrarEventoTXT;

    // Start is called before the first frame update
    void Start()
    {
        // If either scene object is missing, the exception is swallowed and the field stays null,
        // so the first later member access on it throws.
        try
        {
            user = GameObject.Find("User_Control").GetComponent<UserData>();
            principal = GameObject.Find("CargaDatosPrincipal").GetComponent<Principal>();
        }
        catch
        {
            
        }

        string dia = string.Empty;
        string mes = string.Empty;

        // Day and month are zero-padded so calTextCE reads year-MM-dd; for example month 3, day 5
        // gives "-03-05" after the year.
        if (DateTime.Now.Date.Day.ToString().Length == 1)
        {
            dia = "0" + DateTime.Now.Date.Day.ToString();
        }
        else
        {
            dia = DateTime.Now.Date.Day.ToString();
        }
        if (DateTime.Now.Date.Month.ToString().Length == 1)
        {
            mes = "0" + DateTime.Now.Date.Month.ToString();
        }
        else
        {
            mes = DateTime.Now.Date.Month.ToString();
        }

        // CreateCalendarCE(bool) splits this text on '-' and reads the year at index 0 and the
        // month at index 1 to build its query range.
        calTextCE.text = DateTime.Now.Date.Year + "-" + mes + "-" + dia;
        fechaCalendario.text = string.Empty;

        // Cell names follow "ItemCE-<index>". OnDateItemClick reads index 1 of the split name to
        // find which cell to mark.
        _itemCE.name = "ItemCE-0";
        var itemPosCE = _itemCE.transform.localPosition;
        _dateItemsCE.Clear();
        _dateItemsCE.Add(_itemCE);
        // Clones are placed by column a % 7 and row a / 7. For example, a = 9 gives column 2, row
        // 1: x = (62 + x0) * 3.3 and y = (y0 - 25) * 3, where x0 and y0 come from the template's
        // local position.
        for (int a = 1; a < _totalDateNum; a++)
        {
            var itemCE = Instantiate(_itemCE);
            itemCE.name = "ItemCE-" + a;
            // Scale, rotation and position are set in local space after parenting, so the parent's
            // transform does not distort the clone.
            itemCE.transform.SetParent(_itemCE.transform.parent);
            itemCE.transform.localScale = Vector3.one * 1.7f;
            itemCE.transform.localRotation = Quaternion.identity;
            itemCE.transform.localPosition = new Vector3((a % 7 * 31 + itemPosCE.x) * 3.3f, (itemPosCE.y - a / 7 * 25) * 3f, itemPosCE.z * 2f);
            _dateItemsCE.Add(itemCE);
        }
        _dateTimeCE = DateTime.Now;

        // Starting false lets the first Update with the create/edit panel visible run the setup.
        actualizado = false;
    }

    // Update is called once per frame
    void Update()
    {
        // Runs only on the frame where panelAgenda child 1 is active and the form has not been
        // built for this opening.
        if (panelAgenda.transform.GetChild(1).gameObject.activeSelf && !actualizado)
        {
            // Create mode: the panel name has no "-" suffix. Only children 0 and 2 of
            // panelAgenda's child 4 stay active, and the delete button is hidden with its code
            // suffix removed.
            if (panelAgenda.transform.GetChild(1).name.Split('-').Length == 1)
            {
                StartCoroutine(CreateCalendarCE(false));
                buttonMiPerfil.SetActive(false);
                for (int p = 0; p < panelAgenda.transform.GetChild(4).childCount; p++)
                {
                    panelAgenda.transform.GetChild(4).GetChild(p).gameObject.SetActive(false);
                }
                panelAgenda.transform.GetChild(4).GetChild(0).gameObject.SetActive(true);
                panelAgenda.transform.GetChild(4).GetChild(2).gameObject.SetActive(true);
                botonBorrar.transform.GetChild(0).GetChild(0).name = botonBorrar.transform.GetChild(0).GetChild(0).name.Split('-')[0];
                botonBorrar.SetActive(false);
            }
            else
            {
                // Edit mode: index 1 of the panel name is the event code. It is passed to the
                // loading overload and appended to the delete button's inner name, where OnClick's
                // bBorrarEvento case reads it back.
                StartCoroutine(CreateCalendarCE(panelAgenda.transform.GetChild(1).name.Split('-')[1]));
                buttonMiPerfil.SetActive(false);
                for (int p = 0; p < panelAgenda.transform.GetChild(4).childCount; p++)
                {
                    panelAgenda.transform.GetChild(4).GetChild(p).gameObject.SetActive(false);
                }
                panelAgenda.transform.GetChild(4).GetChild(2).gameObject.SetActive(true);
                panelAgenda.transform.GetChild(4).GetChild(5).gameObject.SetActive(true);
                botonBorrar.transform.GetChild(0).GetChild(0).name = botonBorrar.transform.GetChild(0).GetChild(0).name.Split('-')[0] + "-" + panelAgenda.transform.GetChild(1).name.Split('-')[1];
                botonBorrar.SetActive(true);

                // The new list is assigned after the coroutine has run up to its first web
                // request. The coroutine assigns listCodigos again once both affinity responses
                // are in.
                listCodigos = new List<int>();
            }
            _calendarPanelCE.SetActive(true);
            calendarioRes.gameObject.SetActive(false);
            // Set last so that this block runs once per opening of the panel.
            actualizado = true;
        }
    }

    /// <summary>
    /// Lays out the grid for the month in calTextCE and shows the affinity list. If cambiomesanyo
    /// is false (a new event), it clears the form and adds affinity buttons. If it is true (month
    /// or year navigation), it keeps the form and the existing buttons.
    /// </summary>
    public IEnumerator CreateCalendarCE(Boolean cambiomesanyo)
    {
        string[] FechaCE = calTextCE.text.Split('-');
        // Builds the request range from the first to the last day of the month; for example, year
        // part Y and month 2 in a leap year give "Y-2-01" to "Y-2-29". The month text is passed
        // through unpadded when calTextCE came from navigation.
        string fechafinCE = FechaCE[0] + "-" + FechaCE[1] + "-" + DateTime.DaysInMonth(int.Parse(FechaCE[0]), int.Parse(FechaCE[1]));
        string fechainiCE = FechaCE[0] + "-" + FechaCE[1] + "-01";

        // After Replace(" ", "0"), the request always sends codUsuario=0.
        string codespecialista = " ";

        if (cambiomesanyo == false)
        {
            titulo.GetComponent<InputField>().text = string.Empty;
            descripcion.GetComponent<InputField>().text = string.Empty;
            fechaCalendario.text = string.Empty;
            // These setters also write "00:00" into the visible inputs, because an empty value is
            // normalised.
            SelectedTimeString1 = string.Empty;
            SelectedTimeString2 = string.Empty;

            // A new event always starts on the current month, whatever month was shown before.
            _dateTimeCE = DateTime.Now;
            listCodigos = new List<int>();
        }

        UnityWebRequest wloadEventos = UnityWebRequest.Get(user.mainPath + "GetAgendaByEspecialista?codUsuario=" + codespecialista.Replace(" ", "0") + "&fechaini=" + fechainiCE + "&fechafin=" + fechafinCE + string.Empty);
        // Waits for the request to finish. downloadHandler.text is then read whatever the result
        // was; no error status is checked.
        yield return wloadEventos.SendWebRequest();
        string temp = wloadEventos.downloadHandler.text;

        temp = principal.DecodeEncodedNonAsciiCharacters(temp);
        temp = principal.StripHTML(temp);

        // Turns a JSON body that wraps an array in a string into a real array. Newline escapes
        // become "saltoLinea" and tabs become "tabulaZioa" before all backslashes are removed;
        // otherwise "\n" would be left as a bare "n". Trace: {"d":"[{\"codigo\":1}]"} becomes
        // {"d":"[{"codigo":1}]"}, and dropping the quotes next to the brackets gives
        // {"d":[{"codigo":1}]}.
        temp = temp.Replace("\r\n", "saltoLinea");
        temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        temp = temp.Replace("\\n", "saltoLinea");
        temp = temp.Replace("\r", string.Empty);
        temp = temp.Replace("\t", "tabulaZioa");
        temp = temp.Replace("\\", string.Empty);
        temp = temp.Replace("]\"", "]");
        temp = temp.Replace("\"[", "[");

        // GetDays turns the weekday of the first day into a Monday-first column. For a month
        // starting on a Wednesday, indexCE is 2: cells 0 and 1 stay hidden and cell 2 is labelled
        // 1.
        var firstDayCE = _dateTimeCE.AddDays(-(_dateTimeCE.Day - 1));
        int indexCE = GetDays(firstDayCE.DayOfWeek);
        int dateCE = 0;

        for (int i = 0; i < _totalDateNum; i++)
        {
            var labelCE = _dateItemsCE[i].transform.GetChild(1).GetComponent<Text>();
            _dateItemsCE[i].SetActive(false);
            // dateCE advances only on in-month days. Once it reaches the month length, thatDayCE
            // stays on the first of the next month and the remaining cells stay hidden.
            if (i >= indexCE)
            {
                var thatDayCE = firstDayCE.AddDays(dateCE);
                if (thatDayCE.Month == firstDayCE.Month)
                {
                    // Each visible cell also puts cell 0, the template, back at initialPositionCE
                    // with scale 1.7.
                    _itemCE.transform.position = initialPositionCE.position;
                    _itemCE.transform.localScale = Vector3.one * 1.7f;

                    _dateItemsCE[i].SetActive(true);
                    labelCE.text = (dateCE + 1).ToString();
                    dateCE++;
                }
                // The marker, child 0, is shown only where day, month and year all equal the
                // selected date. continue skips the clearing block below.
                if (thatDayCE.Date.Day == selectedday)
                {
                    if (thatDayCE.Date.Month == selectedmonth)
                    {
                        if (thatDayCE.Date.Year == selectedyear)
                        {
                            _dateItemsCE[i].transform.GetChild(0).gameObject.SetActive(true);
                            _dateItemsCE[i].transform.GetChild(1).GetComponent<Text>().color = new Color32(255, 255, 255, 255);
                            continue;
                        }
                    }
                }
                {
                    // Every other cell from indexCE onward has its marker hidden. The label colour
                    // is set to white in both branches.
                    _dateItemsCE[i].transform.GetChild(0).gameObject.SetActive(false);
                    _dateItemsCE[i].transform.GetChild(1).GetComponent<Text>().color = new Color32(255, 255, 255, 255);
                }
            }
        }

        // The affinity list is fetched on every call. Buttons are added only when cambiomesanyo is
        // false, so navigation does not duplicate them.
        UnityWebRequest wloadAfinidades = UnityWebRequest.Get(user.mainPath + "Get_afinidades?idioma=" + user.idioma);
        yield return wloadAfinidades.SendWebRequest();
        string v_tempa = wloadAfinidades.downloadHandler.text;
        
        v_tempa = principal.DecodeEncodedNonAsciiCharacters(v_tempa);
        v_tempa = principal.StripHTML(v_tempa);
        
        v_tempa = v_tempa.Replace("\r\n", "saltoLinea");
        v_tempa = v_tempa.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        v_tempa = v_tempa.Replace("\\n", "saltoLinea");
        v_tempa = v_tempa.Replace("\r", string.Empty);
        v_tempa = v_tempa.Replace("\t", "tabulaZioa");
        v_tempa = v_tempa.Replace("\\", string.Empty);
        v_tempa = v_tempa.Replace("]\"", "]");
        v_tempa = v_tempa.Replace("\"[", "[");
        
        DataAfinidades listAfinidadesData = JsonUtility.FromJson<DataAfinidades>(v_tempa);

        if (listAfinidadesData != null && cambiomesanyo == false)
        {
            for (int i = 0; i < listAfinidadesData.d.Count; i++)
            {
                GameObject instAfinidad = Instantiate(PrefabAfinidad, transform.position, Quaternion.identity);
                // Each name encodes "bSelectAfinidad-<codigo>-<i>". OnClick uses i as a sibling
                // index with GetChild, so i only matches the button's position if the container
                // was emptied before this loop; the reset paths destroy all of its children.
                instAfinidad.name = "bSelectAfinidad-" + listAfinidadesData.d[i].codigo + "-" + i;
                // The "ComIlla" marker in the text is turned back into a double quote, on both the
                // root Text and child 5's Text.
                instAfinidad.GetComponent<Text>().text = listAfinidadesData.d[i].texto.Replace("ComIlla", "\"");
                instAfinidad.transform.GetChild(5).GetComponent<Text>().text = listAfinidadesData.d[i].texto.Replace("ComIlla", "\"");
                // Every button sends clicks to OnClick, which identifies the button by the
                // currently selected object's name.
                instAfinidad.GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                instAfinidad.transform.SetParent(ContainerAfinidades.transform, false);

                ContainerAfinidades.SetActive(true);
            }
        }

        // The month number is written as text first, and the chain below swaps it for a name.
        // OnDateItemClick later turns that name back into a number by its first three letters.
        _yearNumTextCE.text = _dateTimeCE.Year.ToString();
        _monthNumTextCE.text = _dateTimeCE.Month.ToString();

        // Language "1" gets Spanish month names. Any other value gets English names in this
        // overload.
        if (user.idioma == "1")
        {
            if (_monthNumTextCE.text == "1")
            {
                _monthNumTextCE.text = "ENERO";
            }
            else if (_monthNumTextCE.text == "2")
            {
                _monthNumTextCE.text = "FEBRERO";
            }
            else if (_monthNumTextCE.text == "3")
            {
                _monthNumTextCE.text = "MARZO";
            }
            else if (_monthNumTextCE.text == "4")
            {
                _monthNumTextCE.text = "ABRIL";
            }
            else if (_monthNumTextCE.text == "5")
            {
                _monthNumTextCE.text = "MAYO";
            }
            else if (_monthNumTextCE.text == "6")
            {
                _monthNumTextCE.text = "JUNIO";
            }
            else if (_monthNumTextCE.text == "7")
            {
                _monthNumTextCE.text = "JULIO";
            }
            else if (_monthNumTextCE.text == "8")
            {
                _monthNumTextCE.text = "AGOSTO";
            }
            else if (_monthNumTextCE.text == "9")
            {
                _monthNumTextCE.text = "SEPTIEMBRE";
            }
            else if (_monthNumTextCE.text == "10")
            {
                _monthNumTextCE.text = "OCTUBRE";
            }
            else if (_monthNumTextCE.text == "11")
            {
                _monthNumTextCE.text = "NOVIEMBRE";
            }
            else if (_monthNumTextCE.text == "12")
            {
                _monthNumTextCE.text = "DICIEMBRE";
            }
        }
        else
        {
            if (_monthNumTextCE.text == "1")
            {
                _monthNumTextCE.text = "JANUARY";
            }
            else if (_monthNumTextCE.text == "2")
            {
                _monthNumTextCE.text = "FEBRUARY";
            }
            else if (_monthNumTextCE.text == "3")
            {
                _monthNumTextCE.text = "MARCH";
            }
            else if (_monthNumTextCE.text == "4")
            {
                _monthNumTextCE.text = "APRIL";
            }
            else if (_monthNumTextCE.text == "5")
            {
                _monthNumTextCE.text = "MAY";
            }
            else if (_monthNumTextCE.text == "6")
            {
                _monthNumTextCE.text = "JUNE";
            }
            else if (_monthNumTextCE.text == "7")
            {
                _monthNumTextCE.text = "JULY";
            }
            else if (_monthNumTextCE.text == "8")
            {
                _monthNumTextCE.text = "AUGUST";
            }
            else if (_monthNumTextCE.text == "9")
            {
                _monthNumTextCE.text = "SEPTEMBER";
            }
            else if (_monthNumTextCE.text == "10")
            {
                _monthNumTextCE.text = "OCTOBER";
            }
            else if (_monthNumTextCE.text == "11")
            {
                _monthNumTextCE.text = "NOVEMBER";
            }
            else if (_monthNumTextCE.text == "12")
            {
                _monthNumTextCE.text = "DECEMBER";
            }
        }

        yield return null;
    }

    /// <summary>
    /// Loads an existing event by code for editing. It fills the title, description, date, times
    /// and location, moves the grid to the event's month, and lists every affinity with the event's
    /// own affinities pre-marked and copied into listCodigos.
    /// </summary>
    public IEnumerator CreateCalendarCE(string codEvento)
    {
        UnityWebRequest wloadEventos = UnityWebRequest.Get(user.mainPath + "CargarEvento?codEvento=" + codEvento + "&idioma=" + user.idioma);
        yield return wloadEventos.SendWebRequest();
        string temp = wloadEventos.downloadHandler.text;
        temp = principal.DecodeEncodedNonAsciiCharacters(temp);
        temp = principal.StripHTML(temp);

        temp = temp.Replace("\r\n", "saltoLinea");
        temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        temp = temp.Replace("\\n", "saltoLinea");
        temp = temp.Replace("\r", string.Empty);
        temp = temp.Replace("\t", "tabulaZioa");
        temp = temp.Replace("\\", string.Empty);
        temp = temp.Replace("]\"", "]");
        temp = temp.Replace("\"[", "[");

        listaDetalleEventos listaDetalleEventCE;

        // Any "-1" anywhere in the cleaned text skips parsing, and the form fields keep whatever
        // they held before.
        if (!temp.Contains("-1"))
        {
            listaDetalleEventCE = JsonUtility.FromJson<listaDetalleEventos>(temp);

            if (listaDetalleEventCE != null)
            {
                // Only the first element of d is read.
                titulo.GetComponent<InputField>().text = listaDetalleEventCE.d[0].titulo;
                descripcion.GetComponent<InputField>().text = listaDetalleEventCE.d[0].descripcion;
                fechaCalendario.text = listaDetalleEventCE.d[0].fecha;
                // Expects fecha as dd/MM/yyyy by position: characters 0–1 are the day, 3–4 the
                // month and 6–9 the year. For example, "07/03/YYYY" gives day 7, month 3.
                fechaSeleccionada = new DateTime(int.Parse(fechaCalendario.text.Substring(6, 4)), int.Parse(fechaCalendario.text.Substring(3, 2)), int.Parse(fechaCalendario.text.Substring(0, 2)));
                // The loaded times go through the setters, so empty values become "00:00". The
                // pickers later split these values on ':' to get hours and minutes.
                SelectedTimeString1 = listaDetalleEventCE.d[0].inicio;
                SelectedTimeString2 = listaDetalleEventCE.d[0].fin;
                ciudad.GetComponent<InputField>().text = listaDetalleEventCE.d[0].ubicacion;
                // Keeping the stored location in herria means a save without a new city search
                // sends the same location back.
                herria = listaDetalleEventCE.d[0].ubicacion;
            }
        }
        else
        {
            listaDetalleEventCE = null;
        }

        // With no date loaded, _dateTimeCE keeps its previous value, and that month is shown.
        if (fechaCalendario.text.Trim().Length > 0)
        {
            _dateTimeCE = fechaSeleccionada;
        }

        var firstDayCE = _dateTimeCE.AddDays(-(_dateTimeCE.Day - 1));
        int indexCE = GetDays(firstDayCE.DayOfWeek);
        int dateCE = 0;

        for (int i = 0; i < _totalDateNum; i++)
        {
            var labelCE = _dateItemsCE[i].transform.GetChild(1).GetComponent<Text>();
            _dateItemsCE[i].SetActive(false);
            if (i >= indexCE)
            {
                var thatDayCE = firstDayCE.AddDays(dateCE);
                if (thatDayCE.Month == firstDayCE.Month)
                {
                    _itemCE.transform.position = initialPositionCE.position;
                    _itemCE.transform.localScale = Vector3.one * 1.7f;

                    _dateItemsCE[i].SetActive(true);
                    labelCE.text = (dateCE + 1).ToString();
                    dateCE++;
                }
                if (thatDayCE.Date.Day == selectedday)
                {
                    if (thatDayCE.Date.Month == selectedmonth)
                    {
                        if (thatDayCE.Date.Year == selectedyear)
                        {
                            _dateItemsCE[i].transform.GetChild(0).gameObject.SetActive(true);
                            _dateItemsCE[i].transform.GetChild(1).GetComponent<Text>().color = new Color32(255, 255, 255, 255);
                            continue;
                        }
                    }
                }
                {
                    _dateItemsCE[i].transform.GetChild(0).gameObject.SetActive(false);
                    _dateItemsCE[i].transform.GetChild(1).GetComponent<Text>().color = new Color32(255, 255, 255, 255);
                }
            }
        }

        UnityWebRequest wloadAfinidadesCE = UnityWebRequest.Get(user.mainPath + "Get_afinidades?idioma=" + user.idioma);
        yield return wloadAfinidadesCE.SendWebRequest(); 
        string v_tempa = wloadAfinidadesCE.downloadHandler.text;
        
        v_tempa = principal.DecodeEncodedNonAsciiCharacters(v_tempa);
        v_tempa = principal.StripHTML(v_tempa);
        
        v_tempa = v_tempa.Replace("\r\n", "saltoLinea");
        v_tempa = v_tempa.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        v_tempa = v_tempa.Replace("\\n", "saltoLinea");
        v_tempa = v_tempa.Replace("\r", string.Empty);
        v_tempa = v_tempa.Replace("\t", "tabulaZioa");
        v_tempa = v_tempa.Replace("\\", string.Empty);
        v_tempa = v_tempa.Replace("]\"", "]");
        v_tempa = v_tempa.Replace("\"[", "[");
        
        DataAfinidades listAfinidadesData = JsonUtility.FromJson<DataAfinidades>(v_tempa);

        // Fetches the event's own affinity rows. Each row's codAfinidad is matched against codigo
        // in the full list.
        UnityWebRequest wloadAfinidadese = UnityWebRequest.Get(user.mainPath + "CargarAfinidadesByEvento?codEvento=" + codEvento + "&idioma=" + user.idioma);
        yield return wloadAfinidadese.SendWebRequest();
        string tempe = wloadAfinidadese.downloadHandler.text;
        
        tempe = principal.DecodeEncodedNonAsciiCharacters(tempe);
        tempe = principal.StripHTML(tempe);
        
        tempe = tempe.Replace("\r\n", "saltoLinea");
        tempe = tempe.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        tempe = tempe.Replace("\\n", "saltoLinea");
        tempe = tempe.Replace("\r", string.Empty);
        tempe = tempe.Replace("\t", "tabulaZioa");
        tempe = tempe.Replace("\\", string.Empty);
        tempe = tempe.Replace("]\"", "]");
        tempe = tempe.Replace("\"[", "[");
        
        // The new instance is replaced by the parse result on the next line. ExisteEvento reads
        // lista.d, so this parse must produce an object with a non-null list.
        DataAfinidades listAfinidadesDataE = new DataAfinidades();
        listAfinidadesDataE = JsonUtility.FromJson<DataAfinidades>(tempe);

        // Rebuilt from the event's existing affinities, so saving without touching them sends the
        // same set.
        listCodigos = new List<int>();

        if (listAfinidadesData != null)
        {
            for (int i = 0; i < listAfinidadesData.d.Count; i++)
            {
                GameObject instAfinidad;
                if (!ExisteEvento(listAfinidadesData.d[i], listAfinidadesDataE))
                {
                    instAfinidad = Instantiate(PrefabAfinidad, transform.position, Quaternion.identity);
                    instAfinidad.name = "bSelectAfinidad-" + listAfinidadesData.d[i].codigo + "-" + i;
                    instAfinidad.GetComponent<Text>().text = listAfinidadesData.d[i].texto.Replace("ComIlla", "\"");
                    instAfinidad.transform.GetChild(5).GetComponent<Text>().text = listAfinidadesData.d[i].texto.Replace("ComIlla", "\"");
                }
                else
                {
                    // Pre-marked affinities start under the bDesSelectAfinidad name with marker
                    // child 4 shown, so the first click removes them.
                    instAfinidad = Instantiate(PrefabAfinidad, transform.position, Quaternion.identity);
                    instAfinidad.name = "bDesSelectAfinidad-" + listAfinidadesData.d[i].codigo + "-" + i;
                    instAfinidad.GetComponent<Text>().text = listAfinidadesData.d[i].texto.Replace("ComIlla", "\"");
                    instAfinidad.transform.GetChild(5).GetComponent<Text>().text = listAfinidadesData.d[i].texto.Replace("ComIlla", "\"");
                    instAfinidad.transform.GetChild(4).gameObject.SetActive(true);
                    listCodigos.Add(listAfinidadesData.d[i].codigo);
                }
                instAfinidad.GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                instAfinidad.transform.SetParent(ContainerAfinidades.transform, false);

                ContainerAfinidades.SetActive(true);
            }
        }

        _yearNumTextCE.text = _dateTimeCE.Year.ToString();
        _monthNumTextCE.text = _dateTimeCE.Month.ToString();

        if (user.idioma == "1")
        {
            if (_monthNumTextCE.text == "1")
            {
                _monthNumTextCE.text = "ENERO";
            }
            else if (_monthNumTextCE.text == "2")
            {
                _monthNumTextCE.text = "FEBRERO";
            }
            else if (_monthNumTextCE.text == "3")
            {
                _monthNumTextCE.text = "MARZO";
            }
            else if (_monthNumTextCE.text == "4")
            {
                _monthNumTextCE.text = "ABRIL";
            }
            else if (_monthNumTextCE.text == "5")
            {
                _monthNumTextCE.text = "MAYO";
            }
            else if (_monthNumTextCE.text == "6")
            {
                _monthNumTextCE.text = "JUNIO";
            }
            else if (_monthNumTextCE.text == "7")
            {
                _monthNumTextCE.text = "JULIO";
            }
            else if (_monthNumTextCE.text == "8")
            {
                _monthNumTextCE.text = "AGOSTO";
            }
            else if (_monthNumTextCE.text == "9")
            {
                _monthNumTextCE.text = "SEPTIEMBRE";
            }
            else if (_monthNumTextCE.text == "10")
            {
                _monthNumTextCE.text = "OCTUBRE";
            }
            else if (_monthNumTextCE.text == "11")
            {
                _monthNumTextCE.text = "NOVIEMBRE";
            }
            else if (_monthNumTextCE.text == "12")
            {
                _monthNumTextCE.text = "DICIEMBRE";
            }
        }
        else
        {
            // Language "1" gets Spanish names. Any other value gets Basque names in this overload.
            if (_monthNumTextCE.text == "1")
            {
                _monthNumTextCE.text = "URTARRILA";
            }
            else if (_monthNumTextCE.text == "2")
            {
                _monthNumTextCE.text = "OTSAILA";
            }
            else if (_monthNumTextCE.text == "3")
            {
                _monthNumTextCE.text = "MARTXOA";
            }
            else if (_monthNumTextCE.text == "4")
            {
                _monthNumTextCE.text = "APIRILA";
            }
            else if (_monthNumTextCE.text == "5")
            {
                _monthNumTextCE.text = "MAIATZA";
            }
            else if (_monthNumTextCE.text == "6")
            {
                _monthNumTextCE.text = "EKAINA";
            }
            else if (_monthNumTextCE.text == "7")
            {
                _monthNumTextCE.text = "UZTAILA";
            }
            else if (_monthNumTextCE.text == "8")
            {
                _monthNumTextCE.text = "ABUZTUA";
            }
            else if (_monthNumTextCE.text == "9")
            {
                _monthNumTextCE.text = "IRAILA";
            }
            else if (_monthNumTextCE.text == "10")
            {
                _monthNumTextCE.text = "URRIA";
            }
            else if (_monthNumTextCE.text == "11")
            {
                _monthNumTextCE.text = "AZAROA";
            }
            else if (_monthNumTextCE.text == "12")
            {
                _monthNumTextCE.text = "ABENDUA";
            }
        }

        yield return null;
    }

    /// <summary>
    /// Returns true when any row in lista has codAfinidad equal to afinidad.codigo. Setting i to
    /// Count ends the loop after the first match; for example, with rows 4, 9, 12 and codigo 9, it
    /// stops at the second row.
    /// </summary>
    private Boolean ExisteEvento(ItemAfinidad afinidad, DataAfinidades lista)
    {
        Boolean existe = false;
        for (int i = 0; i < lista.d.Count; i++)
        {
            if (lista.d[i].codAfinidad == afinidad.codigo)
            {
                existe = true;
                i = lista.d.Count;
            }
        }
        return existe;
    }

    /// <summary>
    /// Maps .NET's Sunday-first DayOfWeek to a Monday-first column: Monday is 0 and Sunday is 6.
    /// Every enum value has a case, so the default only handles out-of-range values.
    /// </summary>
    private int GetDays(DayOfWeek day)
    {
        switch (day)
        {
            case DayOfWeek.Monday:
                return 0;
            case DayOfWeek.Tuesday:
                return 1;
            case DayOfWeek.Wednesday:
                return 2;
            case DayOfWeek.Thursday:
                return 3;
            case DayOfWeek.Friday:
                return 4;
            case DayOfWeek.Saturday:
                return 5;
            case DayOfWeek.Sunday:
                return 6;
            default:
                return 0;
        }
    }

    /// <summary>
    /// AddYears keeps the month; for 29 February, .NET moves the day to the 28th. Unlike month
    /// navigation, the highlighted day is not changed here.
    /// </summary>
    public void YearPrevCE()
    {
        _dateTimeCE = _dateTimeCE.AddYears(-1);
        // calTextCE is rebuilt as year-month-01 with an unpadded month. CreateCalendarCE parses it
        // with int.Parse, so the padding does not matter.
        calTextCE.text = _dateTimeCE.Year + "-" + _dateTimeCE.Month + "-01";
        StartCoroutine(CreateCalendarCE(true));
    }

    public void YearNextCE()
    {
        _dateTimeCE = _dateTimeCE.AddYears(1);
        calTextCE.text = _dateTimeCE.Year + "-" + _dateTimeCE.Month + "-01";
        StartCoroutine(CreateCalendarCE(true));
    }

    /// <summary>
    /// AddMonths clamps the day to the target month's length; for example, the 31st goes back to
    /// the 30th of a 30-day month. Only the year and month are used afterwards.
    /// </summary>
    public void MonthPrevCE()
    {
        _dateTimeCE = _dateTimeCE.AddMonths(-1);
        calTextCE.text = _dateTimeCE.Year + "-" + _dateTimeCE.Month + "-01";
        // The highlight moves to today when the new month is the current month, and to day 1
        // otherwise.
        if (DateTime.Today.Year == _dateTimeCE.Year)
        {
            if (DateTime.Today.Month == _dateTimeCE.Month)
            {
                selectedday = DateTime.Today.Day;
                selectedmonth = DateTime.Today.Month;
                selectedyear = DateTime.Today.Year;
            }
            else
            {
                selectedday = 1;
                selectedmonth = _dateTimeCE.Month;
                selectedyear = _dateTimeCE.Year;
            }
        }
        else
        {
            selectedday = 1;
            selectedmonth = _dateTimeCE.Month;
            selectedyear = _dateTimeCE.Year;
        }
        StartCoroutine(CreateCalendarCE(true));
    }

    public void MonthNextCE()
    {
        _dateTimeCE = _dateTimeCE.AddMonths(1);
        calTextCE.text = _dateTimeCE.Year + "-" + _dateTimeCE.Month + "-01";

        if (DateTime.Today.Year == _dateTimeCE.Year)
        {
            if (DateTime.Today.Month == _dateTimeCE.Month)
            {
                selectedday = DateTime.Today.Day;
                selectedmonth = DateTime.Today.Month;
                selectedyear = DateTime.Today.Year;
            }
            else
            {
                selectedday = 1;
                selectedmonth = _dateTimeCE.Month;
                selectedyear = _dateTimeCE.Year;
            }
        }
        else
        {
            selectedday = 1;
            selectedmonth = _dateTimeCE.Month;
            selectedyear = _dateTimeCE.Year;
        }

        StartCoroutine(CreateCalendarCE(true));
    }

    /// <summary>
    /// The setter replaces an empty value with "00:00" and mirrors the value into the inputDesde
    /// label. The pickers split the backing field on ':', so it must stay in HH:mm form.
    /// </summary>
    string _selectedTimeString1 = "00:00";
    string SelectedTimeString1
    {
        get
        {
            return _selectedTimeString1;
        }
        set
        {
            _selectedTimeString1 = value;
            if (_selectedTimeString1 == string.Empty)
            {
                _selectedTimeString1 = "00:00";
            }
            inputDesde.text = _selectedTimeString1;
        }
    }

    string _selectedTimeString2 = "00:00";
    string SelectedTimeString2
    {
        get
        {
            return _selectedTimeString2;
        }
        set
        {
            _selectedTimeString2 = value;
            if (_selectedTimeString2 == string.Empty)
            {
                _selectedTimeString2 = "00:00";
            }
            inputHasta.text = _selectedTimeString2;
        }
    }

    public void desdeTimePicker(UnityEngine.Object button)
    {

        // The picker opens at the start time already stored, built from its hour and minute parts.
        DateTime givenDate = NativePicker.DateTimeForTime(int.Parse(_selectedTimeString1.Split(':')[0]), int.Parse(_selectedTimeString1.Split(':')[1]), 00);

        NativePicker.Instance.ShowTimePicker(GetScreenRect(button as GameObject), givenDate.ToLocalTime(), (val) =>
        {
            SelectedTimeString1 = NativePicker.ConvertToDateTime(val).ToString("HH:mm");

            horaInicioSeleccionada = NativePicker.ConvertToDateTime(val);

            // Choosing a start also sets the end: one hour later, or 23:59 the same day when the
            // start hour is 23. For example, 22:30 gives 23:30 and 23:15 gives 23:59, so the end
            // never falls before the start on the same day.
            horaFinSeleccionada = horaInicioSeleccionada.Hour < 23 ? horaInicioSeleccionada.AddHours(1) : horaInicioSeleccionada.Date.AddHours(23).AddMinutes(59);
            
            string FechaFin = horaFinSeleccionada.ToString("HH:mm");
            
            SelectedTimeString2 = FechaFin;
        }, () => { });
        
    }

    public void hastaTimePicker(UnityEngine.Object button)
    {
        // Only the end changes here. An end chosen before the start is caught by the bGuardar
        // check.
        DateTime givenDate = NativePicker.DateTimeForTime(int.Parse(_selectedTimeString2.Split(':')[0]), int.Parse(_selectedTimeString2.Split(':')[1]), 00);

        NativePicker.Instance.ShowTimePicker(GetScreenRect(button as GameObject), givenDate.ToLocalTime(), (val) =>
        {
            SelectedTimeString2 = NativePicker.ConvertToDateTime(val).ToString("HH:mm");

            horaFinSeleccionada = NativePicker.ConvertToDateTime(val);
        }, () => { });
    }

    /// <summary>
    /// Converts a UI element's RectTransform into a screen rect with a top-left origin for the
    /// native picker. Example: pivot (0.5, 0.5), size 200×80 at scale 1, position (500, 300),
    /// Screen.height 1000 gives x = 400, y = 700 - 40 = 660, width 200, height 80.
    /// </summary>
    Rect GetScreenRect(GameObject gameObject)
    {
        var rt = gameObject.GetComponent<RectTransform>();
        var v = Vector2.Scale(rt.rect.size, rt.lossyScale);
        var rect = new Rect(rt.position.x, Screen.height - rt.position.y, v.x, v.y);
        rect.x -= (rt.pivot.x * v.x);
        rect.y -= ((1.0f - rt.pivot.y) * v.y);
        return rect;
    }

    /// <summary>
    /// Dispatches on the text before the first '-' in the clicked object's name. Later parts carry
    /// data such as affinity codes, sibling indices and event codes.
    /// </summary>
    public void OnClick()
    {
        string keyLaunched = EventSystem.current.currentSelectedGameObject.name;
        string[] nombreGameObject = keyLaunched.Split('-');
        switch (nombreGameObject[0])
        {
            case "bAtras":
                VaciarCrearEvento();
                break;
            case "bSelectAfinidad":
                // For "bSelectAfinidad-12-3", code 12 is added and child 3 gets its marker. The
                // rename makes the next click take the deselect branch. List.Remove removes only
                // the first matching code.
                listCodigos.Add(int.Parse(nombreGameObject[1]));
                ContainerAfinidades.transform.GetChild(int.Parse(nombreGameObject[2])).GetChild(4).gameObject.SetActive(true);
                ContainerAfinidades.transform.GetChild(int.Parse(nombreGameObject[2])).name = "bDesSelectAfinidad-" + nombreGameObject[1] + "-" + nombreGameObject[2];
                break;
            case "bDesSelectAfinidad":
                listCodigos.Remove(int.Parse(nombreGameObject[1]));
                ContainerAfinidades.transform.GetChild(int.Parse(nombreGameObject[2])).GetChild(4).gameObject.SetActive(false);
                ContainerAfinidades.transform.GetChild(int.Parse(nombreGameObject[2])).name = "bSelectAfinidad-" + nombreGameObject[1] + "-" + nombreGameObject[2];
                break;
            // Toggles the date picker panel: hides it if it is open, and otherwise opens it
            // through Calendario.
            case "buttonAbrirCalendario":
                if (calendarioRes.gameObject.activeSelf)
                {
                    calendarioRes.gameObject.SetActive(false);
                }
                else
                {
                    StartCoroutine(Calendario());
                }
                break;
            case "bGuardar":
                // Checks are made in order: an empty title, description or date shows message 0,
                // and an end time before the start shows message 1. Only the time of day is
                // compared.
                if (titulo.GetComponent<InputField>().text.Trim().Length == 0)
                {
                    StartCoroutine(MostrarMensaje(0));
                }
                else if (descripcion.GetComponent<InputField>().text.ToString().Trim().Length == 0)
                {
                    StartCoroutine(MostrarMensaje(0));
                }
                else if (fechaCalendario.text.Trim().Length == 0)
                {
                    StartCoroutine(MostrarMensaje(0));
                }
                else if (horaFinSeleccionada.TimeOfDay < horaInicioSeleccionada.TimeOfDay)
                {
                    StartCoroutine(MostrarMensaje(1));
                }
                else
                {
                    // The same name rule as Update picks between insert and update. The agenda
                    // calendar's flag is cleared so it reloads after the save.
                    if (panelAgenda.transform.GetChild(1).gameObject.name.Split('-').Length == 1)
                    {
                        StartCoroutine(InsertarEvento());
                    }
                    else
                    {
                        StartCoroutine(ActualizarEvento());
                    }
                    panelAgenda.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<CalendarController>().actualizado = false;
                }
                break;
            // Going back from editing reopens the detail panel (child 2) with its refresh flag
            // cleared. It also empties the affinity list, resets the form state and removes the
            // event code from the edit panel's name.
            case "bAtrasEditarDetalle":
                panelAgenda.transform.GetChild(2).gameObject.SetActive(true);
                panelAgenda.transform.GetChild(2).GetComponent<DetalleEvento>().detalleactualizado = false;
                panelAgenda.transform.GetChild(4).GetChild(4).gameObject.SetActive(true);
                panelAgenda.transform.GetChild(4).GetChild(5).gameObject.SetActive(false);
                panelAgenda.transform.GetChild(1).name = panelAgenda.transform.GetChild(1).name.Split('-')[0];
                // Walks from the last child down and uses DestroyImmediate, so childCount drops at
                // once and the next build starts again at sibling index 0.
                for (int h = ContainerAfinidades.transform.childCount - 1; h >= 0; h--)
                {
                    ContainerAfinidades.transform.GetChild(h).GetChild(4).gameObject.SetActive(false);
                    DestroyImmediate(ContainerAfinidades.transform.GetChild(h).gameObject);
                }
                actualizado = false;
                buttonMiPerfil.SetActive(false);
                listCodigos = new List<int>();
                ciudad.GetComponent<InputField>().text = string.Empty;
                herria = string.Empty;
                panelAgenda.transform.GetChild(1).gameObject.SetActive(false);
                break;
            case "bCancelarUbicacion":
                ciudad.GetComponent<InputField>().text = string.Empty;
                PanelBusqueda.SetActive(false);
                dropD.ClearOptions();
                break;
            case "bAceptarUbicacion":
                // Sets the field to the chosen caption and starts the details lookup. The
                // coroutine receives the index as a value and reads listResultadosData, so
                // clearing the dropdown options afterwards does not affect it.
                ciudad.GetComponent<InputField>().text = dropD.captionText.text;
                StartCoroutine(EginBigarrenBilaketa(dropD.value));
                dropD.ClearOptions();
                PanelBusqueda.SetActive(false);
                break;
            case "bBorrarEvento":
                BotoiakBorrarEvento.SetActive(true);
                BorrarEventoTXT.gameObject.SetActive(true);
                PopUpTxikia.SetActive(true);
                // The event code from the delete button name ("...-<code>") is stored in the
                // popup's name. bAceptarBorrar reads it back from index 1.
                PopUpTxikia.name = "PopUp-" + nombreGameObject[1];
                break;
            case "bCancelarBorra":
                BotoiakBorrarEvento.SetActive(false);
                BorrarEventoTXT.gameObject.SetActive(false);
                PopUpTxikia.SetActive(false);
                break;
            case "bAceptarBorrar":
                StartCoroutine(BorrarEvento(int.Parse(PopUpTxikia.name.Split('-')[1])));
                break;
        }
    }

    /// <summary>
    /// Sends a new event to Insert_Evento. Affinity codes are joined with commas, for example [4,
    /// 9, 12] gives "4,9,12", and "%20" is sent when none are chosen.
    /// </summary>
    private IEnumerator InsertarEvento()
    {
        string codsafinidades = string.Empty;
        if (listCodigos.Count == 0)
        {
            codsafinidades = "%20";
        }
        else
        {
            for (int i = 0; i < listCodigos.Count; i++)
            {
                codsafinidades += listCodigos[i].ToString();
                if (i < listCodigos.Count - 1)
                {
                    codsafinidades += ",";
                }
            }
        }

        if (herria == null)
        {
            herria = string.Empty;
        }

        // The location goes through principal.tildeak, and then spaces and newlines are
        // percent-encoded by hand. The title and description use EscapeURL instead.
        string ubicacion = principal.tildeak(herria).Replace(" ", "%20").Replace("\n", "%0a");
        // Builds a zero-padded dd/MM/yyyy date; for example, day 5 of month 3 gives "05/03/" plus
        // the year. Each time parameter is this date, "%20" and the HH:mm string.
        string fechaquery = fechaSeleccionada.Day.ToString().PadLeft(2,'0') + "/" + fechaSeleccionada.Month.ToString().PadLeft(2,'0') + "/" + fechaSeleccionada.Year.ToString();

        UnityWebRequest winsertEvento = UnityWebRequest.Get(user.mainPath + "Insert_Evento?codUsuario=" + user.codigo + "&titulo=" + UnityWebRequest.EscapeURL(titulo.GetComponent<InputField>().text.Trim()) + "&data=" + fechaquery + "&horainicio=" + fechaquery + "%20" + SelectedTimeString1 + "&horafin=" + fechaquery + "%20" + SelectedTimeString2 + "&ubicacion=" + ubicacion + "&descripcion=" + UnityWebRequest.EscapeURL(descripcion.GetComponent<InputField>().text.ToString().Trim()) + "&afinidades=" + codsafinidades);
        yield return winsertEvento.SendWebRequest();
        string temp = winsertEvento.downloadHandler.text;
        // After the {"d":"…"} wrapper is removed, any '-' left in the text shows message 3 and
        // anything else shows message 2. MostrarMensaje resets the form after either message.
        temp = temp.Replace("{\"d\":\"", string.Empty).Replace("\"}", string.Empty);

        if (!temp.Contains("-"))
        {
            StartCoroutine(MostrarMensaje(2));
        }
        else
        {
            StartCoroutine(MostrarMensaje(3));
        }
        yield return null;
    }

    /// <summary>
    /// Same request shape as InsertarEvento, sent to Update_Evento with the event code taken from
    /// index 1 of the edit panel's name.
    /// </summary>
    private IEnumerator ActualizarEvento()
    {
        string codsafinidades = string.Empty;
        if (listCodigos.Count == 0)
        {
            codsafinidades = "%20";
        }
        else
        {
            for (int i = 0; i < listCodigos.Count; i++)
            {
                codsafinidades += listCodigos[i].ToString();
                if (i < listCodigos.Count - 1)
                {
                    codsafinidades += ",";
                }
            }
        }

        if (herria == null)
        {
            herria = string.Empty;
        }

        string ubicacion = principal.tildeak(herria).Replace(" ", "%20").Replace("\n", "%0a");
        string fechaquery = fechaSeleccionada.Day.ToString().PadLeft(2, '0') + "/" + fechaSeleccionada.Month.ToString().PadLeft(2, '0') + "/" + fechaSeleccionada.Year.ToString();

        string codEvento = panelAgenda.transform.GetChild(1).gameObject.name.Split('-')[1];
        string desc = descripcion.GetComponent<InputField>().text.ToString().Trim().Replace(" ", "%20").Replace("\r\n", "%0a").Replace("\n", "%0a").Replace("\r", string.Empty);

        UnityWebRequest winsertEvento = UnityWebRequest.Get(user.mainPath + "Update_Evento?codEvento=" + codEvento + "&codUsuario=" + user.codigo + "&titulo=" + UnityWebRequest.EscapeURL(titulo.GetComponent<InputField>().text.Trim()) + "&data=" + fechaquery + "&horainicio=" + fechaquery + "%20" + SelectedTimeString1 + "&horafin=" + fechaquery + "%20" + SelectedTimeString2 + "&ubicacion=" + ubicacion + "&descripcion=" + UnityWebRequest.EscapeURL(descripcion.GetComponent<InputField>().text.ToString().Trim()) + "&afinidades=" + codsafinidades);
        yield return winsertEvento.SendWebRequest();
        string temp = winsertEvento.downloadHandler.text;
        temp = temp.Replace("{\"d\":\"", string.Empty).Replace("\"}", string.Empty);

        if (!temp.Contains("-"))
        {
            StartCoroutine(MostrarMensaje(2));
        }
        else
        {
            StartCoroutine(MostrarMensaje(3));
        }
        yield return null;
    }

    /// <summary>
    /// Hides the confirmation popup and sends the delete request. After the request completes it
    /// empties the form, flags the agenda calendar for reload and returns to panel child 0. It also
    /// removes the code suffixes from panel children 1 and 2 and restores bottom-bar children 1 and
    /// 6. The response is not read.
    /// </summary>
    private IEnumerator BorrarEvento(int evento)
    {
        BotoiakBorrarEvento.SetActive(false);
        BorrarEventoTXT.gameObject.SetActive(false);
        PopUpTxikia.SetActive(false);

        UnityWebRequest wBorrarEvento = UnityWebRequest.Get(user.mainPath + "Delete_Evento?codEvento=" + evento);
        yield return wBorrarEvento.SendWebRequest();

        for (int i = ContainerAfinidades.transform.childCount - 1; i >= 0; i--)
        {
            ContainerAfinidades.transform.GetChild(i).GetChild(4).gameObject.SetActive(false);
            DestroyImmediate(ContainerAfinidades.transform.GetChild(i).gameObject);
        }
        ciudad.GetComponent<InputField>().text = string.Empty;
        herria = string.Empty;
        actualizado = false;

        panelAgenda.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<CalendarController>().actualizado = false;

        panelAgenda.transform.GetChild(0).gameObject.SetActive(true);
        panelAgenda.transform.GetChild(1).name = panelAgenda.transform.GetChild(1).name.Split('-')[0];
        panelAgenda.transform.GetChild(1).gameObject.SetActive(false);
        panelAgenda.transform.GetChild(2).name = panelAgenda.transform.GetChild(2).name.Split('-')[0];

        for (int i = 0; i < panelAgenda.transform.GetChild(4).childCount; i++)
        {
            panelAgenda.transform.GetChild(4).GetChild(i).gameObject.SetActive(false);
        }
        panelAgenda.transform.GetChild(4).GetChild(1).gameObject.SetActive(true);
        panelAgenda.transform.GetChild(4).GetChild(6).gameObject.SetActive(true);
        // The profile button comes back for every role except code "3".
        if (user.roleCod != "3")
        {
            buttonMiPerfil.SetActive(true);
        }
        botonBorrar.transform.GetChild(0).GetChild(0).name = botonBorrar.transform.GetChild(0).GetChild(0).name.Split('-')[0];
    }

    /// <summary>
    /// Shows only child ind under panelMensaje's child 1 for two seconds of scaled time, then hides
    /// the panel. Index 0 means a required field is empty, 1 a time-order error, and 2 and 3 are
    /// the two save outcomes, which also reset the form.
    /// </summary>
    private IEnumerator MostrarMensaje(int ind)
    {
        panelMensaje.SetActive(true);
        for (int i = 0; i < panelMensaje.transform.GetChild(1).childCount; i++)
        {
            if (i == ind)
            {
                panelMensaje.transform.GetChild(1).GetChild(i).gameObject.SetActive(true);
            }
            else
            {
                panelMensaje.transform.GetChild(1).GetChild(i).gameObject.SetActive(false);
            }
        }

        yield return new WaitForSeconds(2);
        panelMensaje.SetActive(false);
        if (ind == 3 || ind == 2)
        {
            VaciarCrearEvento();
        }
    }

    /// <summary>
    /// Handles a click on a grid cell. It marks the cell, records the selected date, rewrites
    /// calTextCE and the visible date text, and closes the calendar panel.
    /// </summary>
    public void OnDateItemClick()
    {
        string key = EventSystem.current.currentSelectedGameObject.name;
        string day = EventSystem.current.currentSelectedGameObject.GetComponentInChildren<Text>().text;
        string[] objLaunched = key.Split('-');
        switch (objLaunched[0])
        {
            case "ItemCE":
            {
                for (int j = 0; j < _dateItemsCE.Count; j++)
                {
                    _dateItemsCE[j].transform.GetChild(0).gameObject.SetActive(false);
                }

                string mess = string.Empty;
                // The month number is read from the first three letters of the title, which covers
                // the Spanish, English and Basque names. For example, "OTSAILA" gives "02", and
                // "MARZO", "MARCH" and "MARTXOA" all give "03". An unmatched title leaves mess
                // empty, and int.Parse then throws.
                if (_monthNumTextCE.text.Substring(0, 3) == "ENE" || _monthNumTextCE.text.Substring(0, 3) == "URT" || _monthNumTextCE.text.Substring(0, 3) == "JAN")
                {
                    mess = "01";
                }
                else
                {
                    if (_monthNumTextCE.text.Substring(0, 3) == "FEB" || _monthNumTextCE.text.Substring(0, 3) == "OTS")
                    {
                        mess = "02";
                    }
                    else
                    {
                        if (_monthNumTextCE.text.Substring(0, 3) == "MAR" || _monthNumTextCE.text.Substring(0, 3) == "MAR")
                        {
                            mess = "03";
                        }
                        else
                        {
                            if (_monthNumTextCE.text.Substring(0, 3) == "ABR" || _monthNumTextCE.text.Substring(0, 3) == "API" || _monthNumTextCE.text.Substring(0, 3) == "APR")
                            {
                                mess = "04";
                            }
                            else
                            {
                                if (_monthNumTextCE.text.Substring(0, 3) == "MAY" || _monthNumTextCE.text.Substring(0, 3) == "MAI")
                                {
                                    mess = "05";
                                }
                                else
                                {
                                    if (_monthNumTextCE.text.Substring(0, 3) == "JUN" || _monthNumTextCE.text.Substring(0, 3) == "EKA")
                                    {
                                        mess = "06";
                                    }
                                    else
                                    {
                                        if (_monthNumTextCE.text.Substring(0, 3) == "JUL" || _monthNumTextCE.text.Substring(0, 3) == "UZT")
                                        {
                                            mess = "07";
                                        }
                                        else
                                        {
                                            if (_monthNumTextCE.text.Substring(0, 3) == "AGO" || _monthNumTextCE.text.Substring(0, 3) == "ABU" || _monthNumTextCE.text.Substring(0, 3) == "AUG")
                                            {
                                                mess = "08";
                                            }
                                            else
                                            {
                                                if (_monthNumTextCE.text.Substring(0, 3) == "SEP" || _monthNumTextCE.text.Substring(0, 3) == "IRA")
                                                {
                                                    mess = "09";
                                                }
                                                else
                                                {
                                                    if (_monthNumTextCE.text.Substring(0, 3) == "OCT" || _monthNumTextCE.text.Substring(0, 3) == "URR")
                                                    {
                                                        mess = "10";
                                                    }
                                                    else
                                                    {
                                                        if (_monthNumTextCE.text.Substring(0, 3) == "NOV" || _monthNumTextCE.text.Substring(0, 3) == "AZA")
                                                        {
                                                            mess = "11";
                                                        }
                                                        else
                                                        {
                                                            if (_monthNumTextCE.text.Substring(0, 3) == "DIC" || _monthNumTextCE.text.Substring(0, 3) == "ABE" || _monthNumTextCE.text.Substring(0, 3) == "DEC")
                                                            {
                                                                mess = "12";
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The cell index comes from the "ItemCE-<n>" name set in Start.
                _dateItemsCE[int.Parse(objLaunched[1])].transform.GetChild(0).gameObject.SetActive(true);
                selectedmonth = int.Parse(mess);
                selectedday = int.Parse(day);
                selectedyear = int.Parse(_yearNumTextCE.text);

                DateTime parse = new DateTime(int.Parse(_yearNumTextCE.text), int.Parse(mess), int.Parse(day));

                if (day.Length == 1)
                {
                    day = "0" + day;
                }

                // calTextCE gets day-month-year order for language "1" and year-month-day order
                // otherwise.
                if (calTextCE.text != _yearNumTextCE.text + "-" + mess + "-" + day)
                {
                    if (user.idioma == "1")
                    {
                        calTextCE.text = day + "-" + mess + "-" + _yearNumTextCE.text;
                    }
                    else
                    {
                        calTextCE.text = _yearNumTextCE.text + "-" + mess + "-" + day;
                    }
                }
                // principal formats the visible date for the current language. fechaSeleccionada
                // is the value actually sent to the server.
                fechaCalendario.text = principal.cambiarFechaIdioma(parse);
                fechaSeleccionada = parse;

                if (day.Length == 1)
                {
                    day = "0" + day;
                }

                calendarioRes.gameObject.SetActive(false);
                break;
            }
        }
    }

    /// <summary>
    /// Clears the form after a save, a back press or a message. It then returns to the agenda
    /// (child 0) in create mode or to the detail panel (child 2) in edit mode. The suffix is
    /// removed from the name only after this branch has read it.
    /// </summary>
    public void VaciarCrearEvento()
    {
        for (int h = ContainerAfinidades.transform.childCount - 1; h >= 0; h--)
        {
            ContainerAfinidades.transform.GetChild(h).GetChild(4).gameObject.SetActive(false);
            DestroyImmediate(ContainerAfinidades.transform.GetChild(h).gameObject);
        }
        ciudad.GetComponent<InputField>().text = string.Empty;
        herria = string.Empty;
        actualizado = false;
        listCodigos = new List<int>();
        if (panelAgenda.transform.GetChild(1).name.Split('-').Length == 1)
        {
            panelAgenda.transform.GetChild(0).gameObject.SetActive(true);
            panelAgenda.transform.GetChild(1).gameObject.SetActive(false);
            for (int j = 0; j < panelAgenda.transform.GetChild(4).childCount; j++)
            {
                panelAgenda.transform.GetChild(4).GetChild(j).gameObject.SetActive(false);
            }
            panelAgenda.transform.GetChild(4).GetChild(1).gameObject.SetActive(true);
            panelAgenda.transform.GetChild(4).GetChild(6).gameObject.SetActive(true);
            if (user.roleCod != "3")
            {
                buttonMiPerfil.SetActive(true);
            }
        }
        else
        {
            panelAgenda.transform.GetChild(2).gameObject.SetActive(true);
            panelAgenda.transform.GetChild(1).gameObject.SetActive(false);
            for (int j = 0; j < panelAgenda.transform.GetChild(4).childCount; j++)
            {
                panelAgenda.transform.GetChild(4).GetChild(j).gameObject.SetActive(false);
            }
            panelAgenda.transform.GetChild(4).GetChild(1).gameObject.SetActive(true);
            panelAgenda.transform.GetChild(4).GetChild(6).gameObject.SetActive(true);
            if (user.roleCod != "3")
            {
                buttonMiPerfil.SetActive(true);
            }
        }

        panelAgenda.transform.GetChild(2).GetComponent<DetalleEvento>().detalleactualizado = false;
        panelAgenda.transform.GetChild(1).name = panelAgenda.transform.GetChild(1).name.Split('-')[0];
        botonBorrar.transform.GetChild(0).GetChild(0).name = botonBorrar.transform.GetChild(0).GetChild(0).name.Split('-')[0];
    }

    /// <summary>
    /// Shows the date picker panel; the single yield lets it be started as a coroutine.
    /// </summary>
    private IEnumerator Calendario()
    {
        calendarioRes.gameObject.SetActive(true);
        yield return null;
    }

    /// <summary>
    /// Data shapes for JsonUtility. The field name d matches the "d" key left after cleaning. The
    /// element classes are [Serializable] so that JsonUtility fills their lists.
    /// </summary>
    public class listaEventos
    {
        public List<itemEvento> d;
    }

    [Serializable]
    public class itemEvento
    {
        public string codigo;
        public string titulo;
        public string fechaini;
        public string fechafin;
        public string descripcion;
    }

    public class listaDetalleEventos
    {
        public List<itemDetalleEvento> d;
    }

    /// <summary>
    /// fecha is parsed by position as dd/MM/yyyy. inicio and fin go straight into the time strings,
    /// so they are expected in HH:mm form.
    /// </summary>
    [Serializable]
    public class itemDetalleEvento
    {
        public string codigo;
        public string titulo;
        public string fecha;
        public string inicio;
        public string fin;
        public string descripcion;
        public string codUsuario;
        public string nombre;
        public string avatar;
        public string ubicacion;
    }

    [Serializable]
    public class DataAfinidades
    {
        public List<ItemAfinidad> d;
    }

    /// <summary>
    /// Used for both affinity responses: the full list supplies codigo and texto, and the event's
    /// list is matched through codAfinidad.
    /// </summary>
    [Serializable]
    public class ItemAfinidad
    {
        public int codigo;
        public int codAfinidad;
        public string texto;
    }

    /// <summary>
    /// Runs when the city field finishes editing: the typed text is URL-escaped and a search is
    /// started.
    /// </summary>
    public void OnEndEdit()
    {
        string sBilatzailea = UnityWebRequest.EscapeURL(ciudad.GetComponent<InputField>().text);
        StartCoroutine(bilaketa(sBilatzailea)); 
    }

    public IEnumerator bilaketa(string s)
    {
        // Queries the places autocomplete service for cities only, with results in Spanish.
        string web = "https://maps.googleapis.com/maps/api/place/autocomplete/json?input=" + s + "&types=(cities)&language=es&key=YOUR_GOOGLE_API_KEY"; 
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

        // The dropdown is cleared on every search. It is refilled and opened only when at least
        // one prediction came back, with the first one preselected.
        dropD.ClearOptions();

        List<Dropdown.OptionData> opcs = new List<Dropdown.OptionData>();

        if (listResultadosData != null)
        {
            if (listResultadosData.predictions.Count > 0)
            {
                for (int i = 0; i < listResultadosData.predictions.Count; i++)
                {
                    opcs.Add(new Dropdown.OptionData(listResultadosData.predictions[i].description.Replace("ComIlla", "\"")));
                }

                dropD.AddOptions(opcs);

                dropD.value = 0;

                PanelBusqueda.SetActive(true);
                dropD.Show();
            }
        }
    }

    /// <summary>
    /// Fetches place details for the chosen prediction. herria is set to the text before the first
    /// comma of its description; for example, "A, B, C" gives "A".
    /// </summary>
    private IEnumerator EginBigarrenBilaketa(int i)
    {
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

        herria = listResultadosData.predictions[i].description.Split(',')[0];
        if (emaitza.Contains("formatted_address"))
        {
            // Replaces the exact `"formatted_address" : "` prefix with '$' and keeps the text
            // after it up to the next quote. Three comma parts "A, B, C" give probintzia "B" and
            // estatua "C". Two parts "A, B" give probintzia "A" and estatua "B". Other counts
            // leave both unchanged.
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
            // Without formatted_address, estatua comes from the second comma part of the
            // description, so the description needs at least one comma.
            estatua = listResultadosData.predictions[i].description.Split(',')[1].Substring(1);
        }
    }

    /// <summary>
    /// The field names predictions, description and place_id match the keys of the autocomplete
    /// response, which lets JsonUtility fill them.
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
}
