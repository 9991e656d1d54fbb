using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System;
using System.Linq;


/// <summary>
/// Component whose public fields are wired in the Inspector and whose other collaborators are found
/// by name in Start. OnClick is added at runtime as the listener of the buttons this class builds,
/// and it is public, so other buttons may route here by name too.
/// </summary>
public class HomePrivolor : MonoBehaviour
{
    /// <summary>
    /// Supplies codigo, roleCod, adminComentarios and the two base paths (mainPath for requests,
    /// mainPathImagenes for images) that nearly every method reads.
    /// </summary>
    UserData user;
    /// <summary>
    /// Provides the text helpers used on every downloaded list and the default avatar sprite.
    /// </summary>
    Principal principal;
    Informacion informacion;
    /// <summary>
    /// Receives clicks on the profile buttons built over other members' avatars.
    /// </summary>
    Usuarios usuarios;
    /// <summary>
    /// Its ContainerComentarios is the third list EliminarPost can delete from, and its
    /// probaMiPerfil reloads that list.
    /// </summary>
    HomeUsuario homeUsuario;


    /// <summary>
    /// Most code reaches the parts of these panels and prefabs through GetChild chains. The child
    /// order inside them is therefore part of the contract, and moving a child changes which object
    /// a line edits.
    /// </summary>
    public GameObject PanelVerFoto, PanelHomePrivolor, PanelHomeUsuario, PanelHomeEspecialista, PanelHome, PanelUsuarioAmigo, PanelEspecialistaAmigo, PanelNuevoComentario,
        PanelPrivolor, PanelTodos, PanelGeneral, PanelNuevaRespuesta, ContainerComentarios, ContainerComentariosTodos, ContainerRespuestas,
        PrefabComentario, PrefabComentarioPrivolor, PrefabComentarioPrivolorEliminar, PrefabComentarioPrivolorTodos, PrefabRespuesta, PrefabRespuestaEliminar, PrefabSiguiente;
    /// <summary>
    /// Holds the reply being built in the current loadRespuestas iteration.
    /// </summary>
    GameObject instRespuesta, instSiguiente;
    /// <summary>
    /// PopUpTxikia is shared by post and reply deletion, and its object name stores the pending
    /// delete's arguments until the user accepts or cancels.
    /// </summary>
    public GameObject PopUpTxikia, BotoiakElPost, BotoiakElCom;
    public Text EliminarPostTXT, EliminarComTXT;
    DataComentarios listComentariosData;
    DataComentarios listComentariosDataTodos;
    DataRespuestas listRespuestasData;
    /// <summary>
    /// Regular and bold fonts, swapped on tab labels to mark the selected tab.
    /// </summary>
    public Font fontNormala, fontNegrita;
    private int skrolZenbBC = 1, skrolZenbTod = 1;
    public bool pasa;
    /// <summary>
    /// Goes up once each time loadComentarios or loadHomePrivolor finishes, so other code can count
    /// completed loads.
    /// </summary>
    public int amaituta = 0;
    /// <summary>
    /// Scroll views of the two feeds. Child 0 of each must carry the Scrollbar whose value the
    /// KargatuGehiago coroutines compare with 0.
    /// </summary>
    public RectTransform scrollComentariosTodos,scrollComentariosPrivolor;
    public GameObject miPerfil;
    public GameObject PanelAgenda;
    // Start is called before the first frame update
    void Start()
    {



        // GameObject.Find returns null when no active object has that name, so these lines throw
        // in a scene without User_Control or CargaDatosPrincipal. CargaDatosPrincipal must carry
        // all four components Principal, Informacion, Usuarios and HomeUsuario.
        user = GameObject.Find("User_Control").GetComponent<UserData>();
        principal = GameObject.Find("CargaDatosPrincipal").GetComponent<Principal>();
        informacion = GameObject.Find("CargaDatosPrincipal").GetComponent<Informacion>();
        usuarios = GameObject.Find("CargaDatosPrincipal").GetComponent<Usuarios>();
        homeUsuario = GameObject.Find("CargaDatosPrincipal").GetComponent<HomeUsuario>();

        // roleCod is compared as text. "2" shows PanelHomeEspecialista and "1" shows
        // PanelHomeUsuario. Any other value, including "3", hides header button 3 and miPerfil
        // instead and leaves both panels as they are.
        if (user.roleCod == "2")
        {
            PanelHomeUsuario.SetActive(false);
            PanelHomeEspecialista.SetActive(true);
        }
        else if (user.roleCod == "1")
        {
            PanelHomeUsuario.SetActive(true);
            PanelHomeEspecialista.SetActive(false);
        }
        else
        {
           
            // Header buttons are reached by child index under child 2 of PanelHomePrivolor.
            // Reordering those children in the prefab changes which button each of these lines
            // acts on.
            PanelHomePrivolor.transform.GetChild(2).GetChild(0).GetChild(0).GetChild(3).gameObject.SetActive(false);
            miPerfil.SetActive(false);

        }


        // Start runs once per component, so header button 2 reflects adminComentarios as it was at
        // startup.
        if (user.adminComentarios)
        {
            PanelHomePrivolor.transform.GetChild(2).GetChild(0).GetChild(0).GetChild(2).gameObject.SetActive(true);
        }
        else
        {
            PanelHomePrivolor.transform.GetChild(2).GetChild(0).GetChild(0).GetChild(2).gameObject.SetActive(false);
        }

        // Starts with the organisation tab selected: bold label and underline on tab 0, normal
        // label and no underline on tab 1. This matches the bPrivolor case in OnClick.
        PanelHomePrivolor.transform.GetChild(2).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().font = fontNegrita;
        PanelHomePrivolor.transform.GetChild(2).GetChild(0).GetChild(0).GetChild(0).GetChild(1).gameObject.SetActive(true);

        PanelHomePrivolor.transform.GetChild(2).GetChild(0).GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().font = fontNormala;
        PanelHomePrivolor.transform.GetChild(2).GetChild(0).GetChild(0).GetChild(1).GetChild(1).gameObject.SetActive(false);

    }

    // Update is called once per frame
    void Update()
    {       
    }

    private IEnumerator KargatuGehiagoTodos()
    {

        if (scrollComentariosTodos.transform.GetChild(0).GetComponent<Scrollbar>().value == 0f && ContainerComentariosTodos.transform.childCount == 10*skrolZenbTod)
        {
            StartCoroutine(loadComentariosTodos(skrolZenbTod));
            // Raised at once rather than when the page arrives. On the following frames the count
            // is still 10 while the counter now needs 20, so LateUpdate cannot start the same page
            // twice.
            skrolZenbTod++;
        }
       yield return false;
    }

    /// <summary>
    /// Same rule as KargatuGehiagoTodos, applied to the Privolor feed with skrolZenbBC and
    /// ContainerComentarios.
    /// </summary>
    private IEnumerator KargatuGehiagoBC()
    {


        if (scrollComentariosPrivolor.transform.GetChild(0).GetComponent<Scrollbar>().value == 0f && ContainerComentarios.transform.childCount == 10 * skrolZenbBC)
        {
            StartCoroutine(loadComentarios(skrolZenbBC));
            skrolZenbBC++;
        }
        yield return false;
    }

