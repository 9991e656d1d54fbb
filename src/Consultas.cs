/*
 * Runs the consultation (chat) screen of a Unity UI for two kinds of user. roleCod "2" gets
 * PanelConsultasEsp with one list of consultations; anyone else gets PanelConsultasUsu with a
 * specialist list and a list of their own consultations. Every list and conversation comes from
 * GET requests on user.mainPath. The response text goes through the same replacement chain before
 * JsonUtility fills the nested Data and Item classes, and avatars and chat photos are cached as
 * files under Application.persistentDataPath. Buttons funnel into OnClick, which splits the
 * selected object's name on '-' so a name such as bConsulta-code-name carries both the action and
 * its arguments. The open conversation is kept in PanelConsulta's own name as
 * Consulta-code-otherCode, which the sending, blocking and payment handlers split again. Start
 * must run first, because it picks PanelConsultas and caches the scroll areas that later methods
 * use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using System;
using System.IO;

/// <summary>
/// Expected to sit on the GameObject named CargaDatosPrincipal, next to Principal and IAPDemo. The
/// row and button listeners built below look the component up there by name instead of capturing
/// this instance, then route the click through OnClick. The role panels, containers and prefabs are
/// wired in the Inspector, and most child lookups rely on a fixed child order inside those panels.
/// </summary>
public class Consultas : MonoBehaviour
{
    /// <summary>
    /// The logged-in user. Start resolves it from the User_Control object only when nothing has
    /// assigned it yet, and LoadConsultasPrincipal replaces it with its argument. Its roleCod
    /// decides nearly every branch here: "2" takes the consultation-list layout, anything else
    /// takes the specialists-and-consultations layout, and "3" also keeps bMiPerfil hidden when
    /// lists load.
    /// </summary>
    private UserData user;
    /// <summary>
    /// Supplies the text helpers applied to JSON responses, the default avatar sprite, tildeak for
    /// report text, and the loading panel that OnClick shows and loadConsultaEspecialistaUsu hides.
    /// </summary>
    private Principal principal;
    /// <summary>
    /// The role panel in use, either PanelConsultasEsp or PanelConsultasUsu. The many GetChild
    /// paths below mean different things depending on which one it holds. CambiarPanelAEsp and
    /// CambiarPanelAUsu swap it without refreshing the RectTransforms and the input that Start
    /// cached from it.
    /// </summary>
    private GameObject PanelConsultas;
    public GameObject PanelConsultasUsu;
    public GameObject PanelConsultasEsp;
    /// <summary>
    /// Row prefab for one specialist. LoadEspecialistas names each copy
    /// bEspecialista-codigo-nombre, and LoadImage fills its child 0 with the avatar and then
    /// parents it.
    /// </summary>
    public GameObject especialistaItemPrefab;
    /// <summary>
    /// Row prefab used only by LoadConsultas; loadListaConsulta and hasiBilaketa build rows from
    /// PrefabConsulta instead. Both kinds of row are used with the same child layout: child 0 holds
    /// the avatar Image, its child 0 the name Text and its child 1 the unread marker.
    /// </summary>
    public GameObject consultaEspecialistaPrefab;
    /// <summary>
    /// Root of the general screen. Its child 0 carries the ScrollSnapRect whose current page
    /// LateUpdate and ezabatuFiltro use. Child 1&gt;1&gt;2 is the indicator that loadListaConsulta
    /// and hasiBilaketa switch on when at least one built row has leido false.
    /// </summary>
    public GameObject PanelGeneral;
    /// <summary>
    /// Search input. Start finds it at child 1&gt;0&gt;2 of the role panel for roleCod "2" and at
    /// child 3&gt;0&gt;2 otherwise; hasiBilaketa, bBilatuItxi and ezabatuFiltro read or clear it.
    /// </summary>
    private InputField inputBilaketa;
    /// <summary>
    /// Scroll area of the consultation list, cached by Start only for roleCod "2". OnClick fetches
    /// it again from child 0 if it is still null and moves its top edge to make room for the header
    /// or the search bar.
    /// </summary>
    private RectTransform listScroll;
    /// <summary>
    /// Holds the message bubbles of the open conversation. Loaded pages insert each bubble as first
    /// sibling, while sendMensaje appends the bubble it just sent at the end. LateUpdate re-pivots
    /// this container every frame according to its height.
    /// </summary>
    public GameObject ContainerMensajes;
    /// <summary>
    /// Rows of the consultation list for roleCod "2". loadListaConsulta fills it for every role,
    /// and opening a conversation empties it.
    /// </summary>
    public GameObject ContainerLista;
    /// <summary>
    /// Rows of the specialist list for non-"2" users, filled by LoadEspecialistas through
    /// LoadImage.
    /// </summary>
    public GameObject ContainerListaEsp;
    /// <summary>
    /// Rows of the user's own consultations for non-"2" users. LoadConsultas parents its rows here,
    /// and KargatuGehiago counts them to decide when to fetch another page.
    /// </summary>
    public GameObject ContainerListaConsultas;
    /// <summary>
    /// Scroll areas of the specialist list (role panel child 1) and of the consultation list (child
    /// 2). Start caches them for non-"2" users, and OnClick shifts their offsetMax for the header
    /// and the search bar.
    /// </summary>
    private RectTransform listScrollEsp;
    private RectTransform listScrollConsultas;
    /// <summary>
    /// The last parsed consultation list. LoadConsultas, loadListaConsulta and hasiBilaketa each
    /// overwrite it, so it holds whichever of their responses arrived last.
    /// </summary>
    private DataConsulta listChatData;
    private IAPDemo payments;
    /// <summary>
    /// Incremented once each time LoadConsultas or loadListaConsulta reaches its end, whether or
    /// not the response parsed. It is public, so other components can read it as a count of
    /// finished list loads.
    /// </summary>
    public int amaituta = 0;
    /// <summary>
    /// A single conversation panel reused for every chat. Its name encodes the open conversation as
    /// Consulta-codConsulta-codAmigo, where codConsulta is the text null when no conversation
    /// exists yet. bEnviar, onClickPago and the block handlers split that name on '-' to recover
    /// both codes, so it must be set before any of them runs.
    /// </summary>
    public GameObject PanelConsulta;
    /// <summary>
    /// True while the consultation list is on show and false while the specialist list is. It gates
    /// paging in LateUpdate and picks the container that search and filter removal work on.
    /// </summary>
    private bool consultasLista = false;
    /// <summary>
    /// Overlay that the block checks switch on when either side has blocked the other, and switch
    /// off when neither has.
    /// </summary>
    public GameObject PanelBloqueado;

    // chat desplegable
    public DataMensaje listMensajesData;
    /// <summary>
    /// Bubble prefabs. The Usuario variants are used when the message's codUsuario equals the
    /// logged-in user and the Amigo variants otherwise, each in link, photo or text form. The
    /// Usuario variants keep their content at child 0&gt;0&gt;0 and the Amigo variants at child
    /// 0&gt;1&gt;0.
    /// </summary>
    public GameObject PrefabConsultaUsuarioLink;
    public GameObject PrefabConsultaUsuarioFoto;
    public GameObject PrefabConsultaUsuario;
    public GameObject PrefabConsultaAmigoLink;
    public GameObject PrefabConsultaAmigoFoto;
    public GameObject PrefabConsultaAmigo;
    /// <summary>
    /// Button placed above the loaded messages when more messages remain after a full page of 30.
    /// The name of its child 0 carries the next page number, the other party's code and the name.
    /// </summary>
    public GameObject PrefabSiguiente;
    /// <summary>
    /// The last Siguiente button created. The next-page handler destroys whatever is first in
    /// ContainerMensajes rather than using this reference.
    /// </summary>
    private GameObject instSiguiente;
    /// <summary>
    /// Row prefab for loadListaConsulta and hasiBilaketa, used with the same child layout as
    /// consultaEspecialistaPrefab.
    /// </summary>
    public GameObject PrefabConsulta;
    //-- --

    public InputField mezuBerria;
    public InputField linkBerria;
    private string nombreFoto;
    /// <summary>
    /// Sprite of the specialist row whose LoadImage finished last; each row overwrites it.
    /// </summary>
    private Sprite spriteEspecialista;
    /// <summary>
    /// Avatar sprites in the order the current list load built its rows. Every loader clears it
    /// first, and rows without an image add the default sprite.
    /// </summary>
    private List<Sprite> perfilIrudiLista = new List<Sprite>();

    /// <summary>
    /// The parsed specialist list. GetTiempoRespuesta searches it, so for non-"2" users a
    /// specialist list must have been loaded before a conversation opens.
    /// </summary>
    private DataEspecialista especialistaDatos;

    /// <summary>
    /// My-profile button. Opening a conversation hides it, and LoadEspecialistas and LoadConsultas
    /// show it again unless roleCod is "3".
    /// </summary>
    public GameObject bMiPerfil;
    /// <summary>
    /// Pop-up shown when a non-"2" user tries to send with zero tokens. It is created under the
    /// role panel's parent with the name PopUpTokens, so the cancel and payment handlers can find
    /// it by that name.
    /// </summary>
    public GameObject prefabPopUpTokens;
    public GameObject PopUpBloquear;
    public GameObject PopUpDesBloquear;
    /// <summary>
    /// The three toggles of the block pop-up. Child 0 selects report type "1", child 2 report type
    /// "2", and child 1 blocks without sending a report; resetBloqueo turns child 0 back on.
    /// </summary>
    public GameObject Toggles;
    /// <summary>
    /// Free text of the report. blokeatuLaguna escapes it, passes it through principal.tildeak and
    /// sends it as motivo.
    /// </summary>
    public InputField Denuncia;
    /// <summary>
    /// Number of 10-row pages already requested for the consultation list. LoadConsultas and
    /// loadListaConsulta reset it to 1 when they start from index 0. KargatuGehiago increments it
    /// as soon as it starts the next page, so the same page is not requested twice.
    /// </summary>
    public int skrolZenb = 1;
    /// <summary>
    /// Set back to true whenever the ScrollSnapRect is away from page 3, and cleared when the role
    /// panel is active on page 2 without a conversation open.
    /// </summary>
    private bool lehenengoAldia = true;
    public GameObject PanelBusqueda;

    public int index = -1;

    /// <summary>
    /// Code of the open conversation, taken from the first loaded message's codConversacion. It
    /// keeps its old value when the conversation has no messages.
    /// </summary>
    public int cod = 0;
    public int codEsp = 0;
    /// <summary>
    /// Pending image and video file names for the next message. sendMensaje counts them as content,
    /// sends them unescaped as imagen and video, and clears them.
    /// </summary>
    private string irudiBerria = string.Empty;
    private string bideoBerria = string.Empty;
    /// <summary>
    /// Resolves the shared components and chooses the role panel before any loader runs, because
    /// later methods dereference PanelConsultas, user and principal. The role decides which
    /// RectTransforms get cached. roleCod "2" keeps one list at child 0; other roles keep the
    /// specialist list at child 1 and the consultation list at child 2. The search input also sits
    /// at a different path in each panel.
    /// </summary>
    private void Start()
    {
        // Skips the lookup when LoadConsultasPrincipal already stored a user before Start ran.
        if (user == null)
        {
            user = GameObject.Find("User_Control").GetComponent<UserData>();
        }
        principal = GameObject.Find("CargaDatosPrincipal").GetComponent<Principal>();
        payments = GameObject.Find("CargaDatosPrincipal").GetComponent<IAPDemo>();

        // he de mirar que tipo de usuario està loggut i segons aixo mostrar un panel un altre
        if (user.roleCod == "2")
        {
            // espezialista      
            PanelConsultas = PanelConsultasEsp;
        }
        else
        {
            // usuario
            PanelConsultas = PanelConsultasUsu;
        }

        // Only the chosen role panel is activated here; the other one keeps the active state the
        // scene gave it.
        PanelConsultas.SetActive(true);
        if (user.roleCod == "2")
        {
            // The roleCod "2" panel shows only consultations, so paging is enabled from the start;
            // the other panel starts on specialists with paging off.
            consultasLista = true;
            listScroll = PanelConsultas.transform.GetChild(0).GetComponent<RectTransform>();
            inputBilaketa = PanelConsultas.transform.GetChild(1).GetChild(0).GetChild(2).GetComponent<InputField>();
        }
        else
        {
            consultasLista = false;
            listScrollEsp = PanelConsultas.transform.GetChild(1).GetComponent<RectTransform>();
            listScrollConsultas = PanelConsultas.transform.GetChild(2).GetComponent<RectTransform>();
            inputBilaketa = PanelConsultas.transform.GetChild(3).GetChild(0).GetChild(2).GetComponent<InputField>();
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Fetches the next 10-row page when the scrollbar has reached value 0 and the container holds
    /// exactly skrolZenb full pages. Example: with skrolZenb 1 and 10 rows at value 0, it starts
    /// LoadConsultas(1) for rows 10 to 19 and makes skrolZenb 2, so the next trigger needs 20 rows.
    /// A final short page leaves the count off the multiple of 10, and paging stops.
    /// </summary>
    private IEnumerator KargatuGehiago()
    {
        if (user.roleCod == "2")
        {
            if ((listScroll.transform.GetChild(0).GetComponent<Scrollbar>().value) == 0 && (ContainerLista.transform.childCount == (10 * skrolZenb)))
            {
                StartCoroutine(LoadConsultas(skrolZenb));
                skrolZenb += 1;
            }
        }
        else
        {
            // For non-"2" users the specialist scroll only advances skrolZenb, counting
            // ContainerLista, and starts no load. The consultation check below is the one that
            // fetches pages.
            if ((listScrollEsp.transform.GetChild(0).GetComponent<Scrollbar>().value) == 0 && (ContainerLista.transform.childCount == (10 * skrolZenb)))
            {
                skrolZenb += 1;
            }
            // Same rule as the roleCod "2" branch, counting the rows in ContainerListaConsultas.
            if ((listScrollConsultas.transform.GetChild(0).GetComponent<Scrollbar>().value) == 0 && (ContainerListaConsultas.transform.childCount == (10 * skrolZenb)))
            {
                StartCoroutine(LoadConsultas(skrolZenb));
                skrolZenb += 1;
            }
        }
        // The coroutine finishes after this single step; it exists so LateUpdate can start it.
        yield return false;
    }

    /// <summary>
    /// Runs after every Update. It polls for list paging, tracks the ScrollSnapRect page in
    /// lehenengoAldia and, while the role panel is active, keeps the message container laid out and
    /// pivoted.
    /// </summary>
    private void LateUpdate()
    {
        // Paging is checked every frame, but only on page 1, with the consultation list shown and
        // no conversation panel open. KargatuGehiago's own count check keeps one page from being
        // requested twice.
        if (PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>()._currentPage == 1 && consultasLista && !PanelConsulta.activeSelf)
        {
            StartCoroutine(KargatuGehiago());
        }

        if (PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>()._currentPage != 3) { lehenengoAldia = true; }
        if (PanelConsultas.activeSelf)
        {
            if (!PanelConsulta.activeSelf && PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>()._currentPage == 2 && lehenengoAldia)
            {
                lehenengoAldia = false;
            }

            //chat
            ContainerMensajes.GetComponent<VerticalLayoutGroup>().childForceExpandHeight = true;
            // Assigning true and then false changes the property twice. A LayoutGroup marks its
            // layout for rebuild whenever such a property changes, so this forces the message
            // layout to recalculate each frame while leaving childForceExpandHeight false.
            ContainerMensajes.GetComponent<VerticalLayoutGroup>().childForceExpandHeight = false;
            // While the messages are shorter than 982 units, the pivot sits at the top so they
            // start from the top edge. Once the content is taller, the pivot moves to the bottom,
            // so the content grows upward and the lowest bubbles stay in place.
            if (ContainerMensajes.GetComponent<RectTransform>().rect.height < 982)
            {
                //modo egkerdi1
                ContainerMensajes.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1f);
            }
            else
            {
                //modo egkerdi2
                ContainerMensajes.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0f);
            }
            //chat
        }
    }
    /// <summary>
    /// Entry point that shows the consultation screen for the given user. The user must not be null
    /// despite the default, because user.roleCod is read at once. Non-"2" users get the token
    /// counter refreshed, the specialist list made visible and LoadEspecialistas started with
    /// consulta as the endpoint name. roleCod "2" users get the third counter state and the first
    /// page of their consultations. The method yields once and does not wait for those loads.
    /// </summary>
    public IEnumerator LoadConsultasPrincipal(string consulta, UserData user = null)
    {
        // Empties the lists and resets the tab children before the new content arrives.
        VaciarPantalla();

        if (user.roleCod != "2")
        {
            // Three mutually exclusive states live under PanelConsulta child 2>1: child 0 for no
            // tokens, child 1 with the count for a positive balance, and child 2 for roleCod "2"
            // users, who are not charged.
            if (user.tokens == 0)
            {
                PanelConsulta.transform.GetChild(2).GetChild(1).GetChild(0).gameObject.SetActive(true);
                PanelConsulta.transform.GetChild(2).GetChild(1).GetChild(1).gameObject.SetActive(false);
                PanelConsulta.transform.GetChild(2).GetChild(1).GetChild(2).gameObject.SetActive(false);
            }
            else
            {
                PanelConsulta.transform.GetChild(2).GetChild(1).GetChild(0).gameObject.SetActive(false);
                PanelConsulta.transform.GetChild(2).GetChild(1).GetChild(1).gameObject.SetActive(true);
                PanelConsulta.transform.GetChild(2).GetChild(1).GetChild(2).gameObject.SetActive(false);
                // The count follows an opening bracket, so 3 tokens gives the text (3.
                PanelConsulta.transform.GetChild(2).GetChild(1).GetChild(1).GetChild(3).GetComponent<Text>().text = "(" + user.tokens.ToString();

            }
            // Stored only after the token check, so that check used the argument and later
            // coroutines use the field.
            this.user = user;

            // primero Espdezialistak bistatuko ditugu eta EspConsulta ezkutatuko ditugu (ez badaude)
            if (PanelConsultas.transform.GetChild(2).gameObject.activeSelf)
            {
                // Starts from the specialist view: it hides the consultation list at child 2 and
                // makes sure the specialist list at child 1 and its toolbar are visible.
                PanelConsultas.transform.GetChild(2).gameObject.SetActive(false);  // se oculta EspConsulta
            }
            if (!PanelConsultas.transform.GetChild(1).gameObject.activeSelf)
            {
                PanelConsultas.transform.GetChild(1).gameObject.SetActive(true); // se muestra Espdezialistak
            }
            if (PanelConsultas.transform.GetChild(1).gameObject.activeSelf && !PanelConsultas.transform.GetChild(1).GetChild(1).gameObject.activeSelf)
            {
                PanelConsultas.transform.GetChild(1).GetChild(1).gameObject.SetActive(true); // se muestra tooolbar
            }
            // Not awaited; this coroutine ends in the same frame while the specialists keep
            // loading.
            StartCoroutine(LoadEspecialistas(consulta));
        }
        else
        {
            PanelConsulta.transform.GetChild(2).GetChild(1).GetChild(0).gameObject.SetActive(false);
            PanelConsulta.transform.GetChild(2).GetChild(1).GetChild(1).gameObject.SetActive(false);
            PanelConsulta.transform.GetChild(2).GetChild(1).GetChild(2).gameObject.SetActive(true);

            this.user = user;
            // consulto las conversaciones
            StartCoroutine(LoadConsultas(0));
        }
        yield return null;
    }

    /// <summary>
    /// Loads the specialist list from the endpoint named by consulta, appended to user.mainPath
    /// (for example GetEspecialistas), and rebuilds ContainerListaEsp. Rows are created in response
    /// order, but each is parented only when its LoadImage coroutine ends. Cached images finish
    /// inside StartCoroutine itself and downloads finish later, so downloaded rows can appear after
    /// cached ones.
    /// </summary>
    private IEnumerator LoadEspecialistas(string consulta)
    {
        if (!bMiPerfil.activeSelf && user.roleCod != "3")
        {
            bMiPerfil.SetActive(true);
        }

        UnityWebRequest wloadEspecialistas = UnityWebRequest.Get(user.mainPath + consulta);
        yield return wloadEspecialistas.SendWebRequest();
        string temp = wloadEspecialistas.downloadHandler.text;
        temp = principal.DecodeEncodedNonAsciiCharacters(temp);
        temp = principal.StripHTML(temp);
        // Normalises the response for JsonUtility. Line breaks, both real and escaped, become the
        // token saltoLinea and tabs become tabulaZioa before any backslash is dropped, because
        // dropping backslashes first would turn an escaped \n into a plain n. Dropping the
        // backslashes unescapes inner quotes, and the last two replacements unwrap an array sent
        // as a string: {"d":"[{\"a\":1}]"} becomes {"d":[{"a":1}]}. The same chain is repeated for
        // every list response below.
        temp = temp.Replace("\r\n", "saltoLinea");
        temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        temp = temp.Replace("\\n", "saltoLinea");
        temp = temp.Replace("\r", string.Empty);
        temp = temp.Replace("\t", "tabulaZioa");
        temp = temp.Replace("\\", string.Empty);
        temp = temp.Replace("]\"", "]");
        temp = temp.Replace("\"[", "[");
        //respuestas vacias del json

        especialistaDatos = JsonUtility.FromJson<DataEspecialista>(temp);

        if (especialistaDatos != null)
        {

            // Old rows are removed only when the response parsed. Destroy takes effect at the end
            // of the frame, so the new rows are added while the old ones still exist.
            for (int i = ContainerListaEsp.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(ContainerListaEsp.transform.GetChild(i).gameObject);
            }

            if (especialistaDatos.d.Count > 0)
            {

                for (int i = 0; i < especialistaDatos.d.Count; i++)
                {
                    GameObject item = Instantiate(especialistaItemPrefab, this.transform.position, Quaternion.identity);
                    // OnClick splits this name on '-', reading codigo from c[1] and nombre from
                    // c[2]; only the part of the name before any hyphen reaches c[2].
                    item.name = "bEspecialista-" + especialistaDatos.d[i].codigo + "-" + especialistaDatos.d[i].nombre;
                    item.transform.GetChild(1).GetComponent<Text>().text = especialistaDatos.d[i].nombre;
                    item.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        // The listener passes no arguments, because OnClick reads the name of the
                        // selected object instead.
                        GameObject.Find("CargaDatosPrincipal").GetComponent<Consultas>().OnClick();
                    });
                    // LoadImage sets the avatar and then parents the row, so a row becomes visible
                    // only when its image step ends.
                    StartCoroutine(LoadImage(item, especialistaDatos.d[i].avatar, ContainerListaEsp));
                }
            }
        }
        yield return null;
    }

    /// <summary>
    /// Loads one 10-row page of the user's consultations. It downloads the whole list from
    /// Get_Lista_Consultas each time and slices it by startIndex; page 0 resets skrolZenb and
    /// clears ContainerLista. Rows go to ContainerLista for roleCod "2" and to
    /// ContainerListaConsultas otherwise. Each avatar is loaded inline, so rows appear one by one
    /// while downloads are awaited.
    /// </summary>
    public IEnumerator LoadConsultas(int startIndex)
    {
        if (!bMiPerfil.activeSelf && user.roleCod != "3")
        {
            bMiPerfil.SetActive(true);
        }

        double batura = 0.0;

        // Starting over resets paging, so KargatuGehiago expects one full page again.
        if (startIndex == 0) { skrolZenb = 1; }
        // After this, the list holds only the sprites of the rows this call builds.
        perfilIrudiLista.Clear();

        int znbt = 0;
        if (user.roleCod == "2")
        {
            // Both roles switch on child 0>1 of the role panel before the request.
            PanelConsultas.transform.GetChild(0).GetChild(1).gameObject.SetActive(true);
            znbt = ContainerLista.transform.childCount;
        }
        else
        {
            PanelConsultas.transform.GetChild(0).GetChild(1).gameObject.SetActive(true);
            znbt = ContainerListaConsultas.transform.childCount;
        }
        UnityWebRequest wloadlistaChat = UnityWebRequest.Get(user.mainPath + "Get_Lista_Consultas?codUsuario=" + user.codigo + string.Empty);
        yield return wloadlistaChat.SendWebRequest();
        string temp = wloadlistaChat.downloadHandler.text;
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
        //respuestas vacias del json

        listChatData = JsonUtility.FromJson<DataConsulta>(temp);

        if (listChatData != null)
        {
            // The startIndex == 0 test sits in the loop condition, so later pages keep the rows
            // already shown; the loop counts down, so each index it reads still exists.
            for (int i = ContainerLista.transform.childCount - 1; i >= 0 && startIndex == 0; i--)
            {
                Destroy(ContainerLista.transform.GetChild(i).gameObject);
            }

            // A full page is taken only when more items remain beyond it; otherwise the rest of
            // the list is taken. With 23 items, page 1 gives 23 > 20, so items 10 to 19, and page
            // 2 gives 23 > 30 false, so items 20 to 22. With exactly 20 items, page 1 goes through
            // the else branch and still shows items 10 to 19.
            if (listChatData.d.Count > ((startIndex * 10) + 10))
            {
                for (int i = (startIndex * 10); i < ((startIndex * 10) + 10); i++)
                {
                    GameObject instChat = Instantiate(consultaEspecialistaPrefab, this.transform.position, Quaternion.identity);
                    // OnClick reads codAmigo from c[1] and nombre from c[2] of this name.
                    instChat.name = "bConsulta-" + listChatData.d[i].codAmigo + "-" + listChatData.d[i].nombre;
                    instChat.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        GameObject.Find("CargaDatosPrincipal").GetComponent<Consultas>().OnClick();
                    });

                    string argazki = string.Empty;
                    if (listChatData.d[i].avatar != string.Empty)
                    {
                        var startarg = new TimeSpan(DateTime.Now.Ticks);
                        // The text ComIlla in names and file names stands in for a double quote,
                        // and it is turned back before the name is used in a URL or a file path.
                        argazki = user.mainPathImagenes + "idcontent/usuarios/" + listChatData.d[i].avatar.Replace("ComIlla", "\"");
                        // Avatars are cached under persistentDataPath with the same file name as
                        // on the server; a cached file skips the download entirely.
                        if (File.Exists(Application.persistentDataPath + "/" + listChatData.d[i].avatar.Replace("ComIlla", "\"")))
                        {
                            //cargar imagen local

                            byte[] bytes = File.ReadAllBytes(("" + Application.persistentDataPath + "/" + listChatData.d[i].avatar.Replace("ComIlla", "\"")));
                            // 8x8 is only a starting size; LoadImage resizes the texture to the
                            // decoded image.
                            Texture2D tex2d = new Texture2D(8, 8);
                            tex2d.LoadImage(bytes);
                            // Pivot at the lower-left corner and 100 pixels per unit, the settings
                            // used for every sprite created in this class.
                            Sprite spriteToUse = Sprite.Create(tex2d, new Rect(0.0f, 0.0f, tex2d.width, tex2d.height), new Vector2(0.0f, 0.0f), 100.0f);
                            instChat.transform.GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                            perfilIrudiLista.Add(spriteToUse);
                        }
                        else
                        {
                            //cargar imagen del servidor
                            WWW www = new WWW(argazki);
                            // The whole list build waits here, so each row with an uncached avatar
                            // delays every row after it.
                            yield return www;
                            if (www.error == null)
                            {
                                Texture2D mitexture; ;
                                // Tries an RGB24 texture first and recreates it as ARGB32 if
                                // loading into it throws.
                                try
                                {
                                    mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
                                    www.LoadImageIntoTexture(mitexture);
                                }
                                catch
                                {
                                    mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
                                    www.LoadImageIntoTexture(mitexture);
                                }
                                // Re-encoded as PNG and saved under the avatar's own name,
                                // whatever its extension. LoadImage detects the format from the
                                // bytes when the file is read back.
                                var bytes = mitexture.EncodeToPNG();
                                File.WriteAllBytes(Application.persistentDataPath + "/" + listChatData.d[i].avatar.Replace("ComIlla", "\""), bytes);
                                Sprite spriteToUse = Sprite.Create(mitexture, new Rect(0.0f, 0.0f, mitexture.width, mitexture.height), new Vector2(0.0f, 0.0f), 100.0f);
                                instChat.transform.GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                                perfilIrudiLista.Add(spriteToUse);
                            }
                            else
                            {
                                // A failed download falls back to Principal's default sprite with
                                // preserved aspect. Nothing is written to the cache, so the next
                                // load tries the download again.
                                instChat.transform.GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
                                perfilIrudiLista.Add(principal.spriteToUseDefault);
                                instChat.transform.GetChild(0).GetComponent<Image>().preserveAspect = true;
                            }
                        }

                        // batura adds up the milliseconds spent on avatars within this call.
                        var stoparg = new TimeSpan(DateTime.Now.Ticks);
                        batura = batura + (stoparg.Subtract(startarg).TotalMilliseconds);
                    }
                    else
                    {
                        instChat.transform.GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
                        perfilIrudiLista.Add(principal.spriteToUseDefault);
                        instChat.transform.GetChild(0).GetComponent<Image>().preserveAspect = true;
                    }
                    // Child 0>1 of the row is the unread marker, shown when leido is false.
                    if (listChatData.d[i].leido)
                    {
                        //Ikusita
                        instChat.transform.GetChild(0).GetChild(1).gameObject.SetActive(false);
                    }
                    else
                    {
                        //Ikusi gabe
                        instChat.transform.GetChild(0).GetChild(1).gameObject.SetActive(true);
                    }
                    instChat.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = listChatData.d[i].nombre.Replace("ComIlla", "\"");
                    // Each row is parented only after it is complete, into the container of the
                    // current role.
                    if (user.roleCod == "2")
                    {
                        instChat.transform.SetParent(ContainerLista.transform, false);
                    }
                    else
                    {
                        instChat.transform.SetParent(ContainerListaConsultas.transform, false);
                    }
                }
            }
            else
            {
                for (int i = (startIndex * 10); i < listChatData.d.Count; i++)
                {
                    GameObject instChat = Instantiate(consultaEspecialistaPrefab, this.transform.position, Quaternion.identity);
                    instChat.name = "bConsulta-" + listChatData.d[i].codAmigo + "-" + listChatData.d[i].nombre;
                    instChat.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        GameObject.Find("CargaDatosPrincipal").GetComponent<Consultas>().OnClick();
                    });
                    string argazki = string.Empty;
                    if (listChatData.d[i].avatar != string.Empty)
                    {
                        argazki = user.mainPathImagenes + "idcontent/usuarios/" + listChatData.d[i].avatar.Replace("ComIlla", "\"");
                        var startarg = new TimeSpan(DateTime.Now.Ticks);
                        if (File.Exists(Application.persistentDataPath + "/" + listChatData.d[i].avatar.Replace("ComIlla", "\"")))
                        {
                            //cargar imagen local
                            byte[] bytes = File.ReadAllBytes(("" + Application.persistentDataPath + "/" + listChatData.d[i].avatar.Replace("ComIlla", "\"")));
                            Texture2D tex2d = new Texture2D(8, 8);
                            tex2d.LoadImage(bytes);
                            Sprite spriteToUse = Sprite.Create(tex2d, new Rect(0.0f, 0.0f, tex2d.width, tex2d.height), new Vector2(0.0f, 0.0f), 100.0f);
                            instChat.transform.GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                            perfilIrudiLista.Add(spriteToUse);
                        }
                        else
                        {
                            //cargar imagen del servidor
                            WWW www = new WWW(argazki);
                            yield return www;
                            if (www.error == null)
                            {
                                Texture2D mitexture; ;
                                try
                                {
                                    mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
                                    www.LoadImageIntoTexture(mitexture);
                                }
                                catch
                                {
                                    mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
                                    www.LoadImageIntoTexture(mitexture);
                                }
                                var bytes = mitexture.EncodeToPNG();
                                File.WriteAllBytes(Application.persistentDataPath + "/" + listChatData.d[i].avatar.Replace("ComIlla", "\""), bytes);
                                Sprite spriteToUse = Sprite.Create(mitexture, new Rect(0.0f, 0.0f, mitexture.width, mitexture.height), new Vector2(0.0f, 0.0f), 100.0f);
                                instChat.transform.GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                                perfilIrudiLista.Add(spriteToUse);
                            }
                            else
                            {
                                instChat.transform.GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
                                perfilIrudiLista.Add(principal.spriteToUseDefault);
                                instChat.transform.GetChild(0).GetComponent<Image>().preserveAspect = true;
                            }

                        }
                        var stoparg = new TimeSpan(DateTime.Now.Ticks);
                        batura = batura + (stoparg.Subtract(startarg).TotalMilliseconds);
                    }
                    else
                    {
                        instChat.transform.GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
                        perfilIrudiLista.Add(principal.spriteToUseDefault);
                        instChat.transform.GetChild(0).GetComponent<Image>().preserveAspect = true;
                    }
                    if (listChatData.d[i].leido)
                    {
                        //Ikusita
                        instChat.transform.GetChild(0).GetChild(1).gameObject.SetActive(false);
                    }
                    else
                    {
                        //Ikusi gabe
                        instChat.transform.GetChild(0).GetChild(1).gameObject.SetActive(true);
                    }
                    instChat.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = listChatData.d[i].nombre.Replace("ComIlla", "\"");
                    if (user.roleCod == "2")
                    {
                        instChat.transform.SetParent(ContainerLista.transform, false);
                    }
                    else
                    {
                        instChat.transform.SetParent(ContainerListaConsultas.transform, false);
                    }
                }
            }
        }
        // Counted even when the response did not parse and no rows were built.
        amaituta = amaituta + 1;

    }

    /// <summary>
    /// Sets the avatar of a specialist row and then parents the row under parent. The image is
    /// looked for in this order: cached avatar file, avatar download, cached default.jpg,
    /// default.jpg download. An empty avatar goes straight to the default steps. A failure while
    /// decoding a successful download is swallowed, leaving the prefab's own image, and the row is
    /// still parented.
    /// </summary>
    private IEnumerator LoadImage(GameObject item, string avatar, GameObject parent)
    {
        Transform fotoEspecialista = item.transform.GetChild(0).transform;
        var argazki = string.Empty;
        if (avatar != string.Empty)
        {
            argazki = user.mainPathImagenes + "idcontent/usuarios/" + avatar;

            if (File.Exists(Application.persistentDataPath + "/" + avatar))
            {
                //cargar imagen local
                byte[] bytes = File.ReadAllBytes(("" + Application.persistentDataPath + "/" + avatar));
                Texture2D tex2d = new Texture2D(8, 8);
                tex2d.LoadImage(bytes);
                Sprite spriteToUse = Sprite.Create(tex2d, new Rect(0.0f, 0.0f, tex2d.width, tex2d.height), new Vector2(0.0f, 0.0f), 100.0f);
                fotoEspecialista.GetComponent<Image>().sprite = spriteToUse;
            }
            else
            {
                //cargar imagen del servidor
                WWW www = new WWW(argazki);
                yield return www;
                if (www.error == null)
                {
                    // Any exception while decoding, saving or creating the sprite is ignored, and
                    // the row keeps the prefab image.
                    try
                    {
                        Texture2D mitexture; ;
                        try
                        {
                            mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
                            www.LoadImageIntoTexture(mitexture);
                        }
                        catch
                        {
                            mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
                            www.LoadImageIntoTexture(mitexture);
                        }
                        var bytes = mitexture.EncodeToPNG();
                        File.WriteAllBytes(Application.persistentDataPath + "/" + avatar, bytes);
                        Sprite spriteToUse = Sprite.Create(mitexture, new Rect(0.0f, 0.0f, mitexture.width, mitexture.height), new Vector2(0.0f, 0.0f), 100.0f);
                        fotoEspecialista.GetComponent<Image>().sprite = spriteToUse;
                    }
                    catch
                    {
                        // no hago nada
                    }

                }
                else
                {
                    //primero miramos si tenemos guardada la imagen por defecto

                    argazki = user.mainPathImagenes + "idcontent/usuarios/default.jpg";
                    // When the avatar download fails, the shared default image is used. It is
                    // cached locally as default.jpg and fetched from the server only when that
                    // file is missing.
                    if (File.Exists(Application.persistentDataPath + "/default.jpg"))
                    {
                        //cargar imagen local
                        byte[] bytes = File.ReadAllBytes(("" + Application.persistentDataPath + "/default.jpg"));
                        Texture2D tex2d = new Texture2D(8, 8);
                        tex2d.LoadImage(bytes);
                        Sprite spriteToUse = Sprite.Create(tex2d, new Rect(0.0f, 0.0f, tex2d.width, tex2d.height), new Vector2(0.0f, 0.0f), 100.0f);
                        fotoEspecialista.GetComponent<Image>().sprite = spriteToUse;
                    }
                    else
                    {
                        //cargar imagen del servidor
                        WWW www2 = new WWW(argazki);
                        yield return www2;

                        Texture2D mitexture;
                        try
                        {
                            mitexture = new Texture2D(www2.texture.width, www2.texture.height, TextureFormat.RGB24, false);
                            www2.LoadImageIntoTexture(mitexture);
                        }
                        catch
                        {
                            mitexture = new Texture2D(www2.texture.width, www2.texture.height, TextureFormat.ARGB32, false);
                            www2.LoadImageIntoTexture(mitexture);
                        }

                        var bytes = mitexture.EncodeToPNG();
                        // The default image is written as PNG bytes under the name default.jpg;
                        // later reads decode it by content, so the name does not matter.
                        File.WriteAllBytes(Application.persistentDataPath + "/default.jpg", bytes);
                        Sprite spriteToUse = Sprite.Create(mitexture, new Rect(0.0f, 0.0f, mitexture.width, mitexture.height), new Vector2(0.0f, 0.0f), 100.0f);
                        fotoEspecialista.GetComponent<Image>().sprite = spriteToUse;

                        fotoEspecialista.GetComponent<Image>().preserveAspect = true;
                    }
                }
            }
        }
        else
        {
            if (File.Exists(Application.persistentDataPath + "/default.jpg"))
            {
                //cargar imagen local
                byte[] bytes = File.ReadAllBytes(("" + Application.persistentDataPath + "/default.jpg"));
                Texture2D tex2d = new Texture2D(8, 8);
                tex2d.LoadImage(bytes);
                Sprite spriteToUse = Sprite.Create(tex2d, new Rect(0.0f, 0.0f, tex2d.width, tex2d.height), new Vector2(0.0f, 0.0f), 100.0f);
                fotoEspecialista.GetComponent<Image>().sprite = spriteToUse;
                perfilIrudiLista.Add(spriteToUse);
            }
            else
            {
                //cargar imagen del servidor
                argazki = user.mainPathImagenes + "idcontent/usuarios/default.jpg";
                WWW www2 = new WWW(argazki);
                yield return www2;

                Texture2D mitexture;
                try
                {
                    mitexture = new Texture2D(www2.texture.width, www2.texture.height, TextureFormat.RGB24, false);
                    www2.LoadImageIntoTexture(mitexture);
                }
                catch
                {
                    mitexture = new Texture2D(www2.texture.width, www2.texture.height, TextureFormat.ARGB32, false);
                    www2.LoadImageIntoTexture(mitexture);
                }
                var bytes = mitexture.EncodeToPNG();
                File.WriteAllBytes(Application.persistentDataPath + "/default.jpg", bytes);
                Sprite spriteToUse = Sprite.Create(mitexture, new Rect(0.0f, 0.0f, mitexture.width, mitexture.height), new Vector2(0.0f, 0.0f), 100.0f);
                fotoEspecialista.GetComponent<Image>().sprite = spriteToUse;

                fotoEspecialista.GetComponent<Image>().preserveAspect = true;
            }
        }
        // Rows with cached images are parented during StartCoroutine, and downloaded ones arrive
        // later, so the final order follows completion rather than the response.
        item.transform.SetParent(parent.transform, false);
        // Each finished row overwrites this, so it ends up holding the sprite of the row completed
        // last.
        spriteEspecialista = fotoEspecialista.GetComponent<Image>().sprite;
        yield return null;
    }

    /// <summary>
    /// Rebuilds the consultation list in ContainerLista for every role from Get_Lista_Consultas, in
    /// 10-row pages like LoadConsultas but with PrefabConsulta rows. It also tracks whether any row
    /// it shows is unread, to switch the indicator on PanelGeneral. SortuElkarrizketa and
    /// sendMensaje await it with startIndex 0 after a message goes out.
    /// </summary>
    public IEnumerator loadListaConsulta(int startIndex)
    {
        double batura = 0.0;

        perfilIrudiLista.Clear();

        int znbt = ContainerLista.transform.childCount;
        UnityWebRequest wloadlistaChat = UnityWebRequest.Get(user.mainPath + "Get_Lista_Consultas?codUsuario=" + user.codigo + string.Empty);
        yield return wloadlistaChat.SendWebRequest();
        string temp = wloadlistaChat.downloadHandler.text;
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
        //respuestas vacias del json

        listChatData = JsonUtility.FromJson<DataConsulta>(temp);
        // Set as soon as any row built in this call has leido false.
        bool igabe = false;

        if (listChatData != null)
        {
            if (startIndex == 0)
            {
                // A forward loop is enough here, because Destroy is deferred to the end of the
                // frame, so childCount and the indices do not change while it runs.
                for (int i = 0; i < ContainerLista.transform.childCount; i++)
                {
                    Destroy(ContainerLista.transform.GetChild(i).gameObject);
                }
                // Reset only when the response parsed; a failed first page leaves skrolZenb as it
                // was.
                skrolZenb = 1;
            }

            // Same slicing as LoadConsultas: a full 10-row page when more items remain after it,
            // otherwise everything from startIndex * 10 to the end.
            if (listChatData.d.Count > ((startIndex * 10) + 10))
            {
                for (int i = (startIndex * 10); i < ((startIndex * 10) + 10); i++)
                {
                    GameObject instChat = Instantiate(PrefabConsulta, this.transform.position, Quaternion.identity);
                    instChat.name = "bConsulta-" + listChatData.d[i].codAmigo + "-" + listChatData.d[i].nombre;
                    instChat.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        GameObject.Find("CargaDatosPrincipal").GetComponent<Consultas>().OnClick();
                    });

                    string argazki = string.Empty;
                    if (listChatData.d[i].avatar != string.Empty)
                    {
                        var startarg = new TimeSpan(DateTime.Now.Ticks);
                        argazki = user.mainPathImagenes + "idcontent/usuarios/" + listChatData.d[i].avatar.Replace("ComIlla", "\"");
                        if (File.Exists(Application.persistentDataPath + "/" + listChatData.d[i].avatar.Replace("ComIlla", "\"")))
                        {
                            //cargar imagen local

                            byte[] bytes = File.ReadAllBytes(("" + Application.persistentDataPath + "/" + listChatData.d[i].avatar.Replace("ComIlla", "\"")));
                            Texture2D tex2d = new Texture2D(8, 8);
                            tex2d.LoadImage(bytes);
                            Sprite spriteToUse = Sprite.Create(tex2d, new Rect(0.0f, 0.0f, tex2d.width, tex2d.height), new Vector2(0.0f, 0.0f), 100.0f);
                            instChat.transform.GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                            perfilIrudiLista.Add(spriteToUse);
                        }
                        else
                        {
                            //cargar imagen del servidor
                            WWW www = new WWW(argazki);
                            yield return www;
                            if (www.error == null)
                            {
                                Texture2D mitexture; ;
                                try
                                {
                                    mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
                                    www.LoadImageIntoTexture(mitexture);
                                }
                                catch
                                {
                                    mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
                                    www.LoadImageIntoTexture(mitexture);
                                }

                                var bytes = mitexture.EncodeToPNG();
                                File.WriteAllBytes(Application.persistentDataPath + "/" + listChatData.d[i].avatar.Replace("ComIlla", "\""), bytes);
                                Sprite spriteToUse = Sprite.Create(mitexture, new Rect(0.0f, 0.0f, mitexture.width, mitexture.height), new Vector2(0.0f, 0.0f), 100.0f);
                                instChat.transform.GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                                perfilIrudiLista.Add(spriteToUse);
                            }
                            else
                            {
                                instChat.transform.GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
                                perfilIrudiLista.Add(principal.spriteToUseDefault);
                                instChat.transform.GetChild(0).GetComponent<Image>().preserveAspect = true;
                            }
                        }
                        var stoparg = new TimeSpan(DateTime.Now.Ticks);
                        batura = batura + (stoparg.Subtract(startarg).TotalMilliseconds);
                    }
                    else
                    {
                        instChat.transform.GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
                        perfilIrudiLista.Add(principal.spriteToUseDefault);
                        instChat.transform.GetChild(0).GetComponent<Image>().preserveAspect = true;
                    }
                    if (listChatData.d[i].leido)
                    {
                        //Ikusita
                        instChat.transform.GetChild(0).GetChild(1).gameObject.SetActive(false);
                    }
                    else
                    {
                        //Ikusi gabe
                        instChat.transform.GetChild(0).GetChild(1).gameObject.SetActive(true);
                        igabe = true;
                    }
                    instChat.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = listChatData.d[i].nombre.Replace("ComIlla", "\"");
                    instChat.transform.SetParent(ContainerLista.transform, false);
                }
            }
            else
            {
                for (int i = (startIndex * 10); i < listChatData.d.Count; i++)
                {
                    GameObject instChat = Instantiate(PrefabConsulta, this.transform.position, Quaternion.identity);
                    instChat.name = "bConsulta-" + listChatData.d[i].codAmigo + "-" + listChatData.d[i].nombre;
                    instChat.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        GameObject.Find("CargaDatosPrincipal").GetComponent<Consultas>().OnClick();
                    });
                    string argazki = string.Empty;
                    if (listChatData.d[i].avatar != string.Empty)
                    {
                        argazki = user.mainPathImagenes + "idcontent/usuarios/" + listChatData.d[i].avatar.Replace("ComIlla", "\"");
                        var startarg = new TimeSpan(DateTime.Now.Ticks);
                        if (File.Exists(Application.persistentDataPath + "/" + listChatData.d[i].avatar.Replace("ComIlla", "\"")))
                        {
                            //cargar imagen local
                            byte[] bytes = File.ReadAllBytes(("" + Application.persistentDataPath + "/" + listChatData.d[i].avatar.Replace("ComIlla", "\"")));
                            Texture2D tex2d = new Texture2D(8, 8);
                            tex2d.LoadImage(bytes);
                            Sprite spriteToUse = Sprite.Create(tex2d, new Rect(0.0f, 0.0f, tex2d.width, tex2d.height), new Vector2(0.0f, 0.0f), 100.0f);
                            instChat.transform.GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                            perfilIrudiLista.Add(spriteToUse);
                        }
                        else
                        {
                            //cargar imagen del servidor
                            WWW www = new WWW(argazki);
                            yield return www;
                            if (www.error == null)
                            {
                                Texture2D mitexture; ;
                                try
                                {
                                    mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
                                    www.LoadImageIntoTexture(mitexture);
                                }
                                catch
                                {
                                    mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
                                    www.LoadImageIntoTexture(mitexture);
                                }
                                var bytes = mitexture.EncodeToPNG();
                                File.WriteAllBytes(Application.persistentDataPath + "/" + listChatData.d[i].avatar.Replace("ComIlla", "\""), bytes);
                                Sprite spriteToUse = Sprite.Create(mitexture, new Rect(0.0f, 0.0f, mitexture.width, mitexture.height), new Vector2(0.0f, 0.0f), 100.0f);
                                instChat.transform.GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                                perfilIrudiLista.Add(spriteToUse);
                            }
                            else
                            {
                                instChat.transform.GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
                                perfilIrudiLista.Add(principal.spriteToUseDefault);
                                instChat.transform.GetChild(0).GetComponent<Image>().preserveAspect = true;
                            }

                        }
                        var stoparg = new TimeSpan(DateTime.Now.Ticks);
                        batura = batura + (stoparg.Subtract(startarg).TotalMilliseconds);
                    }
                    else
                    {
                        instChat.transform.GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
                        perfilIrudiLista.Add(principal.spriteToUseDefault);
                        instChat.transform.GetChild(0).GetComponent<Image>().preserveAspect = true;
                    }
                    if (listChatData.d[i].leido)
                    {
                        //Ikusita
                        instChat.transform.GetChild(0).GetChild(1).gameObject.SetActive(false);
                    }
                    else
                    {
                        //Ikusi gabe
                        instChat.transform.GetChild(0).GetChild(1).gameObject.SetActive(true);
                        igabe = true;
                    }
                    instChat.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = listChatData.d[i].nombre.Replace("ComIlla", "\"");
                    instChat.transform.SetParent(ContainerLista.transform, false);
                }
            }
        }
        // The indicator reflects only the rows built by this call. When nothing parsed, igabe
        // stays false and the indicator is hidden.
        if (igabe)
        {
            PanelGeneral.transform.GetChild(1).GetChild(1).GetChild(2).gameObject.SetActive(true);
        }
        else
        {
            PanelGeneral.transform.GetChild(1).GetChild(1).GetChild(2).gameObject.SetActive(false);
        }

        amaituta = amaituta + 1;
    }

    /// <summary>
    /// Opens the conversation with another user, codEspecialista, or loads an older page of it when
    /// startIndex is above 0. In order, it resolves the other party's avatar, checks blocking both
    /// ways, the specialist role and the union state, gets the consultation code, renders 30
    /// messages per page and fills in the response time. It then names and shows PanelConsulta and,
    /// when the conversation exists, marks it as seen. It ends by hiding the loading panel that
    /// OnClick showed.
    /// </summary>
    private IEnumerator loadConsultaEspecialistaUsu(string codEspecialista, string nombreEspecialista, int startIndex)
    {
        // Empty placeholder kept when Datos_Usuario does not parse, so the two header images are
        // still assigned.
        Sprite spriteAyuda = new Sprite();

        DataUsuario usuarioDatos = null;
        UnityWebRequest wloadusuario = UnityWebRequest.Get(user.mainPath + "Datos_Usuario?codUsuario=" + codEspecialista);
        yield return wloadusuario.SendWebRequest();

        string temp = wloadusuario.downloadHandler.text;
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
        //respuestas vacias del json

        usuarioDatos = JsonUtility.FromJson<DataUsuario>(temp);
        string avatar = string.Empty;
        if (usuarioDatos != null)
        {
            if (usuarioDatos.d.Count > 0)
            {
                // Only the first record's avatar is used.
                avatar = usuarioDatos.d[0].avatar;
            }

            string argazki = string.Empty;

            // Only the first page clears the old bubbles; later pages add older messages above the
            // ones already shown.
            if (startIndex == 0)
            {
                for (int i = 0; i < ContainerMensajes.transform.childCount; i++)
                {
                    Destroy(ContainerMensajes.transform.GetChild(i).gameObject);
                }
            }

            // Same four-step avatar fallback as LoadImage, but the result goes only to spriteAyuda
            // for the two header images.
            if (avatar != string.Empty)
            {
                argazki = user.mainPathImagenes + "idcontent/usuarios/" + avatar;


                if (File.Exists(Application.persistentDataPath + "/" + avatar))
                {
                    //cargar imagen local
                    byte[] bytes = File.ReadAllBytes(("" + Application.persistentDataPath + "/" + avatar));
                    Texture2D tex2d = new Texture2D(8, 8);
                    tex2d.LoadImage(bytes);
                    Sprite spriteToUse = Sprite.Create(tex2d, new Rect(0.0f, 0.0f, tex2d.width, tex2d.height), new Vector2(0.0f, 0.0f), 100.0f);
                    spriteAyuda = spriteToUse;
                }
                else
                {
                    //cargar imagen del servidor
                    WWW www = new WWW(argazki);
                    yield return www;
                    if (www.error == null)
                    {
                        try
                        {
                            Texture2D mitexture; ;
                            try
                            {
                                mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
                                www.LoadImageIntoTexture(mitexture);
                            }
                            catch
                            {
                                mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
                                www.LoadImageIntoTexture(mitexture);
                            }
                            var bytes = mitexture.EncodeToPNG();
                            File.WriteAllBytes(Application.persistentDataPath + "/" + avatar, bytes);
                            Sprite spriteToUse = Sprite.Create(mitexture, new Rect(0.0f, 0.0f, mitexture.width, mitexture.height), new Vector2(0.0f, 0.0f), 100.0f);
                            spriteAyuda = spriteToUse;
                        }
                        catch
                        {
                            // no hago nada
                        }

                    }
                    else
                    {
                        //primero miramos si tenemos guardada la imagen por defecto
                        argazki = user.mainPathImagenes + "idcontent/usuarios/default.jpg";
                        if (File.Exists(Application.persistentDataPath + "/default.jpg"))
                        {
                            //cargar imagen local
                            byte[] bytes = File.ReadAllBytes(("" + Application.persistentDataPath + "/default.jpg"));
                            Texture2D tex2d = new Texture2D(8, 8);
                            tex2d.LoadImage(bytes);
                            Sprite spriteToUse = Sprite.Create(tex2d, new Rect(0.0f, 0.0f, tex2d.width, tex2d.height), new Vector2(0.0f, 0.0f), 100.0f);
                            spriteAyuda = spriteToUse;
                        }
                        else
                        {
                            //cargar imagen del servidor
                            WWW www2 = new WWW(argazki);
                            yield return www2;

                            Texture2D mitexture;
                            try
                            {
                                mitexture = new Texture2D(www2.texture.width, www2.texture.height, TextureFormat.RGB24, false);
                                www2.LoadImageIntoTexture(mitexture);
                            }
                            catch
                            {
                                mitexture = new Texture2D(www2.texture.width, www2.texture.height, TextureFormat.ARGB32, false);
                                www2.LoadImageIntoTexture(mitexture);
                            }
                            var bytes = mitexture.EncodeToPNG();
                            File.WriteAllBytes(Application.persistentDataPath + "/default.jpg", bytes);
                            Sprite spriteToUse = Sprite.Create(mitexture, new Rect(0.0f, 0.0f, mitexture.width, mitexture.height), new Vector2(0.0f, 0.0f), 100.0f);
                            spriteAyuda = spriteToUse;
                        }
                    }
                }
            }
            else
            {
                if (File.Exists(Application.persistentDataPath + "/default.jpg"))
                {
                    //cargar imagen local
                    byte[] bytes = File.ReadAllBytes(("" + Application.persistentDataPath + "/default.jpg"));
                    Texture2D tex2d = new Texture2D(8, 8);
                    tex2d.LoadImage(bytes);
                    Sprite spriteToUse = Sprite.Create(tex2d, new Rect(0.0f, 0.0f, tex2d.width, tex2d.height), new Vector2(0.0f, 0.0f), 100.0f);
                    spriteAyuda = spriteToUse;
                }
                else
                {
                    //cargar imagen del servidor
                    argazki = user.mainPathImagenes + "idcontent/usuarios/default.jpg";
                    WWW www2 = new WWW(argazki);
                    yield return www2;

                    Texture2D mitexture;
                    try
                    {
                        mitexture = new Texture2D(www2.texture.width, www2.texture.height, TextureFormat.RGB24, false);
                        www2.LoadImageIntoTexture(mitexture);
                    }
                    catch
                    {
                        mitexture = new Texture2D(www2.texture.width, www2.texture.height, TextureFormat.ARGB32, false);
                        www2.LoadImageIntoTexture(mitexture);
                    }
                    var bytes = mitexture.EncodeToPNG();
                    File.WriteAllBytes(Application.persistentDataPath + "/default.jpg", bytes);
                    Sprite spriteToUse = Sprite.Create(mitexture, new Rect(0.0f, 0.0f, mitexture.width, mitexture.height), new Vector2(0.0f, 0.0f), 100.0f);
                    spriteAyuda = spriteToUse;
                }
            }
        }

        // guardo la foto del usuario en el panel de conversacion
        PanelConsulta.transform.GetChild(1).GetChild(0).GetComponent<Image>().sprite = spriteAyuda;
        // guardo la foto del usuario tambien en el panel de denuncia
        PanelConsulta.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = spriteAyuda;

        // miro si estas bloqueado con ese amigo o no y si esta segun eso asigno al boton una funcion u otra
        UnityWebRequest wamigoBloqueado = UnityWebRequest.Get(user.mainPath + "Comprobar_Usuario_consulta?codUsuario=" + user.codigo + "&codAmigo=" + codEspecialista);
        // The first check asks from the logged-in user's side towards the other party; the second
        // request swaps the two codes.
        yield return wamigoBloqueado.SendWebRequest();
        string tempBl = wamigoBloqueado.downloadHandler.text;

        wamigoBloqueado = UnityWebRequest.Get(user.mainPath + "Comprobar_Usuario_consulta?codUsuario=" + codEspecialista + "&codAmigo=" + user.codigo);
        yield return wamigoBloqueado.SendWebRequest();
        string tempBl2 = wamigoBloqueado.downloadHandler.text;

        string egoera = string.Empty;
        string role = string.Empty;

        // per defecte hasiera batetan jarriko dugu bloqueatu botoia
        PanelConsulta.transform.GetChild(1).GetChild(2).name = "bBloquear" + "-" + codEspecialista;
        // Defaults before the checks: the button is named bBloquear and the overlay is hidden, so
        // only a True in the first answer changes them.
        PanelBloqueado.SetActive(false);

        // bloqueado directamente por el user (azul en el grifo)
        if (tempBl.Contains("True"))
        {
            // The state comes from substring checks in this order. True in the first answer gives
            // blokeatua, and ezlaguna gives ezlaguna. False defers to the second answer, where
            // False gives laguna and ezlaguna gives eskaera. Any other combination leaves egoera
            // empty.
            egoera = "blokeatua";
            // se muestra el panel de bloqueado
            PanelBloqueado.SetActive(true);
            // cambiamos el boton de bloquear a desbloquear, pero sin cambiar la funcion de bloquear a la de desbloquear por si lo vuelve a pulsar
            PanelConsulta.transform.GetChild(1).GetChild(2).name = "bDesbloquear" + "-" + codEspecialista;
        }
        else if (tempBl.Contains("ezlaguna"))
        {
            // no es laguna
            egoera = "ezlaguna";
        }
        else if (tempBl.Contains("False"))
        {
            // lo miramos desde el otro lado
            // bloqueado indirecamente (azul en el rayo)
            if (tempBl2.Contains("False"))
            {
                // ambos son lagunas => Estan logueados pueden mandarse mensajes
                egoera = "laguna";
            }
            else if (tempBl2.Contains("ezlaguna"))
            {
                // no es laguna el que esta logeado
                egoera = "eskaera";
            }
            // el caso de que el que esta logeado este bloqueado por el esta contemplado en el primer if
        }
        // miramos el del especialista
        UnityWebRequest wEspecialista = UnityWebRequest.Get(user.mainPath + "Comprobar_Especialista" + "?codUsuario=" + user.codigo);
        yield return wEspecialista.SendWebRequest();
        string temEspecialista = wEspecialista.downloadHandler.text;

        if (temEspecialista.Contains("espezialista"))
        {
            // Any answer containing espezialista counts as a specialist; everything else,
            // including an empty answer, becomes ezespezialista.
            role = "espezialista";
        }
        else
        {
            role = "ezespezialista";
        }

        // miramos la egoeraUnion
        UnityWebRequest wamigoEgoeraUnion = UnityWebRequest.Get(user.mainPath + "Get_EgoeraUnion?codUsuario=" + user.codigo + "&codAmigo=" + codEspecialista);
        yield return wamigoEgoeraUnion.SendWebRequest();
        string egoeraunion = wamigoEgoeraUnion.downloadHandler.text;

        // Normalised by substring in the order shown, with the first match winning; anything
        // unmatched becomes ezlagunaUnion.
        if (egoeraunion.Contains("lagunaUnion"))
        {
            egoeraunion = "lagunaUnion";
        }
        else if (egoeraunion.Contains("eskaeraUnion"))
        {
            egoeraunion = "eskaeraUnion";
        }
        else if (egoeraunion.Contains("blokeatua"))
        {
            egoeraunion = "blokeatua";
        }
        else
        {
            egoeraunion = "ezlagunaUnion";
        }

        // Packs the state into the header button name as bUsuario-code-egoera-role-egoeraunion. An
        // empty egoera leaves two hyphens in a row, and Split keeps that empty part, so the
        // positions of the later values stay the same.
        PanelConsulta.transform.GetChild(1).GetChild(0).name = "bUsuario" + "-" + codEspecialista + "-" + egoera + "-" + role + "-" + egoeraunion;
        PanelConsulta.transform.GetChild(1).GetChild(1).GetComponent<Text>().text = nombreEspecialista.Replace("ComIlla", "\"");
        UnityWebRequest wloadCod = UnityWebRequest.Get(user.mainPath + "Get_Cod_Consulta" + "?codUsuario=" + user.codigo + "&codEspecialista=" + codEspecialista);
        yield return wloadCod.SendWebRequest();
        string tempCode = wloadCod.downloadHandler.text;
        // This chain skips Principal's helpers and the escaped \n step, since the answer is
        // reduced to a bare code below.
        tempCode = tempCode.Replace("\r\n", "saltoLinea");
        tempCode = tempCode.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        tempCode = tempCode.Replace("\r", string.Empty);
        tempCode = tempCode.Replace("\t", "tabulaZioa");
        tempCode = tempCode.Replace("\\", string.Empty);
        tempCode = tempCode.Replace("]\"", "]");
        tempCode = tempCode.Replace("\"[", "[");
        //respuestas vacias del json

        // quitamos la estructura
        tempCode = tempCode.Replace("{", string.Empty).Replace("}", string.Empty);
        // Removing the braces, the quotes and d: reduces {"d":"57"} to 57 and {"d":null} to null.
        tempCode = tempCode.Replace("\"", string.Empty).Replace("d:", string.Empty);

        // Without a consultation code, no messages are requested. tempCode still goes into the
        // panel name as null, and bEnviar later reads that to create the conversation first.
        if (tempCode.Contains("null"))
        {
            //En teoria eso no puede siquiera suceder pues si no exístes no te podrás logear
        }
        else
        {
            UnityWebRequest wloadConversacion = UnityWebRequest.Get(user.mainPath + "Get_Consulta_DESC" + "?codConsulta=" + tempCode + string.Empty);
            yield return wloadConversacion.SendWebRequest();
            string tempc = wloadConversacion.downloadHandler.text;
            tempc = principal.DecodeEncodedNonAsciiCharacters(tempc);
            tempc = principal.StripHTML(tempc);
            tempc = tempc.Replace("\r\n", "saltoLinea");
            tempc = tempc.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
            tempc = tempc.Replace("\\n", "saltoLinea");
            tempc = tempc.Replace("\r", string.Empty);
            tempc = tempc.Replace("\t", "tabulaZioa");
            tempc = tempc.Replace("\\", string.Empty);
            tempc = tempc.Replace("]\"", "]");
            tempc = tempc.Replace("\"[", "[");
            //respuestas vacias del json

            listMensajesData = JsonUtility.FromJson<DataMensaje>(tempc);
            if (listMensajesData != null)
            {
                GameObject instMensaje;
                // Pages hold 30 messages, and a Siguiente button is added only when more remain
                // after a full page. With 75 messages, page 0 shows items 0 to 29 plus a button
                // for page 1. Page 2 gives 75 > 90 false and shows items 60 to 74 with no button.
                // Exactly 30 messages are shown through the else branch without a button.
                if (listMensajesData.d.Count > ((startIndex * 30) + 30))
                {
                    for (int i = (startIndex * 30); i < ((startIndex * 30) + 30); i++)
                    {
                        // yo soy usuario
                        if (listMensajesData.d[i].codUsuario == int.Parse(user.codigo))
                        {
                            // yo soy user y pongo un link
                            if (listMensajesData.d[i].link != string.Empty)
                            {
                                instMensaje = Instantiate(PrefabConsultaUsuarioLink, this.transform.position, Quaternion.identity);
                                instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().SetText(listMensajesData.d[i].link.Replace("ComIlla", "\""));
                                // The link text is placed after the first hyphen of the name, so
                                // it can be read back from the selected object's name when it is
                                // clicked.
                                instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).name = "bIrekiLink" + "-" + listMensajesData.d[i].link.Replace("ComIlla", "\"");
                                instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Button>().onClick.AddListener(() =>
                                {
                                    OnClick();
                                });
                            }
                            else if (listMensajesData.d[i].imagen != string.Empty)
                            {
                                // yo soy usuario y pongo una foto
                                instMensaje = Instantiate(PrefabConsultaUsuarioFoto, this.transform.position, Quaternion.identity);
                                var argazkic = user.mainPathImagenes + "idcontent/chat/" + listMensajesData.d[i].imagen.Replace("ComIlla", "\"");

                                // Own photos use the same persistentDataPath cache as avatars. A
                                // failed download leaves the prefab's image and no bIrekiFoto
                                // name.
                                if (File.Exists(Application.persistentDataPath + "/" + listMensajesData.d[i].imagen.Replace("ComIlla", "\"")))
                                {
                                    //cargar imagen local
                                    byte[] bytes = File.ReadAllBytes(("" + Application.persistentDataPath + "/" + listMensajesData.d[i].imagen.Replace("ComIlla", "\"")));
                                    Texture2D tex2d = new Texture2D(8, 8);
                                    tex2d.LoadImage(bytes);
                                    Sprite spriteToUse = Sprite.Create(tex2d, new Rect(0.0f, 0.0f, tex2d.width, tex2d.height), new Vector2(0.0f, 0.0f), 100.0f);
                                    instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                                    instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().preserveAspect = true;
                                    instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).name = "bIrekiFoto" + "-";
                                }
                                else
                                {
                                    //cargar imagen del servidor
                                    WWW www = new WWW(argazkic);
                                    yield return www;
                                    if (www.error == null)
                                    {
                                        Texture2D mitexture; ;
                                        try
                                        {
                                            mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
                                            www.LoadImageIntoTexture(mitexture);
                                        }
                                        catch
                                        {
                                            mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
                                            www.LoadImageIntoTexture(mitexture);
                                        }
                                        var bytes = mitexture.EncodeToPNG();
                                        File.WriteAllBytes(Application.persistentDataPath + "/" + listMensajesData.d[i].imagen.Replace("ComIlla", "\""), bytes);
                                        Sprite spriteToUse = Sprite.Create(mitexture, new Rect(0.0f, 0.0f, mitexture.width, mitexture.height), new Vector2(0.0f, 0.0f), 100.0f);
                                        instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                                        instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().preserveAspect = true;
                                        instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).name = "bIrekiFoto" + "-";
                                    }
                                }
                            }
                            else
                            {
                                // yo soy usuario y pongo una palabra
                                instMensaje = Instantiate(PrefabConsultaUsuario, this.transform.position, Quaternion.identity);
                                instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = listMensajesData.d[i].mensaje.Replace("ComIlla", "\"");
                            }
                        }
                        else  // no soy yo, sino amigo
                        {
                            // amigo con link
                            if (listMensajesData.d[i].link != string.Empty)
                            {
                                instMensaje = Instantiate(PrefabConsultaAmigoLink, this.transform.position, Quaternion.identity);
                                instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = listMensajesData.d[i].link.Replace("ComIlla", "\"");
                                instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).name = "bIrekiLink" + "-" + listMensajesData.d[i].link.Replace("ComIlla", "\"");
                                instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Button>().onClick.AddListener(() =>
                                {
                                    OnClick();
                                });
                            }
                            else if (listMensajesData.d[i].imagen != string.Empty)
                            {
                                // amigo con foto
                                instMensaje = Instantiate(PrefabConsultaAmigoFoto, this.transform.position, Quaternion.identity);
                                var argazkic = user.mainPathImagenes + "idcontent/chat/" + listMensajesData.d[i].imagen.Replace("ComIlla", "\"");

                                // The other party's photos are downloaded on every load, with no
                                // local cache, into a DXT1 texture; nothing is assigned if the
                                // download fails.
                                WWW www = new WWW(argazkic);
                                yield return www;

                                if (www.error == null)
                                {
                                    Texture2D mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.DXT1, false);
                                    www.LoadImageIntoTexture(mitexture);
                                    Sprite spriteToUse = Sprite.Create(mitexture, new Rect(0.0f, 0.0f, mitexture.width, mitexture.height), new Vector2(0.0f, 0.0f), 100.0f);
                                    instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                                    instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().preserveAspect = true;
                                    instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).name = "bIrekiFoto" + "-";
                                }
                            }
                            else
                            {
                                // amigo con palabra
                                instMensaje = Instantiate(PrefabConsultaAmigo, this.transform.position, Quaternion.identity);
                                instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = listMensajesData.d[i].mensaje.Replace("ComIlla", "\"");
                            }
                        }
                        // Each bubble becomes the first child, so the last message processed ends
                        // at the top of the container and the page sits above any messages already
                        // shown.
                        instMensaje.transform.SetParent(ContainerMensajes.transform, false);
                        instMensaje.transform.SetAsFirstSibling();
                    }
                    // Created after the loop and also moved to first sibling, so it sits above
                    // every bubble. bSiguienteMensajesConsulta later destroys child 0 of the
                    // container on the basis that it is this button.
                    instSiguiente = Instantiate(PrefabSiguiente, this.transform.position, Quaternion.identity);
                    // The name has the form bSiguienteMensajesConsulta-nextPage-code-name and is
                    // read back as c[1], c[2] and c[3]. After page 0 of a conversation with code
                    // 12, it starts with bSiguienteMensajesConsulta-1-12-.
                    instSiguiente.transform.GetChild(0).name = "bSiguienteMensajesConsulta" + "-" + (startIndex + 1) + "-" + codEspecialista + "-" + nombreEspecialista;
                    instSiguiente.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(() =>
                    {
                        OnClick();
                    });
                    instSiguiente.transform.SetParent(ContainerMensajes.transform, false);
                    instSiguiente.transform.SetAsFirstSibling();
                }
                else
                {
                    for (int i = (startIndex * 30); i < listMensajesData.d.Count; i++)
                    {
                        // yo soy usuario
                        if (listMensajesData.d[i].codUsuario == int.Parse(user.codigo))
                        {
                            // yo soy user y pongo un link
                            if (listMensajesData.d[i].link != string.Empty)
                            {
                                instMensaje = Instantiate(PrefabConsultaUsuarioLink, this.transform.position, Quaternion.identity);
                                instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().SetText(listMensajesData.d[i].link.Replace("ComIlla", "\""));
                                instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).name = "bIrekiLink" + "-" + listMensajesData.d[i].link.Replace("ComIlla", "\"");
                                instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Button>().onClick.AddListener(() =>
                                {
                                    OnClick();
                                });
                            }
                            else if (listMensajesData.d[i].imagen != string.Empty)
                            {
                                // yo soy usuario y pongo una foto
                                instMensaje = Instantiate(PrefabConsultaUsuarioFoto, this.transform.position, Quaternion.identity);
                                var argazkic = user.mainPathImagenes + "idcontent/chat/" + listMensajesData.d[i].imagen.Replace("ComIlla", "\"");

                                if (File.Exists(Application.persistentDataPath + "/" + listMensajesData.d[i].imagen.Replace("ComIlla", "\"")))
                                {
                                    //cargar imagen local
                                    byte[] bytes = File.ReadAllBytes(("" + Application.persistentDataPath + "/" + listMensajesData.d[i].imagen.Replace("ComIlla", "\"")));
                                    Texture2D tex2d = new Texture2D(8, 8);
                                    tex2d.LoadImage(bytes);
                                    Sprite spriteToUse = Sprite.Create(tex2d, new Rect(0.0f, 0.0f, tex2d.width, tex2d.height), new Vector2(0.0f, 0.0f), 100.0f);
                                    instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                                    instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().preserveAspect = true;
                                    instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).name = "bIrekiFoto" + "-";
                                }
                                else
                                {
                                    //cargar imagen del servidor
                                    WWW www = new WWW(argazkic);
                                    yield return www;
                                    if (www.error == null)
                                    {
                                        Texture2D mitexture; ;
                                        try
                                        {
                                            mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
                                            www.LoadImageIntoTexture(mitexture);
                                        }
                                        catch
                                        {
                                            mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
                                            www.LoadImageIntoTexture(mitexture);
                                        }
                                        var bytes = mitexture.EncodeToPNG();
                                        File.WriteAllBytes(Application.persistentDataPath + "/" + listMensajesData.d[i].imagen.Replace("ComIlla", "\""), bytes);
                                        Sprite spriteToUse = Sprite.Create(mitexture, new Rect(0.0f, 0.0f, mitexture.width, mitexture.height), new Vector2(0.0f, 0.0f), 100.0f);
                                        instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                                        instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().preserveAspect = true;
                                        instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).name = "bIrekiFoto" + "-";
                                    }
                                }
                            }
                            else
                            {
                                // yo soy usuario y pongo una palabra
                                instMensaje = Instantiate(PrefabConsultaUsuario, this.transform.position, Quaternion.identity);
                                instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = listMensajesData.d[i].mensaje.Replace("ComIlla", "\"");
                            }
                        }
                        else  // no soy yo, sino amigo
                        {
                            // amigo con link
                            if (listMensajesData.d[i].link != string.Empty)
                            {
                                instMensaje = Instantiate(PrefabConsultaAmigoLink, this.transform.position, Quaternion.identity);
                                instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = listMensajesData.d[i].link.Replace("ComIlla", "\"");
                                instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).name = "bIrekiLink" + "-" + listMensajesData.d[i].link.Replace("ComIlla", "\"");
                                instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Button>().onClick.AddListener(() =>
                                {
                                    OnClick();
                                });
                            }
                            else if (listMensajesData.d[i].imagen != string.Empty)
                            {
                                // amigo con foto
                                instMensaje = Instantiate(PrefabConsultaAmigoFoto, this.transform.position, Quaternion.identity);
                                var argazkic = user.mainPathImagenes + "idcontent/chat/" + listMensajesData.d[i].imagen.Replace("ComIlla", "\"");

                                WWW www = new WWW(argazkic);
                                yield return www;

                                if (www.error == null)
                                {
                                    Texture2D mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.DXT1, false);
                                    www.LoadImageIntoTexture(mitexture);
                                    Sprite spriteToUse = Sprite.Create(mitexture, new Rect(0.0f, 0.0f, mitexture.width, mitexture.height), new Vector2(0.0f, 0.0f), 100.0f);
                                    instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                                    instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().preserveAspect = true;
                                    instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).name = "bIrekiFoto" + "-";
                                }
                            }
                            else
                            {
                                // amigo con palabra
                                instMensaje = Instantiate(PrefabConsultaAmigo, this.transform.position, Quaternion.identity);
                                instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = listMensajesData.d[i].mensaje.Replace("ComIlla", "\"");
                            }
                        }
                        instMensaje.transform.SetParent(ContainerMensajes.transform, false);
                        instMensaje.transform.SetAsFirstSibling();
                    }
                }
            }
        }


        //------------
        //tiempo de respuesta del espezialista
        if (user.roleCod != "2")
        {
            // Non-"2" users read the response time from the loaded specialist list, so
            // especialistaDatos must already be filled; roleCod "2" users ask the server for their
            // own time instead.
            PanelConsulta.transform.GetChild(4).GetChild(0).gameObject.GetComponent<Text>().text = GetTiempoRespuesta(codEspecialista);
        }
        else
        {
            UnityWebRequest wloadTiempoRespuesta = UnityWebRequest.Get(user.mainPath + "GetTiempoRespuesta?codEspecialista=" + user.codigo);
            yield return wloadTiempoRespuesta.SendWebRequest();
            string tempTiempoRespuesta = wloadTiempoRespuesta.downloadHandler.text;

            tempTiempoRespuesta = tempTiempoRespuesta.Replace("\r\n", "saltoLinea");
            tempTiempoRespuesta = tempTiempoRespuesta.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
            tempTiempoRespuesta = tempTiempoRespuesta.Replace("\r", string.Empty);
            tempTiempoRespuesta = tempTiempoRespuesta.Replace("\t", "tabulaZioa");
            tempTiempoRespuesta = tempTiempoRespuesta.Replace("\\", string.Empty);
            tempTiempoRespuesta = tempTiempoRespuesta.Replace("]\"", "]");
            tempTiempoRespuesta = tempTiempoRespuesta.Replace("\"[", "[");
            //respuestas vacias del json

            tempTiempoRespuesta = tempTiempoRespuesta.Replace("{", string.Empty).Replace("}", string.Empty);
            tempTiempoRespuesta = tempTiempoRespuesta.Replace("\"", string.Empty).Replace("d:", string.Empty);

            // The text is shown only when the stripped answer is neither empty nor contains null;
            // otherwise the label keeps its previous text.
            if (!tempTiempoRespuesta.Contains("null") && tempTiempoRespuesta != string.Empty)
            {
                PanelConsulta.transform.GetChild(4).GetChild(0).gameObject.GetComponent<Text>().text = tempTiempoRespuesta;
            }
        }
        //--------------

        yield return null;

        // For example Consulta-57-12, or Consulta-null-12 when no conversation exists yet.
        // bEnviar, onClickPago and the block handlers rely on this name.
        PanelConsulta.name = "Consulta" + "-" + tempCode + "-" + codEspecialista;
        PanelConsulta.SetActive(true);

        // Only an existing consultation is marked: Set_visto_consulta for this user, then
        // update_consulta_leido to clear the list's unread flag.
        if (tempCode != "null")
        {
            if (PanelConsulta.activeSelf)
            {
                // se pone todos los mensajes vistos
                UnityWebRequest wsetVisto = UnityWebRequest.Get(user.mainPath + "Set_visto_consulta?codConsulta=" + tempCode + "&codUsuario=" + user.codigo);
                yield return wsetVisto.SendWebRequest();
            }
            //cogemos codigo cansoulata para ponerla visualizada y quitar el redondo amarillo de la lista
            UnityWebRequest wUpdateConv = UnityWebRequest.Get(user.mainPath + "update_consulta_leido?codConsulta=" + tempCode + string.Empty);
            yield return wUpdateConv.SendWebRequest();

            if (listMensajesData != null)
            {
                // Empties ContainerLista once the conversation is open; the next list load
                // rebuilds it.
                for (int k = 0; k < ContainerLista.transform.childCount; k++)
                {
                    Destroy(ContainerLista.transform.GetChild(k).gameObject);
                }
                //bilatu nirea zenien posiziona
                bool aurkitua = false;
                int i = 0;
                // Leaves i at the index of the first message whose codAmigo equals
                // codEspecialista, or at Count when none does.
                while (!aurkitua && i < listMensajesData.d.Count)
                {
                    if (codEspecialista == listMensajesData.d[i].codAmigo.ToString())
                    {
                        aurkitua = true;
                    }
                    else
                    {
                        i++;
                    }
                }
                if (listMensajesData.d.Count > 0)
                {
                    // Only set when the conversation has at least one message.
                    cod = listMensajesData.d[0].codConversacion;
                }
            }
        }
        // Hides the loading panel that bEspecialista or bConsulta showed. This is reached on every
        // path, including a failed parse.
        principal.PanelCargandoFalse();
    }

    /// <summary>
    /// Creates the consultation with codAmigo when PanelConsulta's name still holds null, then
    /// sends the pending message into it and reloads the list. The insert answer is stripped like
    /// Get_Cod_Consulta, so {"d":"57"} becomes 57. If it does not parse as an int, the catch skips
    /// both the rename and the send, but the list is still reloaded.
    /// </summary>
    public IEnumerator SortuElkarrizketa(int codAmigo)
    {
        UnityWebRequest wInsertConversacion = UnityWebRequest.Get(user.mainPath + "Insert_Lista_Consulta?codUsuario=" + user.codigo + "&codAmigo=" + codAmigo);
        yield return wInsertConversacion.SendWebRequest();
        string temp = wInsertConversacion.downloadHandler.text;
        try
        {
            temp = temp.Replace("{", string.Empty).Replace("}", string.Empty);
            temp = temp.Replace("\"", string.Empty).Replace("d:", string.Empty);
            // Renaming first means later sends use the new code instead of creating another
            // consultation.
            PanelConsulta.name = "Consulta" + "-" + int.Parse(temp) + "-" + codAmigo;
            // Started, not awaited, so the send runs alongside the list reload below.
            StartCoroutine(sendMensaje(int.Parse(temp), codAmigo));
        }
        catch
        {
        }
        //actualizar lista elkarrizketa
        yield return StartCoroutine(loadListaConsulta(0));

        yield return null;
    }

    /// <summary>
    /// Sends the drafted message into consultation codConsulta after checking blocking in both
    /// directions again, since either side may have blocked while the chat was open. When either
    /// side is blocked, the overlay shows and nothing is sent. When both answers contain False or
    /// ezlaguna and there is any content, the draft is shown as a bubble and posted to
    /// Insert_Mensaje_Consulta, then the consultation is updated and the list reloaded.
    /// </summary>
    public IEnumerator sendMensaje(int codConsulta, int codAmigo)
    {
        //miro de nuevo por si me ha bloqueado al abrir el chat y tardar mucho en escribir
        UnityWebRequest wamigoBloqueado = UnityWebRequest.Get(user.mainPath + "Comprobar_Usuario_consulta?codUsuario=" + user.codigo + "&codAmigo=" + codAmigo);
        yield return wamigoBloqueado.SendWebRequest();
        string tempBl = wamigoBloqueado.downloadHandler.text;

        // si el amigo me ha bloqueado
        wamigoBloqueado = UnityWebRequest.Get(user.mainPath + "Comprobar_Usuario_consulta?codUsuario=" + codAmigo + "&codAmigo=" + user.codigo);
        yield return wamigoBloqueado.SendWebRequest();
        string tempBl2 = wamigoBloqueado.downloadHandler.text;

        // si no estoy bloqueado por el y el lo ha cancelado
        if (tempBl.Contains("True") || tempBl2.Contains("True"))
        {
            // no dejo mandar ningun mensaje
            PanelBloqueado.SetActive(true);

            // si el amigo me ha bloqueado cambio de boton de bloquear a desbloquear
            if (tempBl.Contains("True"))
            {
                //cambiamos el boton de bloquear a desbloquear, pero sin cambiar la funcion de bloquear a la de desbloquear por si lo vuelve a pulsar
                PanelConsulta.transform.GetChild(1).GetChild(2).gameObject.SetActive(true);
                // Blocked by the logged-in user: the button becomes bDesbloquear, in the same tint
                // blokeatuLaguna uses. When the block comes only from the other side, the button
                // is hidden instead.
                PanelConsulta.transform.GetChild(1).GetChild(2).GetComponent<Image>().color = new Color32(242, 152, 153, 255);
                PanelConsulta.transform.GetChild(1).GetChild(2).name = "bDesbloquear" + "-" + codAmigo;
            }
            else
            {
                // ocultamos los botones de bloquear y desbloquear
                PanelConsulta.transform.GetChild(1).GetChild(2).gameObject.SetActive(false);
            }
        }
        else if (tempBl.Contains("False") || tempBl.Contains("ezlaguna"))
        {
            // si no estoy bloqueado
            if (tempBl2.Contains("False") || tempBl2.Contains("ezlaguna"))
            {
                // muestro el boton de bloquear y el botn de desbloquear
                PanelConsulta.transform.GetChild(1).GetChild(2).gameObject.SetActive(true);
                // Neither side blocked: white button named bBloquear and the overlay hidden, the
                // same state desBlokeatuLaguna leaves.
                PanelConsulta.transform.GetChild(1).GetChild(2).GetComponent<Image>().color = new Color32(255, 255, 255, 255);
                // y oculto el panel de bloqueado por ellos
                PanelBloqueado.SetActive(false);
                PanelConsulta.transform.GetChild(1).GetChild(2).name = "bBloquear" + "-" + codAmigo;

                // Any one of text, link, image or video is enough to send.
                if (mezuBerria.text != string.Empty || linkBerria.text != string.Empty || irudiBerria != string.Empty || bideoBerria != string.Empty)
                {
                    string mezua = mezuBerria.text;
                    string link = string.Empty;
                    string video = string.Empty;

                    link = linkBerria.text;
                    string imagen = irudiBerria;
                    video = bideoBerria;

                    //----
                    mezuBerria.text = string.Empty;
                    // The drafts are copied and cleared before the request, so a second call while
                    // it runs finds nothing to send.
                    linkBerria.text = string.Empty;
                    irudiBerria = string.Empty;
                    bideoBerria = string.Empty;
                    //----
                    GameObject instMensaje = null;
                    // Only a link bubble or a text bubble is shown locally; an image-only or
                    // video-only message shows a text bubble with empty text.
                    if (link != string.Empty)
                    {
                        instMensaje = Instantiate(PrefabConsultaUsuarioLink, this.transform.position, Quaternion.identity);
                        instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().SetText(link);
                        instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).name = "bIrekiLink" + "-" + link;
                        instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Button>().onClick.AddListener(() =>
                        {
                            OnClick();
                        });
                        // Appended at the end, unlike loaded pages, which insert at the start.
                        instMensaje.transform.SetParent(ContainerMensajes.transform, false);
                    }
                    else
                    {
                        instMensaje = Instantiate(PrefabConsultaUsuario, this.transform.position, Quaternion.identity);
                        instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = mezua;
                        instMensaje.transform.SetParent(ContainerMensajes.transform, false);
                    }
                    //enviar bidea
                    UnityWebRequest wenviarMensaje = UnityWebRequest.Get(user.mainPath + "Insert_Mensaje_Consulta" + "?codConsulta=" + codConsulta + "&codUsuario=" + user.codigo + "&codAmigo=" + codAmigo + "&mensaje=" + UnityWebRequest.EscapeURL(mezua) + "&link=" + UnityWebRequest.EscapeURL(link) + "&imagen=" + imagen + "&video=" + video);
                    yield return wenviarMensaje.SendWebRequest();
                    irudiBerria = string.Empty;
                    //actualizar conversacion
                    UnityWebRequest wUpdateConversacion = UnityWebRequest.Get(user.mainPath + "Update_Consulta" + "?codConsulta=" + codConsulta + "&codUsuario=" + user.codigo);
                    // Update_Consulta runs only after the insert has answered, and the list reload
                    // only after that.
                    yield return wUpdateConversacion.SendWebRequest();

                    // volver a cargar la lista del especialista
                    yield return StartCoroutine(loadListaConsulta(0));
                }
            }
        }
    }

    /// <summary>
    /// Linear search of especialistaDatos by codigo; setting i to Count ends the loop at the first
    /// match. Returns an empty string when nothing matches.
    /// </summary>
    private string GetTiempoRespuesta(string codEspecialista)
    {
        string tiempo = string.Empty;
        for (int i = 0; i < especialistaDatos.d.Count; i++)
        {
            if (especialistaDatos.d[i].codigo == codEspecialista)
            {
                tiempo = especialistaDatos.d[i].tiempoRespuesta;
                i = especialistaDatos.d.Count;
            }
        }
        return tiempo;
    }

    /// <summary>
    /// Single click handler for this screen. The selected object's name is split on '-': c[0] picks
    /// the action and the remaining parts carry its arguments, so bConsulta-12-X gives code 12 and
    /// the name X. Names without a matching case do nothing. Layout cases set the top offset of the
    /// lists so they clear the header (-100 or -200) or the search bar (100 further down).
    /// </summary>
    public void OnClick()
    {
        UTNotifications.Manager manager = UTNotifications.Manager.Instance;

        string button = EventSystem.current.currentSelectedGameObject.name;
        string[] c = button.Split('-');
        switch (c[0])
        {
            // Switches to the consultation list and hides the search button of the Usu panel at
            // child 4>1.
            case "bConsultas":
                CargarConsultas();
                if (PanelConsultasUsu.activeSelf)
                {
                    PanelConsultasUsu.transform.GetChild(4).GetChild(1).gameObject.SetActive(false);
                }
                break;
            case "bEspecialistas":
                // GetEspecialistas is the endpoint name that LoadEspecialistas appends to
                // user.mainPath.
                string consulta = "GetEspecialistas";

                CargarEspecialistas(consulta);
                if (PanelConsultasUsu.activeSelf)
                {
                    // el boton de bilatu del panel de Consultas
                    PanelConsultasUsu.transform.GetChild(4).GetChild(1).gameObject.SetActive(true);
                }
                break;
            // Opens a conversation from a specialist row named bEspecialista-codigo-nombre. The
            // loading panel stays up until loadConsultaEspecialistaUsu ends, and the lists move
            // down to leave room for the conversation header.
            case "bEspecialista":
                VaciarPantalla();
                principal.PanelCargandoTrue();
                if (PanelConsultasEsp.activeSelf)
                {
                    // On the specialist-role panel, child 4>1 is shown and child 4>2 hidden while
                    // the conversation is open.
                    PanelConsultas.transform.GetChild(4).GetChild(1).gameObject.SetActive(true);
                    PanelConsultas.transform.GetChild(4).GetChild(2).gameObject.SetActive(false);
                }
                StartCoroutine(loadConsultaEspecialistaUsu(c[1], c[2], 0));
                // oculto el boton de mi perfil
                bMiPerfil.SetActive(false);

                // EspConsulta está activo y lo oculto
                if (PanelConsultas.transform.GetChild(3).gameObject.activeSelf)
                {
                    // Child 3 of the role panel is hidden while the conversation is open.
                    PanelConsultas.transform.GetChild(3).gameObject.SetActive(false); // se oculta EspConsulta
                }
                if (user.roleCod == "2")
                {
                    if (listScroll == null)
                    {
                        listScroll = PanelConsultas.transform.GetChild(0).GetComponent<RectTransform>();
                    }
                    listScroll.offsetMax = new Vector2(listScroll.offsetMax.x, -100); // para la listaChat
                }
                else
                {
                    if (listScrollEsp == null)
                    {
                        listScrollEsp = PanelConsultas.transform.GetChild(1).GetComponent<RectTransform>();
                    }
                        // Only lists that are active are moved.
                        if (listScrollEsp.gameObject.activeSelf)
                    {
                        listScrollEsp.offsetMax = new Vector2(listScrollEsp.offsetMax.x, -200); // para la consulta con espezialista
                    }
                    if (listScrollConsultas == null)
                    {
                        listScrollConsultas = PanelConsultas.transform.GetChild(2).GetComponent<RectTransform>();
                    }
                        if (listScrollConsultas.gameObject.activeSelf)
                    {
                        listScrollConsultas.offsetMax = new Vector2(listScrollConsultas.offsetMax.x, -200); // para la consulta con espezialista
                    }
                    // Child 0 of the role panel gets a -100 top offset and a height of 100 units.
                    RectTransform zerrenda = PanelConsultas.transform.GetChild(0).GetComponent<RectTransform>();
                    zerrenda.offsetMax = new Vector2(zerrenda.offsetMax.x, -100); // para la listaChat
                    zerrenda.sizeDelta = new Vector2(zerrenda.sizeDelta.x, 100); // para la listaChat
                }
                break;
            // Opens a conversation from a consultation row named bConsulta-codAmigo-nombre. It
            // differs from bEspecialista in which header children it shows and in clearing the
            // bubbles right away.
            case "bConsulta":
                VaciarPantalla();
                principal.PanelCargandoTrue();
                if (user.roleCod == "2")
                {
                    // For roleCod "2" the header switches child 2>1 on and child 2>2 off.
                    PanelConsultas.transform.GetChild(2).GetChild(1).gameObject.SetActive(true);
                    PanelConsultas.transform.GetChild(2).GetChild(2).gameObject.SetActive(false);
                    StartCoroutine(loadConsultaEspecialistaUsu(c[1], c[2], 0));
                }
                else
                {
                    PanelConsultas.transform.GetChild(4).GetChild(1).gameObject.SetActive(true);
                    StartCoroutine(loadConsultaEspecialistaUsu(c[1], c[2], 0));
                }
                // Clears the bubbles at once instead of waiting for the first page to arrive.
                for (int i = 0; i < ContainerMensajes.transform.childCount; i++)
                {
                    Destroy(ContainerMensajes.transform.GetChild(i).gameObject);
                }
                // oculto el boton de mi perfil
                bMiPerfil.SetActive(false);

                if (user.roleCod == "2")
                {

                    if (listScroll == null)
                    {
                        listScroll = PanelConsultas.transform.GetChild(0).GetComponent<RectTransform>();
                    }
                    listScroll.offsetMax = new Vector2(listScroll.offsetMax.x, -100); // para la listaChat
                }
                else
                {
                    if (listScrollEsp == null)
                    {
                        listScrollEsp = PanelConsultas.transform.GetChild(1).GetComponent<RectTransform>();
                    }
                    listScrollEsp.offsetMax = new Vector2(listScrollEsp.offsetMax.x, -200); // para la consulta con espezialista
                    if (listScrollConsultas == null)
                    {
                        listScrollConsultas = PanelConsultas.transform.GetChild(2).GetComponent<RectTransform>();
                    }
                    listScrollConsultas.offsetMax = new Vector2(listScrollConsultas.offsetMax.x, -200); // para la consulta con espezialista
                    RectTransform zerrenda = PanelConsultas.transform.GetChild(0).GetComponent<RectTransform>();
                    zerrenda.offsetMax = new Vector2(zerrenda.offsetMax.x, -100); // para la listaChat
                    zerrenda.sizeDelta = new Vector2(zerrenda.sizeDelta.x, 100); // para la listaChat
                }
                break;
            case "bEnviar":
                // Only the text of PanelConsulta's input at child 2>0 decides whether anything is
                // sent; blank or whitespace-only text does nothing.
                if (PanelConsulta.transform.GetChild(2).GetChild(0).GetComponent<InputField>().text.Trim().Length > 0)
                {

                    // A non-"2" user with zero tokens gets the purchase pop-up instead of a send.
                    if (user.roleCod != "2" && user.tokens == 0)
                    {
                        GameObject myPopUpTokens = Instantiate(prefabPopUpTokens, transform.position, Quaternion.identity);
                        myPopUpTokens.name = "PopUpTokens";
                        myPopUpTokens.transform.SetParent(PanelConsultas.transform.parent, false);
                    }
                    else
                    {
                        if (user.roleCod != "2")
                        {
                            // The token is spent before sending. When the balance reaches 0, the
                            // counter switches to its no-token state; for example, 1 token becomes
                            // 0 and child 0 shows.
                            user.tokens--;
                            if (user.tokens == 0)
                            {
                                PanelConsulta.transform.GetChild(2).GetChild(1).GetChild(0).gameObject.SetActive(true);
                                PanelConsulta.transform.GetChild(2).GetChild(1).GetChild(1).gameObject.SetActive(false);
                                PanelConsulta.transform.GetChild(2).GetChild(1).GetChild(2).gameObject.SetActive(false);
                            }
                            else
                            {
                                PanelConsulta.transform.GetChild(2).GetChild(1).GetChild(0).gameObject.SetActive(false);
                                PanelConsulta.transform.GetChild(2).GetChild(1).GetChild(1).gameObject.SetActive(true);
                                PanelConsulta.transform.GetChild(2).GetChild(1).GetChild(2).gameObject.SetActive(false);
                                PanelConsulta.transform.GetChild(2).GetChild(1).GetChild(1).GetChild(3).GetComponent<Text>().text = "(" + user.tokens.ToString();
                            }
                        }
                        // A null code in the panel name means the consultation does not exist yet,
                        // so it is created first and the message is sent from there.
                        if (PanelConsulta.name.Split('-')[1] == "null")
                        {
                            StartCoroutine(SortuElkarrizketa(int.Parse(PanelConsulta.name.Split('-')[2])));
                        }
                        else
                        {
                            StartCoroutine(sendMensaje(int.Parse(PanelConsulta.name.Split('-')[1]), int.Parse(PanelConsulta.name.Split('-')[2])));
                        }
                        // Reports the new balance to the server after the decrement.
                        if (user.roleCod != "2")
                        {
                            // actualizo los tokens del usuario
                            StartCoroutine(ActualizarTokens());
                        }
                    }
                }
                break;
            //POPUP TOKENS
            case "bCancelarTokens":
                // Removes the pop-up created by bEnviar, found by its name under the role panel's
                // parent.
                Destroy(PanelConsultas.transform.parent.Find("PopUpTokens").gameObject);
                break;
            //----------
            //botones especialistak
            case "bBloquear":
                // Only opens the confirmation; the block itself happens on bAceptarBloquear.
                PopUpBloquear.SetActive(true);
                break;
            case "bDesbloquear":
                PopUpDesBloquear.SetActive(true);
                break;
            //bloquear o denunciar en especialistas
            case "bAceptarBloquear":
                StartCoroutine(blokeatuLaguna());
                break;
            case "bCancelarBloquear":
                // Cancelling restores the pop-up's default toggles and empty text before closing
                // it.
                resetBloqueo();
                PopUpBloquear.SetActive(false);
                break;
            //desbloquear o cancelar las segundas oportunidades
            case "bAceptarDesBloquear":
                StartCoroutine(desBlokeatuLaguna());
                break;
            case "bCancelarDesBloquear":
                resetBloqueo();
                PopUpDesBloquear.SetActive(false);
                break;
            //----------
            //buscador
            case "bBilatu":
                if (user.roleCod == "2")
                {
                    // Opening the search bar lowers the lists 100 units further than their normal
                    // offset.
                    listScroll.offsetMax = new Vector2(listScroll.offsetMax.x, -200); // para el buscador
                }
                else
                {
                    listScrollEsp.offsetMax = new Vector2(listScrollEsp.offsetMax.x, -300); // para el buscador
                    listScrollConsultas.offsetMax = new Vector2(listScrollConsultas.offsetMax.x, -300);
                    RectTransform zerrenda = PanelConsultas.transform.GetChild(0).GetComponent<RectTransform>();
                    zerrenda.offsetMax = new Vector2(zerrenda.offsetMax.x, -200); // para la listaChat
                    zerrenda.sizeDelta = new Vector2(zerrenda.sizeDelta.x, 100); // para la listaChat
                }
                break;
            case "bBilatuItxi":
                // Closing the search clears the text and restores the normal offsets, but does not
                // reload the list.
                inputBilaketa.text = string.Empty;
                if (user.roleCod == "2")
                {
                    listScroll.offsetMax = new Vector2(listScroll.offsetMax.x, -100); // para la listaChat
                }
                else
                {
                    listScrollEsp.offsetMax = new Vector2(listScrollEsp.offsetMax.x, -200); // para el buscador
                    listScrollConsultas.offsetMax = new Vector2(listScrollConsultas.offsetMax.x, -200);
                    RectTransform zerrenda = PanelConsultas.transform.GetChild(0).GetComponent<RectTransform>();
                    zerrenda.offsetMax = new Vector2(zerrenda.offsetMax.x, -100); // para la listaChat
                    zerrenda.sizeDelta = new Vector2(zerrenda.sizeDelta.x, 100); // para la listaChat
                }
                break;
            case "bBuscar":
                StartCoroutine(hasiBilaketa(inputBilaketa.text));
                break;
            case "bEzabatuFiltro":
                ezabatuFiltro();
                break;
            case "bSiguienteMensajesConsulta":
                //eliminamos el botón de siguiente
                Destroy(ContainerMensajes.transform.GetChild(0).gameObject);
                // Child 0 is the Siguiente button, because it was made first sibling. c[1] is the
                // page, c[2] the code and c[3] the name, and a startIndex above 0 keeps the
                // bubbles already shown.
                StartCoroutine(loadConsultaEspecialistaUsu(c[2], c[3], int.Parse(c[1])));
                break;
        }
    }

    /// <summary>
    /// Resumes sending after the token purchase named by recibido. It closes the pop-up if it is
    /// still there, shows the counter state for the purchased pack, and sends the pending message,
    /// creating the consultation first when the panel name holds null. It does not change
    /// user.tokens, and the 1tokens case shows the no-token state rather than a count.
    /// </summary>
    public void onClickPago(string recibido, string desde)
    {
        switch (recibido)
        {
            case "1tokens":
                // Find returns null when the pop-up is already gone, and the empty catch absorbs
                // the exception that follows.
                try
                {
                    Destroy(PanelConsultas.transform.parent.Find("PopUpTokens").gameObject);
                }
                catch { }
                PanelConsulta.transform.GetChild(2).GetChild(1).GetChild(0).gameObject.SetActive(true);
                PanelConsulta.transform.GetChild(2).GetChild(1).GetChild(1).gameObject.SetActive(false);
                PanelConsulta.transform.GetChild(2).GetChild(1).GetChild(2).gameObject.SetActive(false);

                if (PanelConsulta.name.Split('-')[1] == "null")
                {
                    StartCoroutine(SortuElkarrizketa(int.Parse(PanelConsulta.name.Split('-')[2])));
                }
                else
                {
                    StartCoroutine(sendMensaje(int.Parse(PanelConsulta.name.Split('-')[1]), int.Parse(PanelConsulta.name.Split('-')[2])));
                }
                break;
            case "3tokens":
                try
                {
                    Destroy(PanelConsultas.transform.parent.Find("PopUpTokens").gameObject);
                }
                catch { }
                PanelConsulta.transform.GetChild(2).GetChild(1).GetChild(0).gameObject.SetActive(false);
                PanelConsulta.transform.GetChild(2).GetChild(1).GetChild(1).gameObject.SetActive(true);
                PanelConsulta.transform.GetChild(2).GetChild(1).GetChild(2).gameObject.SetActive(false);
                // The 3tokens and 5tokens cases both show the current user.tokens in the form (n.
                PanelConsulta.transform.GetChild(2).GetChild(1).GetChild(1).GetChild(3).GetComponent<Text>().text = "(" + user.tokens.ToString();
                if (PanelConsulta.name.Split('-')[1] == "null")
                {
                    StartCoroutine(SortuElkarrizketa(int.Parse(PanelConsulta.name.Split('-')[2])));
                }
                else
                {
                    StartCoroutine(sendMensaje(int.Parse(PanelConsulta.name.Split('-')[1]), int.Parse(PanelConsulta.name.Split('-')[2])));
                }
                break;
            case "5tokens":
                try
                {
                    Destroy(PanelConsultas.transform.parent.Find("PopUpTokens").gameObject);
                }
                catch { }
                PanelConsulta.transform.GetChild(2).GetChild(1).GetChild(0).gameObject.SetActive(false);
                PanelConsulta.transform.GetChild(2).GetChild(1).GetChild(1).gameObject.SetActive(true);
                PanelConsulta.transform.GetChild(2).GetChild(1).GetChild(2).gameObject.SetActive(false);
                PanelConsulta.transform.GetChild(2).GetChild(1).GetChild(1).GetChild(3).GetComponent<Text>().text = "(" + user.tokens.ToString();
                if (PanelConsulta.name.Split('-')[1] == "null")
                {
                    StartCoroutine(SortuElkarrizketa(int.Parse(PanelConsulta.name.Split('-')[2])));
                }
                else
                {
                    StartCoroutine(sendMensaje(int.Parse(PanelConsulta.name.Split('-')[1]), int.Parse(PanelConsulta.name.Split('-')[2])));
                }
                break;
        }

    }
    /// <summary>
    /// Closes the token pop-up for a cancel button wired straight to this method. It looks under
    /// PanelConsultasUsu's parent rather than the current role panel's parent.
    /// </summary>
    public void onClickCerraPopUpToken()
    {
        string button = EventSystem.current.currentSelectedGameObject.name;
        string[] c = button.Split('-');
        switch (c[0])
        {
            //POPUP TOKENS
            case "bCancelarTokens":
                GameObject popupt = PanelConsultasUsu.transform.parent.Find("PopUpTokens").gameObject;
                Destroy(popupt);
                break;
                //----------
        }
    }

    //funcion para buscar
    private IEnumerator hasiBilaketa(string izena)
    {
        // Search rebuilds whichever list is on show: ContainerLista for roleCod "2", otherwise the
        // consultation or specialist container according to consultasLista. All matches are shown
        // at once with no paging, each as a PrefabConsulta row named bConsulta, so a click opens
        // that conversation. The unread indicator follows the results.
        GameObject cLista;
        if (user.roleCod == "2")
        {
            cLista = ContainerLista;
        }
        else
        {
            if(consultasLista)
            {
                cLista = ContainerListaConsultas;
            }
            else
            {
                cLista = ContainerListaEsp;
            }
        }
        int znbt = cLista.transform.childCount;

        perfilIrudiLista.Clear();

        string strizena = " ";
        // A blank search sends a single space, so the nombre parameter is never empty.
        if (izena.Trim().Length > 0) { strizena = izena; }
        UnityWebRequest wloadlistaChat = UnityWebRequest.Get(user.mainPath + "Get_Lista_Consultas_Filtro?codUsuario=" + user.codigo + "&nombre=" + UnityWebRequest.EscapeURL(strizena));
        yield return wloadlistaChat.SendWebRequest();
        string temp = wloadlistaChat.downloadHandler.text;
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
        //respuestas vacias del json

        listChatData = JsonUtility.FromJson<DataConsulta>(temp);
        //igabe si la lista tiene mensajes sin leer
        bool igabe = false;
        if (listChatData != null)
        {
            // Deferred Destroy keeps childCount unchanged during this forward loop, so every old
            // row is removed.
            for (int i = 0; i < cLista.transform.childCount; i++)
            {
                Destroy(cLista.transform.GetChild(i).gameObject);
                znbt = cLista.transform.childCount;
            }


            for (int i = 0; i < listChatData.d.Count; i++)
            {
                GameObject instChat = Instantiate(PrefabConsulta, this.transform.position, Quaternion.identity);
                instChat.name = "bConsulta" + "-" + listChatData.d[i].codAmigo + "-" + listChatData.d[i].nombre;
                instChat.GetComponent<Button>().onClick.AddListener(() =>
                {
                    GameObject.Find("CargaDatosPrincipal").GetComponent<Consultas>().OnClick();
                });

                string argazki = string.Empty;
                if (listChatData.d[i].avatar != string.Empty)
                {
                    argazki = user.mainPathImagenes + "idcontent/usuarios/" + listChatData.d[i].avatar.Replace("ComIlla", "\"");
                    if (File.Exists(Application.persistentDataPath + "/" + listChatData.d[i].avatar.Replace("ComIlla", "\"")))
                    {
                        //cargar imagen local

                        byte[] bytes = File.ReadAllBytes(("" + Application.persistentDataPath + "/" + listChatData.d[i].avatar.Replace("ComIlla", "\"")));
                        Texture2D tex2d = new Texture2D(8, 8);
                        tex2d.LoadImage(bytes);
                        Sprite spriteToUse = Sprite.Create(tex2d, new Rect(0.0f, 0.0f, tex2d.width, tex2d.height), new Vector2(0.0f, 0.0f), 100.0f);
                        instChat.transform.GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                        perfilIrudiLista.Add(spriteToUse);
                    }
                    else
                    {
                        //cargar imagen del servidor
                        WWW www = new WWW(argazki);
                        yield return www;
                        if (www.error == null)
                        {
                            Texture2D mitexture; ;
                            try
                            {
                                mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
                                www.LoadImageIntoTexture(mitexture);
                            }
                            catch
                            {
                                mitexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
                                www.LoadImageIntoTexture(mitexture);
                            }

                            var bytes = mitexture.EncodeToPNG();
                            File.WriteAllBytes(Application.persistentDataPath + "/" + listChatData.d[i].avatar.Replace("ComIlla", "\""), bytes);
                            Sprite spriteToUse = Sprite.Create(mitexture, new Rect(0.0f, 0.0f, mitexture.width, mitexture.height), new Vector2(0.0f, 0.0f), 100.0f);
                            instChat.transform.GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                            perfilIrudiLista.Add(spriteToUse);
                        }
                        else
                        {
                            instChat.transform.GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
                            perfilIrudiLista.Add(principal.spriteToUseDefault);
                            instChat.transform.GetChild(0).GetComponent<Image>().preserveAspect = true;
                        }

                    }

                }
                else
                {
                    instChat.transform.GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
                    perfilIrudiLista.Add(principal.spriteToUseDefault);
                    instChat.transform.GetChild(0).GetComponent<Image>().preserveAspect = true;
                }
                if (listChatData.d[i].leido)
                {
                    //Ikusita
                    instChat.transform.GetChild(0).GetChild(1).gameObject.SetActive(false);
                }
                else
                {
                    //Ikusi gabe
                    instChat.transform.GetChild(0).GetChild(1).gameObject.SetActive(true);
                    igabe = true;
                }
                instChat.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = listChatData.d[i].nombre.Replace("ComIlla", "\"");
                instChat.transform.SetParent(cLista.transform, false);
            }
        }
        if (igabe)
        {
            PanelGeneral.transform.GetChild(1).GetChild(1).GetChild(2).gameObject.SetActive(true);
        }
        else
        {
            PanelGeneral.transform.GetChild(1).GetChild(1).GetChild(2).gameObject.SetActive(false);
        }
    }

    // quitar el filtro
    private void ezabatuFiltro()
    {
        // Clears the search: empties the input, returns the ScrollSnapRect to page 1, removes the
        // rows of the list on show and reloads it. The specialist list is reloaded for non-"2"
        // users viewing it, and the consultations otherwise.
        inputBilaketa.text = string.Empty;

        PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>().SetPage(1);

        GameObject cLista;
        if (user.roleCod == "2")
        {
            cLista = ContainerLista;
        }
        else
        {
            if (consultasLista)
            {
                cLista = ContainerListaConsultas;
            }
            else
            {
                cLista = ContainerListaEsp;
            }
        }
        int znbt = cLista.transform.childCount;
        for (int i = 0; i < cLista.transform.childCount; i++)
        {
            Destroy(cLista.transform.GetChild(i).gameObject);
            znbt = cLista.transform.childCount;
        }
        if (user.roleCod != "2" && !consultasLista)
        {
            //Espezialistak
            string consulta = "GetEspecialistas";

            CargarEspecialistas(consulta);
        }
        else
        {
            CargarConsultas();
        }
    }

    /// <summary>
    /// Shows the consultation list and loads its first page. For non-"2" users it sets the four tab
    /// children under child 0 to the exact opposite of what VaciarPantalla sets, hides the
    /// specialist list and shows the consultation container. consultasLista becomes true, so paging
    /// and search target consultations.
    /// </summary>
    private void CargarConsultas()
    {
        VaciarPantalla();
        if (user.roleCod == "2")
        {
            PanelConsultas.transform.GetChild(1).gameObject.SetActive(true);
            ContainerLista.SetActive(true);
        }
        else
        {
            PanelConsultas.transform.GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(true);
            PanelConsultas.transform.GetChild(0).GetChild(1).GetChild(0).gameObject.SetActive(false);
            PanelConsultas.transform.GetChild(0).GetChild(0).GetChild(1).gameObject.SetActive(false);
            PanelConsultas.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.SetActive(true);
            PanelConsultas.transform.GetChild(2).gameObject.SetActive(true);
            ContainerListaConsultas.SetActive(true);
            ContainerListaEsp.SetActive(false);
            PanelConsultas.transform.GetChild(1).gameObject.SetActive(false);
        }
        StartCoroutine(LoadConsultas(0));
        consultasLista = true;
    }

    /// <summary>
    /// Shows the specialist list and loads it from the endpoint named by consulta, leaving
    /// VaciarPantalla's tab state in place. consultasLista becomes false, which stops paging in
    /// LateUpdate.
    /// </summary>
    public void CargarEspecialistas(string consulta)
    {
        VaciarPantalla();
        ContainerListaConsultas.SetActive(false);
        PanelConsultas.transform.GetChild(1).gameObject.SetActive(true);
        ContainerListaEsp.SetActive(true);
        StartCoroutine(LoadEspecialistas(consulta));
        consultasLista = false;
    }

    /// <summary>
    /// Writes the current user.tokens to the server. Callers decrement first, so the value sent is
    /// the new balance.
    /// </summary>
    public IEnumerator ActualizarTokens()
    {
        UnityWebRequest wUpdateTokens = UnityWebRequest.Get(user.mainPath + "Update_tokens?codUsuario=" + user.codigo + "&tokens=" + user.tokens);
        yield return wUpdateTokens.SendWebRequest();
        string temp2 = wUpdateTokens.downloadHandler.text;

        yield return null;
    }

    /// <summary>
    /// Resets the screen before another view loads. The tab children are reset inside a try whose
    /// empty catch ignores a role panel that lacks them. Rows are removed with DestroyImmediate,
    /// counting down, so the containers are empty right away and rows added in the same frame do
    /// not mix with old ones.
    /// </summary>
    private void VaciarPantalla()
    {
        try
        {
            PanelConsultas.transform.GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(false);
            PanelConsultas.transform.GetChild(0).GetChild(1).GetChild(0).gameObject.SetActive(true);
            PanelConsultas.transform.GetChild(0).GetChild(0).GetChild(1).gameObject.SetActive(true);
            PanelConsultas.transform.GetChild(0).GetChild(1).GetChild(1).gameObject.SetActive(false);
        }
        catch { };
        if (PanelConsultas != null)
        {
            if (user.roleCod == "2")
            {
                for (int i = ContainerLista.transform.childCount - 1; i >= 0; i--)
                {
                    DestroyImmediate(ContainerLista.transform.GetChild(i).gameObject);
                }
                // For roleCod "2", child 2 of the role panel and its child 1 are shown again; for
                // other roles, child 4 is shown.
                PanelConsultas.transform.GetChild(2).gameObject.SetActive(true);
                PanelConsultas.transform.GetChild(2).GetChild(1).gameObject.SetActive(true);
            }
            else
            {
                for (int i = ContainerListaEsp.transform.childCount - 1; i >= 0; i--)
                {
                    DestroyImmediate(ContainerListaEsp.transform.GetChild(i).gameObject);
                }
                for (int i = ContainerListaConsultas.transform.childCount - 1; i >= 0; i--)
                {
                    DestroyImmediate(ContainerListaConsultas.transform.GetChild(i).gameObject);
                }
                PanelConsultas.transform.GetChild(4).gameObject.SetActive(true);
            }
        }
    }

    //blokeatu edo salatu
    private IEnumerator blokeatuLaguna()
    {
        // Blocks the other party of the open conversation, optionally filing a report first. With
        // toggle child 1 on, the report is skipped. Otherwise the type is "1" (child 0, also the
        // default) or "2" (child 2), and the codes come from PanelConsulta's name: [2] is the
        // other user and [1] the consultation. The block request follows the report; then the
        // button becomes bDesbloquear, the pop-up resets and closes, and the overlay shows.
        if (Toggles.transform.GetChild(1).GetComponent<Toggle>().isOn)
        {
            //activo el toggle de idazkia
        }
        else
        {
            string tipo = "1";
            string motivo = string.Empty;
            if (Toggles.transform.GetChild(0).GetComponent<Toggle>().isOn)
            {
                tipo = "1";
            }
            else if (Toggles.transform.GetChild(2).GetComponent<Toggle>().isOn)
            {
                tipo = "2";
            }
            // Escaped first and then passed to principal.tildeak, in that order.
            motivo = UnityWebRequest.EscapeURL(Denuncia.text);
            motivo = principal.tildeak(motivo);
            UnityWebRequest wDenuncia = UnityWebRequest.Get(user.mainPath + "Insert_Denuncia_consulta?codUsuario=" + user.codigo + "&codAmigo=" + PanelConsulta.name.Split('-')[2] + "&motivo=" +
                motivo + "&tipo=" + tipo + "&codConversacion=" + PanelConsulta.name.Split('-')[1]);
            yield return wDenuncia.SendWebRequest();
        }
        //bloqueamos al amigo
        UnityWebRequest wBloquearAmigo = UnityWebRequest.Get(user.mainPath + "Bloquear_Usuario_consulta?codUsuario=" + user.codigo + "&codAmigo=" + PanelConsulta.name.Split('-')[2]);
        yield return wBloquearAmigo.SendWebRequest();

        //cambiamos el boton de bloquear a desbloquear, pero sin cambiar la funcion de bloquear a la de desbloquear por si lo vuelve a pulsar
        PanelConsulta.transform.GetChild(1).GetChild(2).gameObject.SetActive(true);
        PanelConsulta.transform.GetChild(1).GetChild(2).GetComponent<Image>().color = new Color32(242, 152, 153, 255);
        PanelConsulta.transform.GetChild(1).GetChild(2).name = "bDesbloquear" + "-" + PanelConsulta.name.Split('-')[2];

        //popup blokeatu desaktibatu
        resetBloqueo();
        PopUpBloquear.SetActive(false);
        // A partir de ahora ya no dejamos mandar mensajes

        PanelBloqueado.SetActive(true);
        yield return null;

    }

    /// <summary>
    /// Lifts the block on PanelConsulta's other user, taken from [2] of its name. After the server
    /// has answered, it restores the white bBloquear button and hides both the pop-up and the
    /// overlay.
    /// </summary>
    private IEnumerator desBlokeatuLaguna()
    {
        UnityWebRequest wDesbloquearAmigo = UnityWebRequest.Get(user.mainPath + "Desbloquear_Usuario_consulta?codUsuario=" + user.codigo + "&codAmigo=" + PanelConsulta.name.Split('-')[2]);
        yield return wDesbloquearAmigo.SendWebRequest();

        //cambiamos el boton de desbloquear a bloquear
        PanelConsulta.transform.GetChild(1).GetChild(2).GetComponent<Image>().color = new Color32(255, 255, 255, 255);
        PanelConsulta.transform.GetChild(1).GetChild(2).name = "bBloquear" + "-" + PanelConsulta.name.Split('-')[2];
        PopUpDesBloquear.SetActive(false);
        PanelBloqueado.SetActive(false);
    }

    /// <summary>
    /// Default pop-up state: empty report text and only toggle child 0 on.
    /// </summary>
    private void resetBloqueo()
    {
        Denuncia.text = string.Empty;
        Toggles.transform.GetChild(0).GetComponent<Toggle>().isOn = true;
        Toggles.transform.GetChild(1).GetComponent<Toggle>().isOn = false;
        Toggles.transform.GetChild(2).GetComponent<Toggle>().isOn = false;
    }

    //Paneles
    public void CambiarPanelAEsp()
    {
        // Only swaps the role panel; listScroll, listScrollEsp, listScrollConsultas and
        // inputBilaketa keep what Start cached from the earlier panel.
        PanelConsultas = PanelConsultasEsp;
    }
    public void CambiarPanelAUsu()
    {
        PanelConsultas = PanelConsultasUsu;
    }


    //Datuen egitura

    [Serializable]
    public class DataEspecialista
    {
        /// <summary>
        /// JsonUtility maps the JSON key d onto this list, so each cleaned response must have the
        /// form {"d":[...]} for the items to be filled.
        /// </summary>
        public List<ItemEspecialista> d;
    }

    /// <summary>
    /// One specialist. codigo is compared as a string in GetTiempoRespuesta and placed in row
    /// names, and tiempoRespuesta is the text shown as the response time.
    /// </summary>
    [Serializable]
    public class ItemEspecialista
    {
        public int id;
        public string codigo;
        public string nombre;
        public string avatar;
        public string tiempoRespuesta;
    }

    [Serializable]
    public class DataConsultaEspecialista
    {
        public List<ItemConsultaEspecialista> d;
    }

    [Serializable]
    public class ItemConsultaEspecialista
    {
        public string codEspecialista;
        public string nombre;
        public string avatar;
        public string codConsulta;
        public int tokensRestantes;
    }

    [Serializable]
    public class DataConsulta
    {
        public List<ItemConsulta> d;
    }

    /// <summary>
    /// One consultation row. codAmigo and nombre go into the row name, avatar names the image file,
    /// and leido false shows the unread marker. Field names must match the JSON keys exactly,
    /// including case, for JsonUtility to fill them.
    /// </summary>
    [Serializable]
    public class ItemConsulta
    {
        public int codAmigo;
        public int codConsulta;
        public string nombre;
        public string avatar;
        public bool leido;
        public string ultimoMensaje;
        public string oraingoordua;
        public int roleCod;
        public int znbatIrakurriGabe;
        public string EGOERAUNION;
    }

    [Serializable]
    public class DataMensaje
    {
        public List<ItemMensaje> d;
    }

    /// <summary>
    /// One message. codUsuario decides whose bubble it is, and link, imagen and mensaje are checked
    /// in that order for its kind. The codConversacion of the first message becomes cod.
    /// </summary>
    [Serializable]
    public class ItemMensaje
    {
        public int codigo;
        public int codConversacion;
        public int codUsuario;
        public int codAmigo;
        public string mensaje;
        public string link;
        public string imagen;
        public string video;
    }

    [Serializable]
    public class DataUsuario
    {
        public List<Itemusuario> d;
    }

    /// <summary>
    /// User record from Datos_Usuario; only the avatar of the first record is read here.
    /// </summary>
    [Serializable]
    public class Itemusuario
    {
        public int id;
        public string codigo;
        public string nombre;
        public string avatar;
        public string fondo;
        public string roleCod;
    }
}
