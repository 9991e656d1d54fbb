/*
 * Keeps a friends list and a pending friend request list in sync with a web service, and handles
 * the buttons on their rows. Start finds the shared user, principal and profile components on the
 * scene objects, loads both lists once, and then reloads them every ten seconds. Each load keeps
 * the raw response text in a field and only rebuilds its container when that text differs from the
 * last one. Every row and button encodes user codes, roles and row indexes in its GameObject name,
 * joined with hyphens. OnClick splits the selected object's name on '-' to decide what to do and
 * which user it concerns.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using SimpleJSON;
using UTNotifications;

public class Amigos : MonoBehaviour
{
    /// <summary>
    /// JsonUtility target for the friend and request endpoints, whose cleaned JSON holds the user
    /// array under the key "d".
    /// </summary>
    [System.Serializable]
    public class DataUsuarios
    {
        public List<ItemUsuario> d;
    }

    [System.Serializable]
    public class ItemUsuario
    {
        /// <summary>
        /// User code sent back to the server and written into row and button names.
        /// </summary>
        public int codigo;
        public string nombre;
        public string avatar;
        /// <summary>
        /// A value of 2 marks the user as a specialist, giving "espezialista" in row names; any
        /// other value gives "ezespezialista".
        /// </summary>
        public int roleCod;
        public string bloqueado;
        /// <summary>
        /// On request rows, 0 hides the second child of the row's user button and any other value
        /// shows it.
        /// </summary>
        public int tipo;
    }

    /// <summary>
    /// JsonUtility target for the lagun_egoera_Union reply, which holds its items under "d".
    /// </summary>
    [System.Serializable]
    public class DataEgoera
    {
        public List<ItemEgoera> d;
    }

    [System.Serializable]
    public class ItemEgoera
    {
        /// <summary>
        /// Only the first item's value is read, and it becomes the last hyphen-separated part of a
        /// request's user button name.
        /// </summary>
        public string EGOERA;
        public string rolecod;
    }

    /// <summary>
    /// Provides mainPath, mainPathImagenes, codigo and idioma, which are used to build request URLs
    /// and choose the language.
    /// </summary>
    private UserData user;
    /// <summary>
    /// Provides the text cleanup helpers, the default avatar sprite and the loading panel.
    /// </summary>
    private Principal principal;

    private HomeUsuario homeUsuario;
    private HomeUsuarioAmigo homeUsuarioAmigo;
    private HomeEspecialistaAmigo homeEspecialistaAmigo;

    public GameObject PanelAmigos;
    public GameObject PanelEspecialistaAmigo;
    public GameObject PanelUsuarioAmigo;
    public GameObject PanelGeneral;

    public GameObject ContainerSolicitudes;
    public GameObject ContainerAmistades;
    public GameObject PrefabSolicitud;
    public GameObject PrefabUsuarioAmistades;
    public GameObject PrefabNoSolicitud;

    /// <summary>
    /// Last friends list parsed by loadAmigos; each new load overwrites it.
    /// </summary>
    public DataUsuarios listUsuariosData1;
    /// <summary>
    /// Last request list parsed by loadSolicitudes.
    /// </summary>
    private DataUsuarios listUsuariosData2;
    /// <summary>
    /// Shown with SolicitudCancelar and PopUpTxikia when a friend's remove button is pressed, and
    /// hidden again on confirm or cancel.
    /// </summary>
    public GameObject botoiak;
    public Text SolicitudCancelar;
    public GameObject PopUpTxikia;

    /// <summary>
    /// Raw text of the request response the container was last built from; a running load compares
    /// it with its own text to find out whether it is stale.
    /// </summary>
    string emaitzasol;
    /// <summary>
    /// False until the first request load has run its first-time branch; it is public, so setting
    /// it to false from outside makes the next load rebuild.
    /// </summary>
    public bool emaitzsol;
    /// <summary>
    /// Raw text of the friends response the container was last built from.
    /// </summary>
    string emaitzalag;
    /// <summary>
    /// False until the first friends load has run its first-time branch.
    /// </summary>
    bool emaitzlag;

    /// <summary>
    /// The lookups assume the objects "User_Control" and "CargaDatosPrincipal" exist with these
    /// components when this component starts.
    /// </summary>
    void Start()
    {
        user = GameObject.Find("User_Control").GetComponent<UserData>();
        principal = GameObject.Find("CargaDatosPrincipal").GetComponent<Principal>();

        homeUsuario = GameObject.Find("CargaDatosPrincipal").GetComponent<HomeUsuario>();
        homeUsuarioAmigo = GameObject.Find("CargaDatosPrincipal").GetComponent<HomeUsuarioAmigo>();

        homeEspecialistaAmigo = GameObject.Find("CargaDatosPrincipal").GetComponent<HomeEspecialistaAmigo>();

        StartCoroutine(loadAmigos());
        StartCoroutine(loadSolicitudes());
        // After 5 seconds, deiaSoli runs every 10 seconds for as long as this component is
        // enabled.
        InvokeRepeating("deiaSoli", 5f, 10f);
    }

    /// <summary>
    /// Periodic refresh: reloads requests, friends, and the home data for the current role, which
    /// is converted to a string by concatenation.
    /// </summary>
    void deiaSoli()
    {
        StartCoroutine(loadSolicitudes());
        StartCoroutine(loadAmigos());
        StartCoroutine(homeUsuario.loadHomeUsuario("" + homeUsuario.rol + ""));
    }
    void Update()
    {

    }

    /// <summary>
    /// Maps an avatar file name to its cache path under Application.persistentDataPath, or returns
    /// null when the path would leave that folder or cannot be resolved.
    /// </summary>
    private static string RutaAvatar(string avatar)
    {
        try
        {
            // Normalized folder with exactly one trailing separator, so a sibling folder whose
            // name only starts the same way does not pass the prefix check.
            string carpeta = Path.GetFullPath(Application.persistentDataPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath resolves ".." segments, so an avatar such as "../x.png" resolves to a
            // path outside the folder and fails the check below.
            string ruta = Path.GetFullPath(Application.persistentDataPath + "/" + avatar);
            // Ordinal comparison makes the check case sensitive. For example, "a.png" gives
            // "<folder>/a.png", which is returned, while a resolved path outside the folder gives
            // null.
            return ruta.StartsWith(carpeta, StringComparison.Ordinal) ? ruta : null;
        }
        catch (Exception)
        {
            // GetFullPath throws on invalid path characters; the caller treats null as "no cache"
            // and still downloads the image, but does not save it.
            return null;
        }
    }

    /// <summary>
    /// Runs after every Update and does work only while the friends panel is active.
    /// </summary>
    void LateUpdate()
    {
        if (PanelAmigos.activeSelf == true)
        {
            // Changing the flag to true and then back to false marks the layout group under the
            // panel's second child for rebuild every frame. The flag stays false afterwards.
            PanelAmigos.transform.GetChild(1).GetChild(1).GetComponent<VerticalLayoutGroup>().childForceExpandHeight = true;
            PanelAmigos.transform.GetChild(1).GetChild(1).GetComponent<VerticalLayoutGroup>().childForceExpandHeight = false;
        }
    }

    /// <summary>
    /// Coroutine that downloads the friends list and rebuilds ContainerAmistades with one button
    /// per friend. The first call always builds; later calls build only if the raw text changed.
    /// </summary>
    public IEnumerator loadAmigos()
    {
        // The same request is used on every call; no error check is made, so a failed request
        // still goes through with whatever text it returned.
        UnityWebRequest wloadUsuarios = UnityWebRequest.Get(user.mainPath + "Get_amigos?codUsuario=" + user.codigo + "");
        yield return wloadUsuarios.SendWebRequest();
        string temp = wloadUsuarios.downloadHandler.text;
        // First call only: the raw text is stored before the cleanup, because staleness checks
        // compare raw responses.
        if (emaitzlag == false)
        {
            emaitzalag = temp;
            emaitzlag = true;
            // Cleanup turns the service's escaped payload into something JsonUtility can read.
            // Line breaks become the marker "saltoLinea" and tabs become "tabulaZioa".
            temp = principal.DecodeEncodedNonAsciiCharacters(temp);
            temp = principal.StripHTML(temp);
            temp = temp.Replace("\r\n", "saltoLinea");
            // The escaped two-character forms must be replaced before all backslashes are removed
            // below, or a literal \r\n would turn into the letters "rn".
            temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
            temp = temp.Replace(@"\n", "saltoLinea");
            temp = temp.Replace("\r", "");
            temp = temp.Replace("\t", "tabulaZioa");
            temp = temp.Replace(@"\", "");
            // Unwraps an array sent as a quoted string, for example "d":"[{...}]" becomes
            // "d":[{...}], so that d can be read as a list.
            temp = temp.Replace("]\"", "]");
            temp = temp.Replace("\"[", "[");
            // Yielding the parsed object lets the coroutine resume on the next frame. A null
            // result skips the rebuild.
            yield return listUsuariosData1 = JsonUtility.FromJson<DataUsuarios>(temp);

            if (listUsuariosData1 != null)
            {
                // Destroy is deferred to the end of the frame, so the children stay in place and
                // GetChild(i) visits each one while the loop counts up.
                for (int i = 0; i < ContainerAmistades.transform.childCount; i++)
                {
                    Destroy(ContainerAmistades.transform.GetChild(i).gameObject);
                }

                // Rows are built one at a time, and each may wait on a download, so the list can
                // take several frames to fill.
                for (int i = 0; i < listUsuariosData1.d.Count; i++)
                {
                    GameObject instUsuario = Instantiate(PrefabUsuarioAmistades, transform.position, Quaternion.identity);
                    string esp;
                    if (listUsuariosData1.d[i].roleCod == 2)
                    {
                        esp = "espezialista";
                    }
                    else
                    {
                        esp = "ezespezialista";
                    }
                    // Name format "bUsuario-<code>-laguna-<role>-lagunaUnion". Split on '-', it
                    // gives the code at index 1 and the role at index 3, as the "bUsuario" case in
                    // OnClick expects.
                    instUsuario.name = "bUsuario-" + listUsuariosData1.d[i].codigo + "-laguna-" + esp + "-lagunaUnion";
                    // The row's own button goes to the Usuarios component, not to this class's
                    // OnClick.
                    instUsuario.GetComponent<Button>().onClick.AddListener(() => GameObject.Find("CargaDatosPrincipal").GetComponent<Usuarios>().OnClick());
                    string argazki = "";
                    // A non-empty avatar name means first try the local cache and then the server;
                    // an empty one loads the server's default image.
                    if (listUsuariosData1.d[i].avatar != "")
                    {
                        argazki = user.mainPathImagenes + "idcontent/usuarios/" + listUsuariosData1.d[i].avatar + "";
                        string rutaAvatar = RutaAvatar(listUsuariosData1.d[i].avatar);

                        // Cache hit: the file is read from disk and no download happens.
                        if (rutaAvatar != null && File.Exists(rutaAvatar))
                        {
                            byte[] bytess = File.ReadAllBytes(rutaAvatar);
                            // The 8x8 size is only a start, because LoadImage resizes the texture
                            // to the decoded image.
                            Texture2D texturess = new Texture2D(8, 8);
                            texturess.LoadImage(bytess);
                            // Pivot at the bottom-left corner, 100 pixels per unit.
                            Sprite spriteToUse = Sprite.Create(texturess, new Rect(0f, 0f, texturess.width, texturess.height), new Vector2(0f, 0f), 100f);
                            instUsuario.GetComponent<Image>().sprite = spriteToUse;
                            instUsuario.GetComponent<Image>().preserveAspect = true;
                        }
                        else
                        {
                            // Cache miss: the avatar is downloaded from mainPathImagenes, and the
                            // coroutine waits for it to finish.
                            WWW wwwlang = new WWW(argazki);
                            yield return wwwlang;

                            if (wwwlang.error == null)
                            {
                                Texture2D textura; try
                                {
                                    // An RGB24 texture is tried first. If creating or loading it
                                    // throws, the catch retries with ARGB32.
                                    textura = new Texture2D(wwwlang.texture.width, wwwlang.texture.height, TextureFormat.RGB24, false); wwwlang.LoadImageIntoTexture(textura);
                                }
                                catch
                                {
                                    textura = new Texture2D(wwwlang.texture.width, wwwlang.texture.height, TextureFormat.ARGB32, false); wwwlang.LoadImageIntoTexture(textura);
                                }
                                // The downloaded image is saved as PNG bytes under the path
                                // RutaAvatar gave, so later loads read it from disk. Nothing is
                                // saved when that path is null.
                                byte[] bytes = textura.EncodeToPNG();
                                if (rutaAvatar != null)
                                {
                                    File.WriteAllBytes(rutaAvatar, bytes);
                                }
                                Sprite spriteToUse = Sprite.Create(textura, new Rect(0f, 0f, textura.width, textura.height), new Vector2(0f, 0f), 100f);
                                instUsuario.GetComponent<Image>().sprite = spriteToUse;
                                instUsuario.GetComponent<Image>().preserveAspect = true;
                            }
                            else
                            {
                                // The avatar download failed, so the default image is downloaded
                                // and also written to disk as default.jpg in persistentDataPath.
                                argazki = user.mainPathImagenes + "idcontent/usuarios/default.jpg";
                                WWW www = new WWW(argazki);
                                yield return www;
                                Texture2D texture; try
                                {
                                    texture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false); www.LoadImageIntoTexture(texture);
                                }
                                catch
                                {
                                    texture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false); www.LoadImageIntoTexture(texture);
                                }
                                byte[] bytes = texture.EncodeToPNG();
                                File.WriteAllBytes(Application.persistentDataPath + "/default.jpg", bytes);
                                Sprite spriteToUse = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0f, 0f), 100f);
                                instUsuario.GetComponent<Image>().sprite = spriteToUse;
                                instUsuario.GetComponent<Image>().preserveAspect = true;
                            }
                        }
                    }
                    else
                    {
                        // Empty avatar name: the default image is downloaded on every rebuild,
                        // into a DXT1 texture, and is not cached.
                        argazki = user.mainPathImagenes + "idcontent/usuarios/default.jpg";
                        WWW www = new WWW(argazki);
                        yield return www;
                        Texture2D texture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.DXT1, false);
                        www.LoadImageIntoTexture(texture);
                        Sprite spriteToUse = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0f, 0f), 100f);
                        instUsuario.GetComponent<Image>().sprite = spriteToUse;
                        instUsuario.GetComponent<Image>().preserveAspect = true;
                    }
                    // A load that started later and got another text rebuilds the list, so this
                    // one drops its row and stops.
                    if (emaitzalag != wloadUsuarios.downloadHandler.text)
                    {
                        Destroy(instUsuario);
                        yield break;
                    }
                    // The remove button is named "bKendu-<row index>-<code>". For row 3 with code
                    // 57 this gives "bKendu-3-57", which OnClick turns into the popup name
                    // "PopUpTxikia-57-3".
                    instUsuario.transform.GetChild(0).name = "bKendu-" + i + "-" + listUsuariosData1.d[i].codigo;
                    instUsuario.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(() => OnClick());
                    // "ComIlla" is the service's marker for a double quote, put back here because
                    // quotes and backslashes do not survive the cleanup above.
                    instUsuario.transform.GetChild(1).GetComponent<Text>().text = listUsuariosData1.d[i].nombre.Replace("ComIlla", "\"");
                    // Parenting with worldPositionStays false keeps the prefab's local layout
                    // inside the container. A row is only parented after the staleness check has
                    // passed.
                    instUsuario.transform.SetParent(ContainerAmistades.transform, false);
                }
            }
        }

        // Later refreshes only redraw when the raw text changed. Unresolved avatars fall back to
        // principal.spriteToUseDefault instead of a new download.
        string momentukoEmaitza = wloadUsuarios.downloadHandler.text;
        // Runs when the text differs from the one stored last. On the first call it matches,
        // because the branch above stored it, so the list is not built twice.
        if (momentukoEmaitza != emaitzalag)
        {
            emaitzalag = momentukoEmaitza;
            // The same cleanup as the first build, so both paths give the same JSON for the same
            // response.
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
            yield return listUsuariosData1 = JsonUtility.FromJson<DataUsuarios>(temp);

            if (listUsuariosData1 != null)
            {
                for (int i = 0; i < ContainerAmistades.transform.childCount; i++)
                {
                    Destroy(ContainerAmistades.transform.GetChild(i).gameObject);
                }

                for (int i = 0; i < listUsuariosData1.d.Count; i++)
                {
                    GameObject instUsuario = Instantiate(PrefabUsuarioAmistades, transform.position, Quaternion.identity);
                    string esp;
                    if (listUsuariosData1.d[i].roleCod == 2)
                    {
                        esp = "espezialista";
                    }
                    else
                    {
                        esp = "ezespezialista";
                    }
                    instUsuario.name = "bUsuario-" + listUsuariosData1.d[i].codigo + "-laguna-" + esp + "-lagunaUnion";
                    instUsuario.GetComponent<Button>().onClick.AddListener(() => GameObject.Find("CargaDatosPrincipal").GetComponent<Usuarios>().OnClick());
                    string argazki = "";
                    if (listUsuariosData1.d[i].avatar != "")
                    {
                        argazki = user.mainPathImagenes + "idcontent/usuarios/" + listUsuariosData1.d[i].avatar + "";
                        string rutaAvatar = RutaAvatar(listUsuariosData1.d[i].avatar);

                        if (rutaAvatar != null && File.Exists(rutaAvatar))
                        {
                            byte[] bytess = File.ReadAllBytes(rutaAvatar);
                            Texture2D texturess = new Texture2D(8, 8);
                            texturess.LoadImage(bytess);
                            Sprite spriteToUse = Sprite.Create(texturess, new Rect(0f, 0f, texturess.width, texturess.height), new Vector2(0f, 0f), 100f);
                            // Unlike the first build, this path does not set preserveAspect on the
                            // avatar image.
                            instUsuario.GetComponent<Image>().sprite = spriteToUse;
                        }
                        else
                        {
                            WWW wwwlang = new WWW(argazki);
                            yield return wwwlang;

                            if (wwwlang.error == null)
                            {
                                Texture2D textura; try
                                {
                                    textura = new Texture2D(wwwlang.texture.width, wwwlang.texture.height, TextureFormat.RGB24, false); wwwlang.LoadImageIntoTexture(textura);
                                }
                                catch
                                {
                                    textura = new Texture2D(wwwlang.texture.width, wwwlang.texture.height, TextureFormat.ARGB32, false); wwwlang.LoadImageIntoTexture(textura);
                                }
                                byte[] bytes = textura.EncodeToPNG();
                                if (rutaAvatar != null)
                                {
                                    File.WriteAllBytes(rutaAvatar, bytes);
                                }
                                Sprite spriteToUse = Sprite.Create(textura, new Rect(0f, 0f, textura.width, textura.height), new Vector2(0f, 0f), 100f);
                                instUsuario.GetComponent<Image>().sprite = spriteToUse;
                            }
                            else
                            {
                                instUsuario.GetComponent<Image>().sprite = principal.spriteToUseDefault;
                            }
                        }
                    }
                    else
                    {
                        instUsuario.GetComponent<Image>().sprite = principal.spriteToUseDefault;
                    }
                    // Staleness is checked after the avatar step, because another load may have
                    // replaced emaitzalag while this one was waiting on a download.
                    if (emaitzalag != momentukoEmaitza)
                    {
                        Destroy(instUsuario);
                        yield break;
                    }
                    instUsuario.transform.GetChild(0).name = "bKendu-" + i + "-" + listUsuariosData1.d[i].codigo;
                    instUsuario.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(() => OnClick());
                    instUsuario.transform.GetChild(1).GetComponent<Text>().text = listUsuariosData1.d[i].nombre.Replace("ComIlla", "\"");
                    instUsuario.transform.SetParent(ContainerAmistades.transform, false);
                }
            }
        }
    }
    /// <summary>
    /// Coroutine that downloads pending friend requests and rebuilds ContainerSolicitudes. For each
    /// request it makes a second call to get a state value, which is put into the user button's
    /// name.
    /// </summary>
    public IEnumerator loadSolicitudes()
    {
        UnityWebRequest wloadSolicitudes = UnityWebRequest.Get(user.mainPath + "Get_solicitudes?codusuario=" + user.codigo + "");
        yield return wloadSolicitudes.SendWebRequest();
        string temp = wloadSolicitudes.downloadHandler.text;
        string momentukoEmaitza = temp;
        // As in loadAmigos, the first call always builds; momentukoEmaitza keeps this call's raw
        // text for the staleness checks.
        if (emaitzsol == false)
        {
            emaitzasol = temp;
            emaitzsol = true;
            emaitzasol = momentukoEmaitza;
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
            yield return listUsuariosData2 = JsonUtility.FromJson<DataUsuarios>(temp);

            if (listUsuariosData2 != null)
            {
                for (int i = 0; i < ContainerSolicitudes.transform.childCount; i++)
                {
                    Destroy(ContainerSolicitudes.transform.GetChild(i).gameObject);
                }
                // An empty list shows a single placeholder row instead, in Spanish when idioma is
                // "1" and in English otherwise.
                if (listUsuariosData2.d.Count == 0)
                {
                    GameObject instSolicitud = Instantiate(PrefabNoSolicitud, transform.position, Quaternion.identity);
                    if (user.idioma == "1")
                    {
                        instSolicitud.GetComponent<Text>().text = "No hay solicitudes pendientes";
                    }
                    else
                    {
                        instSolicitud.GetComponent<Text>().text = "No pending requests";
                    }
                    instSolicitud.transform.SetParent(ContainerSolicitudes.transform, false);
                }
                for (int i = 0; i < listUsuariosData2.d.Count; i++)
                {
                    GameObject instSolicitud = Instantiate(PrefabSolicitud, transform.position, Quaternion.identity);
                    string esp;
                    if (listUsuariosData2.d[i].roleCod == 2)
                    {
                        esp = "espezialista";
                    }
                    else
                    {
                        esp = "ezespezialista";
                    }
                    // One lagun_egoera_Union request per pending request, sent one after another,
                    // so N requests cost N round trips before the list is complete.
                    UnityWebRequest wlagunEgoeraUnion = UnityWebRequest.Get(user.mainPath + "lagun_egoera_Union?codUsuario=" + user.codigo + "&codAmigo=" + listUsuariosData2.d[i].codigo + "");
                    yield return wlagunEgoeraUnion.SendWebRequest();
                    string tempEgoeraUnion = wlagunEgoeraUnion.downloadHandler.text;
                    tempEgoeraUnion = principal.DecodeEncodedNonAsciiCharacters(tempEgoeraUnion);
                    tempEgoeraUnion = principal.StripHTML(tempEgoeraUnion);
                    tempEgoeraUnion = tempEgoeraUnion.Replace("\r\n", "saltoLinea");
                    tempEgoeraUnion = tempEgoeraUnion.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
                    // This cleanup, unlike the one for the main list, does not replace a literal
                    // \n.
                    tempEgoeraUnion = tempEgoeraUnion.Replace("\r", "");
                    tempEgoeraUnion = tempEgoeraUnion.Replace("\t", "tabulaZioa");
                    tempEgoeraUnion = tempEgoeraUnion.Replace(@"\", "");
                    tempEgoeraUnion = tempEgoeraUnion.Replace("]\"", "]");
                    tempEgoeraUnion = tempEgoeraUnion.Replace("\"[", "[");
                    DataEgoera usuarioEgoeraUnion = JsonUtility.FromJson<DataEgoera>(tempEgoeraUnion);
                    // Yielding the parsed state only delays the loop by one frame before the
                    // staleness check.
                    yield return usuarioEgoeraUnion;
                    // A load that started later and got another text rebuilds the list, so this
                    // one drops its row and stops.
                    if (emaitzasol != momentukoEmaitza)
                    {
                        Destroy(instSolicitud);
                        yield break;
                    }
                    // In this first build, the rest of the row is filled only when the state reply
                    // parsed and holds at least one item.
                    if (usuarioEgoeraUnion != null)
                    {
                        if (usuarioEgoeraUnion.d.Count > 0)
                        {
                            // Name format "bUsuario-<code>-ezlaguna-<role>-<state>", read by
                            // position after splitting on '-'. A state that contains a hyphen
                            // would move the later parts.
                            instSolicitud.transform.GetChild(0).name = "bUsuario-" + listUsuariosData2.d[i].codigo + "-ezlaguna-" + esp + "-" + usuarioEgoeraUnion.d[0].EGOERA;
                            instSolicitud.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(() => GameObject.Find("CargaDatosPrincipal").GetComponent<Usuarios>().OnClick());
                            // tipo 0 hides the second child of the user button; any other value
                            // shows it.
                            if (listUsuariosData2.d[i].tipo == 0)
                            {
                                instSolicitud.transform.GetChild(0).GetChild(1).gameObject.SetActive(false);
                            }
                            else
                            {
                                instSolicitud.transform.GetChild(0).GetChild(1).gameObject.SetActive(true);
                            }
                            // The row itself is named only with the user code. Clicks go to its
                            // children.
                            instSolicitud.name = "bUsuario-" + listUsuariosData2.d[i].codigo;
                            string argazki = "";
                            if (listUsuariosData2.d[i].avatar != "")
                            {
                                argazki = user.mainPathImagenes + "idcontent/usuarios/" + listUsuariosData2.d[i].avatar + "";
                                string rutaAvatar = RutaAvatar(listUsuariosData2.d[i].avatar);

                                if (rutaAvatar != null && File.Exists(rutaAvatar))
                                {
                                    byte[] bytess = File.ReadAllBytes(rutaAvatar);
                                    Texture2D texturess = new Texture2D(8, 8);
                                    texturess.LoadImage(bytess);
                                    Sprite spriteToUse = Sprite.Create(texturess, new Rect(0f, 0f, texturess.width, texturess.height), new Vector2(0f, 0f), 100f);
                                    instSolicitud.transform.GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                                }
                                else
                                {
                                    WWW wwwlang = new WWW(argazki);
                                    yield return wwwlang;

                                    if (wwwlang.error == null)
                                    {
                                        Texture2D textura; try
                                        {
                                            textura = new Texture2D(wwwlang.texture.width, wwwlang.texture.height, TextureFormat.RGB24, false); wwwlang.LoadImageIntoTexture(textura);
                                        }
                                        catch
                                        {
                                            textura = new Texture2D(wwwlang.texture.width, wwwlang.texture.height, TextureFormat.ARGB32, false); wwwlang.LoadImageIntoTexture(textura);
                                        }
                                        byte[] bytes = textura.EncodeToPNG();
                                        if (rutaAvatar != null)
                                        {
                                            File.WriteAllBytes(rutaAvatar, bytes);
                                        }
                                        Sprite spriteToUse = Sprite.Create(textura, new Rect(0f, 0f, textura.width, textura.height), new Vector2(0f, 0f), 100f);
                                        instSolicitud.transform.GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                                    }
                                    else
                                    {
                                        instSolicitud.transform.GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
                                    }
                                }
                            }
                            else
                            {
                                instSolicitud.transform.GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
                            }
                            if (emaitzasol != momentukoEmaitza)
                            {
                                Destroy(instSolicitud);
                                yield break;
                            }
                            instSolicitud.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = listUsuariosData2.d[i].nombre.Replace("ComIlla", "\"");
                            // Cancel and accept buttons carry "<prefix>-<user code>-<row index>".
                            // OnClick destroys the pressed button's row.
                            instSolicitud.transform.GetChild(1).GetChild(0).name = "bCancelarSolicitud-" + listUsuariosData2.d[i].codigo + "-" + i + "";
                            // The listener looks up the Amigos component on CargaDatosPrincipal by
                            // name, rather than capturing this instance.
                            instSolicitud.transform.GetChild(1).GetChild(0).GetComponent<Button>().onClick.AddListener(() => GameObject.Find("CargaDatosPrincipal").GetComponent<Amigos>().OnClick());
                            instSolicitud.transform.GetChild(1).GetChild(1).name = "bAceptarSolicitud-" + listUsuariosData2.d[i].codigo + "-" + i + "";
                            instSolicitud.transform.GetChild(1).GetChild(1).GetComponent<Button>().onClick.AddListener(() => GameObject.Find("CargaDatosPrincipal").GetComponent<Amigos>().OnClick());
                            instSolicitud.transform.SetParent(ContainerSolicitudes.transform, false);
                        }
                    }
                }
                // temp is cleared once the first build ends. The check below normally finds the
                // texts equal and skips a second build.
                temp = "";
            }
        }
        // Later refreshes rebuild only when the raw request text changed since the last build.
        if (emaitzasol != momentukoEmaitza)
        {
            emaitzasol = momentukoEmaitza;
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
            // The parsed list replaces listUsuariosData2 before the old rows are destroyed.
            yield return listUsuariosData2 = JsonUtility.FromJson<DataUsuarios>(temp);

            if (listUsuariosData2 != null)
            {
                for (int i = 0; i < ContainerSolicitudes.transform.childCount; i++)
                {
                    Destroy(ContainerSolicitudes.transform.GetChild(i).gameObject);
                }
                if (listUsuariosData2.d.Count == 0)
                {
                    GameObject instSolicitud = Instantiate(PrefabNoSolicitud, transform.position, Quaternion.identity);
                    if (user.idioma == "1")
                    {
                        instSolicitud.GetComponent<Text>().text = "No hay solicitudes pendientes";
                    }
                    else
                    {
                        instSolicitud.GetComponent<Text>().text = "No pending requests";
                    }
                    instSolicitud.transform.SetParent(ContainerSolicitudes.transform, false);
                }
                for (int i = 0; i < listUsuariosData2.d.Count; i++)
                {
                    GameObject instSolicitud = Instantiate(PrefabSolicitud, transform.position, Quaternion.identity);
                    string esp;
                    if (listUsuariosData2.d[i].roleCod == 2)
                    {
                        esp = "espezialista";
                    }
                    else
                    {
                        esp = "ezespezialista";
                    }
                    UnityWebRequest wlagunEgoeraUnion = UnityWebRequest.Get(user.mainPath + "lagun_egoera_Union?codUsuario=" + user.codigo + "&codAmigo=" + listUsuariosData2.d[i].codigo + "");
                    yield return wlagunEgoeraUnion.SendWebRequest();
                    string tempEgoeraUnion = wlagunEgoeraUnion.downloadHandler.text;
                    tempEgoeraUnion = principal.DecodeEncodedNonAsciiCharacters(tempEgoeraUnion);
                    tempEgoeraUnion = principal.StripHTML(tempEgoeraUnion);
                    tempEgoeraUnion = tempEgoeraUnion.Replace("\r\n", "saltoLinea");
                    tempEgoeraUnion = tempEgoeraUnion.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
                    tempEgoeraUnion = tempEgoeraUnion.Replace("\r", "");
                    tempEgoeraUnion = tempEgoeraUnion.Replace("\t", "tabulaZioa");
                    tempEgoeraUnion = tempEgoeraUnion.Replace(@"\", "");
                    tempEgoeraUnion = tempEgoeraUnion.Replace("]\"", "]");
                    tempEgoeraUnion = tempEgoeraUnion.Replace("\"[", "[");
                    DataEgoera usuarioEgoeraUnion = JsonUtility.FromJson<DataEgoera>(tempEgoeraUnion);
                    yield return usuarioEgoeraUnion;
                    if (emaitzasol != momentukoEmaitza)
                    {
                        Destroy(instSolicitud);
                        yield break;
                    }
                    // In this rebuild, the state part of the name is optional. Without it the user
                    // button keeps its prefab name, but the rest of the row is still filled in.
                    if (usuarioEgoeraUnion != null && usuarioEgoeraUnion.d.Count > 0)
                    {

                        instSolicitud.transform.GetChild(0).name = "bUsuario-" + listUsuariosData2.d[i].codigo + "-ezlaguna-" + esp + "-" + usuarioEgoeraUnion.d[0].EGOERA;
                        instSolicitud.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(() => GameObject.Find("CargaDatosPrincipal").GetComponent<Usuarios>().OnClick());
                    }

                    if (listUsuariosData2.d[i].tipo == 0)
                    {
                        instSolicitud.transform.GetChild(0).GetChild(1).gameObject.SetActive(false);
                    }
                    else
                    {
                        instSolicitud.transform.GetChild(0).GetChild(1).gameObject.SetActive(true);
                    }
                    instSolicitud.name = "bUsuario-" + listUsuariosData2.d[i].codigo;
                    string argazki = "";
                    // Here the avatar name has "ComIlla" turned back into a quote before it is
                    // checked, used in the URL and mapped to a cache path.
                    if (listUsuariosData2.d[i].avatar.Replace("ComIlla", "\"") != "")
                    {
                        argazki = user.mainPathImagenes + "idcontent/usuarios/" + listUsuariosData2.d[i].avatar.Replace("ComIlla", "\"") + "";
                        string rutaAvatar = RutaAvatar(listUsuariosData2.d[i].avatar.Replace("ComIlla", "\""));

                        if (rutaAvatar != null && File.Exists(rutaAvatar))
                        {
                            byte[] bytess = File.ReadAllBytes(rutaAvatar);
                            Texture2D texturess = new Texture2D(8, 8);
                            texturess.LoadImage(bytess);
                            Sprite spriteToUse = Sprite.Create(texturess, new Rect(0f, 0f, texturess.width, texturess.height), new Vector2(0f, 0f), 100f);
                            instSolicitud.transform.GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                        }
                        else
                        {
                            WWW www = new WWW(argazki);
                            yield return www;

                            if (www.error == null)
                            {
                                Texture2D texture; try
                                {
                                    texture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false); www.LoadImageIntoTexture(texture);
                                }
                                catch
                                {
                                    texture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false); www.LoadImageIntoTexture(texture);
                                }
                                byte[] bytes = texture.EncodeToPNG();
                                if (rutaAvatar != null)
                                {
                                    File.WriteAllBytes(rutaAvatar, bytes);
                                }
                                Sprite spriteToUse = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0f, 0f), 100f);
                                instSolicitud.transform.GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                            }
                            else
                            {
                                instSolicitud.transform.GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
                            }
                        }
                    }
                    else
                    {
                        instSolicitud.transform.GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
                    }
                    // Staleness is checked again after the avatar step, because the download may
                    // have spanned a newer load.
                    if (emaitzasol != momentukoEmaitza)
                    {
                        Destroy(instSolicitud);
                        yield break;
                    }
                    instSolicitud.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = listUsuariosData2.d[i].nombre.Replace("ComIlla", "\"");
                    // Cancel and accept names keep the loop index i, which matches the row's
                    // position because rows are parented in order.
                    instSolicitud.transform.GetChild(1).GetChild(0).name = "bCancelarSolicitud-" + listUsuariosData2.d[i].codigo + "-" + i + "";
                    instSolicitud.transform.GetChild(1).GetChild(0).GetComponent<Button>().onClick.AddListener(() => GameObject.Find("CargaDatosPrincipal").GetComponent<Amigos>().OnClick());
                    instSolicitud.transform.GetChild(1).GetChild(1).name = "bAceptarSolicitud-" + listUsuariosData2.d[i].codigo + "-" + i + "";
                    instSolicitud.transform.GetChild(1).GetChild(1).GetComponent<Button>().onClick.AddListener(() => GameObject.Find("CargaDatosPrincipal").GetComponent<Amigos>().OnClick());
                    instSolicitud.transform.SetParent(ContainerSolicitudes.transform, false);
                }
                temp = "";
            }
        }

    }

    /// <summary>
    /// Shared click handler for the buttons named by this class. It reads the name of the selected
    /// object, so it must run while the clicked button is still the current selection.
    /// </summary>
    public void OnClick()
    {
        // Every click, whatever the button, also turns on push notifications through the
        // UTNotifications manager.
        Manager.Instance.SetPushNotificationsEnabled(true);

        // Splitting on '-' gives the prefix at index 0, which picks the case. The later parts are
        // codes, indexes or flags in the order set by the loaders.
        string buttonName = EventSystem.current.currentSelectedGameObject.name;
        string[] words = buttonName.Split('-');
        // Names with an unknown prefix match no case and do nothing beyond enabling notifications.
        // int.Parse throws if a code part is not numeric.
        switch (words[0])
        {
            case "bAceptarSolicitud":
                // After accepting, the friends list is reloaded and the pressed button's request row
                // is removed at once, without waiting for the server.
                StartCoroutine(homeUsuarioAmigo.agregatuLaguna(int.Parse(words[1]), false));
                StartCoroutine(loadAmigos());
                // Two parents up from a cancel or accept button is the whole request row, because
                // the buttons sit under the row's second child.
                Destroy(EventSystem.current.currentSelectedGameObject.transform.parent.parent.gameObject);
                break;
            case "bCancelarSolicitud":
                StartCoroutine(homeUsuarioAmigo.kenduLaguna(int.Parse(words[1])));
                StartCoroutine(loadAmigos());
                Destroy(EventSystem.current.currentSelectedGameObject.transform.parent.parent.gameObject);
                break;
            // Opens a friend's profile: words[1] is the code and words[2] to words[4] are passed
            // on as they are, so the name must have at least five parts.
            case "bUsuario":
                principal.PanelCargandoTrue();
                // The role part picks the specialist profile panel or the user profile panel.
                if (words[3] == "espezialista")
                {
                    StartCoroutine(homeEspecialistaAmigo.loadEspecialistaAmigo(int.Parse(words[1]), words[2], words[3], words[4]));
                    // Old comments are destroyed before page 0 of the new ones is requested.
                    // Destroy is deferred, so the loop visits every child.
                    for (int a = 0; a < homeEspecialistaAmigo.ContainerComentarios.transform.childCount; a++)
                    {
                        Destroy(homeEspecialistaAmigo.ContainerComentarios.transform.GetChild(a).gameObject);
                    }
                    StartCoroutine(homeEspecialistaAmigo.loadComentarios(0, words[1]));
                    PanelEspecialistaAmigo.SetActive(true);
                }
                else
                {
                    StartCoroutine(homeUsuarioAmigo.loadUsuarioAmigo(int.Parse(words[1]), words[2], words[3], words[4]));
                    StartCoroutine(homeUsuarioAmigo.loadComentarios(0, words[1]));
                    PanelUsuarioAmigo.SetActive(true);
                }
                // Moves the scroll snap under PanelGeneral's first child to page 1, where the
                // opened profile panel is shown.
                PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>().SetPage(1);
                break;
            case "bKendu":
                // Shows the confirmation popup. Nothing is removed until "bAceptarAmigo" or
                // "bCancelarAmigo" is pressed.
                botoiak.SetActive(true);
                SolicitudCancelar.gameObject.SetActive(true);
                // The popup's own name carries the friend's code and the row index until the user
                // confirms or cancels.
                PopUpTxikia.name = "PopUpTxikia-" + words[2] + "-" + words[1];
                PopUpTxikia.SetActive(true);
                break;
            // Confirms removal. The code to remove and the row index used to destroy the friend row
            // are taken from the popup name set by "bKendu".
            case "bAceptarAmigo":
                String[] words2 = PopUpTxikia.name.Split('-');
                // The row is destroyed by index, so the container's child order must still match
                // the one the row index was taken from.
                Destroy(ContainerAmistades.transform.GetChild(int.Parse(words2[2])).gameObject);
                StartCoroutine(homeUsuarioAmigo.kenduLaguna(int.Parse(words2[1])));

                // Resets the add or remove friend button on the user profile panel to the add
                // sprite from Resources and renames it "bAgregar" so that its next click means
                // add.
                PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(0).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("laguna-gehitu"); 
                PanelUsuarioAmigo.transform.GetChild(0).GetChild(0).GetChild(3).GetChild(0).name = "bAgregar";
                PopUpTxikia.SetActive(false);
                botoiak.SetActive(false);
                SolicitudCancelar.gameObject.SetActive(false);
                break;
            // Closes the popup, hides the buttons and the text, and leaves the friend and the list
            // unchanged.
            case "bCancelarAmigo":
                PopUpTxikia.SetActive(false);
                botoiak.SetActive(false);
                SolicitudCancelar.gameObject.SetActive(false);
                break;
        }

    }
}
