// The names that the scene gives the buttons which the scripts reach by path and whose handlers read
// those names.
public static class EscenaNombres
{
	/// <summary>Names the buttons; runs while the main object is still inactive.</summary>
	public static void Montar()
	{
		// The information page's contact line (Informacion), whose own Text is the address.
		Nombrar("PanelInformacion/0/1/1/0/0", "bMailTo");
		// The agenda's bar: the form's back and save, new event, edit, back to the detail, filter, the detail's back.
		string[] barra = { "bAtras", "bCrearEvento", "bGuardar", null, "bEditarEvento", "bAtrasEditarDetalle", "bFiltroAgenda", null, null, null, "bAtrasDetalle" };
		for (int i = 0; i < barra.Length; i++)
			if (barra[i] != null) Nombrar("PanelAgenda/4/" + i, barra[i]);
		// The member filter's three groups, each button at the index of its value in Filtro.
		Nombrar("botonesEspecialista", "bSi", "bNo", "bTodosEsp");
		Nombrar("botonesUsuario", "bTodos", "bBloqueados", "bNoBloqueados");
		Nombrar("botonesSexo", "bMujer", "bHombre", "bAmbos");
		// A specialist's rating stars (HomeEspecialistaAmigo reads the number after the dash).
		Nombrar("Estrellas", "bEstrella-0", "bEstrella-1", "bEstrella-2", "bEstrella-3", "bEstrella-4");
		// The union card's request button (HomeUsuarioAmigo).
		Nombrar("PanelUnion/0/3/1/4", "bSolicitudUnion");
		// The composer's title bar: the link and photo buttons, which Comentarios renames while their bar is open.
		Nombrar("TitleBar", "bLink", "bFoto");
	}

	/// <summary>Names the part, or with several names its children in order.</summary>
	private static void Nombrar(string parte, params string[] nombres)
	{
		if (nombres.Length == 1) Escena.Parte(parte).name = nombres[0];
		else for (int i = 0; i < nombres.Length; i++) Escena.Parte(parte + "/" + i).name = nombres[i];
	}
}
