/*
 * Shows another user's profile screen. It loads that user's data, avatar and background, pages
 * through the comments on their wall, expands replies under each comment, handles likes, friend
 * and "union" requests, and opens a chat conversation with them. Each coroutine fetches JSON from
 * `user.mainPath` endpoints, cleans it with the same chain of string replacements, parses it with
 * JsonUtility and instantiates prefabs. All generated buttons call OnClick, which splits the
 * clicked object's name on '-' to get an action and its arguments. loadUsuarioAmigo must fill
 * listUsuarioData first, because paging, chat, friend removal and union loading all read its first
 * item.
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

/// <summary>
/// Scene component that owns the friend-profile panel. It reaches sibling components through fields
/// that Start fills, so none of its coroutines may run before Start has executed.
/// </summary>
public class HomeUsuarioAmigo : MonoBehaviour
{
    /// <summary>
    /// Logged-in user's session data. This class reads mainPath, mainPathImagenes, codigo, idioma
    /// and roleCod from it to build request URLs and compare ownership.
    /// </summary>
    private UserData user;
    /// <summary>
    /// Copy of the relationship state last passed to loadUsuarioAmigo. loadChatAmigo writes it into
    /// the chat header's "bUsuario-" button name.
    /// </summary>
    private string egoera = string.Empty;
    /// <summary>
    /// Copy of the role argument last passed to loadUsuarioAmigo, used only when loadChatAmigo
    /// builds the "bUsuario-" name. loadRespuestas declares a local with the same name, which hides
    /// this field there.
    /// </summary>
    private string role = string.Empty;
    /// <summary>
    /// Union state as received by loadUsuarioAmigo, stored before that method overwrites its own
    /// parameter, so the chat header gets the caller's original value.
    /// </summary>
    private string union = string.Empty;

    /// <summary>
    /// These ten are components on the "CargaDatosPrincipal" object, resolved once in Start.
    /// principal supplies the text cleanup, date parsing, default sprite and loading-panel helpers
    /// used throughout.
    /// </summary>
    private Principal principal;
    private HomePrivolor homePrivolor;
    private HomeUsuario homeUsuario;
    private DatosUsuario datosUsuario;
    private Afinidades afinidades;
    private Configuracion configuracion;
    private Amigos amigos;
    private Chats chats;
    private Usuarios usuarios;
    private Comentarios comentarios;
    private DatosServicioOnline datosServicioOnline;

    /// <summary>
    /// Completion fraction of the viewed profile, computed in loadUsuarioAmigo as porcentaje / 100
    /// rounded to two decimals. CargarUsuarioUnion reuses it, so the union panel shows the value
    /// from the last profile load.
    /// </summary>
    private decimal dec;

    public Sprite spriteToUse;

    public GameObject PanelUnion;

    /// <summary>
    /// JsonUtility wrapper whose single list field matches the top-level key in the service
    /// response. After the cleanup chain the response has the shape {"d":[...]}, and JsonUtility
    /// only maps it if the field keeps that name.
    /// </summary>
    [Serializable]
    public class DataComentarios
    {
        public List<ItemComentario> d;
    }
    /// <summary>
    /// One wall comment. The field names must match the JSON keys exactly. Imagen and Link are
    /// compared against string.Empty to decide whether to keep the image slot and link button. A
    /// nikMegusta above zero makes the row start with its like button in the liked state.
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
        public int nikMegusta;
    }

    /// <summary>
    /// Last comment list received. OnClick's "bLink" case indexes it with the k embedded in the
    /// button name, so it must still be the list that built the visible rows. Each loadComentarios
    /// call replaces it, including a call for another user.
    /// </summary>
    private DataComentarios listComentariosData;

    /// <summary>
    /// Wrapper for the reply list from Get_respuestas. Like the other wrappers, it needs the array
    /// under the key "d".
    /// </summary>
    [Serializable]
    public class DataRespuestas
    {
        public List<ItemRespuesta> d;
    }
    /// <summary>
    /// One reply. A rolecod of 2 or 1 decides whether the author's avatar becomes a profile button.
    /// EGOERA and EGOERAUNION are passed through unchanged into that button's name.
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
        public int rolecod;
    }

    /// <summary>
    /// Replies for the comment whose replies were loaded most recently. Every loadRespuestas call
    /// overwrites it.
    /// </summary>
    private DataRespuestas listRespuestasData;

    /// <summary>
    /// Button group shown with the delete-reply confirmation popup, and hidden again when
    /// EliminarRespuesta starts.
    /// </summary>
    public GameObject BotoiakElComUsuAmigo;

    /// <summary>
    /// Wrapper shared by the profile response (Get_datos_Usuario) and the union response
    /// (Get_Union_Datos_Usuario).
    /// </summary>
    [Serializable]
    public class DataUsuario
    {
        public List<ItemUsuario> d;
    }
    /// <summary>
    /// Profile fields of one user. fechaNacimiento is split on a space and only its first part is
    /// parsed. avatar and fondo are file names relative to the image server's usuarios folder.
    /// compatibilidad is only read from the union response.
    /// </summary>
    [Serializable]
    public class ItemUsuario
    {
        public int codigo;
        public string nombre;
        public string ubicacion;
        public string fechaNacimiento;
        public int roleCod;
        public string avatar;
        public string fondo;
        public int porcentaje;
        public int senderoNatal;
        public string pueblo;
        public string estado;
        public string compatibilidad;
    }

    /// <summary>
    /// Profile being shown. Its first item supplies the code used for comment paging, chat, friend
    /// add/remove and union requests. It stays null until the first successful loadUsuarioAmigo.
    /// </summary>
    public DataUsuario listUsuarioData;

    public GameObject PanelUsuarioAmigo;
    public GameObject PanelEspecialistaAmigo;

    /// <summary>
    /// Avatar sprite of the viewed profile, set to principal.spriteToUseDefault before any loading.
    /// The chat header, the union panel and the profile background (when the profile has no fondo)
    /// all reuse it.
    /// </summary>
    private Sprite spriteToUseArg;

    public GameObject PanelGeneral;
    public GameObject PanelNuevoComentario;
    public GameObject PanelNuevaRespuesta;
    public GameObject PanelHomePrivolor;
    public GameObject PanelConfiguracion;

    public GameObject PrefabComentario;
    public GameObject PrefabRespuesta;
    public GameObject PrefabRespuestaEliminar;
    public GameObject PrefabSiguiente;
    public GameObject ContainerComentarios;
    private bool bukatu;

    public GameObject PopUp;
    public GameObject PopUpTxikia;
    public GameObject bAceptarPU;
    public GameObject botoiak;
    public Text SolicitudEnviada;
    public Text SolicitudCancelar;
    public Text ErrorEnviar;
    public Text EnviarCorrecto;
    public Text CampoVacio;

    public GameObject Respuesta;

    public Font fontNormala;
    public Font fontNegrita;

    /// <summary>
    /// Scratch references to the object most recently instantiated. Each loop iteration reassigns
    /// them, so they never point to earlier rows.
    /// </summary>
    private GameObject instComentario;
    private GameObject instSiguiente;
    private GameObject instRespuesta;

    public RectTransform scrollComentariosUsuario;
    public GameObject bMiPerfil;

    /// <summary>
    /// Number of 10-comment pages KargatuGehiago assumes are already on screen. It is also the
    /// startIndex of the next page to request. loadComentarios resets it to 1 whenever page 0 is
    /// reloaded.
    /// </summary>
    public int skrolZenb = 1;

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


    /// <summary>
    /// Resolves every collaborator by object name. GameObject.Find only returns active objects, so
    /// "User_Control" and "CargaDatosPrincipal" must be active when this component starts.
    /// </summary>
    private void Start()
    {
        user = GameObject.Find("User_Control").GetComponent<UserData>();
        principal = GameObject.Find("CargaDatosPrincipal").GetComponent<Principal>();
        // The nine lookups below all target the same object and differ only in the component type.
        homePrivolor = GameObject.Find("CargaDatosPrincipal").GetComponent<HomePrivolor>();
        datosUsuario = GameObject.Find("CargaDatosPrincipal").GetComponent<DatosUsuario>();
        homeUsuario = GameObject.Find("CargaDatosPrincipal").GetComponent<HomeUsuario>();
        afinidades = GameObject.Find("CargaDatosPrincipal").GetComponent<Afinidades>();
        configuracion = GameObject.Find("CargaDatosPrincipal").GetComponent<Configuracion>();
        amigos = GameObject.Find("CargaDatosPrincipal").GetComponent<Amigos>();
        chats = GameObject.Find("CargaDatosPrincipal").GetComponent<Chats>();
        usuarios = GameObject.Find("CargaDatosPrincipal").GetComponent<Usuarios>();
        comentarios = GameObject.Find("CargaDatosPrincipal").GetComponent<Comentarios>();
        datosServicioOnline = GameObject.Find("CargaDatosPrincipal").GetComponent<DatosServicioOnline>();
    }

    void Update()
    {
    }

    /// <summary>
    /// Maps an image file name to an absolute cache path under Application.persistentDataPath, or
    /// returns null. For example, "a.png" becomes baseDir + "a.png", while "../a.png" resolves
    /// outside the folder and returns null. Callers treat null as "do not read or write the cache"
    /// and still download the image.
    /// </summary>
    private static string RutaLocal(string nombre)
    {
        try
        {
            // The base path is normalised and given exactly one trailing separator. Without it, a
            // sibling folder whose name starts with the same characters would pass the prefix test
            // below.
            string baseDir = Path.GetFullPath(Application.persistentDataPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string ruta = Path.GetFullPath(Path.Combine(baseDir, nombre));
            // Ordinal comparison so culture rules cannot make a different path look like a prefix
            // match.
            return ruta.StartsWith(baseDir, StringComparison.Ordinal) ? ruta : null;
        }
        catch (Exception)
        {
            // Path.GetFullPath throws for names with invalid characters or unsupported formats.
            // Such names simply get no cache path.
            return null;
        }
    }

    /// <summary>
    /// Requests the next comment page once the list is scrolled to the end (scrollbar value 0). It
    /// does so only if the row count is exactly 10 × skrolZenb, meaning every earlier page was
    /// full. For example, with skrolZenb 1 and 10 rows it loads startIndex 1 (items 10–19) and sets
    /// skrolZenb to 2. A final page of 7 rows leaves 17 ≠ 20, so loading stops.
    /// </summary>
    IEnumerator KargatuGehiago()
    {
        if(scrollComentariosUsuario.transform.GetChild(0).GetComponent<Scrollbar>().value == 0 && ContainerComentarios.transform.childCount == 10 * skrolZenb)
        {
            // skrolZenb is incremented right after the coroutine starts, not when it finishes. On
            // the next frames the count (10) no longer equals 10 × 2, so LateUpdate cannot start
            // the same page twice while rows are still arriving.
            StartCoroutine(loadComentarios(skrolZenb, listUsuarioData.d[0].codigo + string.Empty));
            skrolZenb++;
        }
        yield return false;
    }

    /// <summary>
    /// Runs every frame after Update. It triggers comment paging while page 2 of PanelGeneral's
    /// ScrollSnapRect is shown, then re-applies layout fixes to every comment row as long as the
    /// profile panel is active.
    /// </summary>
    private void LateUpdate()
    {
        if (PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>()._currentPage == 2 && PanelUsuarioAmigo.activeSelf)
        {
            StartCoroutine(KargatuGehiago());
        }

        if (PanelUsuarioAmigo.activeSelf)
        {
            // Number of rows to adjust. A trailing child whose name contains "PrefabSiguiente" is
            // left out because it lacks the row hierarchy. An empty container leaves the value at
            // -1, so the loop below does not run.
            int zenb = ContainerComentarios.transform.childCount;
            int begizta = -1;
            if (zenb > 0)
            {
                if (ContainerComentarios.transform.GetChild(zenb - 1).name.Contains("PrefabSiguiente"))
                {
                    begizta = ContainerComentarios.transform.childCount - 1;
                }
                else
                {
                    begizta = ContainerComentarios.transform.childCount;
                }
            }

            for (int j = 0; j < begizta; j++)
            {
                // Row layout: child 0 is the comment body with a HorizontalLayoutGroup and the
                // text block as its last child; child 1 holds the replies. The text block keeps
                // its link button as a second child only when the comment has a link. One child
                // gives a bottom padding of 43, two give 100.
                if (ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(j).GetChild(0).childCount - 1).childCount == 1)
                {
                    ContainerComentarios.transform.GetChild(j).GetChild(0).GetComponent<HorizontalLayoutGroup>().padding.bottom = 43;
                }
                else
                {
                    ContainerComentarios.transform.GetChild(j).GetChild(0).GetComponent<HorizontalLayoutGroup>().padding.bottom = 100;
                }

                // The body has a single child when loadComentarios destroyed the image slot (no
                // image or a failed download). The text block is then widened to 725 and its
                // action bar set to 753×100. Destroy takes effect at the end of the frame, so this
                // branch starts applying from the frame after.
                if (ContainerComentarios.transform.GetChild(j).GetChild(0).childCount == 1)
                {
                    ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(j).GetChild(0).childCount - 1).GetComponent<RectTransform>().sizeDelta = new Vector2(725, ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(j).GetChild(0).childCount - 1).GetComponent<RectTransform>().rect.height);
                    ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(0).GetChild(0).GetComponent<RectTransform>().sizeDelta = new Vector2(753, 100);

                    // With a link kept under the text, the link sits at the top (x 25) and the
                    // action bar is moved 100 units below it. Without a link, the action bar alone
                    // goes to the top.
                    if (ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(0).childCount == 2)
                    {
                        ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(0).GetChild(1).GetComponent<RectTransform>().anchoredPosition = new Vector3(25, 0, 0);
                        ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(0).GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector3(25, -100, 0);
                        ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(0).GetChild(1).GetComponent<RectTransform>().sizeDelta = new Vector2(753, 100);
                    }
                    else
                    {
                        ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(j).GetChild(0).childCount - 1).GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector3(25, 0, 0);
                    }
                }
                else
                {
                    // With an image beside the text, a text block shorter than 150 gets its action
                    // bar (and its link, if present) placed at fixed local offsets below the text.
                    // A taller block keeps the action bar at its anchored top, with the link 57
                    // units above it.
                    if(ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(j).GetChild(0).childCount - 1).GetComponent<RectTransform>().rect.height < 150)
                    {
                        if(ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(j).GetChild(0).childCount - 1).childCount == 2)
                        {
                            ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(j).GetChild(0).childCount - 1).GetChild(1).GetComponent<RectTransform>().localPosition = new Vector3(551.88f, -150, 0);
                            ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(j).GetChild(0).childCount - 1).GetChild(0).GetComponent<RectTransform>().localPosition = new Vector3(551.88f, -207, 0);
                        }
                        else
                        {
                            ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(j).GetChild(0).childCount - 1).GetChild(0).GetComponent<RectTransform>().localPosition = new Vector3(551.88f, -150, 0);
                        }
                    }
                    else
                    {
                        if (ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(j).GetChild(0).childCount - 1).childCount == 2)
                        {
                            ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(j).GetChild(0).childCount - 1).GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector3(0, -57, 0);
                            ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(j).GetChild(0).childCount - 1).GetChild(1).GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 0, 0);
                        }
                        else
                        {
                            ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(j).GetChild(0).childCount - 1).GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 0, 0);
                        }
                    }
                }

                // In both states the flag is set on and then off. Each change of a LayoutGroup
                // property marks it for a layout rebuild, so the row is recalculated every frame
                // after its reply container is opened or closed.
                if (ContainerComentarios.transform.GetChild(j).GetChild(1).gameObject.activeSelf)
                {
                    ContainerComentarios.transform.GetChild(j).GetComponent<VerticalLayoutGroup>().childForceExpandHeight = true;
                    ContainerComentarios.transform.GetChild(j).GetComponent<VerticalLayoutGroup>().childForceExpandHeight = false;
                }
                else
                {
                    ContainerComentarios.transform.GetChild(j).GetComponent<VerticalLayoutGroup>().childForceExpandHeight = true;
                    ContainerComentarios.transform.GetChild(j).GetComponent<VerticalLayoutGroup>().childForceExpandHeight = false;
                }

                // Each reply whose first child (the avatar/text line) is under 90 units tall is
                // given a 737×90 size, so short replies keep a uniform height.
                for (int k = 0; k < ContainerComentarios.transform.GetChild(j).GetChild(1).childCount; k++)
                {
                    if (ContainerComentarios.transform.GetChild(j).GetChild(1).GetChild(k).GetChild(0).GetComponent<RectTransform>().rect.height < 90)
                    {
                        ContainerComentarios.transform.GetChild(j).GetChild(1).GetChild(k).GetComponent<RectTransform>().sizeDelta = new Vector2(737, 90);
                    }
                }                
            }       
        }
    }

    /// <summary>
    /// Downloads the full comment list for userCodigo and builds rows for the page at startIndex.
    /// Paging is done here in blocks of 10, and every page request fetches the whole list again.
    /// With 25 comments, startIndex 0 builds items 0–9, 1 builds 10–19 and 2 builds 20–24.
    /// startIndex 0 first clears every existing row.
    /// </summary>
    public IEnumerator loadComentarios(int startIndex, string userCodigo)
    {
        // The current user's code is sent with the request, and the service returns per-user
        // values such as nikMegusta for the like state.
        UnityWebRequest wloadComentarios = UnityWebRequest.Get(user.mainPath + "Get_comentarios?codigo=" + userCodigo + "&codUsuario=" + user.codigo);
        yield return wloadComentarios.SendWebRequest();
        string temp = wloadComentarios.downloadHandler.text;
        // Cleanup shared by every response in this class. It decodes escaped non-ASCII characters,
        // strips HTML, turns real and escaped line breaks into the token "saltoLinea" (restored at
        // display time), turns tabs into "tabulaZioa", removes every backslash, and unquotes an
        // array stored as a string. For example, "d":"[{...}]" becomes "d":[{...}].
        temp = principal.DecodeEncodedNonAsciiCharacters(temp);
        temp = principal.StripHTML(temp);
        temp = temp.Replace("\r\n", "saltoLinea");
        temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        // The escaped newline must become the token before the next step removes backslashes;
        // otherwise "\n" would be left as a stray "n" in the text.
        temp = temp.Replace("\\n", "saltoLinea");
        temp = temp.Replace("\r", string.Empty);
        temp = temp.Replace("\t", "tabulaZioa");
        temp = temp.Replace("\\", string.Empty);
        temp = temp.Replace("]\"", "]");
        temp = temp.Replace("\"[", "[");
        listComentariosData = JsonUtility.FromJson<DataComentarios>(temp);

        // Yielding a non-yield-instruction object only waits one frame before the rows are built.
        yield return listComentariosData;

        if (listComentariosData != null)
        {
            if (startIndex == 0)
            {
                skrolZenb = 1;
                // Destroy is deferred to the end of the frame, so children are not detached during
                // the loop and index i still walks over all of them.
                for (int i = 0; i < ContainerComentarios.transform.childCount; i++)
                {
                    Destroy(ContainerComentarios.transform.GetChild(i).gameObject);
                }
            }

            // A strictly larger count means at least one item exists beyond this page. With
            // exactly 20 items and startIndex 1 the test fails and the remainder loop builds the
            // same 10–19.
            if (listComentariosData.d.Count > (startIndex * 10) + 10)
            {
                for (int k = startIndex * 10; k < (startIndex * 10) + 10; k++)
                {
                    instComentario = Instantiate(PrefabComentario, transform.position, Quaternion.identity);
                    // The row is named after the comment code. Other code reaches rows by child
                    // index, not by this name.
                    instComentario.name = "Comentario-" + listComentariosData.d[k].Codigo;
                    string argazki2 = string.Empty;
                    if (listComentariosData.d[k].Imagen != string.Empty)
                    {
                        // The token "ComIlla" is turned back into a double quote in the image
                        // path. The download URL keeps any folder part, while the cache key uses
                        // only the file name part.
                        argazki2 = user.mainPathImagenes + "idcontent/comentarios/" + listComentariosData.d[k].Imagen.Replace("ComIlla", "\"");
                        string rutaLocal = RutaLocal(Path.GetFileName(listComentariosData.d[k].Imagen.Replace("ComIlla", "\"")));
                        instComentario.transform.GetChild(0).GetChild(0).gameObject.SetActive(true);
                        // On a cache hit the stored bytes are decoded straight into a texture. The
                        // 8×8 size is only a placeholder that LoadImage replaces with the real
                        // image size.
                        if (rutaLocal != null && File.Exists(rutaLocal))
                        {
                            byte[] fileData;
                            fileData = File.ReadAllBytes(rutaLocal);
                            Texture2D tex = new Texture2D(8, 8);
                            tex.LoadImage(fileData);
                            Sprite spriteToUse3 = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0, 0), 100.0f);
                            instComentario.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = spriteToUse3;
                            instComentario.transform.GetChild(0).GetChild(0).GetComponent<Image>().preserveAspect = true;
                        }
                        else
                        {
                            // On a cache miss the coroutine waits for the download, which pauses
                            // building of all later rows on this page.
                            WWW www = new WWW(argazki2);
                            yield return www;
                            if (www.error == null)
                            {
                                try
                                {
                                    Texture2D imagen2;
                                    try
                                    {
                                        // A DXT1 texture is tried first. If creating or loading it
                                        // throws, an ARGB32 texture is used instead. The result is
                                        // re-encoded as PNG and written to the cache path (when
                                        // there is one), so the next visit takes the cache branch.
                                        imagen2 = new Texture2D(www.texture.width, www.texture.height, TextureFormat.DXT1, false);
                                        www.LoadImageIntoTexture(imagen2);
                                    }
                                    catch
                                    {
                                        imagen2 = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
                                        www.LoadImageIntoTexture(imagen2);
                                    }
                                    byte[] bytes2 = imagen2.EncodeToPNG();
                                    if (rutaLocal != null)
                                    {
                                        File.WriteAllBytes(rutaLocal, bytes2);
                                    }
                                    www.Dispose();
                                    www = null;
                                    Sprite spriteToUse3 = Sprite.Create(imagen2, new Rect(0.0f, 0.0f, imagen2.width, imagen2.height), new Vector2(0, 0), 100.0f);
                                    instComentario.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = spriteToUse3;
                                    instComentario.transform.GetChild(0).GetChild(0).GetComponent<Image>().preserveAspect = true;
                                }
                                catch (Exception)
                                {
                                }
                            }
                            else
                            {
                                // A failed download hides and destroys the image slot. LateUpdate
                                // then sees a body with one child and widens the text.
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

                    // The text block is always the body's last child, whether or not the image
                    // slot survived. In comment text "ComIlla" becomes an apostrophe, unlike in
                    // image names and links, where it becomes a double quote.
                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetComponent<TextMeshProUGUI>().SetText(listComentariosData.d[k].Comentario.Replace("ComIlla", "'").Replace("saltoLinea", Environment.NewLine));


                    // The link button is named "bLink-" plus k, the absolute index into
                    // listComentariosData.d. OnClick uses that index to read the URL back.
                    if (listComentariosData.d[k].Link!= String.Empty)
                    {
                        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().SetText(listComentariosData.d[k].Link.Replace("ComIlla", "\""));
                        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(1).GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(1).name = "bLink-" + k;
                    }
                    else
                    {
                        // Removing the unused link button leaves the text block with one child,
                        // the case LateUpdate pads by 43.
                        Destroy(instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(1).gameObject);
                    }

                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = listComentariosData.d[k].MeGustas + string.Empty;
                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetComponent<Text>().text = listComentariosData.d[k].Respuestas + string.Empty;

                    // Like, comment and replies buttons all call OnClick. Their names carry the
                    // comment code and k. Because rows are appended in order after a page-0 reset,
                    // k is also the row's child index in ContainerComentarios, which setMegusta
                    // and the replies toggle rely on.
                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(0).GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                    // A positive nikMegusta starts the row liked: the button is named
                    // "bNoMeGusta", so a click removes the like, and it shows the "bihotza02"
                    // sprite.
                    if (listComentariosData.d[k].nikMegusta > 0)
                    {
                        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(0).name = "bNoMeGusta-" + listComentariosData.d[k].Codigo + "-" + k;
                        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(0).GetChild(1).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("bihotza02");
                    }
                    else
                    {
                        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(0).name = "bMeGusta-" + listComentariosData.d[k].Codigo + "-" + k;
                        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(0).GetChild(1).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("bihotza01");
                    }

                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(1).GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                    // The comment button also carries the author's codUsuario as its fourth part.
                    // OnClick stores that part in the reply panel's name.
                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(1).name = "bComentar-" + listComentariosData.d[k].Codigo + "-" + k + "-" + listComentariosData.d[k].codUsuario;
                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(2).GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(2).name = "bRespuestas-" + listComentariosData.d[k].Codigo + "-" + k;
                    // worldPositionStays false lets the container's layout place the row instead
                    // of keeping the spawn position.
                    instComentario.transform.SetParent(ContainerComentarios.transform, false);
                    // Yielding after each row spreads the work of a page over several frames.
                    yield return null;
                }
            }
            else
            {
                // Last, partial page: it builds the rows from startIndex × 10 to the end of the
                // list, with the same steps as the full-page loop above.
                for (int k = startIndex * 10; k < listComentariosData.d.Count; k++)
                {
                    instComentario = Instantiate(PrefabComentario, transform.position, Quaternion.identity);
                    instComentario.name = "Comentario-" + listComentariosData.d[k].Codigo;
                    string argazki2 = string.Empty;
                    if (listComentariosData.d[k].Imagen != string.Empty)
                    {
                        argazki2 = user.mainPathImagenes + "idcontent/comentarios/" + listComentariosData.d[k].Imagen.Replace("ComIlla", "\"");
                        string rutaLocal = RutaLocal(Path.GetFileName(listComentariosData.d[k].Imagen.Replace("ComIlla", "\"")));
                        instComentario.transform.GetChild(0).GetChild(0).gameObject.SetActive(true);
                        if (rutaLocal != null && File.Exists(rutaLocal))
                        {
                            byte[] fileData;
                            fileData = File.ReadAllBytes(rutaLocal);
                            Texture2D tex = new Texture2D(8, 8);
                            tex.LoadImage(fileData);
                            Sprite spriteToUse3 = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0, 0), 100.0f);
                            instComentario.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = spriteToUse3;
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
                                    Texture2D imagen2;
                                    try
                                    {
                                        imagen2 = new Texture2D(www.texture.width, www.texture.height, TextureFormat.DXT1, false);
                                        www.LoadImageIntoTexture(imagen2);
                                    }
                                    catch
                                    {
                                        imagen2 = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
                                        www.LoadImageIntoTexture(imagen2);
                                    }
                                    byte[] bytes2 = imagen2.EncodeToPNG();
                                    if (rutaLocal != null)
                                    {
                                        File.WriteAllBytes(rutaLocal, bytes2);
                                    }
                                    www.Dispose();
                                    www = null;
                                    Sprite spriteToUse3 = Sprite.Create(imagen2, new Rect(0.0f, 0.0f, imagen2.width, imagen2.height), new Vector2(0, 0), 100.0f);
                                    instComentario.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = spriteToUse3;
                                    instComentario.transform.GetChild(0).GetChild(0).GetComponent<Image>().preserveAspect = true;
                                }
                                catch (Exception)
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

                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetComponent<TextMeshProUGUI>().SetText(listComentariosData.d[k].Comentario.Replace("ComIlla", "'").Replace("saltoLinea", Environment.NewLine));

                    if (listComentariosData.d[k].Link != String.Empty)
                    {
                        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().SetText(listComentariosData.d[k].Link.Replace("ComIlla", "\""));
                        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(1).GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(1).name = "bLink-" + k;
                    }
                    else
                    {
                        Destroy(instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(1).gameObject);
                    }

                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = listComentariosData.d[k].MeGustas + string.Empty;
                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetComponent<Text>().text = listComentariosData.d[k].Respuestas + string.Empty;

                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(0).GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                    if (listComentariosData.d[k].nikMegusta > 0)
                    {
                        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(0).name = "bNoMeGusta-" + listComentariosData.d[k].Codigo + "-" + k;
                        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(0).GetChild(1).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("bihotza02");
                    }
                    else
                    {
                        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(0).name = "bMeGusta-" + listComentariosData.d[k].Codigo + "-" + k;
                        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(0).GetChild(1).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("bihotza01");
                    }

                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(1).GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(1).name = "bComentar-" + listComentariosData.d[k].Codigo + "-" + k + "-" + listComentariosData.d[k].codUsuario;
                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(2).GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                    instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(2).name = "bRespuestas-" + listComentariosData.d[k].Codigo + "-" + k;
                    instComentario.transform.SetParent(ContainerComentarios.transform, false);
                    yield return null;
                }
            }
        }
    }

    /// <summary>
    /// Opens the profile of codUsuario. blok, esp and uni are relationship, role and union state
    /// strings chosen by the caller. The method first sets the friend and union buttons from those
    /// states, then downloads the profile and fills name, progress, place, age, number, avatar and
    /// background. The loading panel is hidden only when the profile has at least one item.
    /// </summary>
    public IEnumerator loadUsuarioAmigo(int codUsuario, string blok, string esp, string uni)
    {
        PanelEspecialistaAmigo.SetActive(false);
        PanelUsuarioAmigo.SetActive(true);

        egoera = blok;
        role = esp;
        union = uni;

        // The union opener's name holds all four original arguments, so the "bIrekiLagunaUnion"
        // click can pass them to KargatuUnion. It is written before uni is reassigned below.
        PanelUsuarioAmigo.transform.GetChild(0).GetChild(1).name = "bIrekiLagunaUnion-" + codUsuario + "-" + blok + "-" + esp + "-" + uni;
        // For "ezlaguna" and "eskaera" both overlay children of the avatar area are hidden.
        // "eskaera" shows the remove sprites and names ("bKendu", "bKenduUnion"). "ezlaguna" shows
        // the add sprites and names ("bAgregar", "bUnion").
        if (blok == "ezlaguna" || blok == "eskaera")
        {
            if (blok == "eskaera")
            {
                PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(0).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("laguna-kendu");
                PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(0).name = "bKendu";

                PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(2).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("union-lodia");
                PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(2).name = "bKenduUnion";
                // Forcing uni here routes the union block below into its "lagunaUnion" branch. For
                // blok "eskaera" that branch re-activates the avatar child 2 that was just hidden.
                uni = "lagunaUnion";
            }
            else
            {
                PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(0).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("laguna-gehitu");
                PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(0).name = "bAgregar";

                PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(2).name = "bUnion";
                PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(2).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("union");
            }
            PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(2).GetChild(2).gameObject.SetActive(false);
            PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(2).GetChild(1).gameObject.SetActive(false);
        }
        else if (blok == "laguna")
        {
            PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(2).GetChild(2).gameObject.SetActive(true);
            PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(2).GetChild(1).gameObject.SetActive(false);
            PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(0).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("laguna-kendu");
            PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(0).name = "bKendu";

            PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(2).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("union-lodia");
            PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(2).name = "bKenduUnion";
            uni = "lagunaUnion";
        }
        else if (blok == "blokeatua")
        {
            PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(2).GetChild(2).gameObject.SetActive(false);
            PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(2).GetChild(1).gameObject.SetActive(true);
        }

        // The union state is applied after the relationship state, so for the union button it
        // wins. For example, blok "ezlaguna" with uni "eskaeraUnion" ends with the button named
        // "bKenduUnion".
        if (uni == "ezlagunaUnion" || uni == "eskaeraUnion")
        {
            if (uni == "eskaeraUnion")
            {
                PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(2).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("union-lodia");
                PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(2).name = "bKenduUnion";
                uni = "lagunaUnion";
            }
            else
            {
                PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(2).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("union");
            }
        }
        else if (uni == "lagunaUnion")
        {
            PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(2).GetChild(2).gameObject.SetActive(true);
            PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(2).GetChild(1).gameObject.SetActive(false);

            PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(2).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("union-lodia");
            PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(2).name = "bKenduUnion";
        }

        // Profile request: codUsuario is the logged-in user and codAmigo the viewed one.
        // CargarUsuarioUnion sends the two codes the other way round.
        UnityWebRequest wloadUsuarioDatos = UnityWebRequest.Get(user.mainPath + "Get_datos_Usuario?codUsuario=" + user.codigo + "&codAmigo=" + codUsuario);
        yield return wloadUsuarioDatos.SendWebRequest();
        string temp = wloadUsuarioDatos.downloadHandler.text;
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
        listUsuarioData = JsonUtility.FromJson<DataUsuario>(temp);

        yield return listUsuarioData;

        if (listUsuarioData != null && listUsuarioData.d.Count > 0)
        {
            PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(1).GetComponent<Text>().text = listUsuarioData.d[0].nombre.Replace("ComIlla", "\"");
            // Decimal division keeps the two-place rounding exact. For example, porcentaje 73
            // gives 0.73 as the bar's fillAmount, and 150 gives 1.5.
            dec = Math.Round((decimal)listUsuarioData.d[0].porcentaje / 100, 2);
            PanelUsuarioAmigo.transform.GetChild(0).GetChild(1).GetComponent<Image>().fillAmount = (float)dec;

            PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = listUsuarioData.d[0].pueblo;
            PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(1).GetComponent<Text>().text = listUsuarioData.d[0].estado;

            int adina = 0;
            // Only the text before the first space is parsed, so a value with a time part such as
            // "date time" still yields the date.
            string[] lag = listUsuarioData.d[0].fechaNacimiento.Split(' ');
            string data = lag[0];

            DateTime dat = principal.DateTimeParse(data);
            string eguna = dat.Day + string.Empty;
            string hilab = dat.Month + string.Empty;
            string urtea = dat.Year + string.Empty;

            // True once this year's birthday has been reached. For example, born 15/6/1990 and
            // today 10/6/2024: same month, day 10 < 15, so the age is 2024 − 1990 − 1 = 33. On
            // 15/6/2024 it is 34.
            bool beteta = false;
            if (DateTime.Now.Month < int.Parse(hilab))
            {
                beteta = false;
            }
            else if (DateTime.Now.Month > int.Parse(hilab))
            {
                beteta = true;
            }
            else
            {
                if (DateTime.Now.Day < int.Parse(eguna))
                {
                    beteta = false;
                }
                else
                {
                    beteta = true;
                }
            }

            if (beteta)
            {
                adina = DateTime.Now.Year - int.Parse(urtea);
            }
            else
            {
                adina = DateTime.Now.Year - int.Parse(urtea) - 1;
            }

            // An age of 0, also reached when the birth year equals the current year, hides the age
            // label.
            if (adina == 0)
            {
                PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(2).gameObject.SetActive(false);
            }
            else
            {
                PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(2).gameObject.SetActive(true);
                // idioma "1" uses the Spanish suffix; any other value uses English.
                if(user.idioma == "1")
                {
                    PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(2).GetComponent<Text>().text = adina + " años";
                }
                else
                {
                    PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(2).GetComponent<Text>().text = adina + " years old";
                }
            }

            PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(3).GetChild(0).GetComponent<Text>().text = listUsuarioData.d[0].senderoNatal + string.Empty;

            // The default sprite is set first, so the chat and union panels have an avatar even
            // when the download below fails.
            spriteToUseArg = principal.spriteToUseDefault;
            string irudia = listUsuarioData.d[0].avatar.Replace("ComIlla", "\"");
            string argazki = string.Empty;
            if (irudia != string.Empty)
            {
                // The avatar is cached under its name as given, without Path.GetFileName. If that
                // name resolves outside persistentDataPath, RutaLocal returns null and the image
                // is downloaded without caching.
                argazki = user.mainPathImagenes + "idcontent/usuarios/" + irudia;
                string rutaIrudia = RutaLocal(irudia);
                if (rutaIrudia != null && File.Exists(rutaIrudia))
                {
                    byte[] fileData;
                    fileData = File.ReadAllBytes(rutaIrudia);
                    Texture2D tex = new Texture2D(8, 8);
                    tex.LoadImage(fileData);
                    spriteToUseArg = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0, 0), 100.0f);
                    PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(2).GetComponent<Image>().sprite = spriteToUseArg;
                }
                else
                {
                    // Download path: same DXT1-then-ARGB32 conversion and PNG caching as for
                    // comment images. Here the texture also becomes spriteToUseArg for later
                    // panels.
                    WWW www = new WWW(argazki);
                    yield return www;
                    if (www.error == null)
                    {
                        Texture2D imagen2;
                        try
                        {
                            imagen2 = new Texture2D(www.texture.width, www.texture.height, TextureFormat.DXT1, false);
                            www.LoadImageIntoTexture(imagen2);
                        }
                        catch
                        {
                            imagen2 = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
                            www.LoadImageIntoTexture(imagen2);
                        }
                        byte[] bytes2 = imagen2.EncodeToPNG();
                        if (rutaIrudia != null)
                        {
                            File.WriteAllBytes(rutaIrudia, bytes2);
                        }
                        spriteToUseArg = Sprite.Create(imagen2, new Rect(0.0f, 0.0f, imagen2.width, imagen2.height), new Vector2(0, 0), 100.0f);
                        PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(2).GetComponent<Image>().sprite = spriteToUseArg;
                    }
                    else
                    {
                        // A failed download shows the default sprite; spriteToUseArg already holds
                        // the same default.
                        PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(2).GetComponent<Image>().sprite = principal.spriteToUseDefault;
                    }
                }
            }
            else
            {
                PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(2).GetComponent<Image>().sprite = principal.spriteToUseDefault;
            }        

            // The background follows the same cache-or-download steps as the avatar, but its
            // sprite is used only on this panel.
            string fondoa = listUsuarioData.d[0].fondo.Replace("ComIlla", "\"");
            
            argazki = string.Empty;
            if (fondoa != string.Empty)
            {
                argazki = user.mainPathImagenes + "idcontent/usuarios/" + fondoa;
                string rutaFondoa = RutaLocal(fondoa);
                if (rutaFondoa != null && File.Exists(rutaFondoa))
                {
                    byte[] fileData;
                    fileData = File.ReadAllBytes(rutaFondoa);
                    Texture2D tex = new Texture2D(8, 8);
                    tex.LoadImage(fileData);
                    Sprite spriteToUseMalla = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0, 0), 100.0f);
                    PanelUsuarioAmigo.transform.GetChild(0).GetComponent<Image>().sprite = spriteToUseMalla;
                }
                else
                {
                    WWW www = new WWW(argazki);
                    yield return www;
                    if (www.error == null)
                    {
                        Texture2D imagen2;
                        try
                        {
                            imagen2 = new Texture2D(www.texture.width, www.texture.height, TextureFormat.DXT1, false);
                            www.LoadImageIntoTexture(imagen2);
                        }
                        catch
                        {
                            imagen2 = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
                            www.LoadImageIntoTexture(imagen2);
                        }
                        byte[] bytes2 = imagen2.EncodeToPNG();
                        if (rutaFondoa != null)
                        {
                            File.WriteAllBytes(rutaFondoa, bytes2);
                        }
                        Sprite spriteToUse3 = Sprite.Create(imagen2, new Rect(0.0f, 0.0f, imagen2.width, imagen2.height), new Vector2(0, 0), 100.0f);
                        PanelUsuarioAmigo.transform.GetChild(0).GetComponent<Image>().sprite = spriteToUse3;
                    }
                    else
                    {
                        PanelUsuarioAmigo.transform.GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
                    }
                }
            }
            else
            {
                // Without a background file the panel shows the avatar sprite (or the default) as
                // its background.
                PanelUsuarioAmigo.transform.GetChild(0).GetComponent<Image>().sprite = spriteToUseArg;
            }
            PanelUsuarioAmigo.SetActive(true);

            // Hides the loading panel opened elsewhere. This point is reached only after both
            // images have been resolved.
            principal.PanelCargandoFalse();
            bukatu = true;            
            yield return null;
        }
    }

    /// <summary>
    /// Rebuilds the replies of comment codigo inside row k's reply container (row child 1). The old
    /// reply objects are destroyed first. Replies written by the current user use the prefab with a
    /// delete button named "bEzabatuRespuesta-replyCode-k-codigo". OnClick copies those three parts
    /// into the confirmation popup.
    /// </summary>
    private IEnumerator loadRespuestas(int codigo, int k)
    {
        UnityWebRequest wloadComentarios = UnityWebRequest.Get(user.mainPath + "Get_respuestas?codigo=" + codigo + "&codUsuario=" + user.codigo);
        yield return wloadComentarios.SendWebRequest();
        string temp = wloadComentarios.downloadHandler.text;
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
        listRespuestasData = JsonUtility.FromJson<DataRespuestas>(temp);

        if (listRespuestasData != null)
        {
            for (int i = 0; i < ContainerComentarios.transform.GetChild(k).GetChild(1).childCount; i++)
            {
                Destroy(ContainerComentarios.transform.GetChild(k).GetChild(1).GetChild(i).gameObject);
            }

            for (int j = 0; j < listRespuestasData.d.Count; j++)
            {
                // user.codigo is a string, so the reply's numeric author code is converted to text
                // before comparing.
                if (listRespuestasData.d[j].codUsuario + string.Empty == user.codigo)
                {
                    instRespuesta = Instantiate(PrefabRespuestaEliminar, transform.position, Quaternion.identity);
                    instRespuesta.transform.GetChild(0).GetChild(2).name = "bEzabatuRespuesta-" + listRespuestasData.d[j].codigo + "-" + k + "-" + codigo;
                    instRespuesta.transform.GetChild(0).GetChild(2).GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                }
                else
                {
                    instRespuesta = Instantiate(PrefabRespuesta, transform.position, Quaternion.identity);
                }
                instRespuesta.transform.GetChild(0).GetComponent<TextMeshProUGUI>().SetText(listRespuestasData.d[j].Respuesta.Replace("ComIlla", "\"").Replace("saltoLinea", Environment.NewLine));

                // Maps rolecod 2 to "espezialista" and 1 to "ezespezialista". Any other value
                // leaves role empty, so that reply gets no profile button.
                string role = string.Empty;
                if (listRespuestasData.d[j].rolecod == 2)
                {
                    role = "espezialista";
                }
                else if (listRespuestasData.d[j].rolecod == 1)
                {
                    role = "ezespezialista";
                }
                
                // Other users' avatars become a button whose name packs the author code, EGOERA,
                // role and EGOERAUNION, in that order. The click goes to usuarios.OnClick, not to
                // this class.
                if (role!=string.Empty && listRespuestasData.d[j].codUsuario + string.Empty != user.codigo)
                {
                    instRespuesta.transform.GetChild(0).GetChild(0).name = "bUsuario-" + listRespuestasData.d[j].codUsuario + "-" + listRespuestasData.d[j].EGOERA + "-" + role + "-" + listRespuestasData.d[j].EGOERAUNION;
                    instRespuesta.transform.GetChild(0).GetChild(0).GetComponent<Button>().onClick.AddListener(() => { usuarios.OnClick(); });
                }

                string argazki = string.Empty;
                if (listRespuestasData.d[j].avatar != string.Empty)
                {
                    argazki = user.mainPathImagenes + "idcontent/usuarios/" + listRespuestasData.d[j].avatar;
                    string rutaAvatar = RutaLocal(listRespuestasData.d[j].avatar);
                    if (rutaAvatar != null && File.Exists(rutaAvatar))
                    {
                        byte[] fileData;
                        fileData = File.ReadAllBytes(rutaAvatar);
                        Texture2D tex = new Texture2D(8, 8);
                        tex.LoadImage(fileData);
                        Sprite spriteToUse = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0, 0), 100.0f);
                        instRespuesta.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                    }

                    // The reply avatar is requested from the server in this step and written to
                    // the cache path when the download succeeds.
                    WWW www = new WWW(argazki);
                    yield return www;
                    if (www.error == null)
                    {
                        Texture2D imagen2;
                        try
                        {
                            imagen2 = new Texture2D(www.texture.width, www.texture.height, TextureFormat.DXT1, false);
                            www.LoadImageIntoTexture(imagen2);
                        }
                        catch
                        {
                            imagen2 = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
                            www.LoadImageIntoTexture(imagen2);
                        }
                        byte[] bytes2 = imagen2.EncodeToPNG();
                        if (rutaAvatar != null)
                        {
                            File.WriteAllBytes(rutaAvatar, bytes2);
                        }
                        Sprite spriteToUse = Sprite.Create(imagen2, new Rect(0.0f, 0.0f, imagen2.width, imagen2.height), new Vector2(0, 0), 100.0f);
                        instRespuesta.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                    }
                    else
                    {
                        // Replies with a failed download or without an avatar show the default
                        // sprite with its aspect ratio preserved.
                        instRespuesta.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
                        instRespuesta.transform.GetChild(0).GetChild(0).GetComponent<Image>().preserveAspect = true;
                    }
                }
                else
                {
                    instRespuesta.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
                    instRespuesta.transform.GetChild(0).GetChild(0).GetComponent<Image>().preserveAspect = true;
                }
                // The reply is attached only after its avatar is resolved, so replies appear one
                // by one in list order.
                instRespuesta.transform.SetParent(ContainerComentarios.transform.GetChild(k).GetChild(1), false);
            }
        }
        yield return null;
    }

    /// <summary>
    /// Sends a like for comment codigo, then updates row comentario (a child index as text) without
    /// reading the response. The button becomes "bNoMeGusta", the heart sprite changes, and the
    /// count label is increased by one, for example "4" → "5". A non-numeric label makes int.Parse
    /// throw.
    /// </summary>
    private IEnumerator setMegusta(string codigo, string comentario)
    {
        UnityWebRequest wsetMegusta = UnityWebRequest.Get(user.mainPath + "Set_MeGusta?codUsuario=" + user.codigo + "&codComentario=" + codigo + string.Empty);
        yield return wsetMegusta.SendWebRequest();

        ContainerComentarios.transform.GetChild(int.Parse(comentario)).transform.GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(comentario)).transform.GetChild(0).childCount-1).GetChild(0).GetChild(0).name = "bNoMeGusta-" + codigo + "-" + comentario;
        ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(comentario)).transform.GetChild(0).childCount-1).GetChild(0).GetChild(0).GetChild(1).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("bihotza02");
        ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(comentario)).transform.GetChild(0).childCount-1).GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = (int.Parse(ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(comentario)).transform.GetChild(0).childCount-1).GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text) + 1) + string.Empty;
    }

    /// <summary>
    /// Mirror of setMegusta: it removes the like, renames the button to "bMeGusta", restores
    /// "bihotza01" and decreases the count, for example "5" → "4".
    /// </summary>
    private IEnumerator setNoMegusta(string codigo, string comentario)
    {
        UnityWebRequest wsetMegusta = UnityWebRequest.Get(user.mainPath + "Set_NoMeGusta?codUsuario=" + user.codigo + "&codComentario=" + codigo + string.Empty);
        yield return wsetMegusta.SendWebRequest();

        ContainerComentarios.transform.GetChild(int.Parse(comentario)).transform.GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(comentario)).transform.GetChild(0).childCount-1).GetChild(0).GetChild(0).name = "bMeGusta-" + codigo + "-" + comentario;
        ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(comentario)).transform.GetChild(0).childCount-1).GetChild(0).GetChild(0).GetChild(1).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("bihotza01");
        ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(comentario)).transform.GetChild(0).childCount-1).GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = (int.Parse(ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(comentario)).transform.GetChild(0).childCount-1).GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text) - 1) + string.Empty;
    }

    /// <summary>
    /// Posts a reply to codComentario with the text from the Respuesta panel's input. nondik is the
    /// origin tag taken from the reply panel's name. Nothing happens until a profile has been
    /// loaded. An empty text shows the CampoVacio message for 3 seconds instead of sending.
    /// </summary>
    private IEnumerator respuestaNueva(int codComentario, string nondik)
    {
        if (listUsuarioData != null)
        {
            // The text is URL-escaped before principal.tildeak processes it. Only an empty input
            // escapes to an empty string, so the empty check below is equivalent to checking the
            // raw input.
            string textu = UnityWebRequest.EscapeURL(Respuesta.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(1).GetComponent<InputField>().text);

            // Resets the shared reply panel before the request, so the input is cleared even when
            // the send fails.
            comentarios.ResetRespuesta();
            if (textu != string.Empty)
            {
                UnityWebRequest winsertComentario = UnityWebRequest.Get(user.mainPath + "Insert_Respuesta?codUsuario=" + user.codigo + "&codComentario=" + codComentario + "&texto=" + principal.tildeak(textu) + "&notifikazioa=0");
                yield return winsertComentario.SendWebRequest();
                string temp = winsertComentario.downloadHandler.text;

                // Only a response without any '-' character is taken as success. Otherwise the
                // coroutine ends with the panel still open and no message shown.
                if (!temp.Contains("-"))
                {
                    for (int i = 0; i < ContainerComentarios.transform.childCount; i++)
                    {
                        Destroy(ContainerComentarios.transform.GetChild(i).gameObject);
                    }

                    // "HBC" reloads the comments of user code "6". Any other origin, including the
                    // "HUA" set by this class's "bComentar", reloads the viewed profile's comments
                    // from page 0, which also resets skrolZenb.
                    if (nondik == "HBC")
                    {
                        yield return StartCoroutine(loadComentarios(0, "6"));
                    }
                    else
                    {
                        yield return StartCoroutine(loadComentarios(0, listUsuarioData.d[0].codigo + string.Empty));
                    }
                    // The homePrivolor comment lists are reloaded from page 0 as well, so they
                    // show the new reply count.
                    StartCoroutine(homePrivolor.loadComentariosTodos(0));
                    StartCoroutine(homePrivolor.loadComentarios(0));

                    EnviarCorrecto.gameObject.SetActive(true);
                    PopUp.SetActive(true);
                    // The success message stays for 3 seconds before the popup and the reply panel
                    // close.
                    yield return new WaitForSeconds(3);
                    PopUp.SetActive(false);
                    EnviarCorrecto.gameObject.SetActive(false);
                    PanelNuevaRespuesta.SetActive(false);
                }
            }
            else
            {
                CampoVacio.gameObject.SetActive(true);
                PopUp.SetActive(true);
                yield return new WaitForSeconds(3);
                PopUp.SetActive(false);
                CampoVacio.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Sends a friend request from the current user to lag. When t is true it uses the notifying
    /// endpoint and then shows the small "request sent" popup. When t is false it uses the
    /// non-notifying endpoint and shows nothing.
    /// </summary>
    public IEnumerator agregatuLaguna(int lag, bool t)
    {
        if (t)
        {
            UnityWebRequest wsetAmigo1 = UnityWebRequest.Get(user.mainPath + "set_amigo?codusuario=" + user.codigo + "&codamigo=" + lag + string.Empty);
            yield return wsetAmigo1.SendWebRequest();
        }
        else
        {
            UnityWebRequest wsetAmigo1 = UnityWebRequest.Get(user.mainPath + "set_amigo_no_notificado?codusuario=" + user.codigo + "&codamigo=" + lag + string.Empty);
            yield return wsetAmigo1.SendWebRequest();
        }

        if (t)
        {
            SolicitudEnviada.gameObject.SetActive(true);
            bAceptarPU.SetActive(true);
            PopUpTxikia.SetActive(true);
        }
    }

    /// <summary>
    /// Ends the friendship in both directions with two calls that swap codusuario and codamigo,
    /// then reloads the friends list in Amigos.
    /// </summary>
    public IEnumerator kenduLaguna(int lag)
    {
        UnityWebRequest wsetAmigo1 = UnityWebRequest.Get(user.mainPath + "Eliminar_amigo?codusuario=" + user.codigo + "&codamigo=" + lag + string.Empty);
        yield return wsetAmigo1.SendWebRequest();

        UnityWebRequest wsetAmigo2 = UnityWebRequest.Get(user.mainPath + "Eliminar_amigo?codusuario=" + lag + "&codamigo=" + user.codigo + string.Empty);
        yield return wsetAmigo2.SendWebRequest();

        StartCoroutine(amigos.loadAmigos());
    }

    /// <summary>
    /// Opens the chat with the viewed profile. It fills the chat header from listUsuarioData and
    /// spriteToUseArg, looks up the conversation code, and builds one page of 30 messages
    /// (startIndex) into chats.ContainerMensajes. Then it shows the conversation panel, notifies
    /// the server, and moves PanelGeneral to page 4. ind is only passed on in the next-page button
    /// name.
    /// </summary>
    private IEnumerator loadChatAmigo(int ind, int startIndex)
    {
        if (listUsuarioData != null)
        {
            chats.PanelConversacion.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = spriteToUseArg;
            // The header button name uses the egoera, role and union fields saved by
            // loadUsuarioAmigo, so it reflects the states passed when the profile was opened.
            chats.PanelConversacion.transform.GetChild(0).GetChild(0).name = "bUsuario-" + listUsuarioData.d[0].codigo + "-" + egoera + "-" + role + "-" + union;
            chats.PanelConversacion.transform.GetChild(1).GetComponent<Image>().sprite = spriteToUseArg;
            chats.PanelConversacion.transform.GetChild(0).GetChild(1).GetComponent<Text>().text = listUsuarioData.d[0].nombre.Replace("ComIlla", "\"");
            chats.PanelConversacion.transform.GetChild(0).GetChild(2).name = "bBloquear-" + listUsuarioData.d[0].codigo;

            UnityWebRequest wloadCod = UnityWebRequest.Get(user.mainPath + "Get_cod_conversacion?codUsuario=" + user.codigo + "&codAmigo=" + listUsuarioData.d[0].codigo);
            yield return wloadCod.SendWebRequest();
            // Reduces the response to a bare value by removing the newline/tab tokens' sources,
            // backslashes, braces, quotes and "d:". For example, {"d":"123"} becomes 123.
            string tempCode = wloadCod.downloadHandler.text;
            tempCode = tempCode.Replace("\r\n", "saltoLinea");
            tempCode = tempCode.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
            tempCode = tempCode.Replace("\r", string.Empty);
            tempCode = tempCode.Replace("\t", "tabulaZioa");
            tempCode = tempCode.Replace("\\", string.Empty);
            tempCode = tempCode.Replace("]\"", "]");
            tempCode = tempCode.Replace("\"[", "[");
            tempCode = tempCode.Replace("{", string.Empty).Replace("}", string.Empty);
            tempCode = tempCode.Replace("\"", string.Empty).Replace("d:", string.Empty);
            // A "null" code loads no messages. The panel is still shown below, and its name then
            // contains "null".
            if (tempCode.Contains("null"))
            {

            }
            else
            {
                UnityWebRequest wloadConversacion = UnityWebRequest.Get(user.mainPath + "Get_conversacion?codConversacion=" + tempCode + string.Empty);
                yield return wloadConversacion.SendWebRequest();
                string temp = wloadConversacion.downloadHandler.text;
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
                chats.listMensajesData = JsonUtility.FromJson<Chats.DataMensaje>(temp);

                if (chats.listMensajesData != null)
                {
                    if (startIndex == 0)
                    {
                        for (int i = 0; i < chats.ContainerMensajes.transform.childCount; i++)
                        {
                            Destroy(chats.ContainerMensajes.transform.GetChild(i).gameObject);
                        }
                    }

                    // Same strict paging test as for comments, in blocks of 30. With 75 messages,
                    // startIndex 0 builds 0–29, 1 builds 30–59 and 2 builds 60–74 without a next
                    // button.
                    if (chats.listMensajesData.d.Count > (startIndex * 30) + 30)
                    {
                        for (int j = startIndex * 30; j < (startIndex * 30) + 30; j++)
                        {
                            GameObject instMensaje;
                            // Messages whose sender equals the current user use the "Usuario"
                            // prefabs; all others use the "Amigo" prefabs. The precedence is link,
                            // then image, then video, then plain text.
                            if (chats.listMensajesData.d[j].codUsuario == int.Parse(user.codigo))
                            {
                                if (chats.listMensajesData.d[j].link != string.Empty)
                                {
                                    instMensaje = Instantiate(chats.PrefabChatUsuarioLink, transform.position, Quaternion.identity);
                                    instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().SetText(chats.listMensajesData.d[j].link.Replace("ComIlla", "\""));
                                    // The link text itself is put after "bIrekiLink-" in the
                                    // button name, so any '-' inside the link becomes an extra
                                    // part when the name is split.
                                    instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).name = "bIrekiLink-" + chats.listMensajesData.d[j].link.Replace("ComIlla", "\"");
                                    instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                                }
                                else if (chats.listMensajesData.d[j].imagen != string.Empty)
                                {
                                    instMensaje = Instantiate(chats.PrefabChatUsuarioFoto, transform.position, Quaternion.identity);
                                    string argazki = user.mainPathImagenes + "idcontent/chat/" + chats.listMensajesData.d[j].imagen.Replace("ComIlla", "\"");
                                    string rutaLocal = RutaLocal(chats.listMensajesData.d[j].imagen.Replace("ComIlla", "\""));
                                    if (rutaLocal != null && File.Exists(rutaLocal))
                                    {
                                        byte[] fileData;
                                        fileData = File.ReadAllBytes(rutaLocal);
                                        Texture2D tex = new Texture2D(8, 8);
                                        tex.LoadImage(fileData);
                                        Sprite spriteToUse = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0, 0), 100.0f);
                                        instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                                        instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().preserveAspect = true;
                                        instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).name = "bIrekiFoto-";
                                    }
                                    else
                                    {
                                        WWW www = new WWW(argazki);
                                        yield return www;
                                        // If the image download fails, the message keeps the
                                        // prefab's image and is not renamed.
                                        if (www.error == null)
                                        {
                                            Texture2D imagen2;
                                            try
                                            {
                                                imagen2 = new Texture2D(www.texture.width, www.texture.height, TextureFormat.DXT1, false);
                                                www.LoadImageIntoTexture(imagen2);
                                            }
                                            catch
                                            {
                                                imagen2 = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
                                                www.LoadImageIntoTexture(imagen2);
                                            }
                                            byte[] bytes2 = imagen2.EncodeToPNG();
                                            if (rutaLocal != null)
                                            {
                                                File.WriteAllBytes(rutaLocal, bytes2);
                                            }
                                            Sprite spriteToUse = Sprite.Create(imagen2, new Rect(0.0f, 0.0f, imagen2.width, imagen2.height), new Vector2(0, 0), 100.0f);
                                            instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                                            instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().preserveAspect = true;
                                            instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).name = "bIrekiFoto-";
                                        }
                                    }
                                }
                                else if (chats.listMensajesData.d[j].video != string.Empty)
                                {
                                    instMensaje = Instantiate(chats.PrefabChatUsuarioVideo, transform.position, Quaternion.identity);
                                    instMensaje.GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                                    instMensaje.name = "irekiBideoa-" + chats.listMensajesData.d[j].video.Replace("ComIlla", "\"");
                                }
                                else
                                {
                                    instMensaje = Instantiate(chats.PrefabChatUsuario, transform.position, Quaternion.identity);
                                    instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = chats.listMensajesData.d[j].mensaje.Replace("ComIlla", "\"");
                                }
                            }
                            else
                            {
                                if (chats.listMensajesData.d[j].link != string.Empty)
                                {
                                    instMensaje = Instantiate(chats.PrefabChatAmigoLink, transform.position, Quaternion.identity);
                                    instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = chats.listMensajesData.d[j].link.Replace("ComIlla", "\"");
                                    instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).name = "bIrekiLink-" + chats.listMensajesData.d[j].link.Replace("ComIlla", "\"");
                                    instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                                }
                                else if (chats.listMensajesData.d[j].imagen != string.Empty)
                                {
                                    instMensaje = Instantiate(chats.PrefabChatAmigoFoto, transform.position, Quaternion.identity);
                                    string argazki = user.mainPathImagenes + "idcontent/chat/" + chats.listMensajesData.d[j].imagen.Replace("ComIlla", "\"");
                                    string rutaLocal = RutaLocal(chats.listMensajesData.d[j].imagen.Replace("ComIlla", "\""));
                                    if (rutaLocal != null && File.Exists(rutaLocal))
                                    {
                                        byte[] fileData;
                                        fileData = File.ReadAllBytes(rutaLocal);
                                        Texture2D tex = new Texture2D(8, 8);
                                        tex.LoadImage(fileData);
                                        Sprite spriteToUse = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0, 0), 100.0f);
                                        instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                                        instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().preserveAspect = true;
                                        instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).name = "bIrekiFoto-";
                                    }
                                    else
                                    {
                                        WWW www = new WWW(argazki);
                                        yield return www;
                                        if (www.error == null)
                                        {
                                            Texture2D imagen2;
                                            try
                                            {
                                                imagen2 = new Texture2D(www.texture.width, www.texture.height, TextureFormat.DXT1, false);
                                                www.LoadImageIntoTexture(imagen2);
                                            }
                                            catch
                                            {
                                                imagen2 = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
                                                www.LoadImageIntoTexture(imagen2);
                                            }
                                            byte[] bytes2 = imagen2.EncodeToPNG();
                                            if (rutaLocal != null)
                                            {
                                                File.WriteAllBytes(rutaLocal, bytes2);
                                            }
                                            Sprite spriteToUse = Sprite.Create(imagen2, new Rect(0.0f, 0.0f, imagen2.width, imagen2.height), new Vector2(0, 0), 100.0f);
                                            instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                                            instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().preserveAspect = true;
                                            instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).name = "bIrekiFoto-";
                                        }
                                    }                                    
                                }
                                else if (chats.listMensajesData.d[j].video != string.Empty)
                                {
                                    instMensaje = Instantiate(chats.PrefabChatAmigoVideo, transform.position, Quaternion.identity);
                                    instMensaje.GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                                    instMensaje.name = "irekiBideoa-" + chats.listMensajesData.d[j].video.Replace("ComIlla", "\"");

                                }
                                else
                                {
                                    instMensaje = Instantiate(chats.PrefabChatAmigo, transform.position, Quaternion.identity);
                                    instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = chats.listMensajesData.d[j].mensaje.Replace("ComIlla", "\"");
                                }
                            }
                            instMensaje.transform.SetParent(chats.ContainerMensajes.transform, false);
                            // Each message moves to the top, so the order of d is reversed on
                            // screen, and a later page ends up above the earlier ones.
                            instMensaje.transform.SetAsFirstSibling();
                        }

                        // The next-page button is also moved to the top. Its name holds the next
                        // startIndex and ind, and "bSiguienteMensajes" destroys it (child 0)
                        // before loading that page.
                        instSiguiente = Instantiate(PrefabSiguiente, transform.position, Quaternion.identity);
                        instSiguiente.transform.GetChild(0).name = "bSiguienteMensajes-" + (startIndex + 1) + "-" + ind;
                        instSiguiente.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                        instSiguiente.transform.SetParent(chats.ContainerMensajes.transform, false);
                        instSiguiente.transform.SetAsFirstSibling();
                    }
                    else
                    {
                        // Last, partial page. It differs from the full-page loop in two ways:
                        // image messages are named "bFoto"/"bFotoLaguna" with a click listener on
                        // the message root, and in plain text "ComIlla" becomes an apostrophe
                        // instead of a double quote.
                        for (int j = startIndex * 30; j < chats.listMensajesData.d.Count; j++)
                        {
                            GameObject instMensaje;
                            if (chats.listMensajesData.d[j].codUsuario == int.Parse(user.codigo))
                            {
                                if (chats.listMensajesData.d[j].link != string.Empty)
                                {
                                    instMensaje = Instantiate(chats.PrefabChatUsuarioLink, transform.position, Quaternion.identity);
                                    instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().SetText(chats.listMensajesData.d[j].link.Replace("ComIlla", "\""));
                                    instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).name = "bIrekiLink-" + chats.listMensajesData.d[j].link.Replace("ComIlla", "\"");
                                    instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                                }
                                else if (chats.listMensajesData.d[j].imagen != string.Empty)
                                {
                                    instMensaje = Instantiate(chats.PrefabChatUsuarioFoto, transform.position, Quaternion.identity);
                                    string argazki = user.mainPathImagenes + "idcontent/chat/" + chats.listMensajesData.d[j].imagen.Replace("ComIlla", "\"");
                                    string rutaLocal = RutaLocal(chats.listMensajesData.d[j].imagen.Replace("ComIlla", "\""));
                                    if (rutaLocal != null && File.Exists(rutaLocal))
                                    {
                                        byte[] fileData;
                                        fileData = File.ReadAllBytes(rutaLocal);
                                        Texture2D tex = new Texture2D(8, 8);
                                        tex.LoadImage(fileData);
                                        Sprite spriteToUse = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0, 0), 100.0f);
                                        instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                                        instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().preserveAspect = true;
                                        instMensaje.name = "bFoto";
                                        instMensaje.GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                                    }
                                    else
                                    {
                                        WWW www = new WWW(argazki);
                                        yield return www;
                                        if (www.error == null)
                                        {
                                            Texture2D imagen2;
                                            try
                                            {
                                                imagen2 = new Texture2D(www.texture.width, www.texture.height, TextureFormat.DXT1, false);
                                                www.LoadImageIntoTexture(imagen2);
                                            }
                                            catch
                                            {
                                                imagen2 = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
                                                www.LoadImageIntoTexture(imagen2);
                                            }
                                            byte[] bytes2 = imagen2.EncodeToPNG();
                                            if (rutaLocal != null)
                                            {
                                                File.WriteAllBytes(rutaLocal, bytes2);
                                            }
                                            Sprite spriteToUse = Sprite.Create(imagen2, new Rect(0.0f, 0.0f, imagen2.width, imagen2.height), new Vector2(0, 0), 100.0f);
                                            instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                                            instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().preserveAspect = true;
                                            instMensaje.name = "bFoto";
                                            instMensaje.GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                                        }
                                    }
                                }
                                else if (chats.listMensajesData.d[j].video != string.Empty)
                                {
                                    instMensaje = Instantiate(chats.PrefabChatUsuarioVideo, transform.position, Quaternion.identity);
                                    instMensaje.GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                                    instMensaje.name = "irekiBideoa-" + chats.listMensajesData.d[j].video.Replace("ComIlla", "\"");
                                }
                                else
                                {
                                    instMensaje = Instantiate(chats.PrefabChatUsuario, transform.position, Quaternion.identity);
                                    instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = chats.listMensajesData.d[j].mensaje.Replace("ComIlla", "'");
                                }
                            }
                            else
                            {
                                if (chats.listMensajesData.d[j].link != string.Empty)
                                {
                                    instMensaje = Instantiate(chats.PrefabChatAmigoLink, transform.position, Quaternion.identity);
                                    instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = chats.listMensajesData.d[j].link.Replace("ComIlla", "\"");
                                    instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).name = "bIrekiLink-" + chats.listMensajesData.d[j].link.Replace("ComIlla", "\"");
                                    instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                                }
                                else if (chats.listMensajesData.d[j].imagen != string.Empty)
                                {
                                    instMensaje = Instantiate(chats.PrefabChatAmigoFoto, transform.position, Quaternion.identity);
                                    string argazki = user.mainPathImagenes + "idcontent/chat/" + chats.listMensajesData.d[j].imagen.Replace("ComIlla", "\"");
                                    string rutaLocal = RutaLocal(chats.listMensajesData.d[j].imagen.Replace("ComIlla", "\""));
                                    if (rutaLocal != null && File.Exists(rutaLocal))
                                    {
                                        byte[] fileData;
                                        fileData = File.ReadAllBytes(rutaLocal);
                                        Texture2D tex = new Texture2D(8, 8);
                                        tex.LoadImage(fileData);
                                        Sprite spriteToUse = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0, 0), 100.0f);
                                        instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                                        instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().preserveAspect = true;
                                        instMensaje.name = "bFotoLaguna";
                                        instMensaje.GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                                    }
                                    else
                                    {
                                        WWW www = new WWW(argazki);
                                        yield return www;
                                        if (www.error == null)
                                        {
                                            Texture2D imagen2;
                                            try
                                            {
                                                imagen2 = new Texture2D(www.texture.width, www.texture.height, TextureFormat.DXT1, false);
                                                www.LoadImageIntoTexture(imagen2);
                                            }
                                            catch
                                            {
                                                imagen2 = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
                                                www.LoadImageIntoTexture(imagen2);
                                            }
                                            byte[] bytes2 = imagen2.EncodeToPNG();
                                            if (rutaLocal != null)
                                            {
                                                File.WriteAllBytes(rutaLocal, bytes2);
                                            }
                                            Sprite spriteToUse = Sprite.Create(imagen2, new Rect(0.0f, 0.0f, imagen2.width, imagen2.height), new Vector2(0, 0), 100.0f);
                                            instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                                            instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().preserveAspect = true;
                                            instMensaje.name = "bFotoLaguna";
                                            instMensaje.GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                                        }
                                    }
                                }
                                else if (chats.listMensajesData.d[j].video != string.Empty)
                                {
                                    instMensaje = Instantiate(chats.PrefabChatAmigoVideo, transform.position, Quaternion.identity);
                                    instMensaje.GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
                                    instMensaje.name = "irekiBideoa-" + chats.listMensajesData.d[j].video.Replace("ComIlla", "\"");
                                }
                                else
                                {
                                    instMensaje = Instantiate(chats.PrefabChatAmigo, transform.position, Quaternion.identity);
                                    instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = chats.listMensajesData.d[j].mensaje.Replace("ComIlla", "'");
                                }
                            }
                            instMensaje.transform.SetParent(chats.ContainerMensajes.transform, false);
                            instMensaje.transform.SetAsFirstSibling();
                        }
                    }
                }
            }

            yield return null;

            // The panel name packs the conversation code and the friend's code, in that order.
            chats.PanelConversacion.name = "Conversacion-" + tempCode + "-" + listUsuarioData.d[0].codigo;
            chats.PanelConversacion.SetActive(true);

            // The server is told the conversation is opened only after the messages have been
            // built.
            UnityWebRequest wAbrirConversacion = UnityWebRequest.Get(user.mainPath + "abrir_conversacion?codusuario=" + user.codigo + "&codAmigo=" + listUsuarioData.d[0].codigo);
            yield return wAbrirConversacion.SendWebRequest();

            PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>().SetPage(4);
            if (bMiPerfil.activeSelf)
            {
                bMiPerfil.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Sends a union request from the current user to the viewed profile. Nothing is done with the
    /// response.
    /// </summary>
    private IEnumerator enviarNotificacionUnion()
    {
        UnityWebRequest wsetAmigo1 = UnityWebRequest.Get(user.mainPath + "set_amigo_union?codusuario=" + user.codigo + "&codamigo=" + listUsuarioData.d[0].codigo + string.Empty);
        yield return wsetAmigo1.SendWebRequest();
    }

    /// <summary>
    /// Single click handler for every button this class creates. The clicked object's name is split
    /// on '-': part 0 picks the action and the other parts are its arguments. For example,
    /// "bMeGusta-57-3" starts setMegusta("57", "3"). It relies on EventSystem reporting the clicked
    /// button as the selected object.
    /// </summary>
    public void OnClick()
    {
        string name = EventSystem.current.currentSelectedGameObject.name;
        string[] gakoa = name.Split('-');
        switch (gakoa[0])
        {
            case "bLink":
                if (listComentariosData.d[int.Parse(gakoa[1])].Link.Contains("http"))
                {
                    Application.OpenURL(listComentariosData.d[int.Parse(gakoa[1])].Link.Replace("ComIlla", "\""));
                }
                else
                {
                    Application.OpenURL("http://" + listComentariosData.d[int.Parse(gakoa[1])].Link.Replace("ComIlla", "\""));
                }

                break;
            case "bComentario":
                PanelNuevoComentario.SetActive(true);
                // The accept button of the new-comment panel is renamed so the handler of that
                // panel receives "False" as its argument.
                PanelNuevoComentario.transform.GetChild(0).GetChild(4).GetChild(1).name = "bAceptar-False";
                break;
            case "bMeGusta":
                StartCoroutine(setMegusta(gakoa[1], gakoa[2]));
                break;
            case "bNoMeGusta":
                StartCoroutine(setNoMegusta(gakoa[1], gakoa[2]));
                break;
            case "bRespuestas":
                // Replies are opened only when the row's reply count label is not "0". The toggle
                // is then renamed to "bNoRespuestas" with the same arguments and its arrow sprite
                // changed, so the next click collapses the container.
                if (ContainerComentarios.transform.GetChild(int.Parse(gakoa[2])).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(gakoa[2])).GetChild(0).childCount - 1).GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetComponent<Text>().text != "0")
                {
                    StartCoroutine(loadRespuestas(int.Parse(gakoa[1]), int.Parse(gakoa[2])));                    
                    ContainerComentarios.transform.GetChild(int.Parse(gakoa[2])).GetChild(1).gameObject.SetActive(true);
                    ContainerComentarios.transform.GetChild(int.Parse(gakoa[2])).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(gakoa[2])).GetChild(0).childCount - 1).GetChild(0).GetChild(2).name = "bNoRespuestas-" + gakoa[1] + "-" + gakoa[2];
                    ContainerComentarios.transform.GetChild(int.Parse(gakoa[2])).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(gakoa[2])).GetChild(0).childCount - 1).GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("hiruki");
                }
                break;
            case "bNoRespuestas":
                // Collapsing only hides the reply container. The reply objects stay until the next
                // load clears them.
                ContainerComentarios.transform.GetChild(int.Parse(gakoa[2])).GetChild(1).gameObject.SetActive(false);
                ContainerComentarios.transform.GetChild(int.Parse(gakoa[2])).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(gakoa[2])).GetChild(0).childCount - 1).GetChild(0).GetChild(2).name = "bRespuestas-" + gakoa[1] + "-" + gakoa[2];
                ContainerComentarios.transform.GetChild(int.Parse(gakoa[2])).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(gakoa[2])).GetChild(0).childCount - 1).GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("hiruki 1");
                break;
            case "bMuro":
                break;
            case "bUsuarios":
                break;
            // The union button is switched to its sent state before the request finishes.
            case "bUnion":
                PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(2).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("union-lodia");
                PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(2).name = "bKenduUnion";

                StartCoroutine(enviarNotificacionUnion());
                break;
            case "bChat":
                // Messages are cleared here and again by loadChatAmigo at startIndex 0. Both use
                // deferred Destroy, so no old message survives.
                homeUsuario.buttonMiPerfil.SetActive(false);
                for (int i = 0; i < chats.ContainerMensajes.transform.childCount; i++)
                {
                    Destroy(chats.ContainerMensajes.transform.GetChild(i).gameObject);
                }
                StartCoroutine(loadChatAmigo(0, 0));

                break;
            case "bAjustes":
                // Loads the current user's own settings data before switching to the configuration
                // panel. The online-service data is loaded only for roleCod "2".
                StartCoroutine(datosUsuario.CargarDatos(false));

                StartCoroutine(afinidades.loadAfinidades());
                configuracion.loadConfiguracion();
                if (user.roleCod == "2")
                {
                    StartCoroutine(datosServicioOnline.CargarDatos());
                }

                PanelUsuarioAmigo.SetActive(false);
                PanelConfiguracion.SetActive(true);
                break;
            case "bAtras":
                break;
            case "bSiguiente":
                // The last child is the "next" button. It is destroyed before the page in gakoa[1]
                // is appended.
                Destroy(ContainerComentarios.transform.GetChild(ContainerComentarios.transform.childCount - 1).gameObject);
                StartCoroutine(loadComentarios(int.Parse(gakoa[1]), listUsuarioData.d[0].codigo + string.Empty));
                break;
            case "bComentar":
                PanelNuevaRespuesta.SetActive(true);
                // The reply panel's name stores the comment code, the origin tag "HUA" and the
                // comment author's code. "bAceptarRespuesta" reads parts 1 and 2 back.
                PanelNuevaRespuesta.name = "PanelNuevaRespuesta-" + gakoa[1] + "-HUA-" + gakoa[3];
                break;
            case "bAceptarRespuesta":
                StartCoroutine(respuestaNueva(int.Parse(PanelNuevaRespuesta.name.Split('-')[1]), PanelNuevaRespuesta.name.Split('-')[2]));
                break;
            case "bAgregar":
                // The profile panel and the specialist panel are both switched to their remove
                // state right away, without waiting for the request result.
                StartCoroutine(agregatuLaguna(listUsuarioData.d[0].codigo, true));
                PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(0).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("laguna-kendu");
                PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(0).name = "bKendu";

                PanelEspecialistaAmigo.transform.GetChild(0).GetChild(0).GetChild(4).GetChild(2).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("laguna-kendu");
                PanelEspecialistaAmigo.transform.GetChild(0).GetChild(0).GetChild(4).GetChild(2).name = "bKendu";

                PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(2).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("union-lodia");
                PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(2).name = "bKenduUnion";
                break;
            case "bKendu":
                botoiak.SetActive(true);
                SolicitudCancelar.gameObject.SetActive(true);

                // The profile code is kept in the popup's name, because the confirm button
                // ("bAceptarAmigo") has no argument of its own.
                PopUpTxikia.name = "PopUpTxikia-" + listUsuarioData.d[0].codigo;
                PopUpTxikia.SetActive(true);
                break;
            case "bAceptarPU":
                PopUpTxikia.SetActive(false);
                SolicitudEnviada.gameObject.SetActive(false);
                bAceptarPU.SetActive(false);
                break;
            case "bAceptarAmigo":
                // Reads back the code stored by "bKendu", then puts the add and union buttons on
                // both panels back to their initial state.
                StartCoroutine(kenduLaguna(int.Parse(PopUpTxikia.name.Split('-')[1])));

                PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(0).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("laguna-gehitu");
                PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(0).name = "bAgregar";

                PanelEspecialistaAmigo.transform.GetChild(0).GetChild(0).GetChild(4).GetChild(2).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("laguna-gehitu");
                PanelEspecialistaAmigo.transform.GetChild(0).GetChild(0).GetChild(4).GetChild(2).name = "bAgregar";

                PanelEspecialistaAmigo.transform.GetChild(0).GetChild(0).GetChild(4).GetChild(4).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("union");
                PanelEspecialistaAmigo.transform.GetChild(0).GetChild(0).GetChild(4).GetChild(4).name = "bUnion";

                PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(2).name = "bUnion";
                PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(2).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("union");
                PopUpTxikia.SetActive(false);

                botoiak.SetActive(false);
                SolicitudCancelar.gameObject.SetActive(false);
                break;
            case "bCancelarAmigo":
                PopUpTxikia.SetActive(false);
                botoiak.SetActive(false);
                SolicitudCancelar.gameObject.SetActive(false);
                break;
            case "bIrekiLagunaUnion":
                // Parts 1–4 are the arguments loadUsuarioAmigo wrote into the union opener's name.
                StartCoroutine(KargatuUnion(int.Parse(gakoa[1]), gakoa[2], gakoa[3], gakoa[4]));
                break;
            case "bEzabatuRespuesta":
                BotoiakElComUsuAmigo.SetActive(true);
                homePrivolor.EliminarComTXT.gameObject.SetActive(true);
                homePrivolor.PopUpTxikia.SetActive(true);
                // The popup name becomes "PopUp-replyCode-k-commentCode". The confirm case below
                // passes part 1 as post, part 3 as codComentario and part 2 as k, matching
                // EliminarRespuesta's parameter order.
                homePrivolor.PopUpTxikia.name = "PopUp-" + gakoa[1] + "-" + gakoa[2] + "-" + gakoa[3];
                break;
            case "bAceptarEliminarRespuesta":
                StartCoroutine(EliminarRespuesta(int.Parse(homePrivolor.PopUpTxikia.name.Split('-')[1]), int.Parse(homePrivolor.PopUpTxikia.name.Split('-')[3]), int.Parse(homePrivolor.PopUpTxikia.name.Split('-')[2])));
                break;
            case "bSolicitudUnion":
                PanelUnion.transform.GetChild(0).GetChild(3).GetChild(1).GetChild(4).gameObject.SetActive(false);
                StartCoroutine(enviarNotificacionUnion());
                break;
            case "bSiguienteMensajes":
                // The "next" button is the first child because loadChatAmigo moved it to the top.
                Destroy(chats.ContainerMensajes.transform.GetChild(0).gameObject);
                StartCoroutine(loadChatAmigo(int.Parse(gakoa[2]), int.Parse(gakoa[1])));
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Deletes reply post of comment codComentario after confirmation. It closes the popup, calls
    /// the service, restarts loadRespuestas for row k without waiting for it, lowers the row's
    /// reply count by one (for example "2" → "1"), collapses the reply container and resets the
    /// toggle. The toggle name "bNoRespuestas-57-3" becomes "bRespuestas-57-3".
    /// </summary>
    private IEnumerator EliminarRespuesta(int post, int codComentario, int k)
    {
        GameObject container = ContainerComentarios;
        BotoiakElComUsuAmigo.SetActive(false);
        homePrivolor.EliminarComTXT.gameObject.SetActive(false);
        homePrivolor.PopUpTxikia.SetActive(false);

        UnityWebRequest wEliminarComentario = UnityWebRequest.Get(user.mainPath + "Delete_Comentario?codigo=" + post + "&codComentario=" + codComentario);
        yield return wEliminarComentario.SendWebRequest();

        StartCoroutine(loadRespuestas(codComentario, k));
        container.transform.GetChild(k).GetChild(0).GetChild(container.transform.GetChild(k).transform.GetChild(0).childCount-1).GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetComponent<Text>().text = (int.Parse(container.transform.GetChild(k).GetChild(0).GetChild(container.transform.GetChild(k).transform.GetChild(0).childCount-1).GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetComponent<Text>().text) - 1) + string.Empty;
        container.transform.GetChild(k).GetChild(1).gameObject.SetActive(false);

        // The comment code and row index are taken from the toggle's current name, not from the
        // parameters, so the reset keeps whatever parts the toggle already had.
        string[] temmpp = container.transform.GetChild(k).GetChild(0).GetChild(container.transform.GetChild(k).transform.GetChild(0).childCount-1).GetChild(0).GetChild(2).name.Split('-');

        container.transform.GetChild(k).GetChild(0).GetChild(container.transform.GetChild(k).transform.GetChild(0).childCount-1).GetChild(0).GetChild(2).name = "bRespuestas-" + temmpp[1] + "-" + temmpp[2];
        container.transform.GetChild(k).GetChild(0).GetChild(container.transform.GetChild(k).transform.GetChild(0).childCount-1).GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("hiruki 1");
    }

    /// <summary>
    /// Keeps the loading panel visible for the whole union load, since yield return StartCoroutine
    /// waits for CargarUsuarioUnion to finish.
    /// </summary>
    private IEnumerator KargatuUnion(int codUsuario, string blok, string esp, string uni)
    {
        principal.PanelCargandoTrue();
        yield return StartCoroutine(CargarUsuarioUnion(codUsuario, blok, esp, uni));
        principal.PanelCargandoFalse();
    }

    /// <summary>
    /// Fills PanelUnion for the viewed profile. Name, place, state, progress (dec), number and role
    /// badge come from listUsuarioData and spriteToUseArg. Only compatibilidad and the birth date
    /// come from the union response, which must have at least one item. The method always ends by
    /// resetting the union scroll view to page 0 and moving PanelGeneral to page 3, even when the
    /// response is empty.
    /// </summary>
    private IEnumerator CargarUsuarioUnion(int codUsuario, string blok, string esp, string uni)
    {
        // Unlike the profile request, the viewed profile is sent as codUsuario and the current
        // user as codAmigo, together with the language.
        UnityWebRequest wgetDatosAmigoUnion = UnityWebRequest.Get(user.mainPath + "Get_Union_Datos_Usuario?codUsuario=" + listUsuarioData.d[0].codigo + "&codAmigo=" + user.codigo + "&idioma=" + user.idioma);
        yield return wgetDatosAmigoUnion.SendWebRequest();
        string tempDatosUnion = wgetDatosAmigoUnion.downloadHandler.text;
        tempDatosUnion = principal.DecodeEncodedNonAsciiCharacters(tempDatosUnion);
        tempDatosUnion = principal.StripHTML(tempDatosUnion);
        tempDatosUnion = tempDatosUnion.Replace("\r\n", "saltoLinea");
        tempDatosUnion = tempDatosUnion.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        tempDatosUnion = tempDatosUnion.Replace("\r", string.Empty);
        tempDatosUnion = tempDatosUnion.Replace("\t", "tabulaZioa");
        tempDatosUnion = tempDatosUnion.Replace("\\", string.Empty);
        tempDatosUnion = tempDatosUnion.Replace("]\"", "]");
        tempDatosUnion = tempDatosUnion.Replace("\"[", "[");
        DataUsuario usuarioDatos = JsonUtility.FromJson<DataUsuario>(tempDatosUnion);
        yield return usuarioDatos;

        if (usuarioDatos != null && usuarioDatos.d.Count > 0)
        {
            PanelUnion.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetComponent<Text>().text = listUsuarioData.d[0].pueblo;
            PanelUnion.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(1).GetComponent<Text>().text = listUsuarioData.d[0].estado;
            PanelUnion.transform.GetChild(0).GetChild(2).GetChild(1).GetComponent<Image>().fillAmount = (float)dec;

            PanelUnion.transform.GetChild(0).GetChild(3).GetChild(1).GetChild(1).GetComponent<Text>().text = listUsuarioData.d[0].nombre.Replace("ComIlla", "\"");
            PanelUnion.transform.GetChild(0).GetChild(3).GetChild(1).GetChild(2).GetComponent<TextMeshProUGUI>().SetText(usuarioDatos.d[0].compatibilidad);
            string text;
            if (user.idioma == "1")
            {
                text = " años";
            }
            else
            {
                text = " years old";
            }

            // The birth date is parsed three times and rebuilt as "day/month/year" for
            // principal.lortuUrteak, then followed by the language suffix chosen above.
            PanelUnion.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(2).GetComponent<Text>().text = string.Empty + principal.lortuUrteak(principal.DateTimeParse(usuarioDatos.d[0].fechaNacimiento).Day + "/" + principal.DateTimeParse(usuarioDatos.d[0].fechaNacimiento).Month + "/" + principal.DateTimeParse(usuarioDatos.d[0].fechaNacimiento).Year) + text;
            PanelUnion.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(3).GetChild(0).GetComponent<Text>().text = listUsuarioData.d[0].senderoNatal + string.Empty;

            if(spriteToUseArg != null)
            {
                PanelUnion.transform.GetChild(0).GetComponent<Image>().sprite = spriteToUseArg;
                PanelUnion.transform.GetChild(0).GetChild(3).GetChild(1).GetChild(0).GetComponent<Image>().sprite = spriteToUseArg;
            }
            else
            {
                PanelUnion.transform.GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
                PanelUnion.transform.GetChild(0).GetChild(3).GetChild(1).GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
            }

            if (listUsuarioData.d[0].roleCod == 2)
            {
                PanelUnion.transform.GetChild(0).GetChild(3).GetChild(1).GetChild(0).GetChild(0).gameObject.SetActive(true);
            }
            else
            {
                PanelUnion.transform.GetChild(0).GetChild(3).GetChild(1).GetChild(0).GetChild(0).gameObject.SetActive(false);
            }
            PanelUnion.transform.GetChild(0).GetChild(3).GetChild(1).GetChild(3).gameObject.SetActive(false);

            // Union panel child 4 (its request button) is shown only for "ezlaguna" and hidden for
            // "eskaera" and "laguna". The union check below runs afterwards and overrides it. For
            // example, blok "ezlaguna" with uni "eskaeraUnion" ends hidden.
            if (blok == "ezlaguna" || blok == "eskaera")
            {
                if (blok == "eskaera")
                {
                    PanelUnion.transform.GetChild(0).GetChild(3).GetChild(1).GetChild(4).gameObject.SetActive(false);
                }
                else
                {
                    PanelUnion.transform.GetChild(0).GetChild(3).GetChild(1).GetChild(4).gameObject.SetActive(true);
                }
            }
            else if (blok == "laguna")
            {
                PanelUnion.transform.GetChild(0).GetChild(3).GetChild(1).GetChild(4).gameObject.SetActive(false);
            }

            if (uni == "ezlagunaUnion" || uni == "eskaeraUnion")
            {
                if (uni == "eskaeraUnion")
                {
                    PanelUnion.transform.GetChild(0).GetChild(3).GetChild(1).GetChild(4).gameObject.SetActive(false);
                }
                else
                {
                    PanelUnion.transform.GetChild(0).GetChild(3).GetChild(1).GetChild(4).gameObject.SetActive(true);
                }
            }
            else if (uni == "lagunaUnion")
            {
                PanelUnion.transform.GetChild(0).GetChild(3).GetChild(1).GetChild(4).gameObject.SetActive(false);
            }
        }

        // The union panel's ScrollSnapRect sits three levels above it, so a different nesting of
        // PanelUnion breaks this lookup.
        Transform panelunionScrollView = PanelUnion.transform.parent.parent.parent;
        panelunionScrollView.GetComponent<ScrollSnapRect>().LerpToPage(0);
        GameObject.Find("PanelGeneral").transform.GetChild(0).GetComponent<ScrollSnapRect>().SetPage(3);
    }
}
