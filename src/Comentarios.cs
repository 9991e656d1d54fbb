/*
 * Lets a user write a new wall post with an optional photo and link, send it to the server and
 * show it at once without waiting for a reload. OnClick handles the composer's buttons: it reads
 * the pressed object's name, split on '-', to open or close the link and photo bars, pick an
 * image, cancel or submit. Submitting runs comentarioNuevo, which converts and uploads a picked
 * photo through EnviarFoto, sends the text to Insert_Comentario, then builds the post locally in
 * gehituComent. The fields link, nombreFoto and comentarioFoto carry the draft between these
 * steps, and ResetComentario clears them after a send or cancel.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using System.Net;

public class Comentarios : MonoBehaviour
{
    /// <summary>
    /// Collaborators found in Start; user supplies the role, the user code and the server base
    /// paths used by every request here.
    /// </summary>
    UserData user;
    Principal principal;
    HomeUsuario homeUsuario;
    HomePrivolor homePrivolor;

    /// <summary>
    /// Image name returned by the upload service; it is sent as the imagen parameter, and empty
    /// means no photo.
    /// </summary>
    private string comentarioFoto = string.Empty;
    /// <summary>
    /// Link accepted by bAceptarLink; it is sent escaped with the post and opened by bIrekiLink.
    /// </summary>
    private string link = string.Empty;
    /// <summary>
    /// Path or URL of the picked image, set by OnImagePicked; a non-empty value makes
    /// comentarioNuevo upload it.
    /// </summary>
    private string nombreFoto;

    public Text proba;
    public Text proba2;
    public GameObject PopUp;
    public Text ErrorEnviar;
    public Text EnviarCorrecto;
    public Text CampoVacio;
    public GameObject TitleBar;
    public GameObject TitleBarLink;
    public GameObject TitleBarFoto;
    public GameObject Comentario;
    public GameObject ContainerComentariosUsuario;
    public GameObject ContainerComentariosEspecialista;
    /// <summary>
    /// Container chosen in Start by role, where gehituComent puts posts that are not for the BC
    /// wall.
    /// </summary>
    private GameObject ContainerComentarios;
    public GameObject Content;
    public GameObject ContentRespuesta;
    public GameObject Link;
    public GameObject PanelComentarioNuevo;
    public GameObject PanelRespuestaNueva;

    void Start()
    {
        // The three components below all sit on the one CargaDatosPrincipal object.
        // GameObject.Find returns null for a missing name, so these objects must exist before this
        // component starts.
        user = GameObject.Find("User_Control").GetComponent<UserData>();
        principal = GameObject.Find("CargaDatosPrincipal").GetComponent<Principal>();
        homeUsuario = GameObject.Find("CargaDatosPrincipal").GetComponent<HomeUsuario>();
        homePrivolor = GameObject.Find("CargaDatosPrincipal").GetComponent<HomePrivolor>();

        // Role code "2" gets the specialist container; every other code, unknown ones included,
        // gets the user container.
        if (user.roleCod == "2") { ContainerComentarios = ContainerComentariosEspecialista; } else { ContainerComentarios = ContainerComentariosUsuario; }
    }
    
    void Update()
    {
    }

    /// <summary>
    /// Setting childForceExpandHeight to true and then back to false leaves the flag false, but
    /// each change marks the layout group dirty. As a result, the open panel's content is laid out
    /// again every frame.
    /// </summary>
    void LateUpdate()
    {
        if (PanelComentarioNuevo.activeSelf)
        {
            Content.GetComponent<VerticalLayoutGroup>().childForceExpandHeight = true;
            Content.GetComponent<VerticalLayoutGroup>().childForceExpandHeight = false;
        }
        if (PanelRespuestaNueva.activeSelf)
        {
            ContentRespuesta.GetComponent<VerticalLayoutGroup>().childForceExpandHeight = true;
            ContentRespuesta.GetComponent<VerticalLayoutGroup>().childForceExpandHeight = false;
        }
    }

    /// <summary>
    /// Re-encodes the image at foto as JPEG and writes it back to the same directory and name,
    /// replacing the file on disk. LoadImage resizes the texture to the image, so the 200x200 size
    /// is only a start value. A path with no '/' is returned as it is and not converted. Example:
    /// "/data/a.png" splits into "/data" and "a.png" and is rewritten in place with JPEG bytes.
    /// </summary>
    String CambiarFormato(string foto)
    {
        int posicion = foto.LastIndexOf("/");
        if (posicion >= 0)
        {
            string directorio = foto.Substring(0, posicion);
            string nombre = foto.Substring(posicion + 1);

            Texture2D originalTexture = new Texture2D(200, 200);
            originalTexture.LoadImage(System.IO.File.ReadAllBytes(foto));

            byte[] newJPGFileBytes = originalTexture.EncodeToJPG();
            string path = directorio + "/" + nombre;
            System.IO.File.WriteAllBytes(path, newJPGFileBytes);

            return path;
        }
        else
        {
            return foto;
        }
    }

    /// <summary>
    /// Posts the whole file as the raw request body and stores the server's cleaned answer in
    /// comentarioFoto. The web request is synchronous, so all of it happens before the first yield.
    /// An empty path does nothing and leaves comentarioFoto as it was.
    /// </summary>
    public IEnumerator EnviarFoto(String filepath)
    {
        if (filepath != string.Empty)
        {
            byte[] bytes = null;
            using (Stream input = new FileStream(filepath, FileMode.Open, FileAccess.Read))
            {
                // The array is sized from the stream length and filled one ReadByte at a time.
                input.Seek(0, SeekOrigin.Begin);
                bytes = new byte[input.Length];
                for (int i = 0; i < input.Length; i++)
                {
                    bytes[i] = Convert.ToByte(input.ReadByte());
                }
            }

            HttpWebResponse response = null;
            string urlZerbitzu = user.mainPath + "SubirArchivoComentario";
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(urlZerbitzu);
            request.Method = "POST";
            // There is no multipart wrapping: the file bytes are the whole body, labelled
            // text/plain.
            request.ContentType = "text/plain";
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
                stream.Close();
            }

            string htmlResult = string.Empty;           
            try
            {
                using (response = request.GetResponse() as HttpWebResponse)
                {
                    StreamReader reader = new StreamReader(response.GetResponseStream());
                    htmlResult = reader.ReadToEnd();

                    // Unwraps the JSON-style answer: backslashes go, and quotes around [ and ] are
                    // dropped, before principal's shared decoding and HTML stripping.
                    htmlResult = htmlResult.Replace(@"\", string.Empty);
                    htmlResult = htmlResult.Replace(@"]""", @"]");
                    htmlResult = htmlResult.Replace(@"""[", @"[");

                    htmlResult = principal.DecodeEncodedNonAsciiCharacters(htmlResult);
                    htmlResult = principal.StripHTML(htmlResult);
                    // Escaped paragraph tags left as plain text after the backslashes were removed
                    // are deleted here.
                    htmlResult = htmlResult.Replace(@"u003cpu003e", string.Empty);
                    htmlResult = htmlResult.Replace(@"u003c/pu003e", string.Empty);

                    string fitxategiIzena = htmlResult.Substring(6, (htmlResult.IndexOf(".jpg") + 4) - (6));
                }
            }
            catch (WebException we)
            {
                // A failed response body is read and discarded, so only the empty htmlResult
                // reaches the code below.
                WebResponse tmp = we.Response;
                using (Stream stream = tmp == null ? Stream.Null : tmp.GetResponseStream())
                {
                    StreamReader reader = new StreamReader(stream);
                    string text = reader.ReadToEnd();
                }
            }

            // This runs after the catch as well. On a WebException htmlResult is still empty, so
            // comentarioFoto becomes empty and comentarioNuevo sends no post.
            string hmtl2 = htmlResult.Replace("{\"d\":\"", string.Empty).Replace("\"}", string.Empty);
            // Example: a cleaned body of {"d":"abc.jpg"} leaves abc.jpg here.
            comentarioFoto = hmtl2;

        }
        yield return null;
    }

    /// <summary>
    /// Starts EnviarFoto as its own coroutine and yields once; it adds no waiting of its own.
    /// </summary>
    private IEnumerator SubirFotoByWS(string filepath)
    {
        StartCoroutine(EnviarFoto(filepath));
        yield return null;
    }

    /// <summary>
    /// Clears the draft: the stored link, the uploaded and picked photo names, the text input, the
    /// link bar's shown text, the photo preview and the link display. It also closes both bars and
    /// renames their buttons back to bLink and bFoto, so OnClick treats the next press as opening.
    /// Nothing waits before its yield, so all of this is done by the time StartCoroutine returns.
    /// </summary>
    private IEnumerator ResetComentario()
    {
        link = string.Empty;
        comentarioFoto = string.Empty;
        Comentario.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(1).GetComponent<InputField>().text = string.Empty;
        TitleBarLink.transform.GetChild(0).GetComponent<InputField>().textComponent.text = string.Empty;

        nombreFoto = string.Empty;
        Comentario.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(false);
        Link.SetActive(false);
        Link.transform.GetChild(0).GetComponent<TextMeshProUGUI>().SetText(string.Empty);
        TitleBarFoto.SetActive(false);
        TitleBarLink.SetActive(false);
        TitleBar.transform.GetChild(0).name = "bLink";
        TitleBar.transform.GetChild(1).name = "bFoto";

        yield return null;
    }

    /// <summary>
    /// OnClick calls this for bAceptar-&lt;bool&gt; after showing the loading panel. Each exit
    /// either hides that panel or hands over to gehituComent, which hides it at its end. The steps,
    /// in order: upload a picked photo, read and escape the text, refuse empty text, insert the
    /// post, then build it locally.
    /// </summary>
    private IEnumerator comentarioNuevo(bool privolor)
    {
        // notificado and privolor go to the server as query parameters. Role "3" always posts
        // as not notified and always to the "BC" wall, whatever the button said.
        bool notificado = true;

        if (user.roleCod == "3")
        {
            notificado = false;
            privolor = true;
        }

        if (nombreFoto != null && nombreFoto != string.Empty)
        {
            string rutaCompleta = nombreFoto;

            // The picked file is converted to JPEG in place before it is uploaded.
            rutaCompleta = CambiarFormato(rutaCompleta);

            // EnviarFoto runs to its end within this call, so comentarioFoto already holds the
            // uploaded name, or is empty when the upload failed; then the post is not sent.
            StartCoroutine(SubirFotoByWS(rutaCompleta));           
            if (comentarioFoto == string.Empty)
            {
                principal.PanelCargandoFalse();
                ErrorEnviar.gameObject.SetActive(true);
                PopUp.SetActive(true);
                yield return new WaitForSeconds(3);
                ErrorEnviar.gameObject.SetActive(false);
                PopUp.SetActive(false);
                homeUsuario.cargaMuro();
                yield break;
            }
        }

        // Raw text kept for the local copy of the post.
        string textunormal = Comentario.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(1).GetComponent<InputField>().text;
        // The text is URL-escaped for the query string, spaces, newlines and accents included, so
        // the next two lines find nothing left. The display copy keeps the raw text in textunormal.
        string textu = UnityWebRequest.EscapeURL(Comentario.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(1).GetComponent<InputField>().text);
        textu = textu.Replace("\n", "%0a");
        textu = principal.tildeak(textu);

        // Empty text shows CampoVacio instead of posting, even when there is a photo or link. Any
        // photo has already been uploaded by this point.
        if (textu != string.Empty)
        {
            // The escaped textu holds no "\n", so these two replacements have nothing left to act
            // on.
            textu = textu.Replace("\n", "saltoLinea");
            textu = textu.Replace("saltoLinea", System.Environment.NewLine);

            // Every value is concatenated into the query string. The text and the link are escaped;
            // the image name is the one the server gave.
            UnityWebRequest winsertComentario = UnityWebRequest.Get(user.mainPath + "Insert_Comentario?codUsuario=" + user.codigo + "&texto=" + textu + "&imagen=" + comentarioFoto + "&link=" + UnityWebRequest.EscapeURL(link) + "&notificado=" + notificado + "&privolor=" + privolor);
            yield return winsertComentario.SendWebRequest();

            // Example: a body of {"d":"57"} becomes 57, the code used in the local post's object
            // names.
            var temp = winsertComentario.downloadHandler.text;
            temp = temp.Replace("{\"d\":\"", string.Empty).Replace("\"}", string.Empty);

            // The response is taken as the new post code. A request error, or any '-' in it, such
            // as a negative code, is treated as a failed insert.
            if (winsertComentario.error == null && !temp.Contains("-"))
            {
                {
                    // Shown again while gehituComent builds the post; gehituComent hides it when
                    // done.
                    principal.PanelCargandoTrue();

                    if (privolor)
                    {
                        // The post is built locally and put at the top of the list; my posts are
                        // then reloaded for their indexes. "BC" and "HU" pick the target container.
                        yield return StartCoroutine(gehituComent("BC", temp, textunormal, comentarioFoto, link));
                    }
                    else
                    {
                        yield return StartCoroutine(gehituComent("HU", temp, textunormal, comentarioFoto, link));
                        StartCoroutine(homeUsuario.probaMiPerfil(false));
                    }

                    StartCoroutine(ResetComentario());
                    EnviarCorrecto.gameObject.SetActive(true);
                    EnviarCorrecto.gameObject.SetActive(false);
                    PanelComentarioNuevo.SetActive(false);
                }
            }
            else
            {
                // Insert failed: ErrorEnviar shows for three seconds. No reset runs, so the draft
                // is kept and can be sent again.
                principal.PanelCargandoFalse();
                ErrorEnviar.gameObject.SetActive(true);
                PopUp.SetActive(true);
                yield return new WaitForSeconds(3);
                ErrorEnviar.gameObject.SetActive(false);
                PopUp.SetActive(false);
            }
        }
        else
        {
            principal.PanelCargandoFalse();
            CampoVacio.gameObject.SetActive(true);
            PopUp.SetActive(true);
            yield return new WaitForSeconds(3);
            CampoVacio.gameObject.SetActive(false);
            PopUp.SetActive(false);
        }

        // The wall is reloaded after success, insert error and empty text alike. The photo-failure
        // path reloads it itself before leaving.
        homeUsuario.cargaMuro();
        yield return null;
    }

    /// <summary>
    /// Builds one post object locally from the insert result, with zero likes and answers, and puts
    /// it first in its container. non picks the place: "BC" uses homePrivolor's containers, and any
    /// other value uses ContainerComentarios. codigo is the new post code, textu the raw text, foto
    /// the server image name and link the accepted link.
    /// </summary>
    private IEnumerator gehituComent(string non, string codigo, string textu, string foto, string link)
    {
        GameObject instComentario = Instantiate(homeUsuario.PrefabComentarioEliminar, this.transform.position, Quaternion.identity);
        instComentario.name = "Comentario-" + codigo;

        string argazki2 = string.Empty;
        if (foto != string.Empty)
        {
            argazki2 = user.mainPathImagenes + "idcontent/comentarios/" + foto.Replace("ComIlla", "\"");
            instComentario.transform.GetChild(0).GetChild(0).gameObject.SetActive(true);

            // A copy cached in persistentDataPath under the image name is used before any
            // download; a downloaded image is saved there afterwards.
            if (File.Exists(Application.persistentDataPath + "/" + foto))
            {
                byte[] fileBytes = System.IO.File.ReadAllBytes(Application.persistentDataPath + "/" + foto);

                Texture2D texture = new Texture2D(8, 8);
                texture.LoadImage(fileBytes);

                Sprite sprFoto = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0f, 0f), 100.0f);

                instComentario.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = sprFoto;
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
                            // The texture is tried as RGB24 first and, if that throws, as DXT5.
                            texture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
                            www.LoadImageIntoTexture(texture);
                        }
                        catch
                        {
                            texture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.DXT5, false);
                            www.LoadImageIntoTexture(texture);
                        }
                        // Saved as PNG bytes under the image name, so a later post with that name
                        // loads from disk.
                        byte[] pngBytes = texture.EncodeToPNG();
                        System.IO.File.WriteAllBytes(Application.persistentDataPath + "/" + foto, pngBytes);
                        www.Dispose();
                        www = null;

                        Sprite newSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0f, 0f), 100.0f);

                        instComentario.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = newSprite;
                        instComentario.transform.GetChild(0).GetChild(0).GetComponent<Image>().preserveAspect = true;

                    }
                    catch { }
                }
                else
                {
                    // On a download error the image slot is removed, so the post shows text only.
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

        // The text element is the last child of the first child. Here ComIlla becomes a single
        // quote and saltoLinea a line break, while in the link below ComIlla becomes a double
        // quote.
        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetComponent<TextMeshProUGUI>().SetText(textu.Replace("ComIlla", "'").Replace("saltoLinea", System.Environment.NewLine));

        // Without a link, the link button is destroyed.
        if (link != string.Empty)
        {
            instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().SetText(link.Replace("ComIlla", "\""));
            instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(1).GetComponent<Button>().onClick.AddListener(() => { homeUsuario.OnClick(); });
            instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(1).name = "bLink-" + 0;
        }
        else
        {
            Destroy(instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(1).gameObject);
        }

        // Like and answer counters start at 0.
        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = 0 + string.Empty;
        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetComponent<Text>().text = 0 + string.Empty;

        // Button names carry the post code and the counts. For code 57 and user code 12 they read
        // bMeGusta-57-0, bComentar-57-0-12, bRespuestas-57-0 and bEliminarPost-57-0-hu. The
        // listeners pass no arguments, so these names are the only data attached to each button.
        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(0).GetComponent<Button>().onClick.AddListener(() => { homeUsuario.OnClick(); });
        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(0).name = "bMeGusta-" + codigo + "-" + 0;
        // The like icon starts with the bihotza01 sprite from Resources.
        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(0).GetChild(1).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("bihotza01");

        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(1).GetComponent<Button>().onClick.AddListener(() => { homeUsuario.OnClick(); });
        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(1).name = "bComentar-" + codigo + "-" + 0 + "-" +user.codigo;

        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(2).GetComponent<Button>().onClick.AddListener(() => { homeUsuario.OnClick(); });
        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(2).name = "bRespuestas-" + codigo + "-" + 0;

        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(3).name = "bEliminarPost-" + codigo + "-" + 0 + "-hu";
        // Delete goes to homePrivolor's handler, while the other buttons go to homeUsuario's.
        instComentario.transform.GetChild(0).GetChild(instComentario.transform.GetChild(0).childCount - 1).GetChild(0).GetChild(3).GetComponent<Button>().onClick.AddListener(() => { homePrivolor.OnClick(); });

        // SetAsFirstSibling after parenting puts the new post at the top of the list.
        if (non == "BC")
        {
            instComentario.transform.SetParent(homePrivolor.ContainerComentarios.transform, false);
            instComentario.transform.SetParent(homePrivolor.ContainerComentariosTodos.transform, false);
            instComentario.transform.SetAsFirstSibling();
        }
        else
        {
            instComentario.transform.SetParent(ContainerComentarios.transform, false);
            instComentario.transform.SetAsFirstSibling();
        }

        principal.PanelCargandoFalse();

    }

    /// <summary>
    /// Downloads an image URL and shows it as the preview in the composer's photo slot, then makes
    /// that slot visible. The 200x200 texture size is replaced by the loaded image's size.
    /// </summary>
    IEnumerator LoadFromWWW(string url)
    {
        float PixelsPerUnit = 100.0f;
        WWW imgreq = new WWW(url);
        yield return imgreq;
        Texture2D tex = new Texture2D(200, 200);
        imgreq.LoadImageIntoTexture(tex);

        Sprite sprFoto = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0f, 0f), PixelsPerUnit);
        Comentario.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetChild(0).gameObject.GetComponent<Image>().sprite = sprFoto;
        Comentario.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetChild(0).gameObject.GetComponent<Image>().preserveAspect = true;
        Comentario.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(true);
        Image foto = Comentario.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetChild(0).gameObject.GetComponent<Image>();
        // Alpha is raised so the preview Image is drawn opaque.
        Color c = foto.color;
        c.a = 255;
        foto.color = c;
    }

    /// <summary>
    /// Callback of the image picker. A web URL is loaded through LoadFromWWW; any other value is
    /// read as a local file and shown at once in the same preview slot.
    /// </summary>
    private void OnImagePicked(string filepath)
    {
        try
        {
            // The path is stored before loading, and dropped again when the file cannot be read,
            // so submit does not try to upload it.
            nombreFoto = filepath;
            if (filepath.Contains("http://") || filepath.Contains("https://"))
            {
                StartCoroutine(LoadFromWWW(filepath));
            }
            else
            {
                float PixelsPerUnit = 100.0f;
                Texture2D tex = new Texture2D(200, 200);
                tex.LoadImage(File.ReadAllBytes(filepath));

                Sprite newSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0f, 0f), PixelsPerUnit);
                Comentario.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetChild(0).gameObject.GetComponent<Image>().sprite = newSprite;
                Comentario.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetChild(0).gameObject.GetComponent<Image>().preserveAspect = true;
                Comentario.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(true);
                Image foto = Comentario.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetChild(0).gameObject.GetComponent<Image>();
                Color c = foto.color;
                c.a = 255;
                foto.color = c;
            }
        }
        catch (Exception) { nombreFoto = string.Empty; }
    }
    
    /// <summary>
    /// Returns null when the file is missing or LoadImage cannot decode it. On success the 2x2
    /// texture takes the image's size.
    /// </summary>
    public Texture2D LoadTexture(string FilePath)
    {
        Texture2D Tex2D;
        if (System.IO.File.Exists(FilePath))
        {
            byte[] FileData = System.IO.File.ReadAllBytes(FilePath);
            Tex2D = new Texture2D(2, 2);
            if (Tex2D.LoadImage(FileData))
                return Tex2D;
        }
        return null;
    }

    /// <summary>
    /// Wraps LoadTexture's result in a sprite covering the whole texture, with its pivot at the
    /// bottom-left corner.
    /// </summary>
    public Sprite CargarNuevoSprite(string FilePath, float PixelsPerUnit = 100.0f)
    {
        Sprite NewSprite = new Sprite();
        Texture2D SpriteTexture = LoadTexture(FilePath);
        NewSprite = Sprite.Create(SpriteTexture, new Rect(0, 0, SpriteTexture.width, SpriteTexture.height), new Vector2(0, 0), PixelsPerUnit);
        return NewSprite;
    }

    /// <summary>
    /// Handles every composer button. The selected object's name up to the first '-' picks the
    /// case, and the rest carries data. For example, "bAceptar-true" gives datu[1] = "true", so
    /// comentarioNuevo(true) posts to the BC wall. Names not listed do nothing.
    /// </summary>
    public void OnClick()
    {
        string nombre = EventSystem.current.currentSelectedGameObject.name;
        string[] datu = nombre.Split('-');

        switch (datu[0])
        {
            case "bAceptar":
                principal.PanelCargandoTrue();
                StartCoroutine(comentarioNuevo(bool.Parse(datu[1])));
                break;
            case "bCancelar":
                StartCoroutine(ResetComentario());
                PanelComentarioNuevo.SetActive(false);
                break;
            case "bCancelarRespuesta":
                ResetRespuesta();
                PanelRespuestaNueva.SetActive(false);
                break;
            // The link and photo buttons toggle by renaming. Opening one bar closes the other,
            // resets its button name, moves the text area's top to -200, and renames the pressed
            // button to ...Sakatuta. The next press on it then closes the bar and moves the top
            // back to -100.
            case "bLink":
                TitleBarFoto.SetActive(false);
                TitleBar.transform.GetChild(1).name = "bFoto";
                TitleBarLink.SetActive(true);
                Comentario.GetComponent<RectTransform>().offsetMax = new Vector2(Comentario.GetComponent<RectTransform>().offsetMax.x, -200f);
                TitleBar.transform.GetChild(0).name = "bLinkSakatuta";
                break;
            case "bFoto":
                TitleBarLink.SetActive(false);
                TitleBar.transform.GetChild(0).name = "bLink";
                TitleBarFoto.SetActive(true);
                Comentario.GetComponent<RectTransform>().offsetMax = new Vector2(Comentario.GetComponent<RectTransform>().offsetMax.x, -200f);
                TitleBar.transform.GetChild(1).name = "bFotoSakatuta";
                break;
            case "bLinkSakatuta":
                TitleBarLink.SetActive(false);
                Comentario.GetComponent<RectTransform>().offsetMax = new Vector2(Comentario.GetComponent<RectTransform>().offsetMax.x, -100f);
                TitleBar.transform.GetChild(0).name = "bLink";
                break;
            case "bFotoSakatuta":
                TitleBarFoto.SetActive(false);
                Comentario.GetComponent<RectTransform>().offsetMax = new Vector2(Comentario.GetComponent<RectTransform>().offsetMax.x, -100f);
                TitleBar.transform.GetChild(1).name = "bFoto";
                break;
            // The link is taken only if it is longer than one character and equal to neither
            // literal below; otherwise it stays empty and its display is hidden. Substring(0,
            // Length) copies the whole text.
            case "bAceptarLink":
                link = string.Empty;               
                var linkS = TitleBarLink.transform.GetChild(0).GetComponent<InputField>().text;

                if (linkS.Length > 1 && linkS != "?" && linkS != "​")
                {
                    link = linkS.Substring(0, linkS.Length);
                    // A bottom offset of 150 leaves room for the link display; it is 100 when
                    // there is none.
                    Comentario.GetComponent<RectTransform>().offsetMin = new Vector2(Comentario.GetComponent<RectTransform>().offsetMin.x, 150f);
                    Link.SetActive(true);
                    Link.transform.GetChild(0).GetComponent<TextMeshProUGUI>().SetText(link);
                }
                else
                {
                    Comentario.GetComponent<RectTransform>().offsetMin = new Vector2(Comentario.GetComponent<RectTransform>().offsetMin.x, 100f);
                    Link.SetActive(false);
                }
                break;
            case "bIrekiLink":
                if (link.Contains("http"))
                {
                    Application.OpenURL(link);
                }
                else
                {
                    Application.OpenURL("http://" + link);
                }
                break;
            // Gallery and camera both end in OnImagePicked with the chosen file.
            case "bIgo":
                CornFlex.MobileKit.OpenImagePicker(CornFlex.MobileKitAction.Gallery, CornFlex.MobileKitImageFormat.Full, OnImagePicked);
                break;
            case "bAtera":
                CornFlex.MobileKit.OpenImagePicker(CornFlex.MobileKitAction.Camera, CornFlex.MobileKitImageFormat.Full, OnImagePicked);
                break;
        }
    }

    /// <summary>
    /// Empties the answer input found by its child path under PanelRespuestaNueva; OnClick calls it
    /// for bCancelarRespuesta.
    /// </summary>
    public void ResetRespuesta()
    {
        PanelRespuestaNueva.transform.GetChild(0).GetChild(1).GetChild(0).GetChild(0).GetChild(0).GetChild(1).GetComponent<InputField>().text = string.Empty;
    }
}
