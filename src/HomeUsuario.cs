/*
 * Runs the signed-in person's own home screen. Start looks up the sibling scripts on the
 * CargaDatosPrincipal object and, from user.roleCod, picks the specialist or user panels, post
 * container and scroll view. loadHomeUsuario fills the profile header from two server counts and
 * cached profile data. loadComentarios downloads the person's whole post list and builds one
 * prefab per post for a page of ten, one per frame, naming each button with post codes and
 * indices. OnClick dispatches on the part of the clicked object's name before the first '-'; the
 * other parts carry post codes and container child indices that setMegusta, loadRespuestas,
 * EliminarRespuesta and respuestaNueva read back. While a home panel is active, LateUpdate re-lays
 * out the built posts each frame, and on pager page 1 it asks KargatuGehiago for the next page;
 * the proba* coroutines reset the shared counter amaituta, clear a tab's container and await its
 * loaders behind the loading panel that principal shows and hides.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using UTNotifications;

public class HomeUsuario : MonoBehaviour
{
    #region Variables

    //Confs
    UserData user;
    /// <summary>
    /// Start fills these references with GetComponent calls on the CargaDatosPrincipal object, so
    /// they stay null until Start has run and when that object lacks the component.
    /// </summary>
    Principal principal;
    HomePrivolor homePrivolor;
    HomeEspecialistaAmigo homeEspecialistaAmigo;
    HomeUsuarioAmigo homeUsuarioAmigo;
    DatosUsuario datosUsuario;
    Afinidades afinidades;
    Configuracion configuracion;
    Usuarios usuarios;
    Amigos amigos;
    UTNotifications.Chats chats;
    UnionAlmica unionAlmica;
    Comentarios comentarios;
    DatosServicioOnline datosServicioOnline;
    Consultas consultas;
	/// <summary>
	/// Not set in Start; ocultarAgenda fills it on first use from the DetalleEvento on
	/// PanelAgenda's third child and reuses it afterwards.
	/// </summary>
	DetalleEvento detalleEvento;

    //Variables para evitar que se ejecute dos veces la misma cosa
    bool clicked = false;

    //PREFABS
    public int rol;
    /// <summary>
    /// Turned on together with homePrivolor's small popup when a reply's delete button is pressed,
    /// and turned off again when EliminarRespuesta starts.
    /// </summary>
    public GameObject BotoiakElComUsuario;
    /// <summary>
    /// Holds the last list parsed by loadComentarios. The bLink case in OnClick indexes its d list
    /// with the number stored in the button name, so the list must still be the one the buttons
    /// were built from; a later load for the same user replaces it with the same full list.
    /// </summary>
    DataComentarios listComentariosData;
    DataRespuestas listRespuestasData;
    public GameObject PanelHomeUsuario;
    public GameObject PanelHome;
    public GameObject PanelHomeEspecialista;
    public GameObject PanelGeneral;
    public GameObject PanelNuevoComentario;
    public GameObject PanelNuevaRespuesta;
    public GameObject PanelHomePrivolor;
    /// <summary>
    /// Set by role in Start and set again by the bAjustes case before it is shown, so it always
    /// matches the current roleCod when opened.
    /// </summary>
    GameObject PanelConfiguracion;
    public GameObject PanelConfiguracionUsu;
    public GameObject PanelConfiguracionEsp;
    public GameObject PrefabComentarioEliminar;
    public GameObject PrefabRespuesta;
    public GameObject PrefabRespuestaEliminar;
    /// <summary>
    /// LateUpdate recognises a last container child whose name contains "PrefabSiguiente" and
    /// leaves it out of the post layout pass.
    /// </summary>
    public GameObject PrefabSiguiente;
    /// <summary>
    /// Each of the two containers goes with one role; ContainerComentarios points at one of them,
    /// and the other is not filled by this script.
    /// </summary>
    public GameObject ContainerComentariosUsuario;
    public GameObject ContainerComentariosEspecialista;
    public GameObject PopUp;
    public Text ErrorEnviar;
    public Text EnviarCorrecto;
    public Text CampoVacio;
    public GameObject Respuesta;
    public Font fontNormala;
    public Font fontNegrita;
    private GameObject instComentario;
    private GameObject instSiguiente;
    private GameObject instRespuesta;

    /// <summary>
    /// The container currently in use. Start, loadHomeUsuario and LateUpdate each reassign it from
    /// the role, and the like, reply and delete coroutines address posts in it by child index, so
    /// those indices refer to this container's children in build order.
    /// </summary>
    public GameObject ContainerComentarios;

    //Datuak eknatzeko aldagaia
    public Text Media;
    public Text ZenbatPuntu;
    /// <summary>
    /// Its children are star images. loadHomeUsuario turns on the whole stars and gives the next
    /// one a partial fillAmount; it never turns any star off.
    /// </summary>
    public GameObject Estrellas;

    //Konprobatzeko zenbat pasatu diren
    int amaituta = 0;

    //SROLL VIEW COMENTARIOS
    public RectTransform scrollComentariosUsuario;
    public RectTransform scrollComentariosEspecialista;
    /// <summary>
    /// Index of the next page of ten posts to fetch while scrolling. loadComentarios with
    /// startIndex 0 puts it back to 1. KargatuGehiago loads page skrolZenb only when the container
    /// holds exactly 10 × skrolZenb children, then adds one. For example, after the first ten posts
    /// it loads page 1, meaning posts 10 to 19, and then waits for 20 children.
    /// </summary>
    int skrolZenb = 1;
    RectTransform scrollComentarios;

    //AGENDA
    public GameObject PanelAgenda;
    /// <summary>
    /// Shown again by most navigation buttons unless roleCod is "3", and hidden when the profile,
    /// settings or agenda is opened.
    /// </summary>
    public GameObject buttonMiPerfil;
    #endregion

    #region Zerbitzari Metodoak
    /// <summary>
    /// Binds the sibling scripts and sets up the screen for the role before any click or LateUpdate
    /// pass can use ContainerComentarios, scrollComentarios or PanelConfiguracion.
    /// </summary>
    void Start()
    {
        user = GameObject.Find("User_Control").GetComponent<UserData>();
        principal = GameObject.Find("CargaDatosPrincipal").GetComponent<Principal>();
        homePrivolor = GameObject.Find("CargaDatosPrincipal").GetComponent<HomePrivolor>();
        homeEspecialistaAmigo = GameObject.Find("CargaDatosPrincipal").GetComponent<HomeEspecialistaAmigo>();
        homeUsuarioAmigo = GameObject.Find("CargaDatosPrincipal").GetComponent<HomeUsuarioAmigo>();
        datosUsuario = GameObject.Find("CargaDatosPrincipal").GetComponent<DatosUsuario>();
        afinidades = GameObject.Find("CargaDatosPrincipal").GetComponent<Afinidades>();
        configuracion = GameObject.Find("CargaDatosPrincipal").GetComponent<Configuracion>();
        usuarios = GameObject.Find("CargaDatosPrincipal").GetComponent<Usuarios>();
        amigos = GameObject.Find("CargaDatosPrincipal").GetComponent<Amigos>();
        chats = GameObject.Find("CargaDatosPrincipal").GetComponent<UTNotifications.Chats>();
        unionAlmica = GameObject.Find("CargaDatosPrincipal").GetComponent<UnionAlmica>();
        // A roleCod that is not a whole number falls back to 1. Because probaMiPerfil and
        // probaConsultas pass rol to loadHomeUsuario, such a user gets the non-specialist header.
        try { rol = int.Parse(user.roleCod); } catch { rol = 1; }  
        comentarios = GameObject.Find("CargaDatosPrincipal").GetComponent<Comentarios>();
        datosServicioOnline = GameObject.Find("CargaDatosPrincipal").GetComponent<DatosServicioOnline>();
        consultas = GameObject.Find("CargaDatosPrincipal").GetComponent<Consultas>();

        // Role "2" gets the specialist panel, container, scroll view and settings panel. Role "1"
        // and every other value get the user versions.
        if (user.roleCod == "2")
        {
            ContainerComentarios = ContainerComentariosEspecialista;
            PanelHomeUsuario.SetActive(false);
            PanelHomeEspecialista.SetActive(true);
            scrollComentarios = scrollComentariosEspecialista;
            PanelConfiguracion = PanelConfiguracionEsp;
        }
        else if (user.roleCod == "1")
        {
            ContainerComentarios = ContainerComentariosUsuario;
            PanelHomeUsuario.SetActive(true);
            PanelHomeEspecialista.SetActive(false);
            scrollComentarios = scrollComentariosUsuario;
            PanelConfiguracion = PanelConfiguracionUsu;
        }
        else
        {
            ContainerComentarios = ContainerComentariosUsuario;
            PanelHomeUsuario.SetActive(true);
            PanelHomeEspecialista.SetActive(false);
            scrollComentarios = scrollComentariosUsuario;
            PanelConfiguracion = PanelConfiguracionUsu;
            // Only for a role other than "1" or "2", for example "3": hides the fourth child at
            // this nested path inside PanelHomePrivolor.
            PanelHomePrivolor.transform.GetChild(2).GetChild(0).GetChild(0).GetChild(3).gameObject.SetActive(false);
        }

        // Ezabatu content denak hasierako hasieran
        for (int i = 0; i < ContainerComentarios.transform.childCount; i++)
        {
            // Destroy only takes effect at the end of the frame, so childCount does not shrink
            // during the loop and the forward index reaches every child.
            Destroy(ContainerComentarios.transform.GetChild(i).gameObject);
        }
    }

    void Update()
    {
    }

    /// <summary>
    /// Checks once and ends. The scrollbar is the first child of scrollComentarios, and its value
    /// must be exactly 0. The child-count test means every earlier page came back full, so a short
    /// last page stops any further loads. skrolZenb is raised at once, so the next frames fail the
    /// test until ten more children exist.
    /// </summary>
    IEnumerator KargatuGehiago()
    {
        if (scrollComentarios.transform.GetChild(0).GetComponent<Scrollbar>().value == 0 &&
            ContainerComentarios.transform.childCount == 10 * skrolZenb)
        {
            StartCoroutine(loadComentarios(skrolZenb, user.codigo, ContainerComentarios));
            skrolZenb++;
        }
        yield return false;
    }

    /// <summary>
    /// Runs after every Update. It drives the scroll-triggered paging and re-applies sizes and
    /// positions to the built posts each frame, because the prefabs' layout depends on which
    /// children loadComentarios destroyed and on how tall the text turns out.
    /// </summary>
    void LateUpdate()
    {
        foreach (KeyCode vKey in Enum.GetValues(typeof(KeyCode)))
        {
            if (Input.GetKey(vKey))
            {
            }
        }

        // Pager page 1 is the page that holds this script's post list. A KargatuGehiago coroutine
        // is started on every such frame, and it only loads when its own conditions hold.
        if (PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>()._currentPage == 1 && scrollComentarios != null)
        {
            StartCoroutine(KargatuGehiago());
        }

        // While either home panel is shown, the container is re-chosen from the role each frame.
        if ((PanelHomeUsuario.activeSelf || PanelHomeEspecialista.activeSelf))
        {
            if (user.roleCod == "2")
            {
                ContainerComentarios = ContainerComentariosEspecialista;
            }
            else
            {
                ContainerComentarios = ContainerComentariosUsuario;
            }

            // param is how many children count as posts. A last child named like PrefabSiguiente
            // is left out, and an empty container gives -1 so the loop does not run. For example,
            // 11 children ending in "PrefabSiguiente(Clone)" give 10.
            int ContenedorTamaño = ContainerComentarios.transform.childCount;
            int param = -1;
            if (ContenedorTamaño > 0)
            {
                if (ContainerComentarios.transform.GetChild(ContenedorTamaño - 1).name.Contains("PrefabSiguiente"))
                {
                    param = ContainerComentarios.transform.childCount - 1;
                }
                else
                {
                    param = ContainerComentarios.transform.childCount;
                }
            }

            //CONTENIDO POST COMENTARIOS
            for (int a = 0; a < param; a++)
            {
                // POST COMENTARIOS
                //1 si no hay contenido
                if (ContainerComentarios.transform.GetChild(a).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(a).GetChild(0).childCount - 1).childCount == 1)
                {
                    // Each post's child 0 holds the optional image and, last, the text block. The
                    // text block's own children are the button bar and, at index 1, the link
                    // button. loadComentarios destroys the link button when Link is empty, and a
                    // text block left with one child gets 43 bottom padding instead of 100.
                    ContainerComentarios.transform.GetChild(a).GetChild(0).GetComponent<HorizontalLayoutGroup>().padding.bottom = 43;
                }
                else
                {
                    ContainerComentarios.transform.GetChild(a).GetChild(0).GetComponent<HorizontalLayoutGroup>().padding.bottom = 100;
                }
                //2 si no hay contenido
                if (ContainerComentarios.transform.GetChild(a).GetChild(0).childCount == 1)
                {
                    // Child 0 having one child means the image was destroyed, so that one child is
                    // the text block. It is widened to 725 with its height kept, its button bar is
                    // sized 753 by 100, and bar and link are placed at x 25, with the bar 100
                    // below the link when both exist.
                    ContainerComentarios.transform.GetChild(a).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(a).GetChild(0).childCount - 1).GetComponent<RectTransform>().sizeDelta = new Vector2(725, ContainerComentarios.transform.GetChild(a).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(a).GetChild(0).childCount - 1).GetComponent<RectTransform>().rect.height);
                    ContainerComentarios.transform.GetChild(a).GetChild(0).GetChild(0).GetChild(0).GetComponent<RectTransform>().sizeDelta = new Vector2(753f, 100);
                    if (ContainerComentarios.transform.GetChild(a).GetChild(0).GetChild(0).childCount == 2)
                    {
                        ContainerComentarios.transform.GetChild(a).GetChild(0).GetChild(0).GetChild(1).GetComponent<RectTransform>().anchoredPosition = new Vector3(25, 0);
                        ContainerComentarios.transform.GetChild(a).GetChild(0).GetChild(0).GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector3(25, -100f);
                        ContainerComentarios.transform.GetChild(a).GetChild(0).GetChild(0).GetChild(1).GetComponent<RectTransform>().sizeDelta = new Vector2(753f, 100f);
                    }
                    else
                    {
                        ContainerComentarios.transform.GetChild(a).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(a).GetChild(0).childCount - 1).GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector3(25, 0f);
                    }
                }
                //Denetarako
                else if (ContainerComentarios.transform.GetChild(a).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(a).GetChild(0).childCount - 1).GetComponent<RectTransform>().rect.height < 150)
                {
                    // With an image shown and a text block shorter than 150, the bar and link get
                    // fixed local positions: with a link, the link sits at y -150 and the bar at
                    // -207; without one, the bar takes -150.
                    if (ContainerComentarios.transform.GetChild(a).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(a).GetChild(0).childCount - 1).childCount == 2)
                    {
                        ContainerComentarios.transform.GetChild(a).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(a).GetChild(0).childCount - 1).GetChild(1).GetComponent<RectTransform>().localPosition = new Vector3(551.88f, -150, 0);
                        ContainerComentarios.transform.GetChild(a).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(a).GetChild(0).childCount - 1).GetChild(0).GetComponent<RectTransform>().localPosition = new Vector3(551.88f, -207f, 0);
                    }
                    else
                    {
                        ContainerComentarios.transform.GetChild(a).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(a).GetChild(0).childCount - 1).GetChild(0).GetComponent<RectTransform>().localPosition = new Vector3(551.88f, -150, 0);
                    }
                }
                //3 si hay contenido
                else
                {
                    if (ContainerComentarios.transform.GetChild(a).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(a).GetChild(0).childCount - 1).childCount == 2)
                    {
                        // A taller text block with an image anchors the bar 57 below the link, or
                        // at 0 when there is no link.
                        ContainerComentarios.transform.GetChild(a).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(a).GetChild(0).childCount - 1).GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector3(0, -57, 0);
                        ContainerComentarios.transform.GetChild(a).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(a).GetChild(0).childCount - 1).GetChild(1).GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 0, 0);
                    }
                    else
                    {
                        ContainerComentarios.transform.GetChild(a).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(a).GetChild(0).childCount - 1).GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 0, 0);
                    }
                }

                // RESPUESTAS
                if (ContainerComentarios.transform.GetChild(a).GetChild(1).gameObject.activeSelf)
                {
                    // The replies child is child 1 of each post. Both branches leave
                    // childForceExpandHeight false after briefly setting it true.
                    ContainerComentarios.transform.GetChild(a).GetComponent<VerticalLayoutGroup>().childForceExpandHeight = true;
                    ContainerComentarios.transform.GetChild(a).GetComponent<VerticalLayoutGroup>().childForceExpandHeight = false;
                }
                else
                {
                    ContainerComentarios.transform.GetChild(a).GetComponent<VerticalLayoutGroup>().childForceExpandHeight = true;
                    ContainerComentarios.transform.GetChild(a).GetComponent<VerticalLayoutGroup>().childForceExpandHeight = false;
                }

                //Respuestak altura aldatu gutxienez 90 izan dezan
                for (int b = 0; b < ContainerComentarios.transform.GetChild(a).GetChild(1).childCount; b++)
                {
                    // Reply rows whose first child is under 90 high are resized to 737 by 90, so a
                    // one-line reply keeps a minimum height.
                    if (ContainerComentarios.transform.GetChild(a).GetChild(1).GetChild(b).GetChild(0).GetComponent<RectTransform>().rect.height < 90)
                    {
                        ContainerComentarios.transform.GetChild(a).GetChild(1).GetChild(b).GetComponent<RectTransform>().sizeDelta = new Vector2(737f, 90f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fetches the whole post list of userCodigo, with the viewer's code sent as codUsuario, and
    /// builds only the page startIndex. It builds posts startIndex×10 to startIndex×10+9 when the
    /// list is longer than that, otherwise up to the end. Each post is parented and followed by a
    /// one-frame yield. amaituta goes up by one at the end, even when nothing was parsed.
    /// </summary>
    public IEnumerator loadComentarios(int startIndex, string userCodigo, GameObject ContainerComentarios)
    {
        // A fresh load from page 0 resets paging, so the next scroll-triggered load asks for page
        // 1.
        if (startIndex == 0)
        {
            skrolZenb = 1;
        }
        //Get Eventos
        UnityWebRequest wloadComentarios = UnityWebRequest.Get(user.mainPath + "Get_comentarios?codigo=" + userCodigo + "&codUsuario=" + user.codigo);
        yield return wloadComentarios.SendWebRequest();

        // The cleanup steps run in order. Real CR LF pairs and escaped line breaks become the
        // marker "saltoLinea" before backslashes are stripped, so no stray "n" or "r" letters are
        // left in the text.
        string temp = wloadComentarios.downloadHandler.text;
        temp = principal.DecodeEncodedNonAsciiCharacters(temp);
        temp = principal.StripHTML(temp);
        temp = temp.Replace("\r\n", "saltoLinea");
        // An escaped "\r\n", its backslashes doubled in a list sent as text, becomes one marker.
        temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        temp = temp.Replace(@"\n", "saltoLinea");
        temp = temp.Replace("\r", string.Empty);
        temp = temp.Replace("\t", "tabulaZioa");
        // Every remaining backslash is removed. This unescapes the quotes of a list that was sent
        // as a JSON string.
        temp = temp.Replace("\\", string.Empty);
        // After that, the quotes around the list are dropped so JsonUtility sees a real array. For
        // example, {"d":"[{…}]"} becomes {"d":[{…}]}.
        temp = temp.Replace("]\"", "]");
        temp = temp.Replace("\"[", "[");
        // The parse runs before the yield; yielding the resulting object only delays the coroutine
        // by one frame.
        yield return listComentariosData = JsonUtility.FromJson<DataComentarios>(temp);
        if (listComentariosData != null)
        {
            // Page choice, traced: with 23 posts, startIndex 1 gives 23 > 20, so posts 10 to 19
            // are built; startIndex 2 gives 23 > 30 false, so the else loop builds posts 20 to 22.
            if (listComentariosData.d.Count > (startIndex * 10) + 10)
            {
                for (int a = startIndex * 10; a < (startIndex * 10) + 10; a++)
                {
                    // Instantiated at this object's position, then parented with
                    // worldPositionStays false further down so it takes the container's layout.
                    instComentario = Instantiate(PrefabComentarioEliminar, transform.position, Quaternion.identity);
                    instComentario.name = "Comentario-" + listComentariosData.d[a].Codigo;
                    string argazki2 = string.Empty;
                    //Irudia
                    if (listComentariosData.d[a].Imagen != string.Empty)
                    {
                        // "ComIlla" in Imagen stands for a double quote here. The cache key is the
                        // last '/' segment, resolved under persistentDataPath by RutaLocal; a null
                        // result skips both reading and writing the cache, but the image is still
                        // downloaded.
                        string argazki = listComentariosData.d[a].Imagen.Replace("ComIlla", "\"");
                        string lokala = RutaLocal(argazki.Split('/')[argazki.Split('/').Length - 1]);
                        if (lokala != null && File.Exists(lokala))
                        {
                            byte[] bytes = File.ReadAllBytes(lokala);

                            // The 8×8 size is only a starting size; LoadImage resizes the texture
                            // to the decoded file.
                            Texture2D myDynamicTexture = new Texture2D(8, 8);
                            myDynamicTexture.LoadImage(bytes);
                            Sprite picture = Sprite.Create(myDynamicTexture, new Rect(0, 0, myDynamicTexture.width, myDynamicTexture.height), new Vector2(0f, 0f), 100f);
                            instComentario.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = picture;
                            instComentario.transform.GetChild(0).GetChild(0).GetComponent<Image>().preserveAspect = true;
                        }
                        else
                        {
                            argazki2 = user.mainPathImagenes + "idcontent/comentarios/" + argazki;
                            instComentario.transform.GetChild(0).GetChild(0).gameObject.SetActive(true);

                            // On success the download is decoded as RGB24, with RGBA32 tried when
                            // that throws, written to the cache path as PNG so the next load reads
                            // it from disk, and shown with its aspect kept. Any other exception is
                            // swallowed, leaving the image child active with the prefab's sprite.
                            WWW www = new WWW(argazki2);
                            yield return www;
                            if (www.error == null)
                            {
                                try
                                {
                                    Texture2D texture;
                                    try
                                    {
                                        texture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
                                        www.LoadImageIntoTexture(texture);
                                    }
                                    catch
                                    {
                                        texture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGBA32, false);
                                        www.LoadImageIntoTexture(texture);
                                    }
                                    //logo
                                    byte[] bytes = texture.EncodeToPNG();
                                    if (lokala != null)
                                    {
                                        File.WriteAllBytes(lokala, bytes);
                                    }
                                    Sprite picture = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0f, 0f), 100f);
                                    instComentario.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = picture;
                                    instComentario.transform.GetChild(0).GetChild(0).GetComponent<Image>().preserveAspect = true;
                                    www.Dispose();
                                    www = null;
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                // A failed download removes the image child, so LateUpdate then
                                // lays the post out as text-only.
                                instComentario.transform.GetChild(0).GetChild(0).gameObject.SetActive(false);
                                Destroy(instComentario.transform.GetChild(0).GetChild(0).gameObject);
                            }
                        }
                    }
                    else
                    {
                        instComentario.transform.GetChild(0).GetChild(0).gameObject.SetActive(false);
                        Destroy(instComentario.transform.GetChild(0).GetChild(0).gameObject);
                    }
                    //Comentario de texto
                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetComponent<TextMeshProUGUI>().SetText(listComentariosData.d[a].Comentario.Replace("ComIlla", "'").Replace("saltoLinea", Environment.NewLine));
                    //Comentario con Link (en vez de poner el link puede ir cualquier dato)
                    if (listComentariosData.d[a].Link != string.Empty)
                    {
                        // The link button is named "bLink-" plus a, the index into
                        // listComentariosData.d, which OnClick uses to open the link.
                        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().SetText(listComentariosData.d[a].Link.Replace("ComIlla", "\""));

                        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(1).GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(1).name = "bLink-" + a;
                    }
                    else
                    {
                        // Without a Link the link button is destroyed; LateUpdate's padding and
                        // position rules rely on this.
                        Destroy(instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(1).gameObject);
                    }
                    //Atontzik ematen 'dvula zenbakiak'
                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = listComentariosData.d[a].MeGustas + string.Empty;
                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetComponent<Text>().text = listComentariosData.d[a].Respuestas + string.Empty;
                    //Botoiak jarri biketan
                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(0).GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                    //Kolore desberdinak nik eman duen arabera
                    if (listComentariosData.d[a].nikMegusta > 0)
                    {
                        // nikMegusta above 0 means the viewer already likes the post, so the heart
                        // is named bNoMeGusta, which unlikes on click, and shows bihotza02;
                        // otherwise it is named bMeGusta and shows bihotza01. The last name part,
                        // a, is later used as this post's child index in ContainerComentarios,
                        // which holds while the container has only these posts in list order.
                        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(0).name = "bNoMeGusta-" + listComentariosData.d[a].Codigo + "-" + a;
                        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(0).GetChild(1).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("bihotza02");
                    }
                    else
                    {
                        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(0).name = "bMeGusta-" + listComentariosData.d[a].Codigo + "-" + a;
                        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(0).GetChild(1).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("bihotza01");
                    }

                    //botoiakelkarrekin
                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(1).GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                    // The reply button carries the post code, its index and the post author's
                    // code; OnClick copies the post code and author into PanelNuevaRespuesta's
                    // name for respuestaNueva.
                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(1).name = "bComentar-"+listComentariosData.d[a].Codigo+"-"+a+"-"+listComentariosData.d[a].codUsuario;
                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(2).GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                    // The delete-post button is handled by HomePrivolor. The "-hu" suffix on
                    // its name marks that it came from this screen.
                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(3).GetComponent<Button>().onClick.AddListener(() => { homePrivolor.OnClick(); });

                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(2).name = "bRespuestas-" + listComentariosData.d[a].Codigo + "-" + a;
                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(3).name = "bEliminarPost-" + listComentariosData.d[a].Codigo + "-" + a + "-hu";
                   
                    instComentario.transform.SetParent(ContainerComentarios.transform, false);
                    // One post per frame, so a page of ten takes at least ten frames to appear.
                    yield return null;
                }
            }
            else
            {
                for (int a = startIndex * 10; a < listComentariosData.d.Count; a++)
                {
                    // The last or only page, built up to the end of the list. If startIndex×10 is
                    // not below Count, for example startIndex 2 with 20 posts, nothing is built
                    // but amaituta is still raised.
                    instComentario = Instantiate(PrefabComentarioEliminar, transform.position, Quaternion.identity);
                    instComentario.name = "Comentario-" + listComentariosData.d[a].Codigo;
                    string argazki2 = string.Empty;
                    //Irudia
                    if (listComentariosData.d[a].Imagen != string.Empty)
                    {
                        // As in the branch above, only the last path segment of Imagen is the
                        // cache key.
                        argazki2 = user.mainPathImagenes + "idcontent/comentarios/" + listComentariosData.d[a].Imagen.Replace("ComIlla", "\"");
                        // Here the image child is turned on before the cache check, and a cache
                        // hit loads the file as in the branch above.
                        instComentario.transform.GetChild(0).GetChild(0).gameObject.SetActive(true);

                        string lokala = RutaLocal(Path.GetFileName(listComentariosData.d[a].Imagen.Replace("ComIlla", "\"")));
                        if (lokala != null && File.Exists(lokala))
                        {
                            byte[] bytes = File.ReadAllBytes(lokala);

                            Texture2D myDynamicTexture = new Texture2D(8, 8);
                            myDynamicTexture.LoadImage(bytes);
                            Sprite picture = Sprite.Create(myDynamicTexture, new Rect(0, 0, myDynamicTexture.width, myDynamicTexture.height), new Vector2(0f, 0f), 100f);
                            instComentario.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = picture;
                            instComentario.transform.GetChild(0).GetChild(0).GetComponent<Image>().preserveAspect = true;
                        }
                        else
                        {
                            WWW www = new WWW(argazki2);
                            yield return www;
                            if (www.error == null)
                            {
                                try
                                {
                                    Texture2D texture;
                                    try
                                    {
                                        texture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
                                        www.LoadImageIntoTexture(texture);
                                    }
                                    catch
                                    {
                                        texture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGBA32, false);
                                        www.LoadImageIntoTexture(texture);
                                    }
                                    //logo
                                    byte[] bytes = texture.EncodeToPNG();
                                    if (lokala != null)
                                    {
                                        File.WriteAllBytes(lokala, bytes);
                                    }
                                    www.Dispose();
                                    www = null;
                                    Sprite picture = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0f, 0f), 100f);
                                    instComentario.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = picture;
                                    instComentario.transform.GetChild(0).GetChild(0).GetComponent<Image>().preserveAspect = true;
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                instComentario.transform.GetChild(0).GetChild(0).gameObject.SetActive(false);
                                Destroy(instComentario.transform.GetChild(0).GetChild(0).gameObject);
                            }
                        }
                    }
                    else
                    {
                        instComentario.transform.GetChild(0).GetChild(0).gameObject.SetActive(false);
                        Destroy(instComentario.transform.GetChild(0).GetChild(0).gameObject);
                    }
                    //Comentario de texto
                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetComponent<TextMeshProUGUI>().SetText(listComentariosData.d[a].Comentario.Replace("ComIlla", "'").Replace("saltoLinea", Environment.NewLine));
                    //Comentario con Link (en vez de poner el link puede ir cualquier dato)
                    if (listComentariosData.d[a].Link != string.Empty)
                    {
                        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().SetText(listComentariosData.d[a].Link.Replace("ComIlla", "\""));

                        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(1).GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(1).name = "bLink-" + a;
                    }
                    else
                    {
                        // The destroy is wrapped so a text block without a second child does not
                        // end the coroutine.
                        try
                        {
                            Destroy(instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(1).gameObject);
                        }
                        catch
                        {
                        }
                    }

                    //Atontzik ematen 'dvula zenbakiak'
                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = listComentariosData.d[a].MeGustas + string.Empty;
                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetComponent<Text>().text = listComentariosData.d[a].Respuestas + string.Empty;
                    //Botoiak jarri biketan
                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(0).GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                    //Kolore desberdinak nik eman duen arabera
                    if (listComentariosData.d[a].nikMegusta > 0)
                    {
                        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(0).name = "bNoMeGusta-" + listComentariosData.d[a].Codigo + "-" + a;
                        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(0).GetChild(1).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("bihotza02");
                    }
                    else
                    {
                        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(0).name = "bMeGusta-" + listComentariosData.d[a].Codigo + "-" + a;
                        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(0).GetChild(1).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("bihotza01");
                    }

                    //botoiakelkarrekin
                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(1).GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(1).name = "bComentar-" + listComentariosData.d[a].Codigo + "-" + a + "-" + listComentariosData.d[a].codUsuario;
                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(2).GetComponent<Button>().onClick.AddListener(() => { OnClick(); });

                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(2).name = "bRespuestas-" + listComentariosData.d[a].Codigo + "-" + a;
                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(3).name = "bEliminarPost-" + listComentariosData.d[a].Codigo + "-" + a + "-hu";

                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(3).GetComponent<Button>().onClick.AddListener(() => { homePrivolor.OnClick(); });

                    instComentario.transform.SetParent(ContainerComentarios.transform, false);
                    yield return null;
                }
            }
        }
       
        // probaMiPerfil and probaConsultas reset amaituta to 0; this call and loadHomeUsuario each
        // add one.
        amaituta++;
    }

    /// <summary>
    /// Resolves a file name to a full path inside persistentDataPath. It returns the path only when
    /// it starts with that folder plus a separator, and returns null otherwise or when path
    /// handling throws. For example, "a.png" gives the folder's "a.png", while a name climbing out
    /// with ".." resolves outside and gives null.
    /// </summary>
    private static string RutaLocal(string izena)
    {
        try
        {
            string basea = Path.GetFullPath(Application.persistentDataPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string ruta = Path.GetFullPath(Path.Combine(basea, izena));
            return ruta.StartsWith(basea + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? ruta : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Arguments come from the popup name "PopUp-&lt;reply&gt;-&lt;k&gt;-&lt;post&gt;" set by
    /// bEzabatuRespuesta. Despite its name, post receives the reply's code, codComentario the
    /// post's code, and k the post's child index.
    /// </summary>
    IEnumerator EliminarRespuesta(int post, int codComentario, int k)
    {
        // Taken before the request so the later edits apply to the container in use when the
        // delete started, even if LateUpdate reassigns ContainerComentarios during the wait.
        GameObject container = ContainerComentarios;

		BotoiakElComUsuario.SetActive(false);
		homePrivolor.EliminarComTXT.gameObject.SetActive(false);
		homePrivolor.PopUpTxikia.SetActive(false);
        // The server reply is not checked; the reply list is reloaded and the count lowered
        // regardless.
        var wEliminarComentario = UnityWebRequest.Get(user.mainPath + "Delete_Comentario" + "?codigo=" + post + "&codComentario=" + codComentario);
        yield return wEliminarComentario.SendWebRequest();

		// Started without waiting, so the replies child is hidden just below while its rows are
		// still being rebuilt.
		StartCoroutine(loadRespuestas(codComentario, k));

		// The shown reply count is parsed and lowered by one, for example "3" becomes "2"; text
		// that is not a number throws and ends the coroutine here.
		container.transform.GetChild(k).GetChild(0).GetChild(container.transform.GetChild(k).transform.GetChild(0).childCount - 1).GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetComponent<Text>().text = (int.Parse(container.transform.GetChild(k).GetChild(0).GetChild(container.transform.GetChild(k).transform.GetChild(0).childCount - 1).GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetComponent<Text>().text) - 1) + string.Empty;
		container.transform.GetChild(k).GetChild(1).gameObject.SetActive(false);
		string[] kod = container.transform.GetChild(k).GetChild(0).GetChild(container.transform.GetChild(k).transform.GetChild(0).childCount - 1).GetChild(0).GetChild(2).name.Split('-');
		// Renames the replies button with the post's code and index from its current name, back
		// to bRespuestas so the next click opens the remaining replies.
		container.transform.GetChild(k).GetChild(0).GetChild(container.transform.GetChild(k).transform.GetChild(0).childCount - 1).GetChild(0).GetChild(2).name = "bRespuestas-" + kod[1] + "-" + kod[2];
		// The "hiruki 1" arrow matches the collapsed look that bNoRespuestas also sets.
		container.transform.GetChild(k).GetChild(0).GetChild(container.transform.GetChild(k).transform.GetChild(0).childCount - 1).GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("hiruki 1");
	}

	/// <summary>
	/// Unpacks a profile string of the form {"d":"+v0+v1+…"}. The wrapper is stripped, the rest is
	/// split on '+', and the parts are assigned by position, so part 12 is roleCod and part 13 is
	/// idioma.
	/// </summary>
	public void getDataToGame(string wResp)
    {
        string[] dataStr = wResp.Replace("{\"d\":\"+", string.Empty).Replace("\"}", string.Empty).Split('+');
        // With too few parts the index exception is swallowed after the earlier fields are set.
        // For example, 13 parts fill codigo up to roleCod and leave idioma and everything after
        // unchanged.
        try
        {
            user.codigo = dataStr[0];
            user.email = dataStr[1];
            user.nombre = dataStr[2];
            user.apellidos = dataStr[3];
            user.telefono = dataStr[4];
            user.descripcion1 = dataStr[5];
            user.descripcion2 = dataStr[6];
            user.avatar = dataStr[7];
            user.fondo = dataStr[8];
            user.ubicacion = dataStr[9];
            user.sexo = dataStr[10];
            user.fechaNacimiento = dataStr[11];
            user.roleCod = dataStr[12];
            user.idioma = dataStr[13];
            user.latitud = dataStr[14];
            user.longitud = dataStr[15];
            user.notificaciones = dataStr[16];
            user.soloamigos = dataStr[17];
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Picks the panels for roleCod, fetches the pending friend-request count and the sendero natal
    /// count one after the other, then fills the specialist or user header. It raises amaituta at
    /// the end, but only if no exception ends it first.
    /// </summary>
    public IEnumerator loadHomeUsuario(string roleCod)
    {
        if (roleCod == "2")
        {
            ContainerComentarios = ContainerComentariosEspecialista;
            PanelHomeUsuario.SetActive(false);
            PanelHomeEspecialista.SetActive(true);
        }
        else
        {
            ContainerComentarios = ContainerComentariosUsuario;
            PanelHomeUsuario.SetActive(true);
            PanelHomeEspecialista.SetActive(false);
        }

        //Get cuantas solicitudes
        //Zenbat lagunen eskaera nire profilean badagoen bidali(id=user.codigo)
        var wzenbatSolizitud = UnityWebRequest.Get(user.mainPath + "Get_cuantas_solicitudes?" + "codUsuario=" + user.codigo + string.Empty);
        // Both answers arrive as {"d":"<n>"}. The wrapper is removed and the rest parsed, for
        // example {"d":"3"} gives 3; anything unparsable counts as 0.
        yield return wzenbatSolizitud.SendWebRequest();
        string temp = wzenbatSolizitud.downloadHandler.text;
        temp = temp.Replace("{\"d\":\"", string.Empty).Replace("\"}", string.Empty);
        int zenbatSolicitud = 0;
        try { zenbatSolicitud = int.Parse(temp); } catch { zenbatSolicitud = 0; }

        //Zenbat sendero natal bidali
        var wsendero = UnityWebRequest.Get(user.mainPath + "get_sendero_natal?" + "codUsuario=" + user.codigo + string.Empty);
        yield return wsendero.SendWebRequest();
        string sendero = wsendero.downloadHandler.text;
        sendero = sendero.Replace("{\"d\":\"", string.Empty).Replace("\"}", string.Empty);
        int senderoNatal = 0;
        try { senderoNatal = int.Parse(sendero); } catch { }

        //ESPECIALISTA
        if (roleCod == "2")
        {
            PanelHomeEspecialista.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetComponent<Text>().text = senderoNatal + string.Empty;

            PanelHomeEspecialista.transform.GetChild(0).GetChild(0).GetChild(1).GetComponent<Text>().text = datosUsuario.name;
            // A positive count is written on the header badge and shown. The bottom-bar badge text
            // shows the count up to 9; above that it shows "9" and turns on its child, so 12 shows
            // "9" plus that child.
            if (zenbatSolicitud > 0)
            {
                PanelHomeEspecialista.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = zenbatSolicitud + string.Empty;
                PanelHomeEspecialista.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(true);

                //Botoien gainean
                PanelGeneral.transform.GetChild(1).GetChild(1).GetChild(2).gameObject.SetActive(false);
                if (zenbatSolicitud <= 9)
                {
                    PanelGeneral.transform.GetChild(1).GetChild(1).GetChild(2).GetChild(0).GetComponent<Text>().text = zenbatSolicitud + string.Empty;
                    PanelGeneral.transform.GetChild(1).GetChild(1).GetChild(2).GetChild(0).GetChild(0).gameObject.SetActive(false);
                }
                else
                {
                    PanelGeneral.transform.GetChild(1).GetChild(1).GetChild(2).GetChild(0).GetComponent<Text>().text = "9";
                    PanelGeneral.transform.GetChild(1).GetChild(1).GetChild(2).GetChild(0).GetChild(0).gameObject.SetActive(true);
                }
            }
            else
            {
                PanelGeneral.transform.GetChild(1).GetChild(1).GetChild(2).gameObject.SetActive(false);
                PanelHomeEspecialista.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(false);
            }

            // Avatar and background come from sprites already held by datosUsuario and fall back
            // to principal's default sprite when those are null.
            if (datosUsuario.avatarBerria != null)
            {
                PanelHomeEspecialista.transform.GetChild(0).GetChild(0).GetChild(2).GetComponent<Image>().sprite = datosUsuario.avatarBerria;
            }
            else
            {
                PanelHomeEspecialista.transform.GetChild(0).GetChild(0).GetChild(2).GetComponent<Image>().sprite = principal.spriteToUseDefault;
            }

            if (datosUsuario.fondoBerria != null)
            {
                PanelHomeEspecialista.transform.GetChild(0).GetComponent<Image>().sprite = datosUsuario.fondoBerria;
            }
            else
            {
                PanelHomeEspecialista.transform.GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
            }

            //Get_Puntios
            //Konfiguratu Punto3 en base de datos si no funcionan bien los datos
            yield return StartCoroutine(homeEspecialistaAmigo.loadDatosPuntos(int.Parse(user.codigo)));

            // This waits for loadDatosPuntos before reading it. Only the first item's media and
            // votos are used, and media stays 0 when the list is null or empty.
            float media = 0;
            if (homeEspecialistaAmigo.listPuntosDatosData != null && homeEspecialistaAmigo.listPuntosDatosData.d.Count > 0)
            {
                Media.text = homeEspecialistaAmigo.listPuntosDatosData.d[0].media + string.Empty;
                ZenbatPuntu.text = homeEspecialistaAmigo.listPuntosDatosData.d[0].votos + string.Empty;
                media = homeEspecialistaAmigo.listPuntosDatosData.d[0].media;
            }

            // Turns the 0–10 media into stars out of five. The cast applies to media before the
            // division, so it is integer halving. For example, media 7.3 gives bbD 3.65 and bbO
            // 7/2 = 3, so three full stars and a fourth filled to 0.65. Media 10 gives bbD 5,
            // which skips the block below.
            decimal bbD = Math.Round((decimal)media / 2, 2);
            int bbO = (int)media / 2;
            decimal dec = bbD - bbO;

            if (bbD < 5)
            {
                for (int i = 0; i < bbO; i++)
                {
                    Estrellas.transform.GetChild(i).gameObject.SetActive(true);
                }

                // Star index bbO is the partial one; with dec 0 no partial star is touched.
                if (dec > 0)
                {
                    Estrellas.transform.GetChild(bbO).gameObject.SetActive(true);
                    Estrellas.transform.GetChild(bbO).GetComponent<Image>().fillAmount = (float)dec;
                }
            }
            yield return null;
        }
        //BEZEROAK
        else
        {
            //data aldatu
            PanelHomeUsuario.transform.GetChild(0).GetChild(0).GetChild(1).GetComponent<Text>().text = user.nombre;
            // Same badge rules as in the specialist branch, applied to the user panel.
            if (zenbatSolicitud > 0)
            {
                PanelHomeUsuario.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = zenbatSolicitud + string.Empty;
                PanelHomeUsuario.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(true);
                
                //Botoien gainean
                PanelGeneral.transform.GetChild(1).GetChild(1).GetChild(2).gameObject.SetActive(false);
                if (zenbatSolicitud <= 9)
                {
                    PanelGeneral.transform.GetChild(1).GetChild(1).GetChild(2).GetChild(0).GetComponent<Text>().text = zenbatSolicitud + string.Empty;
                    PanelGeneral.transform.GetChild(1).GetChild(1).GetChild(2).GetChild(0).GetChild(0).gameObject.SetActive(false);
                }
                else
                {
                    PanelGeneral.transform.GetChild(1).GetChild(1).GetChild(2).GetChild(0).GetComponent<Text>().text = "9";
                    PanelGeneral.transform.GetChild(1).GetChild(1).GetChild(2).GetChild(0).GetChild(0).gameObject.SetActive(true);
                }
            }
            else
            {
                PanelGeneral.transform.GetChild(1).GetChild(1).GetChild(2).gameObject.SetActive(false);
                PanelHomeUsuario.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(false);
            }
            
            // Town and state come from datosUsuario, not from a request made here.
            PanelHomeUsuario.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = datosUsuario.puebloG;
            PanelHomeUsuario.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(1).GetComponent<Text>().text = datosUsuario.estadoG;
            // The age is worked out from fechaNacimiento read as "day/month/year" before the first
            // space. A value that does not split into three parts leaves zenbat 0, and a
            // non-numeric part throws and ends the coroutine.
            int zenbat = 0;
            string[] fechaHora = user.fechaNacimiento.Split(' ');
            string fecha = fechaHora[0];
            string[] fechaList = fecha.Split('/');
            if (fechaList.Length == 3)
            {
                string day = fechaList[0];
                string month = fechaList[1];
                string year = fechaList[2];

                // ordea is true when this year's birthday has been reached. For example, born
                // 15/08/2000 and today 10 August 2024: same month, day 10 < 15, so ordea is false
                // and the age is 2024 − 2000 − 1 = 23.
                bool ordea = false;
                if (DateTime.Now.Month < int.Parse(month))
                {
                    ordea = false;
                }
                else if (DateTime.Now.Month > int.Parse(month))
                {
                    ordea = true;
                }
                else if (DateTime.Now.Day < int.Parse(day))
                {
                    ordea = false;
                }
                else
                {
                    ordea = true;
                }

                if (ordea)
                {
                    zenbat = DateTime.Now.Year - int.Parse(year);
                }
                else
                {
                    zenbat = DateTime.Now.Year - int.Parse(year) - 1;
                }
            }
            // An age of 0, whether computed or from an unreadable date, hides the age label.
            if (zenbat == 0)
            {
                PanelHomeUsuario.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(2).gameObject.SetActive(false);
            }
            else
            {
                PanelHomeUsuario.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(2).gameObject.SetActive(true);
                // Language code "1" gets the Spanish suffix; any other code gets the English one.
                if (user.idioma == "1")
                {
                    PanelHomeUsuario.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(2).GetComponent<Text>().text = zenbat + " años";
                }
                else
                {
                    PanelHomeUsuario.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(2).GetComponent<Text>().text = zenbat + " years old";
                }
            }

            
            PanelHomeUsuario.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(3).GetChild(0).GetComponent<Text>().text = senderoNatal + string.Empty;

            if (datosUsuario.avatarBerria != null)
            {
                PanelHomeUsuario.transform.GetChild(0).GetChild(0).GetChild(2).GetComponent<Image>().sprite = datosUsuario.avatarBerria;
            }
            else
            {
                PanelHomeUsuario.transform.GetChild(0).GetChild(0).GetChild(2).GetComponent<Image>().sprite = principal.spriteToUseDefault;
            }

            if (datosUsuario.fondoBerria != null)
            {
                PanelHomeUsuario.transform.GetChild(0).GetComponent<Image>().sprite = datosUsuario.fondoBerria;
            }
            else
            {
                PanelHomeUsuario.transform.GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
            }

            //Tokenak eman
            PanelHomeUsuario.transform.GetChild(0).GetChild(0).GetChild(5).GetComponent<Text>().text = user.tokens.ToString();
        }
        // Counts toward the two completions that probaMiPerfil and probaConsultas wait on.
        amaituta++;
    }

    /// <summary>
    /// Fetches the replies of post codigo and rebuilds them under child 1 of the post at index k in
    /// ContainerComentarios. It uses the same text cleanup as loadComentarios, then one row per
    /// reply, each with its avatar from cache or download.
    /// </summary>
    IEnumerator loadRespuestas(int codigo, int k)
    {
        //Get Respuestas
        UnityWebRequest wloadComentarios = UnityWebRequest.Get(user.mainPath + "Get_respuestas?codigo=" + codigo + "&codUsuario=" + user.codigo + string.Empty);
        // Built by string joining, so codigo and user.codigo go into the query as they are.
        yield return wloadComentarios.SendWebRequest();

        string temp = wloadComentarios.downloadHandler.text;
        temp = principal.DecodeEncodedNonAsciiCharacters(temp);
        temp = principal.StripHTML(temp);
        temp = temp.Replace("\r\n", "saltoLinea");
        temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        temp = temp.Replace(@"\n", "saltoLinea");
        temp = temp.Replace("\r", string.Empty);
        temp = temp.Replace("\t", "tabulaZioa");
        temp = temp.Replace("\\", string.Empty);
        temp = temp.Replace("]\"", "]");
        temp = temp.Replace("\"[", "[");
        // Parsed without a yield, unlike loadComentarios.
        listRespuestasData = JsonUtility.FromJson<DataRespuestas>(temp);

        //BORRAMOS TODOS LOS COMENTARIOS ACTUAKIZADOS
        if (listRespuestasData != null)
        {
            //Container Tamaño para eliminar contenido cuando lo actualicemos
            for (int i = 0; i < ContainerComentarios.transform.GetChild(k).GetChild(1).childCount; i++)
            {
                // Old rows are destroyed at the end of the frame, so for that frame they sit next
                // to the new rows parented below.
                Destroy(ContainerComentarios.transform.GetChild(k).GetChild(1).GetChild(i).gameObject);
            }

            // Rows are parented right after they are built, with a frame passing only when an
            // avatar has to be downloaded.
            for (int i = 0; i < listRespuestasData.d.Count; i++)
            {
                // A reply counts as the viewer's own when its codUsuario as text equals
                // user.codigo, for example 42 and "42". It then uses the deletable prefab, whose
                // button name "bEzabatuRespuesta-<reply>-<k>-<post>" feeds the delete popup.
                if (listRespuestasData.d[i].codUsuario + string.Empty == user.codigo)
                {
                    instRespuesta = Instantiate(PrefabRespuestaEliminar, transform.position, Quaternion.identity);
                    instRespuesta.transform.GetChild(0).GetChild(2).name = "bEzabatuRespuesta-" + listRespuestasData.d[i].codigo + "-" + k + "-" + codigo;
                    instRespuesta.transform.GetChild(0).GetChild(2).GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                }
                else
                {
                    instRespuesta = Instantiate(PrefabRespuesta, transform.position, Quaternion.identity);
                }

                instRespuesta.transform.GetChild(0).GetComponent<TextMeshProUGUI>().SetText(listRespuestasData.d[i].Respuesta.Replace("ComIlla", "\"").Replace("saltoLinea", Environment.NewLine));

                //Eskuina edo ezkerrera joanarazteko esteka
                string role = string.Empty;
                // Only rolecod 2 and 1 get a role word; any other value leaves it empty and no
                // profile link is made.
                if (listRespuestasData.d[i].rolecod == 2)
                {
                    role = "espezialista";
                }
                else if (listRespuestasData.d[i].rolecod == 1)
                {
                    role = "ezespezialista";
                }

                // Other people's avatars become a button whose name packs their code, EGOERA, role
                // word and EGOERAUNION for usuarios.OnClick to read.
                if (role != string.Empty && listRespuestasData.d[i].codUsuario + string.Empty != user.codigo)
                {
                    instRespuesta.transform.GetChild(0).GetChild(0).name = "bUsuario-" + listRespuestasData.d[i].codUsuario + "-" + listRespuestasData.d[i].EGOERA + "-" + role + "-" + listRespuestasData.d[i].EGOERAUNION;
                    instRespuesta.transform.GetChild(0).GetChild(0).GetComponent<Button>().onClick.AddListener(() => { usuarios.OnClick(); });
                }

                string argazki = string.Empty;
                //Avatarra datuak eman
                if (listRespuestasData.d[i].avatar != string.Empty)
                {
                    // The cache key here is the whole avatar value, not just its last segment,
                    // still checked by RutaLocal.
                    argazki = user.mainPathImagenes + "idcontent/usuarios/" + listRespuestasData.d[i].avatar.Replace("ComIlla", "\"");
                    string lokala = RutaLocal(listRespuestasData.d[i].avatar.Replace("ComIlla", "\""));
                    if (lokala != null && File.Exists(lokala))
                    {
                        byte[] bytes = File.ReadAllBytes(lokala);

                        Texture2D myDynamicTexture = new Texture2D(8, 8);
                        myDynamicTexture.LoadImage(bytes);
                        Sprite picture = Sprite.Create(myDynamicTexture, new Rect(0, 0, myDynamicTexture.width, myDynamicTexture.height), new Vector2(0f, 0f), 100f);
                        instRespuesta.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = picture;
                    }
                    else
                    {
                        // Same download, decode and cache steps as for post images, but with no
                        // surrounding try, so an exception here ends the coroutine.
                        WWW www = new WWW(argazki);
                        yield return www;
                        if (www.error == null)
                        {
                            Texture2D texture;
                            try
                            {
                                texture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
                                www.LoadImageIntoTexture(texture);
                            }
                            catch
                            {
                                texture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGBA32, false);
                                www.LoadImageIntoTexture(texture);
                            }
                            //logo
                            byte[] bytes = texture.EncodeToPNG();
                            if (lokala != null)
                            {
                                File.WriteAllBytes(lokala, bytes);
                            }
                            Sprite picture = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0f, 0f), 100f);
                            instRespuesta.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = picture;
                        }
                        else
                        {
                            // A failed download or an empty avatar shows principal's default
                            // sprite.
                            instRespuesta.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
                        }
                    }
                }
                else
                {
                    instRespuesta.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
                }
                // Parented to child 1 of post k, the replies area that LateUpdate resizes.
                instRespuesta.transform.SetParent(ContainerComentarios.transform.GetChild(k).GetChild(1), false);
            }
        }

        yield return null;
    }

    /// <summary>
    /// Sends the like for post codigo, then updates the post at child index comentario without
    /// checking the response. The heart is renamed to bNoMeGusta so the next click unlikes, it
    /// shows bihotza02, and the count goes up by one, for example "4" to "5".
    /// </summary>
    IEnumerator setMegusta(string codigo, string comentario)
    {
        //Se lo damos al usuario que inicia la sesión
        UnityWebRequest wsetMegusta = UnityWebRequest.Get(user.mainPath + "Set_MeGusta?codUsuario=" + user.codigo + "&codComentario=" + codigo + string.Empty);
        // The count change below assumes the request succeeded; only the local text is changed,
        // and nothing is reloaded.
        yield return wsetMegusta.SendWebRequest();

        ((ContainerComentarios.transform.GetChild(int.Parse(comentario))).transform.GetChild(0).GetChild(((ContainerComentarios.transform.GetChild(int.Parse(comentario))).transform.GetChild(0).childCount - 1)).GetChild(0).GetChild(0)).name = "bNoMeGusta-" + codigo + "-" + comentario;
        ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(((ContainerComentarios.transform.GetChild(int.Parse(comentario))).transform.GetChild(0).childCount - 1)).GetChild(0).GetChild(0).GetChild(1).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("bihotza02");
        ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(((ContainerComentarios.transform.GetChild(int.Parse(comentario))).transform.GetChild(0).childCount - 1)).GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = (int.Parse(ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(((ContainerComentarios.transform.GetChild(int.Parse(comentario))).transform.GetChild(0).childCount - 1)).GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text) + 1) + string.Empty;
    }

    /// <summary>
    /// The reverse of setMegusta: sends the unlike, renames the heart back to bMeGusta, shows
    /// bihotza01 and lowers the shown count by one.
    /// </summary>
    IEnumerator setNoMegusta(string codigo, string comentario)
    {
        //Se lo damos al usuario que inicia la sesión
        UnityWebRequest wsetMegusta = UnityWebRequest.Get(user.mainPath + "Set_NoMeGusta?codUsuario=" + user.codigo + "&codComentario=" + codigo + string.Empty);
        yield return wsetMegusta.SendWebRequest();

        ((ContainerComentarios.transform.GetChild(int.Parse(comentario))).transform.GetChild(0).GetChild(((ContainerComentarios.transform.GetChild(int.Parse(comentario))).transform.GetChild(0).childCount - 1)).GetChild(0).GetChild(0)).name = "bMeGusta-" + codigo + "-" + comentario;
        ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(((ContainerComentarios.transform.GetChild(int.Parse(comentario))).transform.GetChild(0).childCount - 1)).GetChild(0).GetChild(0).GetChild(1).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("bihotza01");
        ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(((ContainerComentarios.transform.GetChild(int.Parse(comentario))).transform.GetChild(0).childCount - 1)).GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = (int.Parse(ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(((ContainerComentarios.transform.GetChild(int.Parse(comentario))).transform.GetChild(0).childCount - 1)).GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text) - 1) + string.Empty;
    }

    /// <summary>
    /// Sends a reply to post codComentario from the reply panel's input. nondik chooses which list
    /// is rebuilt afterwards, and codUsuario is the post author's code.
    /// </summary>
    IEnumerator respuestaNueva(int codComentario, string nondik, string codUsuario)
    {
        // The text is URL-escaped, spaces and newlines included, because it is sent in a GET query
        // string.
        string textu = UnityWebRequest.EscapeURL(Respuesta.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(1).GetComponent<InputField>().text);
        textu = textu.Replace("\n", "%0a");
        // Called before the empty check, so it runs whether or not a reply is sent.
        comentarios.ResetRespuesta();
        if (textu != string.Empty)
        {
            // notifikazioa is 1 when the viewer replies to their own post and 0 otherwise.
            int notifikazioa;
            if (codUsuario == user.codigo)
            {
                notifikazioa = 1;
            }
            else
            {
                notifikazioa = 0;
            }

            // The text goes through principal.tildeak after escaping and is sent in the GET query.
            var winsertComentario = UnityWebRequest.Get(user.mainPath + "Insert_Respuesta?codUsuario=" + user.codigo + "&codComentario=" + codComentario + "&texto=" + principal.tildeak(textu) + "&notifikazioa=" + notifikazioa); ;
            yield return winsertComentario.SendWebRequest();

            string temp = winsertComentario.downloadHandler.text;

            // A response containing '-' counts as a failure: nothing is reloaded, no popup appears
            // and the reply panel stays open.
            if (!temp.Contains("-"))
            {
                // This script's own container is cleared in every successful case, including when
                // another screen's list is the one reloaded.
                for (int i = 0; i < ContainerComentarios.transform.childCount; i++)
                {
                    Destroy(ContainerComentarios.transform.GetChild(i).gameObject);
                }

                // "HBC" reloads the wall, "HEA" the specialist friend's list, "HUA" the user
                // friend's list, and any other value, such as the "HU" this script writes, reloads
                // the viewer's own posts from page 0.
                if (nondik == "HBC")
                {
                    principal.PanelCargandoTrue();
                    PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>().SetPage(0);
                    StartCoroutine(probaMuro());
                }
                else if (nondik == "HEA")
                {
                    for (int i = 0; i < homeEspecialistaAmigo.ContainerComentarios.transform.childCount; i++)
                    {
                        Destroy(homeEspecialistaAmigo.ContainerComentarios.transform.GetChild(i).gameObject);
                    }
                    yield return StartCoroutine(homeEspecialistaAmigo.loadComentarios(0, codUsuario));
                }
                else if (nondik == "HUA")
                {
                    for (int i = 0; i < homeUsuarioAmigo.ContainerComentarios.transform.childCount; i++)
                    {
                        Destroy(homeUsuarioAmigo.ContainerComentarios.transform.GetChild(i).gameObject);
                    }
                    yield return StartCoroutine(homeUsuarioAmigo.loadComentarios(0, codUsuario));
                }
                else
                {
                    yield return StartCoroutine(loadComentarios(0, user.codigo, ContainerComentarios));
                }

                // The wall lists are refreshed in every case, so the new reply count shows there
                // too; for a reply from the wall probaMuro above already reloads them.
                if (nondik != "HBC")
                {
                    StartCoroutine(homePrivolor.loadComentariosTodos(0));
                    StartCoroutine(homePrivolor.loadComentarios(0));
                }

                // The success popup stays for three seconds, and then the reply panel closes.
                EnviarCorrecto.gameObject.SetActive(true);
                PopUp.SetActive(true);
                yield return new WaitForSeconds(3f);
                PopUp.SetActive(false);
                EnviarCorrecto.gameObject.SetActive(false);
                PanelNuevaRespuesta.SetActive(false);
            }
        }
        else
        {
            // Empty input only shows the warning popup for three seconds and sends nothing.
            CampoVacio.gameObject.SetActive(true);
            PopUp.SetActive(true);
            yield return new WaitForSeconds(3f);
            PopUp.SetActive(false);
            CampoVacio.gameObject.SetActive(false);
        }
    }
    #endregion

    #region Aplikazio Metodoak

    /// <summary>
    /// The single click handler for this screen's buttons. It reads the name of the object just
    /// clicked and acts on the part before the first '-', then runs shared clean-up for tab
    /// buttons, for leaving the profile view and for closing the agenda.
    /// </summary>
    public void OnClick()
    {
		// The empty catch swallows every exception, for example a missing selected object or a
		// non-numeric index, and that also skips the clean-up steps after the switch.
		try
		{
			Manager notificationControl;
			notificationControl = Manager.Instance;
			notificationControl.SetPushNotificationsEnabled(true);
			// Done on every click, whatever the button, before the name is read.
			chats.cod = 0;

			// The name is split on '-', so "bMeGusta-57-3" gives kod = ["bMeGusta", "57", "3"]; no
			// name part may contain '-' itself.
			GameObject boton = EventSystem.current.currentSelectedGameObject;
			string[] kod = boton.name.Split('-');
			switch (kod[0])
			{
				case "bLink":
					//Botoiaren gainean sartzen baldin bada
					if (listComentariosData.d[int.Parse(kod[1])].Link.Contains("http"))
					{
						Application.OpenURL(listComentariosData.d[int.Parse(kod[1])].Link.Replace("ComIlla", "\""));
					}
					else
					{
						Application.OpenURL("http://" + listComentariosData.d[int.Parse(kod[1])].Link.Replace("ComIlla", "\""));
					}
					break;
				case "bComentario":
					PanelNuevoComentario.SetActive(true);
					// Renames the accept button of the new-post panel so its own handler sees
					// "False" as the second part.
					PanelNuevoComentario.transform.GetChild(0).GetChild(4).GetChild(1).name = "bAceptar-False";
					break;
				case "bMeGusta":
					// kod[1] is the post code for the server and kod[2] the post's child index in
					// ContainerComentarios.
					StartCoroutine(setMegusta(kod[1], kod[2]));
					break;
				case "bNoMeGusta":
					StartCoroutine(setNoMegusta(kod[1], kod[2]));
					break;
				case "bRespuestas":
					// Opens the replies only when the shown count is not "0": it loads them into
					// the post's child 1, shows it, renames the button to bNoRespuestas and swaps
					// to the "hiruki" arrow.
					if (ContainerComentarios.transform.GetChild(int.Parse(kod[2])).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(kod[2])).GetChild(0).childCount - 1).GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetComponent<Text>().text != "0")
					{
						StartCoroutine(loadRespuestas(int.Parse(kod[1]), int.Parse(kod[2])));
						ContainerComentarios.transform.GetChild(int.Parse(kod[2])).GetChild(1).gameObject.SetActive(true);
						ContainerComentarios.transform.GetChild(int.Parse(kod[2])).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(kod[2])).GetChild(0).childCount - 1).GetChild(0).GetChild(2).name = "bNoRespuestas-" + kod[1] + "-" + kod[2];
						ContainerComentarios.transform.GetChild(int.Parse(kod[2])).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(kod[2])).GetChild(0).childCount - 1).GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("hiruki");
					}
					break;
				case "bNoRespuestas":
					// Collapses the replies without destroying them and restores the bRespuestas
					// name and "hiruki 1" arrow, so the next click reloads them.
					ContainerComentarios.transform.GetChild(int.Parse(kod[2])).GetChild(1).gameObject.SetActive(false);
					ContainerComentarios.transform.GetChild(int.Parse(kod[2])).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(kod[2])).GetChild(0).childCount - 1).GetChild(0).GetChild(2).name = "bRespuestas-" + kod[1] + "-" + kod[2];
					ContainerComentarios.transform.GetChild(int.Parse(kod[2])).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(kod[2])).GetChild(0).childCount - 1).GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("hiruki 1");
					break;
				// The tab buttons share one pattern: show buttonMiPerfil unless roleCod is "3",
				// show the loading panel, move the pager (0 wall, 1 consultas, 2 users, 3 union, 4
				// chat) and start the matching proba coroutine, which hides the loading panel.
				case "bMuro":
					if (!buttonMiPerfil.activeSelf && user.roleCod != "3")
					{
						buttonMiPerfil.SetActive(true);
					}
					principal.PanelCargandoTrue();
					PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>().SetPage(0);
					StartCoroutine(probaMuro());
					break;
				case "bMiPerfil":
					principal.PanelCargandoTrue();
					PanelGeneral.transform.GetChild(2).gameObject.SetActive(true);
					PanelGeneral.transform.GetChild(0).gameObject.SetActive(false);
					StartCoroutine(probaMiPerfil(true));
					buttonMiPerfil.SetActive(false);
					break;
				case "bUsuarios":
					if (!buttonMiPerfil.activeSelf && user.roleCod != "3")
					{
						buttonMiPerfil.SetActive(true);
					}
					// The query is stored on usuarios on every click, but the load only starts
					// when clicked is false; probaUsuarios sets clicked back to false, so repeated
					// clicks during a load do nothing.
					usuarios.kontsulta = "Get_Usuarios?" + "codUsuario=" + user.codigo + "&bloqueado=-1";
					// clicked is shared with bChat, so a users load in progress also blocks the
					// chat tab, and the other way round.
					if (!clicked)
					{
						clicked = true;
						principal.PanelCargandoTrue();
						PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>().SetPage(2);
						StartCoroutine(probaUsuarios(true));
					}
					break;
				case "bUnion":
					if (!buttonMiPerfil.activeSelf && user.roleCod != "3")
					{
						buttonMiPerfil.SetActive(true);
					}
					principal.PanelCargandoTrue();
					PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>().SetPage(3);
					StartCoroutine(probaUnion(true));
					break;
				case "bChat":
					if (!buttonMiPerfil.activeSelf && user.roleCod != "3")
					{
						buttonMiPerfil.SetActive(true);
					}
					if (!clicked)
					{
						clicked = true;
						PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>().SetPage(4);
						principal.PanelCargandoTrue();
						StartCoroutine(probaChat(true));
					}
					break;
				case "bAjustes":
					// Switches the sibling screens to the specialist or user panel variants before
					// loading, so the data lands in panels that match the role.
					if (user.roleCod == "2")
					{
						datosServicioOnline.CambiarPanelAEsp();
						afinidades.CambiarPanelAEsp();
						datosUsuario.CambiarPanelAEsp();
						consultas.CambiarPanelAEsp();
						// Together with the null check below, this leaves PanelConfiguracion set
						// to the role's panel whether or not it was set before.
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
						if (PanelConfiguracion != null)
						{
							PanelConfiguracion = PanelConfiguracionUsu;
						}
					}

					//Datuasu Usuario Berria
					StartCoroutine(datosUsuario.CargarDatos(false));
					// CargarDatos is started without waiting, so the settings panel can open
					// before that data has arrived.
					configuracion.loadConfiguracion();

					PanelHome.SetActive(false);
					if (PanelConfiguracion == null)
					{
						if (user.roleCod == "2")
						{
							PanelConfiguracion = PanelConfiguracionEsp;
						}
						else
						{
							PanelConfiguracion = PanelConfiguracionUsu;
						}
					}

					PanelConfiguracion.SetActive(true);
					buttonMiPerfil.SetActive(false);
					break;
				// Goes from the home panel to the wall panel with the profile area switched on.
				case "bAtras":
					if (!buttonMiPerfil.activeSelf && user.roleCod != "3")
					{
						buttonMiPerfil.SetActive(true);
					}
					PanelGeneral.transform.GetChild(2).gameObject.SetActive(true);
					PanelHome.SetActive(false);
					PanelHomePrivolor.SetActive(true);
					break;
				case "bSiguiente":
					//Borramos el boton de cargar y volvemos a poner el boton siguiente
					Destroy(ContainerComentarios.transform.GetChild(ContainerComentarios.transform.childCount - 1).gameObject);
					// kod[1] is the page index to load; the last child destroyed just before is
					// the "next" item that was clicked.
					StartCoroutine(loadComentarios(int.Parse(kod[1]), user.codigo, ContainerComentarios));
					break;
				case "bComentar":
					PanelNuevaRespuesta.SetActive(true);
					// Stores the post code and author as "PanelNuevaRespuesta-<post>-HU-<author>";
					// bAceptarRespuesta reads parts 1, 2 and 3 back, and "HU" makes respuestaNueva
					// reload the viewer's own list.
					PanelNuevaRespuesta.name = "PanelNuevaRespuesta-" + kod[1] + "-HU-" + kod[3];
					break;
				case "bAceptarRespuesta":
					StartCoroutine(respuestaNueva(int.Parse(PanelNuevaRespuesta.name.Split('-')[1]), PanelNuevaRespuesta.name.Split('-')[2], PanelNuevaRespuesta.name.Split('-')[3]));
					break;
				case "bAmigos":
					if (!buttonMiPerfil.activeSelf && user.roleCod != "3")
					{
						buttonMiPerfil.SetActive(true);
					}
					StartCoroutine(amigos.loadAmigos());
					break;
				case "bAceptarEliminarRespuesta":
					// Name parts 1, 3 and 2 of the popup become EliminarRespuesta's reply code,
					// post code and child index.
					StartCoroutine(EliminarRespuesta(int.Parse(homePrivolor.PopUpTxikia.name.Split('-')[1]), int.Parse(homePrivolor.PopUpTxikia.name.Split('-')[3]), int.Parse(homePrivolor.PopUpTxikia.name.Split('-')[2])));
					break;
				case "bEzabatuRespuesta":
					BotoiakElComUsuario.SetActive(true);
					homePrivolor.EliminarComTXT.gameObject.SetActive(true);
					homePrivolor.PopUpTxikia.SetActive(true);
					// The reply's code, the post's index and the post's code are passed on through
					// the popup's name.
					homePrivolor.PopUpTxikia.name = "PopUp-" + kod[1] + "-" + kod[2] + "-" + kod[3];
					break;
				case "bConsultas":
					principal.PanelCargandoTrue();
					PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>().SetPage(1);
					// A child of the page area is hidden before the consultations are reloaded.
					if (PanelGeneral.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(1).GetChild(2).gameObject.activeSelf)
					{
						PanelGeneral.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(1).GetChild(2).gameObject.SetActive(false);
					}
					StartCoroutine(probaConsultas(true));
					break;
				case "bAgenda":
					// Unlike the other buttons, this shows buttonMiPerfil without checking whether
					// it is already active.
					if (user.roleCod != "3")
					{
						buttonMiPerfil.SetActive(true);
					}
					StartCoroutine(cargaAgenda());
					break;
				default:
					break;
			}

			// For tab buttons: a last child named "PopUpTokens" is destroyed, a child of the
			// profile area is hidden, and a text field in the page area is emptied when all of its
			// parents are showing.
			if (kod[0] == "bMuro" || kod[0] == "bConsultas" || kod[0] == "bUsuarios" || kod[0] == "bUnion" || kod[0] == "bChat" || kod[0] == "bMiPerfil")
			{
				//Si hemos clicado en alguno de estos botones y tenemos la notificación abierta la cerramos
				if (PanelGeneral.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(1).gameObject.activeSelf)
				{
					// Only the last child is checked, so a PopUpTokens that is not last stays.
					int TamañoTokenak = PanelGeneral.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(1).childCount;
					if (PanelGeneral.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(1).GetChild(TamañoTokenak - 1).name == "PopUpTokens")
					{
						Destroy(PanelGeneral.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(1).GetChild(TamañoTokenak - 1).gameObject);
					}
				}

				if (PanelGeneral.transform.GetChild(2).gameObject.activeSelf && PanelGeneral.transform.GetChild(2).GetChild(1).gameObject.activeSelf)
				{
					PanelGeneral.transform.GetChild(2).GetChild(1).gameObject.SetActive(false);
				}

				if (PanelGeneral.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(1).gameObject.activeSelf && PanelGeneral.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(1).GetChild(2).gameObject.activeSelf && PanelGeneral.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(1).GetChild(2).GetChild(2).gameObject.activeSelf)
				{
					PanelGeneral.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(1).GetChild(2).GetChild(2).GetChild(0).GetComponent<InputField>().text = string.Empty;
				}
			}

			// Every button not in this list, for example the tab buttons, bLink and bSiguiente,
			// closes the profile area (PanelGeneral child 2) when it is open and brings back the
			// pager (child 0).
			if (kod[0] != "bMiPerfil" && kod[0] != "bCancelarRespuesta" && kod[0] != "bNoRespuestas" && kod[0] != "bEzabatuRespuesta" && kod[0] != "bAceptarEliminarRespuesta" && kod[0] != "bAceptarRespuesta" && kod[0] != "bRespuestas" && kod[0] != "bMeGusta" && kod[0] != "bComentar" && kod[0] != "bEliminarPost" && kod[0] != "bNoMeGusta" && kod[0] != "bAjustes" && kod[0] != "bAgenda" && kod[0] != "bComentario" && PanelGeneral.transform.GetChild(2).gameObject.activeSelf)
			{
				PanelGeneral.transform.GetChild(2).gameObject.SetActive(false);
				PanelGeneral.transform.GetChild(0).gameObject.SetActive(true);
				if (user.roleCod != "3")
				{
					buttonMiPerfil.SetActive(true);
				}
			}

			//Agenda
			if (PanelAgenda.activeSelf)
			{
				//Buelta emateko
				if (kod[0] == "bMuro" || kod[0] == "bConsultas" || kod[0] == "bUsuarios" || kod[0] == "bUnion" || kod[0] == "bChat" || kod[0] == "bMiPerfil")
				{
					// With the agenda open, a tab button resets it completely: filter panel, event
					// editor and event detail are cleared and hidden, the calendar page comes back
					// with today's date and an empty event list, the agenda closes, and the pager
					// returns unless the profile area is showing.
					if (PanelAgenda.transform.GetChild(3).gameObject.activeSelf)
					{
						PanelAgenda.transform.GetChild(3).gameObject.GetComponent<FiltroAgenda>().actualizado = false;
						PanelAgenda.transform.GetChild(3).gameObject.GetComponent<FiltroAgenda>().VaciarFiltros();
						PanelAgenda.transform.GetChild(3).gameObject.SetActive(false);
					}

					// Child names may carry '-' suffixes; only the part before the first '-' is
					// kept, so the next opening starts with a clean name.
					PanelAgenda.transform.GetChild(1).gameObject.name = PanelAgenda.transform.GetChild(1).gameObject.name.Split('-')[0];
					if (PanelAgenda.transform.GetChild(1).gameObject.activeSelf)
					{
						PanelAgenda.transform.GetChild(1).gameObject.GetComponent<Eventos>().actualizado = false;
						PanelAgenda.transform.GetChild(1).gameObject.GetComponent<Eventos>().VaciarCrearEvento();
						PanelAgenda.transform.GetChild(1).gameObject.SetActive(false);
					}

					PanelAgenda.transform.GetChild(2).gameObject.name = PanelAgenda.transform.GetChild(2).gameObject.name.Split('-')[0];
					if (PanelAgenda.transform.GetChild(2).gameObject.activeSelf)
					{
						PanelAgenda.transform.GetChild(2).gameObject.GetComponent<DetalleEvento>().detalleactualizado = false;
						PanelAgenda.transform.GetChild(2).gameObject.SetActive(false);
					}
					PanelAgenda.transform.GetChild(0).gameObject.SetActive(true);

					PanelAgenda.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).gameObject.GetComponent<CalendarController>().GetFechaActual();
					// Every event entry under the calendar's containerEventos is destroyed, and
					// actualizado is set to false so it reloads next time.
					for (int i = PanelAgenda.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).gameObject.GetComponent<CalendarController>().containerEventos.transform.childCount - 1; i >= 0; i--)
					{
						Destroy(PanelAgenda.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).gameObject.GetComponent<CalendarController>().containerEventos.transform.GetChild(i).gameObject);
					}
					PanelAgenda.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).gameObject.GetComponent<CalendarController>().actualizado = false;
					PanelAgenda.transform.GetChild(0).gameObject.name = PanelAgenda.transform.GetChild(0).gameObject.name.Split('-')[0];

					PanelAgenda.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<CalendarController>().filtro = false;
					PanelAgenda.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<CalendarController>().parametrosfiltro = "";
					PanelAgenda.SetActive(false);

					// The pager is only brought back when the profile area is not the view in use.
					if (!PanelGeneral.transform.GetChild(2).gameObject.activeSelf)
					{
						PanelGeneral.transform.GetChild(0).gameObject.SetActive(true);
					}
					if (!buttonMiPerfil.activeSelf && kod[0] != "bMiPerfil" && user.roleCod != "3")
					{
						buttonMiPerfil.SetActive(true);
					}
					PanelAgenda.transform.GetChild(3).gameObject.GetComponent<FiltroAgenda>().actualizado = false;
				}
			}
		}
		catch
		{
		}
	}

    /// <summary>
    /// Does the same as the bMuro case, for callers outside OnClick, without OnClick's clean-up
    /// steps.
    /// </summary>
    public void cargaMuro()
    {
        if (!buttonMiPerfil.activeSelf && user.roleCod != "3")
        {
            buttonMiPerfil.SetActive(true);
        }
        principal.PanelCargandoTrue();
        PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>().SetPage(0);
        StartCoroutine(probaMuro());
    }

    /// <summary>
    /// Reloads the chat list and clears clicked when done.
    /// </summary>
    public IEnumerator probaChat(bool bukatu)
    {
        // Yielding a bool only waits one frame, whatever its value; the awaited StartCoroutine
        // below is what waits for the chat list.
        yield return principal != null;
        chats.amaituta = 0;
        // A child of the chat page is hidden before the list is reloaded.
        PanelGeneral.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(4).GetChild(1).gameObject.SetActive(false);
        yield return StartCoroutine(chats.loadListaChat(0));
        yield return chats.amaituta == 1;

        if (bukatu)
        {
            principal.PanelCargandoFalse();
        }
        clicked = false;
    }

    /// <summary>
    /// Resets unionAlmica's counter, waits for its load, then hides the loading panel when bukatu
    /// is true; clicked is not touched here.
    /// </summary>
    public IEnumerator probaUnion(bool bukatu)
    {
        yield return principal != null;
        unionAlmica.amaituta = 0;
        // The bool yields around this call each wait a single frame; only this awaited coroutine
        // holds the method until loading ends.
        yield return StartCoroutine(unionAlmica.loadUnionAlmica(true));
        yield return unionAlmica.amaituta == 1;
        if (bukatu)
        {
            principal.PanelCargandoFalse();
        }
    }

    /// <summary>
    /// Rebuilds the users list from page 0 with the same query the bUsuarios case stores, hides two
    /// children of the users page, and finally clears clicked whether or not bukatu is set.
    /// </summary>
    public IEnumerator probaUsuarios(bool bukatu)
    {
        yield return principal != null;
        // Built again here, so the value the bUsuarios case put in usuarios.kontsulta is not what
        // this load uses.
        string kontsultaUsuarioa = "Get_Usuarios?" + "codUsuario=" + user.codigo + "&bloqueado=-1";
        for (int i = 0; i < usuarios.ContainerUsuarios.transform.childCount; i++)
        {
            Destroy(usuarios.ContainerUsuarios.transform.GetChild(i).gameObject);
        }
        usuarios.amaituta = 0;
        yield return StartCoroutine(usuarios.loadUsuarios(kontsultaUsuarioa, 0));
        PanelGeneral.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(2).GetChild(1).gameObject.SetActive(false);
        PanelGeneral.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(2).GetChild(2).gameObject.SetActive(false);
        // Compares this script's own counter, not usuarios.amaituta, and only waits one frame
        // either way.
        yield return amaituta == 1;
        if (bukatu)
        {
            principal.PanelCargandoFalse();
        }
        clicked = false;
    }

    /// <summary>
    /// Reloads the profile tab in order: friend requests, then the header, then page 0 of the
    /// viewer's posts, each awaited before the next.
    /// </summary>
    public IEnumerator probaMiPerfil(bool bukatu)
    {
        yield return principal != null;

        for (int i = 0; i < ContainerComentarios.transform.childCount; i++)
        {
            Destroy(ContainerComentarios.transform.GetChild(i).gameObject);
        }
        // Reset before the two loaders that each add one.
        amaituta = 0;
        yield return StartCoroutine(amigos.loadSolicitudes());
        yield return StartCoroutine(loadHomeUsuario(rol + string.Empty));
        yield return StartCoroutine(loadComentarios(0, user.codigo, ContainerComentarios));
        // Resumes after one frame whatever the count is; the awaited calls above already finished
        // both loaders.
        yield return amaituta == 2;
        if (bukatu)
        {
            principal.PanelCargandoFalse();
            // With bukatu the loading panel is hidden together with a child of the page area.
            PanelGeneral.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(1).GetChild(1).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Clears both wall lists on homePrivolor, waits for its first list, starts the full list
    /// without waiting, fills the wall header, then hides the loading panel after one more frame,
    /// possibly before the full list has finished.
    /// </summary>
    public IEnumerator probaMuro()
    {
        yield return principal != null;
        yield return homePrivolor != null;
        for (int i = 0; i < homePrivolor.ContainerComentarios.transform.childCount; i++)
        {
            Destroy(homePrivolor.ContainerComentarios.transform.GetChild(i).gameObject);
        }
        for (int i = 0; i < homePrivolor.ContainerComentariosTodos.transform.childCount; i++)
        {
            Destroy(homePrivolor.ContainerComentariosTodos.transform.GetChild(i).gameObject);
        }
        // Reset before the loads that raise it, although the next yields do not wait for the
        // value.
        homePrivolor.amaituta = 0;
        yield return StartCoroutine(homePrivolor.loadComentarios(0));
        StartCoroutine(homePrivolor.loadComentariosTodos(0));
        homePrivolor.loadHomePrivolor();
        yield return homePrivolor.amaituta == 2;
        principal.PanelCargandoFalse();
    }

    /// <summary>
    /// Clears this script's posts and one consultations list, then loads the consultations, friend
    /// requests, header and posts one after another before showing the role's part of the page
    /// area.
    /// </summary>
    public IEnumerator probaConsultas(bool bukatu)
    {
        yield return principal != null;
        for (int i = 0; i < ContainerComentarios.transform.childCount; i++)
        {
            Destroy(ContainerComentarios.transform.GetChild(i).gameObject);
        }
        // Role "2" clears ContainerLista and every other role clears ContainerListaEsp.
        if (user.roleCod == "2")
        {
            for (int i = 0; i < consultas.ContainerLista.transform.childCount; i++)
            {
                Destroy(consultas.ContainerLista.transform.GetChild(i).gameObject);
            }
        }
        else
        {
            for (int i = 0; i < consultas.ContainerListaEsp.transform.childCount; i++)
            {
                Destroy(consultas.ContainerListaEsp.transform.GetChild(i).gameObject);
            }
        }
        amaituta = 0;
        // The list name is fixed; the user object is passed along for the query.
        string consultaEspecialista = "GetEspecialistas";
        yield return StartCoroutine(consultas.LoadConsultasPrincipal(consultaEspecialista, user));
        yield return StartCoroutine(amigos.loadSolicitudes());
        yield return StartCoroutine(loadHomeUsuario(rol + string.Empty));
        yield return StartCoroutine(loadComentarios(0, user.codigo, ContainerComentarios));
        yield return amaituta == 2;
        if (bukatu)
        {
            principal.PanelCargandoFalse();
            // Non-specialists get child 0 of the page area shown and child 1 hidden; specialists
            // the reverse.
            if (user.roleCod != "2")
            {
                PanelGeneral.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(1).GetChild(1).gameObject.SetActive(false);
                PanelGeneral.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(1).GetChild(0).gameObject.SetActive(true);
            }
            else
            {
                PanelGeneral.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(1).GetChild(1).gameObject.SetActive(true);
                PanelGeneral.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(1).GetChild(0).gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Opens the agenda from the profile: clears the calendar filter, marks that it was opened from
    /// the profile, and hides both the pager and the profile area.
    /// </summary>
    public IEnumerator cargaAgenda()
    {
        PanelAgenda.SetActive(true);
        PanelAgenda.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<CalendarController>().filtro = false;
        PanelAgenda.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<CalendarController>().parametrosfiltro = "";
        PanelAgenda.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<CalendarController>().desdePerfil = true;
        PanelGeneral.transform.GetChild(0).gameObject.SetActive(false);
        PanelGeneral.transform.GetChild(2).gameObject.SetActive(false);
        yield return null;
    }

    /// <summary>
    /// Closes the agenda: both refresh flags are cleared so the next opening reloads, the event
    /// detail is hidden, four children of the fifth agenda child are reset, the calendar page is
    /// made visible again, and the pager comes back.
    /// </summary>
    public IEnumerator ocultarAgenda()
    {
		if(detalleEvento == null)
		{
			detalleEvento = PanelAgenda.transform.GetChild(2).GetComponent<DetalleEvento>();
		}
		detalleEvento.detalleactualizado = false;
		CalendarController calendarController = PanelAgenda.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<CalendarController>();
		calendarController.actualizado = false;
		if (PanelAgenda.transform.GetChild(2).gameObject.activeSelf)
		{
			PanelAgenda.transform.GetChild(2).gameObject.SetActive(false);
		}

		// Children 2 and 10 of the fifth agenda child are hidden and children 1 and 6 are shown,
		// whatever state they were in.
		PanelAgenda.transform.GetChild(4).GetChild(2).gameObject.SetActive(false);
		PanelAgenda.transform.GetChild(4).GetChild(10).gameObject.SetActive(false);
		PanelAgenda.transform.GetChild(4).GetChild(1).gameObject.SetActive(true);
		PanelAgenda.transform.GetChild(4).GetChild(6).gameObject.SetActive(true);

		if (!PanelAgenda.transform.GetChild(0).gameObject.activeSelf)
		{
			PanelAgenda.transform.GetChild(0).gameObject.SetActive(true);
		}
		if (PanelAgenda.activeSelf)
		{
			PanelAgenda.SetActive(false);
		}
		if (!PanelGeneral.transform.GetChild(0).gameObject.activeSelf)
		{
			PanelGeneral.transform.GetChild(0).gameObject.SetActive(true);
		}

		yield return null;
    }

    #endregion

    #region Datu egiturak
    /// <summary>
    /// JsonUtility fills these by matching public field names to the JSON keys, so renaming a field
    /// drops that value; d matches the wrapper key in the server's replies.
    /// </summary>
    [Serializable]
    public class DataComentarios
    {
        public List<ItemComentario> d;
    }

    /// <summary>
    /// One post as loadComentarios reads it; Imagen and Link may hold "ComIlla" markers, and an
    /// empty value removes the image or the link button.
    /// </summary>
    [Serializable]
    public class ItemComentario
    {
        public int Codigo;
        public int codUsuario;
        public string Comentario;
        public int MeGustas;
        public int Respuestas;
        public string Imagen;
        public string Link;
        /// <summary>
        /// Above 0 marks a post the viewer already likes.
        /// </summary>
        public int nikMegusta;
    }

    /// <summary>
    /// Wrapper for the reply list that loadRespuestas parses.
    /// </summary>
    [Serializable]
    public class DataRespuestas
    {
        public List<ItemRespuesta> d;
    }

    /// <summary>
    /// One reply; codUsuario is compared as text with user.codigo to decide whether the viewer may
    /// delete it.
    /// </summary>
    [Serializable]
    public class ItemRespuesta
    {
        public int codUsuario;
        public string Respuesta;
        public int codigo;
        public string avatar;
        public string EGOERAUNION;
        public string EGOERA;
        /// <summary>
        /// 2 and 1 are the values that give a reply's avatar a profile link.
        /// </summary>
        public int rolecod;
    }

    /// <summary>
    /// Shaped like the other wrappers, with a d list of EGOERA and rolecod string pairs.
    /// </summary>
    [Serializable]
    public class DataEgoera
    {
        public List<ItemEgoera> d;
    }

    [Serializable]
    public class ItemEgoera
    {
        public string EGOERA;
        public string rolecod;
    }
    #endregion
}