    /// <summary>
    /// Does four separate jobs each frame, in order: paging when a feed is scrolled to 0, placing
    /// post parts while PanelHomePrivolor is active, tab bar and role layout while PanelGeneral is
    /// active, and a layout refresh for each active container. All of it reaches objects by child
    /// index, so it depends on the structure the loaders build.
    /// </summary>
    private void LateUpdate()
    {
        if (PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>()._currentPage == 0)
        {
            if (PanelTodos.activeSelf)
            {
                StartCoroutine(KargatuGehiagoTodos());
            }
            else
            {                
                StartCoroutine(KargatuGehiagoBC());
            }
          
        }
        

        if (PanelHomePrivolor.activeSelf)
        {
            // Counts the posts to lay out. A last child whose name contains "PrefabSiguiente" is
            // left out, so 11 children ending in one give 10. An empty container keeps the count
            // at -1, and the loop below then does nothing.
            int comentariosDuzera = ContainerComentarios.transform.childCount;
            int comentariosDuzeraTodos = ContainerComentariosTodos.transform.childCount;
            int bCsiguiente = -1;
            int tCsiguiente = -1;
            if (comentariosDuzera > 0)
            {
                if (ContainerComentarios.transform.GetChild(comentariosDuzera - 1).name.Contains("PrefabSiguiente"))
                {
                    bCsiguiente = ContainerComentarios.transform.childCount - 1;
                }
                else
                {
                    bCsiguiente = ContainerComentarios.transform.childCount;
                }
            }

            if (comentariosDuzeraTodos > 0)
            {
                if (ContainerComentariosTodos.transform.GetChild(comentariosDuzeraTodos - 1).name.Contains("PrefabSiguiente"))
                {
                    tCsiguiente = ContainerComentariosTodos.transform.childCount - 1;
                }
                else
                {
                    tCsiguiente = ContainerComentariosTodos.transform.childCount;
                }
            }

            // Each post item has child 0 (body) and child 1 (reply list). The body holds the
            // header, the content (an optional image, then the text as last child), an optional
            // link and the action row. The body has 4 children with a link and 3 without, and the
            // action row is the last one. The three branches below pick fixed positions for link
            // and row by the content's shape.
            for (int j = 0; j < bCsiguiente; j++)
            {
                if (ContainerComentarios.transform.childCount - 1 >= j)
                {
                    // One content child means the image was removed and only the text is left. The
                    // text is sized 725 wide and the body's last child 753 by 100. The link and
                    // the row are placed at x 25, with the row 100 below the link when a link
                    // exists.
                    if (ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(1).childCount == 1)
                    {
                        ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(1).GetChild(ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(1).childCount - 1).GetComponent<RectTransform>().sizeDelta = new Vector2(725f, ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(j).GetChild(0).childCount - 1).GetComponent<RectTransform>().rect.height);
                        ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(j).GetChild(0).childCount - 1).GetComponent<RectTransform>().sizeDelta = new Vector2(753, 100);
                        if (ContainerComentarios.transform.GetChild(j).GetChild(0).childCount == 4)
                        {
                            ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(2).GetComponent<RectTransform>().anchoredPosition = new Vector3(25f, 0f, 0f);
                            ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(3).GetComponent<RectTransform>().anchoredPosition = new Vector3(25f, -100, 0f);
                            ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(2).GetComponent<RectTransform>().sizeDelta = new Vector2(753, 100);
                        }
                        else
                        {
                            ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(2).GetComponent<RectTransform>().anchoredPosition = new Vector3(25f, 0f, 0f);
                        }
                    }
                    else if (ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(1).GetChild(ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(1).childCount - 1).GetComponent<RectTransform>().rect.height < 150)
                    {
                        // Image kept and text shorter than 150. Link and row are placed by
                        // localPosition at x 551.88: the link at -150 and the row at -207, or the
                        // row alone at -150.
                        if (ContainerComentarios.transform.GetChild(j).GetChild(0).childCount == 4)
                        {
                            ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(2).GetComponent<RectTransform>().localPosition = new Vector3(551.88f, -150, 0f);
                            ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(3).GetComponent<RectTransform>().localPosition = new Vector3(551.88f, -207f, 0f);
                        }
                        else
                        {
                            ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(2).GetComponent<RectTransform>().localPosition = new Vector3(551.88f, -150, 0f);
                        }
                    }
                    else
                    {
                        // Image kept and text at least 150 tall. Anchored positions are reset,
                        // with the row 57 under the link when a link exists, otherwise the row at
                        // 0.
                        if (ContainerComentarios.transform.GetChild(j).GetChild(0).childCount == 4)
                        {
                            ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(3).GetComponent<RectTransform>().anchoredPosition = new Vector3(0, -57, 0f);
                            ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(2).GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 0f, 0f);
                        }
                        else
                        {
                            ContainerComentarios.transform.GetChild(j).GetChild(0).GetChild(2).GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 0, 0f);
                        }
                    }
                    // Both branches do the same thing. Setting childForceExpandHeight to true and
                    // then back to false changes the property twice, which makes the
                    // VerticalLayoutGroup mark itself dirty and redo the item's layout while
                    // leaving the setting off.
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
                    // Each reply whose first child is under 90 tall gets a 737 by 90 box, so short
                    // replies keep a minimum height.
                    for (int k = 0; k < ContainerComentarios.transform.GetChild(j).GetChild(1).childCount; k++)
                    {
                        if (ContainerComentarios.transform.GetChild(j).GetChild(1).GetChild(k).GetChild(0).GetComponent<RectTransform>().rect.height < 90f)
                        {
                            ContainerComentarios.transform.GetChild(j).GetChild(1).GetChild(k).GetComponent<RectTransform>().sizeDelta = new Vector2(737, 90);
                        }
                    }
                }
            }

            try
            {
                for (int j = 0; j < tCsiguiente; j++)
                {
                    if (ContainerComentariosTodos.transform.childCount >= tCsiguiente)
                    {
                        if (ContainerComentariosTodos.transform.GetChild(j).GetChild(0).GetChild(1).childCount == 1)
                        {
                            ContainerComentariosTodos.transform.GetChild(j).GetChild(0).GetChild(1).GetChild(ContainerComentariosTodos.transform.GetChild(j).GetChild(0).GetChild(1).childCount - 1).GetComponent<RectTransform>().sizeDelta = new Vector2(725f, ContainerComentariosTodos.transform.GetChild(j).GetChild(0).GetChild(ContainerComentariosTodos.transform.GetChild(j).GetChild(0).childCount - 1).GetComponent<RectTransform>().rect.height);
                            ContainerComentariosTodos.transform.GetChild(j).GetChild(0).GetChild(ContainerComentariosTodos.transform.GetChild(j).GetChild(0).childCount - 1).GetComponent<RectTransform>().sizeDelta = new Vector2(753, 100);
                            if (ContainerComentariosTodos.transform.GetChild(j).GetChild(0).childCount == 4)
                            {
                                ContainerComentariosTodos.transform.GetChild(j).GetChild(0).GetChild(2).GetComponent<RectTransform>().anchoredPosition = new Vector3(25f, 0f, 0f);
                                ContainerComentariosTodos.transform.GetChild(j).GetChild(0).GetChild(3).GetComponent<RectTransform>().anchoredPosition = new Vector3(25f, -100, 0f);
                                ContainerComentariosTodos.transform.GetChild(j).GetChild(0).GetChild(2).GetComponent<RectTransform>().sizeDelta = new Vector2(753, 100);
                            }
                            else
                            {
                                ContainerComentariosTodos.transform.GetChild(j).GetChild(0).GetChild(2).GetComponent<RectTransform>().anchoredPosition = new Vector3(25f, 0f, 0f);
                            }
                        }
                        else if (ContainerComentariosTodos.transform.GetChild(j).GetChild(0).GetChild(1).GetChild(ContainerComentariosTodos.transform.GetChild(j).GetChild(0).GetChild(1).childCount - 1).GetComponent<RectTransform>().rect.height < 150)
                        {
                            if (ContainerComentariosTodos.transform.GetChild(j).GetChild(0).childCount == 4)
                            {
                                ContainerComentariosTodos.transform.GetChild(j).GetChild(0).GetChild(2).GetComponent<RectTransform>().localPosition = new Vector3(551.88f, -150, 0f);
                                ContainerComentariosTodos.transform.GetChild(j).GetChild(0).GetChild(3).GetComponent<RectTransform>().localPosition = new Vector3(551.88f, -207f, 0f);
                            }
                        }
                        else
                        {
                            if (ContainerComentariosTodos.transform.GetChild(j).GetChild(0).childCount == 4)
                            {
                                ContainerComentariosTodos.transform.GetChild(j).GetChild(0).GetChild(3).GetComponent<RectTransform>().anchoredPosition = new Vector3(0, -57, 0f);
                                ContainerComentariosTodos.transform.GetChild(j).GetChild(0).GetChild(2).GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 0f, 0f);
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log("Error" + e.InnerException);
                Debug.Log("Update Error: " + e.Message);
            }
        }


        // Role layout is reapplied every frame while PanelGeneral is active. roleCod "3" turns off
        // the scroll view's ScrollRect so pages cannot be swiped, hides the tab bar (child 1),
        // swaps objects under PanelHome and PanelHomePrivolor, and sets the scroll view's bottom
        // offset to 25.
        if (PanelGeneral.activeSelf)
        {
            if (user.roleCod == "3")
            {
                PanelGeneral.transform.GetChild(0).GetComponent<ScrollRect>().enabled = false;
                PanelGeneral.transform.GetChild(1).gameObject.SetActive(false);
                PanelHome.transform.GetChild(0).GetChild(0).GetChild(1).gameObject.SetActive(false);
                PanelHome.transform.GetChild(0).GetChild(0).GetChild(2).gameObject.SetActive(true);
                PanelHome.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(3).GetChild(0).gameObject.SetActive(false);
                PanelHome.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(false);

                PanelHomePrivolor.transform.GetChild(2).GetChild(1).gameObject.SetActive(false);
                PanelHomePrivolor.transform.GetChild(2).GetChild(2).gameObject.SetActive(true);
                // Only offsetMin.y changes; the current x is read back and kept.
                PanelGeneral.transform.GetChild(0).GetComponent<RectTransform>().offsetMin = new Vector2(PanelGeneral.transform.GetChild(0).GetComponent<RectTransform>().offsetMin.x, 25f);

            }
            else
            {
                // Every other role gets the opposite state for each object changed above, with the
                // ScrollRect on, the tab bar shown and a bottom offset of 150.
                PanelHomePrivolor.transform.GetChild(2).GetChild(1).gameObject.SetActive(true);
                PanelHomePrivolor.transform.GetChild(2).GetChild(2).gameObject.SetActive(false);

                PanelHome.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(true);
                PanelHome.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(3).GetChild(0).gameObject.SetActive(true);
                PanelHome.transform.GetChild(0).GetChild(0).GetChild(2).gameObject.SetActive(false);
                PanelHome.transform.GetChild(0).GetChild(0).GetChild(1).gameObject.SetActive(true);

                PanelGeneral.transform.GetChild(0).GetComponent<ScrollRect>().enabled = true;
                PanelGeneral.transform.GetChild(1).gameObject.SetActive(true);
                PanelGeneral.transform.GetChild(0).GetComponent<RectTransform>().offsetMin = new Vector2(PanelGeneral.transform.GetChild(0).GetComponent<RectTransform>().offsetMin.x, 150f);

            }


            // Refreshes the five tabs under the bar, where tab j belongs to page j, child 0 is the
            // label and child 1 the icon. The current page's tab gets fontNegrita and a sprite
            // from the first switch; every other tab gets fontNormala and one from the second. A
            // page outside 0–4 leaves every tab unselected.
            for (int j = 0; j < 5; j++)
            {
                int currentPage = PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>()._currentPage;
                // Object 3 inside the scroll view's content is shown on page 3 and hidden on pages
                // 1, 2 and 4. On page 0 it is left as it was.
                if (currentPage > 0)
                {
                    if (currentPage != 3)
                    {
                        PanelGeneral.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(3).gameObject.SetActive(false);
                    }
                    else
                    {
                        PanelGeneral.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(3).gameObject.SetActive(true);
                    }
                }
                if (j == currentPage)
                {
                    Sprite resourceSprite = new Sprite();
                    PanelGeneral.transform.GetChild(1).GetChild(j).GetChild(0).GetComponent<Text>().font = fontNegrita;
                    switch (j)
                    {
                        case 0:
                            // Resources.Load finds a sprite by name under a Resources folder and
                            // returns null if none matches, which leaves the icon empty.
                            resourceSprite = Resources.Load<Sprite>("muro-beteta");
                            break;
                        case 1:
                            resourceSprite = Resources.Load<Sprite>("kontsultak-botoi-betea");
                            break;
                        case 2:
                            resourceSprite = Resources.Load<Sprite>("erabiltzaileak-betea");
                            break;
                        case 3:
                            resourceSprite = Resources.Load<Sprite>("union-betea");
                            break;
                        case 4:
                            resourceSprite = Resources.Load<Sprite>("chat-betea");
                            break;
                        default:
                            break;
                    }
                    PanelGeneral.transform.GetChild(1).GetChild(j).GetChild(1).GetComponent<Image>().sprite = resourceSprite;
                }
                else
                {
                    PanelGeneral.transform.GetChild(1).GetChild(j).GetChild(0).GetComponent<Text>().font = fontNormala;
                    Sprite resourceSprite = new Sprite();
                    switch (j)
                    {
                        case 0:
                            resourceSprite = Resources.Load<Sprite>("_muro-reiki");
                            break;
                        case 1:
                            resourceSprite = Resources.Load<Sprite>("kontsultak-botoi");
                            break;
                        case 2:
                            resourceSprite = Resources.Load<Sprite>("erabiltzaileak");
                            break;
                        case 3:
                            resourceSprite = Resources.Load<Sprite>("union");

                            break;
                        case 4:
                            resourceSprite = Resources.Load<Sprite>("chat");
                            break;
                        default:
                            break;
                    }
                    PanelGeneral.transform.GetChild(1).GetChild(j).GetChild(1).GetComponent<Image>().sprite = resourceSprite;
                }
            }
        }

        // Same set-and-reset trick as for single posts, now on both childForceExpandHeight and
        // childControlHeight. Each active feed container redoes its layout every frame, with both
        // settings left off.
        if (ContainerComentariosTodos.activeSelf)
        {
            ContainerComentariosTodos.transform.GetComponent<VerticalLayoutGroup>().childForceExpandHeight = true;
            ContainerComentariosTodos.transform.GetComponent<VerticalLayoutGroup>().childControlHeight = true;
            ContainerComentariosTodos.transform.GetComponent<VerticalLayoutGroup>().childForceExpandHeight = false;
            ContainerComentariosTodos.transform.GetComponent<VerticalLayoutGroup>().childControlHeight = false;
        }

        if (ContainerComentarios.activeSelf)
        {
            ContainerComentarios.transform.GetComponent<VerticalLayoutGroup>().childForceExpandHeight = true;
            ContainerComentarios.transform.GetComponent<VerticalLayoutGroup>().childControlHeight = true;
            ContainerComentarios.transform.GetComponent<VerticalLayoutGroup>().childForceExpandHeight = false;
            ContainerComentarios.transform.GetComponent<VerticalLayoutGroup>().childControlHeight = false;

        }
    }

    /// <summary>
    /// Builds one page of the Privolor feed. It downloads the whole list from
    /// Get_comentarios_privolor for user.codigo, cleans it and parses it into listComentariosData,
    /// then adds up to ten posts starting at startIndex×10. It yields after each post and while
    /// images download, so posts appear one by one and the page is not ready when StartCoroutine
    /// returns. amaituta is raised at the end, even when parsing gave null.
    /// </summary>
    public IEnumerator loadComentarios(int startIndex)
    {
        // The request has no page parameter. Every call downloads the full list and pages are cut
        // locally, so listComentariosData holds every index that button names refer to.
        UnityWebRequest wloadComentarios = UnityWebRequest.Get(user.mainPath + "Get_comentarios_privolor?codUsuario=" + user.codigo);
        yield return wloadComentarios.SendWebRequest();
        // The cleanup order matters. Line breaks become the marker saltoLinea and tabs become
        // tabulaZioa before every backslash is removed. Otherwise an escaped \n would lose its
        // backslash and show as the letter n. saltoLinea is turned back into Environment.NewLine
        // when post text is displayed.
        string temp = wloadComentarios.downloadHandler.text;
        temp = principal.DecodeEncodedNonAsciiCharacters(temp);
        temp = principal.StripHTML(temp);
        temp = temp.Replace("\r\n", "saltoLinea");
        // An escaped "\r\n", its backslashes doubled in a list sent as text, becomes one marker.
        temp = temp.Replace(@"\\r\\n", "saltoLinea").Replace(@"\r\n", "saltoLinea");
        // Catches the escaped form \n (a backslash then n) that the replacements above leave when
        // no \r comes before it.
        temp = temp.Replace("\\n", "saltoLinea");
        temp = temp.Replace("\r", string.Empty);
        temp = temp.Replace("\t", "tabulaZioa");
        // From here on no backslash is left, so escaped quotes inside texts become plain quotes.
        temp = temp.Replace("\\", string.Empty);
        // These two lines unwrap a list sent as a quoted string: {"d":"[...]"} becomes
        // {"d":[...]}, which JsonUtility needs to fill the List field d. They act on any "[ or ]"
        // pair in the text, not only around d.
        temp = temp.Replace("]\"", "]");
        temp = temp.Replace("\"[", "[");

        // JsonUtility matches JSON keys to the public field names of DataComentarios and
        // ItemComentario. Yielding the assigned result waits one frame before the posts are built.
        yield return listComentariosData = JsonUtility.FromJson<DataComentarios>(temp);
        if (listComentariosData != null)
        {
            // Page 0 replaces the whole feed. Destroy takes effect at the end of the frame, so the
            // loop over childCount still sees every old child. The counter goes back to 1, so
            // scrolling asks for page 1 next.
            if (startIndex == 0)
            {
                for (int i = 0; i < ContainerComentarios.transform.childCount; i++)
                {
                    Destroy(ContainerComentarios.transform.GetChild(i).gameObject);
                }
                skrolZenbBC = 1;
            }
            GameObject instComentario;
            // Chooses how many posts to add. With 25 items, page 0 (25 > 10) builds 0–9 and page 1
            // (25 > 20) builds 10–19. Page 2 fails the test (25 > 30 is false) and uses the branch
            // below to build 20–24. With exactly 20 items, page 1 also goes below and still builds
            // 10–19.
            if (listComentariosData.d.Count > (startIndex) * 10 + 10)
            {
               
                for (int i = (startIndex) * 10; i < (startIndex) * 10 + 10; i++)
                {
                    // In this feed, the user's own posts get the prefab with a delete button only
                    // when adminComentarios is set. codUsuario is an int and is turned into text
                    // to compare with user.codigo.
                    if (user.adminComentarios && listComentariosData.d[i].codUsuario + string.Empty == user.codigo)
                    {
                        instComentario = Instantiate(PrefabComentarioPrivolorEliminar, transform.position, Quaternion.identity);
                    }
                    else
                    {
                        instComentario = Instantiate(PrefabComentarioPrivolor, transform.position, Quaternion.identity);
                    }
                    // The item's name carries the post's Codigo.
                    instComentario.name = "Comentario-" + listComentariosData.d[i].Codigo;
                    string role = string.Empty;
                    // rolecod 2 and 1 map to the role strings put in the profile button name. Any
                    // other value leaves role empty and the avatar button unwired.
                    if (listComentariosData.d[i].rolecod == 2)
                    {
                        role = "espezialista";

                    }
                    else if (listComentariosData.d[i].rolecod == 1)
                    {
                        role = "ezespezialista";
                    }
                    // Only other members with role 1 or 2 get a working avatar button. Its name
                    // bUsuario-codUsuario-EGOERA-role-EGOERAUNION carries their data, and the
                    // click goes to usuarios.OnClick, not to this class.
                    if (role != string.Empty && listComentariosData.d[i].codUsuario + string.Empty != user.codigo)
                    {
                        instComentario.transform.GetChild(0).GetChild(0).GetChild(0).name = "bUsuario-" + listComentariosData.d[i].codUsuario + "-" + listComentariosData.d[i].EGOERA + "-" + role + "-" + listComentariosData.d[i].EGOERAUNION;
                        instComentario.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Button>().onClick.AddListener(delegate { usuarios.OnClick(); });
                    }

                    // Posts from user code 6 get the bundled "privolor 1" sprite and never a
                    // downloaded avatar.
                    if (listComentariosData.d[i].codUsuario == 6)
                    {
                        instComentario.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>("privolor 1");
                    }
                    else
                    {
                        // The ComIlla marker in the name becomes a double quote before lookup. An
                        // empty name uses principal.spriteToUseDefault. A file already cached
                        // under persistentDataPath is read from disk. Otherwise the avatar is
                        // downloaded from idcontent/usuarios/ on mainPathImagenes, saved as PNG
                        // under the same name, and shown. A failed download falls back to the
                        // default sprite.
                        string avatarNombre = listComentariosData.d[i].avatar.Replace("ComIlla", "\"");
                        Sprite spriteToUse = new Sprite();
                        if (avatarNombre == string.Empty)
                        {
                            spriteToUse = principal.spriteToUseDefault;
                        }
                        else if (File.Exists(RutaLocal(avatarNombre)))
                        {

                            // Texture2D(8, 8) is a placeholder only: LoadImage replaces its size
                            // and pixels with the decoded image.
                            byte[] pngBytes = File.ReadAllBytes(RutaLocal(avatarNombre));
                            var tex = new Texture2D(8, 8);
                            // Load data into the texture. 
                            ImageConversion.LoadImage(tex, pngBytes);
                            // Sprites cover the whole texture, with the pivot at the bottom-left
                            // corner and 100 pixels per unit; every sprite in this class is made
                            // the same way.
                            spriteToUse = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0), 100.0f);


                        }
                        else
                        {
                            string pathUsu = user.mainPathImagenes + "idcontent/usuarios/" + avatarNombre;

                            WWW wwN = new WWW(pathUsu);
                            // The coroutine waits here for the download, so one slow avatar delays
                            // every later post on the page.
                            yield return wwN;
                            if (wwN.error == null)
                            {
                                try
                                {
                                    Texture2D texN;
                                    try
                                    {
                                        // Decoding is tried into an RGB24 texture first, and into
                                        // ARGB32 if that throws.
                                        texN = new Texture2D(wwN.texture.width, wwN.texture.height, TextureFormat.RGB24, false);
                                        wwN.LoadImageIntoTexture(texN);
                                    }
                                    catch { texN = new Texture2D(wwN.texture.width, wwN.texture.height, TextureFormat.ARGB32, false); wwN.LoadImageIntoTexture(texN); }
                                    // Re-encoding as PNG and saving it means the next load of this
                                    // avatar takes the File.Exists branch and skips the network.
                                    byte[] bytes = texN.EncodeToPNG();
                                    GuardarLocal(avatarNombre, bytes);
                                    wwN.Dispose();
                                    wwN = null;
                                    spriteToUse = Sprite.Create(texN, new Rect(0, 0, texN.width, texN.height), new Vector2(0, 0), 100.0f);
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                spriteToUse = principal.spriteToUseDefault;
                            }

                        }
                        instComentario.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                    }

                    instComentario.transform.GetChild(0).GetChild(0).GetChild(1).GetComponent<Text>().text = listComentariosData.d[i].nombre;
                    string argKomenIzen = string.Empty;
                    // An empty Imagen removes the image slot. Otherwise the slot is activated and
                    // filled from idcontent/comentarios/. If the download fails the slot is
                    // destroyed, which is how LateUpdate later finds a content part with only its
                    // text left.
                    if (listComentariosData.d[i].Imagen != string.Empty)
                    {
                        argKomenIzen = user.mainPathImagenes + "idcontent/comentarios/" + listComentariosData.d[i].Imagen.Replace("ComIlla", "\"");
                        instComentario.transform.GetChild(0).GetChild(1).GetChild(0).gameObject.SetActive(true);

                        WWW www = new WWW(argKomenIzen);
                        yield return www;
                        if (www.error == null)
                        {
                            try
                            {
                                Texture2D tex = new Texture2D(www.texture.width, www.texture.height, TextureFormat.DXT1, false);
                                www.LoadImageIntoTexture(tex);

                                www.Dispose();
                                www = null;
                                Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0), 100.0f);
                                instComentario.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().sprite = sprite;
                                // Naming the image bFoto-<Imagen> lets OnClick find which large
                                // image to open.
                                instComentario.transform.GetChild(0).GetChild(1).GetChild(0).name = "bFoto-" + listComentariosData.d[i].Imagen.Replace("ComIlla", "\"");
                                instComentario.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                                instComentario.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().preserveAspect = true;
                            }
                            catch (Exception e) { }
                        }
                        else
                        {
                            instComentario.transform.GetChild(0).GetChild(1).GetChild(0).gameObject.SetActive(false);
                            Destroy(instComentario.transform.GetChild(0).GetChild(1).GetChild(0).gameObject);
                        }
                    }
                    else
                    {
                        instComentario.transform.GetChild(0).GetChild(1).GetChild(0).gameObject.SetActive(false);
                        Destroy(instComentario.transform.GetChild(0).GetChild(1).GetChild(0).gameObject);
                    }

                    // The post text is the content part's last child. ComIlla becomes a single
                    // quote here, unlike in names and links where it becomes a double quote, and
                    // saltoLinea becomes a line break.
                    instComentario.transform.GetChild(0).GetChild(1).GetChild(instComentario.transform.GetChild(0).GetChild(1).childCount - 1).GetComponent<TextMeshProUGUI>().SetText(listComentariosData.d[i].Comentario.Replace("ComIlla", "'").Replace("saltoLinea", Environment.NewLine));


                    // With a link, the link row shows it and is named bLink-i, where i is the
                    // post's index in listComentariosData that OnClick reads. Without a link the
                    // row is destroyed, and the action row becomes the body's child 2.
                    if (listComentariosData.d[i].Link != string.Empty)
                    {
                        instComentario.transform.GetChild(0).GetChild(2).GetChild(0).GetComponent<TextMeshProUGUI>().SetText(listComentariosData.d[i].Link.Replace("ComIlla", "\""));
                        instComentario.transform.GetChild(0).GetChild(2).GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                        instComentario.transform.GetChild(0).GetChild(2).name = "bLink-" + i;
                    }
                    else
                    {
                        Destroy(instComentario.transform.GetChild(0).GetChild(2).gameObject);
                    }

                    // Action row: child 0 is the like button with its count, child 1 the reply
                    // button, child 2 the replies toggle with the reply count, and child 3 the
                    // delete button in the delete prefab.
                    instComentario.transform.GetChild(0).GetChild(3).GetChild(0).GetChild(0).GetComponent<Text>().text = listComentariosData.d[i].MeGustas + string.Empty;
                    instComentario.transform.GetChild(0).GetChild(3).GetChild(2).GetChild(0).GetChild(0).GetComponent<Text>().text = listComentariosData.d[i].Respuestas + string.Empty;
                    instComentario.transform.GetChild(0).GetChild(3).GetChild(0).GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                    // A nikMegusta above 0 is drawn as already liked. The button is named
                    // bNoMeGusta so the next click removes the like, and it shows bihotza02
                    // instead of bihotza01.
                    if (listComentariosData.d[i].nikMegusta > 0)
                    {
                        instComentario.transform.GetChild(0).GetChild(3).GetChild(0).name = "bNoMeGusta-" + listComentariosData.d[i].Codigo + "-" + i;
                        instComentario.transform.GetChild(0).GetChild(3).GetChild(0).GetChild(1).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("bihotza02");
                    }
                    else
                    {
                        instComentario.transform.GetChild(0).GetChild(3).GetChild(0).name = "bMeGusta-" + listComentariosData.d[i].Codigo + "-" + i;
                        instComentario.transform.GetChild(0).GetChild(3).GetChild(0).GetChild(1).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("bihotza01");
                    }
                    instComentario.transform.GetChild(0).GetChild(3).GetChild(1).GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                    // bComentar-Codigo-i-codUsuario. OnClick copies Codigo and codUsuario into the
                    // reply panel's name.
                    instComentario.transform.GetChild(0).GetChild(3).GetChild(1).name = "bComentar-" + listComentariosData.d[i].Codigo + "-" + i + "-" + listComentariosData.d[i].codUsuario;
                    instComentario.transform.GetChild(0).GetChild(3).GetChild(2).GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                    // bRespuestasPrivolor-Codigo-i. OnClick loads the replies for Codigo into item
                    // i, but only when the reply count label is not "0".
                    instComentario.transform.GetChild(0).GetChild(3).GetChild(2).name = "bRespuestasPrivolor-" + listComentariosData.d[i].Codigo + "-" + i;
                    // The delete button is wired only for the author's own posts when
                    // adminComentarios is set. The -hbc tag tells EliminarPost which container
                    // holds the item.
                    if (user.adminComentarios && listComentariosData.d[i].codUsuario + string.Empty == user.codigo)
                    {
                        instComentario.transform.GetChild(0).GetChild(3).GetChild(3).name = "bEliminarPost-" + listComentariosData.d[i].Codigo + "-" + i + "-hbc";
                        instComentario.transform.GetChild(0).GetChild(3).GetChild(3).GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                    }
                    // SetParent with false keeps the prefab's local layout values rather than its
                    // world position. Posts are appended, so the sibling index equals list index i
                    // when pages are added in order from page 0.
                    instComentario.transform.SetParent(ContainerComentarios.transform, false);
                    // A one-frame pause per post spreads the building over several frames.
                    yield return null;
                }
            }
            else
            {
                // Last page: adds everything from startIndex×10 to the end of the list, or nothing
                // if that start is past the end. Apart from the bounds, and a cache check before
                // downloading the post image, each post is built as in the loop above.
                for (int i = (startIndex) * 10; i < listComentariosData.d.Count; i++)
                {
                    if (user.adminComentarios && listComentariosData.d[i].codUsuario + string.Empty == user.codigo)
                    {
                        instComentario = Instantiate(PrefabComentarioPrivolorEliminar, transform.position, Quaternion.identity);
                    }
                    else
                    {
                        instComentario = Instantiate(PrefabComentarioPrivolor, transform.position, Quaternion.identity);
                    }
                    instComentario.name = "Comentario-" + listComentariosData.d[i].Codigo;
                    string role = string.Empty;
                    if (listComentariosData.d[i].rolecod == 2)
                    {
                        role = "espezialista";

                    }
                    else if (listComentariosData.d[i].rolecod == 1)
                    {
                        role = "ezespezialista";
                    }
                    if (role != string.Empty && listComentariosData.d[i].codUsuario + string.Empty != user.codigo)
                    {
                        instComentario.transform.GetChild(0).GetChild(0).GetChild(0).name = "bUsuario-" + listComentariosData.d[i].codUsuario + "-" + listComentariosData.d[i].EGOERA + "-" + role + "-" + listComentariosData.d[i].EGOERAUNION;
                        instComentario.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Button>().onClick.AddListener(delegate { usuarios.OnClick(); });
                    }

                    if (listComentariosData.d[i].codUsuario == 6)
                    {
                        instComentario.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>("privolor 1");
                    }
                    else
                    {
                        string avatarNombre = listComentariosData.d[i].avatar.Replace("ComIlla", "\"");
                        Sprite spriteToUse = new Sprite();
                        if (avatarNombre == string.Empty)
                        {
                            spriteToUse = principal.spriteToUseDefault;
                        }
                        else if (File.Exists(RutaLocal(avatarNombre)))
                        {

                            byte[] pngBytes = File.ReadAllBytes(RutaLocal(avatarNombre));
                            var tex = new Texture2D(8, 8);
                            // Load data into the texture. 
                            ImageConversion.LoadImage(tex, pngBytes);
                            spriteToUse = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0), 100.0f);
                        }
                        else
                        {
                            string pathUsu = user.mainPathImagenes + "idcontent/usuarios/" + avatarNombre;

                            WWW wwN = new WWW(pathUsu);
                            yield return wwN;
                            if (wwN.error == null)
                            {
                                try
                                {
                                    Texture2D texN;
                                    try
                                    {
                                        texN = new Texture2D(wwN.texture.width, wwN.texture.height, TextureFormat.RGB24, false);
                                        wwN.LoadImageIntoTexture(texN);
                                    }
                                    catch { texN = new Texture2D(wwN.texture.width, wwN.texture.height, TextureFormat.ARGB32, false); wwN.LoadImageIntoTexture(texN); }
                                    byte[] bytes = texN.EncodeToPNG();
                                    GuardarLocal(avatarNombre, bytes);
                                    wwN.Dispose();
                                    wwN = null;
                                    spriteToUse = Sprite.Create(texN, new Rect(0, 0, texN.width, texN.height), new Vector2(0, 0), 100.0f);
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                spriteToUse = principal.spriteToUseDefault;
                            }

                        }
                        instComentario.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                    }

                    instComentario.transform.GetChild(0).GetChild(0).GetChild(1).GetComponent<Text>().text = listComentariosData.d[i].nombre;

                    string argKomenIzen = string.Empty;
                    if (listComentariosData.d[i].Imagen != string.Empty)
                    {
                        argKomenIzen = user.mainPathImagenes + "idcontent/comentarios/" + listComentariosData.d[i].Imagen.Replace("ComIlla", "\"");
                        instComentario.transform.GetChild(0).GetChild(1).GetChild(0).gameObject.SetActive(true);

                        // Post images are cached by file name only (Path.GetFileName), so two
                        // server paths ending in the same name share one cache file.
                        if (File.Exists(RutaLocal(Path.GetFileName(listComentariosData.d[i].Imagen.Replace("ComIlla", "\"")))))
                        {
                            byte[] pngBytes = File.ReadAllBytes(RutaLocal(Path.GetFileName(listComentariosData.d[i].Imagen.Replace("ComIlla", "\""))));
                            var tex = new Texture2D(8, 8);
                            // Load data into the texture. 
                            ImageConversion.LoadImage(tex, pngBytes);
                            Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0), 100.0f);
                            instComentario.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().sprite = sprite;
                            instComentario.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                            instComentario.transform.GetChild(0).GetChild(1).GetChild(0).name = "bFoto-" + listComentariosData.d[i].Imagen.Replace("ComIlla", "\"");
                            instComentario.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().preserveAspect = true;
                        }
                        else
                        {
                            WWW www = new WWW(argKomenIzen);
                            yield return www;
                            if (www.error == null)
                            {
                                try
                                {
                                    Texture2D tex;
                                    try
                                    {
                                        tex = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
                                        www.LoadImageIntoTexture(tex);
                                    }
                                    catch { tex = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false); www.LoadImageIntoTexture(tex); }
                                    byte[] bytes = tex.EncodeToPNG();
                                    GuardarLocal(Path.GetFileName(listComentariosData.d[i].Imagen.Replace("ComIlla", "\"")), bytes);
                                    www.Dispose();
                                    www = null;
                                    Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0), 100.0f);
                                    instComentario.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().sprite = sprite;
                                    instComentario.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                                    instComentario.transform.GetChild(0).GetChild(1).GetChild(0).name = "bFoto-" + listComentariosData.d[i].Imagen.Replace("ComIlla", "\"");
                                    instComentario.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().preserveAspect = true;

                                }
                                catch (Exception e)
                                {
                                }
                            }
                            else
                            {
                                instComentario.transform.GetChild(0).GetChild(1).GetChild(0).gameObject.SetActive(false);
                                Destroy(instComentario.transform.GetChild(0).GetChild(1).GetChild(0).gameObject);
                            }
                        }
                    }
                    else
                    {
                        instComentario.transform.GetChild(0).GetChild(1).GetChild(0).gameObject.SetActive(false);
                        Destroy(instComentario.transform.GetChild(0).GetChild(1).GetChild(0).gameObject);
                    }

                    instComentario.transform.GetChild(0).GetChild(1).GetChild(instComentario.transform.GetChild(0).GetChild(1).childCount - 1).GetComponent<TextMeshProUGUI>().SetText(listComentariosData.d[i].Comentario.Replace("ComIlla", "'").Replace("saltoLinea", Environment.NewLine));


                    if (listComentariosData.d[i].Link != string.Empty)
                    {
                        instComentario.transform.GetChild(0).GetChild(2).GetChild(0).GetComponent<TextMeshProUGUI>().SetText(listComentariosData.d[i].Link.Replace("ComIlla", "\""));
                        instComentario.transform.GetChild(0).GetChild(2).GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                        instComentario.transform.GetChild(0).GetChild(2).name = "bLink-" + i;
                    }
                    else
                    {
                        Destroy(instComentario.transform.GetChild(0).GetChild(2).gameObject);
                    }

                    instComentario.transform.GetChild(0).GetChild(3).GetChild(0).GetChild(0).GetComponent<Text>().text = listComentariosData.d[i].MeGustas + string.Empty;
                    instComentario.transform.GetChild(0).GetChild(3).GetChild(2).GetChild(0).GetChild(0).GetComponent<Text>().text = listComentariosData.d[i].Respuestas + string.Empty;
                    instComentario.transform.GetChild(0).GetChild(3).GetChild(0).GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                    if (listComentariosData.d[i].nikMegusta > 0)
                    {
                        instComentario.transform.GetChild(0).GetChild(3).GetChild(0).name = "bNoMeGusta-" + listComentariosData.d[i].Codigo + "-" + i;
                        instComentario.transform.GetChild(0).GetChild(3).GetChild(0).GetChild(1).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("bihotza02");
                    }
                    else
                    {
                        instComentario.transform.GetChild(0).GetChild(3).GetChild(0).name = "bMeGusta-" + listComentariosData.d[i].Codigo + "-" + i;
                        instComentario.transform.GetChild(0).GetChild(3).GetChild(0).GetChild(1).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("bihotza01");
                    }
                    instComentario.transform.GetChild(0).GetChild(3).GetChild(1).GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                    instComentario.transform.GetChild(0).GetChild(3).GetChild(1).name = "bComentar-" + listComentariosData.d[i].Codigo + "-" + i + "-" + listComentariosData.d[i].codUsuario;
                    instComentario.transform.GetChild(0).GetChild(3).GetChild(2).GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                    instComentario.transform.GetChild(0).GetChild(3).GetChild(2).name = "bRespuestasPrivolor-" + listComentariosData.d[i].Codigo + "-" + i;
                    if (user.adminComentarios && listComentariosData.d[i].codUsuario + string.Empty == user.codigo)
                    {
                        instComentario.transform.GetChild(0).GetChild(3).GetChild(3).name = "bEliminarPost-" + listComentariosData.d[i].Codigo + "-" + i + "-hbc";
                        instComentario.transform.GetChild(0).GetChild(3).GetChild(3).GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                    }
                    instComentario.transform.SetParent(ContainerComentarios.transform, false);
                    yield return null;
                }
            }
        }
        amaituta++;
    }

    public IEnumerator loadComentariosTodos(int startIndex)
    {
        UnityWebRequest wloadComentarios = UnityWebRequest.Get(user.mainPath + "Get_comentarios_todos?codUsuario=" + user.codigo);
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

        
        yield return listComentariosDataTodos = JsonUtility.FromJson<DataComentarios>(temp);
        if (listComentariosDataTodos != null)
        {
            if (startIndex == 0)
            {
                skrolZenbTod = 1;
                for (int i = 0; i < ContainerComentariosTodos.transform.childCount; i++)
                {
                    Destroy(ContainerComentariosTodos.transform.GetChild(i).gameObject);
                }
            }
            GameObject instComentario;
            if (listComentariosDataTodos.d.Count > (startIndex)*10+10)
            {

                for (int i = (startIndex)*10; i < (startIndex) * 10 + 10; i++)
                {
                    if (user.adminComentarios || listComentariosDataTodos.d[i].codUsuario + string.Empty == user.codigo)
                    {
                        instComentario = Instantiate(PrefabComentarioPrivolorEliminar, transform.position, Quaternion.identity);
                    }
                    else
                    {
                        instComentario = Instantiate(PrefabComentarioPrivolorTodos, transform.position, Quaternion.identity);
                    }
                    instComentario.name = "Comentario-" + listComentariosDataTodos.d[i].Codigo;
                    string role = string.Empty;
                    if (listComentariosDataTodos.d[i].rolecod == 2)
                    {
                        role = "espezialista";

                    }
                    else if (listComentariosDataTodos.d[i].rolecod == 1)
                    {
                        role = "ezespezialista";
                    }
                    // The avatar becomes a profile button only for others with role 1 or 2. Adding
                    // the listener before the rename makes no difference, because the name is read
                    // at click time.
                    if (role != string.Empty && listComentariosDataTodos.d[i].codUsuario + string.Empty != user.codigo)
                    {
                        instComentario.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Button>().onClick.AddListener(delegate { usuarios.OnClick(); });
                        instComentario.transform.GetChild(0).GetChild(0).GetChild(0).name = "bUsuario-" + listComentariosDataTodos.d[i].codUsuario + "-" + listComentariosDataTodos.d[i].EGOERA + "-" + role + "-" + listComentariosDataTodos.d[i].EGOERAUNION;
                    }
                    
                    if (listComentariosDataTodos.d[i].codUsuario == 6)
                    {
                        instComentario.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>("privolor 1");
                    }
                    else
                    {
                        string avatarNombre = listComentariosDataTodos.d[i].avatar;
                        Sprite spriteToUse = new Sprite();
                        if (avatarNombre == string.Empty)
                        {
                            spriteToUse = principal.spriteToUseDefault;
                        }
                        else
                        {
                            if (File.Exists(RutaLocal(avatarNombre)))
                            {

                                byte[] pngBytes = File.ReadAllBytes(RutaLocal(avatarNombre));
                                var tex = new Texture2D(8, 8);
                                // Load data into the texture. 
                                ImageConversion.LoadImage(tex, pngBytes);
                                spriteToUse = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0), 100.0f);
                            }
                            string pathUsu = user.mainPathImagenes + "idcontent/usuarios/" + listComentariosDataTodos.d[i].avatar.Replace("ComIlla", "\"");
                            WWW wwN = new WWW(pathUsu);
                            yield return wwN;
                            if (wwN.error == null)
                            {
                                try
                                {
                                    Texture2D texN;
                                    try
                                    {
                                        texN = new Texture2D(wwN.texture.width, wwN.texture.height, TextureFormat.RGB24, false);
                                        wwN.LoadImageIntoTexture(texN);
                                    }
                                    catch { texN = new Texture2D(wwN.texture.width, wwN.texture.height, TextureFormat.ARGB32, false); wwN.LoadImageIntoTexture(texN); }
                                    byte[] bytes = texN.EncodeToPNG();
                                    GuardarLocal(avatarNombre, bytes);
                                    wwN.Dispose();
                                    wwN = null;
                                    spriteToUse = Sprite.Create(texN, new Rect(0, 0, texN.width, texN.height), new Vector2(0, 0), 100.0f);
                                }
                                catch (Exception e)
                                {
                                }
                            }
                            else
                            {
                                spriteToUse = principal.spriteToUseDefault;
                            }




                        }
                        instComentario.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                    }
                    if (listComentariosDataTodos != null)
                    {
                        instComentario.transform.GetChild(0).GetChild(0).GetChild(1).GetComponent<Text>().text = listComentariosDataTodos.d[i].nombre;
                       

                        string argKomunezIzen = string.Empty;
                        if (listComentariosDataTodos.d[i].Imagen != string.Empty)
                        {
                            argKomunezIzen = user.mainPathImagenes + "idcontent/comentarios/" + listComentariosDataTodos.d[i].Imagen.Replace("ComIlla", "\"");
                            instComentario.transform.GetChild(0).GetChild(1).GetChild(0).gameObject.SetActive(true);
                            if (File.Exists(RutaLocal(Path.GetFileName(listComentariosDataTodos.d[i].Imagen.Replace("ComIlla", "\"")))))
                            {
                                byte[] pngBytes = File.ReadAllBytes(RutaLocal(Path.GetFileName(listComentariosDataTodos.d[i].Imagen.Replace("ComIlla", "\""))));
                                var tex = new Texture2D(8, 8);
                                // Load data into the texture. 
                                ImageConversion.LoadImage(tex, pngBytes);
                                Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0), 100.0f);
                                instComentario.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().sprite = sprite;
                                instComentario.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                                instComentario.transform.GetChild(0).GetChild(1).GetChild(0).name = "bFoto-" + listComentariosDataTodos.d[i].Imagen.Replace("ComIlla", "\"");
                                instComentario.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().preserveAspect = true;
                            }
                            else
                            {
                                WWW www = new WWW(argKomunezIzen);
                                yield return www;
                                if (www.error == null)
                                {
                                    try
                                    {
                                        Texture2D tex;
                                        try
                                        {
                                            tex = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
                                            www.LoadImageIntoTexture(tex);
                                        }
                                        catch { tex = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false); www.LoadImageIntoTexture(tex); }
                                        byte[] bytes = tex.EncodeToPNG();
                                        GuardarLocal(Path.GetFileName(listComentariosDataTodos.d[i].Imagen.Replace("ComIlla", "\"")), bytes);
                                        www.Dispose();
                                        www = null;
                                        Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0), 100.0f);
                                        instComentario.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().sprite = sprite;
                                        instComentario.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                                        instComentario.transform.GetChild(0).GetChild(1).GetChild(0).name = "bFoto-" + listComentariosDataTodos.d[i].Imagen.Replace("ComIlla", "\"");
                                        instComentario.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().preserveAspect = true;
                                    }
                                    catch { }
                                }
                                else
                                {
                                    instComentario.transform.GetChild(0).GetChild(1).GetChild(0).gameObject.SetActive(false);
                                    Destroy(instComentario.transform.GetChild(0).GetChild(1).GetChild(0).gameObject);
                                }
                            }
                        }
                        else
                        {
                            instComentario.transform.GetChild(0).GetChild(1).GetChild(0).gameObject.SetActive(false);
                            Destroy(instComentario.transform.GetChild(0).GetChild(1).GetChild(0).gameObject);
                        }

                        instComentario.transform.GetChild(0).GetChild(1).GetChild(instComentario.transform.GetChild(0).GetChild(1).childCount - 1).GetComponent<TextMeshProUGUI>().SetText(listComentariosDataTodos.d[i].Comentario.Replace("ComIlla", "'").Replace("saltoLinea", Environment.NewLine));


                        if (listComentariosDataTodos.d[i].Link != string.Empty)
                        {
                            instComentario.transform.GetChild(0).GetChild(2).GetChild(0).GetComponent<TextMeshProUGUI>().SetText(listComentariosDataTodos.d[i].Link.Replace("ComIlla", "\""));
                            instComentario.transform.GetChild(0).GetChild(2).GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                            // bLinkTodos-i makes OnClick read the link from
                            // listComentariosDataTodos instead of the Privolor list.
                            instComentario.transform.GetChild(0).GetChild(2).name = "bLinkTodos-" + i;
                        }
                        else
                        {
                            Destroy(instComentario.transform.GetChild(0).GetChild(2).gameObject);
                        }

                        instComentario.transform.GetChild(0).GetChild(3).GetChild(0).GetChild(0).GetComponent<Text>().text = listComentariosDataTodos.d[i].MeGustas + string.Empty;
                        instComentario.transform.GetChild(0).GetChild(3).GetChild(2).GetChild(0).GetChild(0).GetComponent<Text>().text = listComentariosDataTodos.d[i].Respuestas + string.Empty;
                        instComentario.transform.GetChild(0).GetChild(3).GetChild(0).GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                        if (listComentariosDataTodos.d[i].nikMegusta > 0)
                        {
                            instComentario.transform.GetChild(0).GetChild(3).GetChild(0).name = "bNoMeGustaTodos-" + listComentariosDataTodos.d[i].Codigo + "-" + i;
                            instComentario.transform.GetChild(0).GetChild(3).GetChild(0).GetChild(1).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("bihotza02");
                        }
                        else
                        {
                            instComentario.transform.GetChild(0).GetChild(3).GetChild(0).name = "bMeGustaTodos-" + listComentariosDataTodos.d[i].Codigo + "-" + i;
                            instComentario.transform.GetChild(0).GetChild(3).GetChild(0).GetChild(1).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("bihotza01");
                        }
                        instComentario.transform.GetChild(0).GetChild(3).GetChild(1).GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                        instComentario.transform.GetChild(0).GetChild(3).GetChild(1).name = "bComentar-" + listComentariosDataTodos.d[i].Codigo + "-" + i + "-" + listComentariosDataTodos.d[i].codUsuario;
                        instComentario.transform.GetChild(0).GetChild(3).GetChild(2).GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                        instComentario.transform.GetChild(0).GetChild(3).GetChild(2).name = "bRespuestasTodos-" + listComentariosDataTodos.d[i].Codigo + "-" + i;
                        // Here the delete button is wired for the author's own posts without
                        // checking adminComentarios. The -tod tag sends EliminarPost to
                        // ContainerComentariosTodos.
                        if (listComentariosDataTodos.d[i].codUsuario + string.Empty == user.codigo)
                        {
                            instComentario.transform.GetChild(0).GetChild(3).GetChild(3).name = "bEliminarPost-" + listComentariosDataTodos.d[i].Codigo + "-" + i + "-tod";
                            instComentario.transform.GetChild(0).GetChild(3).GetChild(3).GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                        }
                        instComentario.transform.SetParent(ContainerComentariosTodos.transform, false);
                    }
                    yield return null;
                }
            }
            else
            {
                for (int i = (startIndex)*10; i < listComentariosDataTodos.d.Count; i++)
                {
                    if(user.adminComentarios && listComentariosDataTodos.d[i].codUsuario + string.Empty == user.codigo)
                    {
                        instComentario = Instantiate(PrefabComentarioPrivolorEliminar, transform.position, Quaternion.identity);
                    }
                    else
                    {
                        instComentario = Instantiate(PrefabComentarioPrivolorTodos, transform.position, Quaternion.identity);
                    }
                    instComentario.name = "Comentario-" + listComentariosDataTodos.d[i].Codigo;
                    UnityWebRequest wlagunEgoera = UnityWebRequest.Get(user.mainPath + "lagun_egoera?codUsuario=" + user.codigo + "&codAmigo=" + listComentariosDataTodos.d[i].codUsuario);
                    string role = string.Empty;
                    if (listComentariosDataTodos.d[i].rolecod == 2)
                    {
                        role = "espezialista";

                    }
                    else if (listComentariosDataTodos.d[i].rolecod == 1)
                    {
                        role = "ezespezialista";
                    }
                    if (role != string.Empty && listComentariosDataTodos.d[i].codUsuario + string.Empty != user.codigo)
                    {
                        instComentario.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Button>().onClick.AddListener(delegate { usuarios.OnClick(); });
                        instComentario.transform.GetChild(0).GetChild(0).GetChild(0).name = "bUsuario-" + listComentariosDataTodos.d[i].codUsuario + "-" + listComentariosDataTodos.d[i].EGOERA + "-" + role + "-" + listComentariosDataTodos.d[i].EGOERAUNION;
                    }
                    if (listComentariosDataTodos.d[i].codUsuario == 6)
                    {
                        instComentario.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>("privolor 1");
                    }
                    else
                    {
                        string avatarNombre = listComentariosDataTodos.d[i].avatar;
                        Sprite spriteToUse = new Sprite();
                        if (avatarNombre == string.Empty)
                        {
                            spriteToUse = principal.spriteToUseDefault;
                        }
                        else if (File.Exists(RutaLocal(avatarNombre)))
                        {

                            byte[] pngBytes = File.ReadAllBytes(RutaLocal(avatarNombre));
                            var tex = new Texture2D(8, 8);
                            // Load data into the texture. 
                            ImageConversion.LoadImage(tex, pngBytes);
                            spriteToUse = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0), 100.0f);
                        }
                        else
                        {
                            string pathUsu = user.mainPathImagenes + "idcontent/usuarios/" + avatarNombre.Replace("ComIlla", "\"");
                            WWW wwN = new WWW(pathUsu);
                            yield return wwN;
                            if (wwN.error == null)
                            {
                                try
                                {
                                    Texture2D texN;
                                    try
                                    {
                                        texN = new Texture2D(wwN.texture.width, wwN.texture.height, TextureFormat.RGB24, false);
                                        wwN.LoadImageIntoTexture(texN);
                                    }
                                    catch { texN = new Texture2D(wwN.texture.width, wwN.texture.height, TextureFormat.ARGB32, false); wwN.LoadImageIntoTexture(texN); }
                                    byte[] bytes = texN.EncodeToPNG();
                                    GuardarLocal(avatarNombre, bytes);
                                    wwN.Dispose();
                                    wwN = null;
                                    spriteToUse = Sprite.Create(texN, new Rect(0, 0, texN.width, texN.height), new Vector2(0, 0), 100.0f);
                                }
                                catch { }
                            }
                            else
                            {
                                spriteToUse = principal.spriteToUseDefault;
                            }
                        }
                        instComentario.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().sprite = spriteToUse;
                    }
                    instComentario.transform.GetChild(0).GetChild(0).GetChild(1).GetComponent<Text>().text = listComentariosDataTodos.d[i].nombre;

                    string argKomunezIzen = string.Empty;
                    if (listComentariosDataTodos.d[i].Imagen != string.Empty)
                    {
                        argKomunezIzen = user.mainPathImagenes + "idcontent/comentarios/" + listComentariosDataTodos.d[i].Imagen.Replace("ComIlla", "\"");
                        instComentario.transform.GetChild(0).GetChild(1).GetChild(0).gameObject.SetActive(true);
                        // The cache lookup here uses the raw image's file name. The other places first
                        // replace "ComIlla" with a quote, so names containing that marker map to a
                        // different cache file.
                        if (File.Exists(RutaLocal(Path.GetFileName(listComentariosDataTodos.d[i].Imagen))))
                        {
                            byte[] pngBytes = File.ReadAllBytes(RutaLocal(Path.GetFileName(listComentariosDataTodos.d[i].Imagen)));
                            var tex = new Texture2D(8, 8);
                            // Load data into the texture. 
                            ImageConversion.LoadImage(tex, pngBytes);
                            Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0), 100.0f);
                            instComentario.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().sprite = sprite;
                            instComentario.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                            instComentario.transform.GetChild(0).GetChild(1).GetChild(0).name = "bFoto-" + listComentariosDataTodos.d[i].Imagen.Replace("ComIlla", "\"");
                            instComentario.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().preserveAspect = true;
                        }
                        else
                        {

                            WWW www = new WWW(argKomunezIzen);
                            yield return www;
                            if (www.error == null)
                            {
                                try
                                {
                                    Texture2D tex;
                                    try
                                    {
                                        tex = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
                                        www.LoadImageIntoTexture(tex);
                                    }
                                    catch { tex = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false); www.LoadImageIntoTexture(tex); }
                                    byte[] bytes = tex.EncodeToPNG();
                                    GuardarLocal(Path.GetFileName(listComentariosDataTodos.d[i].Imagen), bytes);
                                    www.Dispose();
                                    www = null;
                                    Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0), 100.0f);

                                    instComentario.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().sprite = sprite;
                                    instComentario.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                                    instComentario.transform.GetChild(0).GetChild(1).GetChild(0).name = "bFoto-" + listComentariosDataTodos.d[i].Imagen.Replace("ComIlla", "\"");
                                    instComentario.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>().preserveAspect = true;
                                }
                                catch (Exception e)
                                {
                                }
                            }
                            else
                            {
                                instComentario.transform.GetChild(0).GetChild(1).GetChild(0).gameObject.SetActive(false);
                                Destroy(instComentario.transform.GetChild(0).GetChild(1).GetChild(0).gameObject);
                            }

                        }
                    }
                    else
                    {
                        instComentario.transform.GetChild(0).GetChild(1).GetChild(0).gameObject.SetActive(false);
                        Destroy(instComentario.transform.GetChild(0).GetChild(1).GetChild(0).gameObject);
                    }

                    instComentario.transform.GetChild(0).GetChild(1).GetChild(instComentario.transform.GetChild(0).GetChild(1).childCount - 1).GetComponent<TextMeshProUGUI>().SetText(listComentariosDataTodos.d[i].Comentario.Replace("ComIlla", "'").Replace("saltoLinea", Environment.NewLine));


                    if (listComentariosDataTodos.d[i].Link != string.Empty)
                    {
                        instComentario.transform.GetChild(0).GetChild(2).GetChild(0).GetComponent<TextMeshProUGUI>().SetText(listComentariosDataTodos.d[i].Link.Replace("ComIlla", "\""));
                        instComentario.transform.GetChild(0).GetChild(2).GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                        instComentario.transform.GetChild(0).GetChild(2).name = "bLinkTodos-" + i;
                    }
                    else
                    {
                        Destroy(instComentario.transform.GetChild(0).GetChild(2).gameObject);
                    }

                    instComentario.transform.GetChild(0).GetChild(3).GetChild(0).GetChild(0).GetComponent<Text>().text = listComentariosDataTodos.d[i].MeGustas + string.Empty;
                    instComentario.transform.GetChild(0).GetChild(3).GetChild(2).GetChild(0).GetChild(0).GetComponent<Text>().text = listComentariosDataTodos.d[i].Respuestas + string.Empty;
                    instComentario.transform.GetChild(0).GetChild(3).GetChild(0).GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                    if (listComentariosDataTodos.d[i].nikMegusta > 0)
                    {
                        instComentario.transform.GetChild(0).GetChild(3).GetChild(0).name = "bNoMeGustaTodos-" + listComentariosDataTodos.d[i].Codigo + "-" + i;
                        instComentario.transform.GetChild(0).GetChild(3).GetChild(0).GetChild(1).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("bihotza02");
                    }
                    else
                    {
                        instComentario.transform.GetChild(0).GetChild(3).GetChild(0).name = "bMeGustaTodos-" + listComentariosDataTodos.d[i].Codigo + "-" + i;
                        instComentario.transform.GetChild(0).GetChild(3).GetChild(0).GetChild(1).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("bihotza01");
                    }
                    instComentario.transform.GetChild(0).GetChild(3).GetChild(1).GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                    instComentario.transform.GetChild(0).GetChild(3).GetChild(1).name = "bComentar-" + listComentariosDataTodos.d[i].Codigo + "-" + i + "-" + listComentariosDataTodos.d[i].codUsuario;
                    instComentario.transform.GetChild(0).GetChild(3).GetChild(2).GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                    instComentario.transform.GetChild(0).GetChild(3).GetChild(2).name = "bRespuestasTodos-" + listComentariosDataTodos.d[i].Codigo + "-" + i;
                    if (listComentariosDataTodos.d[i].codUsuario + string.Empty == user.codigo)
                    {
                        instComentario.transform.GetChild(0).GetChild(3).GetChild(3).name = "bEliminarPost-" + listComentariosDataTodos.d[i].Codigo + "-" + i + "-tod";
                        instComentario.transform.GetChild(0).GetChild(3).GetChild(3).GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                    }
                    instComentario.transform.SetParent(ContainerComentariosTodos.transform, false);
                    yield return null;
                }
            }
        }
    }

    /// <summary>
    /// Sets two fixed images on PanelHomePrivolor from Resources and counts one finished load in
    /// amaituta. It makes no network call.
    /// </summary>
    public void loadHomePrivolor()
    {
        PanelHomePrivolor.transform.GetChild(2).GetChild(0).GetChild(2).GetComponent<Image>().sprite = Resources.Load<Sprite>("privolor-avatar");
        PanelHomePrivolor.transform.GetChild(2).GetComponent<Image>().sprite = Resources.Load<Sprite>("argazki02");
        amaituta++;
    }

    /// <summary>
    /// Rebuilds the reply list of post k, found by sibling index in the feed that non selects
    /// ("privolor" selects the organisation feed; anything else selects all members). Replies go
    /// under child 1 of the post item.
    /// </summary>
    private IEnumerator loadRespuestas(int codigo, int k, string non)
    {
        GameObject container;
        if (non == "privolor")
        {
            container = ContainerComentarios;
        }
        else
        {
            container = ContainerComentariosTodos;
        }
        // Replies come from Get_respuestas for the post code. They are cleaned with the same steps
        // as the feeds before parsing into listRespuestasData.
        UnityWebRequest wloadComentarios = UnityWebRequest.Get(user.mainPath + "Get_respuestas?codigo=" + codigo+"&codUsuario="+user.codigo);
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
            // Old replies in the item's reply list are destroyed first, so loading again does not
            // duplicate them.
            for (int i = 0; i < container.transform.GetChild(k).GetChild(1).childCount; i++)
            {
                Destroy(container.transform.GetChild(k).GetChild(1).GetChild(i).gameObject);
            }
            for (int i = 0; i < listRespuestasData.d.Count; i++)
            {
                // The user's own replies get the prefab with a delete button named
                // bEzabatuRespuesta-replyCodigo-k-postCodigo-non. OnClick copies those four fields
                // into the popup's name for EliminarRespuesta.
                if ((listRespuestasData.d[i].codUsuario + string.Empty == user.codigo))
                {
                    instRespuesta = Instantiate(PrefabRespuestaEliminar, transform.position, Quaternion.identity);
                    instRespuesta.transform.GetChild(0).GetChild(2).name = "bEzabatuRespuesta-" + listRespuestasData.d[i].codigo + "-" + k + "-" + codigo + "-" + non;
                    instRespuesta.transform.GetChild(0).GetChild(2).GetComponent<Button>().onClick.AddListener(delegate { OnClick(); });
                }
                else
                {
                    instRespuesta = Instantiate(PrefabRespuesta, transform.position, Quaternion.identity);
                }

                // Reply text turns ComIlla into a double quote, while post text turns it into a
                // single quote.
                instRespuesta.transform.GetChild(0).GetComponent<TextMeshProUGUI>().SetText(listRespuestasData.d[i].Respuesta.Replace("ComIlla", "\"").Replace("saltoLinea", Environment.NewLine));
                string role = string.Empty;
                if (listRespuestasData.d[i].rolecod == 2)
                {
                    role = "espezialista";

                }
                else if (listRespuestasData.d[i].rolecod == 1)
                {
                    role = "ezespezialista";
                }
                if (role != string.Empty && listRespuestasData.d[i].codUsuario + string.Empty != user.codigo)
                {
                    instRespuesta.transform.GetChild(0).GetChild(0).name = "bUsuario-" + (listRespuestasData.d[i].codUsuario) + "-" + listRespuestasData.d[i].EGOERA + "-" + role + "-" + listRespuestasData.d[i].EGOERAUNION;
                    instRespuesta.transform.GetChild(0).GetChild(0).GetComponent<Button>().onClick.AddListener(delegate { usuarios.OnClick(); });
                }

                string argKomunezIzen = string.Empty;
                // Avatars are handled as for posts, except that the image goes on the reply's
                // child 0 itself and a failed download shows the default sprite.
                if (listRespuestasData.d[i].avatar != string.Empty)
                {
                    argKomunezIzen = user.mainPathImagenes + "idcontent/usuarios/" + listRespuestasData.d[i].avatar;
                    if (File.Exists(RutaLocal(listRespuestasData.d[i].avatar.Replace("ComIlla", "\""))))
                    {
                        byte[] pngBytes = File.ReadAllBytes(RutaLocal(listRespuestasData.d[i].avatar.Replace("ComIlla", "\"")));
                        var tex = new Texture2D(8, 8);
                        // Load data into the texture. 
                        ImageConversion.LoadImage(tex, pngBytes);
                        Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0), 100.0f);
                        instRespuesta.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = sprite;
                    }
                    else
                    {
                        WWW www = new WWW(argKomunezIzen);
                        yield return www;
                        if (www.error == null)
                        {
                            Texture2D tex;
                            try
                            {
                                tex = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
                                www.LoadImageIntoTexture(tex);
                            }
                            catch { tex = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false); www.LoadImageIntoTexture(tex); }
                            byte[] bytes = tex.EncodeToPNG();
                            GuardarLocal(listRespuestasData.d[i].avatar, bytes);
                            Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0), 100.0f);
                            instRespuesta.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = sprite;
                        }
                        else
                        {
                            instRespuesta.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
                        }
                    }
                }
                else
                {
                    instRespuesta.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = principal.spriteToUseDefault;
                }
                // Replies are parented to child 1 of item k, the list whose entries LateUpdate
                // gives a minimum height.
                instRespuesta.transform.SetParent(container.transform.GetChild(k).GetChild(1), false);
            }
        }
        yield return null;
    }

    /// <summary>
    /// Likes a post and then updates the button in the organisation feed. comentario is both the
    /// list index and the sibling index in ContainerComentarios. The server response is not
    /// checked, so the UI always shows the like.
    /// </summary>
    private IEnumerator setMegusta(string codigo, string comentario)
    {
        UnityWebRequest wsetMegusta = UnityWebRequest.Get(user.mainPath + "Set_MeGusta?codUsuario=" + user.codigo + "&codComentario=" + codigo + string.Empty);
        yield return wsetMegusta.SendWebRequest();
        // The like button is child 0 of the action row, which is the body's last child. It is
        // renamed bNoMeGusta with the same code and index so the next click unlikes, and its icon
        // switches to bihotza02.
        ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).childCount - 1).GetChild(0).name = "bNoMeGusta-" + codigo + "-" + comentario;
        ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).childCount - 1).GetChild(0).GetChild(1).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("bihotza02");
        // The count is read back from the label and raised by one, so "4" becomes "5". int.Parse
        // throws if the label is not a number, and that ends the coroutine.
        ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).childCount - 1).GetChild(0).GetChild(0).GetComponent<Text>().text = (int.Parse(ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).childCount - 1).GetChild(0).GetChild(0).GetComponent<Text>().text) + 1) + string.Empty;
    }

    /// <summary>
    /// Same as setMegusta, for item comentario of ContainerComentariosTodos, renaming the button to
    /// bNoMeGustaTodos.
    /// </summary>
    private IEnumerator setMegustaTodos(string codigo, string comentario)
    {
        UnityWebRequest wsetMegusta = UnityWebRequest.Get(user.mainPath + "Set_MeGusta?codUsuario=" + user.codigo + "&codComentario=" + codigo + string.Empty);
        yield return wsetMegusta.SendWebRequest();
        ContainerComentariosTodos.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(ContainerComentariosTodos.transform.GetChild(int.Parse(comentario)).GetChild(0).childCount - 1).GetChild(0).name = "bNoMeGustaTodos-" + codigo + "-" + comentario;
        ContainerComentariosTodos.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(ContainerComentariosTodos.transform.GetChild(int.Parse(comentario)).GetChild(0).childCount - 1).GetChild(0).GetChild(1).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("bihotza02");
        ContainerComentariosTodos.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(ContainerComentariosTodos.transform.GetChild(int.Parse(comentario)).GetChild(0).childCount - 1).GetChild(0).GetChild(0).GetComponent<Text>().text = (int.Parse(ContainerComentariosTodos.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(ContainerComentariosTodos.transform.GetChild(int.Parse(comentario)).GetChild(0).childCount - 1).GetChild(0).GetChild(0).GetComponent<Text>().text) + 1) + string.Empty;
    }

    /// <summary>
    /// Removes the like. It calls Set_NoMeGusta, renames the button back to bMeGusta, shows
    /// bihotza01 and lowers the count by one, so "5" becomes "4". The server's reply is not looked
    /// at.
    /// </summary>
    private IEnumerator setNoMegusta(string codigo, string comentario)
    {
        UnityWebRequest wsetMegusta = UnityWebRequest.Get(user.mainPath + "Set_NoMeGusta?codUsuario=" + user.codigo + "&codComentario=" + codigo + string.Empty);
        yield return wsetMegusta.SendWebRequest();
        ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).childCount - 1).GetChild(0).name = "bMeGusta-" + codigo + "-" + comentario;
        ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).childCount - 1).GetChild(0).GetChild(1).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("bihotza01");
        ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).childCount - 1).GetChild(0).GetChild(0).GetComponent<Text>().text = (int.Parse(ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(comentario)).GetChild(0).childCount - 1).GetChild(0).GetChild(0).GetComponent<Text>().text) - 1) + string.Empty;

    }

    private IEnumerator setNoMegustaTodos(string codigo, string comentario)
    {
        UnityWebRequest wsetMegusta = UnityWebRequest.Get(user.mainPath + "Set_NoMeGusta?codUsuario=" + user.codigo + "&codComentario=" + codigo + string.Empty);
        yield return wsetMegusta.SendWebRequest();
        ContainerComentariosTodos.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(ContainerComentariosTodos.transform.GetChild(int.Parse(comentario)).GetChild(0).childCount - 1).GetChild(0).name = "bMeGustaTodos-" + codigo + "-" + comentario;
        ContainerComentariosTodos.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(ContainerComentariosTodos.transform.GetChild(int.Parse(comentario)).GetChild(0).childCount - 1).GetChild(0).GetChild(1).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("bihotza01");
        ContainerComentariosTodos.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(ContainerComentariosTodos.transform.GetChild(int.Parse(comentario)).GetChild(0).childCount - 1).GetChild(0).GetChild(0).GetComponent<Text>().text = (int.Parse(ContainerComentariosTodos.transform.GetChild(int.Parse(comentario)).GetChild(0).GetChild(ContainerComentariosTodos.transform.GetChild(int.Parse(comentario)).GetChild(0).childCount - 1).GetChild(0).GetChild(0).GetComponent<Text>().text) - 1) + string.Empty;
    }

    
    /// <summary>
    /// Handles every button wired to it. It takes the name of the object the EventSystem has
    /// selected and splits it on '-'. The first field picks the action, and the rest are the codes
    /// and indexes the loaders wrote, so "bMeGusta-42-3" gives "bMeGusta", "42" and "3". An unknown
    /// first field does nothing.
    /// </summary>
    public void OnClick()
    {
        // Every click, whatever its action, first turns push notifications on.
        UTNotifications.Manager.Instance.SetPushNotificationsEnabled(true);
        string b = EventSystem.current.currentSelectedGameObject.name;
        string[] informazioa = b.Split('-');
        switch (informazioa[0])
        {
            case "bInformacion":
                StartCoroutine(informacion.loadInformacion());
                break;
            case "bLink":
                if (listComentariosData.d[int.Parse(informazioa[1])].Link.Contains("http"))
                {
                    Application.OpenURL(listComentariosData.d[int.Parse(informazioa[1])].Link.Replace("ComIlla", "\""));
                }
                else
                {
                    Application.OpenURL("http://" + listComentariosData.d[int.Parse(informazioa[1])].Link.Replace("ComIlla", "\""));
                }
                break;
            case "bLinkTodos":
                if (listComentariosDataTodos.d[int.Parse(informazioa[1])].Link.Contains("http"))
                {
                    Application.OpenURL(listComentariosDataTodos.d[int.Parse(informazioa[1])].Link.Replace("ComIlla", "\""));
                }
                else
                {
                    Application.OpenURL("http://" + listComentariosDataTodos.d[int.Parse(informazioa[1])].Link.Replace("ComIlla", "\""));
                }
                break;
            case "bMeGusta":
                StartCoroutine(setMegusta(informazioa[1], informazioa[2]));
                break;
            case "bMeGustaTodos":
                StartCoroutine(setMegustaTodos(informazioa[1], informazioa[2]));
                break;
            case "bNoMeGusta":
                StartCoroutine(setNoMegusta(informazioa[1], informazioa[2]));
                break;
            case "bNoMeGustaTodos":
                StartCoroutine(setNoMegustaTodos(informazioa[1], informazioa[2]));
                break;
            case "bRespuestasPrivolor":
                // Replies open only if the post's reply count label is not "0". loadRespuestas
                // then fills child 1 of the item at field 2 and the list is shown. The toggle is
                // renamed bNoRespuestasPrivolor so the next click closes it, and its image becomes
                // sprite hiruki.
                if (ContainerComentarios.transform.GetChild(int.Parse(informazioa[2])).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(informazioa[2])).GetChild(0).childCount - 1).GetChild(2).GetChild(0).GetChild(0).GetComponent<Text>().text != "0")
                {
                    StartCoroutine(loadRespuestas(int.Parse(informazioa[1]), int.Parse(informazioa[2]),"privolor"));
                    ContainerComentarios.transform.GetChild(int.Parse(informazioa[2])).GetChild(1).gameObject.SetActive(true);
                    ContainerComentarios.transform.GetChild(int.Parse(informazioa[2])).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(informazioa[2])).GetChild(0).childCount - 1).GetChild(2).name = "bNoRespuestasPrivolor-" + informazioa[1] + "-" + informazioa[2];
                    ContainerComentarios.transform.GetChild(int.Parse(informazioa[2])).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(informazioa[2])).GetChild(0).childCount - 1).GetChild(2).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("hiruki");
                }
                break;
            case "bRespuestasTodos":
                if (ContainerComentariosTodos.transform.GetChild(int.Parse(informazioa[2])).GetChild(0).GetChild(ContainerComentariosTodos.transform.GetChild(int.Parse(informazioa[2])).GetChild(0).childCount - 1).GetChild(2).GetChild(0).GetChild(0).GetComponent<Text>().text != "0")
                {
                    StartCoroutine(loadRespuestas(int.Parse(informazioa[1]), int.Parse(informazioa[2]), "todos"));
                    ContainerComentariosTodos.transform.GetChild(int.Parse(informazioa[2])).GetChild(1).gameObject.SetActive(true);
                    ContainerComentariosTodos.transform.GetChild(int.Parse(informazioa[2])).GetChild(0).GetChild(ContainerComentariosTodos.transform.GetChild(int.Parse(informazioa[2])).GetChild(0).childCount - 1).GetChild(2).name = "bNoRespuestasTodos-" + informazioa[1] + "-" + informazioa[2];
                    ContainerComentariosTodos.transform.GetChild(int.Parse(informazioa[2])).GetChild(0).GetChild(ContainerComentariosTodos.transform.GetChild(int.Parse(informazioa[2])).GetChild(0).childCount - 1).GetChild(2).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("hiruki");
                }
                break;
            case "bNoRespuestasPrivolor":
                // Closing only hides the reply list and restores the toggle's name and its hiruki
                // 1 sprite. The replies stay in place until the next open reloads them.
                ContainerComentarios.transform.GetChild(int.Parse(informazioa[2])).GetChild(1).gameObject.SetActive(false);
                ContainerComentarios.transform.GetChild(int.Parse(informazioa[2])).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(informazioa[2])).GetChild(0).childCount - 1).GetChild(2).name = "bRespuestasPrivolor-" + informazioa[1] + "-" + informazioa[2];
                ContainerComentarios.transform.GetChild(int.Parse(informazioa[2])).GetChild(0).GetChild(ContainerComentarios.transform.GetChild(int.Parse(informazioa[2])).GetChild(0).childCount - 1).GetChild(2).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("hiruki 1");
                break; 
            case "bNoRespuestasTodos":
                ContainerComentariosTodos.transform.GetChild(int.Parse(informazioa[2])).GetChild(1).gameObject.SetActive(false);
                ContainerComentariosTodos.transform.GetChild(int.Parse(informazioa[2])).GetChild(0).GetChild(ContainerComentariosTodos.transform.GetChild(int.Parse(informazioa[2])).GetChild(0).childCount - 1).GetChild(2).name = "bRespuestasTodos-" + informazioa[1] + "-" + informazioa[2];
                ContainerComentariosTodos.transform.GetChild(int.Parse(informazioa[2])).GetChild(0).GetChild(ContainerComentariosTodos.transform.GetChild(int.Parse(informazioa[2])).GetChild(0).childCount - 1).GetChild(2).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("hiruki 1");
                break;
            case "bPrivolor":
                // Tab switch: the chosen tab's label goes bold with its child 1 shown, the other
                // tab goes normal with child 1 hidden, and PanelPrivolor or PanelTodos is shown to
                // match. Which panel is active also decides which feed LateUpdate extends on
                // scroll.
                PanelHomePrivolor.transform.GetChild(2).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().font = fontNegrita;
                PanelHomePrivolor.transform.GetChild(2).GetChild(0).GetChild(0).GetChild(0).GetChild(1).gameObject.SetActive(true);
                PanelHomePrivolor.transform.GetChild(2).GetChild(0).GetChild(0).GetChild(1).GetChild(1).gameObject.SetActive(false);

                PanelHomePrivolor.transform.GetChild(2).GetChild(0).GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().font = fontNormala;
                PanelPrivolor.SetActive(true);
                PanelTodos.SetActive(false);
                break;
            case "bTodos":
                PanelHomePrivolor.transform.GetChild(2).GetChild(0).GetChild(0).GetChild(1).GetChild(0).GetComponent<Text>().font = fontNegrita;
                PanelHomePrivolor.transform.GetChild(2).GetChild(0).GetChild(0).GetChild(1).GetChild(1).gameObject.SetActive(true);
                PanelHomePrivolor.transform.GetChild(2).GetChild(0).GetChild(0).GetChild(0).GetChild(1).gameObject.SetActive(false);

                PanelHomePrivolor.transform.GetChild(2).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Text>().font = fontNormala;

                PanelPrivolor.SetActive(false);
                PanelTodos.SetActive(true);
                break;
            // bMuro and bUsuarios are recognised and do nothing here.
            case "bMuro":
                break;
            case "bUsuarios":
                break;
            case "bPerfil":
                // Returns the ScrollSnapRect to page 0 before swapping PanelHomePrivolor for
                // PanelHome.
                PanelGeneral.transform.GetChild(0).GetComponent<ScrollSnapRect>().SetPage(0);
                PanelHomePrivolor.gameObject.SetActive(false);
                PanelHome.gameObject.SetActive(true);
                break;
            case "bSiguiente":
                if (informazioa[2].Contains("Todos"))
                {
                    Destroy(ContainerComentariosTodos.transform.GetChild(ContainerComentariosTodos.transform.childCount - 1).gameObject);
                    StartCoroutine(loadComentariosTodos(int.Parse(informazioa[1])));
                }
                else
                {
                    Destroy(ContainerComentarios.transform.GetChild(ContainerComentarios.transform.childCount - 1).gameObject);
                    StartCoroutine(loadComentarios(int.Parse(informazioa[1])));
                }
                break;
            case "bComentar":
                PanelNuevaRespuesta.gameObject.SetActive(true);
                // The reply panel is renamed PanelNuevaRespuesta-Codigo-HBC-codUsuario, so the
                // post code and author code travel in its name.
                PanelNuevaRespuesta.name = "PanelNuevaRespuesta-" + informazioa[1] + "-HBC-"+ informazioa[3];
                break;
            case "bLogOut":
                // All stored preferences are removed and saved before scene 0 is loaded.
                PlayerPrefs.DeleteAll();
                PlayerPrefs.DeleteKey("usuario");
                PlayerPrefs.Save();
                SceneManager.LoadScene(0);
                break;
            case "bComentario":
                PanelNuevoComentario.SetActive(true);
                // Opens the new-post panel and names its accept button bAceptar-True.
                PanelNuevoComentario.transform.GetChild(0).GetChild(4).GetChild(1).name = "bAceptar-True";


                break;
                //Eliminar post


            case "bEliminarPost":
                // Opens the shared popup in post-delete mode. Its name then holds the pending
                // delete as PopUp-postCode-index-tag.
                BotoiakElPost.SetActive(true);
                EliminarPostTXT.gameObject.SetActive(true);
                PopUpTxikia.SetActive(true);
                // The delete button sits three levels below the post item (four in the posts of
                // HomeUsuario and Comentarios, tag hu), so the sibling index of that ancestor is
                // the post's position in its container.
                int j = (informazioa[3] == "hu" ? EventSystem.current.currentSelectedGameObject.transform.parent.parent.parent.parent : EventSystem.current.currentSelectedGameObject.transform.parent.parent.parent).GetSiblingIndex();
                PopUpTxikia.name = "PopUp-" + informazioa[1] + "-" + j + "-"+ informazioa[3];
                break;
            case "bCancelarEliminar":
                BotoiakElPost.SetActive(false);
                EliminarPostTXT.gameObject.SetActive(false);
                PopUpTxikia.SetActive(false);
                break;
            case "bAceptarEliminar":
                // Reads back the popup name set in bEliminarPost, so "PopUp-42-3-hbc" gives
                // EliminarPost(42, 3, "hbc").
                string[] nondik = PopUpTxikia.name.Split('-');
                StartCoroutine(EliminarPost(int.Parse(nondik[1]), int.Parse(nondik[2]), nondik[3]));
                break;

            //Eliminar comentario

            case "bAceptarEliminarRespuesta":
                // The popup name PopUp-reply-k-post-feed becomes EliminarRespuesta(reply, post, k,
                // feed), so "PopUp-88-2-41-privolor" gives (88, 41, 2, "privolor").
                StartCoroutine(EliminarRespuesta(int.Parse(PopUpTxikia.name.Split('-')[1]), int.Parse(PopUpTxikia.name.Split('-')[3]), int.Parse(PopUpTxikia.name.Split('-')[2]), PopUpTxikia.name.Split('-')[4]));
                break;
            case "bCancelarEliminarRespuesta":
                BotoiakElCom.SetActive(false);
                EliminarComTXT.gameObject.SetActive(false);
                PopUpTxikia.SetActive(false);
                break;
            case "bEzabatuRespuesta":
                BotoiakElCom.SetActive(true);
                EliminarComTXT.gameObject.SetActive(true);
                PopUpTxikia.SetActive(true);
                // Keeps the four fields of bEzabatuRespuesta-reply-k-post-feed in the popup's name
                // until the user accepts or cancels.
                PopUpTxikia.name = "PopUp-" + informazioa[1] + "-" + informazioa[2] + "-" + informazioa[3] + "-" + informazioa[4];
                break;
            case "bFoto":
                // The clicked thumbnail, whose sprite is the fallback whenever no large image can
                // be shown.
                GameObject fotoReal = EventSystem.current.currentSelectedGameObject;
                try
                {
                    // Field 1 is the image name from bFoto-<Imagen>. A real name opens
                    // PanelVerFoto with child 2 shown while cargarFotoPopUp loads. An empty name
                    // or "NULL" puts the thumbnail's own sprite in child 1 at once, and so does
                    // the catch when field 1 is missing.
                    if (informazioa[1] != string.Empty && informazioa[1]!= "NULL")
                    {
                        PanelVerFoto.gameObject.SetActive(true);
                        PanelVerFoto.transform.GetChild(1).gameObject.SetActive(false);
                        PanelVerFoto.transform.GetChild(2).gameObject.SetActive(true);
                        // The large image loads in a coroutine, so OnClick returns before it is
                        // shown.
                        StartCoroutine(cargarFotoPopUp(informazioa[1], fotoReal));
                    }
                    else
                    {
                        PanelVerFoto.transform.GetChild(1).GetComponent<Image>().sprite = fotoReal.GetComponent<Image>().sprite;

                        PanelVerFoto.transform.GetChild(1).gameObject.SetActive(true);
                        PanelVerFoto.transform.GetChild(2).gameObject.SetActive(false);
                    }
                }
                catch {
                    PanelVerFoto.transform.GetChild(1).GetComponent<Image>().sprite = fotoReal.GetComponent<Image>().sprite;

                    PanelVerFoto.transform.GetChild(1).gameObject.SetActive(true);
                    PanelVerFoto.transform.GetChild(2).gameObject.SetActive(false);
                }
                break;
            case "bAgenda":
                // Opens the agenda through cargaAgenda.
                StartCoroutine(cargaAgenda());
                break;
            default:
                break;
        }
    }
    //cargar imagen grande popup
    private IEnumerator cargarFotoPopUp(string nombreFoto, GameObject foto)
    {
        // Shows the large version of a post image in PanelVerFoto. The image is cached as its name
        // plus "proba". When not cached, it is fetched from idcontent/comentarios/proba/ on
        // mainPathImagenes, saved, and shown in child 1 with child 2 hidden. If the download
        // fails, the clicked thumbnail's sprite is shown instead.
        if (File.Exists(RutaLocal(nombreFoto + "proba")))
        {

            byte[] pngBytes = File.ReadAllBytes(RutaLocal(nombreFoto + "proba"));
            var tex = new Texture2D(8, 8);
            // Load data into the texture. 
            ImageConversion.LoadImage(tex, pngBytes);
            Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0), 100.0f);
            PanelVerFoto.transform.GetChild(1).GetComponent<Image>().sprite = sprite;
            PanelVerFoto.transform.GetChild(1).gameObject.SetActive(true);
            PanelVerFoto.transform.GetChild(2).gameObject.SetActive(false);

        }
        else
        {
            string argazki = user.mainPathImagenes + "idcontent/comentarios/proba/" + nombreFoto;

            WWW www = new WWW(argazki);
            yield return www;

            if (www.error == null)
            {
                try
                {
                    Texture2D tex;
                    try
                    {
                        tex = new Texture2D(www.texture.width, www.texture.height, TextureFormat.RGB24, false);
                        www.LoadImageIntoTexture(tex);
                    }
                    catch { tex = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false); www.LoadImageIntoTexture(tex); }
                    byte[] bytes = tex.EncodeToPNG();
                    GuardarLocal(nombreFoto + "proba", bytes);
                    www.Dispose();
                    www = null;
                    Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0), 100.0f);

                    PanelVerFoto.transform.GetChild(1).GetComponent<Image>().sprite = sprite;

                    PanelVerFoto.transform.GetChild(1).gameObject.SetActive(true);
                    PanelVerFoto.transform.GetChild(2).gameObject.SetActive(false);
                }
                catch
                {
                }
            }
            else
            {
                PanelVerFoto.transform.GetChild(1).GetComponent<Image>().sprite = foto.GetComponent<Image>().sprite;

                PanelVerFoto.transform.GetChild(1).gameObject.SetActive(true);
                PanelVerFoto.transform.GetChild(2).gameObject.SetActive(false);
            }
        }

    }

    /// <summary>
    /// Maps a file name to a full path inside Application.persistentDataPath, or null. The folder
    /// is normalised to end in one separator, and the resolved path must start with it. With folder
    /// /data/app, "a.png" gives /data/app/a.png, while "../b.png" (resolving to /data/b.png) and
    /// "../app2/c" (resolving to /data/app2/c) both give null. A name that makes GetFullPath throw
    /// also gives null.
    /// </summary>
    private string RutaLocal(string nombre)
    {
        try
        {
            string carpeta = Path.GetFullPath(Application.persistentDataPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string ruta = Path.GetFullPath(Application.persistentDataPath + "/" + nombre);
            // Ordinal comparison, so any difference in letter case counts as outside the folder.
            return ruta.StartsWith(carpeta, StringComparison.Ordinal) ? ruta : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Writes the bytes to RutaLocal(nombre), replacing any file already there, and does nothing
    /// when RutaLocal gives null. File.Exists returns false for a null path, so such images are
    /// downloaded each time they are needed.
    /// </summary>
    private void GuardarLocal(string nombre, byte[] bytes)
    {
        string ruta = RutaLocal(nombre);
        if (ruta != null)
        {
            File.WriteAllBytes(ruta, bytes);
        }
    }

    /// <summary>
    /// Deletes post `post` on the server, then removes item i from the feed named by non: "hbc" is
    /// the organisation feed, "tod" all members, and anything else the HomeUsuario container. The
    /// list it was in is then reloaded from page 0, and for a home feed the other feed too, since
    /// the post may appear there too.
    /// </summary>
    private IEnumerator EliminarPost(int post, int i, string non)
    {
        GameObject cont;
        if (non == "hbc")
        {
            cont = ContainerComentarios;
        }
        else if (non == "tod")
        {
            cont = ContainerComentariosTodos;
        }
        else
        {
            cont = homeUsuario.ContainerComentarios;
        }
        // The popup closes before the request is sent, so it is already hidden while the delete is
        // in progress.
        BotoiakElPost.SetActive(false);
        EliminarPostTXT.gameObject.SetActive(false);
        PopUpTxikia.SetActive(false);
        
        UnityWebRequest wEliminarPost = UnityWebRequest.Get(user.mainPath + "Delete_Post?codigo=" + post);
        yield return wEliminarPost.SendWebRequest();
        // Item i is removed once the request finishes, whatever the server answered. i is the
        // sibling index worked out when the delete button was pressed.
        Destroy(cont.transform.GetChild(i).gameObject);
        if (non == "hbc")
        {
            // The other feed is cleared, and then both feeds are reloaded from page 0. Both
            // loaders also clear their own container for page 0, so every post is rebuilt from a
            // fresh list with indexes that again match sibling order.
            for (int j = 0; j < ContainerComentariosTodos.transform.childCount; j++)
            {
                Destroy(ContainerComentariosTodos.transform.GetChild(j).gameObject);
            }
            StartCoroutine(loadComentariosTodos(0));
            StartCoroutine(loadComentarios(0));

        }
        else if (non == "tod")
        {
            for (int j = 0; j < ContainerComentarios.transform.childCount; j++)
            {
                Destroy(ContainerComentarios.transform.GetChild(j).gameObject);
            }
            StartCoroutine(loadComentarios(0));
            StartCoroutine(loadComentariosTodos(0));
        }
        else
        {
            // For the HomeUsuario list, reloading is left to homeUsuario.probaMiPerfil(false).
            StartCoroutine(homeUsuario.probaMiPerfil(false));
        }
        yield return null;
    }

    /// <summary>
    /// Deletes a reply: post is the reply's code and codComentario the code of the post it belongs
    /// to. It then reloads that post's replies into item k and reloads the other feed from page 0.
    /// Item k's reply list is hidden, its reply count lowered by one, and its toggle reset to the
    /// opening name and the hiruki 1 sprite. non "privolor" selects ContainerComentarios; anything
    /// else selects ContainerComentariosTodos.
    /// </summary>
    private IEnumerator EliminarRespuesta(int post, int codComentario, int k, string non)
    {
        GameObject container;

        if (non == "privolor")
        {
            container = ContainerComentarios;
        }
        else
        {
            container = ContainerComentariosTodos;
        }
            BotoiakElCom.SetActive(false);
        EliminarComTXT.gameObject.SetActive(false);
        PopUpTxikia.SetActive(false);

        // The reply code is sent as codigo and the post code as codComentario.
        UnityWebRequest wEliminarComentario = UnityWebRequest.Get(user.mainPath + "Delete_Comentario?codigo=" + post + "&codComentario=" + codComentario);
        yield return wEliminarComentario.SendWebRequest();
        // Started without waiting, so the reply list refills in the background while the lines
        // below hide it.
        StartCoroutine(loadRespuestas(codComentario,k, non));
        if (non == "privolor")
        {
            for (int j = 0; j < ContainerComentariosTodos.transform.childCount; j++)
            {
                Destroy(ContainerComentariosTodos.transform.GetChild(j).gameObject);
            }
            StartCoroutine(loadComentariosTodos(0));
        }
        else
        {
            for (int j = 0; j < ContainerComentarios.transform.childCount; j++)
            {
                Destroy(ContainerComentarios.transform.GetChild(j).gameObject);
            }
            StartCoroutine(loadComentarios(0));
        }
        container.transform.GetChild(k).GetChild(1).gameObject.SetActive(false);
        // The reply count label is lowered by one, so "3" becomes "2".
        container.transform.GetChild(k).GetChild(0).GetChild(container.transform.GetChild(k).GetChild(0).childCount-1).GetChild(2).GetChild(0).GetChild(0).GetComponent<Text>().text = (int.Parse(container.transform.GetChild(k).GetChild(0).GetChild(container.transform.GetChild(k).GetChild(0).childCount - 1).GetChild(2).GetChild(0).GetChild(0).GetComponent<Text>().text) - 1) + string.Empty;
        string[] banatutakoa = container.transform.GetChild(k).GetChild(0).GetChild(container.transform.GetChild(k).GetChild(0).childCount - 1).GetChild(2).name.Split('-');
        // The replies button (in the action row, the body's last child) gets back its feed's
        // bRespuestas… name, so the next click opens the remaining replies.
        container.transform.GetChild(k).GetChild(0).GetChild(container.transform.GetChild(k).GetChild(0).childCount - 1).GetChild(2).name = banatutakoa[0].Replace("bNo", "b") + "-" + banatutakoa[1] + "-" + banatutakoa[2];
        container.transform.GetChild(k).GetChild(0).GetChild(container.transform.GetChild(k).GetChild(0).childCount - 1).GetChild(2).GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>().overrideSprite = Resources.Load<Sprite>("hiruki 1");
    }
    /// <summary>
    /// Opens PanelAgenda with its CalendarController set to no filter, empty filter parameters and
    /// desdePerfil off. It then hides child 0 of PanelGeneral and finishes after one frame.
    /// </summary>
    public IEnumerator cargaAgenda()
    {

        PanelAgenda.SetActive(true);
        PanelAgenda.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<CalendarController>().filtro = false;
        PanelAgenda.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<CalendarController>().parametrosfiltro = string.Empty;
        PanelAgenda.transform.GetChild(0).GetChild(0).GetChild(0).GetChild(0).GetComponent<CalendarController>().desdePerfil = false;
        PanelGeneral.transform.GetChild(0).gameObject.SetActive(false);
        yield return null;
    }

    /// <summary>
    /// Wrapper that JsonUtility fills from {"d":[...]}. The field must stay named d, because
    /// JsonUtility matches keys to field names.
    /// </summary>
    [System.Serializable]
    public class DataComentarios
    {
        public List<ItemComentario> d;
    }
    /// <summary>
    /// One post as the server sends it. JsonUtility fills public fields by exact name, so a renamed
    /// field is no longer read.
    /// </summary>
    [System.Serializable]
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
        /// Above 0, the post is drawn as liked by the current user, with the bNoMeGusta name and
        /// the bihotza02 icon.
        /// </summary>
        public int nikMegusta;
        public bool privolor;
        public string nombre;
        public string avatar;
        /// <summary>
        /// EGOERA and EGOERAUNION are copied as they are into the bUsuario button name and are not
        /// otherwise read here.
        /// </summary>
        public string EGOERA;
        public string EGOERAUNION;
        /// <summary>
        /// 1 and 2 select the role strings for the profile button; any other value leaves the
        /// author's avatar without a profile button.
        /// </summary>
        public int rolecod;
    }
    /// <summary>
    /// The same {"d":[...]} wrapper, for the reply list from Get_respuestas.
    /// </summary>
    [System.Serializable]
    public class DataRespuestas
    {
        public List<ItemRespuesta> d;
    }
    [System.Serializable]
    public class ItemRespuesta
    {
        public int codUsuario;
        public string Respuesta;
        /// <summary>
        /// The reply's own code, written into bEzabatuRespuesta names so the reply can be deleted.
        /// </summary>
        public int codigo;
        public string avatar;
        public string EGOERAUNION;
        public string EGOERA;
        public int rolecod;
    }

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
