/*
 * Caches a JSON authorization response and reads the token and three API URLs (crash log,
 * recognize, get keys) out of it. setResult parses the response once and stores the raw string and
 * all four values. Each getter returns its cached value when it is non-empty; otherwise it parses
 * the stored raw string again and reads the same path. getToken also starts an authorization
 * request when no response is stored and none is already in progress.
 */
using System;
using UnityEngine;
using Ripple.Operation;

namespace branerix {
	public class AuthResult {

		private static string oauthResult = "";

		private static string crashUrl = null;
		private static string token = null;
		private static string recognizeUrl = null;
		private static string keyUrl = null;

		public static void setResult(string result) {
			oauthResult = result;
			// Each later getter reads the same JSON paths used here, so a change to one path must
			// be made in both places.
			LitJson.JSONNode rootNode = LitJson.JSON.Parse (oauthResult);

			crashUrl = rootNode ["apis"] ["log"] ["crash"].ToString();
			token = rootNode ["token"].ToString();
			recognizeUrl = rootNode ["apis"] ["recognize"] ["recognize"].ToString ();
			keyUrl = rootNode ["apis"] ["recognize"] ["get_keys"].ToString ();
		}

		public static string getCrashUrl() {

			if (!string.IsNullOrEmpty (crashUrl)) {
				return crashUrl;
			}

			// "".EndsWith(oauthResult) is true only when oauthResult is empty, so this branch runs
			// only for a non-empty stored response.
			if(oauthResult != null && !"".EndsWith(oauthResult)){
				LitJson.JSONNode rootNode = LitJson.JSON.Parse (oauthResult);
				return rootNode ["apis"] ["log"] ["crash"].ToString();
			}

			return null;

		}

		public static string getToken() {

			if (!string.IsNullOrEmpty (token)) {
				return token;
			}

			if(oauthResult != null && !"".EndsWith(oauthResult) ){
				LitJson.JSONNode rootNode = LitJson.JSON.Parse (oauthResult);
				return rootNode ["token"].ToString();
			}
			else if(!Auth.isinAuth)
            {
				// The caller still gets null on this call; a token is available only after the
				// request finishes and setResult has run.
				Auth.authRequest();
				return null;
			}else{
				return null;
			}

		}


		public static string getRecognizeUrl() {
			if (!string.IsNullOrEmpty (recognizeUrl)) {
				return recognizeUrl;
			}

			if(oauthResult != null && !"".EndsWith(oauthResult)){
				LitJson.JSONNode rootNode = LitJson.JSON.Parse (oauthResult);
				return rootNode ["apis"] ["recognize"] ["recognize"].ToString ();
			}

			return null;
		}

		public static string getKeyUrl() {

			if (!string.IsNullOrEmpty (keyUrl)) {
				return keyUrl;
			}

			if(oauthResult != null && !"".EndsWith(oauthResult)){
				LitJson.JSONNode rootNode = LitJson.JSON.Parse (oauthResult);
				return rootNode ["apis"] ["recognize"] ["get_keys"].ToString ();
			}
			return null;
		}

	}


}
