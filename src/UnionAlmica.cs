/*
 * Fetches a list of candidate users from a web service, cleans the response text into JSON and
 * shows up to two of them on two panels that the scroll view switches between. loadUnionAlmica
 * stores the parsed list in usuarioDatos and calls Kargatu for slot 0 and/or slot 1. Kargatu reads
 * that shared list, chooses a panel from the slot and the current scroll page, and fills in text,
 * progress, photo and role markers. A click on an object named with the "bDescartar" prefix runs
 * DescartarUnion, which switches page, calls the Descartar_Union endpoint for the first candidate
 * and reloads only slot 1.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Timers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using TMPro;

public class UnionAlmica : MonoBehaviour
{
    /// <summary>
    /// Set in Start by looking up scene objects by name, so those objects must exist before any
    /// coroutine here runs.
    /// </summary>
    private UserData user;
    private Principal principal;

    public GameObject PanelUnion;
    public GameObject PanelUnion2;

    /// <summary>
    /// Last parsed response, shared by all coroutines here; Kargatu reads it, so it must be
    /// assigned before Kargatu is started, and each load replaces it.
    /// </summary>
    private DataUsuario usuarioDatos;

    /// <summary>
    /// Holds only the most recently built avatar sprite; every image load overwrites it.
    /// </summary>
    private Sprite spriteToUse;

    public ScrollSnapRect scrolWiew;

    /// <summary>
    /// Incremented once each time loadUnionAlmica reaches its end, including when parsing gave
    /// null.
    /// </summary>
    public int amaituta;

    void Start()
    {
        user = GameObject.Find("User_Control").GetComponent<UserData>();
        principal = GameObject.Find("CargaDatosPrincipal").GetComponent<Principal>();
    }

    // Update is called once per frame
    void Update()
    {
               
    }

    void LateUpdate()
    {
        // Setting childForceExpandWidth to true and straight back to false leaves it false, but
        // each change marks the layout group for rebuild, so the visible panel's content is
        // re-laid out every frame.
        if (PanelUnion.activeSelf) {
                PanelUnion.transform.GetChild(0).GetChild(3).GetChild(1).GetComponent<VerticalLayoutGroup>().childForceExpandWidth = true;
                PanelUnion.transform.GetChild(0).GetChild(3).GetChild(1).GetComponent<VerticalLayoutGroup>().childForceExpandWidth = false;
        }
        if (PanelUnion2.activeSelf) {
                PanelUnion2.transform.GetChild(0).GetChild(3).GetChild(1).GetComponent<VerticalLayoutGroup>().childForceExpandWidth = true;
                PanelUnion2.transform.GetChild(0).GetChild(3).GetChild(1).GetComponent<VerticalLayoutGroup>().childForceExpandWidth = false;
         }
       

    }

    /// <summary>
    /// lehenengo true fills both slots; false refills only slot 1 and leaves the panel showing slot
    /// 0 unchanged.
    /// </summary>
    public IEnumerator loadUnionAlmica(bool lehenengo) {
        PanelUnion.transform.GetChild(0).GetChild(3).GetChild(1).GetChild(3).gameObject.SetActive(true);
        PanelUnion.transform.GetChild(0).GetChild(3).GetChild(1).GetChild(4).gameObject.SetActive(false);
        // The query carries the user's code and language; the response text is used without
        // checking the request result.
        UnityWebRequest wloadUnion1 = UnityWebRequest.Get(user.mainPath + "Get_Union_Datos?codUsuario=" + user.codigo + "&idioma=" + user.idioma);
        yield return wloadUnion1.SendWebRequest();
        string tempUnion1 = wloadUnion1.downloadHandler.text;
        wloadUnion1.Dispose();
        tempUnion1 = principal.DecodeEncodedNonAsciiCharacters(tempUnion1);
        tempUnion1 = principal.StripHTML(tempUnion1);
        // Real CR LF pairs become the token "saltoLinea", which Kargatu later turns back into
        // Environment.NewLine.
        tempUnion1 = tempUnion1.Replace("\r\n", "saltoLinea");
        tempUnion1 = tempUnion1.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        tempUnion1 = tempUnion1.Replace("\r", string.Empty);
        tempUnion1 = tempUnion1.Replace("\t", "tabulaZioa");
        // Removing every backslash unescapes the quotes inside a JSON array that was sent as a
        // string, ready for the next two replacements.
        tempUnion1 = tempUnion1.Replace("\\", string.Empty);
        tempUnion1 = tempUnion1.Replace("]\"", "]");
        tempUnion1 = tempUnion1.Replace("\"[", "[");
        // The assigned object is yielded, so Unity resumes this coroutine on the next frame.
        yield return usuarioDatos = JsonUtility.FromJson<DataUsuario>(tempUnion1);

        if (usuarioDatos != null)
        {
            // Slot 0 is filled only on the first load.
            if (lehenengo && usuarioDatos.d.Count > 0)
            {
                yield return StartCoroutine(Kargatu(usuarioDatos.d[0].codigo, 0));
            }
            // With fewer than two entries, the else branch calls Descartar_Reset, fetches and
            // cleans the list again the same way, and shows the new first entry in slot 1.
            if (usuarioDatos.d.Count > 1)
            {
                yield return StartCoroutine(Kargatu(usuarioDatos.d[1].codigo, 1));

            }
            else
            {
                UnityWebRequest wResetUnion = UnityWebRequest.Get(user.mainPath + "Descartar_Reset?codUsuario=" + user.codigo);
                yield return wResetUnion.SendWebRequest();
                wResetUnion.Dispose();

                UnityWebRequest wloadUnion = UnityWebRequest.Get(user.mainPath + "Get_Union_Datos?codUsuario=" + user.codigo + "&idioma=" + user.idioma);
                yield return wloadUnion.SendWebRequest();
                string tempUnion = wloadUnion.downloadHandler.text;
                wloadUnion.Dispose();
                tempUnion = principal.DecodeEncodedNonAsciiCharacters(tempUnion);
                tempUnion = principal.StripHTML(tempUnion);
                tempUnion = tempUnion.Replace("\r\n", "saltoLinea");
                tempUnion = tempUnion.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
                tempUnion = tempUnion.Replace("\r", string.Empty);
                tempUnion = tempUnion.Replace("\t", "tabulaZioa");
                tempUnion = tempUnion.Replace("\\", string.Empty);
                tempUnion = tempUnion.Replace("]\"", "]");
                tempUnion = tempUnion.Replace("\"[", "[");
                yield return usuarioDatos = JsonUtility.FromJson<DataUsuario>(tempUnion);

                if (usuarioDatos != null && usuarioDatos.d.Count > 0) {
                    // Passes slot 1 with the first entry's code: the panel is chosen for slot 1,
                    // but Kargatu switches val to 0 to read the data of d[0].
                    yield return StartCoroutine(Kargatu(usuarioDatos.d[0].codigo, 1)); 
                }
            }
        }
        amaituta++;
    }

    /// <summary>
    /// val is the slot: on page 0, slot 0 goes to PanelUnion and slot 1 to PanelUnion2; on page 1
    /// this is reversed; any other page falls back to PanelUnion.
    /// </summary>
    public IEnumerator Kargatu(int codigo, int val)
    {
        GameObject PanelDefin = PanelUnion;
        if (scrolWiew._currentPage == 0 && val == 0)
        {
            PanelDefin = PanelUnion;
        }
        else if (scrolWiew._currentPage == 0 && val == 1) {
            PanelDefin = PanelUnion2;
        }
        else if (scrolWiew._currentPage == 1 && val == 0) {
            PanelDefin = PanelUnion2;
        }
        else if (scrolWiew._currentPage == 1 && val == 1) {
            PanelDefin = PanelUnion;
        }

       

        // After the panel has been chosen, val is reset to the index of the entry whose codigo
        // matches, checking d[0] before d[1]; if neither matches, the passed slot is used as the
        // index.
        if (usuarioDatos.d.Count > 0) {
            if (usuarioDatos.d[0].codigo == codigo)
            {
               val = 0;
            }
            else if (usuarioDatos.d[1].codigo == codigo)
            {
               val = 1;
            }
            // porcentaje is a whole percentage mapped to a 0–1 fill amount rounded to two places,
            // for example 87 gives 0.87.
            decimal temp = Math.Round(((decimal)usuarioDatos.d[val].porcentaje / 100), 2);
            PanelDefin.transform.GetChild(0).GetChild(2).GetChild(1).GetComponent<Image>().fillAmount = (float)temp;
            PanelDefin.transform.GetChild(0).GetChild(3).GetChild(1).GetChild(1).GetComponent<Text>().text = usuarioDatos.d[val].nombre;
            // "ComIlla" is turned back into an apostrophe and "saltoLinea" into a line break
            // before the text is shown.
            PanelDefin.transform.GetChild(0).GetChild(3).GetChild(1).GetChild(2).GetComponent<TextMeshProUGUI>().SetText(usuarioDatos.d[val].compatibilidad.Replace("ComIlla", "'").Replace("saltoLinea", Environment.NewLine));


            // Language code "1" keeps the " años" suffix; any other code gets " years old".
            string años = " años";
            if (user.idioma == "1")
            {
                años = " años";
            }
            else
            {
                años = " years old";
            }
            PanelDefin.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(0).GetComponent<Text>().text = usuarioDatos.d[val].pueblo;
            PanelDefin.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(1).GetComponent<Text>().text = usuarioDatos.d[val].estado;
            // The birth date is parsed three times and rebuilt as an unpadded day/month/year
            // string for lortuUrteak, for example a date of 5 March 1990 is passed as "5/3/1990".
            PanelDefin.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(2).GetComponent<Text>().text = string.Empty + principal.lortuUrteak(principal.DateTimeParse(usuarioDatos.d[val].fechanacimiento).Day + "/" + principal.DateTimeParse(usuarioDatos.d[val].fechanacimiento).Month + "/" + principal.DateTimeParse(usuarioDatos.d[val].fechanacimiento).Year) + años;
            PanelDefin.transform.GetChild(0).GetChild(2).GetChild(0).GetChild(3).GetChild(0).GetComponent<Text>().text = usuarioDatos.d[val].senderoNatal + string.Empty;
            // The avatar value is both the path under idcontent/usuarios on the image server and
            // the cache file name in persistentDataPath.
            string irudia = usuarioDatos.d[val].avatar.Replace("ComIlla", "\"");
                      
            string argazki = string.Empty;
            if (irudia != string.Empty)
            {
                argazki = user.mainPathImagenes + "idcontent/usuarios/" + irudia;
                // A cached copy is used instead of downloading; the 8x8 texture is only a
                // placeholder that LoadImage resizes to the file's dimensions.
                if (File.Exists(Application.persistentDataPath + "/" + irudia))
                {
                    byte[] pngBytes = File.ReadAllBytes(Application.persistentDataPath + "/" + irudia);
                    //Creates texture and loads bytes, then applies it to the in-game images.
                    Texture2D tex = new Texture2D(8, 8);
                    tex.LoadImage(pngBytes);
                    // Pivot at the bottom-left, 100 pixels per unit; the same sprite goes on the
                    // avatar image and on the panel background.
                    spriteToUse = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0, 0), 100.0f);
                    PanelDefin.transform.GetChild(0).GetChild(3).GetChild(1).GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                    PanelDefin.transform.GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                }
                else
                {
                    // Download path: on success the texture is saved as PNG under the avatar name,
                    // so the next call takes the cache branch; on error both images get the
                    // default sprite.
                    WWW www = new WWW(argazki);
                    yield return www;
                    if (www.error == null) { 
                        Texture2D texture;
                        // If loading into an RGB24 texture throws, the load is retried with an
                        // RGBA32 texture.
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
                        byte[] bytes = texture.EncodeToPNG();
                        File.WriteAllBytes(Application.persistentDataPath + "/" + irudia, bytes);
                        spriteToUse = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0, 0), 100.0f);
                        PanelDefin.transform.GetChild(0).GetChild(3).GetChild(1).GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                        PanelDefin.transform.GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                    }
                    else {
                        PanelDefin.transform.GetChild(0).GetChild(3).GetChild(1).GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
                        PanelDefin.transform.GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
                    }
                    www.Dispose();
                }
            }
            else {
                PanelDefin.transform.GetChild(0).GetChild(3).GetChild(1).GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
                PanelDefin.transform.GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
            }

            // roleCod 1 shows child 0 and hides child 1 and the avatar badge; any other value
            // reverses this.
            if (usuarioDatos.d[val].roleCod == 1)
            {
                PanelDefin.transform.GetChild(0).GetChild(0).gameObject.SetActive(true);
                PanelDefin.transform.GetChild(0).GetChild(1).gameObject.SetActive(false);
                PanelDefin.transform.GetChild(0).GetChild(3).GetChild(1).GetChild(0).GetChild(0).gameObject.SetActive(false);
                // The two button names pack the code, EGOERA, the "ezespezialista" or
                // "espezialista" marker and EGOERAUNION with hyphens, for example bUsuario, 42,
                // then the two state values, so a handler that splits on '-' can read them back.
                PanelDefin.transform.GetChild(0).GetChild(3).GetChild(1).GetChild(0).name = "bUsuario-" + usuarioDatos.d[val].codigo + "-" + usuarioDatos.d[val].EGOERA + "-ezespezialista-" + usuarioDatos.d[val].EGOERAUNION;
                PanelDefin.transform.GetChild(0).GetChild(3).GetChild(1).GetChild(3).GetChild(1).name = "bUsuario-" + usuarioDatos.d[val].codigo + "-" + usuarioDatos.d[val].EGOERA + "-ezespezialista-" + usuarioDatos.d[val].EGOERAUNION;

            }
            else {
                PanelDefin.transform.GetChild(0).GetChild(3).GetChild(1).GetChild(0).GetChild(0).gameObject.SetActive(true);
                PanelDefin.transform.GetChild(0).GetChild(0).gameObject.SetActive(false);
                PanelDefin.transform.GetChild(0).GetChild(1).gameObject.SetActive(true);
                PanelDefin.transform.GetChild(0).GetChild(3).GetChild(1).GetChild(0).name = "bUsuario-" + usuarioDatos.d[val].codigo + "-" + usuarioDatos.d[val].EGOERA + "-espezialista-" + usuarioDatos.d[val].EGOERAUNION;
                PanelDefin.transform.GetChild(0).GetChild(3).GetChild(1).GetChild(3).GetChild(1).name = "bUsuario-" + usuarioDatos.d[val].codigo + "-" + usuarioDatos.d[val].EGOERA + "-espezialista-" + usuarioDatos.d[val].EGOERAUNION;
            }
        }

    }

    /// <summary>
    /// Slides to the other page, resets both panels' scrollbars to value 1, reports the first entry
    /// to Descartar_Union, then reloads with lehenengo false, so only slot 1 is refetched.
    /// </summary>
    IEnumerator DescartarUnion() {
        if (scrolWiew._currentPage == 0)
        {
            scrolWiew.LerpToPage(1);
        }
        else {
            scrolWiew.LerpToPage(0);
        }
        
        PanelUnion.transform.GetChild(0).GetChild(3).GetChild(0).GetComponent<Scrollbar>().value = 1;
        PanelUnion2.transform.GetChild(0).GetChild(3).GetChild(0).GetComponent<Scrollbar>().value = 1;

        if (usuarioDatos != null && usuarioDatos.d.Count > 0)
        {
            // d[0] is the entry shown in slot 0, which is the one being discarded.
            UnityWebRequest wDescartarUnion = UnityWebRequest.Get(user.mainPath + "Descartar_Union?codUsuario=" + user.codigo + "&codAmigo=" + usuarioDatos.d[0].codigo);
            yield return wDescartarUnion.SendWebRequest();
            wDescartarUnion.Dispose();
        }

        yield return StartCoroutine(loadUnionAlmica(false));

    }

    public void OnClick()
    {
        // The first hyphen-separated part of the selected object's name picks the action; only
        // "bDescartar" does anything here, and every other prefix is ignored.
        string name = EventSystem.current.currentSelectedGameObject.name;
        string[] temp = name.Split('-');
        switch (temp[0])
        {
            case "bDescartar":
                StartCoroutine(DescartarUnion());
                break;
            default:
                break;

        }

    }

    /// <summary>
    /// Shape for JsonUtility: the field name d must match the top-level JSON key that holds the
    /// array.
    /// </summary>
    [System.Serializable]
    public class DataUsuario
    {
        public List<ItemUsuario> d;

    }

    [System.Serializable]
    public class ItemUsuario
    {
        public int codigo;
        public string nombre;
        public string ubicacion;
        public string fechanacimiento;
        public int roleCod;
        public string avatar;
        public string fondo;
        public int porcentaje;
        public string compatibilidad;
        public int senderoNatal;
        public string pueblo;
        public string estado;
        public string EGOERA;
        public string EGOERAUNION;

    }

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
