// The wall's part of the main scene: the post and reply prefabs in the shape the scripts read, the
// profiles' own post lists, the two panels that Comentarios knows under other names, and the post
// lists scrolled to the top.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class EscenaMuro
{
	/// <summary>Wires the wall's objects; runs while the main object is still inactive.</summary>
	public static void Montar(GameObject principal)
	{
		// The wall's feeds (HomePrivolor): header, content (photo, text), link row, action row.
		foreach (string nombre in new[] { "PrefabComentarioPrivolor", "PrefabComentarioPrivolorEliminar", "PrefabComentarioPrivolorTodos" })
		{
			GameObject prefab = Prefab(nombre);
			Transform cuerpo = Nodo(prefab.transform, "Cuerpo");
			Transform cabecera = Nodo(cuerpo, "Cabecera");
			Nodo(Nodo(cabecera, "Avatar", typeof(Button)), "Imagen", typeof(Image));
			Nodo(cabecera, "Nombre", typeof(Text));
			Transform contenido = Nodo(cuerpo, "Contenido");
			Nodo(contenido, "Foto", typeof(Image), typeof(Button));
			Nodo(contenido, "Texto", typeof(TextMeshProUGUI));
			Nodo(Nodo(cuerpo, "Link", typeof(Button)), "Texto", typeof(TextMeshProUGUI));
			Acciones(Nodo(cuerpo, "Acciones"), nombre.EndsWith("Eliminar"));
			Respuestas(prefab);
		}

		// The profiles' posts (HomeUsuario with delete, the others without): picture and text
		// block in a row; the text block holds the action row and the link.
		foreach (string nombre in new[] { "PrefabComentarioEliminar", "PrefabComentario" })
		{
			GameObject prefab = Prefab(nombre);
			Transform fila = Nodo(prefab.transform, "Fila", typeof(HorizontalLayoutGroup));
			Nodo(fila, "Imagen", typeof(Image));
			Transform texto = Nodo(fila, "Texto", typeof(TextMeshProUGUI));
			Acciones(Nodo(texto, "Acciones"), nombre == "PrefabComentarioEliminar");
			Nodo(Nodo(texto, "Link", typeof(Button)), "Texto", typeof(TextMeshProUGUI));
			Respuestas(prefab);
		}

		// A reply: the text, and under it the author's avatar, the author's name and (own replies) delete.
		foreach (string nombre in new[] { "PrefabRespuesta", "PrefabRespuestaEliminar" })
		{
			Transform texto = Nodo(UnityEngine.Scene.Object(nombre).transform, "Texto", typeof(TextMeshProUGUI));
			Nodo(texto, "Avatar", typeof(Image), typeof(Button));
			Nodo(texto, "Nombre", typeof(Text));
			if (nombre == "PrefabRespuestaEliminar") Nodo(texto, "Eliminar", typeof(Button));
		}

		// A member's and a specialist's profile each list the posts in a container of their own.
		GameObject usuarioAmigo = UnityEngine.Scene.Object("PanelUsuarioAmigo");
		usuarioAmigo.transform.GetChild(0);
		principal.GetComponent<HomeUsuarioAmigo>().ContainerComentarios = Contenedor(usuarioAmigo.transform);
		Transform especialista = UnityEngine.Scene.Object("PanelEspecialistaAmigo").transform.GetChild(2).GetChild(0).GetChild(1);
		especialista.GetChild(0);
		principal.GetComponent<HomeEspecialistaAmigo>().ContainerComentarios = Contenedor(especialista);

		// The composer and the reply panel: the scene's PanelNuevoComentario and PanelNuevaRespuesta,
		// whose reply field is Respuesta's.
		Comentarios comentarios = principal.GetComponent<Comentarios>();
		comentarios.PanelComentarioNuevo = UnityEngine.Scene.Object("PanelNuevoComentario");
		comentarios.PanelRespuestaNueva = UnityEngine.Scene.Object("PanelNuevaRespuesta");
		UnityEngine.Scene.Object("Respuesta").transform.SetParent(comentarios.PanelRespuestaNueva.transform.GetChild(0).GetChild(1), false);

		// The wall starts on the organisation's tab, scrolled to the top.
		UnityEngine.Scene.Object("PanelTodos").SetActive(false);
		foreach (string nombre in new[] { "scrollComentariosPrivolor", "scrollComentariosTodos", "scrollComentariosUsuario", "scrollComentariosEspecialista" })
			UnityEngine.Scene.Object(nombre).transform.GetChild(0).GetComponent<Scrollbar>().value = 1f;
	}

	private static GameObject Prefab(string nombre)
	{
		GameObject prefab = UnityEngine.Scene.Object(nombre);
		prefab.AddComponent<VerticalLayoutGroup>();
		return prefab;
	}

	private static Transform Nodo(Transform padre, string nombre, params Type[] componentes)
	{
		var nodo = new GameObject(nombre);
		nodo.transform.SetParent(padre, false);
		foreach (Type t in componentes) nodo.AddComponent(t);
		return nodo.transform;
	}

	/// <summary>Like (count, heart), reply, replies (count, arrow) and, on own posts, delete.</summary>
	private static void Acciones(Transform fila, bool eliminar)
	{
		Transform megusta = Nodo(fila, "MeGusta", typeof(Button));
		Nodo(megusta, "Cuenta", typeof(Text));
		Nodo(megusta, "Corazon", typeof(Image));
		Nodo(fila, "Comentar", typeof(Button));
		Transform cuenta = Nodo(Nodo(Nodo(fila, "Respuestas", typeof(Button)), "Marco"), "Cuenta", typeof(Text));
		Nodo(Nodo(cuenta, "Marco"), "Flecha", typeof(Image));
		if (eliminar) Nodo(fila, "Eliminar", typeof(Button));
	}

	/// <summary>The post's reply list, child 1, closed until its replies are opened.</summary>
	private static void Respuestas(GameObject prefab)
	{
		Nodo(prefab.transform, "Respuestas", typeof(VerticalLayoutGroup)).gameObject.SetActive(false);
	}

	private static GameObject Contenedor(Transform padre)
	{
		Transform contenedor = Nodo(padre, "ContainerComentarios", typeof(VerticalLayoutGroup));
		return contenedor.gameObject;
	}
}
