/*
 * Holds two integers as a mutable value type, set together by its constructor.
 */
namespace App.Config
{
	public struct IntPair
	{
		public int First;
		public int Second;
		public IntPair(int first, int second)
		{
			this.First = first;
			this.Second = second;
		}
	}
}
