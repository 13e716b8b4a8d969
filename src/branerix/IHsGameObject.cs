/*
 * Contract for a GameObject tied to a URL that exposes its load status, notifies status changes,
 * and can be destroyed or hidden.
 */
using System;
using UnityEngine;

namespace branerix
{
	public interface IHsGameObject
	{

		IHsLoadStatus Status{get;set;}

		string Url{ get; set;}

		GameObject HsGameObjectInstance{ get; set;}

		Action<HsGameObject> OnStatusChange{ get; set;}

		void Destroy ();

		void Hide (Transform transform);
	}
}
