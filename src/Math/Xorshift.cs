/*
 * Produces pseudo-random 32-bit integers from a four-word xorshift state; the parameterless
 * constructor seeds it from the current clock ticks.
 */
using System;

namespace Math
{
	public class Xorshift 
	{
		uint X; 
		uint Y; 
		uint Z; 
		uint W; 

		public Xorshift() : this((ulong)DateTime.Now.Ticks) {}
		public Xorshift( ulong seed ) 
		{
			Init( seed ) ;
		}

		public void Init( ulong seed ) 
		{
			X = 481015743; 
			Y = (UInt32)(seed >> 32) & UInt32.MaxValue;  // 上位32ビット
			Z = (UInt32)(seed & 0xFFFFFFFF);             // 下位32ビット
			W = X ^ Z;                                  // 新たに生成
		}

		/// <summary>
		/// Each call shifts the state down one word and returns the newly computed W.
		/// </summary>
		public uint Next( ) 
		{
			uint t = X ^ (X << 11); 
			X = Y; 
			Y = Z; 
			Z = W; 
			return W = (W ^ (W >> 19)) ^ (t ^ (t >> 8)) ;
		}
	}
}
