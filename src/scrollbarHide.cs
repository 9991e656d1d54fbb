/*
 * ScrollEzkutatu starts a coroutine that turns off interaction on this GameObject's Scrollbar 0.1
 * seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI.Extensions.Scripts.ScrollSnaps;

public class scrollbarHide : MonoBehaviour
{
	
	private UnityEngine.UI.Scrollbar scrollBarra;

    void Awake(){
		scrollBarra = GetComponent<UnityEngine.UI.Scrollbar> ();
	}

	public void ScrollEzkutatu(){
		StartCoroutine(ezkutatu());
	}

	IEnumerator ezkutatu(){

		yield return new WaitForSeconds (0.1f);
		scrollBarra.interactable = false;
	}


}
