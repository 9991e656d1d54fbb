/*
 * Runs the main screen's startup and holds shared helpers for other components. Start finds
 * UserData, HomeUsuario and DatosUsuario, launches several loading coroutines at once, copies the
 * user's name, town and state into DatosUsuario, and schedules a connection check every 3 seconds
 * after a 5-second delay. Three coroutines load the default, avatar and background images, reusing
 * copies cached in the persistent data folder and downloading them otherwise. The rest are text
 * and date helpers: marker decoding, HTML stripping, percent-encoding of accented letters, server
 * date parsing, age calculation and language-dependent date formatting.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class Principal : MonoBehaviour
{

	public GameObject PanelCargando;
	public GameObject PanelCargandoNotificaciones;
	public GameObject PanelCargandoDatos;
	public GameObject PanelGeneral;
	public Sprite spriteToUseDefault;
    public GameObject bPerfilImagen;
	public GameObject panelSinConexion;

	private int countSinConexion;
	private UserData user;
    private DatosUsuario datosUsuario;
    private HomeUsuario homeUsuario;
	public GameObject popUpTokens;
	void Start()
	{
		user = GameObject.Find("User_Control").GetComponent<UserData>();
        homeUsuario = GameObject.Find("CargaDatosPrincipal").GetComponent<HomeUsuario>();
        datosUsuario = GameObject.Find("CargaDatosPrincipal").GetComponent<DatosUsuario>();
		// Switching the popup on and back off lets its components receive their first activation
		// while leaving it hidden.
		popUpTokens.SetActive(true);
		popUpTokens.SetActive(false);
		
		// These coroutines run side by side, so the image fallbacks below depend on which loads
		// have already finished.
		StartCoroutine(deia());
		StartCoroutine(homeUsuario.probaChat(false));
		StartCoroutine(homeUsuario.probaUnion(false));
		StartCoroutine(homeUsuario.probaUsuarios(false));
		StartCoroutine(loadDefaultSprite());
		StartCoroutine(loadAvatarSprite());
		StartCoroutine(loadFondoSprite());
		StartCoroutine(homeUsuario.probaConsultas(false));

		datosUsuario.name = user.nombre;
		datosUsuario.puebloG = user.pueblo;
		datosUsuario.estadoG = user.estado;

		// A stored nonzero screen value is reset to 0; a missing key stays missing.
		if (PlayerPrefs.HasKey("pantalla"))
		{
			int pant = PlayerPrefs.GetInt("pantalla");
			if (pant != 0)
			{
				PlayerPrefs.SetInt("pantalla", 0);
			}
		}

		InvokeRepeating("ProbarConexion", 5.0f, 3.0f);

	}

	IEnumerator deia()
	{
		PanelCargandoTrue();
		yield return homeUsuario.probaMuro();
	}

	private void ProbarConexion()
	{
		StartCoroutine(ProbarConexionCoroutine());
	}
	/// <summary>
	/// Counts consecutive network failures of a short request. The third failure in a row shows the
	/// no-connection panel and restarts the count. Any answer that reaches the server, even an HTTP
	/// error, hides the panel and clears the count.
	/// </summary>
	IEnumerator ProbarConexionCoroutine()
	{
		UnityWebRequest wloadSolicitudes = UnityWebRequest.Get(user.mainPath + "Get_solicitudes?codusuario=" + user.codigo + "");
		wloadSolicitudes.timeout = 3;
		yield return wloadSolicitudes.SendWebRequest();

		if(wloadSolicitudes.isNetworkError)
		{
			countSinConexion++;
			if (countSinConexion == 3)
			{
				panelSinConexion.SetActive(true);
				countSinConexion = 0;
			}
		}
		else
		{
			panelSinConexion.SetActive(false);
			countSinConexion = 0;
		}
		wloadSolicitudes.Dispose();
		
		yield return null;
	}



    /// <summary>
    /// Shows the loading overlay and disables every child of PanelGeneral's second child, each of
    /// which must carry a Button; PanelCargandoFalse undoes both.
    /// </summary>
    public void PanelCargandoTrue()
    {
		PanelCargando.SetActive(true);

		for (int i = 0; i < PanelGeneral.transform.GetChild(1).childCount; i++)
		{
			PanelGeneral.transform.GetChild(1).GetChild(i).GetComponent<Button>().interactable = false;
		}
		
	}

    public void PanelCargandoFalse()
    {
        PanelCargando.SetActive(false);
		for (int i = 0; i < PanelGeneral.transform.GetChild(1).childCount; i++)
		{
			PanelGeneral.transform.GetChild(1).GetChild(i).GetComponent<Button>().interactable = true;
		}

	}


	public void PanelCargandoTrueNotificaciones()
	{
		PanelCargandoNotificaciones.SetActive(true);
	}

	public void PanelCargandoFalseNotificaciones()
	{
		PanelCargandoNotificaciones.SetActive(false);
	}

	public void PanelCargandoTrueDatos()
	{
		PanelCargandoDatos.SetActive(true);
	}

	public void PanelCargandoFalseDatos()
	{
		PanelCargandoDatos.SetActive(false);
	}

	/// <summary>
	/// Replaces escape codes written without their backslash, so backslash-u003c becomes a
	/// backslash followed by &lt;, and callers remove the backslash later. u0027 becomes the
	/// ComIlla marker and both u000a and u000d become saltoLinea, so a CR LF pair yields two
	/// saltoLinea markers.
	/// </summary>
	public string DecodeEncodedNonAsciiCharacters(string value)
	{
		return
			value.Replace(@"u003c", "<").
			Replace(@"u003e", ">").Replace(@"u0026", "&").Replace(@"u0027", "ComIlla").Replace(@"u000a", "saltoLinea").Replace(@"u000d", "saltoLinea");
	}

    /// <summary>
    /// Loads the fallback profile picture from the persistent data folder if it is there, otherwise
    /// downloads it. The download is re-encoded as PNG but saved under the .jpg name, which
    /// LoadImage reads either way. The file is written only when the download reported no error.
    /// </summary>
    private IEnumerator loadDefaultSprite()
    {
		string argazkiDefault = user.mainPathImagenes + "idcontent/usuarios/default.jpg";
		if (File.Exists(Application.persistentDataPath + "/default.jpg"))
		{
			byte[] imgData = File.ReadAllBytes(Application.persistentDataPath + "/default.jpg");
			// The 8 by 8 size is a placeholder; LoadImage resizes the texture to fit the image.
			Texture2D texture = new Texture2D(8, 8);
			texture.LoadImage(imgData);
			// Pivot (0,0) is the bottom-left corner and 100 is pixels per world unit, as in the
			// other sprites here.
			spriteToUseDefault = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), 100.0f);
		}
		else
		{
			WWW wwwDefault = new WWW(argazkiDefault);
			yield return wwwDefault;
			Texture2D textureDefault;
			// RGB24 is tried first; if creating or filling it throws, the same size is retried as
			// RGBA32.
			try
			{
				textureDefault = new Texture2D(wwwDefault.texture.width, wwwDefault.texture.height, TextureFormat.RGB24, false);
				wwwDefault.LoadImageIntoTexture(textureDefault);
			}
			catch
			{
				textureDefault = new Texture2D(wwwDefault.texture.width, wwwDefault.texture.height, TextureFormat.RGBA32, false);
				wwwDefault.LoadImageIntoTexture(textureDefault);
			}

			byte[] bytes = textureDefault.EncodeToPNG();
			if (wwwDefault.error == null)
				File.WriteAllBytes(Application.persistentDataPath + "/default.jpg", bytes);
			spriteToUseDefault = Sprite.Create(textureDefault, new Rect(0, 0, textureDefault.width, textureDefault.height), new Vector2(0, 0), 100.0f);
		}
		
		yield return null;
    }



	/// <summary>
	/// Follows the same cache-or-download flow as loadDefaultSprite, keyed by the avatar file name.
	/// The result goes to DatosUsuario and, as a separate sprite over the same texture, to the
	/// profile button. On a download error both get whatever spriteToUseDefault holds at that
	/// moment, which is the downloaded default only if loadDefaultSprite has finished.
	/// </summary>
	private IEnumerator loadAvatarSprite()
	{
		string argazkiDefault = user.mainPathImagenes + "idcontent/usuarios/" + user.avatar;
		if(File.Exists(Application.persistentDataPath + "/" + user.avatar))
		{
			byte[] imgData = File.ReadAllBytes(Application.persistentDataPath + "/" + user.avatar);
			Texture2D textureDefault = new Texture2D(8, 8);
			textureDefault.LoadImage(imgData);

			datosUsuario.avatarBerria = Sprite.Create(textureDefault, new Rect(0, 0, textureDefault.width, textureDefault.height), new Vector2(0, 0), 100.0f);
			bPerfilImagen.GetComponent<Image>().sprite = Sprite.Create(textureDefault, new Rect(0, 0, textureDefault.width, textureDefault.height), new Vector2(0, 0), 100.0f);
			bPerfilImagen.GetComponent<Image>().preserveAspect = false;
		}
		else
		{
			WWW wwwDefault = new WWW(argazkiDefault);
			yield return wwwDefault;
			if (wwwDefault.error == null)
			{
				Texture2D texture;
				try
				{
					texture = new Texture2D(wwwDefault.texture.width, wwwDefault.texture.height, TextureFormat.RGB24, false);
					wwwDefault.LoadImageIntoTexture(texture);
				}
				catch
				{                   
                    texture = new Texture2D(wwwDefault.texture.width, wwwDefault.texture.height, TextureFormat.RGBA32, false);
					wwwDefault.LoadImageIntoTexture(texture);
				}




				byte[] bytes = texture.EncodeToPNG();
				File.WriteAllBytes(Application.persistentDataPath + "/" + user.avatar, bytes);
				datosUsuario.avatarBerria = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), 100.0f);

				bPerfilImagen.GetComponent<Image>().sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), 100.0f);
				bPerfilImagen.GetComponent<Image>().preserveAspect = false;
			}
			else
			{
				datosUsuario.avatarBerria = spriteToUseDefault;
				bPerfilImagen.GetComponent<Image>().sprite = spriteToUseDefault;
				bPerfilImagen.GetComponent<Image>().preserveAspect = false;
			}

		}
		yield return null;
	}

	/// <summary>
	/// Loads the background image like the avatar, but only into DatosUsuario. On a download error
	/// it falls back to the avatar sprite if one is already set, else to spriteToUseDefault.
	/// </summary>
	private IEnumerator loadFondoSprite()
	{
		string argazkiDefault = user.mainPathImagenes + "idcontent/usuarios/" + user.fondo;
		if (File.Exists(Application.persistentDataPath + "/" + user.fondo))
		{
			byte[] imgData = File.ReadAllBytes(Application.persistentDataPath + "/" + user.fondo);
			Texture2D textureDefault = new Texture2D(8, 8);
			textureDefault.LoadImage(imgData);

			datosUsuario.fondoBerria = Sprite.Create(textureDefault, new Rect(0, 0, textureDefault.width, textureDefault.height), new Vector2(0, 0), 100.0f);

		}
		else
		{
			WWW wwwDefault = new WWW(argazkiDefault);
			yield return wwwDefault;
			if (wwwDefault.error == null)
			{
				Texture2D texture;
				try
				{
					texture = new Texture2D(wwwDefault.texture.width, wwwDefault.texture.height, TextureFormat.RGB24, false);
					wwwDefault.LoadImageIntoTexture(texture);
				}
				catch
				{
					texture = new Texture2D(wwwDefault.texture.width, wwwDefault.texture.height, TextureFormat.RGBA32, false);
					wwwDefault.LoadImageIntoTexture(texture);
				}




				byte[] bytes = texture.EncodeToPNG();
				File.WriteAllBytes(Application.persistentDataPath + "/" + user.fondo, bytes);
				datosUsuario.fondoBerria = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), 100.0f);
				
			}
			else
			{
				if (datosUsuario.avatarBerria != null)
				{
					datosUsuario.fondoBerria = datosUsuario.avatarBerria;
					
				}
				else
				{
					datosUsuario.fondoBerria = spriteToUseDefault;
				}
				
			}
		}
		yield return null;
	}

	/// <summary>
	/// Replaces ñ and the accented vowels, upper and lower case, with their UTF-8 percent-encoded
	/// forms for use in URLs; every other character is left as is.
	/// </summary>
	public string tildeak(string textua)
	{

		return textua.Replace("ñ", "%C3%B1").
			Replace("Ñ", "%C3%91").
			Replace("Á", "%C3%81").
			Replace("á", "%C3%A1").
			Replace("É", "%C3%89").
			Replace("é", "%C3%A9").
			Replace("Í", "%C3%8D").
			Replace("í", "%C3%AD").
			Replace("Ó", "%C3%93").
			Replace("ó", "%C3%B3").
			Replace("Ú", "%C3%9A").
			Replace("ú", "%C3%BA");
		
	}

    /// <summary>
    /// Turns HTML-like server text into plain text. Any exception, for example from a null source,
    /// returns the source unchanged.
    /// </summary>
    public string StripHTML(string source)
    {
        try
        {
            string result;

            // u0026 becomes & first so that an entity written with that code, such as
            // u0026aacute;, is decoded by the replacements right after it.
            result = source.Replace("u0026", "&")
                        .Replace("&aacute;", "á")
                        .Replace("&eacute;", "é")
                        .Replace("&iacute;", "í")
                        .Replace("&oacute;", "ó")
                        .Replace("&uacute;", "ú")
                        .Replace("&ntilde;", "ñ")
                        .Replace("Â«", "«")
                        .Replace("Â»", "»")
                        .Replace("Ã¡", "á")
                        .Replace("Ã©", "é")
                        .Replace("Ã³", "ó")
                        .Replace("Ãº", "ú")
                        .Replace("Ã±", "ñ")
                        .Replace("Â", string.Empty)
                        .Replace("Ã­", "í")
                        .Replace("&nbsp;", " ");

            result = result.Replace("u251c", string.Empty).Replace("u2502", "ó");
            result = result.Replace("Ôö£", string.Empty);//http://www.fileformat.info/info/unicode/char/2523/index.htm
            result = result.Replace("Ôöé", "ó");
            // Remove carriage returns                        
            result = result.Replace("\r", " ");
            // Remove new lines                                
            result = result.Replace("\n", " ");
            // Remove tabulator spaces                        
            result = result.Replace("\t", string.Empty);
            // Remove multiple whitespace                
            result = Regex.Replace(result, @"( )+", " ");
            // Remove access of meta tag                        
            result = Regex.Replace(result, "<( )*head([^>])*>", "<head>", RegexOptions.IgnoreCase);
            // Remove access of meta tag                        
            result = Regex.Replace(result, "(<( )*(/)( )*head( )*>)", "</head>", RegexOptions.IgnoreCase);
            // Remove access of meta tag                        
            result = Regex.Replace(result, "(<head>).*(</head>)", string.Empty, RegexOptions.IgnoreCase);
            // remove access of script tag                        
            result = Regex.Replace(result, "<( )*script([^>])*>", "<script>", RegexOptions.IgnoreCase);
            // Closing tags written with spaces, such as < / script >, are normalised so the next
            // line can match them.
            result = Regex.Replace(result, "(<( )*(/)( )*script( )*>)", "</script>", RegexOptions.IgnoreCase);
            // Regex dot does not match \n without Singleline, so flattening line breaks above lets
            // these head, script and style removals span several source lines. The greedy .*
            // removes everything from the first opening tag to the last closing one.
            result = Regex.Replace(result, "(<script>).*(</script>)", string.Empty, RegexOptions.IgnoreCase);
            // remove access of css tag                        
            result = Regex.Replace(result, "<( )*style([^>])*>", "<style>", RegexOptions.IgnoreCase);
            result = Regex.Replace(result, "(<( )*(/)( )*style( )*>)", "</style>", RegexOptions.IgnoreCase);
            result = Regex.Replace(result, "(<style>).*(</style>)", string.Empty, RegexOptions.IgnoreCase);
            // replace special characters:                        

            result = Regex.Replace(result, "<( )*td([^>])*>", "\t", RegexOptions.IgnoreCase);
            // replace special characters:                        
            result = Regex.Replace(result, "<( )*br( )*>", "\r", RegexOptions.IgnoreCase);
            // replace special characters:                        
            result = Regex.Replace(result, "<( )*li( )*>", "\r", RegexOptions.IgnoreCase);
            // replace special characters:                        
            result = Regex.Replace(result, "<( )*div([^>])*>", Environment.NewLine, RegexOptions.IgnoreCase);
            // replace special characters:                        
            result = Regex.Replace(result, "<( )*tr([^>])*>", Environment.NewLine, RegexOptions.IgnoreCase);
            // replace special characters:                        
            result = Regex.Replace(result, "<( )*p([^>])*>", Environment.NewLine, RegexOptions.IgnoreCase);

            // remove all others. More can be added, see                
            // http://hotwired.lycos.com/webmonkey/reference/special_characters/                        
            result = Regex.Replace(result, "<[^>]*>", string.Empty, RegexOptions.IgnoreCase);

            // make line breaking consistent                        
            result = Regex.Replace(result, " ", " ", RegexOptions.IgnoreCase);

            // replace named entities
            result = Regex.Replace(result, "&bull;", " * ", RegexOptions.IgnoreCase);
            result = Regex.Replace(result, "&lsaquo;", "<", RegexOptions.IgnoreCase);
            result = Regex.Replace(result, "&rsaquo;", ">", RegexOptions.IgnoreCase);
            result = Regex.Replace(result, "&trade;", "(tm)", RegexOptions.IgnoreCase);
            result = Regex.Replace(result, "&frasl;", "/", RegexOptions.IgnoreCase);
            // Entities that become < or > are decoded only after all tags are removed, so decoded
            // text is never taken for a tag.
            result = Regex.Replace(result, "&lt;", "<", RegexOptions.IgnoreCase);
            result = Regex.Replace(result, "&gt;", ">", RegexOptions.IgnoreCase);
            result = Regex.Replace(result, "&copy;", "(c)", RegexOptions.IgnoreCase);
            result = Regex.Replace(result, "&reg;", "(r)", RegexOptions.IgnoreCase);
            // remove any other entity
            result = Regex.Replace(result, "&(.{2,6});", string.Empty, RegexOptions.IgnoreCase);

            // Remaining \n characters, including those from Environment.NewLine where it contains
            // one, become \r so the cleanup below sees one kind of break.
            result = result.Replace("\n", "\r");

            // Remove extra line breaks and tabs
            result = Regex.Replace(result, @"(\r)( )+(\r)", Environment.NewLine, RegexOptions.IgnoreCase);
            result = Regex.Replace(result, @"(\t)( )+(\t)", "\t\t", RegexOptions.IgnoreCase);
            result = Regex.Replace(result, @"(\t)( )+(\r)", "\t\r", RegexOptions.IgnoreCase);
            result = Regex.Replace(result, @"(\r)( )+(\t)", "\r\t", RegexOptions.IgnoreCase);
            // A break followed only by tabs and another break collapses into one newline; a break
            // followed by several tabs keeps only one tab.
            result = Regex.Replace(result, @"(\r)(\t)+(\r)", Environment.NewLine, RegexOptions.IgnoreCase);
            result = Regex.Replace(result, @"(\r)(\t)+", "\r\t", RegexOptions.IgnoreCase);

            return result;
        }
        catch
        {
            return source;
        }
        
    }

	/// <summary>
	/// Parses server dates of the form /Date(n)/, where n is milliseconds since the Unix epoch in
	/// UTC, and returns local time; for example, /Date(86400000)/ is one day after the epoch. Null
	/// or empty input returns default(DateTime), and text that is not a number makes double.Parse
	/// throw.
	/// </summary>
	public DateTime DateTimeParse(string milliseconds)
	{

		if (milliseconds != string.Empty && milliseconds != null)
		{
			var output = milliseconds.Replace(@"/Date(", string.Empty);
			output = output.Replace(@")/", string.Empty);
			double date_temp = double.Parse(output);
			DateTime dateTime2 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(date_temp).ToLocalTime();
			return dateTime2;
		}
		return new DateTime();
	}
	
	/// <summary>
	/// Returns whole years since the date at the start of d, read as day/month/year before the
	/// first space; input without exactly three slash-separated parts returns 0. A year counts only
	/// once the current month and day have reached the stored ones: with stored month 6 and current
	/// month 3, the result is the current year minus the stored year minus 1.
	/// </summary>
	public int lortuUrteak(string d)
	{
		int urte = 0;
		String[] data_dat = d.Split(' ');
		String data_temp = data_dat[0];
		String[] datak = data_temp.Split('/');
		if (datak.Length == 3)
		{
			string eg = datak[0];
			string hil = datak[1];
			string urt = datak[2];

			bool oraingoPasatua = false;
			if (System.DateTime.Now.Month < int.Parse(hil)) { oraingoPasatua = false; }
			else if (System.DateTime.Now.Month > int.Parse(hil)) { oraingoPasatua = true; }
			else
			{
				// In the same month, reaching the stored day counts, so that day itself already
				// adds the year.
				if (System.DateTime.Now.Day < int.Parse(eg)) { oraingoPasatua = false; }
				else { oraingoPasatua = true; }
			}

			if (oraingoPasatua) { urte = System.DateTime.Now.Year - int.Parse(urt); }
			else { urte = System.DateTime.Now.Year - int.Parse(urt) - 1; }


		}
		return urte;
	}

	/// <summary>
	/// Language 1 gets day-first dates and any other value gets year-first. If formatting or
	/// reading user.idioma throws, for example before Start has set user, the day-first form is
	/// returned.
	/// </summary>
	public string cambiarFechaIdioma(DateTime date)
	{
		try
		{
			if (user.idioma == "1") {
				return date.ToString("dd-MM-yyyy");
			}
			else {
				return date.ToString("yyyy-MM-dd");
			}
		}
		catch
		{
			return date.ToString("dd-MM-yyyy");
		}
	}


}
