using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;

/// <summary>
/// Store listener that registers the three consumable token packs and applies each purchase to the
/// user's tokens, the database and the purchase log.
/// </summary>
public class ComprasCallback : MonoBehaviour, IStoreListener
{
    private UserData user;                          //esto es la info del user, pasado desde User_control
    private Consultas consultas;                    //el script que hace llamadas a bd
    private MyIAPManager iapManager;                // esta es la plataforma de compras

    private IStoreController controller;            // The sdk store plugin that provides updates for transactions.
    private IExtensionProvider extensions;          // The sdk store extension that provides platform-specific functionality.

    
    private int gold;

    /// <summary>
    /// Each reference is looked up only while still null. "User_Control" and "CargaDatosPrincipal"
    /// must exist in the scene, or the lookup throws.
    /// </summary>
    public void Awake()                             //awake hablita el script en cada compra y tiene q leer varias cosas cada vez
    {

        if (user == null)
        {
            user = GameObject.Find("User_Control").GetComponent<UserData>();
        }
        if (consultas == null)
        {
            consultas = GameObject.Find("CargaDatosPrincipal").GetComponent<Consultas>();
        }
        if (iapManager == null)
        {
            iapManager = GameObject.Find("CargaDatosPrincipal").GetComponent<MyIAPManager>();
        }

        // Store initialization runs again on every Awake.
        initialize();

    }


    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)    //guarda el puerto de comunicacion con IAP
    {
        this.controller = controller;
        this.extensions = extensions;

    }

    public void OnInitializeFailed(InitializationFailureReason error)                       
    {
    }


    //  IStoreListener: PROCESA LA COMPRA DEL USUARIO
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        // Reads UserData from the scene again instead of using the cached field.
        UserData user = GameObject.Find("User_Control").GetComponent<UserData>();
        string estado = "INIT";
        int tokensAntes = 0, tokensDespues = 0;

        //sacamos los tokens que tiene y lo guardamos
        if (user.tokens > 0) tokensAntes = user.tokens;
        else tokensAntes = 0;

        //update en DB los tokens en la tabla usuario y en la tabla pago
        if (e.purchasedProduct.definition.id == "1tokens")
        {

            user.tokens = tokensAntes;
            consultas.onClickPago(e.purchasedProduct.definition.id, "ProcessPurchase ComprasCallbakc");
            estado = "PROCESS-Callback-1-OK "+e.purchasedProduct.transactionID;

        }
        else if (e.purchasedProduct.definition.id == "3tokens")
        {
            // Adds one less than the pack size. With 4 tokens before, "3tokens" leaves 6,
            // "5tokens" leaves 8, and "1tokens" leaves 4.
            user.tokens = tokensAntes + 3-1;
            consultas.onClickPago(e.purchasedProduct.definition.id, "ProcessPurchase ComprasCallbakc");
            estado = "PROCESS-Callback-3-OK "+e.purchasedProduct.transactionID;

        }
        else if (e.purchasedProduct.definition.id == "5tokens")
        {
            user.tokens = tokensAntes + 5-1;
            consultas.onClickPago(e.purchasedProduct.definition.id,"ProcessPurchase ComprasCallbakc");
            estado = "PROCESS-Callback-5-OK "+e.purchasedProduct.transactionID;

        }
        else
        {

        }

        //para insertar en DB los tokens que quedan
        tokensDespues = user.tokens;

        //ponemos el log de compras
           StartCoroutine(insertLogPagos(tokensAntes, tokensDespues, estado,false));

        //ACTUALIZAMOS EL USER CONTROL PARA QUE MUESTRE EN EL MENÜ LOS TOKENS NUEVOS
        StartCoroutine(consultas.ActualizarTokens()); 
        
        // Coroutines started above run on this object and stop when it is destroyed five seconds
        // later.
        Destroy(gameObject, 5);
        // Complete marks the consumable as delivered, so the store does not send this purchase
        // again.
        return PurchaseProcessingResult.Complete;


    }

    public IEnumerator insertLogPagos(int tokensAntes, int tokensDespues, string estado,bool failed) {
        UserData user = GameObject.Find("User_Control").GetComponent<UserData>();
        UnityWebRequest www = UnityWebRequest.Get(user.mainPath + "InsertarLog?codUsuario=" + user.codigo + "&tokensAntes=" + tokensAntes + "&tokensDespues=" + tokensDespues + "&Estado=" + estado);
        // The request is not awaited, and the coroutine ends on the next frame whatever the
        // outcome.
        www.SendWebRequest();
        if (failed) { }

        yield return null;

    }


    //coge los token en el playstore y crea los objetos de compra IAP (producto, tipo producto y tiendas donde estÃ¡)

    public void initialize()
    {
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        //aquí tenemos q especificar los productos que hay en el store por plataforma y consumibles

        builder.AddProduct("1tokens", ProductType.Consumable, new IDs{
            {"1tokens", GooglePlay.Name },            
            { "1tokens", AppleAppStore.Name }
        });
        builder.AddProduct("3tokens", ProductType.Consumable, new IDs{
            {"3tokens", GooglePlay.Name },            
            { "3tokens", AppleAppStore.Name }
        });
        builder.AddProduct("5tokens", ProductType.Consumable, new IDs{
            {"5tokens", GooglePlay.Name },            
            { "5tokens", AppleAppStore.Name }
        });
        //llama a la inicialización de UnityEngine.Purchasing = PASA LOS OBJETOS Y COGE EL PUERTO CALLBAK IAP
        UnityPurchasing.Initialize(this, builder);//me lanza el OnInitialized

    }

    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
    }

    
}
