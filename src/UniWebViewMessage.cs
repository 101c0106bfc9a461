/*
 * Parses a raw URL-style message from the web view into its scheme, path and unescaped query
 * arguments. The constructor does all of the parsing. When the message has no "://", it only logs
 * an error.
 */
using UnityEngine;
using System.Collections.Generic;

public struct UniWebViewMessage{
	public string rawMessage {
		get;
		private set;
	}
	public string scheme {
		get;
		private set;
	}
	public string path {
		get;
		private set;
	}
	public Dictionary<string ,string> args {
		get;
		private set;
	}

	public UniWebViewMessage(string rawMessage) {
		this.rawMessage = rawMessage;
		var messagePieces = rawMessage.Split (new string[]{"://"}, 2, System.StringSplitOptions.None);
		if (messagePieces.Length >= 2) {
			scheme = messagePieces[0];
			var leftPart = string.Empty;
			// Only the first "://" splits, so a URL in the query keeps its own.
			for (var i = 1; i < messagePieces.Length; ++i) {
				leftPart += messagePieces[i];
			}

			var pathPieces = leftPart.Split (new char[]{'?'});
			path = pathPieces [0].TrimEnd (new char[]{'/'});
			args = new Dictionary<string, string> ();
			if (pathPieces.Length > 1) {
				var queryString = pathPieces[1];
				var queryStringPieces = queryString.Split(new char[]{'&'});
				foreach (var queryPair in queryStringPieces) {
					// Pairs without '=' are dropped, and a repeated key keeps its last value.
					var pair = queryPair.Split(new char[]{'='}, 2);
					if (pair.Length > 1) {
						args[pair[0]] = WWW.UnEscapeURL(pair[1]);
					}
				}
			}
		} else {
			Debug.LogError("Bad url scheme. Can not be parsed to UniWebViewMessage: " + rawMessage);
		}
	}
}
