// The start: does Unity's part of running PrideRix (see shared DESIGN and README).
public static class Program
{
	public static int Main(string[] args)
	{
		return 0;
	}
}
