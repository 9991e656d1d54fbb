/*
 * Runs a chat screen in Unity UI. It loads the user's conversation list and one conversation's
 * messages from endpoints under user.mainPath, draws them from prefabs, and sends text, link,
 * photo and video messages. Timers set up in Start poll the server: deia runs ultimoCambio and
 * ultimoCambioBloqueo to refresh the unread badge, append new messages and track block state, and
 * deia2 runs get_chats_sin_leer once a conversation has been opened. Buttons built here all call
 * OnClick, which splits the clicked object's name at '-' into an action and its arguments, so
 * names such as bAmigo-<codAmigo>-<row> and Conversacion-<codConversacion>-<codAmigo> carry state
 * between methods. List and message replies go through the same string clean-up before JsonUtility
 * parses them into the nested serializable classes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using CornFlex;
using DorleRen.FileBrowser;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace UTNotifications
{
    /// <summary>
    /// List rows reach OnClick through
    /// GameObject.Find("CargaDatosPrincipal").GetComponent&lt;Chats&gt;(), so this component is
    /// expected on that object. Every coroutine here runs on the main thread, and the shared fields
    /// below are read and cleared by whichever coroutine gets to them first.
    /// </summary>
    public class Chats : MonoBehaviour {

        /// <summary>
        /// Found in Start on User_Control. Its mainPath, mainPathImagenes, codigo, roleCod and
        /// idioma feed every request and check below, and codigo is also parsed as an int when
        /// messages are split into the user's and the friend's.
        /// </summary>
        private UserData user;

        //Variables del principal (necesitamos su script)
        private Principal principal;
        /// <summary>
        /// Taken from the same object as principal. Only its buttonMiPerfil and its probaChat
        /// coroutine are used here.
        /// </summary>
        private HomeUsuario homeUsuario;

        //Paneles de Interfaz
        public GameObject PanelChat;
        public GameObject PanelListaChat;
        public GameObject PanelConversacion;
        public GameObject PanelGeneral;

        //Containers
        public GameObject ContainerLista;
        public GameObject ContainerMensajes;

        //Prefabs
        public GameObject PrefabChat;
        public GameObject PrefabChatUsuario;
        public GameObject PrefabChatUsuarioLink;
        public GameObject PrefabChatUsuarioFoto;
        public GameObject PrefabChatUsuarioVideo;
        public GameObject PrefabChatAmigo;
        public GameObject PrefabChatAmigoLink;
        public GameObject PrefabChatAmigoFoto;
        public GameObject PrefabChatAmigoVideo;
        public int amaituta = 0;

        //Listas de datos
        private DataChat listChatData = null;
        /// <summary>
        /// Holds the result of the latest ultimoCambio poll. Its first entry gives the two time
        /// stamps and all entries feed the unread badge.
        /// </summary>
        private DataChat ultimoMensaje = null;
        /// <summary>
        /// Holds the whole conversation last fetched by loadChatAmigo. Each page of 30 shown
        /// messages is a slice of its d.
        /// </summary>
        public DataMensaje listMensajesData = null;
        /// <summary>
        /// Holds the messages fetched by loadLagunaMezuak after the last known message time. It is
        /// replaced on every poll of an open conversation.
        /// </summary>
        private DataMensaje listMensajesDataUltimos = null;
        /// <summary>
        /// Holds the items from mensajes_sin_leer. Each item may become one local notification in
        /// get_chats_sin_leer.
        /// </summary>
        private DataChatNotificacion listChatsNotificaciones = null;

        //Variables auxiliares
        public string irudiBerria = string.Empty;
        /// <summary>
        /// This is the pending video name, taken from igoBideoa's upload reply. While it is not
        /// empty, further igoBideoa coroutines wait at their start, and sendMensaje clears it once
        /// it has copied it.
        /// </summary>
        public string bideoBerria = string.Empty;
        public int index = -1;//Indice del chat seleccionado
        
        //Otras variables
        public InputField mezuBerria;
        public InputField linkBerria;
        /// <summary>
        /// Both are set by ultimoCambio from the first list entry: azkenMezua2 from ultimoMensaje,
        /// which is the cutoff passed to loadLagunaMezuak, and azkenMezua1 from oraingoordua.
        /// </summary>
        public DateTime azkenMezua1;
        public DateTime azkenMezua2;
        private bool lehenengoAldia = true;
        private int z;

        //Archivos
        private string nombreFoto = null;
        private string nombreVideo = null;
        /// <summary>
        /// Sprite of the last picked image, placed in the bubble that OnImagePicked adds.
        /// </summary>
        private Sprite sprFoto;

        //Archivos
        private String defaultPath = "/storage/emulated/0/DCIM/Camera/";
        /// <summary>
        /// File filters handed to the file browser when bBideo is pressed.
        /// </summary>
        private String[] extensions = new String[] { ".mp4", ".3gp" };

        /// <summary>
        /// Created once in Start from prefabBrowser and reused for every video pick.
        /// </summary>
        SkywardFileBrowser fileBrowser;
        public GameObject prefabBrowser;

        /// <summary>
        /// The block popup works together with Toggles and Denuncia, whose state blokeatuLaguna
        /// reads and resetBloqueo restores. The unblock popup only needs a confirm or a cancel.
        /// </summary>
        public GameObject PopUpBloquear;
        public GameObject PopUpDesBloquear;
        public GameObject Toggles;
        public InputField Denuncia;
        /// <summary>
        /// Shown when either direction of Comprobar_Usuario reports True for the open conversation,
        /// and hidden again only when both directions come back clear.
        /// </summary>
        public GameObject PanelBloqueado;

        /// <summary>
        /// Full-size view for a tapped photo. While it is active, Update applies pinch zoom to
        /// camera.
        /// </summary>
        public GameObject PanelVerFoto;

        public Camera camera;

        /// <summary>
        /// The chat list viewport. Its top offset is -200 while the search bar is open (bBilatu)
        /// and -100 otherwise, and its first child holds the Scrollbar that KargatuGehiago watches.
        /// </summary>
        public RectTransform listScroll;

        /// <summary>
        /// Search text. While it is not empty, ultimoCambio skips its list reload so the filtered
        /// rows stay, and any loadListaChat clears it.
        /// </summary>
        public InputField inputBilaketa;
        public GameObject PanelBusqueda;

        public float perspectiveZoomSpeed = 0.5f;        // The rate of change of the field of view in perspective mode.
        public float orthoZoomSpeed = 0.5f;        // The rate of change of the orthographic size in orthographic mode.

        //Lista para no sobrecargar de de imagenes
        private List<Sprite> perfilIrudiLista = new List<Sprite>();

        /// <summary>
        /// Last "more messages" row, placed at the top of the message container. OnClick's
        /// bSiguienteMensajes case removes the container's first child, which is this row.
        /// </summary>
        GameObject instSiguiente;
        public GameObject PrefabSiguiente;

        /// <summary>
        /// Counts the 10-row list pages built so far. KargatuGehiago asks for the next page only
        /// when the list holds exactly 10 * skrolZenb rows, and a page-0 load sets it back to 1.
        /// </summary>
        public int skrolZenb = 1;
        /// <summary>
        /// The codConversacion of the last opened conversation, 0 until one is opened. It gates
        /// deia2's notification polling, decides the push setting on resume, and is the
        /// conversation get_chats_sin_leer skips.
        /// </summary>
        public int cod;
        /// <summary>
        /// GameObject.Find returns null when no object has the name, so User_Control and
        /// CargaDatosPrincipal must exist before Start runs or the GetComponent calls throw.
        /// </summary>
        void Start ()
        {
            user = GameObject.Find("User_Control").GetComponent<UserData>();
            principal = GameObject.Find("CargaDatosPrincipal").GetComponent<Principal>();
            homeUsuario = GameObject.Find("CargaDatosPrincipal").GetComponent<HomeUsuario>();

            //Invocamos actualizacion del ultimo mensaje
            InvokeRepeating("deia", 2.0f, 5.0f);
            // InvokeRepeating calls by method name, so renaming deia or deia2 stops the polling
            // without a compile error. deia first runs after 2 s and then every 5 s; deia2 first
            // runs after 3 s and then every 2 s.
            InvokeRepeating("deia2", 3.0f, 2.0f);

            // The browser is instantiated once from the prefab. These settings then hold for every
            // later OpenFile call.
            fileBrowser = Instantiate(prefabBrowser).GetComponent<SkywardFileBrowser>();
            fileBrowser.Settings.RequireFileExtensionInSaveMode = true;
            fileBrowser.Settings.ShowHiddenFiles = true;
            fileBrowser.Settings.SettingsSaveFileName = "SfbAndroidExampleSettings";
        }

        void Update()
        {
            // Pinch zoom acts only while the photo viewer is open. When the fingers move apart,
            // deltaMagnitudeDiff is negative and the view zooms in. Example: a distance of 300
            // last frame and 280 now gives 20; times 0.5 this adds 10 to orthographicSize, which
            // zooms out.
            if (PanelVerFoto.activeSelf)
            {
                // If there are two touches on the device...
                if (Input.touchCount == 2)
                {
                    // Store both touches.
                    Touch touchZero = Input.GetTouch(0);
                    Touch touchOne = Input.GetTouch(1);

                    // Find the position in the previous frame of each touch.
                    Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
                    Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

                    // Find the magnitude of the vector (the distance) between the touches in each frame.
                    float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
                    float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

                    // Find the difference in the distances between each frame.
                    float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;

                    // If the camera is orthographic...
                    if (camera.orthographic)
                    {
                        // ... change the orthographic size based on the change in distance between the touches.
                        camera.orthographicSize += deltaMagnitudeDiff * orthoZoomSpeed;

                        // Make sure the orthographic size never drops below zero.
                        camera.orthographicSize = Mathf.Max(camera.orthographicSize, 0.1f);
                    }
                    else
                    {
                        // Otherwise change the field of view based on the change in distance between the touches.
                        camera.fieldOfView += deltaMagnitudeDiff * perspectiveZoomSpeed;

                        // Clamp the field of view to make sure it's between 0 and 180.
                        camera.fieldOfView = Mathf.Clamp(camera.fieldOfView, 0.1f, 179.9f);
                    }
                }
            }
        }




        /// <summary>
        /// Loads more of the chat list as the user scrolls. It fires when the scrollbar value is 0
        /// and the container holds exactly 10 * skrolZenb rows, which means every page so far was
        /// full. Example: skrolZenb 1 with 10 rows loads page 1 (rows 10-19) and sets skrolZenb to
        /// 2. A list of 7 rows never matches, so no further page is asked for.
        /// </summary>
        IEnumerator KargatuGehiago()
        {
            if ( listScroll.transform.GetChild(0).GetComponent<Scrollbar>().value == 0 &&  ContainerLista.transform.childCount == 10 * skrolZenb)
            {
                StartCoroutine(loadListaChat(skrolZenb));
                // The increment happens at once, before the page arrives. While the request runs,
                // the row count stays below 10 * skrolZenb, so LateUpdate's calls on each frame do
                // not start the same page again.
                skrolZenb++;
            }

            yield return false;
        }

        /// <summary>
        /// Runs every frame. Page 4 of the ScrollSnapRect under PanelGeneral is the one on which,
        /// with no conversation open, KargatuGehiago is started each frame; its own checks decide
        /// whether a page actually loads.
        /// </summary>
        void LateUpdate ()
        {
            if(PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>()._currentPage == 4 && !PanelConversacion.activeSelf)
            {
                StartCoroutine(KargatuGehiago());

            }
            if (PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>()._currentPage != 3) lehenengoAldia = true;
            if (PanelChat.activeSelf)
            {
                if(!PanelConversacion.activeSelf && PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>()._currentPage == 3 && lehenengoAldia)
                {
                    lehenengoAldia = false;
                }

                // Setting the flag to true and back leaves it false. Each change of a LayoutGroup
                // property marks its layout for rebuild, so the message list is laid out again
                // every frame while the chat panel is active.
                ContainerMensajes.GetComponent<VerticalLayoutGroup>().childForceExpandHeight = true;
                ContainerMensajes.GetComponent<VerticalLayoutGroup>().childForceExpandHeight = false;
                // A short message list is pinned by its top edge and a tall one by its bottom
                // edge. Example: a container 500 units high gets pivot y 1, so the list grows
                // downward from the top; one 1200 high gets pivot y 0, so the newest items added
                // at the end stay in view at the bottom.
                if (ContainerMensajes.GetComponent<RectTransform>().rect.height < 982)
                {
                    ContainerMensajes.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1);
                }
                else
                {
                    ContainerMensajes.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0);
                }
            }
        }


        /// <summary>
        /// Uploads one chosen video and then sends it as a message. The file is read whole into
        /// memory and posted raw as text/plain to SubirVideoChat with a blocking HttpWebRequest, so
        /// the frame waits for the upload. The cleaned reply gives the server's video name in
        /// bideoBerria, and bidali then sends it. When several files are chosen, each later
        /// coroutine waits until sendMensaje has taken the previous name.
        /// </summary>
        IEnumerator igoBideoa(string path)
        {
            // Another chosen video still pending in bideoBerria goes first, so none overwrites it.
            while (bideoBerria != string.Empty)
                yield return null;

            byte[] bytearray = null;
            Stream stream =
                new FileStream(path, FileMode.Open, FileAccess.Read);
            stream.Seek(0, SeekOrigin.Begin);
            //create a byte array of file stream
            bytearray = new byte[stream.Length];

            int count = 0;
            //read file in bytes
            while (count < stream.Length)
            {
                bytearray[count++] = Convert.ToByte(stream.ReadByte());
            }

            // The request URL is user.mainPath plus the endpoint name, with no query string; the
            // file bytes are the whole body.
            var baseAddress = user.mainPath + "SubirVideoChat";
            var http = (HttpWebRequest)WebRequest.Create(baseAddress);
            http.Method = "POST";
            http.ContentType = "text/plain";

            var result = http.GetRequestStream();
            result.Write(bytearray, 0, bytearray.Length);
            result.Close();
            string temp = string.Empty;
            try
            {
                using (var response = http.GetResponse() as HttpWebResponse)
                {
                    StreamReader reader2 = new StreamReader(response.GetResponseStream());
                    temp = reader2.ReadToEnd();
                    temp = temp.Replace(@"\", string.Empty);
                    temp = temp.Replace("]\"", "]");
                    temp = temp.Replace("\"[", "[");
                    temp = principal.DecodeEncodedNonAsciiCharacters(temp);
                    temp = principal.StripHTML(temp);
                    temp = temp.Replace("u003cpu003e", string.Empty);
                    temp = temp.Replace("u003c/pu003e", string.Empty);


                    // The name runs from index 6 up to and including ".mp4". Example: with ".mp4"
                    // starting at index 20, the length is 24 - 6 = 18 and characters 6 to 23 are
                    // kept. If ".mp4" is absent, the length is negative and Substring throws; only
                    // WebException is caught, so the coroutine ends there without sending.
                    bideoBerria = temp.Substring(6, ((temp.IndexOf(".mp4") + 4) - 6));

                }
            }
            catch (WebException ex)
            {
                // On a WebException the error body, when there is one, is read and dropped.
                // bideoBerria stays empty, so the bidali below finds no video pending and sends
                // only whatever else is pending.
                WebResponse errorResponse = ex.Response;
                // A timeout or a lost connection carries no response.
                if (errorResponse != null)
                {
                    using (Stream responseStream = errorResponse.GetResponseStream())
                    {
                        StreamReader reader = new StreamReader(responseStream);
                        string errorText = reader.ReadToEnd();
                    }
                }
            }
            // Yielding the Coroutine returned by bidali makes this coroutine wait until that send
            // has finished.
            yield return bidali();
            yield return null;
        }


        /// <summary>
        /// Each chosen file gets its own upload and send coroutine; each waits until the video
        /// before it has been taken by its send.
        /// </summary>
        void Output(string[] output)
        {
            for (int i = 0; i < output.Length; ++i)
            {
                StartCoroutine(igoBideoa(output[i]));
            }
        }

        /// <summary>
        /// Passed to the browser as its close callback. Closing the browser runs no code here.
        /// </summary>
        void ClosedWindow()
        {

        }



        /// <summary>
        /// Opens the shared browser at path with the given filters. outputCallback receives the
        /// chosen paths.
        /// </summary>
        void OpenFileBrowser(SfbMode mode, string path, Action<string[]> outputCallback, Action callbackCloseWindow, string[] extensions = null)
        {
            fileBrowser.OpenFile(path, outputCallback, callbackCloseWindow, extensions);

        }


        /// <summary>
        /// Timer body set up in Start. Users whose roleCod is "3" get no polling. Each run starts
        /// both checks without waiting for them. ultimoCambio cancels this timer while it appends
        /// messages and then restarts it.
        /// </summary>
        private void deia()
        {
            z++;

            if (user.roleCod != "3")
            {
                Debug.Log("PRIVOLOR: DEIA EGIN DU" + System.DateTime.Now);
                StartCoroutine(ultimoCambio());
                StartCoroutine(ultimoCambioBloqueo()); //Comprobamos bloqueados
            }
        }

        /// <summary>
        /// Notification polling starts only after a conversation has been opened, because cod stays
        /// 0 until loadChatAmigo sets it.
        /// </summary>
        private void deia2()
        {
            z++;

            if (user.roleCod != "3" && cod > 0)
            {
                StartCoroutine(get_chats_sin_leer());
            }
        }

        /// <summary>
        /// Re-checks the block state of the open conversation on every deia tick. Both directions
        /// are asked, user to friend and friend to user. The friend's code is the third part of the
        /// panel name (Conversacion-&lt;conv&gt;-&lt;friend&gt;), and a third part of "null" skips
        /// the check.
        /// </summary>
        IEnumerator ultimoCambioBloqueo()
        {
            //Comprobando si el amigo seleccionado me tiene bloqueado o yo le he bloqueado a el
            if (PanelConversacion.activeSelf && PanelConversacion.name.Split('-')[2] != "null")
            {
                UnityWebRequest wamigoBloqueado = UnityWebRequest.Get(user.mainPath + "Comprobar_Usuario?codUsuario=" + user.codigo + "&codAmigo=" + PanelConversacion.name.Split('-')[2]);
                yield return wamigoBloqueado.SendWebRequest();
                string tempBl = wamigoBloqueado.downloadHandler.text;

                wamigoBloqueado = UnityWebRequest.Get(user.mainPath + "Comprobar_Usuario?codUsuario=" + PanelConversacion.name.Split('-')[2] + "&codAmigo=" + user.codigo);
                yield return wamigoBloqueado.SendWebRequest();
                string tempBl2 = wamigoBloqueado.downloadHandler.text;

                // Replies are matched by substring. When the user has blocked the friend ("True"
                // in the first reply), the header button turns pink and is named bDesbloquear, so
                // a tap opens the unblock popup. When only the friend has blocked the user, the
                // button is hidden.
                if (tempBl.Contains("True") || tempBl2.Contains("True"))
                {
                    PanelBloqueado.SetActive(true);

                    if (tempBl.Contains("True"))
                    {
                        PanelConversacion.transform.GetChild(0).GetChild(2).gameObject.SetActive(true);
                        PanelConversacion.transform.GetChild(0).GetChild(2).GetComponent<Image>().color = new Color32(242, 152, 153, 255);
                        PanelConversacion.transform.GetChild(0).GetChild(2).name = "bDesbloquear-" + PanelConversacion.name.Split('-')[2];
                    }
                    else
                    {
                        PanelConversacion.transform.GetChild(0).GetChild(2).gameObject.SetActive(false);
                    }
                }
                else
                {
                    // Only when both replies contain "False" is the blocked panel hidden and the
                    // button made white. Any other reply, such as an empty body from a failed
                    // request, leaves the panel as it was.
                    if (tempBl.Contains("False") && tempBl2.Contains("False"))
                    {
                        PanelBloqueado.SetActive(false);
                        PanelConversacion.transform.GetChild(0).GetChild(2).gameObject.SetActive(true);
                        PanelConversacion.transform.GetChild(0).GetChild(2).GetComponent<Image>().color = new Color32(255, 255, 255, 255);
                    }
                }
            }
        }

        /// <summary>
        /// Polls ultimo_mensaje and refreshes the unread badge. While a conversation is open, it
        /// also appends newer messages and reloads the list. The reply is parsed as a DataChat
        /// whose first entry carries the time stamps.
        /// </summary>
        private IEnumerator ultimoCambio()
        {
            // The trailing string.Empty only converts to string. The query carries just the user
            // code.
            UnityWebRequest wUltimoCambio = UnityWebRequest.Get(user.mainPath + "ultimo_mensaje?codUsuario=" + user.codigo + string.Empty);
            yield return wUltimoCambio.SendWebRequest();
            string temp = wUltimoCambio.downloadHandler.text;
           
            temp = principal.DecodeEncodedNonAsciiCharacters(temp);
            temp = principal.StripHTML(temp);

            // The order matters. "\r\n" and the escaped "\n" become markers before backslashes are
            // stripped. Otherwise "\n" would collapse to a bare "n" and the line break would be
            // lost.
            // An escaped "\r\n", its backslashes doubled in a list sent as text, becomes one marker.
            temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
            temp = temp.Replace("\r\n", "saltoLinea").Replace("\\n", "saltoLinea");
            temp = temp.Replace("\r", string.Empty);
            temp = temp.Replace("\t", "tabulaZioa");
            temp = temp.Replace(@"\", string.Empty);
            temp = temp.Replace("]\"", "]");
            temp = temp.Replace("\"[", "[");
            // Yielding the parsed object makes the coroutine wait one frame. The assignment is
            // what the code below uses.
            yield return ultimoMensaje = JsonUtility.FromJson<DataChat>(temp);
           

            if (ultimoMensaje != null)
            {
                // An empty ultimoMensaje string leaves azkenMezua2 at its previous value, so the
                // next append asks from the same time again.
                if (ultimoMensaje.d.Count > 0 && ultimoMensaje.d[0].ultimoMensaje != string.Empty)
                {
                    azkenMezua2 = principal.DateTimeParse(ultimoMensaje.d[0].ultimoMensaje);
                }
                if (ultimoMensaje.d.Count > 0)
                {
                    azkenMezua1 = principal.DateTimeParse(ultimoMensaje.d[0].oraingoordua);
                }

                // The badge count is znbatIrakurriGabe summed over the entries whose leido is
                // false. Example: unread entries with 40, 50 and 20 give 110, which the badge
                // shows as "99". A total of 0 hides the badge.
                int zenbatIrakurriGabe = 0;

                Manager m = Manager.Instance;

                for (int i = 0; i < ultimoMensaje.d.Count; i++)
                {
                    if (!ultimoMensaje.d[i].leido)
                    {
                        zenbatIrakurriGabe += ultimoMensaje.d[i].znbatIrakurriGabe;
                        
                    }
                }

               

                if (zenbatIrakurriGabe == 0)
                {
                    PanelGeneral.transform.GetChild(1).GetChild(4).GetChild(2).gameObject.SetActive(false);
                }
                else
                {
                    PanelGeneral.transform.GetChild(1).GetChild(4).GetChild(2).gameObject.SetActive(true);
                    if (zenbatIrakurriGabe > 99)
                    {
                        PanelGeneral.transform.GetChild(1).GetChild(4).GetChild(2).GetChild(0).GetComponent<Text>().text = "99";
                    }
                    else
                    {
                        PanelGeneral.transform.GetChild(1).GetChild(4).GetChild(2).GetChild(0).GetComponent<Text>().text = zenbatIrakurriGabe + string.Empty;
                    }
                    PanelGeneral.transform.GetChild(1).GetChild(4).GetChild(2).GetChild(0).GetChild(0).gameObject.SetActive(false);
                }


                // index is -1 until a chat has been opened in loadChatAmigo, and again once it is
                // closed (bAtras). Meanwhile nothing is appended.
                if (index != -1)
                {
                    // deia is stopped while the append and the reload run, so no further tick
                    // starts another ultimoCambio in the meantime. InvokeRepeating then resumes it
                    // after 5 s.
                    CancelInvoke("deia");
                    yield return StartCoroutine(loadLagunaMezuak(azkenMezua2)); //Azken mezua gehitu
                    // The list is not reloaded while a search is shown, so its results stay.
                    if (inputBilaketa.text == string.Empty)
                        yield return StartCoroutine(loadListaChat(0)); //Lista eguneratu      
                    InvokeRepeating("deia", 5.0f, 5.0f);
                }
            }
        }

        /// <summary>
        /// Posts one local notification for each reported item that is not in the open
        /// conversation, and only when user.idioma is "1". Each notified item is then reported to
        /// setNotificado by its codigo, one request at a time. Items skipped by the condition are
        /// not reported.
        /// </summary>
        IEnumerator get_chats_sin_leer()
        {
            UnityWebRequest wUltimoCambio = UnityWebRequest.Get(user.mainPath + "mensajes_sin_leer?codUsuario=" + user.codigo + string.Empty);
            yield return wUltimoCambio.SendWebRequest();
            string temp = wUltimoCambio.downloadHandler.text;

            temp = principal.DecodeEncodedNonAsciiCharacters(temp);
            temp = principal.StripHTML(temp);

            temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
            temp = temp.Replace("\r\n", "saltoLinea").Replace("\\n", "saltoLinea");
            temp = temp.Replace("\r", string.Empty);
            temp = temp.Replace("\t", "tabulaZioa");
            temp = temp.Replace(@"\", string.Empty);
            temp = temp.Replace("]\"", "]");
            temp = temp.Replace("\"[", "[");
            yield return listChatsNotificaciones = JsonUtility.FromJson<DataChatNotificacion>(temp);


            if (listChatsNotificaciones != null)
            {

                Manager m = Manager.Instance;


                if (listChatsNotificaciones.d.Count > 0)
                {
                    for(int i = 0; i < listChatsNotificaciones.d.Count; i++)
                    {
                        // The loop index i is passed as the notification id, so ids start again at
                        // 0 on every poll.
                        if (listChatsNotificaciones.d[i].codConversacion != cod && user.idioma == "1")
                        {
                            m.PostLocalNotification(listChatsNotificaciones.d[i].usuario, listChatsNotificaciones.d[i].mensaje, i, null, "privolor", 0, null);
                            
                            UnityWebRequest wsetNotificado = UnityWebRequest.Get(user.mainPath + "setNotificado?cod=" + listChatsNotificaciones.d[i].codigo);
                            yield return wsetNotificado.SendWebRequest();
                    
                        }
                    
                    }
                  
                }
            }
        }

        /// <summary>
        /// Appends the open conversation's messages that arrived after azkenMezua. The second part
        /// of PanelConversacion.name is the conversation code used in all three requests.
        /// </summary>
        IEnumerator loadLagunaMezuak(DateTime azkenMezua)
        {
            // The conversation is marked seen only while its panel is open and the snap view is on
            // page 4.
            if (PanelConversacion.activeSelf && PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>()._currentPage == 4)
            {

                UnityWebRequest wsetVisto = UnityWebRequest.Get(user.mainPath + "Set_visto?codConversacion=" + PanelConversacion.name.Split('-')[1] + "&codUsuario=" + user.codigo);
                yield return wsetVisto.SendWebRequest();
            }

            // Builds the data parameter as year-MM-ddTHH:mm:ss, with each field below 10 given a
            // leading zero. Example: month 3, day 7 and 9:05:04 give "-03-07T09:05:04" after the
            // year, which is written as it is.
            string hila = string.Empty;
            if (azkenMezua.Month< 10)
            {
                hila = "0" + azkenMezua.Month;

            }
            else
            {
                hila = azkenMezua.Month + string.Empty;
            }

            string egun = string.Empty;
            if (azkenMezua.Day < 10)
            {
                egun = "0" + azkenMezua.Day;
            }
            else
            {
                egun = azkenMezua.Day + string.Empty;
            }

            string ordu = string.Empty;
            if (azkenMezua.Hour < 10)
            {
                ordu = "0" + azkenMezua.Hour;
            }
            else
            {
                ordu = azkenMezua.Hour + string.Empty;
            }

            string minu = string.Empty;
            if (azkenMezua.Minute < 10)
            {
                minu = "0" + azkenMezua.Minute;
            }
            else
            {
                minu = azkenMezua.Minute + string.Empty;
            }

            string segu = string.Empty;
            if (azkenMezua.Second < 10)
            {
                segu = "0" + azkenMezua.Second;
            }
            else
            {
                segu = azkenMezua.Second + string.Empty;
            }
            string data = azkenMezua.Year + "-" +hila+ "-" +egun + "T" + ordu + ":" + minu + ":" + segu;

            // The time string goes into the query without URL escaping; its characters are digits,
            // '-', 'T' and ':'.
            UnityWebRequest wloadUltimosMensajes = UnityWebRequest.Get(user.mainPath + "mensajes_no_leidos?codConversacion=" + PanelConversacion.name.Split('-')[1] + "&data=" + data + "&codUsuario=" + user.codigo);
            yield return wloadUltimosMensajes.SendWebRequest();
            string temp = wloadUltimosMensajes.downloadHandler.text;

            temp = principal.DecodeEncodedNonAsciiCharacters(temp);
            temp = principal.StripHTML(temp);

            temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
            temp = temp.Replace("\r\n", "saltoLinea").Replace("\\n", "saltoLinea");
            temp = temp.Replace("\r", string.Empty);
            temp = temp.Replace("\t", "tabulaZioa");
            temp = temp.Replace(@"\", string.Empty);
            temp = temp.Replace("]\"", "]");
            temp = temp.Replace("\"[", "[");
            yield return listMensajesDataUltimos = JsonUtility.FromJson<DataMensaje>(temp);

            // A null parse skips both the drawing and the read update below.
            if (listMensajesDataUltimos != null)
            {
                for (int i = 0; i < listMensajesDataUltimos.d.Count; i++)
                {
                    GameObject instMensaje;
                    // Message type precedence: a link wins over an image, an image over a video,
                    // and a video over plain text. Messages appended here are always drawn as the friend's.
                    if (listMensajesDataUltimos.d[i].link != string.Empty)
                    {
                        instMensaje = Instantiate(PrefabChatAmigoLink, transform.position, Quaternion.identity);
                        instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = listMensajesDataUltimos.d[i].link.Replace("ComIlla", "\"");
                        instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).name = "bIrekiLink-" + listMensajesDataUltimos.d[i].link.Replace("ComIlla", "\"") ;
                        instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { OnClick(); });
                    }
                    else
                        if (listMensajesDataUltimos.d[i].imagen != string.Empty)
                    {
                        instMensaje = Instantiate(PrefabChatAmigoFoto, transform.position, Quaternion.identity);

                        // Images are cached under persistentDataPath by name, and a copy found
                        // there is read instead of downloaded. RutaLocal returns null for a name
                        // that resolves outside that folder. File.Exists(null) is false, so such
                        // an image is downloaded every time and never saved.
                        if (File.Exists(RutaLocal(listMensajesDataUltimos.d[i].imagen.Replace("ComIlla", "\""))))
                        {
                            byte[] FileData = File.ReadAllBytes(RutaLocal(listMensajesDataUltimos.d[i].imagen.Replace("ComIlla", "\"")));
                            Texture2D Tex2D = new Texture2D(8, 8);
                            Tex2D.LoadImage(FileData);
                            Sprite spr2 = Sprite.Create(Tex2D, new Rect(0, 0, Tex2D.width, Tex2D.height), new Vector2(0, 0), 100);
                            instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().sprite = spr2; instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().preserveAspect = true;
                            instMensaje.transform.name = "bFotoLaguna";
                            instMensaje.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { OnClick(); });
                        }
                        else
                        {

                            
                            string argazki = user.mainPathImagenes + "idcontent/chat/" + listMensajesDataUltimos.d[i].imagen.Replace("ComIlla", "\"");
                            WWW www = new WWW(argazki);
                            yield return www;
                            // On a download error, the photo bubble keeps the prefab's picture,
                            // gets no click handler, and is still added below.
                            if (www.error == null)
                            {
                                Texture2D texture;
                                // RGB24 is tried first, and ARGB32 when that throws. The texture
                                // is then saved as PNG under the cached name, so later loads take
                                // the File.Exists branch.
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

                                byte[] FileData = texture.EncodeToPNG();
                                string bideLokala = RutaLocal(listMensajesDataUltimos.d[i].imagen.Replace("ComIlla", "\""));
                                if (bideLokala != null)
                                {
                                    File.WriteAllBytes(bideLokala, FileData);
                                }

                                Sprite spr = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), 100);
                                instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().sprite = spr; instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().preserveAspect = true;
                                instMensaje.transform.name = "bFotoLaguna";
                                instMensaje.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { OnClick(); });
                            }

                        }
                    }
                    else if (listMensajesDataUltimos.d[i].video != string.Empty)
                    {
                        instMensaje = Instantiate(PrefabChatAmigoVideo, transform.position, Quaternion.identity);
                        instMensaje.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { OnClick(); });
                        instMensaje.name = "irekiBideoa-" + listMensajesDataUltimos.d[i].video.Replace("ComIlla", "\"");
                    }
                    else
                    {
                        instMensaje = Instantiate(PrefabChatAmigo, transform.position, Quaternion.identity);
                        instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = listMensajesDataUltimos.d[i].mensaje.Replace("ComIlla", "'");
                    }
                    // SetParent adds the bubble as the container's last child, below the messages
                    // already shown.
                    instMensaje.transform.SetParent(ContainerMensajes.transform, false);
                }

                // The conversation is reported as read only after all new messages have been
                // drawn.
                UnityWebRequest wUpdateConv = UnityWebRequest.Get(user.mainPath + "update_conversacion_leido?codConversacion=" + PanelConversacion.name.Split('-')[1] + string.Empty);
                yield return wUpdateConv.SendWebRequest();
            }
        }

        /// <summary>
        /// Rebuilds the chat list (startIndex 0) or extends it (startIndex &gt; 0), 10 rows per
        /// page. Example with 25 chats: page 0 builds rows 0-9, page 1 rows 10-19 and page 2 rows
        /// 20-24. Each row waits for its avatar download before the next row is built, so the rows
        /// appear one by one.
        /// </summary>
        public IEnumerator loadListaChat(int startIndex)
        {
            // Holds one avatar sprite per row of the list, in build order. The conversation header
            // later reads it by row index, so only a page-0 load starts it again; paging restarts too.
            if (startIndex == 0)
            {
                perfilIrudiLista.Clear();
                skrolZenb = 1;
            }

            double batura = 0;

            PanelChat.transform.GetChild(0).GetChild(2).GetChild(1).gameObject.SetActive(true);
            PanelChat.transform.GetChild(0).GetChild(2).GetChild(2).gameObject.SetActive(false);

            // A list load closes the search: the text is cleared, the search panel is hidden and
            // the viewport top goes back to -100, as bBilatuItxi does.
            inputBilaketa.text = string.Empty;
            PanelBusqueda.SetActive(false);
    
            listScroll.offsetMax = new Vector2(listScroll.offsetMax.x, -100);

            UnityWebRequest wloadlistaChat = UnityWebRequest.Get(user.mainPath + "Get_Lista_chats?codUsuario=" + user.codigo + string.Empty);
            yield return wloadlistaChat.SendWebRequest();
            string temp = wloadlistaChat.downloadHandler.text;

            temp = principal.DecodeEncodedNonAsciiCharacters(temp);
            temp = principal.StripHTML(temp);

            temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
            temp = temp.Replace("\r\n", "saltoLinea").Replace("\\n", "saltoLinea");
            temp = temp.Replace("\r", string.Empty);
            temp = temp.Replace("\t", "tabulaZioa");
            temp = temp.Replace(@"\", string.Empty);
            temp = temp.Replace("]\"", "]");
            temp = temp.Replace("\"[", "[");
            // The whole list comes back on every call, and only this page's slice is drawn. A
            // reply that JsonUtility cannot parse throws here and ends the coroutine.
            listChatData = JsonUtility.FromJson<DataChat>(temp);

            bool igabe = false;

            if (listChatData != null)
            {
                // Destroy removes objects at the end of the frame, so the children stay indexable
                // while this loop walks childCount.
                if(startIndex == 0)
                    for (int i = 0; i < ContainerLista.transform.childCount; i++)
                    {
                        Destroy(ContainerLista.transform.GetChild(i).gameObject);
                    }

                // When there are more items than this page's end, exactly 10 rows are built;
                // otherwise the rest are built. Example: 20 items with startIndex 1 fail the test,
                // and the else loop still builds rows 10-19.
                if (listChatData.d.Count > startIndex * 10 + 10)
                {
                    for (int i = startIndex * 10; i < startIndex * 10 + 10; i++)
                    {
                        GameObject instChat = Instantiate(PrefabChat, transform.position, Quaternion.identity);
                        // The trailing i is the index into listChatData.d. OnClick parses it back
                        // and passes it to loadChatAmigo.
                        instChat.name = "bAmigo-" + listChatData.d[i].codAmigo + "-" + i;
                        // The listener goes through the Chats found on CargaDatosPrincipal, not
                        // through this reference.
                        instChat.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { GameObject.Find("CargaDatosPrincipal").GetComponent<Chats>().OnClick(); });

                        string argazki = string.Empty;
                        // The avatar is read from the cached copy, or downloaded, saved as PNG and
                        // used, or replaced by principal's default sprite. Every path adds exactly
                        // one sprite to perfilIrudiLista, so position k of the list stays the
                        // avatar of row k.
                        if (listChatData.d[i].avatar.Replace("ComIlla", "\"") != string.Empty)
                        {
                            argazki = user.mainPathImagenes + "idcontent/usuarios/" + listChatData.d[i].avatar.Replace("ComIlla", "\"");

                            if (File.Exists(RutaLocal(listChatData.d[i].avatar.Replace("ComIlla", "\""))))
                            {
                                byte[] FileData = File.ReadAllBytes(RutaLocal(listChatData.d[i].avatar.Replace("ComIlla", "\"")));
                                Texture2D Tex2D = new Texture2D(8, 8);
                                Tex2D.LoadImage(FileData);
                                Sprite spr2 = Sprite.Create(Tex2D, new Rect(0, 0, Tex2D.width, Tex2D.height), new Vector2(0, 0), 100);
                                instChat.transform.GetChild(0).GetComponent<Image>().sprite = spr2;
                                perfilIrudiLista.Add(spr2);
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

                                    byte[] FileData = texture.EncodeToPNG();
                                    string bideLokala = RutaLocal(listChatData.d[i].avatar.Replace("ComIlla", "\""));
                                    if (bideLokala != null)
                                    {
                                        File.WriteAllBytes(bideLokala, FileData);
                                    }

                                    Sprite spr = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), 100);
                                    instChat.transform.GetChild(0).GetComponent<Image>().sprite = spr;
                                    perfilIrudiLista.Add(spr);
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

                        // The unread marker (child 1 of the row's first child) shows when leido is
                        // false.
                        if (listChatData.d[i].leido)
                        {
                            instChat.transform.GetChild(0).GetChild(1).gameObject.SetActive(false);
                        }
                        else
                        {
                            instChat.transform.GetChild(0).GetChild(1).gameObject.SetActive(true);
                            igabe = true;
                        }

                        instChat.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = listChatData.d[i].nombre.Replace("ComIlla", "\"");
                        instChat.transform.SetParent(ContainerLista.transform, false);

                    }

                }
                else
                {
                    // Last or partial page. The row building matches the loop above, so both loops
                    // must be changed together.
                    for (int i = startIndex * 10; i < listChatData.d.Count; i++)
                    {
                        GameObject instChat = Instantiate(PrefabChat, transform.position, Quaternion.identity);
                        instChat.name = "bAmigo-" + listChatData.d[i].codAmigo + "-" + i;
                        instChat.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { GameObject.Find("CargaDatosPrincipal").GetComponent<Chats>().OnClick(); });

                        string argazki = string.Empty;
                        if (listChatData.d[i].avatar != string.Empty)
                        {
                            argazki = user.mainPathImagenes + "idcontent/usuarios/" + listChatData.d[i].avatar.Replace("ComIlla", "\"");
                            System.TimeSpan startarg = new System.TimeSpan(System.DateTime.Now.Ticks);

                            if (File.Exists(RutaLocal(listChatData.d[i].avatar.Replace("ComIlla", "\""))))
                            {
                                byte[] FileData = File.ReadAllBytes(RutaLocal(listChatData.d[i].avatar.Replace("ComIlla", "\"")));
                                Texture2D Tex2D = new Texture2D(8, 8);
                                Tex2D.LoadImage(FileData);
                                Sprite spr2 = Sprite.Create(Tex2D, new Rect(0, 0, Tex2D.width, Tex2D.height), new Vector2(0, 0), 100);
                                instChat.transform.GetChild(0).GetComponent<Image>().sprite = spr2;
                                perfilIrudiLista.Add(spr2);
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

                                    byte[] FileData = texture.EncodeToPNG();
                                    string bideLokala = RutaLocal(listChatData.d[i].avatar.Replace("ComIlla", "\""));
                                    if (bideLokala != null)
                                    {
                                        File.WriteAllBytes(bideLokala, FileData);
                                    }

                                    Sprite spr = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), 100);
                                    instChat.transform.GetChild(0).GetComponent<Image>().sprite = spr;
                                    perfilIrudiLista.Add(spr);
                                }
                                else
                                {
                                    instChat.transform.GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
                                    perfilIrudiLista.Add(principal.spriteToUseDefault);
                                    instChat.transform.GetChild(0).GetComponent<Image>().preserveAspect = true;
                                }
                            }

                            System.TimeSpan stoparg = new System.TimeSpan(System.DateTime.Now.Ticks);

                            batura += stoparg.Subtract(startarg).TotalMilliseconds;
                        }
                        else
                        {
                            instChat.transform.GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
                            perfilIrudiLista.Add(principal.spriteToUseDefault);
                            instChat.transform.GetChild(0).GetComponent<Image>().preserveAspect = true;
                        }

                        if (listChatData.d[i].leido)
                        {
                            instChat.transform.GetChild(0).GetChild(1).gameObject.SetActive(false);
                        }
                        else
                        {
                            instChat.transform.GetChild(0).GetChild(1).gameObject.SetActive(true);
                            igabe = true;
                        }

                        instChat.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = listChatData.d[i].nombre.Replace("ComIlla", "\"");
                        instChat.transform.SetParent(ContainerLista.transform, false);

                    }
                }

            }

            // Reached after every row has been built, or at once when the parse gave null.
            amaituta++;
        }
        

        /// <summary>
        /// Opens the conversation for list row ind and shows page startIndex of its messages, 30
        /// per page. It first sets the block state and the header, then replaces the container's
        /// content. Only at the end does it make this the open conversation through index, the
        /// panel name and cod.
        /// </summary>
        IEnumerator loadChatAmigo(int ind, int startIndex)
        {
            if (listChatData != null)
            {
                //Comprobar Bloqueos
                UnityWebRequest wamigoBloqueado = UnityWebRequest.Get(user.mainPath + "Comprobar_Usuario?codUsuario=" + user.codigo + "&codAmigo=" + listChatData.d[ind].codAmigo);
                yield return wamigoBloqueado.SendWebRequest();
                string tempBl = wamigoBloqueado.downloadHandler.text;

                // The second request asks the reverse direction, whether the friend has blocked
                // the user.
                wamigoBloqueado = UnityWebRequest.Get(user.mainPath + "Comprobar_Usuario?codUsuario=" + listChatData.d[ind].codAmigo + "&codAmigo=" + user.codigo);
                yield return wamigoBloqueado.SendWebRequest();
                string tempBl2 = wamigoBloqueado.downloadHandler.text;

                // Unlike ultimoCambioBloqueo, a clear state here also names the button bBloquear,
                // so a tap opens the block popup. A reply containing "ezlaguna" counts as clear.
                if (tempBl.Contains("True") || tempBl2.Contains("True"))
                {
                    PanelBloqueado.SetActive(true);

                    if (tempBl.Contains("True"))
                    {
                        PanelConversacion.transform.GetChild(0).GetChild(2).gameObject.SetActive(true);
                        PanelConversacion.transform.GetChild(0).GetChild(2).GetComponent<Image>().color = new Color32(242, 152, 153, 255);
                        PanelConversacion.transform.GetChild(0).GetChild(2).name = "bDesbloquear-" + listChatData.d[ind].codAmigo;
                    }
                    else
                    {
                        PanelConversacion.transform.GetChild(0).GetChild(2).gameObject.SetActive(false);
                    }
                }
                else
                {
                    if (tempBl.Contains("False") || tempBl.Contains("ezlaguna"))
                    {
                        if (tempBl2.Contains("False") || tempBl2.Contains("ezlaguna"))
                        {
                            PanelConversacion.transform.GetChild(0).GetChild(2).gameObject.SetActive(true);
                            PanelConversacion.transform.GetChild(0).GetChild(2).GetComponent<Image>().color = new Color32(255, 255, 255, 255);
                            PanelBloqueado.SetActive(false);
                            PanelConversacion.transform.GetChild(0).GetChild(2).name = "bBloquear-" + listChatData.d[ind].codAmigo;
                        }
                    }
                }

                
                //Getting Status && Rol

                string egoera = string.Empty;
                
                string role = string.Empty;

                // The state is derived by checks in order: "True" in the first reply gives
                // "blokeatua", else "ezlaguna" gives "ezlaguna", else "False" gives "laguna" when
                // the second reply has "False" and "eskaera" when it has "ezlaguna". Any other
                // combination leaves it empty.
                if (tempBl.Contains("True"))
                {
                    egoera = "blokeatua";
                }
                else if (tempBl.Contains("ezlaguna"))
                {
                    egoera = "ezlaguna";
                }
                else if (tempBl.Contains("False"))
                {
                    if (tempBl2.Contains("False"))
                    {
                        egoera = "laguna";
                    }
                    else if (tempBl2.Contains("ezlaguna"))
                    {
                        egoera = "eskaera";
                    }
                }

                // roleCod 2 gives "espezialista", and every other value gives "ezespezialista".
                if (listChatData.d[ind].roleCod == 2)//Si el rol es Especialista
                {
                    role = "espezialista";
                }
                else
                {
                    role = "ezespezialista";
                }

                //Cargar Imagen + Nombre + Type "bUsuario"
                PanelConversacion.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = perfilIrudiLista[ind];
                // The header name joins codAmigo, the state and role found above, and EGOERAUNION
                // with '-'. An empty state still leaves its slot, so the parts keep their
                // positions.
                PanelConversacion.transform.GetChild(0).GetChild(0).name = "bUsuario" + "-" + listChatData.d[ind].codAmigo + "-" + egoera + "-" + role + "-" + listChatData.d[ind].EGOERAUNION;
                // Both header images read perfilIrudiLista[ind], so that list must hold at least
                // ind + 1 sprites, as a list or search build from row 0 through row ind leaves it.
                PanelConversacion.transform.GetChild(1).GetComponent<Image>().sprite = perfilIrudiLista[ind];
                
                PanelConversacion.transform.GetChild(0).GetChild(1).GetComponent<Text>().text = listChatData.d[ind].nombre.Replace("ComIlla", "\"");

                // The conversation code comes from the list entry itself, not from the panel name,
                // which is set only after the messages are drawn.
                UnityWebRequest wloadConversacion = UnityWebRequest.Get(user.mainPath + "Get_conversacion?codConversacion=" + listChatData.d[ind].codConversacion + string.Empty);
                yield return wloadConversacion.SendWebRequest();
                string temp = wloadConversacion.downloadHandler.text;
                
                temp = principal.DecodeEncodedNonAsciiCharacters(temp);
                temp = principal.StripHTML(temp);

                temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
                temp = temp.Replace("\r\n", "saltoLinea").Replace("\\n", "saltoLinea");
                temp = temp.Replace("\r", string.Empty);
                temp = temp.Replace("\t", "tabulaZioa");
                temp = temp.Replace(@"\", string.Empty);
                temp = temp.Replace("]\"", "]");
                temp = temp.Replace("\"[", "[");
                listMensajesData = JsonUtility.FromJson<DataMensaje>(temp);
                

                if (listMensajesData != null)
                {
                    // Every call clears the container, so a later page replaces the messages shown
                    // instead of adding to them.
                    for (int i = 0; i < ContainerMensajes.transform.childCount; i++)
                    {
                        Destroy(ContainerMensajes.transform.GetChild(i).gameObject);
                    }
              
                    GameObject instMensaje;

                    // Example with 75 messages: page 0 shows 0-29 with a button named
                    // bSiguienteMensajes-1-<ind>; page 1 shows 30-59 with
                    // bSiguienteMensajes-2-<ind>; page 2 fails this test and shows 60-74 with no
                    // button.
                    if(listMensajesData.d.Count > startIndex * 30 + 30)
                    {
                        for (int i = startIndex * 30; i < startIndex * 30 + 30; i++)
                        {
                            // A codUsuario equal to the user's code draws the user's prefabs, and
                            // any other draws the friend's. int.Parse throws when user.codigo is
                            // not a number.
                            if (listMensajesData.d[i].codUsuario == int.Parse(user.codigo))
                            {
                                if (listMensajesData.d[i].link != string.Empty)
                                {
                                    instMensaje = Instantiate(PrefabChatUsuarioLink, transform.position, Quaternion.identity);
                                    instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().SetText(listMensajesData.d[i].link.Replace("ComIlla", "\""));
                                    instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).name = "bIrekiLink-" + listMensajesData.d[i].link.Replace("ComIlla", "\"");
                                    instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { OnClick(); });

                                }
                                else if (listMensajesData.d[i].imagen != string.Empty)
                                {
                                    instMensaje = Instantiate(PrefabChatUsuarioFoto, transform.position, Quaternion.identity);
                                    string argazki = user.mainPathImagenes + "idcontent/chat/" + listMensajesData.d[i].imagen.Replace("ComIlla", "\"");
                                    if (File.Exists(RutaLocal(listMensajesData.d[i].imagen.Replace("ComIlla", "\""))))
                                    {
                                        byte[] FileData = File.ReadAllBytes(RutaLocal(listMensajesData.d[i].imagen.Replace("ComIlla", "\"")));
                                        Texture2D Tex2D = new Texture2D(8, 8);
                                        Tex2D.LoadImage(FileData);
                                        Sprite spr2 = Sprite.Create(Tex2D, new Rect(0, 0, Tex2D.width, Tex2D.height), new Vector2(0, 0), 100);
                                        instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().sprite = spr2; instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().preserveAspect = true;
                                        instMensaje.transform.name = "bFoto";
                                        instMensaje.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { OnClick(); });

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

                                            byte[] FileData = texture.EncodeToPNG();
                                            string bideLokala = RutaLocal(listMensajesData.d[i].imagen.Replace("ComIlla", "\""));
                                            if (bideLokala != null)
                                            {
                                                File.WriteAllBytes(bideLokala, FileData);
                                            }

                                            Sprite spr = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), 100);
                                            instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().sprite = spr; instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().preserveAspect = true;
                                            instMensaje.transform.name = "bFoto";
                                            instMensaje.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { OnClick(); });
                                        }
                                    }
                                }
                                else if (listMensajesData.d[i].video != string.Empty)
                                {
                                    instMensaje = Instantiate(PrefabChatUsuarioVideo, transform.position, Quaternion.identity);
                                    instMensaje.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { OnClick(); });
                                    instMensaje.name = "irekiBideoa-" + listMensajesData.d[i].video.Replace("ComIlla", "\"");
                                }
                                else
                                {
                                    instMensaje = Instantiate(PrefabChatUsuario, transform.position, Quaternion.identity);
                                    instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = listMensajesData.d[i].mensaje.Replace("ComIlla", "'");
                                }
                            }
                            else
                            {
                                if (listMensajesData.d[i].link != string.Empty)
                                {
                                    instMensaje = Instantiate(PrefabChatAmigoLink, transform.position, Quaternion.identity);
                                    instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = listMensajesData.d[i].link.Replace("ComIlla", "\"");
                                    instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).name = "bIrekiLink-" + listMensajesData.d[i].link.Replace("ComIlla", "\""); ;
                                    instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { OnClick(); });


                                }
                                else if (listMensajesData.d[i].imagen != string.Empty)
                                {
                                    instMensaje = Instantiate(PrefabChatAmigoFoto, transform.position, Quaternion.identity);

                                    // In this branch the friend's image is always downloaded,
                                    // without reading or writing the cached copy, and loaded into
                                    // a DXT1 texture.
                                    string argazki = user.mainPathImagenes + "idcontent/chat/" + listMensajesData.d[i].imagen.Replace("ComIlla", "\"");
                                    WWW www = new WWW(argazki);
                                    yield return www;
                                    if (www.error == null)
                                    {
                                        Texture2D texture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.DXT1, false);
                                        www.LoadImageIntoTexture(texture);
                                        Sprite spr = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), 100);
                                        instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().sprite = spr; instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().preserveAspect = true;
                                        instMensaje.transform.name = "bFotoLaguna";
                                        instMensaje.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { OnClick(); });
                                    }
                                }
                                else if (listMensajesData.d[i].video != string.Empty)
                                {
                                    instMensaje = Instantiate(PrefabChatAmigoVideo, transform.position, Quaternion.identity);
                                    instMensaje.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { OnClick(); });
                                    instMensaje.name = "irekiBideoa-" + listMensajesData.d[i].video.Replace("ComIlla", "\"");
                                }
                                else
                                {
                                    instMensaje = Instantiate(PrefabChatAmigo, transform.position, Quaternion.identity);
                                    instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = listMensajesData.d[i].mensaje.Replace("ComIlla", "'");
                                }
                            }
                            instMensaje.transform.SetParent(ContainerMensajes.transform, false);
                            // SetAsFirstSibling puts each message above the ones before it, so
                            // d[startIndex * 30] ends at the bottom and the last item of the slice
                            // ends at the top.
                            instMensaje.transform.SetAsFirstSibling();
                        }

                        // Added after the messages and moved to the top, so it sits above the
                        // oldest shown message.
                        instSiguiente = Instantiate(PrefabSiguiente, transform.position, Quaternion.identity);
                        // The name carries the next page number and the same row index, which
                        // OnClick passes back to loadChatAmigo.
                        instSiguiente.transform.GetChild(0).name = "bSiguienteMensajes-" + (startIndex+1) + "-" + ind;
                        instSiguiente.transform.GetChild(0).GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { OnClick(); });
                        instSiguiente.transform.SetParent(ContainerMensajes.transform, false);
                        instSiguiente.transform.SetAsFirstSibling();

                    }
                    else
                    {
                        // Final page: the loop ends at d.Count and no "more messages" row is
                        // added.
                        for (int i = startIndex * 30; i < listMensajesData.d.Count; i++)
                        {
                            if (listMensajesData.d[i].codUsuario == int.Parse(user.codigo))
                            {
                                if (listMensajesData.d[i].link != string.Empty)
                                {
                                    instMensaje = Instantiate(PrefabChatUsuarioLink, transform.position, Quaternion.identity);
                                    instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().SetText(listMensajesData.d[i].link.Replace("ComIlla", "\""));
                                    instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).name = "bIrekiLink-" + listMensajesData.d[i].link.Replace("ComIlla", "\"");
                                    instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { OnClick(); });

                                }
                                else if (listMensajesData.d[i].imagen != string.Empty)
                                {
                                    instMensaje = Instantiate(PrefabChatUsuarioFoto, transform.position, Quaternion.identity);
                                    string argazki = user.mainPathImagenes + "idcontent/chat/" + listMensajesData.d[i].imagen.Replace("ComIlla", "\"");
                                    if (File.Exists(RutaLocal(listMensajesData.d[i].imagen.Replace("ComIlla", "\""))))
                                    {
                                        byte[] FileData = File.ReadAllBytes(RutaLocal(listMensajesData.d[i].imagen.Replace("ComIlla", "\"")));
                                        Texture2D Tex2D = new Texture2D(8, 8);
                                        Tex2D.LoadImage(FileData);
                                        Sprite spr2 = Sprite.Create(Tex2D, new Rect(0, 0, Tex2D.width, Tex2D.height), new Vector2(0, 0), 100);
                                        instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().sprite = spr2; instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().preserveAspect = true;
                                        instMensaje.transform.name = "bFoto";
                                        instMensaje.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { OnClick(); });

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

                                            byte[] FileData = texture.EncodeToPNG();
                                            string bideLokala = RutaLocal(listMensajesData.d[i].imagen.Replace("ComIlla", "\""));
                                            if (bideLokala != null)
                                            {
                                                File.WriteAllBytes(bideLokala, FileData);
                                            }

                                            Sprite spr = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), 100);
                                            instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().sprite = spr; instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().preserveAspect = true;
                                            instMensaje.transform.name = "bFoto";
                                            instMensaje.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { OnClick(); });
                                        }
                                    }
                                }
                                else if (listMensajesData.d[i].video != string.Empty)
                                {
                                    instMensaje = Instantiate(PrefabChatUsuarioVideo, transform.position, Quaternion.identity);
                                    instMensaje.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { OnClick(); });
                                    instMensaje.name = "irekiBideoa-" + listMensajesData.d[i].video.Replace("ComIlla", "\"");
                                }
                                else
                                {
                                    instMensaje = Instantiate(PrefabChatUsuario, transform.position, Quaternion.identity);
                                    instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = listMensajesData.d[i].mensaje.Replace("ComIlla", "'");
                                }
                            }
                            else
                            {
                                if (listMensajesData.d[i].link != string.Empty)
                                {
                                    instMensaje = Instantiate(PrefabChatAmigoLink, transform.position, Quaternion.identity);
                                    instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = listMensajesData.d[i].link.Replace("ComIlla", "\"");
                                    instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).name = "bIrekiLink-" + listMensajesData.d[i].link.Replace("ComIlla", "\""); ;
                                    instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { OnClick(); });


                                }
                                else if (listMensajesData.d[i].imagen != string.Empty)
                                {
                                    instMensaje = Instantiate(PrefabChatAmigoFoto, transform.position, Quaternion.identity);

                                    string argazki = user.mainPathImagenes + "idcontent/chat/" + listMensajesData.d[i].imagen.Replace("ComIlla", "\"");
                                    if (File.Exists(RutaLocal(listMensajesData.d[i].imagen.Replace("ComIlla", "\""))))
                                    {
                                        byte[] FileData = File.ReadAllBytes(RutaLocal(listMensajesData.d[i].imagen.Replace("ComIlla", "\"")));
                                        Texture2D Tex2D = new Texture2D(8, 8);
                                        Tex2D.LoadImage(FileData);
                                        Sprite spr2 = Sprite.Create(Tex2D, new Rect(0, 0, Tex2D.width, Tex2D.height), new Vector2(0, 0), 100);
                                        instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().sprite = spr2; instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().preserveAspect = true;
                                        instMensaje.transform.name = "bFotoLaguna";
                                        instMensaje.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { OnClick(); });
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

                                            byte[] FileData = texture.EncodeToPNG();
                                            string bideLokala = RutaLocal(listMensajesData.d[i].imagen.Replace("ComIlla", "\""));
                                            if (bideLokala != null)
                                            {
                                                File.WriteAllBytes(bideLokala, FileData);
                                            }

                                            Sprite spr = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), 100);
                                            instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().sprite = spr; instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().preserveAspect = true;
                                            instMensaje.transform.name = "bFotoLaguna";
                                            instMensaje.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { OnClick(); });
                                        }
                                    }
                                }
                                else if (listMensajesData.d[i].video != string.Empty)
                                {
                                    instMensaje = Instantiate(PrefabChatAmigoVideo, transform.position, Quaternion.identity);
                                    instMensaje.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { OnClick(); });
                                    instMensaje.name = "irekiBideoa-" + listMensajesData.d[i].video.Replace("ComIlla", "\"");
                                }
                                else
                                {
                                    instMensaje = Instantiate(PrefabChatAmigo, transform.position, Quaternion.identity);
                                    instMensaje.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().text = listMensajesData.d[i].mensaje.Replace("ComIlla", "'");
                                }
                            }
                            instMensaje.transform.SetParent(ContainerMensajes.transform, false);
                            instMensaje.transform.SetAsFirstSibling();
                        }
                    }

                    // One frame passes before the panel is named and shown.
                    yield return null;
                    // index is set here, with the panel name, once the messages are shown. From now
                    // on, the polling in ultimoCambio appends messages to this conversation.
                    index = ind;
                    // This name is what bidali, ultimoCambioBloqueo, loadLagunaMezuak and the
                    // block coroutines split at '-' to get the conversation code (part 1) and the
                    // friend's code (part 2).
                    PanelConversacion.name = "Conversacion-" + listChatData.d[ind].codConversacion + "-" + listChatData.d[ind].codAmigo;
                    PanelConversacion.SetActive(true);
                    // The profile button is hidden while a conversation is open.
                    homeUsuario.buttonMiPerfil.SetActive(false);

                    if (PanelConversacion.activeSelf)
                    {
                        // This marks the conversation seen through index, which was set just
                        // above, and the row it names.
                        UnityWebRequest wsetVisto = UnityWebRequest.Get(user.mainPath + "Set_visto?codConversacion=" + listChatData.d[index].codConversacion + "&codUsuario=" + user.codigo);
                        yield return wsetVisto.SendWebRequest();
                    }

                    UnityWebRequest wUpdateConv = UnityWebRequest.Get(user.mainPath + "update_conversacion_leido?codConversacion=" + listChatData.d[ind].codConversacion + string.Empty);
                    yield return wUpdateConv.SendWebRequest();

                    // The list reload is not waited for. It restarts the list and perfilIrudiLista
                    // from row 0.
                    StartCoroutine(loadListaChat(0));
                    // Setting cod last turns on deia2's notification polling for other
                    // conversations.
                    cod = listChatData.d[ind].codConversacion;


                }
            }
        }

        /// <summary>
        /// Pausing always passes true to SetPushNotificationsEnabled. Resuming passes false once a
        /// conversation has been opened (cod &gt; 0) and true otherwise.
        /// </summary>
        void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                Manager m = Manager.Instance;
                m.SetPushNotificationsEnabled(true);
              
            }
            else
            {
                Manager m = Manager.Instance;
                if(cod > 0)
                {
                    m.SetPushNotificationsEnabled(false);
                }
                else
                {
                    m.SetPushNotificationsEnabled(true);
                }
                
            }
        }

        /// <summary>
        /// Re-encodes the image at foto as JPG and writes it back to the same path, since
        /// PathNoFile + "/" + NombreFoto rebuilds the input. A path without '/' is returned
        /// unchanged and the file is not touched.
        /// </summary>
        string CambiarFormato(string foto)
        {
            int IndexPath = foto.LastIndexOf("/");
            if(IndexPath >= 0)
            {
                string PathNoFile = foto.Substring(0, IndexPath);
                string NombreFoto = foto.Substring(IndexPath + 1);

                // 200 x 200 is only the starting size. LoadImage resizes the texture to the
                // picture's own size.
                Texture2D someTexture = new Texture2D(200, 200);
                someTexture.LoadImage(System.IO.File.ReadAllBytes(foto));
                byte[] bytes = someTexture.EncodeToJPG();
                string NewPhoto = PathNoFile + "/" + NombreFoto;
                File.WriteAllBytes(NewPhoto, bytes);
                return NewPhoto;
            }
            return foto;
        }
        /// <summary>
        /// Uploads the file at filepath to SubirImagenChat as a raw text/plain body and leaves the
        /// server's reply, minus its {"d":" prefix and "} suffix, in irudiBerria. The whole upload
        /// is blocking and runs in the first step of the coroutine. An empty path skips everything.
        /// </summary>
        public IEnumerator EnviarFoto(string filepath)
        {
            if (filepath != string.Empty)
            {

                byte[] bytearray = null;
                // The bytes are read one at a time into an array of the stream's length, so the
                // whole file is held in memory before posting.
                Stream stream =
                    new FileStream(filepath, FileMode.Open, FileAccess.Read);
                stream.Seek(0, SeekOrigin.Begin);
                //create a byte array of file stream
                bytearray = new byte[stream.Length];

                int count = 0;
                //read file in bytes
                while (count < stream.Length)
                {
                    bytearray[count++] = Convert.ToByte(stream.ReadByte());
                }

                string baseAddress = user.mainPath + "SubirImagenChat";
                var address = new System.Uri(baseAddress);

                try
                {
                    var http = WebRequest.Create(address);
                    http.Method = "POST";
                    http.ContentType = "text/plain";

                    var result = http.GetRequestStream();
                    result.Write(bytearray, 0, bytearray.Length);
                    result.Close();
                    string temp = string.Empty;
                    try
                    {
                        using (var response = http.GetResponse() as HttpWebResponse)
                        {
                            StreamReader reader2 = new StreamReader(response.GetResponseStream());
                            temp = reader2.ReadToEnd();
                            temp = temp.Replace(@"\", string.Empty);
                            temp = temp.Replace("]\"", "]");
                            temp = temp.Replace("\"[", "[");
                            temp = principal.DecodeEncodedNonAsciiCharacters(temp);
                            temp = principal.StripHTML(temp);
                            temp = temp.Replace("u003cpu003e", string.Empty);
                            temp = temp.Replace("u003c/pu003e", string.Empty);


                            // As in igoBideoa, this cuts from index 6 through ".jpg". When ".jpg"
                            // is absent, Substring throws, and the outer catch then retries the
                            // whole upload.
                            string irudia = temp.Substring(6, ((temp.IndexOf(".jpg") + 4) - 6));

                            string url = string.Empty;
                            url = url + "&adjunto=" + irudia;
                           
                        }
                    }
                    catch (WebException ex)
                    {
                        WebResponse errorResponse = ex.Response;
                        using (Stream responseStream = errorResponse.GetResponseStream())
                        {
                            StreamReader reader = new StreamReader(responseStream);
                            string errorText = reader.ReadToEnd();

        
                        }

                       
                    }
                    // When the request failed and temp is still empty, irudiBerria becomes empty
                    // too, and sendMensaje then sends no image value.
                    string finalArg = temp.Replace("{\"d\":\"", string.Empty).Replace("\"}", string.Empty);
                    irudiBerria = finalArg;
                }
                catch (Exception)
                {
                    // Any exception from the first attempt, including one raised while reading an
                    // error body, leads to one more identical POST. If that fails too, the error
                    // is logged and rethrown, which ends this coroutine.
                    try
                    {
                        HttpWebRequest http = (HttpWebRequest)WebRequest.Create(address);
                        http.Method = "POST";
                        http.ContentType = "text/plain";

                        var result = http.GetRequestStream();
                        result.Write(bytearray, 0, bytearray.Length);
                        result.Close();
                        string temp = string.Empty;
                        try
                        {
                            using (var response = http.GetResponse() as HttpWebResponse)
                            {
                                StreamReader reader2 = new StreamReader(response.GetResponseStream());
                                temp = reader2.ReadToEnd();
                                temp = temp.Replace(@"\", string.Empty);
                                temp = temp.Replace("]\"", "]");
                                temp = temp.Replace("\"[", "[");
                                temp = principal.DecodeEncodedNonAsciiCharacters(temp);
                                temp = principal.StripHTML(temp);
                                temp = temp.Replace("u003cpu003e", string.Empty);
                                temp = temp.Replace("u003c/pu003e", string.Empty);


                                string irudia = temp.Substring(6, ((temp.IndexOf(".jpg") + 4) - 6));

                                string url = string.Empty;
                                url = url + "&adjunto=" + irudia;
                       
                            }
                        }
                        catch (WebException ex1)
                        {
                            WebResponse errorResponse = ex1.Response;
                            using (Stream responseStream = errorResponse.GetResponseStream())
                            {
                                StreamReader reader = new StreamReader(responseStream);
                                string errorText = reader.ReadToEnd();

    
                            }

       
                        }
                        string finalArg = temp.Replace("{\"d\":\"", string.Empty).Replace("\"}", string.Empty);
                        irudiBerria = finalArg;
                    }
                    catch (Exception ex2)
                    {
                        Debug.Log("GARDENOR: " + ex2);
                        throw;
                    }
                }
            }
            yield return null;
        }

        /// <summary>
        /// Logs the path and waits until EnviarFoto has finished.
        /// </summary>
        IEnumerator SubirFotoByWS(string filepath)
        {
            if (filepath != string.Empty)
            {
                Debug.Log("PRIVOLOR: filepath" + filepath);
            }

 
            yield return StartCoroutine(EnviarFoto(filepath));
        }



        /// <summary>
        /// Sends whatever is pending to the given conversation after checking block state again.
        /// Nothing is sent unless neither reply has "True" and both contain "False" or "ezlaguna".
        /// The sent bubble is drawn before the request, so it shows even if the insert fails.
        /// </summary>
        private IEnumerator sendMensaje(int codConversacion, int codAmigo)
        {
            UnityWebRequest wamigoBloqueado = UnityWebRequest.Get(user.mainPath + "Comprobar_Usuario?codUsuario=" + user.codigo + "&codAmigo=" + codAmigo);
            yield return wamigoBloqueado.SendWebRequest();
            string tempBl = wamigoBloqueado.downloadHandler.text;

            wamigoBloqueado = UnityWebRequest.Get(user.mainPath + "Comprobar_Usuario?codUsuario=" + codAmigo + "&codAmigo=" + user.codigo);
            yield return wamigoBloqueado.SendWebRequest();
            string tempBl2 = wamigoBloqueado.downloadHandler.text;

            // Same block handling as loadChatAmigo, with the friend code taken from the parameter.
            if (tempBl.Contains("True") || tempBl2.Contains("True"))
            {
                PanelBloqueado.SetActive(true);

                if (tempBl.Contains("True"))
                {
                    PanelConversacion.transform.GetChild(0).GetChild(2).gameObject.SetActive(true);
                    PanelConversacion.transform.GetChild(0).GetChild(2).GetComponent<Image>().color = new Color32(242, 152, 153, 255);
                    PanelConversacion.transform.GetChild(0).GetChild(2).name = "bDesbloquear-" + codAmigo;
                }
                else
                {
                    PanelConversacion.transform.GetChild(0).GetChild(2).gameObject.SetActive(false);
                }
            }
            else
            {
                if (tempBl.Contains("False") || tempBl.Contains("ezlaguna"))
                {
                    if (tempBl2.Contains("False") || tempBl2.Contains("ezlaguna"))
                    {
                        PanelConversacion.transform.GetChild(0).GetChild(2).gameObject.SetActive(true);
                        PanelConversacion.transform.GetChild(0).GetChild(2).GetComponent<Image>().color = new Color32(255, 255, 255, 255);
                        PanelBloqueado.SetActive(false);
                        PanelConversacion.transform.GetChild(0).GetChild(2).name = "bBloquear-" + codAmigo;

                        // The pending values are copied and cleared before any request. A second
                        // send started meanwhile finds nothing pending, and an igoBideoa waiting
                        // on bideoBerria may move on.
                        if (mezuBerria.text != string.Empty || linkBerria.text != string.Empty || irudiBerria != string.Empty || bideoBerria != string.Empty)
                        {
                            string mezua = string.Empty;
                            string link = string.Empty;
                            string imagen = string.Empty;
                            string video = string.Empty;

                            mezua = mezuBerria.text;
                            link = linkBerria.text;
                            imagen = irudiBerria;
                            video = bideoBerria;

                            mezuBerria.text = string.Empty;
                            linkBerria.text = string.Empty;
                            irudiBerria = string.Empty;
                            bideoBerria = string.Empty;

                            GameObject instMensaje;
                            // The message kind follows precedence: a link wins over an image, an
                            // image over a video, and a video over plain text. Only the winning
                            // kind gets a bubble here.
                            if (link != string.Empty)
                            {
                                instMensaje = Instantiate(PrefabChatUsuarioLink, transform.position, Quaternion.identity);
                                instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().SetText(link);
                                instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).name = "bIrekiLink-" + link;
                                instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { OnClick(); });
                                instMensaje.transform.SetParent(ContainerMensajes.transform, false);


                            }
                            else
                            if (imagen != string.Empty)
                            {
                                // No bubble is made here because OnImagePicked already added one.
                                // The text is dropped so an image message is sent without it.
                                mezua = string.Empty;
                                // When nombreFoto is not set, irudiBerria stays empty from the
                                // clearing above and the image value sent is empty.
                                if (nombreFoto != null && nombreFoto != string.Empty)
                                {
                                    string argazkia = nombreFoto;
                                    // EnviarFoto leaves the server's value in irudiBerria, which
                                    // the insert request below reads instead of the local imagen.
                                    argazkia = CambiarFormato(argazkia);

                                    yield return StartCoroutine(SubirFotoByWS(argazkia));
                                }
                            }
                            else
                            if (video != string.Empty)
                            {
                                instMensaje = Instantiate(PrefabChatUsuarioVideo, transform.position, Quaternion.identity);
                                instMensaje.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { OnClick(); });
                                instMensaje.name = "irekiBideoa-" + video;
                                instMensaje.transform.SetParent(ContainerMensajes.transform, false);
                            }
                            else
                            {
                                instMensaje = Instantiate(PrefabChatUsuario, transform.position, Quaternion.identity);
                                instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().text = mezua;
                                instMensaje.transform.SetParent(ContainerMensajes.transform, false);
                            }

                            // The text and the link are URL-escaped. Image and video values are the
                            // server's file names and are appended as they are.
                            UnityWebRequest wenviarMensaje = UnityWebRequest.Get(user.mainPath + "Insert_Mensaje?codConversacion=" + codConversacion + "&codUsuario=" + user.codigo + "&codAmigo=" + codAmigo + "&mensaje=" + UnityWebRequest.EscapeURL(mezua) + "&link=" + UnityWebRequest.EscapeURL(link) + "&imagen=" + irudiBerria + "&video=" + video);
                            yield return wenviarMensaje.SendWebRequest();
                            // Cleared again because the upload set it after the first clearing.
                            irudiBerria = string.Empty;

                            UnityWebRequest wUpdateConversacion = UnityWebRequest.Get(user.mainPath + "Update_conversacion?codConversacion=" + codConversacion + "&codUsuario=" + user.codigo);
                            yield return wUpdateConversacion.SendWebRequest();

                            // Because the list reload is waited for, this coroutine, and an
                            // igoBideoa yielding on it, ends only after the list is redrawn.
                            yield return StartCoroutine(loadListaChat(0));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Callback from the image picker for both gallery and camera. It loads a preview sprite,
        /// marks the image as pending, adds the user's photo bubble and starts the send.
        /// </summary>
        private void OnImagePicked(string filepath)
        {
            principal.PanelCargandoTrue();
            try
            {
                nombreFoto = filepath;
 
                // A URL is loaded by a separate coroutine that sets sprFoto when the download
                // ends. A local path is read synchronously.
                if (filepath.Contains("http://") || filepath.Contains("https://"))
                {
                    StartCoroutine(LoadFromWWW(filepath));
                }
                else
                {
                    float PixelsPerUnit = 100f;
                    Texture2D tex = new Texture2D(200, 200);
                    tex.LoadImage(System.IO.File.ReadAllBytes(filepath));

                    sprFoto = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0), PixelsPerUnit);
                }

                // Setting irudiBerria marks an image as pending. If reading the file threw, the
                // catch below skips this line and the send finds no image.
                irudiBerria = filepath;

            }
            catch (Exception)
            {
            }

            // The bubble is added even when loading failed.
            GameObject instMensaje = Instantiate(PrefabChatUsuarioFoto, transform.position, Quaternion.identity);
            instMensaje.name = "bFoto";
            instMensaje.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { OnClick(); });
            instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().sprite = sprFoto;
            instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().preserveAspect = true;
            instMensaje.transform.SetParent(ContainerMensajes.transform, false);
            principal.PanelCargandoFalse();
            // bidali starts the send, and the Coroutine it returns is not waited on.
            bidali();
        }

        /// <summary>
        /// Downloads the image at url and replaces sprFoto with it. Nothing here redraws a bubble
        /// that was built earlier.
        /// </summary>
        private IEnumerator LoadFromWWW(string url)
        {
            float PixelsPerUnit = 100f;
            WWW imgreq = new WWW(url);
            yield return imgreq;

            Texture2D tex = new Texture2D(200, 200);
            // LoadImageIntoTexture resizes the 200 x 200 texture to the downloaded image.
            imgreq.LoadImageIntoTexture(tex);

            sprFoto = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0), PixelsPerUnit);
        }

        /// <summary>
        /// Sends the pending message to the conversation named in the panel.
        /// </summary>
        private Coroutine bidali()
        {
            // When the conversation part of the name is "null", SortuElkarrizketa first creates
            // the conversation and then sends. Otherwise both codes go straight to sendMensaje.
            // int.Parse throws if a part is not a number.
            if (PanelConversacion.name.Split('-')[1] == "null")
            {
                return StartCoroutine(SortuElkarrizketa(int.Parse(PanelConversacion.name.Split('-')[2])));
            }
            else
            {
                return StartCoroutine(sendMensaje(int.Parse(PanelConversacion.name.Split('-')[1]), int.Parse(PanelConversacion.name.Split('-')[2])));
            }
        }

        /// <summary>
        /// Creates a conversation with codAmigo, renames the panel with the new code, and sends the
        /// pending message to it.
        /// </summary>
        private IEnumerator SortuElkarrizketa(int codAmigo)
        {
            UnityWebRequest wInsertConversacion = UnityWebRequest.Get(user.mainPath + "insert_lista_chat?codUsuario=" + user.codigo + "&codAmigo=" + codAmigo);
            yield return wInsertConversacion.SendWebRequest();

            string temp = wInsertConversacion.downloadHandler.text;
            // The reply is reduced to its number by removing braces, quotes and "d:". Example:
            // {"d":57} becomes 57. A reply that is not a number after this makes int.Parse throw
            // and ends the coroutine before the rename.
            temp = temp.Replace("{", string.Empty).Replace("}", string.Empty);
            temp = temp.Replace("\"", string.Empty).Replace("d:", string.Empty);

            // After this rename, bidali goes to sendMensaje for later messages in this chat.
            PanelConversacion.name = "Conversacion-" + int.Parse(temp) + "-" + codAmigo;
            // The send is started without waiting, so it runs alongside the list reload below.
            StartCoroutine(sendMensaje(int.Parse(temp), codAmigo));

            yield return StartCoroutine(loadListaChat(0));
            yield return null;
        }

        /// <summary>
        /// Blocks the open conversation's friend, first filing a report unless toggle 1 is on. The
        /// header button is then set to its unblock state and the popup is reset and closed.
        /// </summary>
        private IEnumerator blokeatuLaguna()
        {
            // Toggle 1 on means no report. Otherwise tipo is "2" when toggle 2 is on and "1" in
            // every other case.
            if (!Toggles.transform.GetChild(1).GetComponent<Toggle>().isOn)
            {
                string tipo = "1";
                string motivo = string.Empty;

                // Example: after resetBloqueo, toggle 0 is on and the text is empty, so confirming
                // at once sends a report with tipo "1" and an empty motivo.
                if (Toggles.transform.GetChild(0).GetComponent<Toggle>().isOn)
                {
                    tipo = "1";
                }
                else if (Toggles.transform.GetChild(2).GetComponent<Toggle>().isOn)
                {
                    tipo = "2";
                }
                // The reason text is URL-escaped as a message is, then tildeak is applied.
                motivo = UnityWebRequest.EscapeURL(Denuncia.text);
                motivo = principal.tildeak(motivo);

                UnityWebRequest wDenuncia = UnityWebRequest.Get(user.mainPath + "Insert_Denuncia?codUsuario=" + user.codigo + "&codAmigo=" + PanelConversacion.name.Split('-')[2] + "&motivo=" + motivo + "&tipo=" + tipo + "&codConversacion=" + PanelConversacion.name.Split('-')[1]);
                yield return wDenuncia.SendWebRequest();
            }


            // The block request is sent whether or not a report was filed.
            UnityWebRequest wBloquearAmigo = UnityWebRequest.Get(user.mainPath + "Bloquear_Usuario?codUsuario=" + user.codigo + "&codAmigo=" + PanelConversacion.name.Split('-')[2]);
            yield return wBloquearAmigo.SendWebRequest();

            // Renaming the button to bDesbloquear makes its next tap open the unblock popup.
            PanelConversacion.transform.GetChild(0).GetChild(2).gameObject.SetActive(true);
            PanelConversacion.transform.GetChild(0).GetChild(2).GetComponent<Image>().color = new Color32(242, 152, 153, 255);
            PanelConversacion.transform.GetChild(0).GetChild(2).name = "bDesbloquear-" + PanelConversacion.name.Split('-')[2];
            resetBloqueo();
            PopUpBloquear.SetActive(false);
            PanelBloqueado.SetActive(true);
            yield return null;
        }

        /// <summary>
        /// Unblocks the friend and returns the header button to its block state.
        /// </summary>
        private IEnumerator desBlokeatuLaguna()
        {
            UnityWebRequest wDesbloquearAmigo = UnityWebRequest.Get(user.mainPath + "Desbloquear_Usuario?codUsuario=" + user.codigo + "&codAmigo=" + PanelConversacion.name.Split('-')[2]);
            yield return wDesbloquearAmigo.SendWebRequest();

            // The button is not re-activated here. If the friend still blocks the user, the next
            // ultimoCambioBloqueo shows PanelBloqueado again.
            PanelConversacion.transform.GetChild(0).GetChild(2).GetComponent<Image>().color = new Color32(255, 255, 255, 255);
            PanelConversacion.transform.GetChild(0).GetChild(2).name = "bBloquear-" + PanelConversacion.name.Split('-')[2];

            PopUpDesBloquear.SetActive(false);
            PanelBloqueado.SetActive(false);
        }
        /// <summary>
        /// Puts the report form back to its defaults: empty text, toggle 0 on, toggles 1 and 2 off.
        /// </summary>
        private void resetBloqueo()
        {
            Denuncia.text = string.Empty;
            Toggles.transform.GetChild(0).GetComponent<Toggle>().isOn = true;
            Toggles.transform.GetChild(1).GetComponent<Toggle>().isOn = false;
            Toggles.transform.GetChild(2).GetComponent<Toggle>().isOn = false;
        }

        /// <summary>
        /// Replaces the chat list with the conversations that match izena, all at once and without
        /// paging. Avatars and unread markers are handled as in loadListaChat.
        /// </summary>
        private IEnumerator hasiBilaketa(string izena)
        {
            // Cleared first so that sprite k matches row k of the filtered list, which
            // loadChatAmigo reads by row index.
            perfilIrudiLista.Clear();

            // The filter text is URL-escaped before it goes into the query.
            UnityWebRequest wloadlistaChat = UnityWebRequest.Get(user.mainPath + "Get_Lista_chats_filtro?codUsuario=" + user.codigo + "&nombre=" + UnityWebRequest.EscapeURL(izena));
            yield return wloadlistaChat.SendWebRequest();
            string temp = wloadlistaChat.downloadHandler.text;

            temp = principal.DecodeEncodedNonAsciiCharacters(temp);
            temp = principal.StripHTML(temp);

            temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
            temp = temp.Replace("\r\n", "saltoLinea").Replace("\\n", "saltoLinea");
            temp = temp.Replace("\r", string.Empty);
            temp = temp.Replace("\t", "tabulaZioa");
            temp = temp.Replace(@"\", string.Empty);
            temp = temp.Replace("]\"", "]");
            temp = temp.Replace("\"[", "[");
            listChatData = JsonUtility.FromJson<DataChat>(temp);

            bool igabe = false;

            if (listChatData != null)
            {

                // The rows shown so far go, so the list holds only the filtered rows.
                for (int i = 0; i < ContainerLista.transform.childCount; i++)
                {
                    Destroy(ContainerLista.transform.GetChild(i).gameObject);
                }
                // Rows carry indexes into the filtered listChatData. That list replaces the full
                // one until the next loadListaChat, so opening a row opens the matching filtered
                // entry.
                for (int i = 0; i < listChatData.d.Count; i++)
                {
                    GameObject instChat = Instantiate(PrefabChat, transform.position, Quaternion.identity);
                    instChat.name = "bAmigo-" + listChatData.d[i].codAmigo + "-" + i;
                    instChat.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { GameObject.Find("CargaDatosPrincipal").GetComponent<Chats>().OnClick(); });

                    string argazki = string.Empty;
                    if (listChatData.d[i].avatar != string.Empty)
                    {
                        argazki = user.mainPathImagenes + "idcontent/usuarios/" + listChatData.d[i].avatar.Replace("ComIlla", "\"");

                        if (File.Exists(RutaLocal(listChatData.d[i].avatar.Replace("ComIlla", "\""))))
                        {
                            byte[] FileData = File.ReadAllBytes(RutaLocal(listChatData.d[i].avatar.Replace("ComIlla", "\"")));
                            Texture2D Tex2D = new Texture2D(8, 8);
                            Tex2D.LoadImage(FileData);
                            Sprite spr2 = Sprite.Create(Tex2D, new Rect(0, 0, Tex2D.width, Tex2D.height), new Vector2(0, 0), 100);
                            instChat.transform.GetChild(0).GetComponent<Image>().sprite = spr2;
                            perfilIrudiLista.Add(spr2);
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

                                byte[] FileData = texture.EncodeToPNG();
                                string bideLokala = RutaLocal(listChatData.d[i].avatar.Replace("ComIlla", "\""));
                                if (bideLokala != null)
                                {
                                    File.WriteAllBytes(bideLokala, FileData);
                                }

                                Sprite spr = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), 100);
                                instChat.transform.GetChild(0).GetComponent<Image>().sprite = spr;
                                perfilIrudiLista.Add(spr);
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
                        instChat.transform.GetChild(0).GetChild(1).gameObject.SetActive(false);
                    }
                    else
                    {
                        instChat.transform.GetChild(0).GetChild(1).gameObject.SetActive(true);
                        igabe = true;
                    }

                    instChat.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = listChatData.d[i].nombre.Replace("ComIlla", "\"");
                    instChat.transform.SetParent(ContainerLista.transform, false);

                }

            }
        }

        /// <summary>
        /// Leaves the search. The text is cleared, the snap view goes back to page 4, and the
        /// loading panel stays up while homeUsuario.probaChat runs.
        /// </summary>
        private void ezabatuFiltro()
        {
            inputBilaketa.text = string.Empty;
            // Page 4 is the page on which LateUpdate starts KargatuGehiago.
            PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>().SetPage(4);
            principal.PanelCargandoTrue();
            StartCoroutine(homeUsuario.probaChat(true));
        }


        /// <summary>
        /// Maps a server file name to a path under persistentDataPath, or returns null when the
        /// name resolves outside that folder or cannot be resolved.
        /// </summary>
        private string RutaLocal(string izena)
        {
            try
            {
                // The trailing separator is removed so that exactly one separator follows the base
                // in the check below.
                string oinarria = Path.GetFullPath(Application.persistentDataPath).TrimEnd(Path.DirectorySeparatorChar);
                // GetFullPath resolves ".." segments. Example: "../x.png" resolves to the base
                // folder's parent, fails the prefix check and gives null.
                string bidea = Path.GetFullPath(oinarria + "/" + izena);
                // The check is ordinal on the full string, so a sibling folder whose name starts
                // with the base name still fails, because the separator must follow the base.
                if (!bidea.StartsWith(oinarria + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                {
                    return null;
                }
                return bidea;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Asks Android's Environment for the external storage directory through the Java bridge.
        /// The result is the starting folder of the video browser.
        /// </summary>
        public string GetAndroidExternalStoragePath()
        {
            string path = string.Empty;
            try
            {
                // The Java call runs only on Android. Elsewhere, or when it throws, the catch
                // below returns the empty path.
                AndroidJavaClass jc = new AndroidJavaClass("android.os.Environment");
                path = jc.CallStatic<AndroidJavaObject>("getExternalStorageDirectory").Call<string>("getAbsolutePath");
                return path;
            }
            catch (Exception e)
            {
                return path;
            }
        }


        //METODOS PARA LOS BOTONES
        public void OnClick()
        {
            // Each click first passes true to SetPushNotificationsEnabled. Only the bAmigo case
            // passes false afterwards, just as OnApplicationPause passes false while a
            // conversation is open.
            Manager m = Manager.Instance;
            m.SetPushNotificationsEnabled(true);
            // The clicked object's name is the command: the part before the first '-' selects the
            // case, and the later parts are its arguments. currentSelectedGameObject must be the
            // button that was just clicked.
            string buttonName = EventSystem.current.currentSelectedGameObject.name;
            string[] separado = buttonName.Split('-');

            switch (separado[0])
            {
                // Opens the conversation of the tapped list row; separado[2] is that row's index
                // into listChatData.d.
                case "bAmigo":
                    m.SetPushNotificationsEnabled(false);
                    PanelChat.transform.GetChild(0).GetChild(2).GetChild(1).gameObject.SetActive(true);
                    PanelChat.transform.GetChild(0).GetChild(2).GetChild(2).gameObject.SetActive(false);

                    // The conversation starts loading before the search is closed, and the search
                    // text is cleared without reloading the list.
                    StartCoroutine(loadChatAmigo(int.Parse(separado[2]), 0));
                    inputBilaketa.text = string.Empty;
                    PanelBusqueda.SetActive(false);
                    listScroll.offsetMax = new Vector2(listScroll.offsetMax.x, -100);
                    break;
                case "bEnviar":
                    bidali();

                    break;
                case "bIrekiLink":
                    // The link is everything after the first '-', as a link may hold '-' itself.
                    separado[1] = buttonName.Substring(separado[0].Length + 1);
                    if (separado[1].Contains("http"))
                    {
                        Application.OpenURL(separado[1]);
                    }
                    else
                    {
                        Application.OpenURL("http://" + separado[1]);
                    }

                    break;
                case "bIgo":
                    MobileKit.OpenImagePicker(MobileKitAction.Gallery, MobileKitImageFormat.Full, OnImagePicked);
                    break;
                case "bAtera":
                    MobileKit.OpenImagePicker(MobileKitAction.Camera, MobileKitImageFormat.Full, OnImagePicked);
                    break;
                case "bBideo":
                    OpenFileBrowser(SfbMode.Open, GetAndroidExternalStoragePath(), Output, ClosedWindow, extensions);
                    break;
                // Leaves the conversation. index goes back to -1 so polling stops appending, and
                // probaChat is started with the loading panel up.
                case "bAtras":
                    index = -1;
                    principal.PanelCargandoTrue();
                    StartCoroutine(homeUsuario.probaChat(true));
                    break;
                // Unlike bIrekiLink, this takes separado[1] alone, so a video name is cut at its
                // first '-'.
                case "irekiBideoa":
                    // The full-screen player gets the video's URL under mainPathImagenes plus
                    // "/idcontent/chat/".
                    Handheld.PlayFullScreenMovie(user.mainPathImagenes + "/idcontent/chat/" + separado[1]);
                    break;
                case "bBloquear":
                    PopUpBloquear.SetActive(true);
                    break;
                case "bDesbloquear":
                    PopUpDesBloquear.SetActive(true);
                    break;
                // Reads the block popup's toggles and text, then blocks.
                case "bAceptarBloquear":
                    //Bloquear usuario + Denunciar
                    StartCoroutine(blokeatuLaguna());

                    break;
                case "bCancelarBloquear":
                    resetBloqueo();
                    PopUpBloquear.SetActive(false);
                    break;
                case "bAceptarDesBloquear":
                    StartCoroutine(desBlokeatuLaguna());
                    break;
                case "bCancelarDesBloquear":
                    resetBloqueo();
                    PopUpDesBloquear.SetActive(false);
                    break;
                // The user's photo bubbles hold their image at child 0/0/0, and the friend's at
                // 0/1/0, matching where the sprite was set when the bubble was built.
                case "bFoto":
                    GameObject instMensaje = EventSystem.current.currentSelectedGameObject;
                    PanelVerFoto.transform.GetChild(1).GetComponent<Image>().sprite = instMensaje.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().sprite;
                    PanelVerFoto.SetActive(true);
                    break;
                case "bFotoLaguna":
                    GameObject instMensaje1 = EventSystem.current.currentSelectedGameObject;
                    PanelVerFoto.transform.GetChild(1).GetComponent<Image>().sprite = instMensaje1.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().sprite;
                    PanelVerFoto.SetActive(true);
                    break;
                case "bBuscar":
                    StartCoroutine(hasiBilaketa(inputBilaketa.text));
                    break;
                case "bEzabatuFiltro":
                    ezabatuFiltro();
                    break;
                case "bBilatu":
                    // The list viewport is moved down to make room for the search bar; bBilatuItxi
                    // and every list load put it back.
                    listScroll.offsetMax = new Vector2(listScroll.offsetMax.x, -200);
                    break;
                case "bBilatuItxi":
                    inputBilaketa.text = string.Empty;
                    listScroll.offsetMax = new Vector2(listScroll.offsetMax.x, -100);
                    break;
                case "bSiguiente":
                    StartCoroutine(loadListaChat(int.Parse(separado[1])));
                    break;
                case "bSiguienteMensajes":
                    // Child 0 is the "more messages" row placed on top. loadChatAmigo then clears
                    // the container and draws page separado[1] for row separado[2].
                    Destroy(ContainerMensajes.transform.GetChild(0).gameObject);
                    StartCoroutine(loadChatAmigo(int.Parse(separado[2]), int.Parse(separado[1])));
                    break;
            }

        }

        /// <summary>
        /// JsonUtility fills public fields by name, so these field names must match the reply's
        /// JSON keys exactly, including case. Each reply is an object whose d holds the items.
        /// </summary>
        [Serializable]
        public class DataChat
        {
            public List<ItemChat> d = null;
        }

        /// <summary>
        /// One entry of the chat list or of the ultimo_mensaje poll. codAmigo and codConversacion
        /// build object names, and leido and znbatIrakurriGabe drive the unread markers and the
        /// badge.
        /// </summary>
        [Serializable]
        public class ItemChat
        {
            public int codAmigo = 0;
            public int codConversacion = 0;
            public string nombre = null;
            public string avatar = null;
            public bool leido = false;
            public string ultimoMensaje = null;
            public string oraingoordua = null;
            public int roleCod = 0;
            public int znbatIrakurriGabe = 0;
            public string EGOERAUNION = null;
        }

        [Serializable]
        public class DataChatNotificacion
        {
            public List<ItemChatNotificacion> d = null;
        }

        /// <summary>
        /// One unread message for notification. usuario and mensaje are the first two arguments of
        /// PostLocalNotification, and codigo is sent back to setNotificado.
        /// </summary>
        [Serializable]
        public class ItemChatNotificacion
        {
            public int codigo = 0;
            public int codConversacion = 0;
            public string usuario = null;
            public string mensaje = null;
            public bool notificaciones = false;
        }

        [Serializable]
        public class DataMensaje
        {
            public List<ItemMensaje> d = null;
        }

        /// <summary>
        /// One message. The first non-empty of link, imagen and video decides the bubble kind, with
        /// plain text otherwise, and codUsuario decides whether it is drawn as the user's or the
        /// friend's.
        /// </summary>
        [Serializable]
        public class ItemMensaje
        {
            public int codigo = 0;
            public int codConversacion = 0;
            public int codUsuario = 0;
            public int codAmigo = 0;
            public string mensaje = null;
            public string link = null;
            public string imagen = null;
            public string video = null;
        }

        [Serializable]
        public class DataEgoera
        {
            public List<ItemEgoera> d = null;
        }

        [Serializable]
        public class ItemEgoera
        {
            public string EGOERA = null;
            public string rolecod = null;
        }
    }
}
