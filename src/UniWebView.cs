/*
 * Defines web-view edge insets that compare by value, plus a portrait/landscape orientation enum.
 */
using UnityEngine;

[System.Serializable]
public class UniWebViewEdgeInsets
{
	public int top;
	public int left;
	public int bottom;
	public int right;
	public UniWebViewEdgeInsets (int aTop,int aLeft,int aBottom,int aRight){
		top=aTop;
		left=aLeft;
		bottom=aBottom;
		right=aRight;
	}
	public override int GetHashCode ()
	{
		// Sums the four sides, so insets that differ only in order share a hash, while equal
		// insets always hash alike.
		return (top+left+bottom+right).GetHashCode ();
	}
	public override bool Equals (object obj)
	{
		if ( obj ==null || GetType() != obj.GetType())
		{
			return false;
		}
		
		UniWebViewEdgeInsets o = (UniWebViewEdgeInsets) obj;
		return (top == o.top) && (left == o.left) && (bottom == o.bottom) && (right == o.right);
	}

	public static bool operator == (UniWebViewEdgeInsets inset1, UniWebViewEdgeInsets inset2)
	{
		// Calls the static object.Equals, which handles nulls before reaching the override, so
		// this operator never calls itself.
		return Equals (inset1, inset2);
	}
	public static bool operator != (UniWebViewEdgeInsets inset1, UniWebViewEdgeInsets inset2)
	{
		return !(Equals (inset1, inset2));
	}
}
public enum UniWebViewOrientation {
	Portrait,
	LandScape
}
