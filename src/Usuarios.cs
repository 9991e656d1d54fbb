/*
 * Builds the scrolling list of user rows on the users page of the app and opens a user's profile
 * when a row is tapped. Start resolves sibling components and the default query. LateUpdate
 * watches the scrollbar and, through KargatuGehiago, asks loadUsuarios for the next page of 12
 * rows. loadUsuarios downloads and cleans the JSON, then creates one prefab row per user, loading
 * each avatar from a local cache or the server. Each row's state is packed into its GameObject
 * name, and OnClick later splits that name to choose and fill the matching profile panel.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO; 
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;  
using UnityEngine.EventSystems;
using TMPro;
 
/// <summary>
/// Expects to sit on the "CargaDatosPrincipal" object, because each row's click listener looks the
/// component up there by name.
/// </summary>
public class Usuarios: MonoBehaviour {

    /// <summary>
    /// Set back to true by LateUpdate whenever the list page is left or a friend panel is open.
    /// </summary>
    private bool lehenengoaldia = true;
    private UserData user;    
    private Principal principal;
    private HomeUsuarioAmigo homeUsuarioAmigo;
    private HomeEspecialistaAmigo homeEspecialistaAmigo;
    UTNotifications.Chats chats;
    HomeUsuario homeUsuario;
    /// <summary>
    /// Index of the next 12-row page to request. loadUsuarios resets it to 1 when page 0 is loaded,
    /// and KargatuGehiago increments it after each request.
    /// </summary>
    public int skrolZenb = 1;
    /// <summary>
    /// Milliseconds spent on avatars during the current loadUsuarios call, reset at the start of
    /// each call.
    /// </summary>
    double batura = 0;
    /// <summary>
    /// Makes the first KargatuGehiago call only clear this flag, so the first time the scrollbar
    /// reaches 0 no page is requested.
    /// </summary>
    private bool bat = true;

    //PANELES
    public GameObject PanelUsuarioAmigo;
    public GameObject PanelEspecialistaAmigo;
    public GameObject PanelUsuarios;
    public GameObject PanelGeneral;
    public GameObject PanelAgenda;

    //Lista de USUARIOS
    public GameObject ContainerUsuarios;
    public GameObject PrefabUsuarios;
    public GameObject PrefabSiguiente;
    private GameObject instUsuario;
    private DataUsuarios listUsuariosData;
    public RectTransform listScroll;
    private Sprite spriteToUseDefault;
    private GameObject instSiguiente;
    /// <summary>
    /// Incremented once at the end of every loadUsuarios call, whether or not the request produced
    /// rows.
    /// </summary>
    public int amaituta = 0;
    /// <summary>
    /// Query path appended to user.mainPath; KargatuGehiago reuses it for every further page.
    /// </summary>
    public string kontsulta;


    void Start()
    {
        // GameObject.Find returns null for a missing object, and the GetComponent call on it would
        // then throw, so these objects must exist when Start runs.
        user = GameObject.Find("User_Control").GetComponent<UserData>();
        principal = GameObject.Find("CargaDatosPrincipal").GetComponent<Principal>();
        homeUsuario = GameObject.Find("CargaDatosPrincipal").GetComponent<HomeUsuario>();
        homeUsuarioAmigo = GameObject.Find("CargaDatosPrincipal").GetComponent<HomeUsuarioAmigo>();
        homeEspecialistaAmigo = GameObject.Find("CargaDatosPrincipal").GetComponent<HomeEspecialistaAmigo>();        
        chats = GameObject.Find("CargaDatosPrincipal").GetComponent<UTNotifications.Chats>();
        kontsulta = "Get_Usuarios?codUsuario=" + user.codigo + "&bloqueado=-1";
    }
    void Update() {
         
    }

    /// <summary>
    /// Requests the next page only when the container holds exactly 12 × skrolZenb rows. With 12
    /// rows and skrolZenb = 1, it requests page 1 and sets skrolZenb to 2, so later calls wait for
    /// 24 rows. A short last page never reaches the next multiple, and loading stops there.
    /// </summary>
    IEnumerator KargatuGehiago()
    {
        if (!bat)
        {
            // The counter is raised before any new row is parented, so calls in the following
            // frames no longer match and the same page is not requested twice.
            if (ContainerUsuarios.transform.childCount == 12 * skrolZenb)
            {
                StartCoroutine(loadUsuarios(kontsulta, skrolZenb));
                skrolZenb++;
            }
            yield return false;
        }
        bat = false;
    }

    void LateUpdate()
    {
        // Checked every frame: when page 2 of the snap carousel is showing, no friend panel is
        // open, and the list scrollbar's value is 0.
        if (PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>()._currentPage == 2 && !PanelEspecialistaAmigo.activeSelf && !PanelUsuarioAmigo.activeSelf)
        {
            if (listScroll.transform.GetChild(0).GetComponent<Scrollbar>().value == 0)
            {
                StartCoroutine(KargatuGehiago());
            }
        }
        if (PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>()._currentPage != 2 || PanelUsuarioAmigo.activeSelf || PanelEspecialistaAmigo.activeSelf)
        {
            lehenengoaldia = true;
        }
    }

    /// <summary>
    /// Carga la lista de Usuarios filtrada por los parámetros que llegan
    /// </summary>
    /// <param name="v">consulta</param>
    public IEnumerator loadUsuarios(string v, int startIndex)
    {
        // Page 0 means a fresh list, so the page counter starts again at 1.
        if (startIndex == 0)
        {
            skrolZenb = 1;
        }
        batura = 0;
        // user.mainPath is joined to the query as-is, so v must already be URL-ready.
        UnityWebRequest wloadUsuarios = UnityWebRequest.Get(user.mainPath + v);
        yield return wloadUsuarios.SendWebRequest();
        string temp = wloadUsuarios.downloadHandler.text;               
        temp = principal.DecodeEncodedNonAsciiCharacters(temp);
        temp = principal.StripHTML(temp);        
        // Escaped line breaks are turned into the "saltoLinea" token before backslashes are
        // removed; in the other order, the escapes would lose their backslash and leave a bare "n"
        // in the text.
        temp = temp.Replace("\r\n", "saltoLinea");
        temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        temp = temp.Replace("\\n", "saltoLinea");
        temp = temp.Replace("\r", string.Empty);
        temp = temp.Replace("\t", "tabulaZioa");
        // Strips the remaining escape backslashes so the quotes inside embedded JSON become plain
        // quotes.
        temp = temp.Replace("\\", string.Empty);
        // Unquotes arrays that arrive as strings, turning "\"[...]\"" into "[...]" so JsonUtility
        // can read them as lists.
        temp = temp.Replace("]\"", "]");
        temp = temp.Replace("\"[", "[");

        // A failed request (no connection, server error) gives no list, so no rows are added.
        yield return listUsuariosData = wloadUsuarios.error == null ? JsonUtility.FromJson<DataUsuarios>(temp) : null;
        wloadUsuarios.Dispose();
        if (listUsuariosData != null)
        {
            // Loads a full page of 12 when more rows follow it, otherwise loads only up to the
            // end. With 30 users, page 1 gives indices 12–23 (30 > 24), and page 2 takes the else
            // branch and gives 24–29.
            if (listUsuariosData.d.Count > startIndex * 12 + 12)
            {
                for (int i = startIndex * 12; i < startIndex * 12 + 12; i++)
                {
                    instUsuario = Instantiate(PrefabUsuarios, transform.position, Quaternion.identity);
                    // The name is built as bUsuario-codigo-state-role-EGOERAUNION. OnClick reads
                    // these fields by position after splitting on '-', so the order of the appends
                    // below must stay the same.
                    instUsuario.name = "bUsuario-" + listUsuariosData.d[i].codigo;
                    instUsuario.GetComponent<Button>().onClick.AddListener(() => { GameObject.Find("CargaDatosPrincipal").GetComponent<Usuarios>().OnClick(); });
                    // bloqueado is compared as text. Any value other than "false" or "true", such
                    // as an empty or missing field, falls through to "-ezlaguna".
                    if (listUsuariosData.d[i].bloqueado == "false")
                    {
                        if (listUsuariosData.d[i].EGOERA == "laguna")
                        {
                            instUsuario.transform.GetChild(2).gameObject.SetActive(true);
                            instUsuario.name += "-laguna";
                        }
                        else
                        {
                            instUsuario.name += "-eskaera";
                        }
                    }
                    else if (listUsuariosData.d[i].bloqueado == "true")
                    {
                        instUsuario.name += "-blokeatua";
                        instUsuario.transform.GetChild(1).gameObject.SetActive(true);
                    }
                    else
                    {
                        instUsuario.name += "-ezlaguna";
                    }

                    // roleCod 2 activates child 0 and adds "-espezialista", which sends a click to
                    // the specialist panel.
                    if (listUsuariosData.d[i].roleCod == 2)
                    {
                        instUsuario.name += "-espezialista";
                        instUsuario.transform.GetChild(0).gameObject.SetActive(true);
                    }
                    else
                    {
                        instUsuario.name += "-ezespezialista";
                    }

                    instUsuario.name += "-"+ listUsuariosData.d[i].EGOERAUNION;

                    string argazki = string.Empty;
                    // An empty avatar keeps the default sprite. Otherwise the local cache file is
                    // tried first and the server second.
                    if (listUsuariosData.d[i].avatar != string.Empty)
                    {
                        argazki = user.mainPathImagenes + "idcontent/usuarios/" + listUsuariosData.d[i].avatar;
                        string rutaAvatar = RutaAvatar(listUsuariosData.d[i].avatar);
                        DateTime start = new DateTime(DateTime.Now.Ticks);
                        // RutaAvatar returns null for names that resolve outside
                        // persistentDataPath. That skips the cache read here and the cache write
                        // below, but the image is still downloaded.
                        if (rutaAvatar != null && File.Exists(rutaAvatar))
                        {
                            byte[] bytes = System.IO.File.ReadAllBytes(rutaAvatar);
                            Texture2D texture = new Texture2D(8, 8);
                            texture.LoadImage(bytes);
                            Sprite sp = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), 100f);
                            instUsuario.GetComponent<Image>().sprite = sp;
                        }
                        else
                        {
                            // The coroutine waits here for each download, so rows needing a
                            // download appear one after another.
                            WWW www = new WWW(argazki);
                            yield return www;
                            if (www.error == null)
                            {
                                Texture2D texture;
                                // If loading into an RGB24 texture throws, the image is loaded
                                // again into an ARGB32 texture.
                                try
                                {
                                    texture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
                                    www.LoadImageIntoTexture(texture);
                                }
                                catch
                                {
                                    texture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
                                    www.LoadImageIntoTexture(texture);
                                }
                                
                                // The downloaded image is stored as PNG at the cache path, so the
                                // next load reads it from disk.
                                byte[] png = texture.EncodeToPNG();
                                if (rutaAvatar != null)
                                {
                                    File.WriteAllBytes(rutaAvatar, png);
                                }
                                Sprite sp = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), 100f);
                                instUsuario.GetComponent<Image>().sprite = sp;
                            }
                            else
                            {
                                instUsuario.GetComponent<Image>().sprite = principal.spriteToUseDefault;
                                instUsuario.GetComponent<Image>().preserveAspect = true;
                            }
                            www.Dispose();
                        }                        
                        // Adds the time spent on this avatar, including any download wait, to
                        // batura.
                        DateTime stop = new DateTime(DateTime.Now.Ticks);
                        batura = batura + stop.Subtract(start).TotalMilliseconds;
                    }
                    else
                    {
                        instUsuario.GetComponent<Image>().sprite = principal.spriteToUseDefault;
                        instUsuario.GetComponent<Image>().preserveAspect = true;
                    }
                    // Names store double quotes as the token "ComIlla", which is turned back into
                    // a quote here.
                    instUsuario.transform.GetChild(4).GetComponent<Text>().text = listUsuariosData.d[i].nombre.Replace("ComIlla", "\"");
                    // worldPositionStays = false makes the row take the container's layout instead
                    // of keeping the position it was created at.
                    instUsuario.transform.SetParent(ContainerUsuarios.transform, false);
                }
            }
            else
            {
                // Builds each row with the same steps as above, for the remaining rows when this
                // page is the last one.
                for (int i = startIndex * 12; i < listUsuariosData.d.Count; i++)
                {
                    instUsuario = Instantiate(PrefabUsuarios, transform.position, Quaternion.identity);
                    instUsuario.name = "bUsuario-" + listUsuariosData.d[i].codigo;
                    instUsuario.GetComponent<Button>().onClick.AddListener(() => { GameObject.Find("CargaDatosPrincipal").GetComponent<Usuarios>().OnClick(); });
                    if (listUsuariosData.d[i].bloqueado == "false")
                    {
                        if (listUsuariosData.d[i].EGOERA == "laguna")
                        {
                            instUsuario.transform.GetChild(2).gameObject.SetActive(true);
                            instUsuario.name += "-laguna";
                        }
                        else
                        {
                            instUsuario.name += "-eskaera";
                        }
                    }
                    else if (listUsuariosData.d[i].bloqueado == "true")
                    {
                        instUsuario.name += "-blokeatua";
                        instUsuario.transform.GetChild(1).gameObject.SetActive(true);
                    }
                    else
                    {
                        instUsuario.name += "-ezlaguna";
                    }

                    if (listUsuariosData.d[i].roleCod == 2)
                    {
                        instUsuario.name += "-espezialista";
                        instUsuario.transform.GetChild(0).gameObject.SetActive(true);
                    }
                    else
                    {
                        instUsuario.name += "-ezespezialista";
                    }

                    instUsuario.name += "-" + listUsuariosData.d[i].EGOERAUNION;

                    string argazki = string.Empty;
                    if (listUsuariosData.d[i].avatar != string.Empty)
                    {
                        argazki = user.mainPathImagenes + "idcontent/usuarios/" + listUsuariosData.d[i].avatar;
                        string rutaAvatar = RutaAvatar(listUsuariosData.d[i].avatar);
                        DateTime start = new DateTime(DateTime.Now.Ticks);
                        if (rutaAvatar != null && File.Exists(rutaAvatar))
                        {
                            byte[] bytes = System.IO.File.ReadAllBytes(rutaAvatar);
                            Texture2D texture = new Texture2D(8, 8);
                            texture.LoadImage(bytes);
                            Sprite sp = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), 100f);
                            instUsuario.GetComponent<Image>().sprite = sp;
                        }
                        else
                        {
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
                                    texture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
                                    www.LoadImageIntoTexture(texture);
                                }
                                
                                byte[] png = texture.EncodeToPNG();
                                if (rutaAvatar != null)
                                {
                                    File.WriteAllBytes(rutaAvatar, png);
                                }
                                Sprite sp = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), 100f);
                                instUsuario.GetComponent<Image>().sprite = sp;
                            }
                            else
                            {
                                instUsuario.GetComponent<Image>().sprite = principal.spriteToUseDefault;
                                instUsuario.GetComponent<Image>().preserveAspect = true;
                            }
                            www.Dispose();
                        }                        
                        DateTime stop = new DateTime(DateTime.Now.Ticks);
                        batura = batura + stop.Subtract(start).TotalMilliseconds;
                    }
                    else
                    {
                        instUsuario.GetComponent<Image>().sprite = principal.spriteToUseDefault;
                        instUsuario.GetComponent<Image>().preserveAspect = true;
                    }
                    instUsuario.transform.GetChild(4).GetComponent<Text>().text = listUsuariosData.d[i].nombre.Replace("ComIlla", "\"");
                    instUsuario.transform.SetParent(ContainerUsuarios.transform, false);
                }
            }            
        }
        // Runs even when the request failed, so the count matches the number of finished calls,
        // not successful ones.
        amaituta = amaituta + 1;
    }
    
    /// <summary>
    /// Joins the avatar name to Application.persistentDataPath and resolves it to a full path. It
    /// returns that path only if it stays under that folder; otherwise, or if path resolution
    /// throws, it returns null.
    /// </summary>
    private string RutaAvatar(string avatar)
    {
        try
        {
            string basePath = Path.GetFullPath(Application.persistentDataPath);
            // The trailing separator stops a sibling folder with the same start, such as
            // ".../data2" next to ".../data", from passing the prefix check.
            string prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(basePath, avatar));
            // An avatar such as "../x.png", or a rooted path, resolves outside the base folder and
            // gives null.
            return full.StartsWith(prefix, StringComparison.Ordinal) ? full : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Called by every row's listener. It finds which row was tapped from the name of the
    /// GameObject currently selected in the EventSystem, since the listener passes no arguments.
    /// </summary>
    public void OnClick()
    {
        var manager = UTNotifications.Manager.Instance;
        manager.SetPushNotificationsEnabled(true);
        chats.cod = 0;

        // Splits on '-': data[1] is codigo, data[2] the friendship state, data[3] the role tag and
        // data[4] EGOERAUNION.
        string buttonName = EventSystem.current.currentSelectedGameObject.name;
        string[] data = buttonName.Split('-');
        switch (data[0])
        {
            case "bUsuario":
                homeUsuario.buttonMiPerfil.SetActive(true);
                PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>().SetPage(2);
                principal.PanelCargandoTrue();
                // Chooses the specialist or the ordinary user panel from the role tag, then loads
                // the profile and page 0 of its comments.
                if (data[3] == "espezialista")
                {
                    StartCoroutine(homeEspecialistaAmigo.loadEspecialistaAmigo(int.Parse(data[1]), data[2], data[3], data[4]));
                    // Destroy takes effect at the end of the frame, so childCount does not change
                    // during this loop and every old comment is removed.
                    for (int i = 0; i < homeEspecialistaAmigo.ContainerComentarios.transform.childCount; i++)
                    {
                        Destroy(homeEspecialistaAmigo.ContainerComentarios.transform.GetChild(i).gameObject);
                    }
                    StartCoroutine(homeEspecialistaAmigo.loadComentarios(0, data[1]));
                }
                else
                {
                    StartCoroutine(homeUsuarioAmigo.loadUsuarioAmigo(int.Parse(data[1]), data[2], data[3], data[4]));
                    for (int i = 0; i < homeUsuarioAmigo.ContainerComentarios.transform.childCount; i++)
                    {
                        Destroy(homeUsuarioAmigo.ContainerComentarios.transform.GetChild(i).gameObject);
                    }
                    StartCoroutine(homeUsuarioAmigo.loadComentarios(0, data[1]));
                }
                // If the agenda panel is open, it is hidden through homeUsuario so it does not
                // cover the profile.
                if (PanelAgenda.activeSelf)
                {
                    StartCoroutine(homeUsuario.ocultarAgenda());
                }
                break;
            // A "bSiguiente" name is matched but triggers nothing.
            case "bSiguiente":
                
                break;
        }
    }

    /// <summary>
    /// JsonUtility only reads serializable classes with public fields, and the field names must
    /// match the JSON keys. Here the list sits under "d".
    /// </summary>
    [System.Serializable]
    public class DataUsuarios
    {
        public List<ItemUsuario> d;
    }

    /// <summary>
    /// One user row. The JSON keys must match these field names exactly, including their case.
    /// </summary>
    [System.Serializable]
    public class ItemUsuario
    {
        public int codigo;
        public string nombre;
        public string avatar;
        public int roleCod;
        /// <summary>
        /// Kept as a string because loadUsuarios compares it to "false" and "true" and treats any
        /// other value as its own case.
        /// </summary>
        public string bloqueado;
        public string EGOERA;
        public string EGOERAUNION;
    }

    /// <summary>
    /// Same wrapper shape as DataUsuarios, with a list under "d". Here rolecod is a string, while
    /// ItemUsuario.roleCod is an int.
    /// </summary>
    [System.Serializable]
    public class DataEgoera
    {
        public List<ItemEgoera> d;
    }

    [System.Serializable]
    public class ItemEgoera
    {
        public string EGOERA;
        public string rolecod;
    }
}
