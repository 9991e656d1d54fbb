/*
 * Runs the first-launch welcome flow: on start it asks the server, by the user's codigo, whether
 * the welcome was already seen, and if not it shows the EULA panel in the user's language. Buttons
 * are routed through OnClick by object name. Continuing from the EULA downloads and shows the
 * welcome text. Accepting hides the panels and tells the server the welcome was seen. Rejecting
 * wipes PlayerPrefs and reloads scene 0. The UserData and Principal components are found by object
 * name in Start, so both objects must exist before any request runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;
using System;
using UnityEngine.SceneManagement;

public class Bienvenida : MonoBehaviour
{
    UserData user;
    Principal principal;
    [System.Serializable]
    public class ItemBienvenida
    {
        public string testua;
    }
    public ItemBienvenida listItemBienvenida;
    /// <summary>
    /// PanelBienvenida must hold child 0 → child 1 with a VerticalLayoutGroup, whose child 0 has a
    /// TextMeshProUGUI; the code below reaches the text by these indices.
    /// </summary>
    public GameObject PanelBienvenida, PanelEula, textoEN, textoES, PanelGeneral, GoikoBarra;
    /// <summary>
    /// Only GetVistoBienvenida sets this, and it is read right after.
    /// </summary>
    bool irakurrita = false;
    // Start is called before the first frame update
    void Start()
    {
        user = GameObject.Find("User_Control").GetComponent<UserData>();
        principal = GameObject.Find("CargaDatosPrincipal").GetComponent<Principal>();
        StartCoroutine(GetVistoBienvenida());
    }

    // Update is called once per frame
    void Update()
    {
    }

    private void LateUpdate()
    {
        if (PanelBienvenida.activeSelf)
        {
            // Toggling the property changes its value twice, which marks the layout dirty, so it
            // is rebuilt every frame while the panel is visible.
            PanelBienvenida.transform.GetChild(0).GetChild(1).GetComponent<VerticalLayoutGroup>().childForceExpandHeight = true;
            PanelBienvenida.transform.GetChild(0).GetChild(1).GetComponent<VerticalLayoutGroup>().childForceExpandHeight = false;
        }
    }

    IEnumerator loadBienvenidaText()
    {
        // The response is read without checking the request result.
        UnityWebRequest wloadBienvenidaText = UnityWebRequest.Get(user.mainPath + "Get_bienvenida?idioma=" + user.idioma);
        yield return wloadBienvenidaText.SendWebRequest();

        string temp = wloadBienvenidaText.downloadHandler.text;
        wloadBienvenidaText.Dispose();
        temp = temp.Replace("ComIlla", "\"");

        temp = principal.DecodeEncodedNonAsciiCharacters(temp);
        temp = temp.Replace("ComIlla", "'");
        temp = principal.StripHTML(temp);

        temp = temp.Replace("\r\n", "saltoLinea");
        // An escaped "\r\n", its backslashes doubled in a list sent as text, becomes one marker.
        temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        temp = temp.Replace("\\n", "saltoLinea");
        temp = temp.Replace("\r", string.Empty);
        temp = temp.Replace("\t", "tabulaZioa");
        temp = temp.Replace("\\", string.Empty);
        temp = temp.Replace("]\"", "]");
        temp = temp.Replace("\"[", "[");

        // This removes the wrapper; it also drops any "\"}" inside the text.
        string textua = temp.Replace("{\"d\":\"", string.Empty).Replace("\"}", string.Empty);

        try
        {
            PanelBienvenida.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().SetText(textua.Replace("saltoLinea", Environment.NewLine));
            PanelBienvenida.SetActive(true);
            GoikoBarra.SetActive(true);
        }
        catch
        {
            PanelBienvenida.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().SetText(string.Empty);
            PanelBienvenida.SetActive(true);
            GoikoBarra.SetActive(true);
        }
    }

    void loadEULAText()
    {
        PanelGeneral.SetActive(false);
        PanelEula.SetActive(true);
        // Language code "1" selects the Spanish text; any other value shows English.
        if (user.idioma == "1")
        {
            textoEN.SetActive(false);
            textoES.SetActive(true);
        }
        else
        {
            textoEN.SetActive(true);
            textoES.SetActive(false);
        }
        GoikoBarra.SetActive(true);
    }

    public void OnClick()
    {
        // Only the part of the object's name before the first '-' picks the action, so
        // "bAceptar-2" acts as "bAceptar"; Split always returns at least one element.
        string objetua = EventSystem.current.currentSelectedGameObject.name;
        
        string[] tempLista = objetua.Split('-');

        switch (tempLista[0])
        {
            case "bContinuar":
                PanelEula.SetActive(false);
                PanelGeneral.SetActive(false);
                PanelBienvenida.SetActive(true);
                StartCoroutine(loadBienvenidaText());
                break;
            case "bAceptar":
                PanelBienvenida.SetActive(false);
                GoikoBarra.SetActive(false);
                PanelGeneral.SetActive(true);
                
                StartCoroutine(SetVistoBienvenida());
                break;
            case "bRechazar":
                // This clears every stored preference, not only the user key, before scene 0 is
                // reloaded.
                PlayerPrefs.DeleteAll();
                PlayerPrefs.DeleteKey("usuario");
                PlayerPrefs.Save();
                SceneManager.LoadScene(0);
                break;
            default:
                break;
        }
    }

    IEnumerator SetVistoBienvenida()
    {
        UnityWebRequest wSetVistoBienvenida = UnityWebRequest.Get(user.mainPath + "SetVistoBienvenida?codigo=" + user.codigo);
        yield return wSetVistoBienvenida.SendWebRequest();

        string temp = wSetVistoBienvenida.downloadHandler.text;
        wSetVistoBienvenida.Dispose();
        temp = temp.Replace("ComIlla", "\"");
    }

    IEnumerator GetVistoBienvenida()
    {
        UnityWebRequest wSetVistoBienvenida = UnityWebRequest.Get(user.mainPath + "GetVistoBienvenida?codigo=" + user.codigo + string.Empty);
        yield return wSetVistoBienvenida.SendWebRequest();

        string temp = wSetVistoBienvenida.downloadHandler.text;
        wSetVistoBienvenida.Dispose();
        temp = temp.Replace("ComIlla", "\"");

        // Any body containing "true" counts as seen; any other body, including an empty one, shows
        // the EULA.
        if (temp.Contains("true"))
        {
            irakurrita = true;
        }
        else
        {
            irakurrita = false;
        }

        if (!irakurrita)
            loadEULAText();
    }
}
