/*
 * Runs in-app purchases of three consumable token packs through Unity IAP. On Awake it finds
 * UserData and Consultas and then registers the products; OnInitialized later stores the store
 * controller. Completed purchases arrive through ProcessPurchase and through the public Bought and
 * Failed handlers. Each of these adjusts user.tokens, sends the token counts before and after,
 * together with a status string, to the server's InsertarLog endpoint, and shows short messages in
 * the IAP text. Successful purchases also start Consultas.ActualizarTokens.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class MyIAPManager : MonoBehaviour, IStoreListener
{
    private UserData user;
    private Consultas consultas;
  

    /// <summary>
    /// Assigned only in OnInitialized, so it stays null until store initialization succeeds.
    /// </summary>
    private IStoreController controller;
    private IExtensionProvider extensions;

    public Text IAP;

    public Text localPrice1;
    public Text localPrice3;
    public Text localPrice5;

    public GameObject compraCallback;

    private int gold;

    /// <summary>
    /// Holds the transaction ID from the last Bought call, or null when that call got no product.
    /// </summary>
    [SerializeField]private string productTransactionID;


    public void Awake()
    {
        // GameObject.Find returns null when no object has that name, and GetComponent on that null
        // then throws.
        if (user == null)
        {
            user = GameObject.Find("User_Control").GetComponent<UserData>();
        }
        if (consultas == null)
        {
            consultas = GameObject.Find("CargaDatosPrincipal").GetComponent<Consultas>();
        }

        initialize();
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        this.controller = controller;
        this.extensions = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        IAP.text = "INIZALIZAZIO OKERRA";
    }


    /// <summary>
    /// Unity IAP calls this for each purchase, and returning Complete marks the consumable as
    /// finished.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        IAP.text = String.Empty;
        string log = "INIT";

        UserData user = GameObject.Find("User_Control").GetComponent<UserData>();
        int oldTokens;
        // A negative balance is treated as 0, so a user at -1 who buys "3tokens" ends at 2.
        if (user.tokens > 0) {  oldTokens = user.tokens; } else { oldTokens = 0; };


        // Product IDs are compared ordinally, so the match is case-sensitive; "5tokens" adds 4 to
        // the base, so 5 becomes 9.
        if (String.Equals(e.purchasedProduct.definition.id, "1tokens", StringComparison.Ordinal))
        {
            IAP.text += " 1 erosittuk";
            user.tokens = oldTokens;
            log = "PROCESS-Callback-1-OK " + e.purchasedProduct.transactionID;
        }
        else if (String.Equals(e.purchasedProduct.definition.id, "3tokens", StringComparison.Ordinal))
        {
            IAP.text += " 3 erosittuk";
            user.tokens = oldTokens + 2;
            log = "PROCESS-Callback-3-OK " + e.purchasedProduct.transactionID;
        }
        else if (String.Equals(e.purchasedProduct.definition.id, "5tokens", StringComparison.Ordinal))
        {
            IAP.text += " 5 erosittuk";
            user.tokens = oldTokens + 4;
            log = "PROCESS-Callback-5-OK " + e.purchasedProduct.transactionID;
        }
        else
        {
            // An unknown ID leaves user.tokens untouched and the log at "INIT".
            IAP.text += " Produktuan ID: " + e.purchasedProduct.definition.id;
        }
        int newTokens =  user.tokens;
       
        // Both coroutines are started without waiting for either, and the log records the counts
        // around this purchase.
        StartCoroutine( insertLogPagos(oldTokens, newTokens, log, false));
        StartCoroutine(consultas.ActualizarTokens());

        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Unlike ProcessPurchase, this handler uses the raw balance with no clamp at zero, and before
    /// refreshing it also reports the product to Consultas.onClickPago.
    /// </summary>
    public void Bought(Product product)
    {
        IAP.text = String.Empty;

        int  oldTokens;
        string log = "INIT";

        productTransactionID = product != null ? product.transactionID : null;



        oldTokens = user.tokens;
        // The log string is overwritten at each step, and only its last value is sent.
        log = "INIT-INIT";

        if (product != null)
        {
            log = "PRODUCT_NOT_NULL";
            switch (product.definition.id)
            {
                case "1tokens":
                    log = "OK-1";
                    IAP.text += " Bought 1";
                    user.tokens = oldTokens;
                    log = "OK-1-OK " + product.transactionID;
                    consultas.onClickPago(product.definition.id, "Bought MyIAPManager");
                    StartCoroutine(consultas.ActualizarTokens());
                    break;


                case "3tokens":
                    log = "OK-3";
                    IAP.text += " Bought 3";
                    user.tokens = oldTokens + 2;

                    log = "OK-3-OK " + product.transactionID;
                    consultas.onClickPago(product.definition.id, "Bought MyIAPManager");
                    StartCoroutine(consultas.ActualizarTokens());
                    break;

                case "5tokens":
                    log = "OK-5";
                    IAP.text += " Bought 5";
                    user.tokens = oldTokens + 4;

                    log = "OK-5-OK " + product.transactionID;
                    consultas.onClickPago(product.definition.id, "Bought MyIAPManager");
                    StartCoroutine(consultas.ActualizarTokens());
                    break;

                default:
                    Debug.Log(string.Format("Unrecognized productId \"{0}\"", product.definition.id));

                    IAP.text += " Unrecognized productId " + product.definition.id;
                    log = "NOT_PRODUCT";
                    break;
            }
        }
        else
        {
            // A null product is logged with old and new counts equal.
            log = "PRODUCT_NULL";
            IAP.text += " Product null";
        }

        int newTokens = user.tokens;
        StartCoroutine(insertLogPagos(oldTokens, newTokens, log, false));

    }

    //SE USAN EN PROCESSPURCHASE Y BOUGHT
    public System.Collections.IEnumerator insertLogPagos(int tokensAntes, int tokensDespues, string estado, bool failed)
    {
     
        // Builds a GET query from the user code, the two counts and the status text.
        UserData user = GameObject.Find("User_Control").GetComponent<UserData>();

        UnityWebRequest www = UnityWebRequest.Get(user.mainPath +
           "InsertarLog?codUsuario=" + user.codigo +
           "&tokensAntes=" + tokensAntes +
           "&tokensDespues=" + tokensDespues +
           "&Estado=" + estado
       );
        // The request is sent without yielding on it, so the coroutine ends on the next frame
        // without waiting for the response.
        www.SendWebRequest();

        // The failed flag only adds a status message; Failed sets it, so its message shows twice.
        if (failed)
        {
            IAP.text += " Failed Purchase";
        }
        yield return null;
    }

    public void Failed(Product product, PurchaseFailureReason reason)
    {
        IAP.text = String.Empty;
        string log = "INIT-Failed";

        IAP.text += " Failed Purchase";
        log = "ERROR-Failed";

        // A failed purchase changes no tokens, so the log gets equal before and after counts plus
        // the failure reason.
        int oldTokens = user.tokens;
        int newTokens = user.tokens;
        log = "ERROR-Failed-ERROR: " + reason.ToString();
        StartCoroutine(insertLogPagos(oldTokens, newTokens, log, true));
        // Spawns the compraCallback prefab at this object's position and rotation, then renames
        // the copy.
        GameObject objetoTemporal = Instantiate(compraCallback, transform.position, transform.rotation) as GameObject;
        objetoTemporal.name = "temporalCallback";
    }


    public void initialize()
    {
        IAP.text = String.Empty;

        // Each product is registered under the same ID for both Google Play and the Apple App
        // Store.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());


        builder.AddProduct("1tokens", ProductType.Consumable, new IDs
        {
            {"1tokens", GooglePlay.Name},
            {"1tokens", AppleAppStore.Name},

        });

        builder.AddProduct("3tokens", ProductType.Consumable, new IDs
        {
            {"3tokens", GooglePlay.Name},
            {"3tokens", AppleAppStore.Name},

        });

        builder.AddProduct("5tokens", ProductType.Consumable, new IDs
        {
            {"5tokens", GooglePlay.Name},
            {"5tokens", AppleAppStore.Name},

        });



        // Initialization is asynchronous, and its result arrives through OnInitialized or
        // OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);

        // controller is non-null only if OnInitialized has already run; otherwise the price labels
        // are left as they are.
        if (controller == null)
        {
            return;
        }

        // Each label shows the localized price string followed by the ISO currency code.
        localPrice1.text = controller.products.WithID("1tokens").metadata.localizedPriceString.ToString() + " " + controller.products.WithID("1tokens").metadata.isoCurrencyCode.ToString();
        localPrice3.text = controller.products.WithID("3tokens").metadata.localizedPriceString.ToString() + " " + controller.products.WithID("3tokens").metadata.isoCurrencyCode.ToString();
        localPrice5.text = controller.products.WithID("5tokens").metadata.localizedPriceString.ToString() + " " + controller.products.WithID("5tokens").metadata.isoCurrencyCode.ToString();

    }
    /// <summary>
    /// This is the IStoreListener failure callback: it only appends the reason to the status text
    /// and, unlike Failed, writes no server log.
    /// </summary>
    public void OnPurchaseFailed(Product i, PurchaseFailureReason p) { IAP.text += " Erosketak failatu du: " + p.ToString(); }


    public void OnClickCerrar()
    {
        // Closing the popup is handed to Consultas.
        consultas.onClickCerraPopUpToken();
    }
}
