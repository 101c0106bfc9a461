/*
 * Pairs a ticker message text with the color it is shown in.
 */
using UnityEngine;

namespace Model
{
	public struct MessageTickerInfoStruct{
		public string message;
		public Color color;
	}	
}
