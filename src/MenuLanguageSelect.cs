/*
 * Applies localized text from the XML resource "Strings" to UI Text objects and keeps the chosen
 * language in step with the user record. The component survives scene loads, and Update loads the
 * language stored on UserData once the "Principal" scene is active. A dropdown choice becomes a
 * language code, which is saved locally and on the server before the texts are reloaded.
 * getMenuStrings expects language to already hold an element name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.SceneManagement;
using System.Xml;
using UnityEngine.Networking;

public class MenuLanguageSelect : MonoBehaviour
{
    private UserData user;

    private int index;

    public XmlDocument XMLRead;

    public XmlNodeList languageEntero;
    public string language;
    public string[] provisionalTexts;
    public Text[] menuItems;

    /// <summary>
    /// Rows are MENU_JERARQUIA entries; column 0 holds the entry name and the later columns hold
    /// its child texts.
    /// </summary>
    public string[,] strings;
    public string[] tempMenu = new string[20];

    /// <summary>
    /// Set after the first load in "Principal" so that Update does not reload the texts every
    /// frame.
    /// </summary>
    private bool firstLanguageLoaded=false;

    void Awake()
    {
        DontDestroyOnLoad(this);
    }

    void Start()
    {
        user = GameObject.Find("User_Control").GetComponent<UserData>();
    }

    void Update()
    {
        if (SceneManager.GetActiveScene().name == "Principal" && !firstLanguageLoaded)
        {
            // Both branches leave language equal to user.idioma.
            if (user.idioma == "1")
            {
                language = "1";
            }
            else
            {
                language = user.idioma;
            }
            firstLanguageLoaded = true;
            LoadLanguage(language);
        }
    }

    public void LoadLanguage(string lang)
    {
        // Code "1" selects the Español element and every other code selects the Ingles element, so
        // from here on the field holds an element name rather than a code.
        if (lang=="1")
        {
            language = "Español";
        }
        else
        {
            language = "Ingles";
        }
        
        TextAsset myTextDataAsset = Resources.Load("Strings") as TextAsset;
        XMLRead = new XmlDocument();
        XMLRead.LoadXml(myTextDataAsset.text);
        // busca un nodo
        languageEntero = XMLRead.GetElementsByTagName(language);
        // Only the first matching element is read; its children are sections whose leaf elements
        // are named after GameObjects.
        XmlNodeList nodeEsJerarquia = languageEntero.Item(0).ChildNodes;
        foreach (XmlNode node in nodeEsJerarquia)
        {
            XmlNodeList nodeEsElementos = node.ChildNodes;
            foreach (XmlNode sub in nodeEsElementos)
            {
                // FindObjectsOfTypeAll also returns inactive objects, so hidden panels are
                // translated too; every Text whose name equals the leaf name gets its inner text.
                foreach (var objeto in Resources.FindObjectsOfTypeAll<Text>().Where(obj => obj.name == sub.Name))
                {
                    objeto.text = sub.InnerText.ToString();
                }
            }
        }

    }

    public string[,] getMenuStrings()
    {
       
        TextAsset myTextDataAsset = Resources.Load("Strings") as TextAsset;
        XMLRead = new XmlDocument();
        XMLRead.LoadXml(myTextDataAsset.text);
        // An empty language falls back to the Euskara element.
        if (language == string.Empty)
        {
            language = "Euskara";
        }
        // busca un nodo
        languageEntero = XMLRead.GetElementsByTagName(language);
        XmlNodeList nodeEsJerarquia = languageEntero.Item(0).ChildNodes;
        int rows = 0;
        int columns = 0;
        foreach (XmlNode node in nodeEsJerarquia)
        {
            if (node.Name == "MENU_JERARQUIA")
            {
                XmlNodeList nodeEsElementos = node.ChildNodes;
                // There are ten columns, so an entry with three children fills columns 0 to 3, and
                // an entry with more than nine children would go past the array bounds.
                strings = new string[nodeEsElementos.Count, 10];
                foreach (XmlNode sub in nodeEsElementos)
                {
                    strings[rows, 0] = sub.Name;
                    columns = 1;
                    foreach (XmlNode sub2 in sub) //este no se puede quitar porque guarda el Ingles, Castellano o Euskera
                    {
                        strings[rows, columns] = sub2.InnerText;
                        columns += 1;
                    }
                    rows += 1;
                }
                break;
            }
        }
        return strings;
    }

    public void loadLanguageDropdown(Transform dropdownMenu)
    {
        int  selectedValue = dropdownMenu.GetComponent<Dropdown>().value;
        List<Dropdown.OptionData> options = dropdownMenu.GetComponent<Dropdown>().options;
        string selectedLanguage = options[selectedValue].text;

        // The dropdown value is zero-based, so option 0 becomes code 1 (Español) and option 1
        // becomes code 2 (Ingles); in 0 + 1 + string.Empty the addition runs first, which gives
        // "1".
        StartCoroutine(updateLanguageDB(selectedValue+1));
        LoadLanguage(selectedValue + 1 + string.Empty);
    }

    IEnumerator updateLanguageDB(int langId)
    {
        UserData userData = GameObject.Find("User_Control").GetComponent<UserData>();

        // The code is stored on UserData and PlayerPrefs before the request is sent, and the
        // response is never checked.
        userData.idioma = langId + string.Empty;
        PlayerPrefs.SetString("idioma", userData.idioma);
        UnityWebRequest updateLanguage = UnityWebRequest.Get(user.mainPath + "UpdateLanguage?Codigo=" + userData.codigo + "&LangId=" + langId);
        yield return updateLanguage.SendWebRequest();
        updateLanguage.Dispose();

    }








}
